/*
 * Holds one sample of a computer's working state: SNMP connection settings, CPU, disk, RAM and
 * network-flow figures, a record time, and lists of disk, drive and flow records. The list element
 * types come from StorageInfoClass and FlowInfoClass. The nested BaseInfo holds a device's
 * identity and placement and is also used by SoftwareInfoClass. The constructor zeroes every
 * figure, sets fresh keys and SNMP defaults, and creates empty lists so none is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows
{
    /// <summary>
    /// Percentages and sizes are decimals. The Description text names GB for the disk and memory
    /// sizes and Kbps/second for the flow figures.
    /// </summary>
    public class WorkingInfoClass
    {
        /// <summary>
        /// 記錄主鍵
        /// </summary>
        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }
        
        /// <summary>
        /// 設備主鍵
        /// </summary>
        [Description("設備主鍵")]
        public Guid DeviceID { get; set; }

        /// <summary>
        /// Snmp
        /// </summary>
        [Description("SNMP Service IP")]
        public string SnmpServiceIP { get; set; }

        /// <summary>
        /// Snmp
        /// </summary>
        [Description("SNMP Service Port")]
        public int SnmpServicePort { get; set; }

        /// <summary>
        /// Snmp
        /// </summary>
        [Description("SNMP Community Name")]
        public string SnmpCommunityName { get; set; }

        /// <summary>
        /// Snmp
        /// </summary>
        [Description("SNMP Versioin Number")]
        public int SnmpVersionNo { get; set; }

        /// <summary>
        /// CPU使用率
        /// </summary>
        [Description("CPU使用率")]
        public decimal CpuUsage { get; set; }

        /// <summary>
        /// 硬碟使用率
        /// </summary>
        [Description("硬碟使用率")]
        public decimal HddUsage { get; set; }

        /// <summary>
        /// 硬碟可用空間
        /// </summary>
        [Description("硬碟可用空間(單位GB)")]
        public decimal HddFreeSpace { get; set; }

        /// <summary>
        /// 硬碟容量
        /// </summary>
        [Description("硬碟容量(單位GB)")]
        public decimal HddSize { get; set; }

        /// <summary>
        /// 記憶體使用率
        /// </summary>
        [Description("RAM使用率")]
        public decimal RamUsage { get; set; }

        /// <summary>
        /// 記憶體可用空間
        /// </summary>
        [Description("記憶體可用空間(單位GB)")]
        public decimal RamFreeSpace { get; set; }

        /// <summary>
        /// 記憶體容量
        /// </summary>
        [Description("記憶體容量(單位GB)")]
        public decimal RamSize { get; set; }

        /// <summary>
        /// 被接收流量
        /// </summary>
        [Description("流量接收量(Kbps/second)")]
        public decimal FlowReceived { get; set; }

        /// <summary>
        /// 傳送流量
        /// </summary>
        [Description("流量傳送量(Kbps/second)")]
        public decimal FlowSent { get; set; }

        /// <summary>
        /// 流量平均值
        /// </summary>
        [Description("流量平均值(Kbps/second)")]
        public decimal FlowAverage { get; set; }

        /// <summary>
        /// 流量使用率
        /// </summary>
        [Description("流量使用率")]
        public decimal FlowUsage { get; set; }

        /// <summary>
        /// 記錄時間
        /// </summary>
        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        /// <summary>
        /// The three record lists hold per-disk, per-drive and per-flow detail alongside the
        /// summary figures above, and each starts empty in the constructor.
        /// </summary>
        [Description("磁碟記錄")]
        public List<StorageInfoClass.Disk> DiskRecords { get; set; }

        [Description("磁碟機記錄")]
        public List<StorageInfoClass.DiskDrive> DiskDriveRecords { get; set; }

        [Description("流量記錄")]
        public List<FlowInfoClass.Record> FlowRecords { get; set; }
        

        /// <summary>
        /// InfoID and DeviceID both get new random Guids, so a fresh instance points at no existing
        /// device until DeviceID is overwritten.
        /// </summary>
        public WorkingInfoClass()
        {
            InfoID = Guid.NewGuid();
            DeviceID = Guid.NewGuid();
            
            SnmpServiceIP = String.Empty;
            // 161 is the standard SNMP agent port and "public" the customary community name.
            // SnmpServiceIP stays empty, so the target host must still be set by the caller.
            SnmpServicePort = 161;
            SnmpCommunityName = "public";
            SnmpVersionNo = 1;

            CpuUsage = decimal.Zero;

            HddFreeSpace = decimal.Zero;
            HddSize = decimal.Zero;
            HddUsage = decimal.Zero;
            
            RamUsage = decimal.Zero;
            RamFreeSpace = decimal.Zero;
            RamSize = decimal.Zero;
            
            // FlowUsage is not set here, but as a decimal it still starts at zero like the other
            // flow figures.
            FlowReceived = decimal.Zero;
            FlowSent = decimal.Zero;
            FlowAverage = decimal.Zero;
            
            // RecordDateTime is local time, taken once when the object is built.
            RecordDateTime = DateTime.Now;
            
            DiskRecords = new List<StorageInfoClass.Disk>();
            DiskDriveRecords = new List<StorageInfoClass.DiskDrive>();
            FlowRecords = new List<FlowInfoClass.Record>();
        }

        /// <summary>
        /// BaseInfo sets only DeviceID, to a new Guid; the name, group, placement and address
        /// strings stay null until assigned.
        /// </summary>
        public class BaseInfo
        {
            /// <summary>
            /// 設備主鍵
            /// </summary>
            [Description("設備主鍵")]
            public Guid DeviceID { get; set; }

            /// <summary>
            /// 電腦名稱
            /// </summary>
            [Description("電腦")]
            public string ComputerName { get; set; }

            /// <summary>
            /// 電腦群組
            /// </summary>
            [Description("電腦群組")]
            public string ComputerGroup { get; set; }

            /// <summary>
            /// 電腦放置點
            /// </summary>
            [Description("放置點")]
            public string ComputerPlacement { get; set; }

            /// <summary>
            /// 電腦網路位置
            /// </summary>
            [Description("IP位址")]
            public string ComputerAddress { get; set; }

            public BaseInfo()
            {
                DeviceID = Guid.NewGuid();
            }
        }
    }
}
