/*
 * Raises Windows memory shortage alarms. It loads the setting cached under WindowsRamUsageWarning
 * and WindowsRam and gets RamUsageWarning records for Windows devices from AlarmConfirm. Unlike
 * the other warning plugins here, it raises every record's warning level to 5 when the setting's
 * server roles contain "Host". The records are then published to MQTT on a separate thread,
 * inserted into the database and returned as JSON.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using DeviceType = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item;
using AlarmSubject = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Item;


namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.Windows
{
    /// <summary>
    /// Windows記憶體空間不足告警。
    /// </summary>
    public class RamUsage : Zentelix.EsClient.Appilication.IPlugin
    {
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public Zentelix.EsClient.Appilication.PluginExecuteContext PluginExecuteContext { get; set; }

        public Zentelix.EsClient.Appilication.PluginExecuteResult Execute()
        {
            try
            {
                List<Record> infos = new List<Record>();
                try
                {
                    Stopwatch watch = new Stopwatch();
                    watch.Start();
                    CacheHelper cacheHelper = new CacheHelper();
                    Cloud.Setting setting = cacheHelper.LoadCloudPluginConfig("WindowsRamUsageWarning", "WindowsRam");
                    CommonActionControl coreFun = new CommonActionControl();
                    infos = coreFun.AlarmConfirm(DeviceType.Windows, AlarmSubject.RamUsageWarning, setting);
                    if (infos.Count >= 1)
                    {
                        // The role check reads the same setting on every pass, so either all
                        // records get level 5 or none do. It runs before the publish and the
                        // insert, so both carry the raised level.
                        foreach (Record record in infos)
                        {
                            // If reading ServerRoles throws, the catch below logs it, no record is
                            // changed and no publish happens, but the records are still inserted
                            // and returned.
                            if (setting.ServerRoles.Contains("Host"))
                                record.warningLevel = 5;
                        }
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = infos;
                        Thread mqttThread = new Thread(mqttHelper.PushToMQTT);
                        mqttThread.Start();
                        // Yields the rest of the time slice; the publish continues independently
                        // of Execute.
                        Thread.Sleep(0);
                    }
                    watch.Stop();
                    TimeSpan timespan = watch.Elapsed;
                    InfoLogger.Debug($"Windows.Warning.RamUsage 共花費{timespan.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    DbActionControl dbAction = new DbActionControl();
                    dbAction.ExceptionLog(ex);
                }

                // Reached even after an inner exception, with whatever list AlarmConfirm returned.
                if (infos.Count > 0)
                {
                    DbActionControl dbAction = new DbActionControl();
                    dbAction.InsertData(infos);
                    return new PluginExecuteResult(true, Newtonsoft.Json.JsonConvert.SerializeObject(infos, new Newtonsoft.Json.JsonSerializerSettings { Converters = new[] { new FormatModelConverter(typeof(Guid), typeof(DateTime)) } }));
                }
                return new PluginExecuteResult(false, null);
            }
            catch (Exception ex)
            {
                // Covers throws from InsertData, serialization or ExceptionLog, which the host
                // sees as "Error.".
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
