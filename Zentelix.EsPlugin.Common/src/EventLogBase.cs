/*
 * Plain data holder with no behavior that mirrors the fields of a Windows event log entry;
 * DBEventLog and OutSideIPConnectEventLog derive from it.
 */
using System;

namespace Zentelix.EsPlugin.Common
{
    public class EventLogBase
    {
        public string EventLogName { get; set; }
        public string Category { get; set; }
        public short CategoryNumber { get; set; }
        public int EventID { get; set; }
        public long InstanceId { get; set; }
        public string MachineName { get; set; }
        public string Message { get; set; }
        public string Source { get; set; }
        public DateTime TimeGenerated { get; set; }
        public DateTime TimeWritten { get; set; }
        public string UserName { get; set; }
    }
}
