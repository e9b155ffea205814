/*
 * Collects entries from the configured Windows event logs whose event ID matches and whose
 * generated date is the day before today, pulls an outside IP out of each message, and merges
 * entries that share the same Key into one record with a repeat count. It overrides the base
 * plugin's CollectData, so the base Execute passes in the parsed log/event ID pairs and serializes
 * the list returned here. The IP is the text after ": " following the last "[" in the message, up
 * to the last "]", with angle brackets removed. Entries whose message lacks that shape are dropped
 * and not counted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zentelix.EsClient.Appilication;
using Zentelix.Mars.Common.Interface;
using System.Diagnostics;

namespace Zentelix.EsPlugin.Common
{
    /// <summary>
    /// 外网IP连接
    /// </summary>
    public class OutSideIPConnectPlugin : WindowsEventLogBasePlugin
    {
        protected override object CollectData(List<EventLogDetail> eventLogDetails)
        {
            OutSideIPConnectEventLog outSideIPConnectEventLog;
            // Keyed by each record's Key; the first entry seen for a key is the one stored, and
            // later matches only raise its OccurTimes.
            Dictionary<string, OutSideIPConnectEventLog> outSideIpConnectEventLogDic = new Dictionary<string, OutSideIPConnectEventLog>();
            // Taken once per call, so every entry is compared against the date at the start of
            // collection.
            DateTime today = DateTime.Now.Date;
            // These parse positions are shared by all entries; stale values are never read,
            // because the invalid flag skips the entry unless all three are set for it.
            int startIndex = -1;
            int endIndex = -1;
            int length = 0;

            eventLogDetails.ForEach(o =>
            {
                string eventLogName = o.Log;
                EventLog eventLog = new EventLog(eventLogName);

                foreach (EventLogEntry item in eventLog.Entries)
                {
                    // Adding ADD_DAY (1) and then taking the date makes this equal today only for
                    // entries generated on the previous calendar day.
                    DateTime tempTime = item.TimeGenerated.AddDays(ADD_DAY).Date;
                    int eventID = item.EventID;

                    // The configured ID is compared as text, so "10016" matches event 10016, but a
                    // value with leading spaces or zeros never does.
                    if (tempTime == today && eventID.ToString() == o.EventID)
                    {
                        string message = item.Message;
                        OutSideIPConnectEventLog outSideIPConnectEventLogItem = new OutSideIPConnectEventLog
                        {
                            EventLogName = eventLogName,
                            Category = item.Category,
                            CategoryNumber = item.CategoryNumber,
                            EventID = eventID,
                            InstanceId = item.InstanceId,
                            MachineName = item.MachineName,
                            Message = message,
                            Source = item.Source,
                            TimeGenerated = item.TimeGenerated,
                            TimeWritten = item.TimeWritten,
                            UserName = item.UserName,
                            DBCategory = "SQLServer"
                        };

                        #region 获取IP

                        bool invalid = true;
                        // Example: "...[CLIENT: <local machine>]" gives startIndex at "[", then at
                        // ": ", plus 2 to the "<"; length runs to the last "]", giving "<local
                        // machine>".
                        startIndex = message.LastIndexOf("[");
                        if (startIndex >= 0)
                        {
                            startIndex = message.IndexOf(": ", startIndex);
                            if (startIndex >= 0)
                            {
                                endIndex = message.LastIndexOf("]");
                                if (endIndex >= 0)
                                {
                                    startIndex += 2;
                                    length = endIndex - startIndex;
                                    // A last "]" at or before the start of the value, as in "[A:
                                    // x] ... [B:" , leaves length zero or negative and the entry
                                    // is skipped.
                                    invalid = length <= 0;
                                }
                            }
                        }

                        if (invalid)
                            continue;

                        string outSideIP = message.Substring(startIndex, length);
                        if (outSideIP.IndexOf("<") > -1)
                        {
                            // Every "<" and ">" is removed, so "<local machine>" becomes "local
                            // machine".
                            outSideIP = outSideIP.Replace("<", string.Empty).Replace(">", string.Empty);
                        }

                        outSideIPConnectEventLogItem.OutSideIP = outSideIP;
                        #endregion

                        string key = outSideIPConnectEventLogItem.Key;

                        if (outSideIpConnectEventLogDic.TryGetValue(key, out outSideIPConnectEventLog))
                        {
                            // The newly built item is discarded here, so the stored record keeps
                            // the times and message of the first matching entry only.
                            outSideIPConnectEventLog.OccurTimes++;
                        }
                        else
                        {
                            outSideIpConnectEventLogDic.Add(key, outSideIPConnectEventLogItem);
                        }
                    }
                }
            });

            // Returned as a List because the base Execute casts the result to IList.
            return outSideIpConnectEventLogDic.Values.ToList();
        }
    }
}
