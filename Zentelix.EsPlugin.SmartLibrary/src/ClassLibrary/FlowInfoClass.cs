using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// FlowInfoClass類別: 網路介面流量 (totals over all interfaces plus one record per interface)
    /// </summary>
    public class FlowInfoClass
    {
        [Description("流量接收量(Kbps/second)")]
        public decimal FlowReceived { get; set; }

        [Description("流量傳送量(Kbps/second)")]
        public decimal FlowSent { get; set; }

        [Description("流量平均值(Kbps/second)")]
        public decimal FlowAverage { get; set; }

        [Description("流量使用率")]
        public decimal FlowUsage { get; set; }

        [Description("流量記錄")]
        public List<Record> Records { get; set; }

        public FlowInfoClass()
        {
            Records = new List<Record>();
        }//eom

        public class Record
        {
            [Description("記錄主鍵")]
            public Guid InfoID { get; set; }

            [Description("來源主鍵")]
            public Guid SourceInfoID { get; set; }

            [Description("設備代號")]
            public int DeviceNo { get; set; }

            [Description("接收量")]
            public decimal Received { get; set; }

            [Description("傳送量")]
            public decimal Sent { get; set; }

            [Description("平均值")]
            public decimal Average { get; set; }

            [Description("使用率")]
            public decimal Usage { get; set; }

            [Description("描述")]
            public string Descr { get; set; }

            /// <summary>
            /// IF-MIB ifOperStatus: 1 up, 2 down
            /// </summary>
            [Description("狀態")]
            public int Status { get; set; }

            [Description("記錄時間")]
            public DateTime RecordDateTime { get; set; }

            public Record()
            {
                InfoID = Guid.NewGuid();
                SourceInfoID = Guid.NewGuid();
                Descr = string.Empty;
                Status = 1;
                RecordDateTime = DateTime.Now;
            }//eom
        }//eoc
    }//eoc
}//eon
