/*
 * Checks RAID devices for health status alarms against the cloud setting cached under the two keys
 * shown. Any alarms go to an MqttHelper that publishes them to "Data/All/AlarmInfo" on its own
 * thread, and are then inserted through DbActionControl and returned serialized. An exception in
 * the check or the publish is logged with ExceptionLog and does not stop the insert of alarms
 * already assigned. Anything thrown later is written to ErrorLogger and turned into a failure
 * result.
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

namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.RAID
{
    public class HealthStatus : IPlugin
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
                    // The list AlarmConfirm returns replaces the empty one above; if the call
                    // throws, items stays empty and nothing is published or inserted.
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Raid, AlarmInfoClass.Item.HealthStatusWarning, new CacheHelper().LoadCloudPluginConfig("RaidHealthStatusWarning", "RaidStatus"));

                    if (items.Count >= 1) //有待傳送的告警才處理
                    {
                        MqttHelper mqc = new MqttHelper();
                        mqc.ChannelPath = "Data/All/AlarmInfo";
                        mqc.infos = items;
                        // Execute never joins this thread, so publishing can overlap the insert
                        // and serialization below.
                        var t1 = new Thread(new ThreadStart(mqc.PushToMQTT));
                        t1.Start();
                        // Sleep(0) gives up the rest of this thread's time slice, so other ready
                        // threads, such as the new one, get a chance to run.
                        Thread.Sleep(0);
                    }

                    stopWatch.Stop();
                    // Get the elapsed time as a TimeSpan value.
                    TimeSpan ts = stopWatch.Elapsed;
                    InfoLogger.Debug(string.Format("RAID.Warning.HealthStatus 共花費{0}秒", ts.TotalSeconds));
                }
                catch (Exception objEx)
                {
                    new DbActionControl().ExceptionLog(objEx);
                }
                if (items.Count > 0)
                {
                    new DbActionControl().InsertData(items);

                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(items, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                // Reached with zero alarms, including when the inner try failed before items was
                // assigned.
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
