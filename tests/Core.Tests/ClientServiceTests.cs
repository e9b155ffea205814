using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zentelix.Common;
using Zentelix.EsClient.Appilication;

namespace Core.Tests
{
    public class ClientServiceTests
    {
        private static CustomizePluginConfig Custom(string typeKey, string type, int interval, string product = "ALL")
        {
            return new CustomizePluginConfig
            {
                TypeKey = typeKey,
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication." + type + ",Zentelix.EsClient.Appilication",
                PluginType = PluginType.Base,
                PluginCategory = PluginCategory.Normal,
                UploadType = UploadType.I,
                ExecuteDelay = 0,
                CollectionInterval = interval,
                ResetTimer = true,
                IsEnable = true,
                EnableProducts = new Collection<EnableProduct> { new EnableProduct { ProductCode = product, EnableServerRoles = new Collection<string> { "ALL" } } }
            };
        }

        private static void WriteCustomDefinition(params CustomizePluginConfig[] configs)
        {
            var definition = new CustomizePluginDefinition();
            foreach (var config in configs)
                definition.PluginConfigs.Add(config);
            File.WriteAllText(PathUtils.CustomizePluginDefinitionPath, SerializationUtils.XmlSerialize(definition));
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until)
            {
                if (condition())
                    return true;
                Thread.Sleep(200);
            }
            return condition();
        }

        /// <summary>The scheduler and the upload service, as the client service runs them, while the check runs.</summary>
        private static void WithDispatcher(Action check)
        {
            var upload = new DataUploadService();
            ResourceServiceProvider.Default.AddService(typeof(IDataUploadService), upload);
            var dispatcher = new PluginDispatchServiceContainer();
            upload.Start();
            dispatcher.Start();
            try
            {
                check();
            }
            finally
            {
                dispatcher.Stop();
                upload.Stop();
            }
        }

        [Fact]
        public void ScheduledPluginsRunOnTheirIntervalsAndUploadsReachTheCloud()
        {
            using (var root = new ClientRoot())
            {
                WriteCustomDefinition(Custom("ServerStatus", "ServerStatusPlugin", 1), Custom("HeartBeat", "HeartBeatPlugin", 3600),
                    Custom("HrStatus", "ServerStatusPlugin", 1, "HR"));
                WithDispatcher(() =>
                {
                    Assert.True(WaitFor(() => root.Requests("/api/upload/ServerStatus").Length >= 2));
                    Assert.True(WaitFor(() => root.Requests("/api/upload/HeartBeat").Length == 1));
                    Assert.Contains("SVC00001", root.Requests("/api/upload/HeartBeat")[0].Replace("\\\"", "\""));
                });
                // HR is installed nowhere and authorised for nobody: its plugin never ran.
                Assert.Empty(root.Requests("/api/upload/HrStatus"));
                Assert.False(File.Exists(Path.Combine(PathUtils.PluginExecuteRecordPath, "HrStatus.record")));
                Assert.True(File.Exists(Path.Combine(PathUtils.PluginExecuteRecordPath, "ServerStatus.record")));
            }
        }

        [Fact]
        public void CountingPluginsKeepTheirStateBetweenRuns()
        {
            using (var root = new ClientRoot())
            {
                var counter = Custom("PerformCounter", "", 1);
                counter.AssemblyQualifiedName = "Zentelix.EsPlugin.Common.PerformCounterPlugin,Zentelix.EsPlugin.Common";
                counter.Option = "MONOMEM||Mono Memory||Available Physical Memory";
                // Every sample passes; it fires when 2 of the last 3 did, then is held back for an hour.
                var warning = Custom("LockWaitTimeWarning", "", 1);
                warning.AssemblyQualifiedName = "Zentelix.EsPlugin.Common.LockWaitTimeWarningPlugin,Zentelix.EsPlugin.Common";
                warning.Option = "<WarningOption><WarningConditions><WarningCondition><WarningLevel>Warning</WarningLevel><WarningField>Value</WarningField>" +
                    "<WarningInterval>3600</WarningInterval><Total>3</Total><Abnormal>2</Abnormal><AbnormalValue>-1</AbnormalValue>" +
                    "<CompareOperator>Gt</CompareOperator></WarningCondition></WarningConditions></WarningOption>";
                WriteCustomDefinition(counter, warning);
                WithDispatcher(() =>
                {
                    // The summary goes up after the tenth reading.
                    Assert.True(WaitFor(() => root.Requests("/api/upload/PerformCounter").Length == 1, 40));
                    Assert.Single(root.Requests("/api/upload/LockWaitTimeWarning"));
                });
            }
        }

        [Fact]
        public void UnregisteredClientRunsNoBasePlugin()
        {
            using (var root = new ClientRoot(registered: false))
            {
                WriteCustomDefinition(Custom("ServerStatus", "ServerStatusPlugin", 1));
                var dispatcher = new PluginDispatchServiceContainer();
                dispatcher.Start();
                Thread.Sleep(2000);
                dispatcher.Stop();
                Assert.Empty(Directory.GetFiles(PathUtils.SendDataPath));
            }
        }

        [Fact]
        public void LogsCleanDeletesOnlyOldFiles()
        {
            using (new ClientRoot())
            {
                var oldLog = Path.Combine(PathUtils.LogBasePath, "20200101", "old.log");
                Directory.CreateDirectory(Path.GetDirectoryName(oldLog));
                File.WriteAllText(oldLog, "old");
                File.SetLastAccessTime(oldLog, DateTime.Now.AddDays(-EsClientParameter.LogsCleanDays - 1));
                var newLog = Path.Combine(PathUtils.LogBasePath, "new.log");
                File.WriteAllText(newLog, "new");

                new EsClientLogsCleanPlugin().Execute();

                Assert.False(File.Exists(oldLog));
                Assert.True(File.Exists(newLog));
            }
        }

        [Fact]
        public void UploadServiceKeepsFileWhenCloudRefuses()
        {
            using (var root = new ClientRoot())
            {
                root.Answer("POST", "api/upload/_default.status", "500");
                File.WriteAllText(Path.Combine(PathUtils.SendDataPath, "I_ServerStatus_20260101000000000_W.txt"), "{}" + PluginDispatchServiceContainer.SplitString);
                Assert.Equal(0, new DataUploadService().UploadWaitingFiles());
                Assert.Single(Directory.GetFiles(PathUtils.SendDataPath));
                File.Delete(Path.Combine(root.CloudData, "POST", "api", "upload", "_default.status"));
                Assert.Equal(1, new DataUploadService().UploadWaitingFiles());
                Assert.Empty(Directory.GetFiles(PathUtils.SendDataPath));
            }
        }
    }
}
