using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows
{
    /// <summary>
    /// HardwareInfoClass類別: 本機硬體、Windows Update與防毒資訊
    /// </summary>
    public class HardwareInfoClass
    {
        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }

        [Description("設備主鍵")]
        public Guid DeviceID { get; set; }

        [Description("電腦")]
        public string ComputerName { get; set; }

        [Description("電腦群組")]
        public string ComputerGroup { get; set; }

        [Description("放置點")]
        public string ComputerPlacement { get; set; }

        [Description("IP位址")]
        public string ComputerAddress { get; set; }

        [Description("CPU")]
        public string CpuCaption { get; set; }

        [Description("CPU狀態")]
        public string CpuStatus { get; set; }

        [Description("記憶體")]
        public string MemoryCpation { get; set; }

        [Description("記憶體狀態")]
        public string MemoryStatus { get; set; }

        [Description("硬碟")]
        public string HddCaption { get; set; }

        [Description("硬碟狀態")]
        public string HddStatus { get; set; }

        [Description("網路卡")]
        public string NetworkCaption { get; set; }

        [Description("網路卡狀態")]
        public string NetworkStatus { get; set; }

        [Description("Windows Update狀態 (open/close)")]
        public string UpdateStatus { get; set; }

        [Description("Windows Update時間")]
        public string UpdateTime { get; set; }

        [Description("主機板製造商")]
        public string BoardManufacturer { get; set; }

        [Description("主機板型號")]
        public string BoardProductName { get; set; }

        [Description("主機板序號")]
        public string BoardSerialNumber { get; set; }

        [Description("角色")]
        public List<string> ServerRoles { get; set; }

        [Description("防毒軟體")]
        public AntiVirusInfoClass AntiVrius { get; set; }

        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public HardwareInfoClass()
        {
            InfoID = Guid.NewGuid();
            DeviceID = Guid.NewGuid();
            ServerRoles = new List<string>();
            RecordDateTime = DateTime.Now;
        }//eom

        /// <summary>
        /// AntiVirusInfoClass類別: statuses are "True"/"False"
        /// </summary>
        public class AntiVirusInfoClass
        {
            [Description("記錄主鍵")]
            public Guid InfoId { get; set; }

            [Description("設備主鍵")]
            public Guid DeviceId { get; set; }

            [Description("防毒軟體")]
            public string AntivirusCaption { get; set; }

            [Description("病毒碼更新狀態")]
            public string AntivirusUpdateStatus { get; set; }

            [Description("即時防護狀態")]
            public string AntivirusRunStatus { get; set; }
        }//eoc
    }//eoc
}//eon
