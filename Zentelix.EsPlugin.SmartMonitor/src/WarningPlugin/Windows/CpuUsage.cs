/*
 * Checks Windows devices for CPU usage alarms and raises every alarm to warning level 5 when the
 * loaded setting's ServerRoles contains "Host". It then publishes them to "Data/All/AlarmInfo" on
 * a background thread, stores them with DbActionControl and returns them as JSON. The setting is
 * loaded once and used both by AlarmConfirm and by the role check. Failures in the check or the
 * publish are logged to ExceptionLog and execution continues; later failures go to ErrorLogger.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.Windows
{
    public class CpuUsage : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        static NLog.Logger InfoLogger = NLog.LogManager.GetLogger("InfoFile");
        static NLog.Logger ErrorLogger = NLog.LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record> items = new List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record>();
                try
                {

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    //設備判斷，依設備發送告警
                    CommonActionControl cac = new CommonActionControl();
                    // Kept in a local, unlike the other alarm plugins, because the role check
                    // below reads it after AlarmConfirm.
                    AlarmInfoClass.Cloud.Setting setting = new CacheHelper().LoadCloudPluginConfig("WindowsCpuUsageWarning", "WindowsCpu");
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Windows, AlarmInfoClass.Item.CpuUsageWarning, setting);

                    if (items.Count >= 1) //有待傳送的告警才處理
                    {
                        foreach (var item in items)
                        {
                            // The test is on the setting, not the item, so it gives the same
                            // answer on each pass: either all alarms become level 5 or none
                            // change.
                            if (setting.ServerRoles.Contains("Host"))
                                item.warningLevel = 5;
                        }

                        // Levels are adjusted before the helper and the insert get the list, so
                        // MQTT and the database both see the raised level.
                        MqttHelper mqc = new MqttHelper();
                        mqc.ChannelPath = "Data/All/AlarmInfo";
                        mqc.infos = items;
                        var t1 = new Thread(new ThreadStart(mqc.PushToMQTT));
                        t1.Start();
                        Thread.Sleep(0);
                    }

                    stopWatch.Stop();
                    // Get the elapsed time as a TimeSpan value.
                    TimeSpan ts = stopWatch.Elapsed;
                    InfoLogger.Debug(string.Format("Windows.Warning.CpuUsage 共花費{0}秒", ts.TotalSeconds));
                }
                catch (Exception objEx)
                {
                    new DbActionControl().ExceptionLog(objEx);
                }
                if (items.Count > 0)
                {
                    new DbActionControl().InsertData(items);

                    // Returns true with the alarms as JSON; with no alarms the method returns
                    // (false, null).
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(items, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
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
