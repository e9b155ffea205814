using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// RaidInfoClass類別: SNMP readings of one device, shaped like EsxiInfoClass
    /// </summary>
    public class RaidInfoClass
    {
        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }

        [Description("設備主鍵")]
        public Guid DeviceID { get; set; }

        [Description("SNMP Service IP")]
        public string SnmpServiceIP { get; set; }

        [Description("SNMP Service Port")]
        public int SnmpServicePort { get; set; }

        [Description("SNMP Community Name")]
        public string SnmpCommunityName { get; set; }

        [Description("SNMP Versioin Number")]
        public int SnmpVersionNo { get; set; }

        [Description("硬碟使用率")]
        public decimal HddUsage { get; set; }

        [Description("硬碟可用空間(單位GB)")]
        public decimal HddFreeSpace { get; set; }

        [Description("硬碟容量(單位GB)")]
        public decimal HddSize { get; set; }

        [Description("磁碟記錄")]
        public List<StorageInfoClass.Disk> DiskRecords { get; set; }

        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public RaidInfoClass()
        {
            InfoID = Guid.NewGuid();
            DeviceID = Guid.NewGuid();
            SnmpServiceIP = String.Empty;
            SnmpServicePort = 161;
            SnmpCommunityName = "public";
            SnmpVersionNo = 1;
            RecordDateTime = DateTime.Now;
            DiskRecords = new List<StorageInfoClass.Disk>();
        }//eom
    }//eoc
}//eon
