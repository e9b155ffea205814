/*
 * Confirms NAS sent-traffic alarms using the config cached under NasFlowSentWarning and NasUpload.
 * Any Record warnings returned by CommonActionControl.AlarmConfirm are published to
 * Data/All/AlarmInfo on a background thread, written through DbActionControl.InsertData and
 * returned as JSON with success true. No state survives between calls.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using NLog;
using Newtonsoft.Json;
namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.NAS
{
    public class FlowSent : IPlugin
    {
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                // The default is an empty list so that the Count check below still runs, yielding
                // (false, null), when confirmation throws.
                var warnings = new List<Record>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Nas, AlarmInfoClass.Item.FlowSentWarning, new CacheHelper().LoadCloudPluginConfig("NasFlowSentWarning", "NasUpload"));
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = warnings;
                        // The thread is started but not joined, so Execute neither waits for MQTT
                        // delivery nor catches exceptions raised on that thread.
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        Thread.Sleep(0);

                    }
                    // Timing stops after the thread starts, so it measures config loading and
                    // confirmation, not the send.
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Nas.Warning.FlowSent 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    // If the exception comes after warnings was assigned, those warnings are still
                    // inserted and returned below.
                    new DbActionControl().ExceptionLog(ex);
                }
                if (warnings.Count > 0)
                {
                    new DbActionControl().InsertData(warnings);
                    // Example: four warnings give success true and a four-item JSON array.
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(warnings, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);

            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
