/*
 * Installs a proxy component made of a Squid service and an nginx service. It first stops either
 * service if it is registered and running, killing the process if needed. It then copies the
 * EsCloudProxy folder from the source to the target, skipping files whose MD5 already matches.
 * Next it drives the nginx folder's toservice.exe through uninstall, install and start. Progress
 * is reported in fixed steps from 1 to 100 through OnReportProgress. The nginx folder is returned
 * as the installed path.
 */
namespace Zentelix.EsCloud.Install
{
    using System;
    using System.IO;
    using System.Text;
    using Utils = Zentelix.Mars.AutoUpdate.AutoUpdateUtils;

    public class SquidInstaller : EsCloudInstallerBase
    {
        private const string SquidSubDirectoryName = "EsCloudProxy";
        /// <summary>
        /// Service names are compared case-insensitively against the registered services, so the
        /// name registered by the executables must match apart from case.
        /// </summary>
        private const string WindowsServiceName = "Zentelix.E10.EsCloudProxy";
        private const string NginxWindowsServiceName = "Zentelix.E10.EsCloudNginx";
        private const string ExecuteableFileName = "Squid.exe";
        /// <summary>
        /// This wrapper sits in the nginx folder under the target and is run with the arguments
        /// stop, uninstall, install and start.
        /// </summary>
        private const string NginxExecuteableFileName = "toservice.exe";
        /// <summary>
        /// Process names have no extension because Process.GetProcessesByName matches on the bare
        /// name. They are used only when a service will not stop in time.
        /// </summary>
        private const string ProcessName = "Squid";
        private const string NginxProcessName = "nginx";

        protected override EsCloudInstallResult InstallCore(EsCloudInstallContext context)
        {
            this.OnReportProgress(new EsCloudInstallEventArgs { Percent = 1, Message = Resource.InstallStepDetect });
            // Example: with SourcePath C:\src and TargetPath D:\app, the copy runs from
            // C:\src\EsCloudProxy into D:\app\EsCloudProxy, and nginxpath becomes
            // D:\app\EsCloudProxy\nginx.
            string installFromFullPath = Path.Combine(context.SourcePath, SquidSubDirectoryName);
            string serverFullPath = Path.Combine(context.TargetPath, SquidSubDirectoryName);
            string nginxpath = Path.Combine(serverFullPath, NginxProcessName);
            string executableFileName = Path.Combine(Path.Combine(nginxpath, "sbin"), ExecuteableFileName);

            // Running services are stopped before the copy. ForceStopWindowsService throws if a
            // registered service is still not stopped after roughly a minute plus two seconds, and
            // that aborts the install.
            bool isExisted = WindowsServiceUtils.ServiceIsExisted(WindowsServiceName);
            if (isExisted)
            {
                if (!(WindowsServiceUtils.ServiceIsStopped(WindowsServiceName)))
                {
                    this.OnReportProgress(new EsCloudInstallEventArgs { Percent = 20, Message = Resource.InstallStepStop });
                    WindowsServiceUtils.ForceStopWindowsService(WindowsServiceName, ProcessName);
                }
            }

            bool isNginxExisted = WindowsServiceUtils.ServiceIsExisted(NginxWindowsServiceName);
            if (isNginxExisted)
            {
                if (!(WindowsServiceUtils.ServiceIsStopped(NginxWindowsServiceName)))
                {
                    this.OnReportProgress(new EsCloudInstallEventArgs { Percent = 20, Message = Resource.InstallStepStop });
                    WindowsServiceUtils.ForceStopWindowsService(NginxWindowsServiceName, NginxProcessName);
                }
            }
            // throwException is true, so any directory or file failure propagates out of
            // InstallCore instead of being reported and skipped. Copy progress fills 30 to 40
            // percent.
            this.CopyDirectory(installFromFullPath, serverFullPath, 30, 40, true);

            this.OnReportProgress(new EsCloudInstallEventArgs { Percent = 40, Message = Resource.InstallStepUnistall });
            string nginxexecutableFileName = Path.Combine(Path.Combine(serverFullPath, NginxProcessName), NginxExecuteableFileName);
            // Uninstalling first lets the next step register the service fresh. This throws if the
            // nginx service is still registered afterwards.
            this.UninstallNginxService(nginxexecutableFileName);

            this.OnReportProgress(new EsCloudInstallEventArgs { Percent = 60, Message = Resource.InstallStepInstall + nginxexecutableFileName });
            // This throws if the nginx service is not registered after the install command.
            this.InstallNginxService(nginxexecutableFileName);

            this.OnReportProgress(new EsCloudInstallEventArgs { Percent = 80, Message = Resource.InstallStepStart });

            // The start command's outcome is not checked here, so reaching 100 percent does not
            // confirm that the service is running.
            this.StartNginxService(nginxexecutableFileName);

            this.OnReportProgress(new EsCloudInstallEventArgs { Percent = 100, Message = Resource.InstallStepFinish });

            return new EsCloudInstallResult { InstalledPath = nginxpath, Message = Resource.InstallStepFinish };
        }

