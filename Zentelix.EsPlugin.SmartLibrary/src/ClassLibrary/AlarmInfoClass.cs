/*
 * Defines the data shapes for alarms: Record carries one alarm occurrence for a device with its
 * value, Detail breakdown, time span and level, and an AlarmInfoClass instance holds either a
 * single record or a list of records. The nested Cloud types describe an alarm rule (Setting, with
 * its Condition thresholds and server roles) and the computed Output, graded by the Level enum.
 * Item numbers the alarm kinds, each with a Display label, and Type borrows a device number from
 * DeviceInfoClass.Item. Constructors fill in defaults, while Record leaves AlarmDetail, DeviceItem
 * and DeviceIP null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// AlarmInfoClass類別
    /// </summary>
    public class AlarmInfoClass
    {
        /// <summary>
        /// 異常記錄
        /// </summary>
        ///<remarks>
        ///此property有值時，代表為回傳資料使用
        ///DesignerWorkbench與AlarmService以此type進行自動化警報通知的資料傳遞
        ///</remarks>
        /// 
        public Record record = new Record();

        /// <summary>
        /// 異常記錄集
        /// </summary>
        public List<Record> records = new List<Record>();

        /// <summary>
        /// Record類別
        /// </summary>
        public class Record
        {
            /// <summary>
            /// 記錄編號
            /// </summary>
            public Guid RecordID { get; set; }

            /// <summary>
            /// 警報代號
            /// </summary>
            public int AlarmNo { get; set; }

            /// <summary>
            /// 警報數值
            /// </summary>
            public decimal AlarmValue { get; set; }

            /// <summary>
            /// 警報細目
            /// </summary>
            public Detail[] AlarmDetail { get; set; }

            /// <summary>
            /// Detail類別
            /// </summary>
            public class Detail
            {
                /// <summary>
                /// 名稱
                /// </summary>
                public string Name { get; set; }

                /// <summary>
                /// 警報數值
                /// </summary>
                public decimal AlarmValue { get; set; }

                /// <summary>
                /// Detail類別
                /// </summary>
                public Detail()
                {
                    // An empty name and zero value mean a freshly built Detail holds no null name
                    // and no meaningful reading.
                    Name = string.Empty;
                    AlarmValue = 0;
                }//eom
            }//eoc

            /// <summary>
            /// 設備編號
            /// </summary>
            public Guid DeviceID { get; set; }

            /// <summary>
            /// 設備代號
            /// </summary>
            public int DeviceNo { get; set; }

            /// <summary>
            /// 設備項目
            /// </summary>
            public string DeviceItem { get; set; }

            /// <summary>
            /// 設備IP
            /// </summary>
            public string DeviceIP { get; set; }

            /// <summary>
            /// 警報開始時間
            /// </summary>
            public DateTime StartTime { get; set; }

            /// <summary>
            /// 警報結束時間
            /// </summary>
            public DateTime EndTime { get; set; }

            /// <summary>
            /// 警報記錄時間
            /// </summary>
            public DateTime RecordTime { get; set; }

            /// <summary>
            /// 警示等級
            /// </summary>
            public int warningLevel { get; set; }

            /// <summary>
            /// Record類別
            /// </summary>
            public Record()
            {
                // Each new Record gets a fresh random ID; when Newtonsoft.Json deserializes a
                // record it runs this constructor first, so the ID is replaced only if the JSON
                // carries RecordID.
                RecordID = Guid.NewGuid();
                AlarmNo = 0;
                AlarmValue = 0;
                DeviceNo = 0;
                // Start, end and record times each read the local clock separately, so they can
                // differ by a few ticks and a default record spans a near-zero interval.
                StartTime = DateTime.Now;
                EndTime = DateTime.Now;
                RecordTime = DateTime.Now;
                // The default level 3 is the same number as Cloud.Level.Warning, although this
                // field is a plain int rather than a Level.
                warningLevel = 3;
            }//eom
        }//eoc

        /// <summary>
        /// Cloud類別
        /// </summary>
        public class Cloud
        {
            /// <summary>
            /// Setting類別
            /// </summary>
            public class Setting
            {
                /// <summary>
                /// 設備編號
                /// </summary>
                public Guid DeviceID { get; set; }

                /// <summary>
                /// 設備IP
                /// </summary>
                public string DeviceIP { get; set; }

                /// <summary>
                /// 警報上限
                /// </summary>
                public decimal AlarmLimit { get; set; }

                /// <summary>
                /// 警報週期時間
                /// </summary>
                public int AlarmCycle { get; set; }

                /// <summary>
                /// 警報週期單位
                /// </summary>
                public int AlarmUnit { get; set; }

                /// <summary>
                /// 警報時間
                /// </summary>
                public DateTime AlarmTime { get; set; }

                /// <summary>
                /// 記錄時間
                /// </summary>
                public DateTime RecordTime { get; set; }

                /// <summary>
                /// 警報精靈條件
                /// </summary>
                public List<Condition> Conditions { get; set; }

                /// <summary>
                /// 角色
                /// </summary>
                public List<string> ServerRoles { get; set; }

                /// <summary>
                /// Setting類別
                /// </summary>
                public Setting()
                {
                    // A new Setting gets a random DeviceID, so it is not tied to any device until
                    // the caller assigns the real one.
                    DeviceID = Guid.NewGuid();
                    AlarmLimit = 0;
                    AlarmCycle = 0;
                    AlarmUnit = 0;
                    // Alarm and record times start as local time at construction.
                    AlarmTime = DateTime.Now;
                    RecordTime = DateTime.Now;
                    // Both lists start empty rather than null, so callers can add conditions or
                    // roles directly.
                    Conditions = new List<Condition>();
                    ServerRoles = new List<string>();
                }//eof
            }//eoc

            /// <summary>
            /// 輸出
            /// </summary>
            public class Output
            {
                /// <summary>
                /// 警報上限
                /// </summary>
                public decimal AlarmLimit { get; set; }

                /// <summary>
                /// 警報數值
                /// </summary>
                public decimal AlarmValue { get; set; }

                /// <summary>
                /// 警報名稱
                /// </summary>
                [JsonIgnore]
                public string AlarmName { get; set; }

                /// <summary>
                /// 警報次數
                /// </summary>
                public int AlarmCount { get; set; }

                /// <summary>
                /// 警報開始時間
                /// </summary>
                public DateTime AlarmStartTime { get; set; }

                /// <summary>
                /// 警報結束時間
                /// </summary>
                public DateTime AlarmEndTime { get; set; }

                /// <summary>
                /// 警報層級
                /// </summary>
                public Level AlarmLevel { get; set; }

                /// <summary>
                /// 警報細目
                /// </summary>
                public Record.Detail[] AlarmDetail { get; set; }

                /// <summary>
                /// Output類別
                /// </summary>
                public Output()
                {
                    // Limit, value and count all start at 0 until the caller fills in the computed
                    // result.
                    AlarmLimit = 0;
                    AlarmValue = 0;
                    AlarmCount = 0;
                    AlarmStartTime = DateTime.Now;
                    AlarmEndTime = DateTime.Now;
                    // Warning (3) by default, the same number Record uses for its warningLevel.
                    AlarmLevel = Level.Warning;
                    // AlarmDetail is built by CommonActionControl.InitializeArray with the
                    // argument 1 instead of being left null.
                    AlarmDetail = CommonActionControl.InitializeArray<Record.Detail>(1);
                }//eof
            }//eoc

            /// <summary>
            /// 條件類別
            /// </summary>
            public class Condition
            {
                /// <summary>
                /// 警報層級
                /// </summary>
                public Level WarningLevel { get; set; }

                /// <summary>
                /// 警報持續時間
                /// </summary>
                public int WarningInterval { get; set; }

                /// <summary>
                /// 警報數值
                /// </summary>
                public double AbnormalValue { get; set; }
            }//eoc

            /// <summary>
            /// Level列舉
            /// </summary>
            public enum Level
            {
                /// <summary>
                /// Ignore sits below None at -1, and the values rise with severity from Debug (1)
                /// to Fatal (5), so levels compare numerically, for example Error (4) &gt; Warning
                /// (3).
                /// </summary>
                Ignore = -1,
                None = 0,
                Debug = 1,
                Info = 2,
                Warning = 3,
                Error = 4,
                Fatal = 5
            }//eoe
        }//eoc

        /// <summary>
        /// Item列舉
        /// </summary>
        public enum Item
        {
            /// <summary>
            /// Numbering starts at 1, so default(Item), which is 0, names no member; each Display
            /// Name holds the label for the item and can be read through the DataAnnotations
            /// DisplayAttribute.
            /// </summary>
            [Display(Name = "網路流量使用率")]
            FlowUsageWarning = 1,

            [Display(Name = "CPU使用率")]
            CpuUsageWarning = 2,

            [Display(Name = "RAM使用率")]
            RamUsageWarning = 3,

            [Display(Name = "HDD使用率")]
            HddUsageWarning = 4,

            [Display(Name = "備份失敗")]
            BackupFailureWarning = 5,

            [Display(Name = "檔案大小")]
            FileSizeWarning = 6,

            [Display(Name = "輸出負載")]
            OutputLoadWarning = 7,

            [Display(Name = "目前溫度")]
            TemperatureWarning = 8,

            [Display(Name = "剩餘容量")]
            CapacityWarning = 9,

            [Display(Name = "健康狀態")]
            HealthStatusWarning = 10,

            [Display(Name = "網路上傳量")]
            FlowSentWarning = 11,

            [Display(Name = "網路下載量")]
            FlowReceivedWarning = 12,

            [Display(Name = "SMART狀態")]
            SmartWarning = 13,

            [Display(Name = "單位移除")]
            RemovedWarning = 14,

            [Display(Name = "安全事件")]
            SecurityWarning = 15,

            [Display(Name = "合約到期")]
            ContractExpiredWarning = 16,

            /// <summary>
            /// The values run from 1 to 28 with no gaps, so a new kind appended after the last one
            /// would take 29.
            /// </summary>
            [Display(Name ="AMS健康狀態")]
            HealthAMSWarning = 17,

            [Display(Name = "Bios/Hardware健康狀態")]
            HealthBiosHardwareWarning = 18,

            [Display(Name = "Memory健康狀態")]
            HealthMemoryWarning = 19,

            [Display(Name = "Fans健康狀態")]
            HealthFansWarning = 20,

            [Display(Name = "Network健康狀態")]
            HealthNetworkWarning = 21,

            [Display(Name = "Power健康狀態")]
            HealthPowerWarning = 22,

            [Display(Name = "Processors健康狀態")]
            HealthProcessorsWarning = 23,

            [Display(Name = "Battery健康狀態")]
            HealthBatteryWarning = 24,

            [Display(Name = "Storage健康狀態")]
            HealthStorageWarning = 25,

            [Display(Name = "Temperatures健康狀態")]
            HealthTemperaturesWarning = 26,

            [Display(Name = "防毒掃描狀態")]
            AntivirusScanningStateWarning = 27,

            [Display(Name = "防毒更新狀態")]
            AntivirusOutofDateWarning = 28
        }//eoe

        /// <summary>
        /// Type列舉: 設備代號 used as AlarmRecords.DeviceNo (same numbers as DeviceInfoClass.Item)
        /// </summary>
        public enum Type
        {
            /// <summary>
            /// iDRAC takes its number from DeviceInfoClass.Item.iDRAC, which is 19, and the cast
            /// keeps both enums in step if that value ever changes.
            /// </summary>
            iDRAC = (int)DeviceInfoClass.Item.iDRAC
        }//eoe
    }//eoc
}//eon
