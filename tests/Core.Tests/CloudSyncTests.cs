using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Xunit;
using Zentelix.Common;
using Zentelix.EsClient.Appilication;

namespace Core.Tests
{
    public class CloudSyncTests
    {
        private static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until && !condition())
                Thread.Sleep(200);
            return condition();
        }

        [Fact]
        public void ConfigSyncSavesAgreementAndAuthorisedProductsAndRestartsTheDispatcher()
        {
            using (var root = new ClientRoot())
            {
                root.Answer("GET", "api/EsClientConfig/_default",
                    "{\"SettingCenterAddress\":\"10.1.1.1:7512\",\"CustomerAgreementState\":{\"Registered\":true,\"Actived\":true,\"AgreeToTMS\":true}}");
                root.Answer("GET", "api/mc/auth/product/code/_default", "{\"Code\":\"0\",\"ProductCodes\":[\"E10\",\"HR\"]}");
                var dispatcher = new PluginDispatchServiceContainer();
                ResourceServiceProvider.Default.AddService(typeof(IPluginDispatchServiceContainer), dispatcher);
                var manager = new EsClientConfigManager();
                manager.Start();
                try
                {
                    // A request made before the worker waits is dropped, so it is repeated until one is taken.
                    Assert.True(WaitFor(() => { manager.RequestUpdate(); return root.Requests("/api/mc/auth/product/code/").Length >= 1; }));
                    // The dispatcher is restarted after the config was saved.
                    Assert.True(WaitFor(() => dispatcher.IsStarted));
                    var config = EsClientConfigUtils.ReadEsClientConfig();
                    Assert.Contains("HR", config.AuthProducts);
                    Assert.True(config.CustomerAgreementState.AgreeToTMS);
                    Assert.Equal("10.1.1.1:7512", config.SettingCenterAddress);
                    Assert.NotEmpty(root.Requests("/api/mc/auth/product/code/C001/", "token-1"));
                }
                finally
                {
                    // Stop wakes the worker, which runs one more pass before it ends.
                    manager.Stop();
                    Thread.Sleep(1500);
                    dispatcher.Stop();
                }
            }
        }

        [Fact]
        public void RefusedProductListKeepsTheStoredProducts()
        {
            using (var root = new ClientRoot())
            {
                root.Answer("GET", "api/mc/auth/product/code/_default", "{\"Code\":\"1\",\"ErrMsg\":\"no\"}");
                var manager = new EsClientConfigManager();
                manager.Start();
                try
                {
                    Assert.True(WaitFor(() => { manager.RequestUpdate(); return root.Requests("/api/mc/auth/product/code/").Length >= 1; }));
                    Thread.Sleep(500);
                    Assert.Equal(new[] { "E10" }, EsClientConfigUtils.ReadEsClientConfig().AuthProducts.ToArray());
                }
                finally
                {
                    manager.Stop();
                    Thread.Sleep(1500);
                }
            }
        }

        [Fact]
        public void ProxyCheckAndOperationLogReachTheCloudThroughTheProxyPort()
        {
            using (var root = new ClientRoot())
            using (var proxy = new LoggingProxy())
            {
                root.Answer("GET", "api/info", "ok");
                root.Answer("POST", "zentelix/escloudlog/operationLogMessage", "true");
                // The cloud by a name, not loopback, so that its requests take the proxy.
                System.IO.File.WriteAllText(PathUtils.EsCloudUrlPath, System.IO.File.ReadAllText(PathUtils.EsCloudUrlPath).Replace("127.0.0.1", "escloud.test"));
                var cloud = "http://escloud.test:" + root.Cloud.Port;
                var typed = new ProxyConfig { ProxyType = "3", ProxyAddress = "127.0.0.1", ProxyPort = proxy.Port.ToString() };
                Assert.True(ProxySetHelper.CheckProxy(typed));
                // Saved and applied as the service's UpdateProxyConfig does.
                ProxySetHelper.SaveProxyConfig(typed);
                ProxySetHelper.SetGlobalProxy(typed);

                RecordLogWriteHelper.AddOperationLog("Saved products", "OK");
                Assert.True(WaitFor(() => root.Requests("/zentelix/escloudlog/operationLogMessage", "Saved products").Length == 1));
                Assert.Contains("POST " + cloud + "/zentelix/escloudlog/operationLogMessage HTTP/1.1", proxy.Requests);

                // The older untyped form carries the port in the address.
                var config = EsClientConfigUtils.ReadEsClientConfig();
                config.ProxyType = null;
                config.ProxyAddress = "127.0.0.1:" + proxy.Port;
                EsClientConfigUtils.SaveEsClientConfig(config);
                System.Net.WebRequest.DefaultWebProxy = null;
                Assert.Equal("token-1", LicenseUtils.GetAccessToken(config.ProxyAddress));
                Assert.Contains("POST " + cloud + "/api/accesstoken HTTP/1.1", proxy.Requests);
            }
        }

        [Fact]
        public void PluginConfigUpdateSavesValidDefinitionsAndKeepsWrongOnesAside()
        {
            using (var root = new ClientRoot())
            {
                var valid = SerializationUtils.XmlSerialize(new PluginDefinition());
                root.Answer("GET", "api/pluginconfig/_default", SerializationUtils.JsonSerialization(
                    new PluginConfigUpdateResponse { Code = "0", DefaultPluginDefinition = valid, CustomizePluginDefinition = "<broken" }));
                var service = new PluginConfigUpdateService();
                int updated = 0;
                service.PluginConfigUpdated += (s, e) => updated++;

                Assert.True(service.Update());
                Assert.False(service.Update());

                Assert.Equal(1, updated);
                Assert.Equal(valid, System.IO.File.ReadAllText(PathUtils.PluginDefinitionPath));
                Assert.True(System.IO.File.Exists(PathUtils.CustomizePluginDefinitionPath + ".wrong"));
            }
        }
    }
}
