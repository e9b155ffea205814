/*
 * Checks Windows devices for FlowReceivedWarning alarms using the cloud setting cached under the
 * two keys shown. Any alarms are published to "Data/All/AlarmInfo" on a thread of their own,
 * inserted through DbActionControl and returned as JSON. The work is timed and logged at Debug
 * level. The inner try logs check or publish failures with ExceptionLog and continues, while the
 * outer try maps later failures to (false, "Error.").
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
    public class FlowReceived : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        static NLog.Logger InfoLogger = NLog.LogManager.GetLogger("InfoFile");
        static NLog.Logger ErrorLogger = NLog.LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Begins empty; only a successful AlarmConfirm call replaces it, so a throwing
                // check leads to the (false, null) return.
                List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record> items = new List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record>();
                try
                {

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    //設備判斷，依設備發送告警
                    CommonActionControl cac = new CommonActionControl();
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Windows, AlarmInfoClass.Item.FlowReceivedWarning, new CacheHelper().LoadCloudPluginConfig("WindowsFlowReceivedWarning", "WindowsDownload"));

                    if (items.Count >= 1) //有待傳送的告警才處理
                    {
                        MqttHelper mqc = new MqttHelper();
                        mqc.ChannelPath = "Data/All/AlarmInfo";
                        mqc.infos = items;
                        // PushToMQTT runs on this thread without being joined, so the method may
                        // return before publishing ends.
                        var t1 = new Thread(new ThreadStart(mqc.PushToMQTT));
                        t1.Start();
                        Thread.Sleep(0);
                    }

                    stopWatch.Stop();
                    // Get the elapsed time as a TimeSpan value.
                    TimeSpan ts = stopWatch.Elapsed;
                    InfoLogger.Debug(string.Format("Windows.Warning.FlowReceived 共花費{0}秒", ts.TotalSeconds));
                }
                catch (Exception objEx)
                {
                    // Swallowed after logging; alarms assigned before the failure are still
                    // inserted and returned below.
                    new DbActionControl().ExceptionLog(objEx);
                }
                if (items.Count > 0)
                {
                    // The insert runs on the calling thread before the result is built; if it
                    // throws, the outer catch returns (false, "Error.").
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
