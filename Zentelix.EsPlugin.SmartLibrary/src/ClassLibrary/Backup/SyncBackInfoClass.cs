/*
 * Holds one backup-plan run record: plan name, source, destination, text start, end and spend
 * times, SizeMB as a double, status, message and a local RecordDateTime.
 */
using System;
using System.ComponentModel;


namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup
{
    /// <summary>
    /// The constructor never assigns InfoID, so every new instance has Guid.Empty as its key until
    /// a caller sets one, and two unassigned records compare equal on it.
    /// </summary>
    public class SyncBackInfoClass
    {
        /// <summary>
        /// 記錄主鍵
        /// </summary>
        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }

        /// <summary>
        /// 備份計劃名稱
        /// </summary>
        [Description("備份計劃名稱")]
        public string PlanName { get; set; }

        /// <summary>
        /// 備份來源
        /// </summary>
        [Description("備份來源")]
        public string Source { get; set; }

        /// <summary>
        /// 備份目的地
        /// </summary>
        [Description("備份目的地")]
        public string Destination { get; set; }

        /// <summary>
        /// 備份開始時間
        /// </summary>
        [Description("備份開始時間")]
        public string StartTime { get; set; }

        /// <summary>
        /// 備份完成時間
        /// </summary>
        [Description("備份完成時間")]
        public string EndTime { get; set; }

        /// <summary>
        /// 備份花費時間
        /// </summary>
        [Description("備份花費時間")]
        public string SpendTime { get; set; }

        /// <summary>
        /// 備份總大小
        /// </summary>
        [Description("總備份大小")]
        public double SizeMB { get; set; }

        /// <summary>
        /// 備份狀態
        /// </summary>
        [Description("備份狀態")]
        public string Status { get; set; }

        /// <summary>
        /// 記錄備份資訊息
        /// </summary>
        [Description("記錄備份資訊息")]
        public string Message { get; set; }

        /// <summary>
        /// 記錄時間
        /// </summary>
        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public SyncBackInfoClass()
        {
            Message = String.Empty;
            PlanName = String.Empty;
            Status = String.Empty;
            SpendTime = String.Empty;
            Destination = String.Empty;
            StartTime = String.Empty;
            EndTime = String.Empty;
            Source = String.Empty;
            // SizeMB starts at 0. As a double it can hold fractional sizes, and an unassigned size
            // reads the same as a zero-size run.
            SizeMB = 0;
            // This is local time, not UTC, taken when the object is built.
            RecordDateTime = DateTime.Now;
        }
    }
}
