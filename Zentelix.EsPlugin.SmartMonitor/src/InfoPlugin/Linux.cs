/*
 * Collects Linux working information once per call and, when there is at least one record,
 * publishes the list to Data/Linux/WorkingInfo from a separate thread. It then returns the same
 * list serialized as JSON and logs how many seconds the collection took. An exception during
 * collection or publishing is logged through DbActionControl without ending the call. An exception
 * outside that inner block goes to the error logger and returns "Error.".
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using NLog;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin
{
    /// <summary>
    /// LINUX-工作資訊監控
    /// </summary>
    [Serializable]
    public class Linux : IPlugin
    {
        /// <summary>
        /// Logger+
        /// </summary>
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");

        /// <summary>
        /// 外掛執行時的上下文資訊，有會話ID、目錄物理上下文，以及業務上下文物件
        /// </summary>
        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            try
            {
                // Keeps an empty list in place so that the return below has something to serialize
                // if GetInfo throws.
                var record = new List<LinuxInfoClass>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    // 取得Linux工作資訊
                    record = new LinuxInfoControl().GetInfo();
                    //PushToMQTT
                    if (record.Count >= 1)
                    {
                        var mqtt = new MqttHelper
                        {
                            ChannelPath = "Data/Linux/WorkingInfo",
                            infos = record
                        };
                        // Fire-and-forget: Execute does not wait for this thread, and any outcome
                        // of the push is not reflected in the result.
                        var operationThread = new System.Threading.Thread(mqtt.PushToMQTT);
                        operationThread.Start();
                        System.Threading.Thread.Sleep(0);
                    }

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"Linux.Info.All 共花費{ts.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }

                // The success flag is false here regardless of the record count.
                return new PluginExecuteResult(false, SerializationUtils.JsonSerialization(record));
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
