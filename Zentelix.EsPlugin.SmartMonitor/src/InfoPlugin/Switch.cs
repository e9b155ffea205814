/*
 * Collects switch working information through SwitchInfoControl.GetInfo. When at least one entry
 * is reported, it publishes the list on the "Data/Switch/WorkingInfo" MQTT channel. The list is
 * returned serialized as JSON whether or not it was published, and the elapsed time is written to
 * the InfoFile logger.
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
    public class Switch : IPlugin
    {
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                List<SwitchInfoClass> response = new List<SwitchInfoClass>();

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    response = new SwitchInfoControl().GetInfo();

                    // With a count of zero, no MqttHelper or thread is created. With, say, three
                    // entries, the whole list of three is handed to a single helper.
                    if (response.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();

                        mqttHelper.ChannelPath = "Data/Switch/WorkingInfo";
                        mqttHelper.infos = response;

                        Thread trd_MqttHelper = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        trd_MqttHelper.Start();
                        Thread.Sleep(0);
                    }

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"Switch.Info.All 共花費{ts.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    // Errors are logged here through DbActionControl rather than the static
                    // ErrorLogger, and the method then falls through to return whatever response
                    // holds.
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
