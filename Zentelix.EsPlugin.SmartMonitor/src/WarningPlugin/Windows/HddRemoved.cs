/*
 * Checks Windows devices for RemovedWarning alarms with the cloud setting for the keys shown. Any
 * alarms are pushed to the "Data/All/AlarmInfo" MQTT channel from a background thread, saved
 * through DbActionControl and returned as JSON. A stopwatch times the check and the push start for
 * the info log. Errors in that stage are logged to ExceptionLog without stopping execution; errors
 * during saving or serialization go to ErrorLogger.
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
    public class HddRemoved : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        /// <summary>
        /// Static loggers shared across instances; "InfoFile" and "ErrorFile" are looked up in the
        /// NLog configuration.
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
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Windows, AlarmInfoClass.Item.RemovedWarning, new CacheHelper().LoadCloudPluginConfig("WindowsHddRemovedWarning", "WindowsHddRemoved"));

                    // Only a non-empty list is published; an empty result ends with (false, null)
                    // after the timing is logged.
                    if (items.Count >= 1) //有待傳送的告警才處理
                    {
                        MqttHelper mqc = new MqttHelper();
                        mqc.ChannelPath = "Data/All/AlarmInfo";
                        mqc.infos = items;
                        var t1 = new Thread(new ThreadStart(mqc.PushToMQTT));
                        t1.Start();
                        // Sleep(0) yields the current time slice so ready threads, such as the new
                        // one, get a chance to run.
                        Thread.Sleep(0);
                    }

                    stopWatch.Stop();
                    // Get the elapsed time as a TimeSpan value.
                    TimeSpan ts = stopWatch.Elapsed;
                    InfoLogger.Debug(string.Format("Windows.Warning.HddRemoved 共花費{0}秒", ts.TotalSeconds));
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
                // Reached for failures outside the inner try, such as in InsertData or JSON
                // serialization.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
