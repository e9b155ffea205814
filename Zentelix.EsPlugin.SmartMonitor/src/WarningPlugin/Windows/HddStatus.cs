/*
 * Checks Windows devices for HealthStatusWarning alarms using the cloud setting cached under the
 * two keys shown. Any alarms are published to "Data/All/AlarmInfo" on a separate thread, stored
 * with DbActionControl and returned as JSON. The inner try covers the check and the publish and
 * logs failures with ExceptionLog; the outer try reports anything later to ErrorLogger.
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
    public class HddStatus : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        static NLog.Logger InfoLogger = NLog.LogManager.GetLogger("InfoFile");
        static NLog.Logger ErrorLogger = NLog.LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // The empty default keeps the Count check valid when AlarmConfirm throws before
                // assignment; the method then returns (false, null).
                List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record> items = new List<Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record>();
                try
                {

                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();
                    //設備判斷，依設備發送告警
                    CommonActionControl cac = new CommonActionControl();
                    // Passes the same HealthStatusWarning item as the RAID health plugin, but with
                    // the Windows device type and its own setting keys.
                    items = cac.AlarmConfirm(DeviceInfoClass.Item.Windows, AlarmInfoClass.Item.HealthStatusWarning,new CacheHelper().LoadCloudPluginConfig("WindowsHddStatusWarning", "WindowsHddStatus"));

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
                    // Logs seconds at Debug, e.g. 0.8 seconds gives "Windows.Warning.HddStatus
                    // 共花費0.8秒"; the time includes the check and the thread start, not the insert.
                    InfoLogger.Debug(string.Format("Windows.Warning.HddStatus 共花費{0}秒", ts.TotalSeconds));
                }
                catch (Exception objEx)
                {
                    new DbActionControl().ExceptionLog(objEx);
                }
                if (items.Count > 0)
                {
                    new DbActionControl().InsertData(items);

                    // Serializes with a FormatModelConverter given the Guid and DateTime types;
                    // true signals that alarms were found and stored.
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
