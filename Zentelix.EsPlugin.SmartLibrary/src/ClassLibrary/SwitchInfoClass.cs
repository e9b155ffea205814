using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// SwitchInfoClass類別: SNMP readings of one device, shaped like EsxiInfoClass
    /// </summary>
    public class SwitchInfoClass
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

        [Description("流量接收量(Kbps/second)")]
        public decimal FlowReceived { get; set; }

        [Description("流量傳送量(Kbps/second)")]
        public decimal FlowSent { get; set; }

        [Description("流量平均值(Kbps/second)")]
        public decimal FlowAverage { get; set; }

        [Description("流量使用率")]
        public decimal FlowUsage { get; set; }

        [Description("流量記錄")]
        public List<FlowInfoClass.Record> FlowRecords { get; set; }

        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public SwitchInfoClass()
        {
            InfoID = Guid.NewGuid();
            DeviceID = Guid.NewGuid();
            SnmpServiceIP = String.Empty;
            SnmpServicePort = 161;
            SnmpCommunityName = "public";
            SnmpVersionNo = 1;
            RecordDateTime = DateTime.Now;
            FlowRecords = new List<FlowInfoClass.Record>();
        }//eom
    }//eoc
}//eon
