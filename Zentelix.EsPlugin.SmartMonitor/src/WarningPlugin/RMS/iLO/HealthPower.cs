/*
 * Raises iLO power-health alarms. AlarmConfirm uses the iLO device item, HealthPowerWarning and
 * the config cached under "iLOHealthPowerWarning" and "iLOHealthPower". Any records are published
 * to MQTT on their own thread, written to the database and returned as JSON. With none, Execute
 * returns false and null.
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
    public class HealthPower : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Non-null from the start, so Count is safe to read after an AlarmConfirm failure.
                List<Record> infosc = new List<Record>();
                try
                {
                    #region 警報

                    // Timing stops before the database step.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();//開始計時

                    infosc = new CommonActionControl().AlarmConfirm(Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item.iLO, Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Item.HealthPowerWarning, new CacheHelper().LoadCloudPluginConfig("iLOHealthPowerWarning", "iLOHealthPower"));//警報塞入暫存

                    if (infosc.Count >= 1)
                    {
                        MqttHelper gh = new MqttHelper();
                        gh.ChannelPath = "Data/All/AlarmInfo";
                        // Passed by reference, so the push thread sees the same records that are
                        // inserted below.
                        gh.infos = infosc;
                        Thread mqttThread = new Thread(new ThreadStart(gh.PushToMQTT));
                        mqttThread.Start();
                        // Yields the time slice. Execute does not wait for the push.
                        Thread.Sleep(0);
                    }

                    sw.Stop();//結束計時

                    //取出花費時間
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug(string.Format(@"iLO.Warning.HealthPower 共花費{0}秒", ts.TotalSeconds));

                    #endregion 警報
                }
                catch (Exception ex)
                {
                    // Inner errors are logged and swallowed. The insert step still runs.
                    new DbActionControl().ExceptionLog(ex);
                }

                #region 紀錄警報資料至DB

                if (infosc.Count > 0)
                {
                    DbActionControl dbc = new DbActionControl();
                    dbc.InsertData(infosc);
                    // For example, two records are both inserted and returned as a two-element
                    // JSON array.
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(infosc, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);

                #endregion 紀錄警報資料至DB
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Handles errors from the insert or serialization.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
