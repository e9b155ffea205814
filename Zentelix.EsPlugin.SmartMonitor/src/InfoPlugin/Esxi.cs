/*
 * Gathers ESXi working information once per call, publishes it over MQTT when at least one record
 * came back, and returns the records as JSON. Execute times the collection and writes the elapsed
 * seconds to the info logger. A failure while collecting or publishing is recorded through
 * DbActionControl, and the method still returns whatever list it holds at that point. Only a
 * failure outside that block, such as during serialization, goes to the error logger, with the
 * text "Error." as the result.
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
    /// ESXi-工作資訊監控
    /// </summary>
    [Serializable]
    public class Esxi : IPlugin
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
                // Starts as an empty list so the serialization below still gets a list, not null,
                // when GetInfo throws before assigning.
                var record = new List<EsxiInfoClass>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    // 取得ESXi工作資訊
                    record = new EsxiInfoControl().GetInfo();
                    //PushToMQTT
                    if (record.Count >= 1)
                    {
                        var mqtt = new MqttHelper
                        {
                            ChannelPath = "Data/Esxi/WorkingInfo",
                            infos = record
                        };
                        // The push runs on its own thread, which is never joined, so Execute
                        // returns without waiting for delivery and the logged time excludes it.
                        var operationThread = new System.Threading.Thread(mqtt.PushToMQTT);
                        operationThread.Start();
                        // Sleep(0) gives up the rest of the current time slice so the new thread
                        // has a chance to start.
                        System.Threading.Thread.Sleep(0);
                    }

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"Esxi.Info.All 共花費{ts.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }

                // The flag is false on every path of this method; the collected records reach the
                // caller only through the serialized text.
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
