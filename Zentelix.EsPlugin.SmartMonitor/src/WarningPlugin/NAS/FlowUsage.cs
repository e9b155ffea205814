/*
 * Checks NAS traffic-usage alarms: the config cached under NasFlowUsageWarning and NasFlow goes,
 * with the Nas device and the FlowUsageWarning kind, to CommonActionControl.AlarmConfirm. Returned
 * warnings are pushed over MQTT on a separate thread, inserted via DbActionControl and returned as
 * JSON; with none, the result is false and carries no payload.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using NLog;
using Newtonsoft.Json;
namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.NAS
{
    public class FlowUsage : IPlugin
    {
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        /// <summary>
        /// Execute does not read this context.
        /// </summary>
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
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Nas, AlarmInfoClass.Item.FlowUsageWarning, new CacheHelper().LoadCloudPluginConfig("NasFlowUsageWarning", "NasFlow"));

                    // Only non-empty results are published, so an empty confirmation sends nothing
                    // to MQTT.
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = warnings;
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        // Yields this thread's time slice; no wait on the push thread follows.
                        Thread.Sleep(0);
                    }
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Nas.Warning.FlowUsage 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    // The exception is recorded through DbActionControl and not rethrown, so the
                    // timing line is skipped but the result still follows warnings.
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
                // Exceptions from InsertData, from serialization or from ExceptionLog end here
                // with success false and the text Error.
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
