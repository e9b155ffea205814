/*
 * Record types for Synology backup status: CloudStationInfoClass holds one sync task's times,
 * status and paths, and DataReplicatorInfoClass holds one replication run's times, status and
 * message. Constructors set every string to empty and stamp RecordDateTime with the local time of
 * creation.
 */
using System;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup.Synology
{
    #region CloudStationInfoClass
    public class CloudStationInfoClass
    {
        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }

        [Description("同步創建時間")]
        public DateTime CreateTime { get; set; }

        [Description("最後同步時間")]
        public DateTime EndTime { get; set; }

        [Description("備份狀態")]
        public string Status { get; set; }

        [Description("遠程路徑")]
        public string Destination { get; set; }

        [Description("同步資料夾")]
        public string Source { get; set; }

        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public CloudStationInfoClass()
        {
            Source = string.Empty;
            Status = string.Empty;
            Destination = string.Empty;
            // Local time of creation, separate from the sync times held in CreateTime and EndTime.
            RecordDateTime = DateTime.Now;
        }
    }
    #endregion

    #region DataReplicatorInfoClass
    public class DataReplicatorInfoClass
    {
        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }

        /// <summary>
        /// Start and end times are kept as strings, so whatever text the caller supplies is stored
        /// unparsed and no date validation happens here.
        /// </summary>
        [Description("備份開始時間")]
        public string StartTime { get; set; }

        [Description("備份完成時間")]
        public string EndTime { get; set; }

        [Description("備份狀態")]
        public string Status { get; set; }

        [Description("記錄備份資訊息")]
        public string Message { get; set; }

        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public DataReplicatorInfoClass()
        {
            Message = string.Empty;
            Status = string.Empty;
            StartTime = string.Empty;
            EndTime = string.Empty;
            RecordDateTime = DateTime.Now;
        }
    }
    #endregion
}
