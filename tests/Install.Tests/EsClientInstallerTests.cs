using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using Xunit;
using Zentelix.EsCloud.Install;

namespace Install.Tests
{
    public class EsClientInstallerTests
    {
        [Fact]
        public void Installs_the_client_service_and_a_second_run_only_starts_it()
        {
            TestEnv.FreshServices();
            var package = TestEnv.MakePackage();
            var target = TestEnv.NewDir("target");
            Directory.CreateDirectory(Path.Combine(target, "APServer"));
            var context = new EsCloudInstallContext
            {
                SourcePath = package,
                ApServerInstallPath = Path.Combine(target, "APServer"),
                EsClientCofing = "<EsClientConfig />",
                EsLicense = "<EsLicense />",
                DBConfig = "<DBConfig />"
            };
            var messages = new List<string>();
            var installer = new EsClientInstaller();
            installer.ReportProgress += (s, e) => messages.Add(e.Message);
            try
            {
                var result = installer.Install(context);

                var esClient = Path.Combine(target, "EsClient");
                Assert.Equal(esClient, result.InstalledPath);
                Assert.True(File.Exists(Path.Combine(esClient, "0.0.0.0", "Zentelix.EsClient.Start.exe")));
                Assert.Equal("<EsLicense />", File.ReadAllText(Path.Combine(esClient, "config", "eSLicense.xml")));
                Assert.Contains(esClient, File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zentelix", "EsClient", "config", "InstallConfig.xml")));
                var service = new ServiceController(TestEnv.EsClientService);
                Assert.Equal(ServiceControllerStatus.Running, service.Status);

                service.Stop();
                Assert.True(TestEnv.WaitFor(() => service.Status == ServiceControllerStatus.Stopped, 20));
                messages.Clear();
                result = installer.Install(context);

                Assert.Equal("已安裝，服務已啟動。", result.Message);
                Assert.DoesNotContain("開始複製檔案", messages);
                Assert.Equal(ServiceControllerStatus.Running, service.Status);

                // The same folder written another way is the same install, so nothing is cleaned.
                File.WriteAllText(Path.Combine(esClient, "keep.txt"), "");
                // set as the install wizard sets it when the user picks the folder
                typeof(EsCloudInstallContext).GetProperty("InstallToTargetPathDirectly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(context, true);
                context.TargetPath = Path.Combine(target, ".");
                Assert.Equal("已安裝，服務已啟動。", installer.Install(context).Message);
                Assert.True(File.Exists(Path.Combine(esClient, "keep.txt")));
            }
            finally
            {
                TestEnv.StopAll();
            }
        }
    }
}
