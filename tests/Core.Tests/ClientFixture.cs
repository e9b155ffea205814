using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using HttpStub;
using Xunit;
using Zentelix.EsClient.Appilication;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    /// <summary>
    /// A fresh client root (config, data, logs beside the test's bin folder), a licence, and
    /// the cloud stand-in that esCloudUrl.cfg points at.
    /// </summary>
    public sealed class ClientRoot : IDisposable
    {
        public StubServer Cloud { get; }

        public string CloudData { get; }

        private static readonly int CloudPort = StubServer.FreePort();

        // The client service may run in this process beside the cloud stand-in and the publisher,
        // whose blocking calls outgrow Mono's slowly growing thread pool.
        static ClientRoot()
        {
            System.Threading.ThreadPool.SetMinThreads(32, 32);
        }

        public ClientRoot(bool registered = true)
        {
            foreach (var dir in new[] { "config", "Data", "Logs" })
            {
                var path = Path.Combine(PathUtils.RootPath, dir);
                for (int i = 0; Directory.Exists(path); i++)
                {
                    try
                    {
                        Directory.Delete(path, true);
                    }
                    // A stopped service's last pass may still be writing its logs.
                    catch (IOException) when (i < 10)
                    {
                        System.Threading.Thread.Sleep(300);
                    }
                }
            }
            // The client sets the process-wide proxy; each test starts without one.
            System.Net.WebRequest.DefaultWebProxy = null;
            CloudData = Path.Combine(Path.GetTempPath(), "cloud-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(CloudData);
            Answer("POST", "api/accesstoken", "{\"Code\":\"0\",\"Data\":\"token-1\"}");
            Answer("POST", "api/upload/_default", "true");
            // One port for the whole run: some of the client's helpers keep the cloud address they
            // first read.
            Cloud = StubServer.Start(CloudData, CloudPort);
            File.WriteAllText(PathUtils.EsCloudUrlPath, string.Format(
                "<appSettings><add key=\"EsCloudApi\" value=\"{0}api\"/><add key=\"EsCloudApi_ZenteLix\" value=\"{0}zentelix\"/>" +
                "<add key=\"EsCloudMtServiceApi\" value=\"{0}mt\"/><add key=\"EsUpdate\" value=\"{0}update\"/></appSettings>", Cloud.BaseUrl));
            LicenseUtils.SaveEsLicense(new EsLicense { CustomerID = "C001", ServiceCode = "SVC00001", RegisterCode = "R1", EsAccount = "acc-key" });
            var config = new EsClientConfig();
            config.CustomerAgreementState.Registered = registered;
            config.CustomerAgreementState.Actived = registered;
            config.AuthProducts = new Collection<string> { "E10" };
            config.CurrentProducts.Add(new CurrentProduct { ProductCode = "E10", CustomerCode = "SVC00001", ServerRoles = new Collection<string> { "AP" } });
            EsClientConfigUtils.SaveEsClientConfig(config);
        }

        /// <summary>The stand-in's answer to METHOD /path.</summary>
        public void Answer(string method, string path, string body)
        {
            var file = Path.Combine(CloudData, method, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, body);
        }

        /// <summary>The requests the stand-in received whose line contains all the parts.</summary>
        public string[] Requests(params string[] parts)
        {
            return Cloud.ReadRequests().Where(r => parts.All(r.Contains)).ToArray();
        }

        public void Dispose()
        {
            Cloud.Stop();
        }
    }
}
