/*
 * Checks UPS devices for temperature alarms using the cloud setting for the keys shown. When any
 * are found it publishes them to "Data/All/AlarmInfo" on a separate thread, inserts them through
 * DbActionControl and returns them serialized to JSON. Time spent on the check and the publish
 * start is logged at Debug level. The inner catch logs and continues; the outer catch turns any
 * later exception into a failure result.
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
    public class Temperature : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        static NLog.Logger InfoLogger = NLog.LogManager.GetLogger("InfoFile");
        static NLog.Logger ErrorLogger = NLog.LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Empty start value: if loading the cloud setting or the AlarmConfirm call throws,
                // items stays empty and the method returns (false, null).
                List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record> items = new List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record>();
                try
                {

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    //設備判斷，依設備發送告警
                    CommonActionControl cac = new CommonActionControl();
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Ups, AlarmInfoClass.Item.TemperatureWarning, new CacheHelper().LoadCloudPluginConfig("UpsTemperatureWarning", "UpsTemperature"));

                    if (items.Count >= 1) //有待傳送的告警才處理
                    {
                        MqttHelper mqc = new MqttHelper();
                        mqc.ChannelPath = "Data/All/AlarmInfo";
                        mqc.infos = items;
                        var t1 = new Thread(new ThreadStart(mqc.PushToMQTT));
                        t1.Start();
                        // Sleep(0) yields the remainder of the current time slice so other ready
                        // threads, including the new push thread, can run.
                        Thread.Sleep(0);
                    }

                    stopWatch.Stop();
                    // Get the elapsed time as a TimeSpan value.
                    TimeSpan ts = stopWatch.Elapsed;
                    // Logs seconds as a double; a 2.3 s run, for example, logs
                    // "UPS.Warning.Temperature 共花費2.3秒".
                    InfoLogger.Debug(string.Format("UPS.Warning.Temperature 共花費{0}秒", ts.TotalSeconds));
                }
                catch (Exception objEx)
                {
                    new DbActionControl().ExceptionLog(objEx);
                }
                if (items.Count > 0)
                {
                    new DbActionControl().InsertData(items);
                    // There are three outcomes: true with the alarms as JSON, false with null when
                    // there were none, and false with "Error." from the outer catch.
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
