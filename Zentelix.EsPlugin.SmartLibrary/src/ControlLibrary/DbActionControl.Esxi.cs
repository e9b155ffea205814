/*
 * Checks recent ESXi readings of one device against a usage or traffic limit and grades any
 * breach, and separately stores a NAS reading with its disk, drive and network rows. CheckEsxi
 * reads the last alarm time from AlarmRecords, works out a reading window, and runs one aggregate
 * query chosen by the alarm item. It then maps the average to a warning level from
 * setting.Conditions and trims the result by timing rules. It also writes RecordTime and AlarmTime
 * into the caller's setting. Both methods take the shared syncer lock and open their own
 * connection from _conn, so their database work never overlaps.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Cloud;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        #region 檢查警示訊息
        /// <summary>
        /// 檢查警示訊息
        /// </summary>
        /// <param name="alarmItem"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        private Output CheckEsxi(Item alarmItem, Setting setting)
        {
            var output = new Output();

            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();

                        var QueryAlarmString = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 1 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        // FirstOrDefault on an empty result gives DateTime.MinValue, which the
                        // next line treats as "never alarmed" and sets to one AlarmCycle ago, so
                        // the wait check passes at once.
                        var LastAlarmTime = conn.Query<DateTime>(QueryAlarmString, new { setting.DeviceID, AlarmNo = ((int)alarmItem) }).FirstOrDefault();
                        if (LastAlarmTime == DateTime.MinValue) LastAlarmTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        // Both sides are cut to whole minutes before comparing, so seconds are
                        // ignored: with a last alarm at 10:00:50 and AlarmCycle 5, the check
                        // passes from 10:05:00. When it fails, the method returns the fresh Output
                        // created above.
                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(LastAlarmTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            var querystring = "SELECT RecordDateTime FROM EsxiInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            var LastDataTime = conn.Query<DateTime>(querystring, setting).FirstOrDefault();
                            var ErrorTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            // Data older than two cycles counts as stale (AlarmCycle 5 means older
                            // than 10 minutes), and so does no data at all; the window is then
                            // anchored at the current time.
                            if (LastDataTime == DateTime.MinValue || LastDataTime < ErrorTime) LastDataTime = DateTime.Now;
                            // The window reaches back one AlarmCycle from the newest reading, plus
                            // a 5 second margin so that a reading taken exactly one cycle earlier
                            // still falls inside it.
                            setting.RecordTime = LastDataTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = LastAlarmTime;
                            if (alarmItem == Item.CpuUsageWarning)
                            {
                                // Each branch's subquery keeps rows only when AlarmTime is not
                                // earlier than the newest AlarmRecords entry for its fixed
                                // AlarmNo; IFNULL makes the test true when that alarm has never
                                // been recorded.
                                querystring = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(CpuUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [EsxiInfo] WHERE DeviceID = @DeviceID AND CpuUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=2 AND DeviceNo=1 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.RamUsageWarning)
                            {
                                querystring = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(RamUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [EsxiInfo] WHERE DeviceID = @DeviceID AND RamUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=3 AND DeviceNo=1 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.HddUsageWarning)
                            {
                                // COUNT(DISTINCT TT.InfoID) counts readings rather than joined
                                // rows, since one reading can have several disk rows. Because the
                                // WHERE tests D columns, readings with no matching disk row are
                                // left out.
                                querystring = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(D.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [EsxiInfo] TT Left Join DiskInfo D ON TT.InfoID = D.SourceInfoID 
                                          WHERE D.DeviceNo = 1 AND TT.DeviceID = @DeviceID AND D.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=4 AND DeviceNo=1 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.FlowUsageWarning)
                            {
                                querystring = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(SS.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [EsxiInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 1 AND TT.DeviceID = @DeviceID AND SS.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=1 AND DeviceNo=1 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.FlowSentWarning)
                            {
                                // Sent is divided by 1024.0 both in the average and in the
                                // comparison, so AlarmLimit is matched in the same scaled unit,
                                // after being cast to decimal(15,2).
                                querystring = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Sent)/1024.0) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [EsxiInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 1 AND TT.DeviceID = @DeviceID AND (SS.Sent/1024.0) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=11 AND DeviceNo=1 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.FlowReceivedWarning)
                            {
                                querystring = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Received)/1024) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [EsxiInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 1 AND TT.DeviceID = @DeviceID AND (SS.Received/1024) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=12 AND DeviceNo=1 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            // Dapper binds @DeviceID, @AlarmLimit, @RecordTime and @AlarmTime from
                            // setting's properties. An aggregate without GROUP BY returns one row
                            // even when nothing matches, with AlarmCount 0.
                            output = conn.Query<Output>(querystring, setting).FirstOrDefault();

                            if (output.AlarmCount > 0)
                            {
                                // Picks the highest threshold the average reaches: with conditions
                                // at 70 and 90 and an average of 85, the 70 condition is chosen.
                                // If Conditions is empty, cond stays null and reading WarningLevel
                                // throws a NullReferenceException.
                                var cond = setting.Conditions.Where(x => (double)output.AlarmValue >= (double)x.AbnormalValue).OrderByDescending(x => (double)x.AbnormalValue).FirstOrDefault();
                                //找無符合排序數值最小的
                                if (cond == null) cond = setting.Conditions.OrderBy(x => (double)x.AbnormalValue).FirstOrDefault();
                                output.AlarmLevel = cond.WarningLevel;
                                // The returned AlarmLimit becomes the chosen condition's threshold
                                // and no longer the limit used in the query.
                                output.AlarmLimit = (decimal)cond.AbnormalValue;
                            }

                            #region 進行收斂計算

                            // TimeSpan.TotalMinutes counts the whole gap, so a gap of 1 h 5 min
                            // reads as 65 here and fails the AlarmCycle test.
                            var FinalCycle = new TimeSpan(DateTime.Now.Ticks - output.AlarmEndTime.Ticks);

                            // The breach counts only if its last matching reading is at most one
                            // AlarmCycle old; otherwise the count is cleared below even though
                            // rows matched.
                            if (FinalCycle.TotalMinutes <= setting.AlarmCycle && output.AlarmCount > 0)
                            {
                                TimeSpan currentace = new TimeSpan(DateTime.Now.Ticks - output.AlarmStartTime.Ticks);

                                var DecideResumeTimes = setting.AlarmUnit;

                                if(currentace.Seconds < 59 && currentace.Minutes <= DecideResumeTimes) DecideResumeTimes = 0;

                                // With AlarmUnit 5 and an alarm start of 10:00, the count covers
                                // readings from 10:05 to 10:15 inclusive.
                                var QueryString = @"SELECT COUNT(*) FROM EsxiInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";

                                // Counts readings of this device taken between one and three
                                // AlarmUnits after the alarm start; with none, a span of several
                                // readings is dropped at line 116.
                                var CheckCount = conn.Query<int>(QueryString, new { setting.DeviceID, S1 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit), S2 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }).FirstOrDefault();
                                // When start equals end, all matching readings share one
                                // timestamp; the count is then kept without the follow-up check.
                                if (output.AlarmStartTime != output.AlarmEndTime)
                                {
                                    if (CheckCount > 0)
                                    {
                                        TimeSpan timespan = new TimeSpan(output.AlarmEndTime.Ticks - output.AlarmStartTime.Ticks);
                                        // TimeSpan.Minutes is only the minutes part (0 to 59), so
                                        // a span of 1 h 2 min reads as 2. A short span moves the
                                        // start back to the window start in setting.RecordTime.
                                        if (timespan.Minutes < setting.AlarmCycle) output.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        output.AlarmCount = 0;
                                    }
                                }
                            }
                            else
                            {
                                // Zeroing the count makes the result read as no breach, while the
                                // average, level and times found above stay in output.
                                output.AlarmCount = 0;
                            }

                            #endregion

                        }

                        conn.Close();

                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            // Any exception has already been rethrown inside the lock, so reaching here means
            // every query ran.
            return output;
        }
        #endregion

        #region 資料寫入
        /// <summary>
        /// 資料寫入
        /// </summary>
        /// <param name="info"></param>
        public void InsertData(NasInfoClass info)
        {
            // Holds the same lock as CheckEsxi, so a check never runs while a write is half done.
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        // The purge and all inserts share this transaction. If any statement
                        // throws, Commit is never reached and none of them are kept.
                        SQLiteTransaction transaction = conn.BeginTransaction();
                        // SQLite's date('now', '-356 day') yields a UTC date string. Rows dated on
                        // or before it are deleted from these four tables on every insert.
                        conn.Execute(@"DELETE FROM NasInfo WHERE RecordDateTime <= date('now', '-356 day');
                                     DELETE FROM DiskInfo WHERE RecordDateTime <= date('now', '-356 day');
                                     DELETE FROM DiskDriveInfo WHERE RecordDateTime <= date('now', '-356 day');
                                     DELETE FROM FlowInfo WHERE RecordDateTime <= date('now', '-356 day');", null, transaction);
                        
                        string sqlString = "Insert Into NasInfo(InfoID, DeviceID, SnmpServiceIP, SnmpServicePort, SnmpCommunityName, CpuUsage, HddUsage, HddFreeSpace, HddSize, RamUsage, RamFreeSpace, RamSize, FlowReceived, FlowSent, FlowAverage, FlowUsage, RecordDateTime)   Values(@InfoID, @DeviceID, @SnmpServiceIP, @SnmpServicePort, @SnmpCommunityName, @CpuUsage, @HddUsage, @HddFreeSpace, @HddSize, @RamUsage, @RamFreeSpace, @RamSize, @FlowReceived, @FlowSent, @FlowAverage, @FlowUsage, @RecordDateTime);";
                        // Dapper maps each @name to the property of info with that name, so a
                        // renamed property breaks the insert.
                        conn.Execute(sqlString, info, transaction);

                        // Each child row stores its own SourceInfoID, and queries elsewhere join
                        // SourceInfoID to the parent InfoID. Callers must set it to info.InfoID
                        // for the rows to link. Empty lists insert nothing.
                        foreach (var record in info.DiskRecords)
                        {
                            sqlString = "Insert Into DiskInfo(InfoID, SourceInfoID, DeviceNo, Size, FreeSpace, Usage, Descr, Status, RecordDateTime)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Size, @FreeSpace, @Usage, @Descr, @Status, @RecordDateTime);";
                            conn.Execute(sqlString, record, transaction);

                        }
                        foreach (var record in info.DiskDriveRecords)
                        {
                            sqlString = "Insert Into DiskDriveInfo(InfoID, SourceInfoID, DeviceNo, Descr, Model, Size, Status, Temperature, RecordDateTime)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Descr, @Model, @Size, @Status, @Temperature, @RecordDateTime);";
                            conn.Execute(sqlString, record, transaction);

                        }
                        foreach (var record in info.FlowRecords)
                        {
                            sqlString = "Insert Into FlowInfo(InfoID, SourceInfoID, DeviceNo, Received, Sent, Average, Usage, Descr, RecordDateTime, Status)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Received, @Sent, @Average, @Usage, @Descr, @RecordDateTime, @Status);";
                            conn.Execute(sqlString, record, transaction);

                        }

                        // The parent row is written before its children, so all rows become
                        // visible together only at this commit.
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
    }
}
