/*
 * Confirms NAS HealthStatusWarning alarms by passing that kind and the config cached under
 * NasHddStatusWarning and NasHddStatus to CommonActionControl.AlarmConfirm. Found warnings are
 * published to Data/All/AlarmInfo on an unjoined thread, stored via DbActionControl and returned
 * as JSON. If none are found, the result is (false, null).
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
    public class HddStatus : IPlugin
    {
        /// <summary>
        /// InfoFile gets the elapsed-seconds debug line, and ErrorFile gets exceptions caught by
        /// the outer handler.
        /// </summary>
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                // Empty by default, so a failed confirmation falls through to (false, null).
                var warnings = new List<Record>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Nas, AlarmInfoClass.Item.HealthStatusWarning, new CacheHelper().LoadCloudPluginConfig("NasHddStatusWarning", "NasHddStatus"));
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = warnings;
                        // Shares the warnings list with the insert and serialization below, which
                        // run while the push thread may still be reading it.
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        Thread.Sleep(0);
                    }
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Nas.Warning.HddStatus 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    // The exception is swallowed; warnings assigned before the failure are still
                    // inserted and returned.
                    new DbActionControl().ExceptionLog(ex);
                    
                }
                if (warnings.Count > 0)
                {
                    new DbActionControl().InsertData(warnings);
                    // With two confirmed records, the caller gets true plus a two-element JSON
                    // array.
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
