/*
 * Static helpers for Windows services, used by the installers to check, start, stop, force-stop
 * and register services. State is read through ServiceController, either by scanning all services
 * or by polling one service once per second. Registration goes through sc.exe, AssemblyInstaller
 * or the service's ImagePath registry value. Failures surface as EsCloudInstallException, except
 * in the helpers that deliberately swallow errors.
 */
namespace Zentelix.EsCloud.Install
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration.Install;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.ServiceProcess;
    using System.Threading;

    internal static class WindowsServiceUtils
    {
        public static bool ServiceIsExisted(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            // Scans every installed service with a culture-aware, case-insensitive name
            // comparison.
            return services.Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.CurrentCultureIgnoreCase));
        }

        public static bool ServiceIsStopped(string serviceName)
        {
            ServiceController[] services = ServiceController.GetServices();
            // A service that is not found yields true through DefaultIfEmpty, so callers treat a
            // missing service as stopped. With a match, only the first match's status counts.
            return services
                .Where(service => string.Equals(service.ServiceName, serviceName, StringComparison.CurrentCultureIgnoreCase))
                .Select(service => service.Status == ServiceControllerStatus.Stopped)
                .DefaultIfEmpty(true)
                .First();
        }

        /// <summary>
        /// 启动服务，如果1分钟还启动不起来，则抛出异常
        /// </summary>
        /// <param name="serviceName"></param>
        public static void StartService(string serviceName)
        {
            ServiceController sc = new ServiceController(serviceName);
            // Each pass re-reads the status. Pending states just wait, Paused is continued and
            // Stopped is started. Sixty passes with a one-second sleep give about one minute. For
            // an unknown service name, reading Status throws InvalidOperationException, which
            // propagates.
            for (int i = 1; i <= 60; i++)
            {
                sc.Refresh();
                switch (sc.Status)
                {
                    case ServiceControllerStatus.Running:
                        return;
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.PausePending:
                    case ServiceControllerStatus.StopPending:
                    case ServiceControllerStatus.StartPending:
                        break;
                    case ServiceControllerStatus.Paused:
                        sc.Continue();
                        break;
                    case ServiceControllerStatus.Stopped:
                        sc.Start();
                        break;
                    default:
                        break;
                }
                Thread.Sleep(1000);
            }
            throw new EsCloudInstallException(string.Format(Resource.StartServiceFailed, serviceName));
        }

        /// <summary>
        /// 停止服务，如果2分钟还没停掉，则抛出异常
        /// </summary>
        /// <param name="serviceName"></param>
        public static void StopService(string serviceName)
        {
            ServiceController sc = new ServiceController(serviceName);
            // Mirrors StartService in the other direction: Running is stopped and Paused is
            // continued. It allows 120 one-second passes, about two minutes.
            for (int i = 1; i <= 120; i++)
            {
                sc.Refresh();
                switch (sc.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        return;
                    case ServiceControllerStatus.ContinuePending:
                    case ServiceControllerStatus.PausePending:
                    case ServiceControllerStatus.StartPending:
                    case ServiceControllerStatus.StopPending:
                        break;
                    case ServiceControllerStatus.Paused:
                        sc.Continue();
                        break;
                    case ServiceControllerStatus.Running:
                        sc.Stop();
                        break;
                    default:
                        break;
                }
                Thread.Sleep(1000);
            }
            throw new EsCloudInstallException(string.Format(Resource.StopServiceFailed, serviceName));
        }

        /// <summary>
        /// Tries a normal stop for up to 60 seconds, then kills every process named processName,
        /// including any unrelated to the service. All exceptions are swallowed, including an
        /// unknown service or a failed Kill. A failed Kill leaves the remaining processes alive.
        /// After a two-second pause, it throws only if the service exists and is not Stopped, since
        /// a missing service counts as stopped.
        /// </summary>
        public static void ForceStopWindowsService(string serviceName,string processName)
        {
            try
            {
                var sc = new ServiceController(serviceName);
                for (int i = 1; i <= 60; i++)
                {
                    sc.Refresh();
                    switch (sc.Status)
                    {
                        case ServiceControllerStatus.Stopped:
                            // An early return on Stopped skips the kill, the pause and the final
                            // check.
                            return;
                        case ServiceControllerStatus.ContinuePending:
                        case ServiceControllerStatus.PausePending:
                        case ServiceControllerStatus.StartPending:
                        case ServiceControllerStatus.StopPending:
                            break;
                        case ServiceControllerStatus.Paused:
                            sc.Continue();
                            break;
                        case ServiceControllerStatus.Running:
                            sc.Stop();
                            break;
                        default:
                            break;
                    }
                    Thread.Sleep(1000);
                }
                var pros = System.Diagnostics.Process.GetProcessesByName(processName);
                foreach (var pro in pros)
                {
                    pro.Kill();
                }
            }
            catch (Exception)
            {
            }
            Thread.Sleep(2000);
            if (!ServiceIsStopped(serviceName))
            {
                throw new EsCloudInstallException(string.Format(Resource.StopServiceFailed, serviceName));
            }
        }

        /// <summary>
        /// 得到服务的 ImagePath
        /// <example>yh.exe "--runas=AppPoolId=XXX"</example>
        /// <para>如果是NULL，则表示服务不存在</para>
        /// </summary>
        /// <param name="serviceName">服务名</param>
        /// <returns></returns>
        public static string GetWindowsServiceImagePath(string serviceName)
        {
            string path = "SYSTEM\\CurrentControlSet\\Services\\" + serviceName;
            string value = RegistUtils.GetStringValue(path, "ImagePath");
            // A missing value and an empty value both return null.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // 去掉可能存在的引号，比如：
            // ImagePath REG_EXPAND_SZ "D:\03_Install_Release\F10.AppFramework\yh.exe" --runas=AppPoolId=AppAgent 
            // "--runas=AppPoolId=AppAgent" 这样的项，因为节点集合添加时不允许带引号
            value = value.Replace("\"", string.Empty);
            return value;
        }

        /// <summary>
        /// On any failure it returns false with installedVersionPath null and running false.
        /// exeFullFileName is then empty, null when no ImagePath exists, or partly set if a later
        /// step threw.
        /// </summary>
        public static bool TryGetWindowsServiceInfo(string windowsServiceName, out string installedVersionPath, out string exeFullFileName, out bool running)
        {
            installedVersionPath = null;
            running = false;
            exeFullFileName = string.Empty;
            try
            {
                // exeFullFileName 示例：D:\SVN\EnterpriseServer_Branches\EnterpriseServer12.0_SP1\AppAgent\yh.exe
                exeFullFileName = WindowsServiceUtils.GetWindowsServiceImagePath(windowsServiceName);
                if (string.IsNullOrEmpty(exeFullFileName))
                {
                    return false;
                }

                // 去除 exe 文件之后的内容，取目录名为版本目录
                FileInfo file = new FileInfo(exeFullFileName);
                // The image path may still carry arguments. Example: D:\App\yh.exe
                // --runas=AppPoolId=AppAgent gives the directory D:\App, because the last
                // backslash sits before the file name.
                installedVersionPath = file.Directory.FullName;
                // Status is read separately after the path, so running reflects the moment of this
                // call.
                running = !ServiceIsStopped(windowsServiceName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void UnInstallServiceWithCommond(string windowsServiceName)
        {
            // sc.exe errors and exit codes are swallowed by RunCmd, so callers must check the
            // service state themselves.
            var cmdstr = string.Format("delete {0}", windowsServiceName);
            RunCmd(cmdstr);
        }

        public static void InstallServiceWithCommond(string windowsServiceName, string binPath)
        {
            // sc.exe syntax needs the space after "binPath=". The path is quoted so that spaces in
            // it survive.
            var cmdstr = string.Format("create {0} binPath= \"{1}\"", windowsServiceName, binPath);
            RunCmd(cmdstr);
        }

        private static void RunCmd(string cmdStr)
        {
            try
            {
                // Blocks until sc.exe exits. Any exception, including a failure to start sc.exe,
                // is discarded.
                using (Process pro = new Process())
                {
                    pro.StartInfo.FileName = @"sc.exe";
                    pro.StartInfo.Arguments = cmdStr;
                    pro.StartInfo.UseShellExecute = false;
                    pro.StartInfo.CreateNoWindow = true;
                    pro.Start();

                    //等待命令执行完成
                    pro.WaitForExit();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads the executable as a .NET assembly and runs its installer classes. Install and
        /// Commit share one savedState dictionary. Any failure is wrapped in
        /// EsCloudInstallException with the original as the inner exception.
        /// </summary>
        public static void InstallService(string serviceName, string executableFileName)
        {
            IDictionary savedState = new Hashtable();
            string[] parameters = new string[0];

            string path = executableFileName;
            try
            {
                using (AssemblyInstaller installer = new AssemblyInstaller(path, parameters))
                {
                    installer.Install(savedState);
                    installer.Commit(savedState);
                }
            }
            catch (Exception ex)
            {
                throw new EsCloudInstallException(string.Format(Resource.InstallService, serviceName), ex);
            }
        }

        public static void UnInstallService(string serviceName, string executableFileName)
        {
            IDictionary savedState = new Hashtable();
            string[] parameters = new string[0];

            string path = executableFileName;
            try
            {
                using (AssemblyInstaller installer = new AssemblyInstaller(path, parameters))
                {
                    // Uninstall starts from a new, empty state dictionary rather than a state
                    // saved by InstallService.
                    installer.Uninstall(savedState);
                }
            }
            catch (Exception ex)
            {
                throw new EsCloudInstallException(string.Format(Resource.UninstallService, serviceName), ex);
            }
        }
    }
}
