using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using Xunit;

namespace Update.Tests
{
    /// <summary>
    /// Setup.exe run from a new version folder, against the service-manager stand-in
    /// (SERVICE_STATE_DIR) and the client service exe.
    /// </summary>
    public class SetupTests : IDisposable
    {
        private const string ServiceName = "Zentelix.EsCloud.EsClient";
        private const string OldServiceName = "Zentelix.E10.EsClient";
        private const string ServiceExe = "Zentelix.EsClient.Start.exe";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "Update.Tests-" + Guid.NewGuid().ToString("N"));

        public SetupTests()
        {
            Environment.SetEnvironmentVariable("SERVICE_STATE_DIR", Path.Combine(_dir, "services"));
        }

        public void Dispose()
        {
            foreach (var name in new[] { ServiceName, OldServiceName })
            {
                try
                {
                    var service = new ServiceController(name);
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        for (int i = 0; i < 80 && service.Status != ServiceControllerStatus.Stopped; i++)
                        {
                            System.Threading.Thread.Sleep(250);
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
            Directory.Delete(_dir, true);
        }

        private string Version(string name) => Path.Combine(_dir, "root", name);

        /// <summary>Runs 1.0.0.0003's Setup.exe over 1.0.0.0002 and returns its exit code.</summary>
        private int RunSetup()
        {
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" \"{2}\"", Path.Combine(Version("1.0.0.0003"), "Setup.exe"), Version("1.0.0.0002"), Version("1.0.0.0003")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var setup = Process.Start(info))
            {
                setup.StandardOutput.ReadToEnd();
                Assert.True(setup.WaitForExit(120000));
                return setup.ExitCode;
            }
        }

        [Fact]
        public void SetupReplacesTheServiceWithTheNewVersionAndPrunesOldFolders()
        {
            // The running version 1.0.0.0002 is installed; 1.0.0.0001 is an older leftover.
            Directory.CreateDirectory(Version("1.0.0.0001"));
            Directory.CreateDirectory(Version("1.0.0.0002"));
            Directory.CreateDirectory(Version("1.0.0.0003"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ServiceExe), Path.Combine(Version("1.0.0.0002"), ServiceExe));
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(Version("1.0.0.0003"), Path.GetFileName(file)));
            }
            using (var installer = new AssemblyInstaller(Path.Combine(Version("1.0.0.0002"), ServiceExe), new string[0]))
            {
                installer.Install(new Hashtable());
            }

            Assert.Equal(0, RunSetup());

            string log = File.ReadAllText(Directory.GetFiles(Path.Combine(_dir, "root", "Logs"), "Update.log", SearchOption.AllDirectories)[0]);
            Assert.Contains("ImagePath=" + Path.Combine(Version("1.0.0.0003"), ServiceExe), File.ReadAllText(Path.Combine(_dir, "services", ServiceName + ".service")));
            Assert.Contains("StartService:Running", log);
            Assert.False(Directory.Exists(Version("1.0.0.0001")));
            Assert.True(Directory.Exists(Version("1.0.0.0002")));
            Assert.Contains("Clean Version:1.0.0.0001", log);
        }

        [Fact]
        public void RollbackRestartsTheOldNamedServiceWhoseUninstallFailed()
        {
            // Only the old-named service is installed, from a folder that is not the old version's,
            // so its uninstall from 1.0.0.0002 fails and Setup rolls back.
            Directory.CreateDirectory(Version("legacy"));
            Directory.CreateDirectory(Version("1.0.0.0002"));
            Directory.CreateDirectory(Version("1.0.0.0003"));
            Directory.CreateDirectory(Path.Combine(_dir, "services"));
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                File.Copy(file, Path.Combine(Version("legacy"), Path.GetFileName(file)));
                File.Copy(file, Path.Combine(Version("1.0.0.0003"), Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(_dir, "services", OldServiceName + ".service"), "ImagePath=" + Path.Combine(Version("legacy"), ServiceExe));

            RunSetup();
            Assert.Equal(ServiceControllerStatus.Running, new ServiceController(OldServiceName).Status);
        }
    }
}
