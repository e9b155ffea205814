using System.Collections.Generic;
using System.IO;
using System.ServiceProcess;
using Xunit;
using Zentelix.EsCloud.Install;

namespace Install.Tests
{
    public class SquidInstallerTests
    {
        [Fact]
        public void Stops_copies_and_reinstalls_the_nginx_service_with_toservice()
        {
            TestEnv.FreshServices();
            var context = new EsCloudInstallContext { SourcePath = TestEnv.MakePackage(), TargetPath = TestEnv.NewDir("target") };
            var messages = new List<string>();
            var installer = new SquidInstaller();
            installer.ReportProgress += (s, e) => messages.Add(e.Message);
            try
            {
                var result = installer.Install(context);

                Assert.Equal(Path.Combine(context.TargetPath, "EsCloudProxy", "nginx"), result.InstalledPath);
                var nginx = new ServiceController(TestEnv.NginxService);
                Assert.True(TestEnv.WaitFor(() => nginx.Status == ServiceControllerStatus.Running, 20));
                Assert.DoesNotContain("正在停止服務", messages);

                installer.Install(context);

                Assert.Contains("正在停止服務", messages);
                Assert.True(TestEnv.WaitFor(() => nginx.Status == ServiceControllerStatus.Running, 20));
            }
            finally
            {
                TestEnv.StopAll();
            }
        }
    }
}
