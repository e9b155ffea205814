/*
 * Stores firewall and switch SNMP readings in SQLite and checks UPS and firewall readings against
 * alarm limits. Every method takes the shared syncer lock and opens its own connection from _conn,
 * so inserts and checks run one at a time across the class. The two insert methods purge year-old
 * rows, then write a parent row and its disk or flow child rows in one transaction; the child rows
 * carry a SourceInfoID pointing at the parent InfoID, which the firewall disk and flow checks join
 * on. CheckUps and CheckFirewall follow the same path: throttle by the last alarm record, pick a
 * time window from the newest reading, aggregate the readings past the limit, grade them against
 * setting.Conditions, then zero AlarmCount when the matches are stale or unconfirmed. Both checks
 * write RecordTime and AlarmTime onto the passed Setting, and their queries then bind these as
 * parameters.
 */
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Cloud;
using System;
using System.Data.SQLite;
using System.Linq;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        #region Private

        #region Check UPS 錯誤訊息檢查
        /// <summary>
        /// Returns one aggregated UPS result for alarmItem, or the empty Output built below when
        /// the throttle rejects the check. As a side effect it overwrites setting.RecordTime and
        /// setting.AlarmTime.
        /// </summary>
        private Output CheckUps(Item alarmItem, Setting setting)
        {
            Output result = new Output();
            String sql;
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        sql = $@"SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 9 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        // Gets the time this alarm was last recorded for the device under DeviceNo
                        // 9. FirstOrDefault on an empty result yields DateTime.MinValue, and the
                        // next check reads that as no record.
                        var alarmRecordTime = conn.Query<DateTime>(sql, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();
                        if (alarmRecordTime == DateTime.MinValue)
                            alarmRecordTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        // Throttle: both times are formatted to minute precision and compared as
                        // numbers, so seconds drop out. With a 5-minute cycle and a last alarm at
                        // 10:03:40, the target 10:08:40 ends in digits 1008; at 10:08:05 now also
                        // ends in 1008, so the check goes ahead before five full minutes have
                        // passed. The time from GetInitDateTime must also have been reached.
                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(alarmRecordTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            sql = @"SELECT RecordDateTime FROM UpsInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            // Setting is bound directly, so its DeviceID property supplies
                            // @DeviceID.
                            var lastUpsDateTime = conn.Query<DateTime>(sql, setting).FirstOrDefault();
                            var limitDateTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            // A missing reading, or one older than two cycles, anchors the window
                            // on the current time rather than on old data.
                            if (lastUpsDateTime == DateTime.MinValue || lastUpsDateTime < limitDateTime)
                                lastUpsDateTime = DateTime.Now;
                            // The window starts one cycle plus five seconds before the anchor:
                            // with a cycle of 5 and a newest reading at 10:20:00 it starts at
                            // 10:14:55. The queries bind this as @RecordTime and AlarmTime as
                            // @AlarmTime, which is why both are stored on setting.
                            setting.RecordTime = lastUpsDateTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = alarmRecordTime;
                            if (alarmItem == Item.CapacityWarning)
                            {
                                // Counts readings in the window whose capacity is below
                                // @AlarmLimit. The last clause compares @AlarmTime with the newest
                                // AlarmRecords entry for AlarmNo 9 and DeviceNo 9; when no entry
                                // exists, IFNULL returns @AlarmTime itself and the clause holds.
                                // Because this is an aggregate with no GROUP BY, it returns one
                                // row even when nothing matches, with AlarmCount 0.
                                sql =
                                    $@"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(BtteryCapacity) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [UpsInfo] WHERE DeviceID = @DeviceID AND BtteryCapacity < @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=9 AND DeviceNo=9 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.TemperatureWarning)
                            {
                                // Same shape as the capacity query, but keeps readings whose
                                // temperature is at or above @AlarmLimit and checks the AlarmNo 8
                                // record.
                                sql =
                                    $@"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(BatteryTemperature) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [UpsInfo] WHERE DeviceID = @DeviceID AND BatteryTemperature >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=8 AND DeviceNo=9 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.OutputLoadWarning)
                            {
                                // Same shape again for output load at or above @AlarmLimit,
                                // checked against the AlarmNo 7 record.
                                sql =
                                    $@"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(BatteryOutput) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [UpsInfo] WHERE DeviceID = @DeviceID AND BatteryOutput >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=7 AND DeviceNo=9 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            // Setting supplies every parameter, and the aggregate row replaces the
                            // empty Output.
                            result = conn.Query<Output>(sql, setting).FirstOrDefault();
                            if (result.AlarmCount > 0)
                            {
                                // Grades the average by taking the condition with the highest
                                // AbnormalValue that the average reaches, and falls back to the
                                // lowest one. With thresholds 80 and 90, an average of 85 picks
                                // 80, 95 picks 90, and 70 reaches neither and falls back to 80.
                                // Conditions must hold at least one entry, because condition is
                                // dereferenced right after.
                                var condition = setting.Conditions.Where(x => (double)result.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (condition == null)
                                    condition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();
                                result.AlarmLevel = condition.WarningLevel;
                                // AlarmLimit is overwritten with the chosen threshold, so the
                                // returned limit shows the grade and not the limit the query used.
                                result.AlarmLimit = (decimal)condition.AbnormalValue;
                            }
                            // This is the time since the last matching reading. Its total
                            // minutes are compared with the cycle.
                            var checkupsPeriod = new TimeSpan(DateTime.Now.Ticks - result.AlarmEndTime.Ticks);
                            // When the newest match is more than AlarmCycle minutes old, or
                            // nothing matched, the else branch forces AlarmCount to zero.
                            if (checkupsPeriod.TotalMinutes <= setting.AlarmCycle && result.AlarmCount > 0)
                            {
                                TimeSpan period = new TimeSpan(DateTime.Now.Ticks - result.AlarmStartTime.Ticks);
                                int alarmUnit = setting.AlarmUnit;
                                if (period.Seconds < 59 && !(period.Minutes > alarmUnit))
                                    alarmUnit = 0;
                                sql = $@"SELECT COUNT(*) FROM UpsInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                // Counts every reading of the device, matching or not, from one to
                                // three AlarmUnit minutes after the first match. A start of
                                // 10:15:00 with a unit of 2 gives 10:17:00 to 10:21:00.
                                var gridRecord = conn.Query<int>(sql, new { DeviceID = setting.DeviceID, S1 = result.AlarmStartTime.AddMinutes(setting.AlarmUnit), S2 = result.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }).FirstOrDefault();
                                // When the matches span more than one timestamp, the alarm stands
                                // only if readings exist in that later window. A match at a single
                                // timestamp skips this test and keeps its count.
                                if (result.AlarmStartTime != result.AlarmEndTime)
                                {
                                    if (gridRecord > 0)
                                    {
                                        var listSec = new TimeSpan(result.AlarmEndTime.Ticks - result.AlarmStartTime.Ticks);
                                        // listSec.Minutes is the minutes component (0 to 59), not
                                        // TotalMinutes. A span of 3:20 gives 3, so with a 5-minute
                                        // cycle the start moves back to the window start held in
                                        // setting.RecordTime.
                                        if (listSec.Minutes < setting.AlarmCycle)
                                            result.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        // No readings followed the first match inside the window,
                                        // so the matches are dropped.
                                        result.AlarmCount = 0;
                                    }
                                }
                            }
                            else
                            {
                                result.AlarmCount = 0;
                            }
                        }
                        // The connection closes here, before the lock is released; the using block
                        // would also dispose it.
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        // Any query or parse failure reaches the caller, and the using and lock
                        // blocks still release the connection and the lock.
                        throw ex;
                    }
                }
            }
            // When the throttle rejected the check, this is the Output made at the start, with its
            // default values.
            return result;
        }
        #endregion
        #endregion

        #region Public
        /// <summary>
        /// Writes one firewall reading with its disk and flow child rows after purging old
        /// FirewallInfo rows, all in one transaction. An exception before Commit leaves the
        /// transaction uncommitted, so neither the purge nor any insert is kept.
        /// </summary>
        public void InsertData(FirewallInfoClass info)
        {
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        var transaction = conn.BeginTransaction();

                        //刪除一年前資料
                        string sql = "DELETE FROM FirewallInfo WHERE RecordDateTime <= date('now', '-365 day');";
                        // Runs inside the transaction, so the purge commits or fails together with
                        // the inserts.
                        conn.Execute(sql, null, transaction);

                        sql = @"Insert Into FirewallInfo(InfoID, DeviceID, SnmpServiceIP, SnmpServicePort, SnmpCommunityName, FlowReceived, FlowSent, FlowAverage, FlowUsage, RecordDateTime, CpuUsage, HddUsage, HddFreeSpace, HddSize, RamUsage, RamFreeSpace, RamSize)  Values(@InfoID, @DeviceID, @SnmpServiceIP, @SnmpServicePort, @SnmpCommunityName, @FlowReceived, @FlowSent, @FlowAverage, @FlowUsage, @RecordDateTime, @CpuUsage, @HddUsage, @HddFreeSpace, @HddSize, @RamUsage, @RamFreeSpace, @RamSize);";
                        // Dapper binds each @name to the property of info with the same name.
                        conn.Execute(sql, info, transaction);
                        // The disk and flow checks join child rows to FirewallInfo.InfoID through
                        // SourceInfoID and keep only DeviceNo 2, so these two fields decide
                        // whether a child row is ever checked.
                        foreach (var disk in info.DiskRecords)
                        {
                            sql = @"Insert Into DiskInfo(InfoID, SourceInfoID, DeviceNo, Size, FreeSpace, Usage, Descr, Status, RecordDateTime)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Size, @FreeSpace, @Usage, @Descr, @Status, @RecordDateTime);";
                            conn.Execute(sql, disk, transaction);
                        }
                        // Flow rows go into FlowInfo, the same table that switch readings use.
                        foreach (var flow in info.FlowRecords)
                        {
                            sql = @"Insert Into FlowInfo(InfoID, SourceInfoID, DeviceNo, Received, Sent, Average, Usage, Descr, RecordDateTime, Status)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Received, @Sent, @Average, @Usage, @Descr, @RecordDateTime, @Status);";
                            conn.Execute(sql, flow, transaction);
                        }
                        // Commit makes the purge and every insert visible together.
                        transaction.Commit();
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }
        #endregion

        #region Firewall
        /// <summary>
        /// Firewall version of CheckUps with the same throttle, window, grading and staleness
        /// steps. Its alarm records sit under DeviceNo 2, and its readings come from FirewallInfo
        /// and, for disk and flow items, from the child rows.
        /// </summary>
        private Output CheckFirewall(Item alarmItem, Setting setting)
        {
            Output result = new Output();
            String sql;
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        sql = $@"SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 2 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        // Last alarm time for this item under DeviceNo 2; as in CheckUps, MinValue
                        // means there is none.
                        var alarmRecordTime = conn.Query<DateTime>(sql, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();
                        if (alarmRecordTime == DateTime.MinValue)
                            alarmRecordTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        // Same minute-precision throttle as CheckUps, with the same example
                        // numbers.
                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(alarmRecordTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            sql = @"SELECT RecordDateTime FROM FirewallInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            var lastFirewallDateTime = conn.Query<DateTime>(sql, setting).FirstOrDefault();
                            var limitDateTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            if (lastFirewallDateTime == DateTime.MinValue || lastFirewallDateTime < limitDateTime)
                                lastFirewallDateTime = DateTime.Now;
                            // The window starts one cycle and five seconds before the newest
                            // firewall reading, or before now when that reading is missing or more
                            // than two cycles old.
                            setting.RecordTime = lastFirewallDateTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = alarmRecordTime;

                            if (alarmItem == Item.CpuUsageWarning)
                            {
                                // The CPU and RAM items aggregate FirewallInfo columns directly.
                                // In the AlarmRecords clause, CPU uses AlarmNo 2 and RAM uses
                                // AlarmNo 3.
                                sql =
                                    $@"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(CpuUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [FirewallInfo] WHERE DeviceID = @DeviceID AND CpuUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=2 AND DeviceNo=2 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.RamUsageWarning)
                            {
                                sql =
                                    $@"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(RamUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [FirewallInfo] WHERE DeviceID = @DeviceID AND RamUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=3 AND DeviceNo=2 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.HddUsageWarning)
                            {
                                // The WHERE filter on D.DeviceNo and D.Usage drops readings that
                                // have no matching disk row, so the left join acts as an inner
                                // join. AlarmCount counts distinct parent readings, while
                                // AlarmValue averages every matching disk row, so a reading with
                                // two disks over the limit counts twice in the average. Usage must
                                // be strictly above @AlarmLimit.
                                sql =
                                    $@"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(D.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [FirewallInfo] TT Left Join DiskInfo D ON TT.InfoID = D.SourceInfoID 
                                         WHERE D.DeviceNo = 2 AND TT.DeviceID = @DeviceID AND D.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=4 AND DeviceNo=2 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.FlowUsageWarning)
                            {
                                // Flow usage follows the disk pattern against FlowInfo rows, also
                                // strictly above @AlarmLimit, and checks the AlarmNo 1 record.
                                sql =
                                    $@"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(SS.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [FirewallInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 2 AND TT.DeviceID = @DeviceID AND SS.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=1 AND DeviceNo=2 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.FlowSentWarning)
                            {
                                // Sent is divided by 1024.0 before both averaging and comparison,
                                // so @AlarmLimit is in units of 1024 of the stored value. A stored
                                // 51200 becomes 50.0 and passes a limit of 40. The limit is cast
                                // to decimal(15,2) for the comparison.
                                sql =
                                    $@"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Sent)/1024.0) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [FirewallInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 2 AND TT.DeviceID = @DeviceID AND (SS.Sent/1024.0) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=11 AND DeviceNo=2 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.FlowReceivedWarning)
                            {
                                // Received is divided by 1024 in the same way and checked against
                                // the AlarmNo 12 record.
                                sql =
                                    $@"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Received)/1024) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [FirewallInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 2 AND TT.DeviceID = @DeviceID AND (SS.Received/1024) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=12 AND DeviceNo=2 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            result = conn.Query<Output>(sql, setting).FirstOrDefault();
                            if (result.AlarmCount > 0)
                            {
                                // The grading here and the staleness and window checks below
                                // repeat CheckUps step for step; the worked numbers there apply.
                                var condition = setting.Conditions.Where(x => (double)result.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (condition == null)
                                    condition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();
                                result.AlarmLevel = condition.WarningLevel;
                                result.AlarmLimit = (decimal)condition.AbnormalValue;
                            }
                            // This is the time since the last matching reading. Its total
                            // minutes are compared with the cycle.
                            var checkupsPeriod = new TimeSpan(DateTime.Now.Ticks - result.AlarmEndTime.Ticks);
                            if (checkupsPeriod.TotalMinutes <= setting.AlarmCycle && result.AlarmCount > 0)
                            {
                                TimeSpan period = new TimeSpan(DateTime.Now.Ticks - result.AlarmStartTime.Ticks);
                                int alarmUnit = setting.AlarmUnit;
                                if (period.Seconds < 59 && !(period.Minutes > alarmUnit))
                                    alarmUnit = 0;
                                sql = $@"SELECT COUNT(*) FROM FirewallInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                // The window check counts FirewallInfo readings between one and
                                // three AlarmUnit minutes after the first match.
                                var gridRecord = conn.Query<int>(sql, new { DeviceID = setting.DeviceID, S1 = result.AlarmStartTime.AddMinutes(setting.AlarmUnit), S2 = result.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }).FirstOrDefault();
                                if (result.AlarmStartTime != result.AlarmEndTime)
                                {
                                    if (gridRecord > 0)
                                    {
                                        var listSec = new TimeSpan(result.AlarmEndTime.Ticks - result.AlarmStartTime.Ticks);
                                        // Minutes here is again the minutes component, not the
                                        // whole span.
                                        if (listSec.Minutes < setting.AlarmCycle)
                                            result.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        result.AlarmCount = 0;
                                    }
                                }
                            }
                            else
                            {
                                result.AlarmCount = 0;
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
            return result;
        }
        #endregion

        #region Switch
        /// <summary>
        /// Switch version of the firewall insert: it purges year-old SwitchInfo rows, writes the
        /// reading and its flow rows, and commits it all as one transaction.
        /// </summary>
        public void InsertData(SwitchInfoClass info)
        {
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        var transaction = conn.BeginTransaction();

                        //刪除一年前資料
                        string sql = "DELETE FROM SwitchInfo WHERE RecordDateTime <= date('now', '-365 day');";
                        // The purge shares the transaction with the inserts.
                        conn.Execute(sql, null, transaction);

                        sql = @"Insert Into SwitchInfo(InfoID, DeviceID, SnmpServiceIP, SnmpServicePort, SnmpCommunityName, FlowReceived, FlowSent, FlowAverage, FlowUsage, RecordDateTime) Values(@InfoID, @DeviceID, @SnmpServiceIP, @SnmpServicePort, @SnmpCommunityName, @FlowReceived, @FlowSent, @FlowAverage, @FlowUsage, @RecordDateTime);";
                        conn.Execute(sql, info, transaction);
                        
                        foreach (var flow in info.FlowRecords)
                        {
                            // Switch flow rows share FlowInfo with firewall flow rows. The
                            // firewall flow checks join on SourceInfoID, so only rows whose
                            // SourceInfoID matches a FirewallInfo InfoID enter them.
                            sql = @"Insert Into FlowInfo(InfoID, SourceInfoID, DeviceNo, Received, Sent, Average, Usage, Descr, RecordDateTime, Status) Values(@InfoID, @SourceInfoID, @DeviceNo, @Received, @Sent, @Average, @Usage, @Descr, @RecordDateTime, @Status);";
                            conn.Execute(sql, flow, transaction);
                        }
                        transaction.Commit();
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        // Failures reach the caller, and uncommitted work is not kept.
                        throw ex;
                    }
                }
            }
        }
        #endregion
    }
}
