/*
 * Holds one backup-run record as a flat set of settable properties: plan, activity, policy and
 * task ids, the host's IP and name, schedule, start and finish times, a size, source and
 * destination, status and message texts, and version and expiry strings. The constructor gives the
 * record a fresh Guid, sets every string to empty and sets every time to the current local time,
 * so a new instance carries no null strings. Copy returns a second instance with the same values,
 * InfoID included.
 */
using System;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup
{
    /// <summary>
    /// Every property is an auto-property with a public setter and no validation, so callers fill
    /// the record field by field after construction. SpendTime and the two expiry fields are kept
    /// as text rather than parsed values.
    /// </summary>
    public class AcronisInfoClass
    {
        /// <summary>
        /// 記錄主鍵
        /// </summary>
        public Guid InfoID { get; set; }

        /// <summary>
        /// collector裡的備份計劃ID
        /// </summary>
        [Description("記錄主鍵")]
        public string PlanID { get; set; }

        /// <summary>
        /// 備份活動ID，唯一值
        /// </summary>
        [Description("collector裡的備份計劃ID")]
        public string ActivityID { get; set; }

        /// <summary>
        /// 主機IP
        /// </summary>
        [Description("備份活動ID，唯一值")]
        public string DeviceIP { get; set; }

        /// <summary>
        /// 主機名稱
        /// </summary>
        [Description("主機IP")]
        public string DeviceName { get; set; }

        /// <summary>
        /// 計劃名稱
        /// </summary>
        [Description("主機名稱")]
        public string PlanName { get; set; }

        /// <summary>
        /// 排程時間
        /// </summary>
        [Description("計劃名稱")]
        public DateTime ScheduleTime { get; set; }

        /// <summary>
        /// 備份開始時間
        /// </summary>
        [Description("排程時間")]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// 備份結束時間
        /// </summary>
        [Description("備份開始時間")]
        public DateTime FinishTime { get; set; }

        /// <summary>
        /// 備份所花費總時間
        /// </summary>
        [Description("備份結束時間")]
        public string SpendTime { get; set; }

        /// <summary>
        /// 備份資料總大小
        /// </summary>
        [Description("備份所花費總時間")]
        public double DataSize { get; set; }

        /// <summary>
        /// 備份來源位置
        /// </summary>
        [Description("備份資料總大小")]
        public string Source { get; set; }

        /// <summary>
        /// 備份目的地位置
        /// </summary>
        [Description("備份來源位置")]
        public string Destination { get; set; }

        /// <summary>
        /// 備份狀態
        /// </summary>
        [Description("備份目的地位置")]
        public string Status { get; set; }

        /// <summary>
        /// 錯誤訊息
        /// </summary>
        [Description("備份狀態")]
        public string Message { get; set; }

        /// <summary>
        /// 運行模式，手動備份還是計劃備份
        /// </summary>
        [Description("錯誤訊息")]
        public string Run_Mode { get; set; }

        /// <summary>
        /// Acronis版本
        /// </summary>
        [Description("運行模式，手動備份還是計劃備份")]
        public string ProductVersion { get; set; }
        
        /// <summary>
        /// Acronis授權到期日
        /// </summary>
        [Description("Acronis版本")]
        public string Expiration { get; set; }

        /// <summary>
        /// 記錄時間
        /// </summary>
        [Description("Acronis授權到期日")]
        public DateTime RecordDateTime { get; set; }
        
        /// <summary>
        /// 錯誤訊息
        /// </summary>
        [Description("記錄時間")]
        public string Error { get; set; }

        /// <summary>
        /// 警告訊息
        /// </summary>
        [Description("錯誤訊息")]
        public string Warning { get; set; }

        /// <summary>
        /// task資料庫中的備份計劃ID
        /// </summary>
        [Description("警告訊息")]
        public string PolicyID { get; set; }

        /// <summary>
        /// 任務ID
        /// </summary>
        [Description("task資料庫中的備份計劃ID")]
        public string TaskID { get; set; }

        /// <summary>
        /// 使用者
        /// </summary>
        [Description("任務ID")]
        public string AgentName { get; set; }

        /// <summary>
        /// 維護合約到期日
        /// </summary>
        [Description("使用者")]
        public string MaintenanceExpiration { get; set; }

        /// <summary>
        /// A separate object holding the same values.
        /// </summary>
        public AcronisInfoClass Copy()
        {
            // MemberwiseClone copies each field without running the constructor, so the copy keeps
            // this InfoID instead of drawing a new one. Every field is a string, Guid, DateTime or
            // double, so setting a property on one instance leaves the other unchanged.
            return (AcronisInfoClass)MemberwiseClone();
        }

        /// <summary>
        /// The constructor sets defaults so that no string property is null. The three run times
        /// and RecordDateTime start at the moment of construction, not at DateTime.MinValue, so a
        /// caller must overwrite them to record real times.
        /// </summary>
        [Description("維護合約到期日")]
        public AcronisInfoClass()
        {
            // Each new instance gets its own random key, and Copy does not replace it.
            InfoID = Guid.NewGuid();
            PlanID = String.Empty;
            ActivityID = String.Empty;
            DeviceIP = String.Empty;
            DeviceName = String.Empty;
            PlanName = String.Empty;
            // DateTime.Now is read once per property, so ScheduleTime, StartTime and FinishTime
            // can differ by a few ticks right after construction.
            ScheduleTime = DateTime.Now;
            StartTime = DateTime.Now;
            FinishTime = DateTime.Now;
            SpendTime = String.Empty;
            // DataSize starts at 0, so a record whose size is never assigned reads the same as one
            // that reported a zero size.
            DataSize = 0;
            Source = String.Empty;
            Destination = String.Empty;
            Status = String.Empty;
            Message = String.Empty;
            Run_Mode = String.Empty;
            ProductVersion = String.Empty;
            Expiration = String.Empty;
            RecordDateTime = DateTime.Now;
            Error = String.Empty;
            Warning = String.Empty;
            PolicyID = String.Empty;
            TaskID = String.Empty;
            AgentName = String.Empty;
            MaintenanceExpiration = String.Empty;

        }
    }
}
