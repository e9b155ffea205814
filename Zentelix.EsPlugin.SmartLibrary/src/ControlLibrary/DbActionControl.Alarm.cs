/*
 * Stores monitoring snapshots in SQLite and decides whether machine or mail-store readings should
 * raise a new alarm. Both check methods take the same path. They find the last alarm for the
 * device and item and wait until a full AlarmCycle has passed. They then build a time window
 * ending at the newest reading, aggregate the readings that break the limit, pick a warning level
 * from setting.Conditions, and zero the result if the matching series is stale or broken. They
 * write RecordTime and AlarmTime into the passed Setting so it can act as the Dapper parameter
 * object for the aggregate query. The insert methods prune old rows and add new ones in one
 * transaction, and every method holds the syncer lock for its whole database session.
 */
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System;
using System.Data.SQLite;
using System.Linq;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Cloud;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        #region Check Alarm
        /// <summary>
        /// Returns a default Output when the cycle gate fails. Otherwise AlarmCount is zero unless
        /// a recent, continuous series of MacInfo readings for setting.DeviceID breaks the item's
        /// limit. The method changes setting.RecordTime and setting.AlarmTime as a side effect.
        /// </summary>
        private Output CheckMac(Item alarmItem, Setting setting)
        {
            var output = new Output();
            lock (syncer)
            {
                using (var con = new SQLiteConnection(_conn))
                {
                    try
                    {
                        con.Open();

                        var sql = @"SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 4 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        // Dapper yields default(DateTime), which is DateTime.MinValue, when the
                        // device has no alarm of this number, and the next check treats that as a
                        // first run one cycle ago.
                        var lastAlarmTime = con.Query<DateTime>(sql, new { DeviceID = setting.DeviceID, AlarmNo = (int) alarmItem }).FirstOrDefault();
                        ////第一次時，找出區間範圍
                        if (lastAlarmTime == DateTime.MinValue)
                            lastAlarmTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        
                        ////要超過一個監控週期
                        var diffTime = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) - decimal.Parse(lastAlarmTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm"));
                        // Both sides are cut to the minute and compared as yyyyMMddHHmm numbers,
                        // so only the sign of the difference matters. With AlarmCycle 10 and a
                        // last alarm at 10:03:40, the due time is 10:13:40. A check at 10:13:05
                        // also reads as minute 1013, giving 0, so it passes. GetInitDateTime adds
                        // a second gate based on the same cycle.
                        if (diffTime >= 0 && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            sql = @"SELECT RecordDateTime FROM MacInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            // setting itself supplies @DeviceID for this query.
                            var rangeTime = con.Query<DateTime>(sql, setting).FirstOrDefault();
                            var expTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            // The window is anchored at the newest reading unless there is none or
                            // it is older than two cycles, in which case it is anchored at now.
                            // With cycle 10 at 10:20, a reading at 10:05 is used, but one at 09:55
                            // is not.
                            if (rangeTime == DateTime.MinValue || rangeTime < expTime) rangeTime = DateTime.Now;
                            // The window opens one cycle plus five seconds before the anchor. An
                            // anchor of 10:20:00 with cycle 10 gives 10:09:55, so a reading
                            // stamped exactly one cycle earlier still falls inside.
                            setting.RecordTime = rangeTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            // AlarmTime feeds the guard at the end of each query below. The
                            // aggregate counts nothing unless @AlarmTime is at or after the newest
                            // AlarmRecords time for the AlarmNo written in that query. When no
                            // such record exists, IFNULL compares @AlarmTime with itself, so the
                            // guard passes.
                            setting.AlarmTime = lastAlarmTime;

                            // Each branch fills the Output columns by alias: the number of
                            // distinct InfoIDs, the average value, and the first and last
                            // timestamp. @AlarmLimit comes from setting, and CPU and RAM readings
                            // match at or above it.
                            if (alarmItem == Item.CpuUsageWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(CpuUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [MacInfo] WHERE DeviceID = @DeviceID AND CpuUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=2 AND DeviceNo=4 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.RamUsageWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(RamUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [MacInfo] WHERE DeviceID = @DeviceID AND RamUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=3 AND DeviceNo=4 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            // Disk usage comes from DiskInfo rows keyed by SourceInfoID and
                            // matches strictly above the limit. Because the WHERE clause tests D
                            // columns, MacInfo rows without a disk row tagged DeviceNo 4 drop out.
                            // A reading with several disks over the limit still counts once
                            // through DISTINCT.
                            if (alarmItem == Item.HddUsageWarning)
                            {
                                ////Mix DiskInfo
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(D.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [MacInfo] TT Left Join DiskInfo D ON TT.InfoID = D.SourceInfoID 
                                          WHERE D.DeviceNo = 4 AND TT.DeviceID = @DeviceID AND D.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=4 AND DeviceNo=4 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            // This uses the same join on FlowInfo, with usage matched strictly
                            // above the limit.
                            if (alarmItem == Item.FlowUsageWarning)
                            {
                                ////Mix FlowInfo
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(SS.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [MacInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 4 AND TT.DeviceID = @DeviceID AND SS.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=1 AND DeviceNo=4 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            ////Sent 1024   Received 1024
                            if (alarmItem == Item.FlowSentWarning)
                            {
                                ////Mix FlowInfo
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Sent)/1024.0) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [MacInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 4 AND TT.DeviceID = @DeviceID AND (SS.Sent/1024.0) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=11 AND DeviceNo=4 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            // Sent and received counts are divided by 1024 before the comparison
                            // with the limit, which is cast to decimal(15,2). The reported average
                            // is scaled the same way.
                            if (alarmItem == Item.FlowReceivedWarning)
                            {
                                ////Mix FlowInfo
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Received)/1024) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [MacInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 4 AND TT.DeviceID = @DeviceID AND (SS.Received/1024) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=12 AND DeviceNo=4 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            // An aggregate without GROUP BY returns one row even when nothing
                            // matches, with AlarmCount 0, so FirstOrDefault yields a row here.
                            output = con.Query<Output>(sql, setting).FirstOrDefault();
                            // Picks the condition with the highest AbnormalValue not above the
                            // average, and falls back to the lowest threshold. With thresholds 80
                            // and 90, an average of 85 picks 80 and 93 picks 90. An average of 75
                            // also picks 80, which can happen because the query filters on
                            // AlarmLimit rather than on these thresholds.
                            if (output.AlarmCount > 0)
                            {
                                ////取得對應等級 (Value>Limit)
                                var condition = setting.Conditions.Where(x => (double) output.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (condition == null) condition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();
                                output.AlarmLevel = condition.WarningLevel;
                                // The AlarmLimit reported in output becomes the chosen threshold,
                                // while setting.AlarmLimit keeps the value used by the query.
                                output.AlarmLimit = (decimal) condition.AbnormalValue;
                            }
                            
                            ////若開始或結束時間超過警告週期，代表不符合發送期間內，
                            ////若有符合之連續不重覆警告週期，且次數>0，表示中間中斷，不予警告
                            var diffTimeA = new TimeSpan(DateTime.Now.Ticks - output.AlarmEndTime.Ticks);
                            // Keeps the result only when the last matching reading is at most one
                            // AlarmCycle old. Otherwise, including when nothing matched, the else
                            // branch forces AlarmCount to 0.
                            if (diffTimeA.TotalMinutes <= setting.AlarmCycle && output.AlarmCount > 0)
                            {
                                var dts = new TimeSpan(DateTime.Now.Ticks - output.AlarmStartTime.Ticks);
                                var diffUnit = setting.AlarmUnit;
                                // Minutes and Seconds are TimeSpan components, not totals. With
                                // AlarmUnit 5, a start 3m20s ago sets diffUnit to 0, and so does
                                // one 1h02m10s ago, while a start 6m00s ago keeps 5.
                                if (dts.Seconds < 59 && dts.Minutes <= diffUnit) diffUnit = 0;
                                sql = @"SELECT COUNT(*) FROM MacInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                // Counts readings between AlarmUnit and three AlarmUnits after the
                                // first match. With AlarmUnit 5, that is 5 to 15 minutes after the
                                // start; a series younger than one unit counts from its start.
                                var count = con.Query<int>(sql, new {DeviceID = setting.DeviceID, S1 = output.AlarmStartTime.AddMinutes(diffUnit), S2 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3)}).FirstOrDefault();
                                // A series with a single timestamp skips the continuity test and
                                // keeps its count.
                                if (output.AlarmStartTime != output.AlarmEndTime)
                                {
                                    if (count > 0)
                                    {
                                        var ts = new TimeSpan(output.AlarmEndTime.Ticks - output.AlarmStartTime.Ticks);
                                        // ts.Minutes is again only the minutes component. With
                                        // AlarmCycle 10, a series spanning 4 minutes reports its
                                        // start as the window opening held in setting.RecordTime
                                        // rather than as the first match.
                                        if (ts.Minutes < setting.AlarmCycle) output.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        // No readings at all in the unit window means the series
                                        // counts as broken, so no alarm is raised.
                                        output.AlarmCount = 0;
                                    }
                                }
                            }
                            else
                            {
                                output.AlarmCount = 0;
                            }
                        }

                        con.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            return output;
        }
        #endregion

        #region Insert Data
        /// <summary>
        /// Prunes OutlookInfo rows older than 356 days and inserts info in one transaction, so an
        /// exception before Commit leaves neither change committed. The properties of info supply
        /// the insert parameters by name.
        /// </summary>
        public void InsertData(OutlookInfoClass info)
        {
            lock (syncer)
            {
                ////Remove Data 1Year Before
                using (var con = new SQLiteConnection(_conn))
                {
                    try
                    {
                        con.Open();
                        var trans = con.BeginTransaction();
                        // SQLite's date('now', ...) yields a UTC date with no time part, and
                        // RecordDateTime is compared against that value.
                        con.Execute(@"DELETE FROM OutlookInfo WHERE RecordDateTime <= date('now', '-356 day');", null, trans);
                        var sql = @"Insert Into OutlookInfo(InfoID, DeviceID, MailPath, MailSpace, RecordDateTime)  Values(@InfoID, @DeviceID, @MailPath, @MailSpace, @RecordDateTime);";
                        con.Execute(sql, info, trans);
                        trans.Commit();
                        con.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }
        #endregion

        #region Check Alarm
        /// <summary>
        /// Follows the same flow as CheckMac for the mail store: DeviceNo 7 in AlarmRecords and
        /// readings from OutlookInfo. FileSizeWarning is the only item given its own query.
        /// </summary>
        private Output CheckOutlook(Item alarmItem, Setting setting)
        {
            var output = new Output();
            lock (syncer)
            {
                using (var con = new SQLiteConnection(_conn))
                {
                    try
                    {
                        con.Open();

                        var sql = @"SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 7 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        var lastAlarmTime = con.Query<DateTime>(sql, new { DeviceID = setting.DeviceID, AlarmNo = (int) alarmItem }).FirstOrDefault();
                        ////第一次時，找出區間範圍
                        if (lastAlarmTime == DateTime.MinValue)
                            lastAlarmTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        
                        ////要超過一個監控週期
                        var diffTime = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) - decimal.Parse(lastAlarmTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm"));
                        if (diffTime >= 0 && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            sql = @"SELECT RecordDateTime FROM OutlookInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            var rangeTime = con.Query<DateTime>(sql, setting).FirstOrDefault();
                            var expTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            if (rangeTime == DateTime.MinValue || rangeTime < expTime) rangeTime = DateTime.Now;
                            setting.RecordTime = rangeTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = lastAlarmTime;

                            // Matches MailSpace at or above @AlarmLimit. The guard reads
                            // AlarmRecords with AlarmNo 6 and DeviceNo 7, the same pair that
                            // CheckOutlookHealth counts.
                            if (alarmItem == Item.FileSizeWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(MailSpace) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [OutlookInfo] WHERE DeviceID = @DeviceID AND MailSpace >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=6 AND DeviceNo=7 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            
                            output = con.Query<Output>(sql, setting).FirstOrDefault();
                            
                            if (output.AlarmCount > 0)
                            {
                                ////取得對應等級 (Value>Limit)
                                var condition = setting.Conditions.Where(x => (double) output.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (condition == null) condition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();
                                output.AlarmLevel = condition.WarningLevel;
                                output.AlarmLimit = (decimal) condition.AbnormalValue;
                            }

                            ////若開始或結束時間超過警告週期，代表不符合發送期間內，
                            ////若有符合之連續不重覆警告週期，且次數>0，表示中間中斷，不予警告
                            var diffTimeA = new TimeSpan(DateTime.Now.Ticks - output.AlarmEndTime.Ticks);
                            // Stale or empty results are zeroed in the else branch, as in
                            // CheckMac.
                            if (diffTimeA.TotalMinutes <= setting.AlarmCycle && output.AlarmCount > 0)
                            {
                                var dts = new TimeSpan(DateTime.Now.Ticks - output.AlarmStartTime.Ticks);
                                var diffUnit = setting.AlarmUnit;
                                if (dts.Seconds < 59 && dts.Minutes <= diffUnit) diffUnit = 0;
                                sql = @"SELECT COUNT(*) FROM OutlookInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                // Counts readings from one to three AlarmUnits after the first
                                // oversized reading, to tell a continuous series from a broken
                                // one; a series younger than one unit counts from its start.
                                var count = con.Query<int>(sql, new {DeviceID = setting.DeviceID, S1 = output.AlarmStartTime.AddMinutes(diffUnit), S2 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3)}).FirstOrDefault();
                                // A single-timestamp series keeps its count, and a longer one
                                // needs at least one reading in the unit window.
                                if (output.AlarmStartTime != output.AlarmEndTime)
                                {
                                    if (count > 0)
                                    {
                                        var ts = new TimeSpan(output.AlarmEndTime.Ticks - output.AlarmStartTime.Ticks);
                                        if (ts.Minutes < setting.AlarmCycle) output.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        output.AlarmCount = 0;
                                    }
                                }
                            }
                            else
                            {
                                output.AlarmCount = 0;
                            }
                        }

                        con.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            return output;
        }
        #endregion

        #region CheckOutlookHealth
        /// <summary>
        /// Returns false when the device has an AlarmRecords entry for DeviceNo 7 and AlarmNo 6
        /// whose EndTime lies within the last 480 minutes, which is eight hours. It returns true
        /// otherwise, including when no such record exists.
        /// </summary>
        public bool CheckOutlookHealth(string deviceId)
        {
            var success = true;
            lock (syncer)
            {
                using (var con = new SQLiteConnection(_conn))
                {
                    try
                    {
                        con.Open();

                        // The cutoff is SQLite's local-time now minus 480 minutes, compared with
                        // EndTime as stored.
                        var sql = @"
                                            SELECT COUNT(*)
                                            FROM [AlarmRecords]
                                            WHERE DeviceID = @deviceId AND DeviceNo = 7 AND AlarmNo = 6 AND EndTime >= DATETIME(datetime('now', 'localtime'), '-480 minutes');";
                        var qty = con.Query<int>(sql, new {deviceId }).FirstOrDefault();
                        if (qty > 0) success = false;

                        con.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
            return success;
        }
        #endregion

        /// <summary>
        /// Prunes EsxiInfo, DiskInfo and FlowInfo rows older than 356 days, then inserts the
        /// snapshot and each of its disk and flow records. All of this runs in one transaction, so
        /// the parent row and its child rows are committed together.
        /// </summary>
        public void InsertData(EsxiInfoClass info)
        {
            lock (syncer)
            {
                ////Remove Data 1Year Before
                using (var con = new SQLiteConnection(_conn))
                {
                    try
                    {
                        con.Open();
                        var trans = con.BeginTransaction();
                        // One Execute runs all three DELETE statements. DiskInfo and FlowInfo are
                        // pruned for every DeviceNo, including the rows CheckMac joins to MacInfo.
                        var sql = @"DELETE FROM EsxiInfo WHERE RecordDateTime <= date('now', '-356 day');
                                     DELETE FROM DiskInfo WHERE RecordDateTime <= date('now', '-356 day');
                                     DELETE FROM FlowInfo WHERE RecordDateTime <= date('now', '-356 day');";
                        con.Execute(sql, null, trans);
                        sql = @"Insert Into EsxiInfo(InfoID, DeviceID, SnmpServiceIP, SnmpServicePort, SnmpCommunityName, CpuUsage, HddUsage, HddFreeSpace, HddSize, RamUsage, RamFreeSpace, RamSize, FlowReceived, FlowSent, FlowAverage, FlowUsage, RecordDateTime)  Values(@InfoID, @DeviceID, @SnmpServiceIP, @SnmpServicePort, @SnmpCommunityName, @CpuUsage, @HddUsage, @HddFreeSpace, @HddSize, @RamUsage, @RamFreeSpace, @RamSize, @FlowReceived, @FlowSent, @FlowAverage, @FlowUsage, @RecordDateTime);";
                        con.Execute(sql, info, trans);

                        // Each disk record is bound with its own SourceInfoID and DeviceNo.
                        // Nothing here copies info.InfoID into them, so the link to the parent row
                        // comes from the values already on the records.
                        foreach (var di in info.DiskRecords)
                        {
                            sql = @"Insert Into DiskInfo(InfoID, SourceInfoID, DeviceNo, Size, FreeSpace, Usage, Descr, Status, RecordDateTime)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Size, @FreeSpace, @Usage, @Descr, @Status, @RecordDateTime);";
                            con.Execute(sql, di, trans);
                        }
                        
                        // Flow records are bound the same way, with their own SourceInfoID and
                        // DeviceNo.
                        foreach (var fi in info.FlowRecords)
                        {
                            sql = @"Insert Into FlowInfo(InfoID, SourceInfoID, DeviceNo, Received, Sent, Average, Usage, Descr, RecordDateTime, Status)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Received, @Sent, @Average, @Usage, @Descr, @RecordDateTime, @Status);";
                            con.Execute(sql, fi, trans);
                        }

                        // The commit covers the deletes and every insert. An exception before it
                        // leaves all of them uncommitted, and the using block still disposes the
                        // connection.
                        trans.Commit();
                        con.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }
    }
}
