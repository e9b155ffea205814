/*
 * Event log entry that also carries a database category string.
 */
namespace Zentelix.EsPlugin.Common
{
    public class DBEventLog : EventLogBase
    {
        public string DBCategory { get; set; }
    }
}
