/*
 * Raises Windows disk SMART status alarms. The setting cached under WindowsHddSmartWarning and
 * WindowsHddSmart is given to AlarmConfirm with the Windows type and the SmartWarning subject.
 * Records that come back are sent to MQTT by a helper running on its own thread, then inserted
 * into the database and returned as a JSON message to the plugin host.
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
    /// 硬碟SMART狀態告警
    /// </summary>
    public class HddSmart : Zentelix.EsClient.Appilication.IPlugin
    {
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public Zentelix.EsClient.Appilication.PluginExecuteContext PluginExecuteContext { get; set; }

        public Zentelix.EsClient.Appilication.PluginExecuteResult Execute()
        {
            try
            {
                // Pre-set to an empty list, so a throw before AlarmConfirm returns leaves nothing
                // to insert and the method reports false with a null message.
                List<Record> infos = new List<Record>();
                try
                {
                    Stopwatch watch = new Stopwatch();
                    watch.Start();
                    CommonActionControl coreFun = new CommonActionControl();
                    CacheHelper cacheHelper = new CacheHelper();
                    Cloud.Setting setting = cacheHelper.LoadCloudPluginConfig("WindowsHddSmartWarning", "WindowsHddSmart");
                    infos = coreFun.AlarmConfirm(DeviceType.Windows, AlarmSubject.SmartWarning, setting);
                    // One record is enough to trigger the publish. The helper receives the channel
                    // path and the records before its thread starts.
                    if (infos.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        mqttHelper.infos = infos;
                        Thread mqttThread = new Thread(mqttHelper.PushToMQTT);
                        mqttThread.Start();
                        // Only gives up the current time slice; nothing here waits for PushToMQTT
                        // to finish.
                        Thread.Sleep(0);
                    }
                    watch.Stop();
                    TimeSpan timespan = watch.Elapsed;
                    InfoLogger.Debug($"Windows.Warning.HddSmart 共花費{timespan.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    // Errors up to this point are recorded through ExceptionLog rather than
                    // ErrorLogger and are not reported to the host.
                    DbActionControl dbAction = new DbActionControl();
                    dbAction.ExceptionLog(ex);
                }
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
                // Catches failures of the insert, the serialization and the inner ExceptionLog
                // call, and returns "Error." as the message.
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
