using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// StorageInfoClass類別
    /// </summary>
    public class StorageInfoClass
    {
        /// <summary>
        /// 記憶體儲存大小(單位:GB)
        /// </summary>
        public decimal RamSize { get; set; }

        /// <summary>
        /// 記憶體儲存大小剩餘空間(單為:GB)
        /// </summary>
        public decimal RamFreeSpace { get; set; }


        /// <summary>
        /// 記憶體使用率
        /// </summary>
        public decimal RamUsage { get; set; }

        /// <summary>
        /// 硬碟儲存大小(單位:GB)
        /// </summary>
        public decimal HddSize { get; set; }

        /// <summary>
        /// 硬碟儲存大小剩餘空間(單為:GB)
        /// </summary>
        public decimal HddFreeSpace { get; set; }


        /// <summary>
        /// 硬碟使用率
        /// </summary>
        public decimal HddUsage { get; set; }


        /// <summary>
        /// Disk類別
        /// </summary>
        public class Disk
        {
            /// <summary>
            /// 記錄主鍵
            /// </summary>
            [Description("記錄主鍵")]
            public Guid InfoID { get; set; }

            /// <summary>
            /// 來源主鍵
            /// </summary>
            [Description("來源主鍵")]
            public Guid SourceInfoID { get; set; }

            /// <summary>
            /// 設備代號
            /// </summary>
            [Description("設備代號")]
            public int DeviceNo { get; set; }

            /// <summary>
            /// 總容量
            /// </summary>
            [Description("總容量")]
            public decimal Size { get; set; }

            /// <summary>
            /// 剩餘空間
            /// </summary>
            [Description("剩餘空間")]
            public decimal FreeSpace { get; set; }

            /// <summary>
            /// 使用率
            /// </summary>
            [Description("使用率")]
            public decimal Usage { get; set; }

            /// <summary>
            /// 描述
            /// </summary>
            [Description("描述")]
            public string Descr { get; set; }

            /// <summary>
            /// 狀態
            /// </summary>
            [Description("狀態")]
            public string Status { get; set; }

            /// <summary>
            /// 記錄時間
            /// </summary>
            [Description("記錄時間")]
            public DateTime RecordDateTime { get; set; }

            /// <summary>
            /// DiskInfoClass類別
            /// </summary>
            public Disk()
            {
                // InfoID and SourceInfoID are separate random GUIDs, so a Disk points at no source
                // record until the caller sets SourceInfoID.
                InfoID = Guid.NewGuid();
                SourceInfoID = Guid.NewGuid();
                DeviceNo = 0;
                // Size and FreeSpace are in GB, matching the units stated for the HDD totals on
                // StorageInfoClass.
                Size = Decimal.Zero;
                FreeSpace = Decimal.Zero;
                Usage = Decimal.Zero;
                // RecordDateTime is local time at construction, not the time the disk was read.
                RecordDateTime = DateTime.Now;
            }//eom
        }//eoc

        /// <summary>
        /// DiskDriveInfoClass類別
        /// </summary>
        public class DiskDrive
        {
            /// <summary>
            /// 記錄主鍵
            /// </summary>
            [Description("記錄主鍵")]
            public Guid InfoID { get; set; }

            /// <summary>
            /// 來源主鍵
            /// </summary>
            [Description("來源主鍵")]
            public Guid SourceInfoID { get; set; }

            /// <summary>
            /// 設備代號
            /// </summary>
            [Description("設備代號")]
            public int DeviceNo { get; set; }

            /// <summary>
            /// 名稱
            /// </summary>
            [Description("名稱")]
            public string InstanceName { get; set; }

            /// <summary>
            /// 描述
            /// </summary>
            [Description("描述")]
            public string Descr { get; set; }

            /// <summary>
            /// 介面類型
            /// </summary>
            [Description("介面類型")]
            public string Type { get; set; }

            /// <summary>
            /// 型號
            /// </summary>
            [Description("型號")]
            public string Model { get; set; }

            /// <summary>
            /// 總容量
            /// </summary>
            [Description("總容量")]
            public decimal Size { get; set; }

            /// <summary>
            /// 狀態
            /// </summary>
            [Description("狀態")]
            public string Status { get; set; }

            /// <summary>
            /// 溫度
            /// </summary>
            [Description("溫度")]
            public decimal Temperature { get; set; }

            /// <summary>
            /// S.M.A.R.T
            /// </summary>
            [Description("磁碟S.M.A.R.T資訊")]
            public SmartInfoClass SmartInfo { get; set; }

            /// <summary>
            /// 記錄時間
            /// </summary>
            [Description("記錄時間")]
            public DateTime RecordDateTime { get; set; }

            /// <summary>
            /// DiskDriveInfoClass類別
            /// </summary>
            public DiskDrive()
            {
                // As with Disk, both ids are independent random GUIDs until the caller links
                // SourceInfoID to a source record.
                InfoID = Guid.NewGuid();
                SourceInfoID = Guid.NewGuid();
                DeviceNo = 0;
                Size = Decimal.Zero;
                Temperature = Decimal.Zero;
                // SmartInfo starts as an empty instance rather than null, so callers can read its
                // members without a null check.
                SmartInfo = new SmartInfoClass();
                // Local time at construction, not the time of the reading.
                RecordDateTime = DateTime.Now;
            }//eom
        }//eoc

        /// <summary>
        /// Disk集
        /// </summary>
        public List<Disk> Disks { get; set; }

        /// <summary>
        /// DiskDrive集
        /// </summary>
        public List<DiskDrive> DiskDrives { get; set; }

        /// <summary>
        /// StorageInfoClass類別
        /// </summary>
        public StorageInfoClass()
        {
            // All six totals start at zero; per the property comments, sizes and free space are in
            // GB.
            RamSize = Decimal.Zero;
            RamFreeSpace = Decimal.Zero;
            RamUsage = Decimal.Zero;
            HddSize = Decimal.Zero;
            HddFreeSpace = Decimal.Zero;
            HddUsage = Decimal.Zero;
            // Both lists start empty rather than null, so a device with no disks still yields
            // empty lists.
            Disks = new List<Disk>();
            DiskDrives = new List<DiskDrive>();
        }//eom
    }//eoc
}//eon
