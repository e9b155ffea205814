/*
 * Shows the outcome of the install once the wizard reaches the result step. The text is built
 * once, when the control loads, from every item that was marked as installing. The model
 * subscriptions made in the constructor are released through the explicit IDisposable
 * implementation.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 安装结果面板
    /// </summary>
    public partial class InstallResultPanel : UserControl, IInstallPanel, IDisposable
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="installController">对应的installController</param>
        public InstallResultPanel(InstallController installController)
        {
            InitializeComponent();
            InstallController = installController;
            InstallController.InstallModel.PropertyChanged += InstallModel_PropertyChanged;
            InstallController.InstallModel.ReportInstallProgress += InstallModel_ReportInstallProgress;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var result = new StringBuilder();
            foreach (var item in InstallController.InstallModel.InstallItems)
            {
                if (item.Installing)
                {
                    // Failure takes precedence over success, and an item that is neither failed
                    // nor installed is reported as cancelled. For example, Installing true,
                    // InstallFailed false and Installed true formats the success resource with the
                    // item's DisplayName.
                    result.AppendLine(string.Format(item.InstallFailed ? Properties.Resources.InstallFailed : item.Installed ? Properties.Resources.InstallSuccess : Properties.Resources.InstallCancle, item.DisplayName));
                    result.AppendLine();
                }
            }

            // Items not marked as installing are skipped, so if none were, the None resource is
            // shown instead of an empty label.
            if (!string.IsNullOrEmpty(result.ToString()))
            {
                labResult.Text = result.ToString();
            }
            else
            {
                labResult.Text = Properties.Resources.None;
            }
        }

        private void InstallModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        private void InstallModel_ReportInstallProgress(object sender, EsCloudInstallEventArgs e)
        {
        }

        /// <summary>
        /// 与当前panel对应的InstallController对象
        /// </summary>
        public InstallController InstallController { get; set; }

        /// <summary>
        /// 根据当前步骤设置panel是否可见
        /// </summary>
        public void SetVisible()
        {
            Visible = InstallController.InstallModel.CurrentStep == InstallStep.ShowResult;
        }

        /// <summary>
        /// Reached only through an IDisposable reference. The _disposed flag makes repeat calls
        /// detach the model handlers just once.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (!_disposed)
            {
                InstallController.InstallModel.PropertyChanged -= InstallModel_PropertyChanged;
                InstallController.InstallModel.ReportInstallProgress -= InstallModel_ReportInstallProgress;
                _disposed = true;
            }
        }

        private bool _disposed;
    }
}
