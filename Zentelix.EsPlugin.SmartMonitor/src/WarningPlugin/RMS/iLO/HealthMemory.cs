/*
 * Raises iLO memory-health alarms. AlarmConfirm gets the iLO device item, HealthMemoryWarning and
 * the config cached under "iLOHealthMemoryWarning" and "iLOHealthMemory". Returned records go to
 * MQTT on a separate thread, then into the database, then back as JSON. Zero records produce false
 * with null data.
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
    public class HealthMemory : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Empty rather than null, so Count is 0 if AlarmConfirm throws.
                List<Record> infosc = new List<Record>();
                try
                {
                    #region 警報

                    // The database insert falls outside this timing.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();//開始計時

                    infosc = new CommonActionControl().AlarmConfirm(Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item.iLO, Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Item.HealthMemoryWarning, new CacheHelper().LoadCloudPluginConfig("iLOHealthMemoryWarning", "iLOHealthMemory"));//警報塞入暫存

                    if (infosc.Count >= 1)
                    {
                        MqttHelper gh = new MqttHelper();
                        gh.ChannelPath = "Data/All/AlarmInfo";
                        // The MQTT thread reads this list while the insert below runs.
                        gh.infos = infosc;
                        Thread mqttThread = new Thread(new ThreadStart(gh.PushToMQTT));
                        mqttThread.Start();
                        // Yields the current time slice. The push is fire-and-forget.
                        Thread.Sleep(0);
                    }

                    sw.Stop();//結束計時

                    //取出花費時間
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug(string.Format(@"iLO.Warning.HealthMemory 共花費{0}秒", ts.TotalSeconds));

                    #endregion 警報
                }
                catch (Exception ex)
                {
                    // The error is swallowed, so the insert step still runs with any records held.
                    new DbActionControl().ExceptionLog(ex);
                }

                #region 紀錄警報資料至DB

                if (infosc.Count > 0)
                {
                    DbActionControl dbc = new DbActionControl();
                    dbc.InsertData(infosc);
                    // For example, four records are all inserted and returned as a four-element
                    // JSON array.
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(infosc, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);

                #endregion 紀錄警報資料至DB
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Only errors outside the inner try end up here.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
