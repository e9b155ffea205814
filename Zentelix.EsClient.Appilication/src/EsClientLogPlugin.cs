using System;
using System.Collections.Generic;
using System.IO;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 远程获取EsClient日志：message.body.content is the day (yyyyMMdd, today when empty); returns
    /// that day's log files as EsClientLog JSON.
    /// </summary>
    public class EsClientLogPlugin
        : Zentelix.Common.ServiceComponent, IRemotePlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        /// <summary>
        /// Only remote invocation is supported.
        /// </summary>
        public PluginExecuteResult Execute()
        {
            throw new NotImplementedException();
        }

        public PluginExecuteResult ExecuteByRemote(DispatchMessage message)
        {
            string day = message == null || message.body == null || string.IsNullOrWhiteSpace(message.body.content)
                ? DateTime.Now.ToString("yyyyMMdd") : message.body.content.Trim();
            var logs = new List<EsClientLog>();
            var directory = new DirectoryInfo(Path.Combine(PathUtils.LogBasePath, Path.GetFileName(day)));
            if (directory.Exists)
            {
                foreach (var file in directory.GetFiles("*.log"))
                {
                    using (var stream = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var reader = new StreamReader(stream))
                    {
                        logs.Add(new EsClientLog { FileName = file.Name, LogContent = reader.ReadToEnd() });
                    }
                }
            }
            return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(logs));
        }

        internal static PluginConfig GetPluginConfig()
        {
            return new PluginConfig
            {
                TypeKey = "EsClientLog",
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.EsClientLogPlugin,Zentelix.EsClient.Appilication",
                UploadType = UploadType.T,
                ResetTimer = true,
                ExecuteDelay = 60,
                CollectionInterval = 60 * 10,
                EnableProducts = new System.Collections.ObjectModel.Collection<EnableProduct> {
                    new EnableProduct{ ProductCode = "ALL", EnableServerRoles = new System.Collections.ObjectModel.Collection<string>(){ "ALL"}}
                },
                Option = "",
                PluginType = PluginType.Debug,
                PluginCategory = PluginCategory.ByRemote,
                IsEnable = true
            };
        }
    }
}
