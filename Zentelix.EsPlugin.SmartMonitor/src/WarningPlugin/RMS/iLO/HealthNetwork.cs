/*
 * Raises iLO network-health alarms. AlarmConfirm is passed the iLO device item,
 * HealthNetworkWarning and the config cached under "iLOHealthNetworkWarning" and
 * "iLOHealthNetwork". Records that come back are pushed to MQTT on a new thread, inserted into the
 * database and returned as JSON. Without records, the result is false with null data.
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

namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.RMS.iLO
{
    public class HealthNetwork : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Starts empty so the insert step is skipped, not broken, when AlarmConfirm
                // throws.
                List<Record> infosc = new List<Record>();
                try
                {
                    #region 警報

                    // Measures the alarm check and the thread start, not the insert.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();//開始計時

                    infosc = new CommonActionControl().AlarmConfirm(Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item.iLO, Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Item.HealthNetworkWarning, new CacheHelper().LoadCloudPluginConfig("iLOHealthNetworkWarning", "iLOHealthNetwork"));//警報塞入暫存

                    if (infosc.Count >= 1)
                    {
                        MqttHelper gh = new MqttHelper();
                        gh.ChannelPath = "Data/All/AlarmInfo";
                        // The same list instance is used by the push thread and by the insert
                        // below.
                        gh.infos = infosc;
                        Thread mqttThread = new Thread(new ThreadStart(gh.PushToMQTT));
                        mqttThread.Start();
                        // Only yields the time slice. The push thread is never joined.
                        Thread.Sleep(0);
                    }

                    sw.Stop();//結束計時

                    //取出花費時間
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug(string.Format(@"iLO.Warning.HealthNetwork 共花費{0}秒", ts.TotalSeconds));

                    #endregion 警報
                }
                catch (Exception ex)
                {
                    // Records the error in the database exception log and continues.
                    new DbActionControl().ExceptionLog(ex);
                }

                #region 紀錄警報資料至DB

                // If AlarmConfirm returned null, this throws and the outer catch returns "Error.".
                if (infosc.Count > 0)
                {
                    DbActionControl dbc = new DbActionControl();
                    dbc.InsertData(infosc);
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(infosc, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);

                #endregion 紀錄警報資料至DB
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Catches failures in the insert, the serialization or the null Count above.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
