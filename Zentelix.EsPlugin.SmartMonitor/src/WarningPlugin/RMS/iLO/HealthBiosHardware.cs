/*
 * Raises iLO BIOS/hardware-health alarms. AlarmConfirm is called with the iLO device item,
 * HealthBiosHardwareWarning and the config cached under "iLOHealthBiosHardwareWarning" and
 * "iLOHealthBiosHardware". Each returned batch is pushed to MQTT on a new thread, stored in the
 * database and returned as JSON. An empty batch gives false with null data, and an outer exception
 * gives false with "Error.".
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
    public class HealthBiosHardware : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Kept non-null so the database step is skipped cleanly when AlarmConfirm fails.
                List<Record> infosc = new List<Record>();
                try
                {
                    #region 警報

                    // Elapsed time excludes the insert below.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();//開始計時

                    infosc = new CommonActionControl().AlarmConfirm(Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item.iLO, Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Item.HealthBiosHardwareWarning, new CacheHelper().LoadCloudPluginConfig("iLOHealthBiosHardwareWarning", "iLOHealthBiosHardware"));//警報塞入暫存

                    if (infosc.Count >= 1)
                    {
                        MqttHelper gh = new MqttHelper();
                        gh.ChannelPath = "Data/All/AlarmInfo";
                        // The push thread holds a reference to this list, not a separate copy.
                        gh.infos = infosc;
                        Thread mqttThread = new Thread(new ThreadStart(gh.PushToMQTT));
                        mqttThread.Start();
                        // Yields the processor. The push thread is not joined, so it may still run
                        // after Execute returns.
                        Thread.Sleep(0);
                    }

                    sw.Stop();//結束計時

                    //取出花費時間
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug(string.Format(@"iLO.Warning.HealthBiosHardware 共花費{0}秒", ts.TotalSeconds));

                    #endregion 警報
                }
                catch (Exception ex)
                {
                    // The exception is recorded and swallowed, so the code below still runs.
                    new DbActionControl().ExceptionLog(ex);
                }

                #region 紀錄警報資料至DB

                if (infosc.Count > 0)
                {
                    DbActionControl dbc = new DbActionControl();
                    dbc.InsertData(infosc);
                    // For example, one record gives one inserted row and a one-element JSON array
                    // as the data.
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(infosc, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);

                #endregion 紀錄警報資料至DB
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Reached on insert or serialization errors.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
