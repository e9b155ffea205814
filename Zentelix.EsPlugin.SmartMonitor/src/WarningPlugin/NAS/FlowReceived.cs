/*
 * Raises NAS received-flow alarms. AlarmConfirm takes the Nas device item, the FlowReceivedWarning
 * alarm item and the config cached under "NasFlowReceivedWarning" and "NasDownload". Any records
 * it returns go three ways: to MQTT on a new thread, into the database, and back to the caller as
 * JSON. An empty result returns false with null data.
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
    public class FlowReceived : IPlugin
    {
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");
        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                // Initialized empty so that a throwing AlarmConfirm leaves Count at 0 instead of
                // null.
                var infosc = new List<Record>();
                try
                {
                    #region 警報
                    // Covers the alarm check and MQTT thread start only.
                    Stopwatch sw = new Stopwatch();
                    sw.Start();//開始計時

                    infosc = new CommonActionControl().AlarmConfirm(Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item.Nas, Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Item.FlowReceivedWarning, new CacheHelper().LoadCloudPluginConfig("NasFlowReceivedWarning", "NasDownload"));//警報塞入暫存

                    if (infosc.Count >= 1)
                    {
                        MqttHelper gh = new MqttHelper();
                        gh.ChannelPath = "Data/All/AlarmInfo";
                        // The list is shared by reference with the push thread, which may still be
                        // reading it during the insert below.
                        gh.infos = infosc;
                        Thread mqttThread = new Thread(new ThreadStart(gh.PushToMQTT));
                        mqttThread.Start();
                        // Gives up the current time slice. The push thread runs on without being
                        // joined.
                        Thread.Sleep(0);
                    }

                    sw.Stop();//結束計時

                    //取出花費時間
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug(String.Format(@"Nas.Warning.FlowReceived 共花費{0}秒", ts.TotalSeconds));
                    #endregion 警報
                }
                catch (Exception ex)
                {
                    // Logging and swallowing the error lets the database step below still run.
                    new DbActionControl().ExceptionLog(ex);
                }

                #region 紀錄警報資料至DB
                // If AlarmConfirm returned null, Count throws here and the outer catch returns the
                // "Error." result.
                if (infosc.Count > 0)
                {
                    var dbc = new DbActionControl();
                    dbc.InsertData(infosc);
                    // For example, two records are both inserted, and the data is a two-element
                    // JSON array built with FormatModelConverter for Guid and DateTime.
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(infosc, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                return new PluginExecuteResult(false, null);
                #endregion 紀錄警報資料至DB
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Failures in the insert or serialization end here as a false result.
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
