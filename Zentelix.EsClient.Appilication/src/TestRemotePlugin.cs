using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 提供测试ZentelixEsCloud上云逻辑中远程调用功能
    /// </summary>
    public class TestRemotePlugin
        : Zentelix.Common.ServiceComponent, IRemotePlugin
    {
        #region IRemotePlugin Members

        public PluginExecuteContext PluginExecuteContext { get; set; }

        /// <summary>
        /// Only remote invocation is supported; a scheduled run throws.
        /// </summary>
        public PluginExecuteResult Execute()
        {
            throw new NotImplementedException();
        }

        public PluginExecuteResult ExecuteByRemote(DispatchMessage message)
        {
            // Always succeeds with a fixed message, for checking the remote-call path end to end.
            return new PluginExecuteResult(true, "Execute Success");
        }
        #endregion

        #region internal static Method

        internal static PluginConfig GetPluginConfig()
        {
            return new PluginConfig
            {
                TypeKey = "TestRemote",
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.TestRemotePlugin,Zentelix.EsClient.Appilication",
                UploadType = UploadType.T,
                ResetTimer = true,
                ExecuteDelay = 60,
                CollectionInterval = 60 * 10,
                EnableProducts = new System.Collections.ObjectModel.Collection<EnableProduct> {
					new EnableProduct{ ProductCode = "ALL", EnableServerRoles = new System.Collections.ObjectModel.Collection<string>(){	"ALL"}}
				},
                Option = "",
                PluginType = PluginType.Debug,
                PluginCategory = PluginCategory.ByRemote,
                IsEnable = true
            };
        }

        #endregion
    }

}
