/*
 * Runs the Veeam backup failure check: the config loaded under BackupVeeamFailureWarning and
 * VeeamBackup goes to CommonActionControl.AlarmConfirm. Any Record warnings it returns are pushed
 * to the Data/All/AlarmInfo MQTT channel on a separate thread, inserted through DbActionControl
 * and returned serialized. An empty result yields a false result with no payload.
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
namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.Backup
{
    public class VeeamFailure : IPlugin
    {
        /// <summary>
        /// InfoFile receives the timing debug line, and ErrorFile receives exceptions that escape
        /// the inner handler.
        /// </summary>
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                // The empty default means a failed confirmation ends in (false, null), because the
                // Count check below sees zero.
                var warnings = new List<Record>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Veeam, AlarmInfoClass.Item.BackupFailureWarning, new CacheHelper().LoadCloudPluginConfig("BackupVeeamFailureWarning", "VeeamBackup"));
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = warnings;
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        // Yields the current time slice so the new thread can be scheduled; it
                        // does not wait for the push to finish.
                        Thread.Sleep(0);

                    }
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Backup.Warning.Veeam 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }
                if (warnings.Count > 0)
                {
                    new DbActionControl().InsertData(warnings);
                    // Example: two confirmed records give success true and a two-item JSON array,
                    // with Guid and DateTime values written through FormatModelConverter.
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
