/*
 * Holds one backup-job record for a named machine: plan name, text start, end and spend times,
 * status and message, with RecordDateTime stamped at construction.
 */
using System;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup
{
    /// <summary>
    /// The constructor never assigns InfoID, so it is Guid.Empty until the caller sets it.
    /// </summary>
    public class VeritasInfoClass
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
        /// 機器名稱
        /// </summary>
        [Description("機器名稱")]
        public string MachineName { get; set; }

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



        /// <summary>
        /// Sets every string property to empty so none is null, and RecordDateTime to the local
        /// time of construction. StartTime and EndTime stay text, so comparing or ordering runs
        /// requires the reader to parse them first.
        /// </summary>
        public VeritasInfoClass()
        {           
            PlanName = String.Empty;
            MachineName = String.Empty;
            Message = String.Empty;
            Status = String.Empty;
            SpendTime = String.Empty;
            StartTime = String.Empty;
            EndTime = String.Empty;
            RecordDateTime = DateTime.Now;
        }
    }
}
