/*
 * Checks Outlook devices for FileSizeWarning alarms using the cloud setting for the keys shown.
 * Any alarms are published to "Data/All/AlarmInfo" on a background thread, inserted through
 * DbActionControl and returned as JSON. Only a non-empty alarm list triggers publishing and
 * storing. Check and publish failures are logged with ExceptionLog and execution continues; later
 * failures go to ErrorLogger and return (false, "Error.").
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
    public class OutlookSize : IPlugin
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
                    // The device type here is Outlook, not Windows as in the other classes of this
                    // namespace.
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Outlook, AlarmInfoClass.Item.FileSizeWarning, new CacheHelper().LoadCloudPluginConfig("WindowsOutlookSizeWarning", "OutlookSize"));

                    if (items.Count >= 1) //有待傳送的告警才處理
                    {
                        MqttHelper mqc = new MqttHelper();
                        mqc.ChannelPath = "Data/All/AlarmInfo";
                        mqc.infos = items;
                        var t1 = new Thread(new ThreadStart(mqc.PushToMQTT));
                        // The thread is not joined, so the insert below and PushToMQTT can
                        // overlap.
                        t1.Start();
                        Thread.Sleep(0);
                    }

                    stopWatch.Stop();
                    // Get the elapsed time as a TimeSpan value.
                    TimeSpan ts = stopWatch.Elapsed;
                    InfoLogger.Debug(string.Format("Windows.Warning.OutlookSize 共花費{0}秒", ts.TotalSeconds));
                }
                catch (Exception objEx)
                {
                    // Logged and swallowed; items still holds whatever AlarmConfirm returned, so
                    // those alarms are inserted below.
                    new DbActionControl().ExceptionLog(objEx);
                }
                if (items.Count > 0)
                {
                    new DbActionControl().InsertData(items);

                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(items, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                // Reached when there are no alarms, or when the inner try failed before items was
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
