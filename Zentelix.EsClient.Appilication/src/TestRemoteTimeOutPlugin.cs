using System;
using System.Threading;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 提供测试ZentelixEsCloud上云远程调用超时情况使用
    /// </summary>
    public class TestRemoteTimeOutPlugin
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
            // Blocks the calling thread for 120 seconds (1000 ms × 120) so the caller's timeout
            // handling can be tested.
            Thread.Sleep(1000*120);
            return new PluginExecuteResult(true, "Execute Success");
        }
        #endregion

        #region internal static Method

        internal static PluginConfig GetPluginConfig()
        {
            return new PluginConfig
            {
                TypeKey = "TestRemoteTimeOut",
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.TestRemoteTimeOutPlugin,Zentelix.EsClient.Appilication",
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
