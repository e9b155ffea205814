using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// DeviceInfoClass類別
    /// </summary>
    public class DeviceInfoClass
    {
        /// <summary>
        /// Row集
        /// </summary>
        public List<Row> Rows { get; set; }

        /// <summary>
        /// DeviceInfoClass類別
        /// </summary>
        public DeviceInfoClass()
        {
            // Rows starts empty rather than null.
            Rows = new List<Row>();
        }//eom

        /// <summary>
        /// Row類別
        /// </summary>
        public class Row
        {
            /// <summary>
            /// 設備主鍵
            /// </summary>
            public Guid ID { get; set; }

            /// <summary>
            /// 驗證狀態
            /// </summary>
            public string isAuth { get; set; }

            /// <summary>
            /// 設備名稱
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 設備IP
            /// </summary>
            public string Ip { get; set; }

            /// <summary>
            /// 設備Port
            /// </summary>
            public int Port { get; set; }

            /// <summary>
            /// 設備帳號
            /// </summary>
            public string Acc { get; set; }

            /// <summary>
            /// 設備密碼
            /// </summary>
            public string Pwd { get; set; }

            /// <summary>
            /// 設備代號
            /// </summary>
            public int No { get; set; }

            /// <summary>
            /// 設備項目
            /// </summary>
            public string Item { get; set; }

            /// <summary>
            /// 設備型號
            /// </summary>
            public string Model { get; set; }

            /// <summary>
            /// 設備位置
            /// </summary>
            public string Placement { get; set; }

            /// <summary>
            /// 值機人員
            /// </summary>
            public string Operator { get; set; }

            /// <summary>
            /// 建立時間
            /// </summary>
            public DateTime CreateDateTime { get; set; }

            /// <summary>
            /// 修改時間
            /// </summary>
            public DateTime ModifyDateTime { get; set; }

            /// <summary>
            /// 記事
            /// </summary>
            public string Memo { get; set; }

            /// <summary>
            /// 設備MIB
            /// </summary>
            public int MIB { get; set; }

            /// <summary>
            /// Row類別
            /// </summary>
            public Row()
            {
                // Each new Row gets its own random ID until a stored one is assigned.
                ID = Guid.NewGuid();
                // 161 is the standard SNMP port and "public" the common default community, the
                // same defaults EsxiInfoClass uses.
                Port = 161;
                Acc = "public";
                No = 0;
                // Item is a string here, while the Item enum below holds the numeric kinds; both
                // start at nothing useful, empty string here and None there.
                Item = string.Empty;
                Operator = "I";
                CreateDateTime = DateTime.Now;
                ModifyDateTime = DateTime.Now;
                // Memo and Name start empty rather than null; Ip, Pwd, Model and Placement are
                // left null.
                Memo = string.Empty;
                Name = string.Empty;
                MIB = 1;
            }//eom
        }//eoc

        /// <summary>
        /// Item列舉
        /// </summary>
        public enum Item
        {
            /// <summary>
            /// Numbers are explicit, so reordering members does not change them.
            /// CloudStationInfoControl loads SynologyCloudDrive (27) devices and falls back to
            /// Windows (10).
            /// </summary>
            None = 0,

            Esxi = 1,

            Firewall = 2,

            Linux = 3,

            Mac = 4,

            MsSQL = 5,

            Nas = 6,

            Outlook = 7,

            Switch = 8,

            Ups = 9,

            Windows = 10,

            Raid = 11,

            Veeam = 12,

            GuardService = 13,

            HyperV = 14,

            POS = 15,

            平板 = 16,

            iLO = 17,

            IMM = 18,

            iDRAC = 19,

            Mailbox = 20,

            Acronis = 21,

            Cobian = 22,

            SyncBack = 23,

            Nakivo = 24,

            Veritas = 25,

            SynologyDataReplicator = 26,

            SynologyCloudDrive = 27,

            SynologyCloudBackup = 28,

            Duplicati = 29,

            /// <summary>
            /// 全部設備 (LoadDevices returns every device)
            /// </summary>
            ALL = 99,
            SSLVPN = 30
        }//eoe
    }//eoc
}//eon
