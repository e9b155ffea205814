/*
 * Holds one backup-job record: an integer plan number and version, text start, end and spend
 * times, source, destination, status and message, plus a Guid key and a local RecordDateTime, both
 * set at construction.
 */
using System;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup
{
    /// <summary>
    /// Apart from InfoID and RecordDateTime, every property starts at 0 or an empty string, so an
    /// unfilled record carries no nulls.
    /// </summary>
    public class DuplicatiInfoClass
    {
        /// <summary>
        /// 記錄主鍵
        /// </summary>
        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }

        /// <summary>
        /// collector裡的備份計劃ID
        /// </summary>
        [Description("collector裡的備份計劃ID")]
        public int PlanID { get; set; }

        /// <summary>
        /// 計劃名稱
        /// </summary>
        [Description("計劃名稱")]
        public string PlanName { get; set; }

        /// <summary>
        /// 備份開始時間
        /// </summary>
        [Description("備份開始時間")]
        public string StartTime { get; set; }

        /// <summary>
        /// 備份結束時間
        /// </summary>
        [Description("備份結束時間")]
        public string EndTime { get; set; }

        /// <summary>
        /// 備份所花費總時間
        /// </summary>
        [Description("備份所花費總時間")]
        public string SpendTime { get; set; }

        /// <summary>
        /// 備份來源位置
        /// </summary>
        [Description("備份來源位置")]
        public string Source { get; set; }

        /// <summary>
        /// 備份目的地位置
        /// </summary>
        [Description("備份目的地位置")]
        public string Destination { get; set; }

        /// <summary>
        /// 備份狀態
        /// </summary>
        [Description("備份狀態")]
        public string Status { get; set; }

        /// <summary>
        /// 錯誤訊息
        /// </summary>
        [Description("錯誤訊息")]
        public string Message { get; set; }

        /// <summary>
        /// Acronis版本
        /// </summary>
        [Description("Acronis版本")]
        public int Version { get; set; }

        /// <summary>
        /// 記錄時間
        /// </summary>
        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        /// <summary>
        /// The constructor draws a fresh Guid for InfoID each time, so two records built one after
        /// the other get different keys even when all their other values match.
        /// </summary>
        public DuplicatiInfoClass()
        {
            InfoID = Guid.NewGuid();
            // PlanID and Version start at 0. Because they are non-nullable ints, 0 is the only way
            // a record can show a plan number that was never assigned.
            PlanID = 0;
            PlanName = String.Empty;
            StartTime = String.Empty;
            EndTime = String.Empty;
            SpendTime = String.Empty;
            Source = String.Empty;
            Destination = String.Empty;
            Status = String.Empty;
            Message = String.Empty;
            Version = 0;
            RecordDateTime = DateTime.Now;
        }
    }
}
