/*
 * Raises NAS CPU-usage alarms. AlarmConfirm is given the Nas device item, the CpuUsageWarning
 * alarm item and the config cached under "NasCpuUsageWarning" and "NasCpu", and it returns alarm
 * records. Those records are pushed to MQTT on a separate thread, inserted into the database and
 * returned as JSON. When there are no records, the result is false with null data.
 */
using System;
using System.Collections.Generic;
using Zentelix.EsClient.Appilication;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using NLog;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.NAS
{
    public class CpuUsage : IPlugin
    {
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");
        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                // Starts empty rather than null, so the database step sees Count 0 if AlarmConfirm
                // throws.
                var infosc = new List<Record>();
                try
                {
                    #region 警報
                    // Times only the alarm check and the thread start, not the database insert.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();//開始計時

                    infosc = new CommonActionControl().AlarmConfirm(Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item.Nas, Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Item.CpuUsageWarning, new CacheHelper().LoadCloudPluginConfig("NasCpuUsageWarning", "NasCpu"));//警報塞入暫存

                    if (infosc.Count >= 1)
                    {
                        MqttHelper gh = new MqttHelper();
                        gh.ChannelPath = "Data/All/AlarmInfo";
                        // The push thread reads this same list instance while the insert and
                        // serialization below run.
                        gh.infos = infosc;
                        Thread mqttThread = new Thread(new ThreadStart(gh.PushToMQTT));
                        mqttThread.Start();
                        // Yields this thread's time slice. Execute does not wait for the push to
                        // finish.
                        Thread.Sleep(0);
                    }

                    sw.Stop();//結束計時

                    //取出花費時間
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug(String.Format(@"Nas.Warning.CpuUsage 共花費{0}秒", ts.TotalSeconds));
                    #endregion 警報
                }
                catch (Exception ex)
                {
                    // The error is swallowed here, so the database step still runs with whatever
                    // records infosc holds.
                    new DbActionControl().ExceptionLog(ex);
                }

                #region 紀錄警報資料至DB
                if (infosc.Count > 0)
                {
                    var dbc = new DbActionControl();
                    dbc.InsertData(infosc);
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(infosc, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);
                #endregion 紀錄警報資料至DB
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Reached when the insert, the serialization or the Count check outside the alarm
                // block throws.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
