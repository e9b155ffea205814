using System;
using System.Data.SQLite;
namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup.Synology
{
    /// <summary>
    /// One backup session row. Status is 成功 or 失敗 as set by CloudStationInfoControl, and CreateTime
    /// and EndTime are local times converted from Unix seconds.
    /// </summary>
    public class CloudStationInfoClass
    {
        /// <summary>
        /// 主鍵
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// DeviceID
        /// </summary>
        public Guid DeviceID { get; set; }

        /// <summary>
        /// DeviceIP
        /// </summary>
        public string DeviceIP { get; set; }

        /// <summary>
        /// 備份狀態 成功：表示備份成功、失敗：表示備份失敗、無紀錄：表示沒有備份紀錄。
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// 開始備份時間
        /// </summary>
        public DateTime CreateTime { get; set; }

        /// <summary>
        /// 結束備份時間
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// 備份來源
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// 備份目的地
        /// </summary>
        public string Destination { get; set; }

        /// <summary>
        /// 記錄時間
        /// </summary>
        public DateTime RecordDateTime { get; set; }
    }//eoc
}//eon
