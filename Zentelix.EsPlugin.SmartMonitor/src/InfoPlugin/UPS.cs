/*
 * Collects UPS working information through UpsInfoControl.GetInfo, publishes it on the
 * "Data/UPS/WorkingInfo" MQTT channel when the list is not empty, and returns the list serialized
 * as JSON.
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
    public class UPS : IPlugin
    {
        /// <summary>
        /// Both loggers are static, so every instance of this class shares them; NLog's LogManager
        /// resolves them by the logger names "InfoFile" and "ErrorFile".
        /// </summary>
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                List<UpsInfoClass> response = new List<UpsInfoClass>();

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    response = new UpsInfoControl().GetInfo();

                    // Publishing requires at least one entry; an empty list is returned but never
                    // sent.
                    if (response.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();

                        mqttHelper.ChannelPath = "Data/UPS/WorkingInfo";
                        mqttHelper.infos = response;

                        Thread trd_MqttHelper = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        trd_MqttHelper.Start();
                        Thread.Sleep(0);
                    }

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"UPS.Info.All 共花費{ts.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    // If the exception comes after GetInfo, response already holds the collected
                    // list, and that list is returned even though it may not have been published.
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
