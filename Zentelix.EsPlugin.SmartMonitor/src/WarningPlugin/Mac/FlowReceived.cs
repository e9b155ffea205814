/*
 * Confirms Mac received-traffic alarms with the config cached under MacFlowReceivedWarning and
 * MacDownload. Found warnings go to the MQTT channel Data/All/AlarmInfo on an unjoined thread,
 * then to DbActionControl.InsertData, then back to the caller as JSON; if none are found, the
 * result is (false, null). Each call builds its own helpers and keeps no state.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using NLog;
using Newtonsoft.Json;
namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.Mac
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
                // An empty list rather than null lets the Count check below run even when
                // confirmation fails.
                var warnings = new List<Record>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    warnings = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Mac, AlarmInfoClass.Item.FlowReceivedWarning, new CacheHelper().LoadCloudPluginConfig("MacFlowReceivedWarning", "MacDownload"));
                    if (warnings.Count >= 1)
                    {
                        MqttHelper mqttHelper = new MqttHelper();
                        mqttHelper.ChannelPath = "Data/All/AlarmInfo";
                        // The helper holds a reference to this same list, not a copy, so the push
                        // thread and the insert below read one instance.
                        mqttHelper.infos = warnings;
                        Thread mqttMessageThread = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        mqttMessageThread.Start();
                        Thread.Sleep(0);
                    }
                    sw.Stop();
                    TimeSpan ts2 = sw.Elapsed;
                    InfoLogger.Debug(string.Format("Mac.Warning.FlowReceived 共花費{0}秒", ts2.TotalSeconds));
                }
                catch (Exception ex)
                {
                    // An exception skips the timing log line but does not stop the method; the
                    // outcome then depends on whether warnings was assigned.
                    new DbActionControl().ExceptionLog(ex);
                }
                if (warnings.Count > 0)
                {
                    new DbActionControl().InsertData(warnings);
                    // With one confirmed record, the result is true plus a one-element JSON array.
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(warnings, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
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
