/*
 * Checks NAS HddUsageWarning alarms using the config cached under NasHddUsageWarning and NasHdd.
 * Records returned by CommonActionControl.AlarmConfirm go to the Data/All/AlarmInfo MQTT channel
 * on a background thread, then to DbActionControl.InsertData, then to the caller as JSON with
 * success true. An empty list returns false with null.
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
    public class HddUsage : IPlugin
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
                    // A throw here leaves warnings as the empty list above, so nothing is
                    // published or inserted.
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Nas, AlarmInfoClass.Item.HddUsageWarning, new CacheHelper().LoadCloudPluginConfig("NasHddUsageWarning", "NasHdd"));
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = warnings;
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        // Sleep(0) only yields the time slice; it does not wait for the push.
                        Thread.Sleep(0);

                    }
                    // Elapsed time excludes MQTT delivery, since the push thread is only started,
                    // not awaited.
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Nas.Warning.HddUsage 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    // Errors go to DbActionControl.ExceptionLog; if that call throws, the outer
                    // catch returns (false, "Error.").
                    new DbActionControl().ExceptionLog(ex);
                }
                if (warnings.Count > 0)
                {
                    new DbActionControl().InsertData(warnings);
                    // Example: five warnings yield success true and a five-item JSON array.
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
