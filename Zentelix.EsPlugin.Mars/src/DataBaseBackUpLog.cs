using System;

namespace Zentelix.EsPlugin.Mars
{
    /// <summary>
    /// 資料庫備份日志
    /// </summary>
    public class DataBaseBackupLog
    {
        /// <summary>
        /// ServerName and InstanceName come from different sources: ServerName is read from msdb
        /// for found backups, InstanceName always from SERVERPROPERTY, so the two can differ.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// Holds SERVERPROPERTY('InstanceName'), or MSSQLSERVER for a default instance.
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool IsSuccessed { get; set; }

        /// <summary>
        /// 資料庫名稱
        /// </summary>
        public string DataBaseName { get; set; }

        /// <summary>
        /// 資料庫備份日期
        /// </summary>
        public DateTime BackUpDate { get; set; }

        /// <summary>
        /// 資料庫備份類型
        /// </summary>
        public string BackUpType { get; set; }

        /// <summary>
        /// 資料庫備份大小
        /// </summary>
        public decimal BackUpSize { get; set; }

       /// <summary>
        /// 資料庫備份檔名稱
       /// </summary>
        public string BackUpName { get; set; }
    }
}
