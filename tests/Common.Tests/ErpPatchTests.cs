using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using HttpStub;
using Newtonsoft.Json.Linq;
using Xunit;
using Zentelix.Common;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Common;

namespace Common.Tests
{
    /// <summary>
    /// The cloud is the HTTP stand-in (stubs/HttpStub); patches come from a real FTP server
    /// (Debian's vsftpd, started here on 127.0.0.1) or from the stand-in over HTTP.
    /// </summary>
    public class ErpPatchTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "erppatch-" + Guid.NewGuid().ToString("N"));
        private readonly StubServer _cloud;
        private Process _ftp;

        public ErpPatchTests()
        {
            _cloud = StubServer.Start(Path.Combine(_dir, "cloud"));
            File.WriteAllText(PathUtils.EsCloudUrlPath,
                "<appSettings><add key=\"EsCloudErpPatchApi\" value=\"" + _cloud.BaseUrl + "patch\" /></appSettings>");
            foreach (var dir in new[] { PathUtils.ERPPatchDownloadPatch, PathUtils.ERPPatchDownloadLog, PathUtils.DownloadRecordPatch, PathUtils.DownloadDataPatch })
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
            Cloud("POST/patch/erppatch/updatequeue/_default", "{\"code\":\"0\"}");
        }

        public void Dispose()
        {
            ResourceServiceProvider.Default.RemoveService(typeof(IPluginDispatchServiceContainer));
            _cloud.Stop();
            if (_ftp != null && !_ftp.HasExited)
            {
                _ftp.Kill();
                _ftp.WaitForExit();
            }
            Directory.Delete(_dir, true);
        }

        private void Cloud(string file, string content)
        {
            var path = Path.Combine(_cloud.DataDir, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
        }

        /// <summary>Starts vsftpd on a free port, anonymous logins, files from root.</summary>
        private int StartFtp(string root)
        {
            int port = StubServer.FreePort();
            var conf = Path.Combine(_dir, "vsftpd.conf");
            var empty = Directory.CreateDirectory(Path.Combine(_dir, "empty")).FullName;
            File.WriteAllText(conf, "listen=YES\nlisten_ipv6=NO\nlisten_address=127.0.0.1\nlisten_port=" + port +
                "\nbackground=NO\nanonymous_enable=YES\nlocal_enable=NO\nwrite_enable=NO\nanon_root=" + root +
                "\npasv_address=127.0.0.1\nsecure_chroot_dir=" + empty + "\nseccomp_sandbox=NO\n");
            _ftp = Process.Start(new ProcessStartInfo("/usr/sbin/vsftpd", conf) { UseShellExecute = false });
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return port;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("vsftpd did not start");
        }

        private JObject[] Posts()
        {
            return _cloud.ReadRequests().Select(JObject.Parse).Where(r => (string)r["method"] == "POST")
                .Select(r => JObject.Parse((string)r["body"])).ToArray();
        }

        [Fact]
        public void Download_FetchesTheQueueOverFtpAndHttp_PostsProgress_WritesLogAndRecord()
        {
            var ftpRoot = Path.Combine(_dir, "ftp");
            Directory.CreateDirectory(Path.Combine(ftpRoot, "patches"));
            File.WriteAllText(Path.Combine(ftpRoot, "patches", "E10_6.0.1_Add.zip"), "ftp patch");
            int ftpPort = StartFtp(ftpRoot);
            Cloud("GET/files/E10_6.0.2_Add.zip", "http patch");
            Cloud("GET/patch/erppatch/updatequeue/CUST01/E10", "{\"code\":\"0\",\"errMsg\":\"\",\"erpPatchQueues\":[" +
                "{\"queueId\":1,\"productCode\":\"E10\",\"productVersion\":\"6.0.1\",\"planUpdateTime\":\"2024-06-01 22:00:00.000\",\"isAutoInstall\":true,\"downloadFileName\":\"ftp://127.0.0.1:" + ftpPort + "/patches/E10_6.0.1_Add.zip\"}," +
                "{\"queueId\":2,\"productCode\":\"E10\",\"productVersion\":\"6.0.2\",\"planUpdateTime\":\"2024-06-02 22:00:00\",\"isAutoInstall\":false,\"downloadFileName\":\"" + _cloud.BaseUrl + "files/E10_6.0.2_Add.zip\"}," +
                "{\"queueId\":3,\"productCode\":\"E10\",\"downloadFileName\":\"\"}]}");
            var container = new DispatchContainer();
            container.ProductCustomData["E10"] = new ProductCustomData
            {
                ProductVersion = "6.0",
                ProgramVersion = "6.0.0.5",
                ErpPatchFTPAccount = new FTPAccount { FTPUser = "anonymous", FTPPassword = "patch@cust01.example" }
            };
            ResourceServiceProvider.Default.AddService(typeof(IPluginDispatchServiceContainer), container);

            var result = Plugins.Run(new ErpPatchDownloadPlugin(), null,
                new Product { CustomerCode = "CUST01", ProductCode = "E10" }, new Product { CustomerCode = "CUST01", ProductCode = "HRESS" });

            Assert.False(result.NeedUpload);
            Assert.Equal("ftp patch", File.ReadAllText(Path.Combine(PathUtils.ERPPatchDownloadPatch, "E10_6.0.1_Add.zip")));
            Assert.Equal("http patch", File.ReadAllText(Path.Combine(PathUtils.ERPPatchDownloadPatch, "E10_6.0.2_Add.zip")));
            var get = JObject.Parse(_cloud.ReadRequests().First());
            Assert.Equal("ptv=6.0&pmv=6.0.0.5&serverName=SRV1", (string)get["query"]);
            Assert.Equal(new[] { "1D", "1W", "2D", "2W" }, Posts().Select(p => (string)p["queueId"] + p["processType"]));
            Assert.True(File.Exists(Path.Combine(PathUtils.ERPPatchDownloadLog, "erpPatch_Download_E10_W_20240601220000_1.xml")));
            Assert.True(File.Exists(Path.Combine(PathUtils.ERPPatchDownloadLog, "erpPatch_Download_E10_W_20240602220000_2.xml")));
            Assert.Equal(2, Directory.GetFiles(PathUtils.DownloadRecordPatch).Count(f => File.ReadAllText(f).Contains("下载成功")));
        }

        [Fact]
        public void InstallResults_ArePostedAndDeletedOnSuccess()
        {
            Cloud("POST/patch/erppatch/updatequeue/14/progress", "busy");
            Cloud("POST/patch/erppatch/updatequeue/14/progress.status", "500");
            var dir = PathUtils.DownloadDataPatch;
            Action<string, string, string> save = (name, queueId, installResult) => File.WriteAllText(Path.Combine(dir, name),
                SerializationUtils.XmlSerialize(new ErpPatchInstllInfo { QueueId = queueId, ProductCode = "E10", InstallResult = installResult, InstallTime = "2024-06-02 23:10:00" }));
            save("erpPatch_Install_E10_W_11.xml", "11", "W");
            save("erpPatch_Install_E10_F_12.xml", "12", "F");
            save("erpPatch_Install_E10_W_14.xml", "14", "W");
            save("erpPatch_Install_E10_D_15.xml", "15", "D");
            File.WriteAllText(Path.Combine(dir, "erpPatch_Install_E10_W_13.xml"), "<ErpPatchInstllInfo><QueueId>13");

            var result = Plugins.Run(new ErpPatchInstallResultUploadPlugin(), null);

            Assert.False(result.NeedUpload);
            Assert.Equal(new[] { "11W", "12F", "14W" }, Posts().Select(p => (string)p["queueId"] + p["processType"]).OrderBy(s => s));
            Assert.Equal(new[] { "erpPatch_Install_E10_D_15.xml", "erpPatch_Install_E10_W_13.xml", "erpPatch_Install_E10_W_14.xml" },
                Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal));
        }

        private sealed class DispatchContainer : IPluginDispatchServiceContainer
        {
            public Dictionary<string, object> ProductCustomData { get; set; } = new Dictionary<string, object>();
            public bool IsStarted { get { return true; } }
            public void Start() { }
            public void Stop() { }
            public void Restart() { }
            public void Restart(string typekey) { }
            public void PrepareDataFiles() { }
        }
    }
}
