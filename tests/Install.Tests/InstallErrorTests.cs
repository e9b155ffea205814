using System;
using System.IO;
using System.Linq;
using Xunit;
using Zentelix.EsCloud.Install;

namespace Install.Tests
{
    public class InstallErrorTests
    {
        [Fact]
        public void A_failed_install_asks_whether_to_go_on_and_logs_to_the_temp_folder()
        {
            TestEnv.FreshServices();
            Dialogs.Clear();
            var controller = new InstallController();
            controller.InitDefaultInstaller();
            controller.SetInstall("EsClient", true);
            controller.SetTargetPath(TestEnv.NewDir("target"));
            var started = DateTime.Now.AddSeconds(-1);
            var cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = TestEnv.NewDir("empty-package");
            try
            {
                controller.Install();
                Assert.True(TestEnv.WaitFor(() => controller.InstallModel.InstallItems.Single(i => i.Name == "EsClient").InstallFailed && !controller.InstallModel.Processing, 30));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            Assert.Contains("安裝錯誤", Dialogs.Titles);
            var log = new DirectoryInfo(Path.GetTempPath()).GetFiles("EsCloudInstall.*.txt").Where(f => f.LastWriteTime >= started).OrderBy(f => f.LastWriteTime).Last();
            Assert.Contains("EsClient", File.ReadAllText(log.FullName));
        }
    }
}
