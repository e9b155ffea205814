/*
 * Checks UPS devices for output load alarms against a cloud setting loaded by CacheHelper. Any
 * alarms are sent to the "Data/All/AlarmInfo" MQTT channel from a new thread, inserted via
 * DbActionControl and returned as JSON. Two nested try blocks split failures: problems in the
 * alarm check and push are logged to ExceptionLog and execution continues, while storage or
 * serialization failures go to ErrorLogger.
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
    public class OutputLoad : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        /// <summary>
        /// Shared by all instances; the info logger gets the timing line and the error logger gets
        /// exceptions from the outer catch.
        /// </summary>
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
                    // The list AlarmConfirm returns decides everything after it: its count gates
                    // both the publish and the insert.
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Ups, AlarmInfoClass.Item.OutputLoadWarning, new CacheHelper().LoadCloudPluginConfig("UpsOutputLoadWarning", "UpsOutput"));

                    if (items.Count >= 1) //有待傳送的告警才處理
                    {
                        MqttHelper mqc = new MqttHelper();
                        mqc.ChannelPath = "Data/All/AlarmInfo";
                        mqc.infos = items;
                        // The thread is started and left running; Execute returns without waiting
                        // for PushToMQTT to finish.
                        var t1 = new Thread(new ThreadStart(mqc.PushToMQTT));
                        t1.Start();
                        Thread.Sleep(0);
                    }

                    stopWatch.Stop();
                    // Get the elapsed time as a TimeSpan value.
                    TimeSpan ts = stopWatch.Elapsed;
                    InfoLogger.Debug(string.Format("UPS.Warning.OutputLoad 共花費{0}秒", ts.TotalSeconds));
                }
                catch (Exception objEx)
                {
                    new DbActionControl().ExceptionLog(objEx);
                }
                if (items.Count > 0)
                {
                    new DbActionControl().InsertData(items);
                    // The insert happens before serialization, so a serialization failure leaves
                    // the alarms stored but returns (false, "Error.").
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
