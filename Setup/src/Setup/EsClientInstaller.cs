/*
 * Replaces a Windows service during an auto-update by overriding the hooks of the base Installer.
 * It stops whichever of the two known service names is registered, uninstalls the service through
 * the executable in the old directory, and installs the executable from the new directory with
 * AssemblyInstaller. InstallCore sets two flags that RollBack reads to decide whether to reinstall
 * from the old directory and which service name to restart. Uninstalling waits for the service to
 * disappear and otherwise kills the process and deletes the service through cmd. Every step writes
 * to the "Update" log through FileLog.
 */
using System;
using System.Diagnostics;

namespace Setup {
    /// <summary>
    /// Service executable paths are built from the base class's _oldBaseDirectory and
    /// _newBaseDirectory.
    /// </summary>
    public sealed class EsClientInstaller : Zentelix.Mars.AutoUpdate.Installer {
        //服务名-以E10为前缀是E10版本中 Win Service 的服务名
        private const string OldWindowsServiceName = "Zentelix.E10.EsClient";
        //服务名-以EsCloud为前缀是EsCloud版本中 Win Service 的服务名
        private const string WindowsServiceName = "Zentelix.EsCloud.EsClient";
        //进程名
        private const string ProcessName = "Zentelix.EsClient.Start";
        //Win Service 的程序名
        private const string WindowsServiceExeName = "Zentelix.EsClient.Start.exe";

        private const string LogFileName = "Update";
        
        /// <summary>
        /// Set only after UnInstallService returns without throwing. RollBack uses it to decide
        /// whether to remove the new service and reinstall the old one.
        /// </summary>
        private bool _uninstalled = false;
        /// <summary>
        /// True when the E10-named service existed when InstallCore ran. It picks the name RollBack
        /// restarts.
        /// </summary>
        private bool _unistalledOld = false;

        public EsClientInstaller(string oldPath, string newPath) : base(oldPath, newPath) {
        }

        protected override void AfterInstall() {
            // Starts the EsCloud name, whichever name existed before the update.
            Zentelix.Mars.AutoUpdate.WindowsServiceUtils.StartService(WindowsServiceName);
        }

        protected override void BeforeInstall() {
            // Each name is checked on its own, so if both are registered, both are stopped.
            if (Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ServiceIsExisted(WindowsServiceName)) {
                WriteLogMessage("Shotdown Windows Service");
                Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ForceStopWindowsService(WindowsServiceName, ProcessName);
            }
            if (Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ServiceIsExisted(OldWindowsServiceName)) {
                WriteLogMessage(string.Format("Shotdown Windows Service({0})", OldWindowsServiceName));
                Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ForceStopWindowsService(OldWindowsServiceName, ProcessName);
            }
        }

        protected override void InstallCore() {
            // Read before the uninstall, because the registration is gone afterwards.
            bool unstalledOld = Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ServiceIsExisted(OldWindowsServiceName);
            if (Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ServiceIsExisted(WindowsServiceName) ||
                unstalledOld) {
                WriteLogMessage("Unistall Old Windows Service");
                // Recorded before the uninstall, so rollback restarts the old name even if it
                // throws.
                _unistalledOld = unstalledOld;
                // Runs if either name exists. It uses the executable from the old directory. A
                // failure throws before _uninstalled is set.
                UnInstallService(System.IO.Path.Combine(_oldBaseDirectory, WindowsServiceExeName));
                _uninstalled = true;
            }
            WriteLogMessage("Install New Windows Service");
            // Runs even when nothing was uninstalled, so a machine with no service still gets a
            // fresh install.
            InstallService(System.IO.Path.Combine(_newBaseDirectory, WindowsServiceExeName));
        }

        protected override void RollBack() {
            //关闭Win Service
            WriteLogMessage("RollBack-Thread.Sleep(5000)");
            // The three sleeps add 15 seconds to every rollback, giving the service time to change
            // state between steps.
            System.Threading.Thread.Sleep(5000);
            if (Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ServiceIsExisted(WindowsServiceName)) {
                WriteLogMessage("Shotdown Service");
                Zentelix.Mars.AutoUpdate.WindowsServiceUtils.StopService(WindowsServiceName);
            }  
            //如果新版本的Win Service已经安装，将新版的Win Service卸载
            WriteLogMessage("RollBack-Thread.Sleep(5000)");
            System.Threading.Thread.Sleep(5000);
            // The new service is removed only when an uninstall had already succeeded. Otherwise
            // the service stays registered as it is.
            if (Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ServiceIsExisted(WindowsServiceName) && _uninstalled) {
                WriteLogMessage("RollBack-UnInstall New Service");
                UnInstallService(System.IO.Path.Combine(_newBaseDirectory, WindowsServiceExeName));
            }
            //回滚旧的Win Service
            if (_uninstalled) {
                WriteLogMessage("RollBack-Install Old Service");
                InstallService(System.IO.Path.Combine(_oldBaseDirectory, WindowsServiceExeName));
            }
            WriteLogMessage("RollBack-Thread.Sleep(5000)");
            System.Threading.Thread.Sleep(5000);
            //启动Win Service
            Zentelix.Mars.AutoUpdate.WindowsServiceUtils.StartService(_unistalledOld ? OldWindowsServiceName : WindowsServiceName);
        }

