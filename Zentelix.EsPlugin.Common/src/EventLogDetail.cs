/*
 * Pairs a log name with an event ID, both kept as strings.
 */
namespace Zentelix.EsPlugin.Common
{
    public class EventLogDetail
    {
        public string Log { get; set; }
        public string EventID { get; set; }
    }
}
