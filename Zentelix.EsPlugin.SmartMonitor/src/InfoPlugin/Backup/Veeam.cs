/*
 * Gathers Veeam backup information, publishes it to MQTT on a separate thread, logs how long the
 * work took, and returns the list as JSON in the plugin result. Failures during collection or
 * publishing setup are recorded through DbActionControl, and the list, possibly empty, is still
 * serialized. Only failures outside that block, such as in serialization, produce the fixed
 * "Error." reply.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin.Backup
{
    public class Veeam : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        private static readonly NLog.Logger InfoLogger = NLog.LogManager.GetLogger("InfoFile");
        private static readonly NLog.Logger ErrorLogger = NLog.LogManager.GetLogger("ErrorFile");

        public PluginExecuteResult Execute()
        {
            try
            {
                // Starts as an empty list so that if GetInfo throws, an empty list is still
                // serialized and returned.
                List<VeeamInfoClass> result = new List<VeeamInfoClass>();

                try
                {
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();

                    result = new VeeamInfoControl().GetInfo();
                    #region mqtt_source
                    MqttHelper pushData = new MqttHelper();
                    pushData.ChannelPath = @"Data/Backup/VeeamInfo";
                    pushData.infos = result;
                    // Execute does not wait for the push, so the measured time covers only
                    // collection and thread start. Exceptions thrown inside PushToMQTT are not
                    // caught by the handlers here.
                    System.Threading.Thread th = new System.Threading.Thread(pushData.PushToMQTT);
                    th.Start();
                    // Sleep(0) gives up the rest of the current time slice so the new thread can
                    // be scheduled.
                    System.Threading.Thread.Sleep(0);
                    #endregion
                    stopwatch.Stop();
                    TimeSpan timespan = stopwatch.Elapsed;
                    InfoLogger.Debug(string.Format("Backup.Info.Veeam 共花費{0}秒", timespan.TotalSeconds));
                }
                catch (Exception ex)
                {
                    DbActionControl dbAction = new DbActionControl();
                    dbAction.ExceptionLog(ex);
                }

                return new PluginExecuteResult(false, SerializationUtils.JsonSerialization(result));
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
