/*
 * Collects Windows working information using the cached cloud server roles and publishes it on the
 * "Data/Windows/WorkingInfo" MQTT channel. It then starts a pull on "Pull/Windows/HardwareInfo"
 * using the same MqttHelper. Both MQTT steps run only when at least one entry was collected. The
 * list is returned serialized as JSON either way.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin.Windows
{
    public class Working : IPlugin
    {
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                List<WorkingInfoClass> response = new List<WorkingInfoClass>();

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    CacheHelper cache = new CacheHelper();
                    var cloudServerRoles = cache.LoadCloudServerRoles();
                    response = new WorkingInfoControl().GetInfo(cloudServerRoles);

                    if (response.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();

                        mqttHelper.ChannelPath = "Data/Windows/WorkingInfo";
                        mqttHelper.infos = response;

                        new Thread(new ThreadStart(mqttHelper.PushToMQTT)).Start();
                        // Blocks the calling thread for three seconds after starting the push, so
                        // the pull starts at least 3000 ms later. Every non-empty run therefore
                        // takes at least that long, and the logged elapsed time includes the wait.
                        Thread.Sleep(3000);

                        // PullPath is set on the same helper the push thread is using, so the push
                        // thread and the pull thread share one MqttHelper object.
                        mqttHelper.PullPath = "Pull/Windows/HardwareInfo";
                        new Thread(new ThreadStart(mqttHelper.PullFromMQTT)).Start();
                        Thread.Sleep(0);
                    }

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"Windows.Info.Working 共花費{ts.TotalSeconds}秒");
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
