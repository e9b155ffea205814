/*
 * Template for installers: public Install and Check call the subclass's InstallCore and CheckCore
 * directly and add no handling of their own. Subclasses report progress through OnReportProgress,
 * which raises ReportProgress with a percent and message when a handler is attached.
 */
using System;

namespace Zentelix.EsCloud.Install
{
    public class EsCloudInstallResult
    {
        public string InstalledPath { get; set; }
        public string Message { get; set; }
    }
    public abstract class EsCloudInstallerBase
    {
        protected abstract EsCloudInstallResult InstallCore(EsCloudInstallContext context);
        protected abstract string[] CheckCore(EsCloudInstallContext context);

        public event EventHandler<EsCloudInstallEventArgs> ReportProgress;
        protected virtual void OnReportProgress(EsCloudInstallEventArgs e)
        {
            // Copied to a local first, so an unsubscribe between the null check and the call
            // cannot leave a null delegate.
            var handler = ReportProgress;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public EsCloudInstallResult Install(EsCloudInstallContext context)
        {
            return InstallCore(context);
        }
        public string[] Check(EsCloudInstallContext context)
        {
            return CheckCore(context);
        }

    }

    public class EsCloudInstallEventArgs : EventArgs
    {
        public int Percent { get; set; }
        public string Message { get; set; }
    }

}
