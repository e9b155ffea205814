using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsClient.Start;

namespace Core.Tests
{
    /// <summary>One running client service for the WCF tests.</summary>
    public sealed class RunningClient : IDisposable
    {
        public ClientRoot Root { get; } = new ClientRoot();

        public ClientHost Host { get; } = new ClientHost();

        public RunningClient()
        {
            Root.Answer("POST", "api/upload/CustomerIssues", "{\"ok\":1}");
            Root.Answer("GET", "api/EsCloudUser/Registered", "true");
            Root.Answer("GET", "api/EsCloudUser/IsActivated", "false");
            Root.Answer("GET", "api/EsCloudUser/IsActivated.status", "404");
            Root.Answer("POST", "api/EsCloudUser", "");
            Host.Start();
        }

        public void Dispose()
        {
            Host.Stop();
            Root.Dispose();
        }
    }

    /// <summary>
    /// The client service's WCF endpoints, called the way the management tool and other servers
    /// call them (NetworkUtils on 127.0.0.1).
    /// </summary>
    public class WcfServiceTests : IClassFixture<RunningClient>
    {
        private const string Local = "127.0.0.1";
        private readonly ClientRoot _root;

        public WcfServiceTests(RunningClient client)
        {
            _root = client.Root;
        }

        [Fact]
        public void ServicesAnswerNetworkUtilsCallsWithTheirEffects()
        {
            Assert.Equal("SVC00001", NetworkUtils.GetEsClientConfigService(Local, null).TestConnection().ServiceCode);

            var byName = (EsResult)NetworkUtils.DoFunctionEsClientLicenseService(Local, null, "UpdateEsAccount", new object[] { "new-account" });
            Assert.Equal(EsResultStatus.OK, byName.StatusCode);
            Assert.Equal("new-account", LicenseUtils.ReadEsLicense().EsAccount);
            Assert.Null(NetworkUtils.DoFunctionEsClientLicenseService(Local, null, "NoSuchOperation", new object[0]));

            string response;
            bool succeeded;
            NetworkUtils.GetEsClientCustomerIssueService(Local, null).UploadIssue("issue-text", out response, out succeeded);
            Assert.True(succeeded);
            Assert.Single(_root.Requests("/api/upload/CustomerIssues", "issue-text"));

            // a database config that cannot be read is left as it is
            File.WriteAllText(PathUtils.DBConfigPath, "<DBConfig>");
            var dbConfig = NetworkUtils.GetDBConfigService(Local, null);
            dbConfig.Reload();
            Assert.Empty(dbConfig.GetDBConnectionInfoDic());
            Assert.Equal("<DBConfig>", File.ReadAllText(PathUtils.DBConfigPath));
            File.Delete(PathUtils.DBConfigPath);
        }

        [Fact]
        public void CloudUserCallsReachTheCloudAndMapItsErrors()
        {
            var user = NetworkUtils.GetEsCloudUserService(Local, null);
            Assert.Equal(EsResultStatus.OK, user.CheckRegistered().StatusCode);
            Assert.Equal(EsResultStatus.EsCloudNotFound, user.CheckActived().StatusCode);
            Assert.Single(_root.Requests("/api/EsCloudUser/Registered", "token-1"));

            // a password with form characters reaches the cloud whole
            Assert.Equal(EsResultStatus.OK, user.Register("u1", "p&w=1", "", true, true, true, null).StatusCode);
            Assert.Single(_root.Requests("username=u1&password=p%26w%3D1&remark=&"));
        }

        [Fact]
        public void MasterConfigBroadcastsProxyToEachServersClientConfigService()
        {
            var master = NetworkUtils.GetEsMasterConfigService(Local, null);
            Assert.Equal(EsResultStatus.OK, master.UpdateProxyAddress("127.0.0.1:3128").StatusCode);
            master.UpdateServers("reg-1", new List<Server> { new Server { ServerIP = Local, ServerRoles = new List<string> { "AP" } } });
            // A broadcast asked for during a pass is dropped, so it is asked for again until one is taken.
            var until = DateTime.Now.AddSeconds(15);
            while (DateTime.Now < until && EsClientConfigUtils.ReadEsClientConfig().ProxyAddress != "127.0.0.1:3128")
            {
                Thread.Sleep(500);
                master.UpdateProxyAddress("127.0.0.1:3128");
            }
            Assert.Equal("127.0.0.1:3128", EsClientConfigUtils.ReadEsClientConfig().ProxyAddress);
            Assert.Contains("reg-1", System.IO.File.ReadAllText(PathUtils.EsMasterConfigPath));
        }
    }
}
