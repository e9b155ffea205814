using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsClient.Start;

namespace Core.Tests
{
    /// <summary>
    /// The client service's WCF endpoints, called the way the management tool and other servers
    /// call them (NetworkUtils on 127.0.0.1).
    /// </summary>
    public class WcfServiceTests
    {
        private const string Local = "127.0.0.1";

        [Fact]
        public void ServicesAnswerNetworkUtilsCallsWithTheirEffects()
        {
            using (var root = new ClientRoot())
            {
                root.Answer("POST", "api/upload/CustomerIssues", "{\"ok\":1}");
                var host = new ClientHost();
                host.Start();
                try
                {
                    var config = NetworkUtils.GetEsClientConfigService(Local, null);
                    Assert.Equal("SVC00001", config.TestConnection().ServiceCode);

                    var byName = (EsResult)NetworkUtils.DoFunctionEsClientLicenseService(Local, null, "UpdateEsAccount", new object[] { "new-account" });
                    Assert.Equal(EsResultStatus.OK, byName.StatusCode);
                    Assert.Equal("new-account", LicenseUtils.ReadEsLicense().EsAccount);

                    string response;
                    bool succeeded;
                    NetworkUtils.GetEsClientCustomerIssueService(Local, null).UploadIssue("issue-text", out response, out succeeded);
                    Assert.True(succeeded);
                    Assert.Single(root.Requests("/api/upload/CustomerIssues", "issue-text"));

                    NetworkUtils.DoFunctionDBConfigService(Local, null, "Reload", new object[0]);
                    Assert.Empty(NetworkUtils.GetDBConfigService(Local, null).GetDBConnectionInfoDic());

                    // Last: the proxy it sets also applies to this process's own later calls.
                    Assert.Equal(EsResultStatus.OK, config.UpdateProxyAddress("127.0.0.1:3128").StatusCode);
                    Assert.Equal("127.0.0.1:3128", EsClientConfigUtils.ReadEsClientConfig().ProxyAddress);
                }
                finally
                {
                    host.Stop();
                }
            }
        }

        [Fact]
        public void CloudUserCallsReachTheCloudAndMapItsErrors()
        {
            using (var root = new ClientRoot())
            {
                root.Answer("GET", "api/EsCloudUser/Registered", "true");
                root.Answer("GET", "api/EsCloudUser/IsActivated", "false");
                root.Answer("GET", "api/EsCloudUser/IsActivated.status", "404");
                var host = new ClientHost();
                host.Start();
                try
                {
                    var user = NetworkUtils.GetEsCloudUserService(Local, null);
                    Assert.Equal(EsResultStatus.OK, user.CheckRegistered().StatusCode);
                    Assert.Equal(EsResultStatus.EsCloudNotFound, user.CheckActived().StatusCode);
                    Assert.Single(root.Requests("/api/EsCloudUser/Registered", "token-1"));
                }
                finally
                {
                    host.Stop();
                }
            }
        }
    }
}
