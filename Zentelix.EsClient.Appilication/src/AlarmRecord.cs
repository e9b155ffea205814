/*
 * Holds one alarm raised for a device: its number, value and level, the time window it covers,
 * when it was recorded, and a list of named values that give the detail.
 */
using System;
using System.Collections.Generic;

namespace Zentelix.EsClient.Appilication
{
    sealed class AlarmRecord
    {
        public AlarmRecord()
        {
            // Each new record gets its own identifier, a fresh GUID in "N" form (32 hex digits, no
            // hyphens), and starts with an empty detail list, so callers can add details without a
            // null check.
            RecordID = Guid.NewGuid().ToString("N");
            AlarmDetail = new List<AlarmRecordDetail>();
        }

        public int AlarmNo { get; set; }

        public decimal AlarmValue { get; set; }

        public string DeviceID { get; set; }

        public string DeviceIP { get; set; }

        public string DeviceItem { get; set; }

        public int DeviceNo { get; set; }

        public DateTime EndTime { get; set; }

        public string RecordID { get; set; }

        public DateTime RecordTime { get; set; }

        public DateTime StartTime { get; set; }

        public int warningLevel { get; set; }

        public List<AlarmRecordDetail> AlarmDetail { get; set; }
    }
}