        private static void InstallService(string fileName) {
            // An empty path and a missing file both throw ArgumentNullException before any service
            // is touched.
            if (string.IsNullOrEmpty(fileName)) {
                throw new ArgumentNullException("fileName");
            }
            if (!System.IO.File.Exists(fileName)) {
                throw new ArgumentNullException("fileName");
            }
            // A new Hashtable is passed as the state saver and is not kept after the call.
            System.Collections.IDictionary stateSaver = new System.Collections.Hashtable();
            string[] parameters = new string[0];
            string filePath = fileName;
            try {
                WriteLogMessage("InstallService " + filePath);
                // AssemblyInstaller loads the assembly at the path and runs its installers with no
                // command-line parameters. The using block disposes it afterwards.
                using (System.Configuration.Install.AssemblyInstaller assemblyInstaller = new System.Configuration.Install.AssemblyInstaller(filePath, parameters)) {
                    assemblyInstaller.Install(stateSaver);
                    WriteLogMessage("InstallService success.");
                }
            } catch (Exception ex) {
                // Any failure is rethrown with the file path in the message and the original
                // exception as the inner exception.
                throw new Exception(string.Format("InstallService:{0}", fileName), ex);
            }
        }

        private static void UnInstallService(string fileName) {
            if (string.IsNullOrEmpty(fileName)) {
                throw new ArgumentNullException("fileName");
            }
            if (!System.IO.File.Exists(fileName)) {
                throw new ArgumentNullException("fileName");
            }
            System.Collections.IDictionary stateSaver = new System.Collections.Hashtable();
            string[] parameters = new string[0];
            string filePath = fileName;
            try {
                WriteLogMessage("UnInstallService " + filePath);
                using (System.Configuration.Install.AssemblyInstaller assemblyInstaller = new System.Configuration.Install.AssemblyInstaller(filePath, parameters)) {
                    assemblyInstaller.Uninstall(stateSaver);
                    WriteLogMessage("UnInstallService DoUninstall");
                }
                // Polls the EsCloud name up to 100 times, 6 seconds apart, so the wait can last up
                // to 600 seconds. It stops at the first check where the service is gone.
                for (int i = 1; i <= 100; ++i) {
                    if (Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ServiceIsExisted(WindowsServiceName)) {
                        WriteLogMessage("UnInstallService-ServiceIsExisted Zentelix.EsCloud.EsClient   " + fileName);
                        WriteLogMessage("UnInstallService-Thread.Sleep(6000) " + i);
                        System.Threading.Thread.Sleep(6000);
                    } else {
                        WriteLogMessage("UnInstallService success.");
                        break;
                    }
                }
                // If the service is still registered after polling, a forced cleanup follows.
                if (Zentelix.Mars.AutoUpdate.WindowsServiceUtils.ServiceIsExisted(WindowsServiceName)) {
                    Zentelix.EsClient.Appilication.FileLog.LogOperation(LogFileName, "UnInstallService taskkill ");
                    Process re = new Process() {
                        StartInfo = {
                            FileName = "cmd.exe",
                            UseShellExecute = false,
                            RedirectStandardInput = true,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true,
                            CreateNoWindow = true
                        }
                    };
                    re.Start();
                    // The commands go to cmd's standard input. The final "exit" ends cmd, which
                    // lets ReadToEnd on standard output return.
                    re.StandardInput.WriteLine("taskkill /F /IM Zentelix.EsClient.Start.exe");
                    re.StandardInput.WriteLine("sc delete Zentelix.EsCloud.EsClient");
                    re.StandardInput.WriteLine("exit");
                    // Standard output is logged with the FileLog overload that takes no log name.
                    // Standard error is redirected but never read.
                    Zentelix.EsClient.Appilication.FileLog.LogOperation(re.StandardOutput.ReadToEnd());
                    re.Close();
                }
            } catch (Exception ex) {
                throw new Exception(string.Format("UnInstallService:{0}", fileName), ex);
            }
        }

        /// <summary>
        /// The argument is logged as given, with no formatting applied.
        /// </summary>
        private static void WriteLogMessage(string format) {
            Zentelix.EsClient.Appilication.FileLog.LogOperation(LogFileName, format);
        }

        private static void WriteLogException(Exception ex, string format) {
            Zentelix.EsClient.Appilication.FileLog.LogException(LogFileName, format, ex);
        }
    }
}
