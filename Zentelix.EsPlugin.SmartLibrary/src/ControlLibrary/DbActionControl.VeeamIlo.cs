/*
 * Stores monitoring snapshots in SQLite tables and evaluates alarms from them: backup job
 * statistics, installed software, hardware and antivirus status, and per-host server health. Every
 * method takes the shared syncer lock and opens its own connection from _conn, so writes and
 * checks within this process run one at a time. Writers purge old rows and insert the new snapshot
 * in one transaction. The two check methods work out a time window in setting, run an aggregate
 * over failing readings, pick a threshold condition, and then keep or zero AlarmCount depending on
 * how recent and how backed-up by later readings the failures are.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using System.Data;

using ClassLibrary = Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {

        #region Veeam - InsertData
        /// <summary>
        /// Saves one backup statistics snapshot as a single VeeamInfo row, after purging old rows
        /// in the same transaction.
        /// </summary>
        public void InsertData(ClassLibrary.Backup.VeeamInfoClass info)
        {

            // The lock serializes this purge-and-insert with the check methods, so a check never
            // reads a half-written snapshot from this process.
            lock (syncer)
            {

                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {

                    #region

                    try
                    {
                        conn.Open();

                        // Purge and insert share one transaction, so if the insert throws, the
                        // connection is disposed without Commit and SQLite rolls both back.
                        var tran = conn.BeginTransaction();

                        // date('now', ...) yields a bare UTC date string, so the cutoff falls at
                        // midnight 356 days back and is compared against the stored RecordDateTime
                        // values.
                        Dapper.SqlMapper.Execute(conn, "DELETE FROM VeeamInfo WHERE RecordDateTime <= date('now', '-356 day');", transaction: tran);

                        string sql = @"Insert Into VeeamInfo(InfoID, DeviceID, ServerIP, ServerPort, RunningJobs, ScheduledJobs, ScheduledBackupJobs, 
                                    ScheduledReplicaJobs, TotalJobRuns, SuccessfulJobRuns, WarningsJobRuns, FailedJobRuns, MaxJobDuration, MaxBackupJobDuration, 
                                    MaxReplicaJobDuration, MaxDurationBackupJobName, MaxDurationReplicaJobName, RecordDateTime) 
                             Values(@InfoID, @DeviceID, @ServerIP, @ServerPort, @RunningJobs, @ScheduledJobs, @ScheduledBackupJobs, 
                                    @ScheduledReplicaJobs, @TotalJobRuns, @SuccessfulJobRuns, @WarningsJobRuns, @FailedJobRuns, @MaxJobDuration, @MaxBackupJobDuration, 
                                    @MaxReplicaJobDuration, @MaxDurationBackupJobName, @MaxDurationReplicaJobName, @RecordDateTime);";

                        // Dapper binds each @name to the property of the same name on info, so the
                        // info class must expose all eighteen names used in the statement.
                        Dapper.SqlMapper.Execute(conn, sql, info, transaction: tran);
                        tran.Commit();
                        conn.Close();
                    }
                    catch (Exception er)
                    {
                        throw er;
                    }

                    #endregion

                }

            }

        }

        #endregion
        
        #region Veeam - CheckVeeam
        /// <summary>
        /// Decides whether the backup alarm is due for this cycle and, if so, returns the
        /// aggregated failing readings with a level and limit; AlarmCount 0 on the returned object
        /// means no alarm. It writes RecordTime and AlarmTime into the caller's setting object.
        /// </summary>
        private AlarmInfoClass.Cloud.Output CheckVeeam(AlarmInfoClass.Item alarmItem, AlarmInfoClass.Cloud.Setting setting)
        {

            AlarmInfoClass.Cloud.Output info = new AlarmInfoClass.Cloud.Output();

            lock (syncer)
            {

                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {

                    #region

                    try
                    {
                        conn.Open();

                        string sql = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 12 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        // With no earlier alarm record, Query<DateTime>.FirstOrDefault yields
                        // default(DateTime), which is DateTime.MinValue.
                        DateTime lastTime = Dapper.SqlMapper.Query<DateTime>(conn, sql, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem }, buffered: true).FirstOrDefault();

                        // Backdating by one cycle makes the first check due at once, because
                        // lastTime plus AlarmCycle then equals now.
                        if (lastTime == DateTime.MinValue)
                            lastTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle));

                        // The yyyyMMddHHmm strings drop the seconds, so times are compared by
                        // whole minute: with lastTime 10:00:40 and AlarmCycle 5, the check becomes
                        // due from 10:05:00 onward. GetInitDateTime adds a second gate.
                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(lastTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {

                            sql = "SELECT RecordDateTime FROM VeeamInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            // setting itself supplies @DeviceID here. Because RecordDateTime is
                            // sorted descending with LIMIT 1, this is the newest reading for the
                            // device.
                            DateTime lastDbTime = Dapper.SqlMapper.Query<DateTime>(conn, sql, setting, buffered: true).FirstOrDefault();

                            // A newest reading older than two cycles counts as stale; for example,
                            // with AlarmCycle 10, anything before now minus 20 minutes.
                            DateTime FailureTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            if (lastDbTime == DateTime.MinValue || lastDbTime < FailureTime)
                                lastDbTime = DateTime.Now;

                            // The window opens one cycle plus 5 seconds before the anchor: with
                            // AlarmCycle 10 and a newest reading at 10:20:00, RecordTime is
                            // 10:09:55. When the data is stale, the anchor is now, so only
                            // readings from the last cycle can match.
                            setting.RecordTime = lastDbTime.AddMinutes((0 - setting.AlarmCycle)).AddSeconds(-5);
                            setting.AlarmTime = lastTime;

                            if (alarmItem == AlarmInfoClass.Item.BackupFailureWarning)
                            {

                                // Counts distinct failing snapshots since RecordTime and averages
                                // their FailedJobRuns. Rows count only while AlarmTime is not
                                // earlier than the newest AlarmRecords entry for alarm 5 on device
                                // 12; when no entry exists, IFNULL compares AlarmTime with itself,
                                // which is true.
                                sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(FailedJobRuns) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [VeeamInfo] WHERE DeviceID = @DeviceID AND FailedJobRuns > 0 AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=12 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";

                            }

                            // An aggregate with no GROUP BY always returns exactly one row, so
                            // when nothing matches the result still comes back, with AlarmCount 0.
                            info = Dapper.SqlMapper.Query<AlarmInfoClass.Cloud.Output>(conn, sql, setting, buffered: true).FirstOrDefault();

                            if (info.AlarmCount > 0)
                            {

                                // Picks the highest threshold not above the measured value. With
                                // thresholds 1 and 3, an AlarmValue of 2.5 selects 1, while 0.5
                                // matches none and falls back to the lowest, 1. Conditions must
                                // therefore hold at least one entry whenever AlarmCount is above
                                // 0.
                                AlarmInfoClass.Cloud.Condition condition = setting.Conditions.Where(x => (double)info.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();

                                if (condition == null)
                                    condition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();

                                info.AlarmLevel = condition.WarningLevel;
                                info.AlarmLimit = (decimal)condition.AbnormalValue;

                            }

                            // TimeSpan.TotalMinutes is the whole gap, so a gap of 1 hour 5 minutes
                            // reads as 65 here.
                            TimeSpan ss = new TimeSpan(DateTime.Now.Ticks - info.AlarmEndTime.Ticks);
                            // For example, with AlarmCycle 10, a last failing reading at 10:20 and
                            // a current time of 10:28, the gap is 8 minutes, so the alarm is kept
                            // for further checks.
                            if (ss.TotalMinutes <= setting.AlarmCycle && info.AlarmCount > 0)
                            {

                                TimeSpan ss2 = new TimeSpan(DateTime.Now.Ticks - info.AlarmStartTime.Ticks);

                                int AlarmUnit = setting.AlarmUnit;
                                if (ss2.Seconds < 59 && ss2.Minutes <= AlarmUnit)
                                    AlarmUnit = 0;

                                sql = "SELECT COUNT(*) FROM VeeamInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                // Counts readings of this device between one and three AlarmUnits
                                // after the first failing reading; with AlarmUnit 5 and a start of
                                // 10:00 that is 10:05 to 10:15.
                                int TC = Dapper.SqlMapper.Query<int>(conn, sql, new { setting.DeviceID, S1 = info.AlarmStartTime.AddMinutes(setting.AlarmUnit), S2 = info.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }, buffered: true).FirstOrDefault();

                                // A single failing reading has equal start and end times and keeps
                                // its count without the follow-up test.
                                if (info.AlarmStartTime != info.AlarmEndTime)
                                {
                                    if (TC > 0)
                                    {
                                        TimeSpan ss3 = new TimeSpan(info.AlarmEndTime.Ticks - info.AlarmStartTime.Ticks);

                                        // ss3.Minutes is only the minutes part of the span, so a
                                        // span of 1 hour 5 minutes gives 5. When it is below the
                                        // cycle, the reported start is widened back to the
                                        // window's RecordTime.
                                        if (ss3.Minutes < setting.AlarmCycle)
                                            info.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        // Several failing readings but no readings at all in the
                                        // follow-up range suppress the alarm.
                                        info.AlarmCount = 0;
                                    }
                                }
                            }
                            else
                            {
                                // The newest failing reading lies more than AlarmCycle minutes (in
                                // total minutes) in the past, or nothing matched, so no alarm
                                // is raised.
                                info.AlarmCount = 0;
                            }

                        }

                        conn.Close();
                    }
                    catch (Exception er)
                    {
                        throw er;
                    }

                    #endregion

                }

            }

            // If the check was not due, this is the freshly constructed Output, with nothing
            // filled in by the queries.
            return info;

        }

        #endregion

        #region SoftwareInfo - InsertData
        /// <summary>
        /// Replaces the SoftwareInfo table with one row per installed software record of the
        /// snapshot. All rows share the snapshot's InfoID, DeviceID and RecordDateTime.
        /// </summary>
        public void InsertData(ClassLibrary.Windows.SoftwareInfoClass info)
        {

            lock (syncer)
            {

                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {

                    #region

                    try
                    {
                        conn.Open();

                        var tran = conn.BeginTransaction();
                        // The delete has no WHERE clause, so the rows of every device are removed,
                        // not just those of this one. An empty Records list leaves the table
                        // empty.
                        Dapper.SqlMapper.Execute(conn, "Delete From SoftwareInfo;", transaction: tran);

                        string sql = "Insert Into SoftwareInfo(InfoID, DeviceID, IdentifyingNumber, Caption, Version, InstallDate, RecordDateTime) Values(@InfoID, @DeviceID, @IdentifyingNumber, @Caption, @Version, @InstallDate, @RecordDateTime);";
                        foreach (ClassLibrary.Windows.SoftwareInfoClass.Record item in info.Records)
                        {
                            Dapper.SqlMapper.Execute(conn, sql, new
                            {
                                InfoID = info.InfoID,
                                DeviceID = info.ComputerInfo.DeviceID,
                                IdentifyingNumber = item.IdentifyingNumber,
                                Caption = item.Caption,
                                Version = item.Version,
                                InstallDate = item.InstallDate,
                                RecordDateTime = info.RecordDateTime
                            }, transaction: tran);
                        }

                        tran.Commit();

                        // SQLite cannot VACUUM inside an open transaction, so the file is
                        // compacted only after Commit, to reclaim the space the full delete freed.
                        var Cmd = conn.CreateCommand();
                        Cmd.CommandText = "vacuum; ";
                        Cmd.ExecuteNonQuery();

                        conn.Close();
                    }
                    catch (Exception er)
                    {
                        throw er;
                    }

                    #endregion

                }

            }

        }

        #endregion

        #region HardwareInfo - InsertData
        /// <summary>
        /// Saves one hardware snapshot row, purging rows older than three days, then fills that
        /// row's antivirus columns when antivirus data is present, all in one transaction.
        /// </summary>
        public void InsertData(ClassLibrary.Windows.HardwareInfoClass info)
        {

            lock (syncer)
            {

                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {

                    #region

                    try
                    {
                        conn.Open();

                        var tran = conn.BeginTransaction();

                        Dapper.SqlMapper.Execute(conn, "DELETE FROM HardwareInfo WHERE RecordDateTime <= date('now', '-3 day');", transaction: tran);

                        #region 硬件数据
                        // The WindowsUpdateStatus and WindowsUpdateTime columns take @UpdateStatus
                        // and @UpdateTime, so the info class must expose those property names
                        // rather than the column names.
                        string sql = @"Insert Into HardwareInfo(InfoID, DeviceID, ComputerName, ComputerGroup, ComputerAddress, CpuCaption, CpuStatus, MemoryCpation, MemoryStatus, HddCaption, HddStatus, NetworkCaption, NetworkStatus,WindowsUpdateStatus,WindowsUpdateTime,BoardManufacturer, BoardProductName, BoardSerialNumber, RecordDateTime) 
                                 Values(@InfoID, @DeviceID, @ComputerName, @ComputerGroup, @ComputerAddress, @CpuCaption, @CpuStatus, @MemoryCpation, @MemoryStatus, @HddCaption, @HddStatus, @NetworkCaption, @NetworkStatus,@UpdateStatus,@UpdateTime,@BoardManufacturer, @BoardProductName, @BoardSerialNumber, @RecordDateTime);";

                        Dapper.SqlMapper.Execute(conn, sql, info, transaction: tran);
                        #endregion

                        #region 反病毒软件
                        // The update only reaches the row inserted just before if AntiVrius
                        // carries the same DeviceId and InfoId as that row. A missing or empty
                        // caption leaves the antivirus columns unset.
                        if (info.AntiVrius != null && !string.IsNullOrEmpty(info.AntiVrius.AntivirusCaption))
                        {
                            string sqlAntiVerius = @"Update HardwareInfo Set AntivirusCaption = @AntivirusCaption, AntivirusUpdateStatus = @AntivirusUpdateStatus, AntivirusRunStatus = @AntivirusRunStatus Where DeviceID = @DeviceId And InfoID = @InfoId;";
                            Dapper.SqlMapper.Execute(conn, sqlAntiVerius, info.AntiVrius, transaction: tran);
                        }
                        #endregion

                        tran.Commit();
                        conn.Close();
                    }
                    catch (Exception er)
                    {
                        throw er;
                    }

                    #endregion

                }

            }

        }

        #endregion

        #region HardwareInfo - InsertData(Update)
        /// <summary>
        /// Writes antivirus status onto the device's newest HardwareInfo row. Without a caption,
        /// only an empty transaction is committed.
        /// </summary>
        public void InsertData(ClassLibrary.Windows.HardwareInfoClass.AntiVirusInfoClass info)
        {

            lock (syncer)
            {

                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {

                    #region

                    try
                    {
                        conn.Open();

                        var tran = conn.BeginTransaction();

                        if (info != null && !string.IsNullOrEmpty(info.AntivirusCaption))
                        {
                            // Looks up the InfoID of the newest hardware row for the device and
                            // stores it into the caller's info object, so the following update
                            // targets that row.
                            info.InfoId = Dapper.SqlMapper.Query<Guid>(conn, "Select InfoID From HardwareInfo Where DeviceID = @DeviceID Order By RecordDateTime Desc LIMIT 1;", info, buffered: true).FirstOrDefault();

                            #region 反病毒软件
                            string sqlAntiVerius = @"Update HardwareInfo Set AntivirusCaption = @AntivirusCaption, AntivirusUpdateStatus = @AntivirusUpdateStatus, AntivirusRunStatus = @AntivirusRunStatus Where DeviceID = @DeviceID And InfoID = @InfoId;";
                            Dapper.SqlMapper.Execute(conn, sqlAntiVerius, info, transaction: tran);
                            #endregion
                        }

                        tran.Commit();
                        conn.Close();
                    }
                    catch (Exception er)
                    {
                        throw er;
                    }

                    #endregion

                }

            }

        }

        #endregion

        #region RMS - iLOInfo - InsertData
        /// <summary>
        /// Saves an iLO snapshot as one iLOInfo row per host device, after purging rows older than
        /// 356 days. Every row repeats the snapshot's InfoID, DeviceID, server address and
        /// RecordDateTime.
        /// </summary>
        public void InsertData(ClassLibrary.RMS.iLOInfoClass info)
        {

            lock (syncer)
            {

                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {

                    #region

                    try
                    {
                        conn.Open();

                        var tran = conn.BeginTransaction();

                        Dapper.SqlMapper.Execute(conn, "DELETE FROM iLOInfo WHERE RecordDateTime <= date('now', '-356 day');", transaction: tran);

                        string sql = @"Insert Into iLOInfo(InfoID, DeviceID, ServerIP, ServerPort, 
                                                    HostId, HostName, HostOs, Model, BiosVersion, SerialNumber, AgentlessManagementServiceHealth,
                                                    BiosOrHardwareHealth, FansHealth, MemoryHealth, NetworkHealth, PowerSuppliesHealth,
                                                    ProcessorsHealth, SmartStorageBatteryHealth, StorageHealth, TemperaturesHealth, RecordDateTime) 
                                             Values(@InfoID, @DeviceID, @ServerIP, @ServerPort, @HostId, @HostName, @HostOs, @Model, @BiosVersion,
                                                    @SerialNumber, @AgentlessManagementServiceHealth, @BiosOrHardwareHealth, @FansHealth, @MemoryHealth, 
                                                    @NetworkHealth, @PowerSuppliesHealth, @ProcessorsHealth, @SmartStorageBatteryHealth, @StorageHealth, 
                                                    @TemperaturesHealth, @RecordDateTime);";

                        // An empty HostDevices list commits only the purge.
                        foreach (ClassLibrary.RMS.iLOInfoClass.HostDevice item in info.HostDevices) {

                            Dapper.SqlMapper.Execute(conn, sql, new
                            {
                                InfoID = info.InfoId,
                                DeviceID = info.DeviceId,
                                ServerIP = info.ServerIP,
                                ServerPort = info.ServerPort,
                                HostId = item.HostId,
                                HostName = item.HostName,
                                HostOs = item.HostOs,
                                Model = item.Model,
                                BiosVersion = item.BiosVersion,
                                SerialNumber = item.SerialNumber,
                                AgentlessManagementServiceHealth = item.AgentlessManagementServiceHealth,
                                BiosOrHardwareHealth = item.BiosOrHardwareHealth,
                                FansHealth = item.FansHealth,
                                MemoryHealth = item.MemoryHealth,
                                NetworkHealth = item.NetworkHealth,
                                PowerSuppliesHealth = item.PowerSuppliesHealth,
                                ProcessorsHealth = item.ProcessorsHealth,
                                SmartStorageBatteryHealth = item.SmartStorageBatteryHealth,
                                StorageHealth = item.StorageHealth,
                                TemperaturesHealth = item.TemperaturesHealth,
                                RecordDateTime = info.RecordDateTime
                            }, transaction: tran);

                        }

                        tran.Commit();
                        conn.Close();
                    }
                    catch (Exception er)
                    {
                        throw er;
                    }

                    #endregion

                }

            }

        }
        #endregion

        #region RMS - iLO-Info - CheckILO
        /// <summary>
        /// Evaluates one server-health alarm item against the iLOInfo readings and returns the
        /// aggregate with a level and limit; AlarmCount 0 means no alarm. It follows the same
        /// keep-or-suppress steps as CheckVeeam after the aggregate.
        /// </summary>
        private AlarmInfoClass.Cloud.Output CheckILO(AlarmInfoClass.Item alarmItem, AlarmInfoClass.Cloud.Setting setting)
        {

            AlarmInfoClass.Cloud.Output info = new AlarmInfoClass.Cloud.Output();

            lock (syncer)
            {

                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {

                    #region

                    try
                    {
                        conn.Open();

                        string sql = "SELECT RecordDateTime FROM iLOInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";

                        // CheckInit receives device number 17, the alarm number and the
                        // newest-reading query. The aggregate runs only when it returns true, and
                        // it then relies on the RecordTime and AlarmTime held in setting.
                        bool ckInit = CheckInit(17,(int)alarmItem, sql, setting);

                        if (ckInit)
                        {

                            // AlarmValue is a constant 1, because health states are text and have
                            // no measure to average.
                            sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount
	                                            ,1 AS AlarmValue
	                                            ,MIN(RecordDateTime) AlarmStartTime
	                                            ,MAX(RecordDateTime) AlarmEndTime
                                            FROM [iLOInfo]
                                            WHERE DeviceID = @DeviceID ";

                            #region  Non-IPMI
                            // Each health item appends exactly one filter, so a row counts as
                            // failing when its status differs from READY (for AMS) or OK (for the
                            // others), ignoring case. A NULL status makes the comparison NULL, so
                            // that row never counts. An item not listed here adds no filter, and
                            // every reading in the window then counts.
                            if (alarmItem == AlarmInfoClass.Item.HealthAMSWarning)
                            {
                                sql += " AND UPPER(AgentlessManagementServiceHealth) != 'READY' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthBiosHardwareWarning)
                            {
                                sql += " AND UPPER(BiosOrHardwareHealth) != 'OK' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthMemoryWarning)
                            {
                                sql += " AND UPPER(MemoryHealth) != 'OK' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthFansWarning)
                            {
                                sql += " AND UPPER(FansHealth) != 'OK' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthNetworkWarning)
                            {
                                sql += " AND UPPER(NetworkHealth) != 'OK' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthPowerWarning)
                            {
                                sql += " AND UPPER(PowerSuppliesHealth) != 'OK' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthProcessorsWarning)
                            {
                                sql += " AND UPPER(ProcessorsHealth) != 'OK' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthBatteryWarning)
                            {
                                sql += " AND UPPER(SmartStorageBatteryHealth) != 'OK' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthStorageWarning)
                            {
                                sql += " AND UPPER(StorageHealth) != 'OK' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthTemperaturesWarning)
                            {
                                sql += " AND UPPER(TemperaturesHealth) != 'OK' ";
                            }
                            #endregion

                            // The window and alarm-record conditions match those in CheckVeeam,
                            // but here the AlarmRecords lookup uses the item's own alarm number.
                            sql += @" AND RecordDateTime >= @RecordTime
	                                            AND @AlarmTime >= (
		                                            SELECT IFNULL((
					                                            SELECT RecordTime
					                                            FROM AlarmRecords
					                                            WHERE AlarmNo =  @AlarmNo
						                                            AND DeviceNo = 17
						                                            AND DeviceID = @DeviceID
					                                            ORDER BY RecordTime Desc LIMIT 1
					                                            ), @AlarmTime)
		                                            );";

                            // Parameters are passed explicitly rather than through setting,
                            // because AlarmNo is not a property of setting.
                            info = Dapper.SqlMapper.Query<AlarmInfoClass.Cloud.Output>(conn, sql, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem, RecordTime = setting.RecordTime, AlarmTime = setting.AlarmTime }, buffered: true).FirstOrDefault();

                            if (info.AlarmCount > 0)
                            {

                                // Because AlarmValue is always 1, this picks the highest threshold
                                // at or below 1. When every threshold is above 1, it falls back to
                                // the lowest threshold.
                                AlarmInfoClass.Cloud.Condition condition = setting.Conditions.Where(x => (double)info.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();

                                if (condition == null)
                                    condition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();


                                info.AlarmLevel = condition.WarningLevel;
                                info.AlarmLimit = (decimal)condition.AbnormalValue;

                            }

                            TimeSpan ss = new TimeSpan(DateTime.Now.Ticks - info.AlarmEndTime.Ticks);
                            // The alarm stays raised only while the newest failing reading is at
                            // most AlarmCycle total minutes old.
                            if (ss.TotalMinutes <= setting.AlarmCycle && info.AlarmCount > 0)
                            {

                                TimeSpan ss2 = new TimeSpan(DateTime.Now.Ticks - info.AlarmStartTime.Ticks);

                                int AlarmUnit = setting.AlarmUnit;
                                if (ss2.Seconds < 59 && ss2.Minutes <= AlarmUnit)
                                    AlarmUnit = 0;

                                sql = "SELECT COUNT(*) FROM iLOInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                // The follow-up range runs from one to three AlarmUnits after the
                                // first failing reading; with AlarmUnit 5 and a start of 08:00,
                                // that is 08:05 to 08:15.
                                int TC = Dapper.SqlMapper.Query<int>(conn, sql, new { setting.DeviceID, S1 = info.AlarmStartTime.AddMinutes(setting.AlarmUnit), S2 = info.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }, buffered: true).FirstOrDefault();

                                if (info.AlarmStartTime != info.AlarmEndTime)
                                {
                                    if (TC > 0)
                                    {
                                        TimeSpan ss3 = new TimeSpan(info.AlarmEndTime.Ticks - info.AlarmStartTime.Ticks);

                                        // As in CheckVeeam, only the minutes part of the span is
                                        // compared with the cycle before the start is widened to
                                        // RecordTime.
                                        if (ss3.Minutes < setting.AlarmCycle)
                                            info.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        info.AlarmCount = 0;
                                    }
                                }

                            }
                            else
                            {
                                info.AlarmCount = 0;
                            }

                        }

                        conn.Close();
                    }
                    catch (Exception er)
                    {
                        throw er;
                    }

                    #endregion

                }

            }

            // A false result from CheckInit returns the freshly constructed Output unchanged.
            return info;

        }

        #endregion

    }

}
