/*
 * Confirms NAS RamUsageWarning alarms with the config cached under NasRamUsageWarning and NasRam.
 * Any Record warnings returned are pushed over MQTT to Data/All/AlarmInfo on their own thread,
 * inserted with DbActionControl and returned as JSON; if there are none, the result is (false,
 * null). Helpers are created per call and nothing is kept between calls.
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
    public class RamUsage : IPlugin
    {
        /// <summary>
        /// These are static NLog loggers: InfoFile for timing debug output and ErrorFile for
        /// exceptions that reach the outer catch.
        /// </summary>
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                // The empty default keeps the Count check below valid when confirmation throws, so
                // the call ends in (false, null).
                var warnings = new List<Record>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Nas, AlarmInfoClass.Item.RamUsageWarning, new CacheHelper().LoadCloudPluginConfig("NasRamUsageWarning", "NasRam"));
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = warnings;
                        // The thread is not joined, so the insert and return below can run while
                        // it still reads warnings.
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        Thread.Sleep(0);
                    }
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Nas.Warning.RamUsage 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    // The exception is logged and not rethrown; warnings assigned before the
                    // failure still reach the insert.
                    new DbActionControl().ExceptionLog(ex);
                }
                if (warnings.Count > 0)
                {

                    new DbActionControl().InsertData(warnings);

                    // With three records, the result is true plus a three-element JSON array.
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
