/*
 * Checks RAID devices for HDD usage alarms using a cloud plugin setting from CacheHelper,
 * publishes any it finds to the "Data/All/AlarmInfo" MQTT channel on a new thread, stores them
 * with DbActionControl and returns them as JSON. The inner try covers the check and the publish; a
 * failure there goes to ExceptionLog and the method carries on with whatever items holds. The
 * outer try reports failures while storing or serializing to ErrorLogger.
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
    public class HddUsage : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        /// <summary>
        /// Static, so every instance shares these two loggers, looked up by the names "InfoFile"
        /// and "ErrorFile" in the NLog configuration.
        /// </summary>
        static NLog.Logger InfoLogger = NLog.LogManager.GetLogger("InfoFile");
        static NLog.Logger ErrorLogger = NLog.LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Starts empty so that when AlarmConfirm throws, the Count check below sees 0 and
                // the method returns (false, null).
                List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record> items = new List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record>();
                try
                {

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    //設備判斷，依設備發送告警
                    CommonActionControl cac = new CommonActionControl();
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Raid, AlarmInfoClass.Item.HddUsageWarning, new CacheHelper().LoadCloudPluginConfig("RaidHddUsageWarning", "RaidSize"));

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
                    // Elapsed time covers only the check and the thread start, not the insert; 0.5
                    // seconds would log "RAID.Warning.HddUsage 共花費0.5秒".
                    InfoLogger.Debug(string.Format("RAID.Warning.HddUsage 共花費{0}秒", ts.TotalSeconds));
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
