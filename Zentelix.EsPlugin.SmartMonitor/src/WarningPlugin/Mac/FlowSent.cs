/*
 * Checks Mac sent-traffic alarms by passing the config cached under MacFlowSentWarning and
 * MacUpload to CommonActionControl.AlarmConfirm. A non-empty list is pushed to Data/All/AlarmInfo
 * over MQTT on its own thread, inserted with DbActionControl and returned as JSON. An empty list
 * returns false with a null payload.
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
namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.Mac
{
    public class FlowSent : IPlugin
    {
        /// <summary>
        /// These are static NLog loggers shared by all instances of this class: InfoFile for timing
        /// and ErrorFile for escaped exceptions.
        /// </summary>
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                var warnings = new List<Record>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Mac, AlarmInfoClass.Item.FlowSentWarning, new CacheHelper().LoadCloudPluginConfig("MacFlowSentWarning", "MacUpload"));
                    // Count >= 1 here and Count > 0 below are the same test; both skip work for an
                    // empty list.
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = warnings;
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        // Sleep(0) only yields the time slice, so the push may still be running
                        // when Execute returns.
                        Thread.Sleep(0);

                    }
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Mac.Warning.FlowSent 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    // The exception is swallowed; when AlarmConfirm itself threw, warnings is
                    // still empty and the call ends in (false, null).
                    new DbActionControl().ExceptionLog(ex);
                    
                }
                if (warnings.Count > 0)
                {
                    new DbActionControl().InsertData(warnings);
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(warnings, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);

            }
            catch (Exception ex)
            {
                // Reached when code outside the inner try fails, such as InsertData or
                // serialization.
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
