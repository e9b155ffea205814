using System;

namespace Zentelix.EsClient.Appilication
{
	/// <summary>
	/// Forces a full garbage collection every 10 minutes, starting one minute after start-up.
	/// </summary>
	internal class GCColloctePlugin 
        : Zentelix.Common.ServiceComponent, IPlugin
	{
        public PluginExecuteContext PluginExecuteContext { get; set; }

		public PluginExecuteResult Execute()
		{
			var esUpdate = EsCloudUrlUtils.EsUpdate;
            GCCollect();
			return new PluginExecuteResult(false, "");
		}

        #region Private Method

        void GCCollect()
        {
            // Collects, lets finalizers run, then collects again so that objects freed by those
            // finalizers are reclaimed in the same pass.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        #endregion

        #region internal static Method

        internal static PluginConfig GetPluginConfig()
        {
            return new PluginConfig
            {
                TypeKey = "GCCollect",
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.GCColloctePlugin,Zentelix.EsClient.Appilication",
                UploadType = UploadType.T,
                ResetTimer = true,
                ExecuteDelay = 60,
                CollectionInterval = 60 * 10,
                EnableProducts = new System.Collections.ObjectModel.Collection<EnableProduct> {
					new EnableProduct{ ProductCode = "ALL", EnableServerRoles = new System.Collections.ObjectModel.Collection<string>(){	"ALL"}}
				},
                Option = "",
                PluginType = PluginType.Base,
                IsEnable = true
            };
        }

        #endregion

    }
}
