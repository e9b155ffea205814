/*
 * Collects Mac working information through MacInfoControl.GetInfo and returns the list serialized
 * as JSON. When at least one entry came back, it also publishes the list on the
 * "Data/Mac/WorkingInfo" MQTT channel. Errors during collection or publishing are recorded by
 * DbActionControl.ExceptionLog and do not change the result shape. Only errors outside that block
 * produce the literal "Error." result.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartMonitor.InfoPlugin;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin
{
    public class Mac : IPlugin
    {
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                List<MacInfoClass> response = new List<MacInfoClass>();

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    response = new MacInfoControl().GetInfo();

                    // An empty result skips publishing entirely, so no empty message reaches the
                    // channel, but the empty list is still serialized and returned.
                    if (response.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();

                        mqttHelper.ChannelPath = "Data/Mac/WorkingInfo";
                        mqttHelper.infos = response;

                        Thread trd_MqttHelper = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        trd_MqttHelper.Start();
                        // Sleep(0) only gives up the rest of the current time slice so the new
                        // thread can be scheduled; it does not wait for the publish to finish.
                        Thread.Sleep(0);
                    }

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"Mac.Info.All 共花費{ts.TotalSeconds}秒");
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
