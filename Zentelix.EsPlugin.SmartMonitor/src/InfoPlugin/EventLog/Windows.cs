/*
 * Collects Windows event log entries, publishes them on the "Data/EventLog/Windows" MQTT channel,
 * and returns them serialized as JSON. Before collecting, it reads two values from CacheHelper:
 * the cached cloud server roles and the cached plugin interval for
 * "EventLogWindowsInfoCollecting". Both are passed to WindowsEventControl.GetInfo, so what is
 * collected depends on those cached values. Any exception from the cache reads or the collection
 * is logged through DbActionControl.ExceptionLog, and the initial empty list is returned.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.EventLog;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.EventLog;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin.EventLog
{
    public class Windows : IPlugin
    {
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                List<WindowsEventClass> response = new List<WindowsEventClass>();

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    CacheHelper cache = new CacheHelper();
                    var cloudServerRoles = cache.LoadCloudServerRoles();
                    // The key string has to match the name under which the interval was cached;
                    // the integer read here is passed to GetInfo unchanged.
                    int cloudPluginInterval = cache.LoadCloudPluginInterval("EventLogWindowsInfoCollecting");
                    response = new WindowsEventControl().GetInfo(cloudServerRoles, cloudPluginInterval);

                    MqttHelper mqttHelper = new MqttHelper();

                    mqttHelper.ChannelPath = "Data/EventLog/Windows";
                    mqttHelper.infos = response;

                    // PushToMQTT runs on a new thread that is never joined, so Execute can return
                    // while publishing is still in progress.
                    Thread trd_MqttHelper = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                    trd_MqttHelper.Start();
                    Thread.Sleep(0);

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"EventLog.Info.Windows 共花費{ts.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }

                return new PluginExecuteResult(false, SerializationUtils.JsonSerialization(response));
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