        /// <summary>
        /// Appends Squid directives to etc\squid.conf under installpath. Every path written starts
        /// with "..", so each is relative and not rooted at installpath. Each call appends again,
        /// so calling it twice duplicates the block.
        /// </summary>
        private void AfterCopy(string installpath)
        {
            StringBuilder sb = new StringBuilder();
            var squidpath = Path.Combine(Path.Combine(installpath, "etc"), "squid.conf");
            var logfiledaemon = Path.Combine(Path.Combine(@"..", "libexec"), "logfile-daemon.exe");
            var accesslog = Path.Combine(Path.Combine(Path.Combine(@"..", "var"), "logs"), "access.log");
            var cachelog = Path.Combine(Path.Combine(Path.Combine(@"..", "var"), "logs"), "cache.log");
            var storelog = Path.Combine(Path.Combine(Path.Combine(@"..", "var"), "logs"), "store.log");
            var mimeconf = Path.Combine(Path.Combine(@"..", "etc"), "mime.conf");
            var pidfilename = Path.Combine(Path.Combine(Path.Combine(@"..", "var"), "logs"), "squid.pid");
            var netdbfilename = Path.Combine(Path.Combine(Path.Combine(@"..", "var"), "logs"), "netdb.state");
            var diskddaemon = Path.Combine(Path.Combine(@"..", "libexec"), "diskd-daemon.exe");
            var unlinkdprogram = Path.Combine(Path.Combine(@"..", "libexec"), "unlinkd.exe");
            var iconsdictory = Path.Combine(Path.Combine(@"..", "share"), "icons");
            var errordictory = Path.Combine(Path.Combine(Path.Combine(@"..", "share"), "errors"), "English");
            var coredumdictory = Path.Combine(Path.Combine(@"..", "var"), "cache");
            // The leading blank line keeps the first directive from joining the file's last line
            // when that line has no trailing newline.
            sb.AppendLine();
            sb.AppendLine(string.Format("{0} {1}", "logfile_daemon", logfiledaemon));
            // access_log takes a third argument, here "squid", after the path.
            sb.AppendLine(string.Format("{0} {1} {2}", "access_log", accesslog, "squid"));
            sb.AppendLine(string.Format("{0} {1}", "cache_log", cachelog));
            sb.AppendLine(string.Format("{0} {1}", "cache_store_log", storelog));
            sb.AppendLine(string.Format("{0} {1}", "mime_table", mimeconf));
            sb.AppendLine(string.Format("{0} {1}", "pid_filename", pidfilename));
            sb.AppendLine(string.Format("{0} {1}", "netdb_filename", netdbfilename));
            sb.AppendLine(string.Format("{0} {1}", "diskd_program", diskddaemon));
            sb.AppendLine(string.Format("{0} {1}", "unlinkd_program", unlinkdprogram));
            sb.AppendLine(string.Format("{0} {1}", "icon_directory", iconsdictory));
            sb.AppendLine(string.Format("{0} {1}", "error_directory", errordictory));
            sb.AppendLine(string.Format("{0} {1}", "coredump_dir", coredumdictory));

            FileUtils.IssueFileNormal(squidpath);
            File.AppendAllText(squidpath, sb.ToString());
        }

        /// <summary>
        /// Returns null rather than an empty array.
        /// </summary>
        protected override string[] CheckCore(EsCloudInstallContext context)
        {
            return null;
        }

        /// <summary>
        /// Runs the executable with -r -n and the service name, then treats a still-registered
        /// service as failure and throws.
        /// </summary>
        private void UninstallService(string executableFileName)
        {
            ProcessUtils.Execute(executableFileName, new string[] { "-r", "-n", WindowsServiceName });
            if (WindowsServiceUtils.ServiceIsExisted(WindowsServiceName))
            {
                throw new EsCloudInstallException(string.Format(Resource.UninstallService, WindowsServiceName));
            }
        }

        private void Init(string executableFileName)
        {
            // Runs the executable with the single argument -z. The result is not checked.
            ProcessUtils.Execute(executableFileName, new string[] { "-z" });
        }

