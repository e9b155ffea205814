using System;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 提供测试ZentelixEsCloud上云远程调用直接发生异常情况使用
    /// </summary>
    public class TestRemoteExceptionPlugin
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
            // Throws on purpose so the cloud side's handling of a failing remote call can be
            // exercised.
            throw new Exception("Test Remote Exception");
        }
        #endregion

        #region internal static Method

        internal static PluginConfig GetPluginConfig()
        {
            return new PluginConfig
            {
                TypeKey = "TestRemoteException",
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.TestRemoteExceptionPlugin,Zentelix.EsClient.Appilication",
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
