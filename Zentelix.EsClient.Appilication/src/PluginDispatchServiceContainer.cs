using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Zentelix.Common;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Runs the Normal plugins of the definition list: each one that its agreement and products
    /// allow is created from its assembly-qualified name, run after ExecuteDelay seconds (or one
    /// interval after the last run in its {typeKey}.record), then every CollectionInterval
    /// seconds. What a plugin returns with NeedUpload is written to the send folder as UploadData
    /// and handed to the upload service.
    /// </summary>
    internal sealed class PluginDispatchServiceContainer : ServiceComponent, IPluginDispatchServiceContainer
    {
        private const string LogFileName = "PluginDispatchServiceContainer";
        internal const string SplitString = "4dec3227-4ad5-48b8-b766-49b4509138cc";

        private readonly object _lockObj = new object();
        private readonly Dictionary<string, Timer> _timers = new Dictionary<string, Timer>();
        private readonly Dictionary<string, PluginConfig> _configs = new Dictionary<string, PluginConfig>();
        private readonly HashSet<string> _running = new HashSet<string>();
        private readonly Dictionary<string, DateTime> _nextRun = new Dictionary<string, DateTime>();
        // One plugin object per scheduled typeKey: the plugins keep their state between runs.
        private readonly Dictionary<string, IPlugin> _plugins = new Dictionary<string, IPlugin>();

        public PluginDispatchServiceContainer()
        {
            ProductCustomData = new Dictionary<string, object>();
        }

        public Dictionary<string, object> ProductCustomData { get; set; }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            lock (_lockObj)
            {
                if (IsStarted)
                    return;
                EsClientConfig esConfig = EsClientConfigUtils.ReadEsClientConfig(LogFileName);
                var definition = PluginConfigHelper.ReadPluginDefinition(PluginCategory.Normal, LogFileName);
                foreach (var pluginConfig in definition.PluginConfigs)
                {
                    if (pluginConfig.PluginCategory != PluginCategory.Normal || string.IsNullOrEmpty(pluginConfig.TypeKey))
                        continue;
                    if (!PluginConfigHelper.CheckEnableByAgreement(esConfig.CustomerAgreementState, pluginConfig.PluginType))
                    {
                        OperationLog(PluginConfigHelper.GetAgreementNotLoadedLog(pluginConfig, esConfig.CustomerAgreementState));
                        continue;
                    }
                    Collection<Product> products;
                    if (!PluginConfigHelper.TryGetPluginExecuteProducts(esConfig.CurrentProducts, pluginConfig.EnableProducts, esConfig.AuthProducts, out products))
                    {
                        OperationLog(PluginConfigHelper.GetProductRoleNotLoadedLog(pluginConfig, esConfig.CurrentProducts, esConfig.AuthProducts));
                        continue;
                    }
                    _configs[pluginConfig.TypeKey] = pluginConfig;
                    Schedule(pluginConfig, products);
                }
                IsStarted = true;
                OperationLog("Started: " + string.Join(",", _configs.Keys));
            }
        }

        public void Stop()
        {
            lock (_lockObj)
            {
                foreach (var timer in _timers.Values)
                    timer.Dispose();
                _timers.Clear();
                List<string> typeKeys;
                lock (_plugins)
                    typeKeys = new List<string>(_plugins.Keys);
                foreach (var typeKey in typeKeys)
                    ReleasePlugin(typeKey);
                _configs.Clear();
                IsStarted = false;
            }
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// Schedules one plugin again from its record, e.g. after its record file was changed.
        /// </summary>
        public void Restart(string typekey)
        {
            lock (_lockObj)
            {
                Timer timer;
                PluginConfig pluginConfig;
                if (!_configs.TryGetValue(typekey, out pluginConfig))
                {
                    OperationLog("Restart: plugin not loaded " + typekey);
                    return;
                }
                if (_timers.TryGetValue(typekey, out timer))
                {
                    timer.Dispose();
                    _timers.Remove(typekey);
                }
                EsClientConfig esConfig = EsClientConfigUtils.ReadEsClientConfig(LogFileName);
                Collection<Product> products;
                if (PluginConfigHelper.TryGetPluginExecuteProducts(esConfig.CurrentProducts, pluginConfig.EnableProducts, esConfig.AuthProducts, out products))
                    Schedule(pluginConfig, products);
            }
        }

        /// <summary>
        /// Creates the folders the plugins write to.
        /// </summary>
        public void PrepareDataFiles()
        {
            PathUtils.IssueDirectoryPathExist(PathUtils.CollectedDataPath);
            PathUtils.IssueDirectoryPathExist(PathUtils.SendDataPath);
            PathUtils.IssueDirectoryPathExist(PathUtils.PluginExecuteRecordPath);
        }

        private void Schedule(PluginConfig pluginConfig, Collection<Product> products)
        {
            var interval = TimeSpan.FromSeconds(Math.Max(1, pluginConfig.CollectionInterval));
            var due = TimeSpan.FromSeconds(Math.Max(0, pluginConfig.ExecuteDelay));
            var record = ReadRecord(pluginConfig.TypeKey);
            if (record != null && !pluginConfig.ResetTimer)
            {
                var next = record.LastExecuteTime + interval - DateTime.Now;
                due = next > due ? next : due;
            }
            var context = new PluginExecuteContext(pluginConfig, products, Dns.GetHostName());
            ReleasePlugin(pluginConfig.TypeKey);
            lock (_nextRun)
            {
                _nextRun[pluginConfig.TypeKey] = DateTime.Now + due;
            }
            _timers[pluginConfig.TypeKey] = new Timer(_ => Run(context), null, due, interval);
        }

        private void Run(PluginExecuteContext context)
        {
            var typeKey = context.PluginConfig.TypeKey;
            lock (_running)
            {
                // A run still going when its next turn comes is not started twice.
                if (!_running.Add(typeKey))
                    return;
            }
            IPlugin plugin = null;
            try
            {
                // The record keeps the scheduled time, so that the plan stays on its clock time.
                DateTime scheduled;
                lock (_nextRun)
                {
                    if (!_nextRun.TryGetValue(typeKey, out scheduled))
                        scheduled = DateTime.Now;
                    _nextRun[typeKey] = scheduled + TimeSpan.FromSeconds(Math.Max(1, context.PluginConfig.CollectionInterval));
                }
                WriteRecord(typeKey, scheduled);
                lock (_plugins)
                {
                    if (!_plugins.TryGetValue(typeKey, out plugin))
                    {
                        plugin = (IPlugin)Activator.CreateInstance(Type.GetType(context.PluginConfig.AssemblyQualifiedName, true));
                        Connection(plugin, ResourceServiceProvider, ServiceCallContext);
                        _plugins[typeKey] = plugin;
                    }
                }
                plugin.PluginExecuteContext = context;
                var result = plugin.Execute();
                OperationLog(string.Format("Executed {0}: NeedUpload={1}", typeKey, result != null && result.NeedUpload));
                if (result != null && result.NeedUpload)
                    RequestUpload(context, result.DataContent);
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "Execute " + typeKey, ex);
            }
            finally
            {
                lock (_running)
                {
                    _running.Remove(typeKey);
                }
            }
        }

        /// <summary>
        /// Disconnects and disposes the plugin object of a typeKey; its next run makes a new one.
        /// </summary>
        private void ReleasePlugin(string typeKey)
        {
            IPlugin plugin;
            lock (_plugins)
            {
                if (!_plugins.TryGetValue(typeKey, out plugin))
                    return;
                _plugins.Remove(typeKey);
            }
            Disconnection(plugin as IServiceComponent);
            var disposer = plugin as IDisposable;
            if (disposer != null)
                disposer.Dispose();
        }

        private void RequestUpload(PluginExecuteContext context, string dataContent)
        {
            var uploadData = new UploadData
            {
                Products = context.CurrentProducts,
                ServerName = context.ServerName,
                CollectedTime = DateTime.Now,
                DataContent = dataContent
            };
            var fileName = context.PluginConfig.UploadType + "_" + context.PluginConfig.TypeKey + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_W.txt";
            File.WriteAllText(Path.Combine(context.SendDataPath, fileName), SerializationUtils.JsonSerialization(uploadData) + SplitString, Encoding.UTF8);
            IDataUploadService uploadService;
            if (TryGetService(out uploadService))
                uploadService.RequestUpload();
        }

        private static string RecordPath(string typeKey)
        {
            return Path.Combine(PathUtils.PluginExecuteRecordPath, typeKey + ".record");
        }

        private static ExecuteRecord ReadRecord(string typeKey)
        {
            try
            {
                var path = RecordPath(typeKey);
                return File.Exists(path) ? SerializationUtils.XmlDeserializeFromFile<ExecuteRecord>(path) : null;
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "ReadRecord " + typeKey, ex);
                return null;
            }
        }

        private static void WriteRecord(string typeKey, DateTime time)
        {
            File.WriteAllText(RecordPath(typeKey), SerializationUtils.XmlSerialize(new ExecuteRecord { TypeKey = typeKey, LastExecuteTime = time }));
        }

        private static void OperationLog(string message)
        {
            FileLog.LogOperation(LogFileName, message);
        }
    }
}
