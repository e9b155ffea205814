/*
 * Checks ESXi hosts for the high-memory-usage alarm. CommonActionControl.AlarmConfirm receives the
 * device type, the alarm type and a plugin config that CacheHelper loads under the keys
 * EsxiRamUsageWarning and EsxiRam, and it returns the alarm records to raise. Any records are
 * pushed to the shared Data/All/AlarmInfo channel on a background thread, then inserted through
 * DbActionControl and returned as JSON with a true flag. With no records, or when the confirmation
 * throws, the result has a false flag and no content.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using NLog;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using DeviceInfoClass = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;

namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.Esxi
{
    /// <summary>
    /// ESXi-記憶體使用率過高
    /// </summary>
    [Serializable]
    public class RamUsage : IPlugin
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
                // Empty by default, so the count check below sees zero when AlarmConfirm throws.
                var record = new List<AlarmInfoClass.Record>();
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    // 取得告警確認
                    record = new CommonActionControl().AlarmConfirm(
                        DeviceInfoClass.Item.Esxi,
                        AlarmInfoClass.Item.RamUsageWarning,
                        new CacheHelper().LoadCloudPluginConfig("EsxiRamUsageWarning", "EsxiRam"));
                    //PushToMQTT
                    if (record.Count >= 1)
                    {
                        var mqtt = new MqttHelper
                        {
                            ChannelPath = "Data/All/AlarmInfo",
                            infos = record
                        };
                        // Started and never joined; InsertData below runs without waiting for the
                        // push to finish.
                        var operationThread = new System.Threading.Thread(mqtt.PushToMQTT);
                        operationThread.Start();
                        System.Threading.Thread.Sleep(0);
                    }

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"Esxi.Warning.RamUsage 共花費{ts.TotalSeconds}秒");

                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }

                // The success flag depends only on whether alarms were found, not on whether the
                // push or insert succeeded.
                if (record.Count > 0)
                {
                    // InsertData sits outside the inner try, so an exception here reaches the
                    // outer catch, and the caller gets "Error." with a false flag instead of the
                    // records.
                    new DbActionControl().InsertData(record);
                    // Serialized with Json.NET using a FormatModelConverter built for the Guid and
                    // DateTime types, rather than the SerializationUtils helper used elsewhere.
                    return new PluginExecuteResult(true, JsonConvert.SerializeObject(record, new FormatModelConverter(typeof(Guid), typeof(DateTime))));
                }
                else
                    return new PluginExecuteResult(false, null);

            }
            catch (Exception ex)
            {
                // Errors in the insert or the serialization are logged here and not through
                // DbActionControl.
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
