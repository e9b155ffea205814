/*
 * Checks UPS devices for capacity alarms using a cloud setting from CacheHelper. Only when alarms
 * exist does it publish them to "Data/All/AlarmInfo" via MqttHelper on a background thread, store
 * them with DbActionControl and return them as JSON. The duration of the check and the publish
 * start is written to the info log. Errors in that stage go to ExceptionLog; errors while storing
 * or serializing go to ErrorLogger and yield (false, "Error.").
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

namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.UPS
{
    public class Capacity : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        static NLog.Logger InfoLogger = NLog.LogManager.GetLogger("InfoFile");
        static NLog.Logger ErrorLogger = NLog.LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Initialised empty so the Count test after the inner try has a list to read even
                // when AlarmConfirm throws.
                List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record> items = new List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record>();
                try
                {

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    //設備判斷，依設備發送告警
                    CommonActionControl cac = new CommonActionControl();
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Ups, AlarmInfoClass.Item.CapacityWarning, new CacheHelper().LoadCloudPluginConfig("UpsCapacityWarning", "UpsCapacity"));

                    // With no alarms nothing is published, and the later Count check skips the
                    // insert as well.
                    if (items.Count >= 1) //有待傳送的告警才處理
                    {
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
                    InfoLogger.Debug(string.Format("UPS.Warning.Capacity 共花費{0}秒", ts.TotalSeconds));
                }
                catch (Exception objEx)
                {
                    // Logged through DbActionControl rather than ErrorLogger, then swallowed, so
                    // execution falls through to the Count check.
                    new DbActionControl().ExceptionLog(objEx);
                }
                if (items.Count > 0)
                {
                    new DbActionControl().InsertData(items);
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(items, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Covers failures in InsertData, in serialization or in ExceptionLog itself; the
                // caller only sees the text "Error.".
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
