/*
 * Holds one logged entry for a server: an int IndexID and a long InstanceID, the IP and computer
 * name, entry type, source and message text, and a Time value.
 */
using System;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup
{
    /// <summary>
    /// The constructor zeroes both numeric ids, empties every string and sets Time to the local
    /// time of construction, so an unfilled entry carries no nulls yet still looks timestamped.
    /// </summary>
    public class WindowsServerInfoClass
    {
        public string IP { get; set; }
        /// <summary>
        /// Windows Server IP
        /// </summary>
        [Description("Windows Server IP")]
        public int IndexID { get; set; }
        public string Computer { get; set; }
        /// <summary>
        /// Windows Server Computer
        /// </summary>
        [Description("Windows Server Computer")]
        public DateTime Time { get; set; }
        /// <summary>
        /// 維護計畫開始及結束時間
        /// </summary>
        [Description("維護計畫開始及結束時間")]
        public long InstanceID { get; set; }
        /// <summary>
        /// 資源識別碼
        /// </summary>
        [Description("資源識別碼")]
        public string EntryType { get; set; }
        /// <summary>
        /// 事件種類
        /// </summary>
        [Description("事件種類")]
        public string Source { get; set; }
        /// <summary>
        /// 服務名稱
        /// </summary>
        [Description("服務名稱")]
        public string Message { get; set; }
        /// <summary>
        /// 備份訊息
        /// </summary>
        [Description("備份訊息")]
        public WindowsServerInfoClass()
        {
            IndexID = 0;
            IP = String.Empty;
            Computer = String.Empty;
            // InstanceID is a long, so it can hold values beyond the int range that IndexID is
            // limited to.
            InstanceID = 0;
            EntryType = String.Empty;
            Source = String.Empty;
            Message = String.Empty;
            Time = DateTime.Now;
        }
    }

}
