/*
 * Stores RAID and UPS readings in SQLite and checks RAID and NAS alarm rules against the stored
 * readings. Each InsertData overload removes old rows and writes one snapshot inside a single
 * transaction. The RAID overload also writes one DiskInfo row per disk, and the check queries
 * later join those rows back through SourceInfoID. CheckRaid and CheckNas follow the same steps:
 * find the last raised alarm, wait out one AlarmCycle, build a time window from the device's
 * newest reading, run one aggregate query for the alarm item, map the average to a warning level,
 * then confirm the alarm with a count of readings. Every method locks on syncer and opens its own
 * connection from _conn, so none of these calls overlap with each other.
 */
using System;
using System.Linq;
using System.Web;
using Dapper;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;

using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Cloud;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        /// <summary>
        /// Writes a RAID snapshot and its per-disk rows as one unit. If any insert throws, Commit
        /// is never reached, so none of this call's rows are committed.
        /// </summary>
        public void InsertData(RaidInfoClass info)
        {
            // Holding syncer for the whole open, write and commit sequence keeps this call from
            // overlapping with the other methods here that lock the same object.
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {

                        conn.Open();
                        // The purge and every insert are passed this transaction, so they all
                        // commit together or not at all.
                        IDbTransaction tran = conn.BeginTransaction();

                        // Before inserting, removes RaidInfo rows whose RecordDateTime compares at
                        // or below SQLite's date('now', '-356 day'), which is a 'YYYY-MM-DD' date
                        // string.
                        conn.Execute("DELETE FROM RaidInfo WHERE RecordDateTime <= date('now', '-356 day');", null, tran);

                        string sql = "Insert Into RaidInfo(InfoID, DeviceID, SnmpServiceIP, SnmpServicePort, SnmpCommunityName, HddUsage, HddFreeSpace, HddSize, RecordDateTime) Values(@InfoID, @DeviceID, @SnmpServiceIP, @SnmpServicePort, @SnmpCommunityName, @HddUsage, @HddFreeSpace, @HddSize, @RecordDateTime);";
                        // Dapper binds each @name to the matching property of info, so
                        // RaidInfoClass must expose a property for every parameter in the
                        // statement.
                        conn.Execute(sql, info, tran);

                        // Each disk row carries SourceInfoID. CheckRaid joins
                        // DiskInfo.SourceInfoID to RaidInfo.InfoID, so a disk whose SourceInfoID
                        // differs from info's InfoID is never seen by the RAID checks. An empty
                        // DiskRecords writes only the RaidInfo row.
                        foreach (var disk in info.DiskRecords)
                        {
                            sql = "Insert Into DiskInfo(InfoID, SourceInfoID, DeviceNo, Size, FreeSpace, Usage, Descr, Status, RecordDateTime) Values(@InfoID, @SourceInfoID, @DeviceNo, @Size, @FreeSpace, @Usage, @Descr, @Status, @RecordDateTime);";
                            conn.Execute(sql, disk, tran);
                        }

                        tran.Commit();
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Writes a UPS snapshot in the same lock, transaction and purge pattern as the RAID
        /// overload, but into a single table.
        /// </summary>
        public void InsertData(UpsInfoClass info)
        {
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        IDbTransaction tran = conn.BeginTransaction();

                        //刪除超過數日的紀錄
                        conn.Execute("DELETE FROM UpsInfo WHERE RecordDateTime <= date('now', '-356 day');", null, tran);

                        string sql = "Insert Into UpsInfo(InfoID, DeviceID, SnmpServiceIP, SnmpServicePort, SnmpCommunityName, BtteryCapacity, BatteryTemperature, BatteryOutput, RecordDateTime) Values(@InfoID, @DeviceID, @SnmpServiceIP, @SnmpServicePort, @SnmpCommunityName, @BtteryCapacity, @BatteryTemperature, @BatteryOutput, @RecordDateTime);";
                        // Parameters are bound from UpsInfoClass properties by name, including the
                        // BtteryCapacity spelling used in both the column list and the parameter.
                        conn.Execute(sql, info, tran);
                        tran.Commit();
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the aggregate for one RAID alarm item. AlarmCount is left at 0 when the alarm
        /// cycle has not elapsed, when the readings are stale, or when confirmation fails. A
        /// positive AlarmCount also carries AlarmLevel and AlarmLimit from the matching condition.
        /// Setting.RecordTime and AlarmTime are overwritten as a side effect.
        /// </summary>
        private Output CheckRaid(Item alarmItem, Setting setting)
        {
            Output output = new Output();
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();

                        var sql = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 11 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        // Gets the time this alarm item last fired for the device. With no record,
                        // FirstOrDefault yields DateTime.MinValue, which the next line replaces
                        // with now minus one AlarmCycle so that the cycle gate opens at once.
                        var lastRecordTime = conn.Query<DateTime>(sql, new { setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();
                        if (lastRecordTime == DateTime.MinValue)
                            lastRecordTime = DateTime.Now.AddMinutes(-setting.AlarmCycle);

                        // Compares at minute resolution by turning both times into yyyyMMddHHmm
                        // numbers. Example: last alarm at 10:03:40 with AlarmCycle 10 gives 1013,
                        // so the check passes from 10:13:00 on. Now must also be at or after
                        // GetInitDateTime(AlarmCycle).
                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(lastRecordTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {                           
                            sql = "SELECT RecordDateTime FROM RaidInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            var lastDeviceRecordTime = conn.Query<DateTime>(sql, setting).FirstOrDefault();
                            var maxTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            // When there is no RaidInfo reading, or the newest one is older than
                            // two cycles, the window is anchored on now instead. Example: cycle 10
                            // at 10:05 sets maxTime to 09:45, so a 09:58 reading is kept.
                            if (lastDeviceRecordTime == DateTime.MinValue || lastDeviceRecordTime < maxTime)
                            {
                                lastDeviceRecordTime = DateTime.Now;
                            }

                            // The query window starts one cycle and 5 seconds before the anchor. A
                            // 09:58:00 reading with cycle 10 gives RecordTime 09:47:55.
                            setting.RecordTime = lastDeviceRecordTime.AddMinutes(-setting.AlarmCycle).AddSeconds(-5);
                            // AlarmTime feeds the subquery guard in each query. Rows are returned
                            // only while AlarmTime is not earlier than the latest AlarmRecords
                            // time for that alarm number. IFNULL makes the guard pass when no
                            // record exists.
                            setting.AlarmTime = lastRecordTime;

                            // Counts distinct RAID snapshots whose disk usage exceeds AlarmLimit
                            // in the window. Disks whose Descr contains Pool are skipped.
                            // AlarmValue is the average usage of the matching disk rows.
                            if (alarmItem == Item.HddUsageWarning)
                            {
                                // 硬碟容量不足告警：Raid for QNAP
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(D.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [RaidInfo] TT Left Join DiskInfo D ON TT.InfoID = D.SourceInfoID 
                                         WHERE D.DeviceNo = 11 AND TT.DeviceID = @DeviceID AND D.Usage > @AlarmLimit AND D.Descr NOT LIKE '%Pool%' AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=4 AND DeviceNo=11 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Counts distinct disks, keyed by Descr concatenated with Size, whose
                            // status is outside the accepted list. The check ignores case and
                            // skips zero-size entries. AlarmValue is always 0, so level selection
                            // uses the lowest condition unless some condition's AbnormalValue is 0
                            // or below.
                            if (alarmItem == Item.HealthStatusWarning)
                            {
                                // Raid健康狀態告警：Raid for QNAP
                                sql = @"SELECT COUNT(DISTINCT D.Descr || D.Size) AS AlarmCount,0 AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [RaidInfo] TT Left Join DiskInfo D ON TT.InfoID = D.SourceInfoID 
                                         WHERE D.DeviceNo = 11 AND TT.DeviceID = @DeviceID AND UPPER(D.Status) != 'READY' AND UPPER(D.Status) != 'HEALTHY' AND UPPER(D.Status) != 'GOOD' AND UPPER(D.Status) != '1' AND UPPER(D.Status) != 'SYNCHRONIZING' AND TT.RecordDateTime>=@RecordTime
                                            AND D.Size > 0 AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=10 AND DeviceNo=11 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // An aggregate SELECT with no GROUP BY returns exactly one row even
                            // when nothing matches. In that case AlarmCount is 0.
                            output = conn.Query<Output>(sql, setting).FirstOrDefault();

                            if (output.AlarmCount > 0)
                            {
                                // Picks the highest condition whose AbnormalValue the average
                                // reaches, and falls back to the lowest condition. With conditions
                                // 80 and 90: an average of 85 gives 80, 95 gives 90, and 50 gives
                                // 80.
                                var condition = setting.Conditions.Where(x => (double)output.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (condition == null)
                                    condition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();

                                output.AlarmLevel = condition.WarningLevel;
                                output.AlarmLimit = (decimal)condition.AbnormalValue;
                            }

                            // TimeSpan.TotalMinutes is the whole gap in minutes. A gap of 1 h 05
                            // min reads as 65.
                            var TimeDelay = new TimeSpan(DateTime.Now.Ticks - output.AlarmEndTime.Ticks);

                            // 若告警結束時限在告警週期內，則告警有效
                            if (TimeDelay.TotalMinutes <= setting.AlarmCycle && output.AlarmCount > 0)
                            {
                                var TimeDiff = new TimeSpan(DateTime.Now.Ticks - output.AlarmStartTime.Ticks);
                                // Delay is where the confirmation range starts after
                                // AlarmStartTime. It drops to 0 when the Seconds component of the
                                // gap is under 59 and its Minutes component is at most AlarmUnit.
                                // Example: a gap of 3 min 20 s with AlarmUnit 5 gives Delay 0.
                                int Delay = setting.AlarmUnit;

                                // 是否在告警首次週期內，視是否有超出 {告警單位} 時間週期再進行告警
                                if (TimeDiff.Seconds < 59 && TimeDiff.Minutes <= Delay)
                                    Delay = 0;

                                // Counts readings between start+Delay and start+3×AlarmUnit. The
                                // query counts only rows of this device.
                                // With AlarmUnit 5 and Delay 5, the range is start+5 to start+15
                                // minutes.
                                sql = "SELECT COUNT(*) FROM RaidInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                var count = conn.Query<int>(sql, new { setting.DeviceID, S1 = output.AlarmStartTime.AddMinutes(Delay), S2 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }).FirstOrDefault();
                                // When only one reading matched, the start and end times are
                                // equal, so the confirmation count is not applied and the alarm
                                // stands.
                                if (output.AlarmStartTime != output.AlarmEndTime)
                                {

                                    // Readings were found in the confirmation range. If the
                                    // Minutes component of the alarm's span is below AlarmCycle,
                                    // the reported start is moved back to the window start,
                                    // RecordTime.
                                    if (count > 0)
                                    {
                                        var spaceTime = new TimeSpan(output.AlarmEndTime.Ticks - output.AlarmStartTime.Ticks);
                                        if (spaceTime.Minutes < setting.AlarmCycle)
                                            output.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        // No readings fell in the confirmation range, so the alarm
                                        // is dropped even though matching rows exist.
                                        output.AlarmCount = 0;
                                    }
                                }
                            }
                            else
                            {
                                // The last matching reading is more than one AlarmCycle old, or
                                // nothing matched at all, so no alarm is reported.
                                output.AlarmCount = 0;
                            }
                        }

                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            return output;
        }

        /// <summary>
        /// Works like CheckRaid but reads NasInfo and supports more alarm items. CPU and RAM read
        /// columns on NasInfo itself. Disk, flow and health items join DiskInfo, FlowInfo or
        /// DiskDriveInfo on SourceInfoID.
        /// </summary>
        private Output CheckNas(Item alarmItem, Setting setting)
        {
            Output output = new Output();
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();

                        // Same last-alarm lookup as CheckRaid, but filtered on DeviceNo 6 instead
                        // of 11.
                        var sql = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 6 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        var lastRecordTime = conn.Query<DateTime>(sql, new { setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();
                        if (lastRecordTime == DateTime.MinValue)
                            lastRecordTime = DateTime.Now.AddMinutes(-setting.AlarmCycle);

                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(lastRecordTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            // The window anchor comes from the newest NasInfo reading, with the
                            // same two-cycle staleness fallback to now.
                            sql = "SELECT RecordDateTime FROM NasInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            var lastDeviceRecordTime = conn.Query<DateTime>(sql, setting).FirstOrDefault();
                            var maxTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            if (lastDeviceRecordTime == DateTime.MinValue || lastDeviceRecordTime < maxTime)
                            {
                                lastDeviceRecordTime = DateTime.Now;
                            }
                            setting.RecordTime = lastDeviceRecordTime.AddMinutes(-setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = lastRecordTime;

                            // CPU and RAM use >= against AlarmLimit. The disk and flow items use a
                            // strict >.
                            if (alarmItem == Item.CpuUsageWarning)
                            {
                                // Cpu使用率
                                sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(CpuUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [NasInfo] WHERE DeviceID = @DeviceID AND CpuUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=2 AND DeviceNo=6 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            if (alarmItem == Item.RamUsageWarning)
                            {
                                // 記憶體使用率
                                sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(RamUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [NasInfo] WHERE DeviceID = @DeviceID AND RamUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=3 AND DeviceNo=6 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            if (alarmItem == Item.HddUsageWarning)
                            {
                                // 硬碟容量不足告警：for NAS
                                sql = @"SELECT COUNT(DISTINCT N.InfoID) AS AlarmCount,AVG(D.Usage) AS AlarmValue,MIN(N.RecordDateTime) AlarmStartTime,MAX(N.RecordDateTime) AlarmEndTime FROM [NasInfo] N Left Join DiskInfo D ON N.InfoID = D.SourceInfoID 
                                         WHERE D.DeviceNo = 6 AND N.DeviceID = @DeviceID AND D.Usage > @AlarmLimit AND N.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=4 AND DeviceNo=6 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            if (alarmItem == Item.FlowUsageWarning)
                            {
                                // 流量使用率
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(SS.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [NasInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 6 AND TT.DeviceID = @DeviceID AND SS.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=1 AND DeviceNo=6 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Sent is divided by 1024.0 both in the filter and in the reported
                            // average, so AlarmLimit and the matched condition are compared in
                            // those scaled units.
                            if (alarmItem == Item.FlowSentWarning)
                            {
                                // 流量傳送量
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Sent)/1024.0) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [NasInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 6 AND TT.DeviceID = @DeviceID AND (SS.Sent/1024.0) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=11 AND DeviceNo=6 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            if (alarmItem == Item.FlowReceivedWarning)
                            {
                                // 流量接受量
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Received)/1024) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [NasInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 6 AND TT.DeviceID = @DeviceID AND (SS.Received/1024) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=12 AND DeviceNo=6 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Health rows come from DiskDriveInfo, and disks are keyed by Descr
                            // concatenated with Model. Besides the text statuses, the codes '0',
                            // '-5' and '1' also count as accepted.
                            if (alarmItem == Item.HealthStatusWarning)
                            {
                                // Raid健康狀態告警：For NAS
                                sql = @"SELECT COUNT(DISTINCT D.Descr || D.Model) AS AlarmCount,0 AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [NasInfo] TT Left Join DiskDriveInfo D ON TT.InfoID = D.SourceInfoID 
                                         WHERE D.DeviceNo = 6 AND TT.DeviceID = @DeviceID AND UPPER(D.Status) != '0' AND UPPER(D.Status) != '-5' AND UPPER(D.Status) != 'READY' AND UPPER(D.Status) != 'HEALTHY' AND UPPER(D.Status) != 'GOOD' AND UPPER(D.Status) != '1' AND UPPER(D.Status) != 'NORMAL' AND TT.RecordDateTime>=@RecordTime
                                            AND D.Size > 0 AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=10 AND DeviceNo=6 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // When alarmItem matches none of the branches, sql still holds the
                            // NasInfo RecordDateTime query from above and is run as is.
                            output = conn.Query<Output>(sql, setting).FirstOrDefault();

                            if (output.AlarmCount > 0)
                            {
                                // Same level selection as CheckRaid: the highest condition
                                // reached, otherwise the lowest.
                                var condition = setting.Conditions.Where(x => (double)output.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (condition == null)
                                    condition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();

                                output.AlarmLevel = condition.WarningLevel;
                                output.AlarmLimit = (decimal)condition.AbnormalValue;
                            }

                            // TotalMinutes is the whole gap in minutes.
                            var TimeDelay = new TimeSpan(DateTime.Now.Ticks - output.AlarmEndTime.Ticks);

                            // 若告警結束時限在告警週期內，則告警有效
                            if (TimeDelay.TotalMinutes <= setting.AlarmCycle && output.AlarmCount > 0)
                            {
                                var TimeDiff = new TimeSpan(DateTime.Now.Ticks - output.AlarmStartTime.Ticks);
                                // Uses the same first-cycle rule as CheckRaid: a start less than
                                // about AlarmUnit minutes ago gives Delay 0.
                                int Delay = setting.AlarmUnit;

                                // 是否在告警首次週期內，視是否有超出 {告警單位} 時間週期再進行告警
                                if (TimeDiff.Seconds < 59 && TimeDiff.Minutes <= Delay)
                                    Delay = 0;

                                // Counts this device's NasInfo readings in the confirmation range.
                                sql = "SELECT COUNT(*) FROM NasInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                // With AlarmUnit 5 and Delay 0, the range runs from AlarmStartTime
                                // to 15 minutes after it.
                                var count = conn.Query<int>(sql, new { setting.DeviceID, S1 = output.AlarmStartTime.AddMinutes(Delay), S2 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }).FirstOrDefault();
                                if (output.AlarmStartTime != output.AlarmEndTime)
                                {

                                    if (count > 0)
                                    {
                                        var spaceTime = new TimeSpan(output.AlarmEndTime.Ticks - output.AlarmStartTime.Ticks);
                                        if (spaceTime.Minutes < setting.AlarmCycle)
                                            output.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        output.AlarmCount = 0;
                                    }
                                }

                            }
                            else
                            {
                                // Either nothing matched or the newest match is older than one
                                // AlarmCycle, so the result is reported with AlarmCount 0.
                                output.AlarmCount = 0;
                            }
                        }

                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            // A new Output is returned when the cycle gate is closed. Otherwise the query result
            // is returned with any level, start-time and count changes applied.
            return output;
        }
    }
}
