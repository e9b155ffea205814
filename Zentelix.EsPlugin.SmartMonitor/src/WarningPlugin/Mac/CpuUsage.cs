/*
 * Checks Mac CPU usage alarms: CommonActionControl.AlarmConfirm receives the Mac device, the
 * CpuUsageWarning kind and the config cached under MacCpuUsageWarning and MacCpu, and returns
 * Record warnings. A non-empty list is published over MQTT on a background thread, then inserted
 * through DbActionControl and returned as JSON with success true.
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
    public class CpuUsage : IPlugin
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
                    // If this throws, warnings stays the empty list from above and the method
                    // returns (false, null).
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Mac, AlarmInfoClass.Item.CpuUsageWarning, new CacheHelper().LoadCloudPluginConfig("MacCpuUsageWarning", "MacCpu"));
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = warnings;
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        Thread.Sleep(0);
                    }
                    // Timing ends once the push thread is started, so MQTT delivery time is not
                    // included.
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Mac.Warning.CpuUsage 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    // The exception is logged via DbActionControl and not rethrown; a list that
                    // was already assigned still reaches the insert below.
                    new DbActionControl().ExceptionLog(ex);
                    
                }
                if (warnings.Count > 0)
                {
                    new DbActionControl().InsertData(warnings);
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(warnings,new FormatModelConverter(typeof(Guid),typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);

            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Failures in the insert, in serialization or in ExceptionLog land here and return
                // failure with the fixed message Error.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
