/*
 * Collects entries from the configured Windows event logs whose event ID matches and whose
 * generated date is the day before today, turning each into a DBEventLog tagged "SQLServer"; the
 * base Execute serializes the returned list.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.Mars.Common.Interface;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Zentelix.EsPlugin.Common
{
    public class SQLMajorErrorPlugin : WindowsEventLogBasePlugin
    {
        protected override object CollectData(List<EventLogDetail> eventLogDetails)
        {
            List<DBEventLog> dbEventLogs = new List<DBEventLog>();

            eventLogDetails.ForEach(o =>
            {
                EventLog eventLog = new EventLog(o.Log);

                foreach (EventLogEntry item in eventLog.Entries)
                {
                    DateTime tempTime = item.TimeGenerated.AddDays(ADD_DAY).Date;
                    // DateTime.Now is read per entry here, so a run crossing midnight shifts which
                    // entries match partway through.
                    if (tempTime == DateTime.Now.Date && item.EventID.ToString() == o.EventID)
                    {
                        DBEventLog dbEventLog = new DBEventLog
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
                            DBCategory = "SQLServer"
                        };

                        // No grouping: each matching entry yields its own record, and duplicates
                        // stay separate.
                        dbEventLogs.Add(dbEventLog);
                    }
                }
            });

            return dbEventLogs;
        }
    }
}
