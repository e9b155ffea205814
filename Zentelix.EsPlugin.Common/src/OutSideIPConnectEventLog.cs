/*
 * Database event entry for a connection from an outside IP, with an occurrence count that starts
 * at 1.
 */
namespace Zentelix.EsPlugin.Common
{
    public class OutSideIPConnectEventLog : DBEventLog
    {
        public string OutSideIP { get; set; }

        private int _occurTimes = 1;
        public int OccurTimes
        {
            get
            {
                return _occurTimes;
            }
            set
            {
                _occurTimes = value;
            }
        }

        public string Key
        {
            // Joins log name, event ID, culture-formatted generation time and IP with underscores,
            // e.g. Application_18456_<time>_<ip>.
            get { return EventLogName + "_" + EventID + "_" + TimeGenerated + "_" + OutSideIP; }
        }
    }
}