        /// <summary>
        /// Copies a tree by creating every directory first, so each file's target folder exists
        /// before its copy. A file is copied only when its MD5 differs from the target's. Progress
        /// is reported per item between percentStart and percentEnd, and percentEnd is always
        /// reported at the finish.
        /// </summary>
        private void CopyDirectory(string from, string to, int percentStart, int percentEnd, bool throwException)
        {
            // 报告百分比进度，如果遇到异常且 throwException 为 false，仅报告错误信息而不抛异常
            // 总进度在 percentStart 和 percentEnd 之间
            int percent = percentStart;
            this.OnReportProgress(new EsCloudInstallEventArgs { Message = Resource.InstallStepBeginCopy, Percent = percent });
            string message;
            try
            {
                DirectoryInfo currentDirectory = new DirectoryInfo(from);
                FileInfo[] files = currentDirectory.GetFiles("*", SearchOption.AllDirectories);
                // Both listings are recursive. A failure to enumerate, such as a missing source,
                // lands in the outer catch.
                DirectoryInfo[] directories = currentDirectory.GetDirectories("*", SearchOption.AllDirectories);

                // If the source is empty, total is 0, but both loops run zero times, so the
                // division below is never reached.
                int total = files.Length + directories.Length;
                int gap = percentEnd - percentStart;
                int cur = 0;
                // 先创建目录
                foreach (DirectoryInfo source in directories)
                {
                    cur++;
                    // Integer progress example: with start 30, end 40 and total 5, cur 1 gives 30
                    // + 10/5 = 32, and cur 5 gives 40.
                    percent = percentStart + (cur * gap) / total;
                    // The target path is built by text replacement, so from must match the start
                    // of FullName exactly, case and separators included. Every occurrence of from
                    // in the path is replaced.
                    DirectoryInfo target = new DirectoryInfo(source.FullName.Replace(from, to));
                    try
                    {
                        if (!target.Exists)
                        {
                            target.Create();
                        }
                        message = string.Format(Resource.CopyDirectory, target.Name);
                    }
                    catch (Exception ex)
                    {
                        if (throwException) { throw; }
                        message = string.Format(Resource.CopyFailed1, source.FullName, target.FullName, ex.Message);
                    }
                    this.OnReportProgress(new EsCloudInstallEventArgs { Percent = percent, Message = message });
                }
                foreach (FileInfo file in files)
                {
                    FileInfo target = new FileInfo(file.FullName.Replace(from, to));
                    cur++;
                    percent = percentStart + (cur * gap) / total;
                    try
                    {
                        // MD5 strings are compared ignoring case. Only differing hashes trigger a
                        // copy.
                        if (!string.Equals(Utils.ComputeMD5IgnoreError(file.FullName), Utils.ComputeMD5IgnoreError(target.FullName), StringComparison.OrdinalIgnoreCase))
                        {
                            FileUtils.Copy(file.FullName, target.FullName);
                        }
                        else
                        {
                            // An identical file is not copied again. Only
                            // FileUtils.IssueFileNormal is applied to the existing target.
                            FileUtils.IssueFileNormal(target.FullName);
                        }
                        message = string.Format(Resource.CopyFile, target.Name);
                    }
                    catch (Exception)
                    {
                        if (throwException) { throw; }
                        message = string.Format(Resource.CopyFailed1, file.FullName, target.FullName);
                    }
                    this.OnReportProgress(new EsCloudInstallEventArgs { Percent = percent, Message = message });
                }
            }
            catch (Exception ex)
            {
                // Reached on enumeration failure or on a rethrow. When not rethrowing, progress
                // jumps to percentEnd with the error message.
                if (throwException) { throw; }
                percent = percentEnd;
                message = string.Format(Resource.CopyFailed1, from, to, ex.Message);
                this.OnReportProgress(new EsCloudInstallEventArgs { Percent = percent, Message = message });
            }
            this.OnReportProgress(new EsCloudInstallEventArgs { Percent = percentEnd, Message = Resource.InstallStepEndCopy });
        }

        /// <summary>
        /// Failures of the stop and uninstall commands are swallowed, so a missing executable or
        /// service does not stop the flow. The registry of services checked afterwards decides
        /// success.
        /// </summary>
        private void UninstallNginxService(string executableFileName)
        {
            try
            {
                ProcessUtils.Execute(executableFileName, new string[] { "stop" });
            }
            catch (Exception) { }
            try
            {
                ProcessUtils.Execute(executableFileName, new string[] { "uninstall" });
            }
            catch (Exception) { }
            if (WindowsServiceUtils.ServiceIsExisted(NginxWindowsServiceName))
            {
                throw new EsCloudInstallException(string.Format(Resource.UninstallService, NginxWindowsServiceName));
            }
        }

        private void InstallNginxService(string executableFileName)
        {
            ProcessUtils.Execute(executableFileName, new string[] { "install" });
            // The install counts as done only if the service is now registered. The command's exit
            // status is not read.
            if (!WindowsServiceUtils.ServiceIsExisted(NginxWindowsServiceName))
            {
                throw new EsCloudInstallException(string.Format(Resource.InstallService, NginxWindowsServiceName));
            }
        }

        private void StartNginxService(string executableFileName)
        {
            // Returns without waiting for or checking the service state.
            ProcessUtils.Execute(executableFileName, new string[] { "start" });
        }
    }
}
