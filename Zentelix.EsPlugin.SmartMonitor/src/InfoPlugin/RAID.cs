/*
 * Collects RAID working information through RaidInfoControl.GetInfo, publishes it on the
 * "Data/Raid/WorkingInfo" MQTT channel, and returns it serialized as JSON. The elapsed time is
 * written to the InfoFile logger.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin
{
    public class RAID : IPlugin
    {
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                List<RaidInfoClass> response = new List<RaidInfoClass>();

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    // If GetInfo throws, the catch below logs the exception through
                    // DbActionControl and skips the rest, so neither an MQTT message nor a timing
                    // entry is written for that run.
                    response = new RaidInfoControl().GetInfo();

                    MqttHelper mqttHelper = new MqttHelper();

                    mqttHelper.ChannelPath = "Data/Raid/WorkingInfo";
                    mqttHelper.infos = response;

                    Thread trd_MqttHelper = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                    trd_MqttHelper.Start();
                    Thread.Sleep(0);

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    // TotalSeconds is a double, so a run of 1.5 seconds is logged as 1.5 rather
                    // than rounded to a whole number.
                    InfoLogger.Debug($"RAID.Info.All 共花費{ts.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }

                return new PluginExecuteResult(false, SerializationUtils.JsonSerialization(response));
            }
            catch (Exception ex)
            {
                // Reached only when something outside the inner block fails, such as the
                // serialization or the exception logging itself.
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
