/*
 * Collects software information for this computer, publishes it on the "Data/Windows/SoftwareInfo"
 * MQTT channel, and returns the same object serialized as JSON. The cached cloud server roles are
 * read from CacheHelper and passed to SoftwareInfoControl.GetInfo. The computer's placement and
 * name are read from the nested ComputerInfo object, not from the top level. A missing placement
 * is filled from the cached placement point before publishing.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows;
using NLog;
using System;
using System.Diagnostics;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin.Windows
{
    public class Software : IPlugin
    {
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                SoftwareInfoClass response = new SoftwareInfoClass();

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    CacheHelper cache = new CacheHelper();
                    var cloudServerRoles = cache.LoadCloudServerRoles();
                    response = new SoftwareInfoControl().GetInfo(cloudServerRoles);
                    // This reads through ComputerInfo, so a null ComputerInfo in the result throws
                    // here. The run then ends in ExceptionLog, and the collected object is still
                    // returned.
                    if (string.IsNullOrEmpty(response.ComputerInfo.ComputerPlacement))
                        response.ComputerInfo.ComputerPlacement = cache.LocadCloudPlacementPoint();

                    // Without a computer name the object is not published, but it is still
                    // serialized and returned to the caller.
                    if (!string.IsNullOrEmpty(response.ComputerInfo.ComputerName))
                    {
                        MqttHelper mqttHelper = new MqttHelper();

                        mqttHelper.ChannelPath = "Data/Windows/SoftwareInfo";
                        mqttHelper.infos = response;

                        Thread trd_MqttHelper = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        trd_MqttHelper.Start();
                        Thread.Sleep(0);
                    }

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"Windows.Info.Software 共花費{ts.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }

                // If GetInfo itself threw, the default SoftwareInfoClass created above is what
                // gets serialized.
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
