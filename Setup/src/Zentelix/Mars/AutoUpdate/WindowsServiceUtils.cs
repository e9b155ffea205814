/*
 * Controls Windows services by name through ServiceController. It polls status every six seconds
 * for up to 100 passes and logs each status it sees to the "Update" log. Stop failures can
 * escalate to killing processes, taskkill.exe and deleting the service with sc.exe. Failed waits
 * raise SetupException, while the sc.exe install and uninstall helpers discard their errors.
 */
using Zentelix.EsClient.Appilication;
using System;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;

namespace Zentelix.Mars.AutoUpdate
{
    public static class WindowsServiceUtils
    {
        private const string LogFileName = "Update";

        /// <summary>
        /// Matches the service name case-insensitively against every installed service.
        /// </summary>
        public static bool ServiceIsExisted(string serviceName)
        {
            return ServiceController.GetServices().Any(s => string.Equals(s.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Only the first matching service is checked, and a service that does not exist counts as
        /// stopped.
        /// </summary>
        public static bool ServiceIsStopped(string serviceName)
        {
            foreach (var service in ServiceController.GetServices().Where(service => string.Equals(service.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase)))
            {
                return service.Status == ServiceControllerStatus.Stopped;
            }
            return true;
        }

        /// <summary>
        /// Start is issued each time Stopped is seen, and pending states only wait, so without the
        /// Paused reset the wait lasts at most about 10 minutes.
        /// </summary>
        public static void StartService(string serviceName)
        {
            var sc = new ServiceController(serviceName);
            for (var i = 1; i <= 100; i++)
            {
                sc.Refresh();
                FileLog.LogOperation(LogFileName, "StartService:" +  sc.Status);
                switch (sc.Status)
                {
                    case ServiceControllerStatus.Running:
                        return;
                    case ServiceControllerStatus.Paused:
                        sc.Continue();
                        // Resetting the counter after Continue restarts the full wait. A service
                        // that keeps falling back to stopped is started again within the same
                        // 100 passes, and then the wait fails.
                        i = 1;
                        break;
                    case ServiceControllerStatus.Stopped:
                        sc.Start();
                        break;
                }
                Thread.Sleep(6000);
            }

            throw new SetupException(String.Format("Start WindowsService Error:{0}", serviceName));
        }

        /// <summary>
        /// Issuing Stop or Continue resets the counter, so the 100-pass limit counts only passes
        /// after the most recent command.
        /// </summary>
        public static void StopService(string serviceName)
        {
            var sc = new ServiceController(serviceName);
            for (var i = 1; i <= 100; i++)
            {
                sc.Refresh();
               FileLog.LogOperation( LogFileName,"StopService:" + sc.Status);
                switch (sc.Status)
                {
                    case ServiceControllerStatus.Stopped:
                        return;
                    case ServiceControllerStatus.Paused:
                        sc.Continue();
                        i = 1;
                        break;
                    case ServiceControllerStatus.Running:
                        sc.Stop();
                        i = 1;
                        break;
                }
                Thread.Sleep(6000);
            }
            throw new SetupException(String.Format("Stop WindowsService Error:{0}", serviceName));
        }

        /// <summary>
        /// 强制结束Windows服务（先尝试WinService方式，再尝试kill进程）
        /// </summary>
        /// <param name="serviceName">Windows服务名</param>
        /// <param name="processName">进程名</param>
        public static void ForceStopWindowsService(string serviceName, string processName)
        {
            // The counter is never reset here, so the wait is capped at about 10 minutes. Reaching
            // Stopped returns at once and skips the kill steps and the final check.
            try
            {
                var sc = new ServiceController(serviceName);
                for (var i = 1; i <= 100; i++)
                {
                    sc.Refresh();
                    FileLog.LogOperation(LogFileName, "ForceStopWindowsService:" + sc.Status);
                    switch (sc.Status)
                    {
                        case ServiceControllerStatus.Stopped:
                            return;
                        case ServiceControllerStatus.Paused:
                            sc.Continue();
                            break;
                        case ServiceControllerStatus.Running:
                            sc.Stop();
                            break;
                    }
                    Thread.Sleep(6000);

                }
            }
            catch (Exception ex)
            {
                ExceptionLog("stop windows service error:" + serviceName, ex);
            }

            // 尝试杀各种发现的进程名当前进程名的进程
            try
            {
                FileLog.LogOperation(LogFileName, "ForceStopWindowsService process Kill");
                // The process name is given without ".exe", and each matching process gets up to
                // 10 seconds to exit after Kill.
                foreach (var p in Process.GetProcessesByName(processName))
                {
                    p.Kill();
                    p.WaitForExit(10000);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("kill windows service error:" + serviceName, ex);

                // If Kill fails, taskkill forces the image down and sc delete removes the service
                // registration; both outputs are logged together.
                FileLog.LogOperation(LogFileName, "ForceStopWindowsService taskkill ");
                //强制删除进程
                var output = RunProcess("taskkill.exe", "/F /IM " + QuoteArgument(processName + ".exe"));
                //强制删除服务
                output += RunProcess("sc.exe", "delete " + QuoteArgument(serviceName));
                FileLog.LogOperation(output);
            }

            // A service deleted above counts as stopped here, because a missing service is
            // reported as stopped.
            if (!ServiceIsStopped(serviceName))
            {
                throw new SetupException(String.Format("Stop WindowsService Error:{0}", serviceName));
            }
        }

        /// <summary>
        /// 卸载Windows服务
        /// </summary>
        /// <param name="windowsServiceName">Windows服务名称</param>
        public static void UnInstallServiceWithCommond(string windowsServiceName)
        {
            // Errors go through RunCmd and are discarded, and sc.exe's exit code is not checked.
            RunCmd("sc.exe", string.Format("delete {0}", QuoteArgument(windowsServiceName)));
        }

        /// <summary>
        /// 安装Windows服务
        /// </summary>
        /// <param name="windowsServiceName">Windows服务名称</param>
        /// <param name="binPath">Windows 服务程序目录</param>
        public static void InstallServiceWithCommond(string windowsServiceName, string binPath)
        {
            // sc.exe parses "binPath=" followed by a space as the option, and the path is quoted
            // so spaces survive.
            RunCmd("sc.exe", string.Format("create {0} binPath= {1}", QuoteArgument(windowsServiceName), QuoteArgument(binPath)));
        }

        /// <summary>
        /// Any exception from starting or reading the process is swallowed, so callers get no
        /// failure signal.
        /// </summary>
        private static void RunCmd(string fileName, string arguments)
        {
            try
            {
                RunProcess(fileName, arguments);
            }
            catch
            {
            }
        }

        private static string RunProcess(string fileName, string arguments)
        {
            using (var p = new Process())
            {
                p.StartInfo.FileName = fileName;
                p.StartInfo.Arguments = arguments;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.RedirectStandardOutput = true;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                // Reading all output before WaitForExit stops the child from blocking on a full
                // output pipe. Standard error is not redirected.
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        private static string QuoteArgument(string value)
        {
            // Strips embedded quotes and then wraps the value: a"b becomes "ab", and null becomes
            // "".
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }
    }
}
