/*
 * Evaluates cloud alarms for switch traffic and hardware health and for SQL Server backups and
 * login audits, and collects and stores SQL Server maintenance plan history. All of this uses a
 * local SQLite database, except one query against the SQL Server's msdb. CheckData loads the
 * previous day's maintenance plan runs into the passed info object, and InsertData writes a filled
 * info object into MsSqlInfo in one transaction after pruning old rows. CheckSwitch and CheckMsSQL
 * both hold the shared syncer lock while they work: each finds the device's last alarm record,
 * waits until AlarmCycle minutes have passed, writes RecordTime and AlarmTime onto the passed
 * setting, runs one aggregate query for the alarm item, picks a warning level from
 * setting.Conditions and sets AlarmCount to zero when the findings look stale. Because they modify
 * the setting object, callers see its RecordTime and AlarmTime changed afterwards.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Net.NetworkInformation;
using System.Data.SqlClient;
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System.Web;
using Newtonsoft.Json;
using AlarmInfo = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using Backup = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// SQLite 資料庫控制類
    /// </summary>
    public partial class DbActionControl
    {
        #region private
        /// <summary>
        /// Switch
        /// </summary>
        private AlarmInfo.Cloud.Output CheckSwitch(AlarmInfo.Item alarmItem, AlarmInfo.Cloud.Setting setting)
        {
            // Returned as created whenever the cycle gate below is not passed.
            AlarmInfo.Cloud.Output rt = new AlarmInfo.Cloud.Output();

            //取得上次記錄時間
            lock (syncer)
            {
                // The whole check, all queries included, runs inside the syncer lock, so it cannot
                // overlap other members that take the same lock, such as the inserts in
                // InsertData.
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();

                        // In AlarmRecords, DeviceNo 8 marks switch alarms, and the alarm item's
                        // integer value is the AlarmNo; only the newest record is read.
                        string Sql = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 8 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        DateTime alarmTime = conn.Query<DateTime>(Sql, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();

                        // With no earlier alarm, FirstOrDefault yields DateTime.MinValue, and the
                        // last alarm time is moved back by one AlarmCycle so the gate below opens
                        // at once; e.g. AlarmCycle 10 at 12:00 gives 11:50, and 11:50 plus 10
                        // minutes minus 5 seconds is already past.
                        if (alarmTime == DateTime.MinValue) alarmTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);

                        // The check runs only once AlarmCycle minutes have passed since the last
                        // alarm, with five seconds of slack so a timer that fires slightly early
                        // still counts; e.g. last alarm 12:00 and cycle 10 allow a run from
                        // 12:09:55.
                        if (DateTime.Now >= alarmTime.AddMinutes(setting.AlarmCycle).AddSeconds(-5))
                        {
                            Sql = "SELECT RecordDateTime FROM SwitchInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            // Newest SwitchInfo reading of the device; setting itself is the
                            // parameter object, so its DeviceID fills @DeviceID.
                            DateTime eDateTime = conn.Query<DateTime>(Sql, setting).FirstOrDefault();

                            var eBefore = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            // A reading older than two cycles, or no reading at all, is replaced
                            // by now, so the window never starts far in the past; e.g. cycle 10 at
                            // 12:00 treats anything before 11:40 as too old.
                            if (eDateTime == DateTime.MinValue || eDateTime < eBefore) eDateTime = DateTime.Now;

                            //取得要查詢的基準時間
                            setting.RecordTime = eDateTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            // RecordTime, set just above, is the window start: one cycle plus five
                            // seconds before the newest reading, e.g. 11:49:55 for a 12:00 reading
                            // with cycle 10. AlarmTime feeds each query's last condition, which
                            // keeps rows only when AlarmTime is not earlier than the newest
                            // AlarmRecords entry for that alarm number, or always when no such
                            // entry exists.
                            setting.AlarmTime = alarmTime;
                            //使用流使用

                            if (alarmItem == AlarmInfo.Item.FlowUsageWarning)
                            {
                                // Counts distinct SwitchInfo readings in the window whose FlowInfo
                                // row for DeviceNo 8 has Usage above AlarmLimit. It also averages
                                // that Usage and takes the first and last reading times; filters
                                // on SS columns drop readings without a FlowInfo match.
                                Sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(SS.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [SwitchInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 8 AND TT.DeviceID = @DeviceID AND SS.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=1 AND DeviceNo=8 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            //上行流量
                            if (alarmItem == AlarmInfo.Item.FlowSentWarning)
                            {
                                // Same shape for sent traffic, except that Sent is divided by
                                // 1024.0 before comparison and averaging, so AlarmLimit and the
                                // reported value use that scaled unit; e.g. Sent 2048 compares as
                                // 2.0.
                                Sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Sent)/1024.0) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [SwitchInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 8 AND TT.DeviceID = @DeviceID AND (SS.Sent/1024.0) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=11 AND DeviceNo=8 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            //下行流量
                            if (alarmItem == AlarmInfo.Item.FlowReceivedWarning)
                            {
                                // Received is divided by the integer 1024, which SQLite evaluates
                                // as integer division when Received holds integers, e.g. 1500
                                // becomes 1; otherwise this matches the sent query.
                                Sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Received)/1024) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [SwitchInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 8 AND TT.DeviceID = @DeviceID AND (SS.Received/1024) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=12 AND DeviceNo=8 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            //硬體設備健康檢查
                            if (alarmItem == AlarmInfo.Item.HealthStatusWarning)
                            {
                                // Yields one row per component description that has a Status 2
                                // reading in the window and also has some DeviceNo 8 FlowInfo row
                                // with Status 1 under the same Descr; within each group,
                                // AlarmValue counts distinct Descr and is therefore 1.
                                Sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,COUNT(DISTINCT SS.Descr) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime, SS.Descr AS AlarmName FROM [SwitchInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                                WHERE SS.DeviceNo = 8 AND TT.DeviceID = @DeviceID AND SS.Status = 2 AND (SELECT Status FROM FlowInfo WHERE DeviceNo = 8 AND Status = 1 AND Descr = SS.Descr LIMIT 1) > 0 AND TT.RecordDateTime>=@RecordTime
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=10 AND DeviceNo=8 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime)) GROUP BY SS.Descr;";
                            }

                            // The three flow queries are ungrouped aggregates, so they return
                            // exactly one row even when nothing matches, with AlarmCount zero.
                            if (alarmItem != AlarmInfo.Item.HealthStatusWarning)
                            {
                                rt = conn.Query<AlarmInfo.Cloud.Output>(Sql, setting).FirstOrDefault();
                            }
                            else
                            {
                                // The grouped health query returns one row per failing component
                                // and can be empty, in which case rt keeps the values it was
                                // created with.
                                var rtList = conn.Query<AlarmInfo.Cloud.Output>(Sql, setting).ToList();
                                if (rtList != null && rtList.Count > 0)
                                {
                                    rt.AlarmCount = rtList[0].AlarmCount;
                                    // Count and times come from the first group only, while
                                    // AlarmValue becomes the number of failing components; e.g.
                                    // three groups give AlarmValue 3.
                                    rt.AlarmValue = rtList.Count;
                                    rt.AlarmEndTime = rtList[0].AlarmEndTime;
                                    rt.AlarmStartTime = rtList[0].AlarmStartTime;

                                    // One detail per failing component, holding its name and its
                                    // group value.
                                    rt.AlarmDetail = new AlarmInfo.Record.Detail[rtList.Count];
                                    var counter = 0;
                                    foreach (var q in rtList)
                                    {
                                        var detail = new AlarmInfo.Record.Detail();
                                        detail.AlarmValue = q.AlarmValue;
                                        detail.Name = q.AlarmName;
                                        rt.AlarmDetail[counter] = detail; counter++;
                                    }
                                }
                            }

                            if (rt.AlarmCount > 0)
                            {
                                // Picks the highest condition whose AbnormalValue the alarm value
                                // reaches; e.g. with conditions at 50 and 80, a value of 85
                                // selects the 80 condition and a value of 60 selects the 50
                                // condition.
                                var match = setting.Conditions.Where(x => (double)rt.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                // If the value is below every threshold, the lowest condition is
                                // used, so a level is still set; with 50 and 80 and a value of 30
                                // the 50 condition is chosen. Conditions must hold at least one
                                // entry for the next lines to read match.
                                if (match == null) match = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();
                                rt.AlarmLevel = match.WarningLevel;
                                // AlarmLimit reports the threshold of the chosen condition.
                                rt.AlarmLimit = (decimal)match.AbnormalValue;

                            }

                            // TimeSpan.TotalMinutes is the whole span, so the freshness test
                            // compares AlarmCycle against all of it.
                            var alarmDiff = new TimeSpan(DateTime.Now.Ticks - rt.AlarmEndTime.Ticks);
                            // An alarm stands only when something was found and its last abnormal
                            // reading is no more than one AlarmCycle old; otherwise the else
                            // branch sets the count to zero.
                            if (alarmDiff.TotalMinutes <= setting.AlarmCycle && rt.AlarmCount > 0)
                            {
                                // 測試是否可預防偶發性
                                var alarmSpan = new TimeSpan(DateTime.Now.Ticks - rt.AlarmStartTime.Ticks);
                                var delay = setting.AlarmUnit;
                                if (alarmSpan.Seconds < 59 && alarmSpan.Minutes <= delay) delay = 0;

                                Sql = "SELECT COUNT(*) FROM SwitchInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                // This counts SwitchInfo rows of this device between one and
                                // three AlarmUnits after the first abnormal reading. Zero means no
                                // later readings, and the abnormal span is then discarded as
                                // stale.
                                var rcount = conn.Query<int>(Sql, new { setting.DeviceID, S1 = rt.AlarmStartTime.AddMinutes(setting.AlarmUnit), S2 = rt.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }).FirstOrDefault();

                                // A single abnormal reading, whose start equals its end, keeps its
                                // count without the follow-up test.
                                if (rt.AlarmStartTime != rt.AlarmEndTime)
                                {
                                    if (rcount > 0)
                                    {
                                        // TimeSpan.Minutes is only the minutes component (0 to
                                        // 59), so a span of 1 hour 5 minutes gives 5. When that is
                                        // below AlarmCycle, the reported start is widened back to
                                        // the window start RecordTime.
                                        var timeSpan = new TimeSpan(rt.AlarmEndTime.Ticks - rt.AlarmStartTime.Ticks);
                                        //找到的異常次數大於1次，且從掃描起始時間到當時時間未小於掃描次數
                                        if (timeSpan.Minutes < setting.AlarmCycle) rt.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        //如果是一頁的結果，這筆記錄是被扣太久的記錄
                                        rt.AlarmCount = 0;
                                    }
                                }
                            }
                            else
                            {
                                // Stale or empty results leave the output reporting no alarm.
                                rt.AlarmCount = 0;
                            }
                        }
                        conn.Close();
                    }
                    catch (Exception e)
                    {
                        // Rethrows the caught exception; the using block disposes the connection
                        // and the lock is released as it propagates.
                        throw e;
                    }


                }
            }
            return rt;
        }


        /// <summary>
        /// 取得 MsSQL 前一天的維護計畫執行記錄
        /// </summary>
        /// <param name="info">MsSQL 資訊</param>
        public void CheckData(ref ClassLibrary.Backup.MsSqlInfoClass info)
        {
            // The connection string comes from _connMsSQL given info, and the query reads the msdb
            // system tables of that server.
            using (SqlConnection conn = new SqlConnection(_connMsSQL(info)))
            {
                try
                {
                    conn.Open();

                    // Joins maintenance plans with their run log and log detail rows.
                    // DATEDIFF(day, start_time, GETDATE()) = 1 keeps runs that started on the
                    // previous calendar day at any hour, so a run at 23:59 yesterday is included
                    // and one this morning is not; each log detail row is a separate result, so
                    // one run can yield several rows.
                    string Sql = $@"SELECT
                                                plans.name AS Name,
                                                plans.description AS Description,
                                                plan_log.start_time  AS StartDateTime,
                                                plan_log.end_time AS EndDateTime,
                                                plan_log.succeeded AS Succeeded,
                                                log_detail.server_name AS ServerName
                                        FROM
                                                msdb.dbo.sysmaintplan_plans AS plans
                                        JOIN
                                                msdb.dbo.sysmaintplan_log AS plan_log
                                        ON
                                                plans.id = plan_log.plan_id
                                        JOIN
                                                msdb.dbo.sysmaintplan_logdetail AS log_detail
                                        ON
                                                plan_log.task_detail_id = log_detail.task_detail_id
                                        WHERE
                                                DATEDIFF(day, plan_log.start_time, GETDATE()) = 1";

                    // Column aliases match the MaintenancePlan property names that Dapper maps to;
                    // the resulting list replaces info.MaintenancePlans on the passed object.
                    info.MaintenancePlans = conn.Query<ClassLibrary.Backup.MsSqlInfoClass.MaintenancePlan>(Sql).ToList();
                    conn.Close();
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// 寫入 MsSqlInfo.
        /// </summary>
        /// <param name="info">MsSQL info.</param>
        public void InsertData(ClassLibrary.Backup.MsSqlInfoClass info)
        {
            using (SQLiteConnection conn = new SQLiteConnection(_conn))
            {
                try
                {
                    conn.Open();
                    // One transaction covers the pruning and every insert, so Commit applies them
                    // together; if any step throws, Commit is skipped and nothing is committed.
                    SQLiteTransaction transaction = conn.BeginTransaction();

                    // SQLite's date('now', '-356 day') gives a UTC date string with no time part,
                    // so rows recorded on or before that date, compared as stored values, are
                    // deleted.
                    conn.Execute("DELETE FROM MsSqlInfo WHERE RecordDateTime <= date('now', '-356 day');", null, transaction);

                    // Each plan becomes its own row; an empty list still runs the pruning and
                    // commits.
                    foreach (ClassLibrary.Backup.MsSqlInfoClass.MaintenancePlan item in info.MaintenancePlans)
                    {
                        var SQL = @"Insert Into MsSqlInfo(InfoID, DeviceID, ServerIP, ServerPort, MaintenancePlanName, MaintenancePlanDescription, MaintenanceStartDateTime, MaintenanceEndDateTime, MaintenanceSucceeded, MaintenanceServerName, RecordUser, RecordDateTime) 
                                  Values(@InfoID, @DeviceID, @ServerIP, @ServerPort, @MaintenancePlanName, @MaintenancePlanDescription, @MaintenanceStartDateTime, @MaintenanceEndDateTime, @MaintenanceSucceeded, @MaintenanceServerName, @RecordUser, @RecordDateTime);";

                        // syncer is taken for each insert rather than for the whole transaction,
                        // so other locked members can run between inserts on their own
                        // connections.
                        lock (syncer)
                        {
                            // Device, server address, port and user come from info and repeat on
                            // every row, while run fields and the InfoID and RecordDateTime keys
                            // come from the plan item.
                            conn.Execute(SQL, new
                            {
                                InfoID = item.InfoID,
                                DeviceID = info.DeviceID,
                                ServerIP = info.SqlServerIP,
                                ServerPort = info.SqlServerPort,
                                MaintenancePlanName = item.Name,
                                MaintenancePlanDescription = item.Description,
                                MaintenanceStartDateTime = item.StartDateTime,
                                MaintenanceEndDateTime = item.EndDateTime,
                                MaintenanceSucceeded = item.Succeeded,
                                MaintenanceServerName = item.ServerName,
                                RecordUser = info.SqlServerUser,
                                RecordDateTime = item.RecordDateTime
                            }, transaction);
                        }
                    }

                    transaction.Commit();
                    conn.Close();
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }
        /// <summary>
        /// Follows the CheckSwitch flow for DeviceNo 5. BackupFailureWarning reads MsSqlInfo and
        /// SecurityWarning reads WindowsEvent, and an extra gate waits for the time returned by
        /// GetInitDateTime.
        /// </summary>
        private AlarmInfo.Cloud.Output CheckMsSQL(AlarmInfo.Item alarmItem, AlarmInfo.Cloud.Setting setting)
        {
            AlarmInfo.Cloud.Output output = new AlarmInfo.Cloud.Output();
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();

                        // DeviceNo 5 marks these alarms in AlarmRecords; a missing record again
                        // gives DateTime.MinValue, which the next line moves back one cycle.
                        string Sql = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 5 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        DateTime alarmTime = conn.Query<DateTime>(Sql, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();

                        if (alarmTime == DateTime.MinValue) alarmTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);

                        //取得目前時間的絕對值
                        decimal current = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm"));
                        //取得上次時間的絕對班
                        decimal previous = decimal.Parse(alarmTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm"));
                        //Windows Backup Event 時間 計算
                        DateTime currentTime = DateTime.Now;
                        // current and previous, set above, turn times into yyyyMMddHHmm numbers,
                        // so the cycle test ignores seconds; e.g. 12:05:40 and 12:05:00 compare as
                        // equal. The scan also needs now to have reached the time GetInitDateTime
                        // returns for this AlarmCycle.
                        DateTime initTime = GetInitDateTime(setting.AlarmCycle);
                        //20170717.為因應日漸增大的log檔問題.當current時間大於記錄時間且目前時間大於初始化時間才進行掃描.
                        if (current >= previous && currentTime >= initTime)
                        {
                            // For SecurityWarning, the window is anchored to the device's newest
                            // WindowsEvent entry; for other items it is anchored to the newest
                            // MsSqlInfo row.
                            if (alarmItem == AlarmInfo.Item.SecurityWarning)
                            {
                                Sql = "SELECT EventDateTime FROM WindowsEvent Where DeviceID = @DeviceID ORDER BY EventDateTime Desc LIMIT 1;";
                            }
                            else
                            {
                                Sql = "SELECT RecordDateTime FROM MsSqlInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            }
                            DateTime eDateTime = conn.Query<DateTime>(Sql, setting).FirstOrDefault();
                            var eBefore = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            // As in CheckSwitch, a missing timestamp or one older than two cycles
                            // is replaced by now.
                            if (eDateTime == DateTime.MinValue || eDateTime < eBefore) eDateTime = DateTime.Now;

                            //取得要查詢的基準時間
                            setting.RecordTime = eDateTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            // RecordTime becomes one cycle plus five seconds before that
                            // timestamp, and AlarmTime gates the queries against the newest
                            // AlarmRecords entry for AlarmNo 5 or 15.
                            setting.AlarmTime = alarmTime;
                            //備份失敗
                            if (alarmItem == AlarmInfo.Item.BackupFailureWarning)
                            {
                                // Counts failed maintenance rows (MaintenanceSucceeded = 0) in the
                                // window; AlarmValue counts those rows, not distinct plans.
                                Sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,COUNT(MaintenanceSucceeded) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [MsSqlInfo] WHERE DeviceID = @DeviceID AND MaintenanceSucceeded = 0 AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=5 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            //安全稽核
                            if (alarmItem == AlarmInfo.Item.SecurityWarning)
                            {
                                // Sums EventMatches over Security_MsSqlLogin events of the device
                                // in the window, so AlarmValue is a number of matched events
                                // rather than a number of rows.
                                Sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,SUM(EventMatches) AS AlarmValue,MIN(EventDateTime) AlarmStartTime,MAX(EventDateTime) AlarmEndTime
                                                FROM [WindowsEvent]
                                                WHERE DeviceID = @DeviceID AND EventTarget = 'Security_MsSqlLogin' AND EventDateTime>=@RecordTime 
	                                                  AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=15 AND DeviceNo=5 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Both alarm queries are ungrouped aggregates and return one row even
                            // when nothing matches.
                            output = conn.Query<AlarmInfo.Cloud.Output>(Sql, setting).FirstOrDefault();

                            //檢查是否低於低度警報值
                            if (alarmItem == AlarmInfo.Item.SecurityWarning && output.AlarmValue < setting.AlarmLimit)
                            {
                                // A security alarm stands only when the summed matches reach
                                // setting.AlarmLimit; e.g. a limit of 5 with 3 matches sets the
                                // count to zero. Security alarms get no level from Conditions
                                // here.
                                output.AlarmCount = 0;
                            }

                            // Only backup failures get a level from Conditions, using the same
                            // highest-reached, else lowest, rule as CheckSwitch, plus a detail
                            // list.
                            if (output.AlarmCount > 0 && alarmItem == AlarmInfo.Item.BackupFailureWarning)
                            {
                                var match = setting.Conditions.Where(x => (double)output.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (match == null) match = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();
                                output.AlarmLevel = match.WarningLevel;
                                output.AlarmLimit = (decimal)match.AbnormalValue;

                                Sql = @"SELECT DISTINCT MaintenancePlanName FROM MsSqlInfo WHERE DeviceID = @DeviceID AND MaintenanceSucceeded = 0 AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=5 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";

                                // Distinct names of failed plans in the same window; each becomes
                                // one detail with value 1, and the detail array is sized to that
                                // count.
                                var rtList = conn.Query<string>(Sql, setting).ToList();
                                output.AlarmDetail = CommonActionControl.InitializeArray<AlarmInfo.Record.Detail>(rtList.Count);
                                var counter = 0;
                                foreach (var q in rtList)
                                {
                                    var detail = new AlarmInfo.Record.Detail();
                                    detail.Name = q;
                                    detail.AlarmValue = 1;
                                    output.AlarmDetail[counter] = detail; counter++;
                                }
                            }

                            //確認最後一次異常是否已超出異常記錄時間
                            Sql = "SELECT COUNT(*) FROM MsSqlInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                            if (alarmItem == AlarmInfo.Item.SecurityWarning)
                            {
                                Sql = "SELECT COUNT(*) FROM WindowsEvent WHERE EventTarget = 'Security_MsSqlLogin' AND EventDateTime >= @S1 AND EventDateTime <= @S2;";
                            }
                            // Counts rows between one and three AlarmUnits after the first
                            // abnormal entry; zero, when start and end differ, marks the result as
                            // stale below. Unlike CheckSwitch, there is no separate test that the
                            // last entry lies within one cycle.
                            var rCount = conn.Query<int>(Sql, new { setting.DeviceID, S1 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit), S2 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }).FirstOrDefault();
                            if (output.AlarmStartTime != output.AlarmEndTime)
                            {
                                if (rCount > 0)
                                {
                                    // Minutes is again only the minutes component of the span;
                                    // when below AlarmCycle, the reported start becomes
                                    // RecordTime.
                                    var timeSpan = new TimeSpan(output.AlarmEndTime.Ticks - output.AlarmStartTime.Ticks);
                                    //找到的異常次數大於1次，且從掃描起始時間到當時時間未小於掃描次數
                                    if (timeSpan.Minutes < setting.AlarmCycle) output.AlarmStartTime = setting.RecordTime;
                                }
                                else
                                {
                                    //如果是一頁的結果，這筆記錄是被扣太久的記錄
                                    output.AlarmCount = 0;
                                }
                            }
                        }
                        conn.Close();
                    }
                    catch (Exception e)
                    {
                        // Rethrows after the using block has disposed the connection; the syncer
                        // lock is released as the exception leaves.
                        throw e;
                    }
                }
            }
            // When a gate is not passed, the output is returned as created.
            return output;
        }
        #endregion
    }
}
