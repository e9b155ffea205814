/*
 * Raises iLO storage-health alarms. AlarmConfirm is called with the iLO device item,
 * HealthStorageWarning and the config cached under "iLOHealthStorageWarning" and
 * "iLOHealthStorage". Records are pushed to MQTT on a new thread, inserted into the database and
 * returned serialized. An empty result returns false with null data.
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
    public class HealthStorage : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Empty, not null, so the database step is simply skipped when AlarmConfirm
                // throws.
                List<Record> infosc = new List<Record>();
                try
                {
                    #region 警報

                    // The elapsed time leaves out the insert below.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();//開始計時

                    infosc = new CommonActionControl().AlarmConfirm(Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item.iLO, Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Item.HealthStorageWarning, new CacheHelper().LoadCloudPluginConfig("iLOHealthStorageWarning", "iLOHealthStorage"));//警報塞入暫存

                    if (infosc.Count >= 1)
                    {
                        MqttHelper gh = new MqttHelper();
                        gh.ChannelPath = "Data/All/AlarmInfo";
                        // Assigned by reference. The push thread may still be reading the list
                        // while it is inserted below.
                        gh.infos = infosc;
                        Thread mqttThread = new Thread(new ThreadStart(gh.PushToMQTT));
                        mqttThread.Start();
                        // Yields the time slice. The push is never awaited.
                        Thread.Sleep(0);
                    }

                    sw.Stop();//結束計時

                    //取出花費時間
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug(string.Format(@"iLO.Warning.HealthStorage 共花費{0}秒", ts.TotalSeconds));

                    #endregion 警報
                }
                catch (Exception ex)
                {
                    // Logged and swallowed, so execution falls through to the insert step.
                    new DbActionControl().ExceptionLog(ex);
                }

                #region 紀錄警報資料至DB

                if (infosc.Count > 0)
                {
                    DbActionControl dbc = new DbActionControl();
                    dbc.InsertData(infosc);
                    // For example, three records give three inserts and a three-element JSON
                    // array.
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(infosc, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);

                #endregion 紀錄警報資料至DB
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Catches errors that occur outside the alarm block.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
