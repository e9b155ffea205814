using System;
using System.Text;
using System.Diagnostics;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 监测EsUpdate服务器地址变更插件
    /// </summary>
	internal class EsUpdateUrlCheckPlugin
        :Zentelix.Common.ServiceComponent, IPlugin
	{
        const string LogFileName = "EsUpdateUrlCheckPlugin";

        /// <summary>
        /// 存储上一次ESUpdate地址
        /// </summary>
        static string _oldUpdateUrl;

        public PluginExecuteContext PluginExecuteContext { get; set; }


        /// <summary>
        /// Restarts the update service when the EsUpdate address differs from the last one seen.
        /// The first call only records the address.
        /// </summary>
        public PluginExecuteResult Execute()
        {
            // The address is copied into a local first, so the comparison and the log use one
            // consistent value even if the field changes.
            string oldUrl = _oldUpdateUrl;
            //此为程序启动后第一次调用必须要的初始化值
            if (String.IsNullOrWhiteSpace(oldUrl))
            {
                _oldUpdateUrl = EsCloudUrlUtils.EsUpdate;
                // There is no earlier value to compare with yet, so the first run never restarts
                // the service.
                return new PluginExecuteResult(false, null);
            }

            string newUpdateUrl = EsCloudUrlUtils.EsUpdate;
            if (oldUrl != newUpdateUrl)
            {
                StringBuilder logContent =
                    new StringBuilder("updateUrl difference newUpdateUrl:");
                logContent.Append(newUpdateUrl);
                logContent.Append(" oldUpdateUrl:");
                logContent.Append(oldUrl);
                logContent.Append("do Restart Service IProgramUpdateService.");
                DebugLog(logContent.ToString());

                IProgramUpdateService update;
                // If the service cannot be resolved, nothing is restarted, but the new address is
                // still stored below, so no restart is attempted again for that change.
                if (TryGetService(out update))
                {
                    try
                    {
                        update.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IProgramUpdateService", ex);
                    }

                    DebugLog("Restart Service IProgramUpdateService finished.");
                }

                // Stored even after a failed restart, so a failure is not retried on later runs.
                _oldUpdateUrl = newUpdateUrl;
            }

            return new PluginExecuteResult(false, null);
        }

        #region internal static Method

        internal static PluginConfig GetPluginConfig()
        {
            return new PluginConfig
            {
                TypeKey = LogFileName,
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.EsUpdateUrlCheckPlugin,Zentelix.EsClient.Appilication",
                UploadType = UploadType.I,
                ResetTimer = true,
                ExecuteDelay = 30+5,
                CollectionInterval = 60 * 60,
                EnableProducts = new System.Collections.ObjectModel.Collection<EnableProduct> {
					new EnableProduct{ ProductCode = "ALL", EnableServerRoles = new System.Collections.ObjectModel.Collection<string>(){	"ALL"}}
				},
                Option = "",
                PluginType = PluginType.Internal,
                IsEnable = true
            };
        }

        #endregion

        #region Log

        static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        [Conditional("DEBUG")]
        static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }

        #endregion
	}

}
