using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// UpsInfoClass類別: SNMP readings of one device, shaped like EsxiInfoClass
    /// </summary>
    public class UpsInfoClass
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

        [Description("電池剩餘容量(預估剩餘使用分鐘)")]
        public decimal BtteryCapacity { get; set; }

        [Description("電池溫度")]
        public decimal BatteryTemperature { get; set; }

        [Description("輸出負載")]
        public decimal BatteryOutput { get; set; }

        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public UpsInfoClass()
        {
            InfoID = Guid.NewGuid();
            DeviceID = Guid.NewGuid();
            SnmpServiceIP = String.Empty;
            SnmpServicePort = 161;
            SnmpCommunityName = "public";
            SnmpVersionNo = 1;
            RecordDateTime = DateTime.Now;
        }//eom
    }//eoc
}//eon
