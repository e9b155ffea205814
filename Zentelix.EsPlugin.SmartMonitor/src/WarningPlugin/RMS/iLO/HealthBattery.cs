/*
 * Raises iLO battery-health alarms. AlarmConfirm receives the iLO device item,
 * HealthBatteryWarning and the config cached under "iLOHealthBatteryWarning" and
 * "iLOHealthBattery". Returned records are published to "Data/All/AlarmInfo" on their own thread,
 * inserted into the database, and serialized as the success data. With no records, Execute reports
 * false with null.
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
    public class HealthBattery : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // An empty list, so the Count checks never see null after AlarmConfirm throws.
                List<Record> infosc = new List<Record>();
                try
                {
                    #region 警報

                    // Measures the alarm check and push start only, not the database work.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();//開始計時

                    infosc = new CommonActionControl().AlarmConfirm(Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item.iLO, Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Item.HealthBatteryWarning, new CacheHelper().LoadCloudPluginConfig("iLOHealthBatteryWarning", "iLOHealthBattery"));//警報塞入暫存

                    if (infosc.Count >= 1)
                    {
                        MqttHelper gh = new MqttHelper();
                        gh.ChannelPath = "Data/All/AlarmInfo";
                        // The same list object feeds the MQTT thread and the insert below,
                        // concurrently.
                        gh.infos = infosc;
                        Thread mqttThread = new Thread(new ThreadStart(gh.PushToMQTT));
                        mqttThread.Start();
                        // Yields the time slice only. Nothing waits for the push thread.
                        Thread.Sleep(0);
                    }

                    sw.Stop();//結束計時

                    //取出花費時間
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug(string.Format(@"iLO.Warning.HealthBattery 共花費{0}秒", ts.TotalSeconds));

                    #endregion 警報
                }
                catch (Exception ex)
                {
                    // Inner errors go to the database exception log, and execution continues to
                    // the insert step.
                    new DbActionControl().ExceptionLog(ex);
                }

                #region 紀錄警報資料至DB

                // Count 0 covers both "no alarm" and "AlarmConfirm threw".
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
                // Only failures outside the alarm block reach this catch.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
