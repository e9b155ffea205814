/*
 * Holds one snapshot of an ESXi host's readings: the SNMP endpoint it was read from, CPU, disk,
 * memory and network figures, the record time, and lists of per-disk and per-flow detail records.
 * Each property carries a Description attribute with a readable label and, for sizes and traffic,
 * the unit (GB or Kbps/second). The constructor sets SNMP defaults and zeroes every figure, so a
 * new instance is complete before any reading is filled in.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// EsxiInfoClass類別
    /// </summary>
    public class EsxiInfoClass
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
        /// SNMP Service IP
        /// </summary>
        [Description("SNMP Service IP")]
        public string SnmpServiceIP { get; set; }

        /// <summary>
        /// SNMP Service Port
        /// </summary>
        [Description("SNMP Service Port")]
        public int SnmpServicePort { get; set; }

        /// <summary>
        /// SNMP Community Name
        /// </summary>
        [Description("SNMP Community Name")]
        public string SnmpCommunityName { get; set; }

        /// <summary>
        /// SNMP Versioin Number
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
        /// RAM使用率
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
        /// 流量接收量
        /// </summary>
        [Description("流量接收量(Kbps/second)")]
        public decimal FlowReceived { get; set; }

        /// <summary>
        /// 流量傳送量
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
        /// 磁碟記錄
        /// </summary>
        [Description("磁碟記錄")]
        public List<SmartLibrary.ClassLibrary.StorageInfoClass.Disk> DiskRecords { get; set; }

        /// <summary>
        /// 流量記錄
        /// </summary>
        [Description("流量記錄")]
        public List<SmartLibrary.ClassLibrary.FlowInfoClass.Record> FlowRecords { get; set; }

        /// <summary>
        /// EsxiInfoClass類別
        /// </summary>
        public EsxiInfoClass()
        {
            // Each snapshot gets its own random InfoID; DeviceID is also random until the caller
            // assigns the ID of the device the readings belong to.
            InfoID = Guid.NewGuid();
            DeviceID = Guid.NewGuid();
            SnmpServiceIP = String.Empty;
            // 161 is the standard SNMP port and "public" the common default community name; the
            // version number defaults to 1.
            SnmpServicePort = 161;
            SnmpCommunityName = "public";
            SnmpVersionNo = 1;
            // Every usage, size and flow figure starts at zero, so a reading that is never filled
            // in shows as 0.
            CpuUsage = Decimal.Zero;
            HddFreeSpace = Decimal.Zero;
            HddSize = Decimal.Zero;
            HddUsage = Decimal.Zero;
            RamUsage = Decimal.Zero;
            RamFreeSpace = Decimal.Zero;
            RamSize = Decimal.Zero;
            FlowReceived = Decimal.Zero;
            FlowSent = Decimal.Zero;
            FlowAverage = Decimal.Zero;
            FlowUsage = Decimal.Zero;
            // The record time is local time at construction, not when the readings were taken,
            // unless the caller overwrites it.
            RecordDateTime = DateTime.Now;
            // Both detail lists start empty rather than null, so readers can iterate and
            // collectors can add entries without a null check.
            DiskRecords = new List<StorageInfoClass.Disk>();
            FlowRecords = new List<FlowInfoClass.Record>();
        }//eom
    }//eoc
}//eon
