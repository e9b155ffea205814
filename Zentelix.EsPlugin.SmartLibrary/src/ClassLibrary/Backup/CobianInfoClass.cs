/*
 * Holds one backup log entry as plain settable properties, with every time-related value
 * (StartTime, FinishTime, SpendTime, Date) kept as text, so any parsing or formatting happens in
 * the code that fills or reads it. The constructor sets every string to empty and RecordDateTime
 * to the current local time.
 */
using System;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup
{
    /// <summary>
    /// The constructor never assigns InfoID, so it stays Guid.Empty until a caller sets it, and two
    /// unfilled records share the same key value.
    /// </summary>
    public class CobianInfoClass
    {
        /// <summary>
        /// 記錄主鍵
        /// </summary>
        public Guid InfoID { get; set; }

        /// <summary>
        /// 記錄錯誤訊息
        /// </summary>
        [Description("記錄主鍵")]
        public string Error { get; set; }

        /// <summary>
        /// 記錄備份資訊息
        /// </summary>
        [Description("記錄錯誤訊息")]
        public string Message { get; set; }

        /// <summary>
        /// Logs裡的備份名稱
        /// </summary>
        [Description("記錄備份資訊息")]
        public string PlanName { get; set; }

        /// <summary>
        /// 備份狀態error或ok
        /// </summary>
        [Description("Logs裡的備份名稱")]
        public string Status { get; set; }

        /// <summary>
        /// 備份花費時間
        /// </summary>
        [Description("備份狀態error或ok")]
        public string SpendTime { get; set; }

        /// <summary>
        /// 備份目的地
        /// </summary>
        [Description("備份花費時間")]
        public string Destination { get; set; }

        /// <summary>
        /// 備份開始時間
        /// </summary>
        [Description("備份目的地")]
        public string StartTime { get; set; }

        /// <summary>
        /// 備份完成時間
        /// </summary>
        [Description("備份開始時間")]
        public string FinishTime { get; set; }

        /// <summary>
        /// 備份名稱
        /// </summary>
        [Description("備份完成時間")]
        public string task { get; set; }

        /// <summary>
        /// 備份來源
        /// </summary>
        [Description("備份名稱")]
        public string Source { get; set; }

        /// <summary>
        /// MainList裡的備份名稱
        /// </summary>
        [Description("備份來源")]
        public string PlanName1 { get; set; }

        /// <summary>
        /// 取得Logs資料夾之日期
        /// </summary>
        [Description("MainList裡的備份名稱")]
        public string Date { get; set; }

        /// <summary>
        /// 記錄時間
        /// </summary>
        [Description("取得Logs資料夾之日期")]
        public DateTime RecordDateTime { get; set; }

        /// <summary>
        /// 記錄時間
        /// </summary>
        [Description("記錄時間")]
        public CobianInfoClass()
        {

            // Strings start empty rather than null, so callers can concatenate or compare them
            // without a null check.
            Message = String.Empty;
            Error = String.Empty;
            // PlanName and PlanName1 are separate properties that both start empty; nothing here
            // copies one into the other.
            PlanName = String.Empty;
            Status = String.Empty;
            SpendTime = String.Empty;
            Destination = String.Empty;
            StartTime = String.Empty;
            FinishTime = String.Empty;
            task = String.Empty;
            Source = String.Empty;
            PlanName1 = String.Empty;
            Date = String.Empty;
            // RecordDateTime is the only property given a non-empty default, stamped with local
            // time when the object is built.
            RecordDateTime = DateTime.Now;
        }
    }
}
