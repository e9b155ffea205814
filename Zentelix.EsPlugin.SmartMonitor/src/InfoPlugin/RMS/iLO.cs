/*
 * Collects iLO remote management information through iLOInfoControl.GetInfo, publishes it on the
 * "Data/RMS/iLO" MQTT channel on a separate thread, and returns the list serialized as JSON.
 * ChannelPath and infos are set on the MqttHelper before its thread is started, so the new thread
 * sees both values when PushToMQTT begins.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.RMS;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin.RMS
{
    public class iLO : IPlugin
    {
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                // Replaced by the GetInfo result on success, and stays empty if GetInfo throws.
                List<iLOInfoClass> response = new List<iLOInfoClass>();

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    response = new iLOInfoControl().GetInfo();

                    MqttHelper mqttHelper = new MqttHelper();

                    mqttHelper.ChannelPath = "Data/RMS/iLO";
                    mqttHelper.infos = response;

                    Thread trd_MqttHelper = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                    trd_MqttHelper.Start();
                    Thread.Sleep(0);

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"RMS.Info.iLO 共花費{ts.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }

                return new PluginExecuteResult(false, SerializationUtils.JsonSerialization(response));
            }
            catch (Exception ex)
            {
                // The ErrorFile logger receives only exceptions that escape the inner catch; the
                // caller then gets "Error." instead of JSON.
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
