/*
 * Windows event log plugin base: Execute turns PluginConfig.Option into log/event ID pairs, hands
 * them to the virtual CollectData, and returns the collected records as JSON. Subclasses override
 * CollectData to change the record type, but must return an object implementing IList, since
 * Execute casts to it. PluginExecuteContext must be set before Execute, because InternalInitialize
 * reads its config without a null check. The pair list is cleared and rebuilt on every Execute
 * call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zentelix.EsClient.Appilication;
using Zentelix.Mars.Common.Interface.Log;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Zentelix.EsPlugin.Common
{
    /// <summary>
    /// Windows日志搜集基础插件
    /// </summary>
    public class WindowsEventLogBasePlugin : IPlugin
    {
        /// <summary>
        /// Filled by InternalInitialize and read by CollectData within the same Execute call.
        /// </summary>
        private List<EventLogDetail> _eventLogDetails = new List<EventLogDetail>();

        /// <summary>
        /// 将eventviewer的日志（国际时间），转换为UTC+8时间
        /// </summary>
        protected int ADD_DAY = 1;

        /// <summary>
        /// 插件状态信息，包括插件配置信息
        /// </summary>
        public PluginExecuteContext PluginExecuteContext { get; set; }

        /// <summary>
        /// 执行业务逻辑，得到执行的结果
        /// </summary>
        /// <returns>
        /// 被调用方法返回结果
        /// </returns>
        public PluginExecuteResult Execute()
        {
            // Missing or malformed config yields a false result with empty text, as an empty
            // collection does.
            if (!InternalInitialize())
                return new PluginExecuteResult(false, string.Empty);

            //触发数据收集
            object obj = CollectData(_eventLogDetails);
            
            // An empty list is reported as false, the same as a config failure, so callers cannot
            // tell the two apart.
            if (((System.Collections.IList)obj).Count <= 0)
                return new PluginExecuteResult(false, string.Empty);

            return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(obj));
        }

        /// <summary>
        /// 内部初始化
        /// </summary>
        /// <returns></returns>
        private bool InternalInitialize()
        {
            //检查插件配置信息是否存在
            if (string.IsNullOrEmpty(PluginExecuteContext.PluginConfig.Option))
                return false;

            // A line without "||" gives a one-element array, and reading keyValues[1] throws; that
            // is caught here and rejects the whole config.
            try
            {
                //转换插件配置信息
                //Option
                //System||10016
                //Application||10016

                _eventLogDetails.Clear();

                // Splits on "\n" only; with CRLF input such as
                // "System||10016\r\nApplication||10016", each "\r" is left on the event ID and
                // removed by TrimEnd below.
                List<string> eventLogDetailArray = Regex.Split(PluginExecuteContext.PluginConfig.Option, "\n", RegexOptions.IgnoreCase).ToList();
                // Also drops "\r"-only lines, since they count as whitespace.
                eventLogDetailArray.RemoveAll(o => string.IsNullOrWhiteSpace(o));

                eventLogDetailArray.ForEach(o =>
                {
                    // Any segments after a second "||" are ignored.
                    string[] keyValues = o.Split(new string[] { "||" }, StringSplitOptions.None);

                    _eventLogDetails.Add(new EventLogDetail
                    {
                        Log = keyValues[0].TrimEnd(),
                        EventID = keyValues[1].TrimEnd()
                    });
                });
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Default collection: one EventLogBase per entry whose event ID matches and whose date,
        /// shifted by ADD_DAY, is today.
        /// </summary>
        protected virtual object CollectData(List<EventLogDetail> eventLogDetails)
        {
            List<EventLogBase> eventLogBases = new List<EventLogBase>();

            eventLogDetails.ForEach(o =>
            {
                EventLog eventLog = new EventLog(o.Log);

                foreach (EventLogEntry item in eventLog.Entries)
                {
                    // With ADD_DAY at 1, only entries generated on the previous calendar day pass
                    // this check.
                    DateTime tempTime = item.TimeGenerated.AddDays(ADD_DAY).Date;
                    if (tempTime == DateTime.Now.Date && item.EventID.ToString() == o.EventID)
                    {
                        EventLogBase eventLogBase = new EventLogBase
                        {
                            Category = item.Category,
                            CategoryNumber = item.CategoryNumber,
                            EventID = item.EventID,
                            InstanceId = item.InstanceId,
                            MachineName = item.MachineName,
                            Message = item.Message,
                            Source = item.Source,
                            TimeGenerated = item.TimeGenerated,
                            TimeWritten = item.TimeWritten,
                            UserName = item.UserName,
                        };

                        eventLogBases.Add(eventLogBase);
                    }
                }
            });

            return eventLogBases;
        }
    }

}
