using System.IO;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.CustomData;

namespace Plugins.Tests
{
    public class CustomDataTests
    {
        [Fact]
        public void E10_VersionFileAndFtpAccountReachTheContainer()
        {
            string install = Env.NewDir("e10");
            File.WriteAllText(Path.Combine(install, "Version.xml"),
                "<?xml version=\"1.0\"?><VersionObject><Version>10.0.1.7</Version></VersionObject>");
            Env.SetProducts("E10", install);
            var container = new TestContainer();
            Env.Register<IPluginDispatchServiceContainer>(container);

            var plugin = new E10ProductCustomDataPlugin { PluginExecuteContext = Env.Context("E10") };
            Assert.False(plugin.Execute().NeedUpload);

            var data = (ProductCustomData)container.ProductCustomData["E10"];
            Assert.Equal("10.0.1.7", data.ProductVersion);
            Assert.Equal("Patch@zentelix.com", data.ErpPatchFTPAccount.FTPUser);
        }

        [Fact]
        public void HRM_HrVersionFromDatabaseAndEssVersionFromPatchFile()
        {
            var server = new SqlServerStub.TdsServer();
            server.Start(0, Env.NewDir("sql"));
            try
            {
                Env.Sql(server, "master", "CREATE DATABASE HRDB");
                Env.Sql(server, "HRDB", "CREATE TABLE HRVersionInfo(hrversion NVARCHAR(50), HRProductVersion NVARCHAR(50))");
                Env.Sql(server, "HRDB", "INSERT INTO HRVersionInfo VALUES (@p0, @p1)", "5.5.0.202", "Ultimate");

                string hr = Env.NewDir("hr");
                string conn = "Data Source=127.0.0.1," + server.Port + ";Initial Catalog=HRDB;User ID=sa;Password=" + DESHelper.Encrypt("hrpass");
                File.WriteAllText(Path.Combine(hr, "appSettings.config"),
                    "<appSettings><add key=\"CurrentDbSource\" value=\"" + conn + "\" /></appSettings>");
                string ess = Env.NewDir("ess");
                File.WriteAllText(Path.Combine(ess, "ver_Patch.txt"), "ESSPLUS ESS 3.3.1.0\r\nESSPLUS LT 3.4.3.3\r\n");
                Env.SetProducts("HR", hr, "HRESS", ess);
                var container = new TestContainer();
                Env.Register<IPluginDispatchServiceContainer>(container);

                new HRMProductCustomDataPlugin { PluginExecuteContext = Env.Context("HR", "HRESS") }.Execute();

                var hrData = (ProductCustomData)container.ProductCustomData["HR"];
                Assert.Equal("Ultimate_5.5", hrData.ProductVersion);
                Assert.Equal("5.5.0.202", hrData.ProgramVersion);
                var essData = (ProductCustomData)container.ProductCustomData["HRESS"];
                Assert.Equal("ESS_Circulation_3.4", essData.ProductVersion);
                Assert.Equal("3.4.3.3", essData.ProgramVersion);
            }
            finally { server.Stop(); }
        }
    }
}
