using System;
using System.IO;
using Xunit;
using Zentelix.EsClient.Appilication;

namespace Core.Tests
{
    public class DataDownloadServiceTests
    {
        [Fact]
        public void DownloadsFileOverHttpAndRaisesSuccess()
        {
            using (var root = new ClientRoot())
            {
                root.Answer("GET", "files/patch.zip", "patch-content");
                var target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "patch.zip");
                var service = new DataDownloadService();
                string succeeded = null, failed = null;
                service.DownloadSuccessed += (s, e) => succeeded = e.DownloadKey;
                service.DownloadFailed += (s, e) => failed = e.DownloadKey;

                service.RequestDownload("k1", new Uri(root.Cloud.BaseUrl + "files/patch.zip"), target, null, "patch.zip", null, null, null);
                service.RequestDownload("k2", new Uri(root.Cloud.BaseUrl + "files/missing.zip"), target + "2", null, "missing.zip", null, null, null);

                Assert.Equal("k1", succeeded);
                Assert.Equal("k2", failed);
                Assert.Equal("patch-content", File.ReadAllText(target));
            }
        }
    }
}
