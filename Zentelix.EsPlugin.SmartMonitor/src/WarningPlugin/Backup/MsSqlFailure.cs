/*
 * Confirms MsSQL backup failure alarms on each call and sends any it finds three ways: an MQTT
 * push to Data/All/AlarmInfo on a background thread, a DbActionControl insert, and the returned
 * result as JSON. The plugin config loaded under its two keys feeds
 * CommonActionControl.AlarmConfirm, and no state is kept between calls.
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
    public class MsSqlFailure : IPlugin
    {
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                // Starts empty so that a throw from AlarmConfirm leaves Count at 0, and the call
                // returns (false, null) without inserting anything.
                var warnings = new List<Record>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.MsSQL, AlarmInfoClass.Item.BackupFailureWarning, new CacheHelper().LoadCloudPluginConfig("BackupMsSqlFailureWarning", "MsSQLBackup"));
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = warnings;
                        // The thread is not joined, so Execute goes on to log, insert and return
                        // while the push thread may still be reading this same list.
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        Thread.Sleep(0);

                    }
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Backup.Warning.MsSQL 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed here; a list assigned before the
                    // failure is still inserted and returned below.
                    new DbActionControl().ExceptionLog(ex);
                }
                if (warnings.Count > 0)
                {
                    // The list is serialized twice, once for this debug line and once for the
                    // returned result.
                    InfoLogger.Debug(JsonConvert.SerializeObject(warnings, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                    new DbActionControl().InsertData(warnings);
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(warnings, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                    
                return new PluginExecuteResult(false, null);

            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Catches failures from InsertData, from serialization or from ExceptionLog
                // itself, and reports failure with fixed text.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
