/*
 * Plain data holders for backup monitoring: MsSqlInfoClass carries SQL Server connection settings
 * for a device together with a list of nested MaintenancePlan records, and VeeamInfoClass carries
 * Veeam API connection settings alongside job counts and durations. Constructors fill in a fresh
 * random DeviceID and InfoID, default ports and empty strings, so a new instance is usable before
 * a caller overwrites the values. The Description attributes give each property a readable label
 * that can be read back through reflection or TypeDescriptor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup
{
    #region MsSqlInfoClass
    public class MsSqlInfoClass
    {
        [Description("設備主鍵")]
        public Guid DeviceID { get; set; }

        [Description("SQL Server IP")]
        public string SqlServerIP { get; set; }

        [Description("SQL Server Port")]
        public int SqlServerPort { get; set; }

        [Description("SQL Server User")]
        public string SqlServerUser { get; set; }

        [Description("SQL Server Password")]
        public string SqlServerPw { get; set; }

        /// <summary>
        /// Starts as an empty list in the constructor, so callers can append plans without a null
        /// check, and one settings object can hold many plan records.
        /// </summary>
        public List<MaintenancePlan> MaintenancePlans { get; set; }

        public MsSqlInfoClass()
        {
            // A new random key per instance; code that maps to an existing device must overwrite
            // it, or each object looks like a different device.
            DeviceID = Guid.NewGuid();
            SqlServerIP = string.Empty;
            // 1433 is the standard SQL Server TCP port, used when no other port is set.
            SqlServerPort = 1433;
            SqlServerUser = string.Empty;
            MaintenancePlans = new List<MaintenancePlan>();
        }

        public class MaintenancePlan
        {
            [Description("記錄主鍵")]
            public Guid InfoID { get; set; }

            [Description("維護計畫名稱")]
            public string Name { get; set; }

            [Description("維護計畫描述")]
            public string Description { get; set; }

            /// <summary>
            /// Nullable, so a plan that has not started or finished can be stored without a
            /// placeholder time.
            /// </summary>
            [Description("維護計畫開始時間")]
            public DateTime? StartDateTime { get; set; }

            [Description("維護計畫結束時間")]
            public DateTime? EndDateTime { get; set; }

            [Description("維護計畫執行成功與否")]
            public bool Succeeded { get; set; }

            [Description("Server Name")]
            public string ServerName { get; set; }

            [Description("記錄時間")]
            public DateTime RecordDateTime { get; set; }

            public MaintenancePlan()
            {
                InfoID = Guid.NewGuid();
                Succeeded = false;
                // Stamped with the local clock when the object is built, not when the plan ran;
                // the run itself is in StartDateTime and EndDateTime.
                RecordDateTime = DateTime.Now;
            }
        }
    }
    #endregion

    #region VeeamInfoClass
    public class VeeamInfoClass
    {
        [Description("設備主鍵")]
        public Guid DeviceID { get; set; }

        [Description("Veeam Api IP")]
        public string ServerIP { get; set; }

        [Description("Veeam Api Port")]
        public int ServerPort { get; set; }

        [Description("Veeam Api Account")]
        public string UserAcc { get; set; }

        [Description("Veeam Api Password")]
        public string UserPwd { get; set; }

        [Description("記錄主鍵")]
        public Guid InfoID { get; set; }

        #region Veeam Rest API
        [Description("執行中排程數量")]
        public int RunningJobs { get; set; }

        [Description("已設定排程數量")]
        public int ScheduledJobs { get; set; }

        [Description("備份排程數量")]
        public int ScheduledBackupJobs { get; set; }

        [Description("覆寫排程數量")]
        public int ScheduledReplicaJobs { get; set; }
        #endregion

        #region Veeam.Backup.PowerShell
        [Description("總(可運作)排程數量")]
        public int TotalJobRuns { get; set; }

        [Description("成功運行排程數量")]
        public int SuccessfulJobRuns { get; set; }

        [Description("警告運行排程數量")]
        public int WarningsJobRuns { get; set; }

        [Description("失敗運行排程數量")]
        public int FailedJobRuns { get; set; }

        [Description("最大運行排程時間")]
        public int MaxJobDuration { get; set; }

        [Description("最大運行備份時間")]
        public int MaxBackupJobDuration { get; set; }

        [Description("最大運行覆寫時間")]
        public int MaxReplicaJobDuration { get; set; }

        [Description("最大運行備份名稱")]
        public string MaxDurationBackupJobName { get; set; }

        [Description("最大運行覆寫名稱")]
        public string MaxDurationReplicaJobName { get; set; }
        #endregion

        [Description("記錄時間")]
        public DateTime RecordDateTime { get; set; }

        public VeeamInfoClass()
        {
            DeviceID = Guid.NewGuid();
            ServerIP = string.Empty;
            // Default API port applied when the caller sets none.
            ServerPort = 9399;
            UserAcc = string.Empty;
            UserPwd = string.Empty;

            InfoID = Guid.NewGuid();
            RunningJobs = 0;
            ScheduledJobs = 0;
            ScheduledBackupJobs = 0;
            ScheduledReplicaJobs = 0;
            TotalJobRuns = 0;
            SuccessfulJobRuns = 0;
            WarningsJobRuns = 0;
            FailedJobRuns = 0;
            MaxJobDuration = 0;
            MaxBackupJobDuration = 0;
            MaxReplicaJobDuration = 0;
            // Local time of construction, marking when this snapshot of counts was recorded.
            RecordDateTime = DateTime.Now;
        }
    }
    #endregion
}
