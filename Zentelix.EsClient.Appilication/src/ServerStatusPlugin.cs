/*
 * Provides a plugin that reports this server's status as one string, along with the default
 * registration for it. Execute joins the application base directory name, the ES id and the DNS
 * host name with "||". The id and host stay empty when reading them throws, so a result such as
 * "name||||" is still returned as a success. GetPluginConfig registers the plugin under the type
 * key ServerStatus and enables it for every product and server role through the "ALL" markers.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 统计服务器状态
    /// </summary>
    internal class ServerStatusPlugin : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            var esId = "";
            var host = "";
            try
            {
                var esClientConfig = EsClientConfigUtils.ReadEsClientConfig();
                // The single & evaluates both sides, so ReadEsId runs even when no client config
                // is read, and it runs a second time to fetch the value.
                if (esClientConfig != null & EsClientDeviceUtils.ReadEsId() != null)
                    esId = EsClientDeviceUtils.ReadEsId();
                host = System.Net.Dns.GetHostName();
            }
            catch
            { }

            // Called outside the try, so a failure here propagates to the caller.
            var version = GetVersion();

            return new PluginExecuteResult(true, version + "||" + esId + "||" + host);
        }

        /// <summary>
        /// Uses the name of the directory the application runs from as the version text.
        /// </summary>
        private static string GetVersion()
        {
            var di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            return di.Name;
        }

        /// <summary>
        /// Returns a new, enabled default configuration on each call, with no execution delay and
        /// an empty option string.
        /// </summary>
        internal static PluginConfig GetPluginConfig()
        {
            return new PluginConfig
            {
                TypeKey = "ServerStatus",
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.ServerStatusPlugin,Zentelix.EsClient.Appilication",
                UploadType = UploadType.I,
                CollectionInterval = 3600,
                EnableProducts = new Collection<EnableProduct>
                    {
                        new EnableProduct
                        {
                            ProductCode = "ALL", //适用于所有产品
                            EnableServerRoles = new Collection<string> {"ALL"}
                        }
                    },
                ResetTimer = true,
                ExecuteDelay = 0,
                Option = "",
                PluginType = PluginType.Base,
                IsEnable = true
            };
        }
    }
}
