/*
 * Stores Linux and Mac device readings in SQLite and checks Linux readings against alarm
 * thresholds. Each insert method takes the shared syncer lock, opens a new connection from _conn,
 * purges old rows, then writes one parent row and its disk and flow child rows inside one
 * transaction. Child rows are linked to the parent through SourceInfoID, and CheckLinux joins on
 * that column. CheckLinux first decides whether an alarm cycle is due, then builds a time window
 * from the newest LinuxInfo reading. It runs one aggregate query chosen by the alarm item, then
 * sets the level and decides whether the alarm count survives.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using Dapper;
using System.Data;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        public void InsertData(LinuxInfoClass info)
        {
            // Holding syncer means no other thread using the same lock object can write while the
            // purge and the inserts run.
            lock (syncer)
            {
                using (SQLiteConnection cnn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        cnn.Open();
                        // The purge and all inserts share this transaction. If any Execute throws,
                        // Commit is never reached and the connection is disposed with nothing
                        // committed.
                        SQLiteTransaction tran = cnn.BeginTransaction();

                        //先刪除超過一年的數據
                        cnn.Execute("DELETE FROM LinuxInfo WHERE RecordDateTime <= date('now', '-356 day');", null, tran);


                        // This purge only touches LinuxInfo. DiskInfo and FlowInfo rows are purged
                        // by the Mac insert, because both methods write to the same child tables.
                        var query = @"Insert Into LinuxInfo(InfoID, DeviceID, SnmpServiceIP, SnmpServicePort, SnmpCommunityName, CpuUsage, HddUsage, HddFreeSpace, HddSize, RamUsage, RamFreeSpace, RamSize, FlowReceived, FlowSent, FlowAverage, FlowUsage, RecordDateTime)  Values(@InfoID, @DeviceID, @SnmpServiceIP, @SnmpServicePort, @SnmpCommunityName, @CpuUsage, @HddUsage, @HddFreeSpace, @HddSize, @RamUsage, @RamFreeSpace, @RamSize, @FlowReceived, @FlowSent, @FlowAverage, @FlowUsage, @RecordDateTime);";

                        // Dapper binds each @name to the info property of the same name, so
                        // renaming a property without changing this SQL breaks the insert.
                        cnn.Execute(query, info, tran);

                        // DiskRecords and FlowRecords must not be null. An empty list just adds no
                        // child rows.
                        foreach (var item in info.DiskRecords)
                        {
                            query = @"Insert Into DiskInfo(InfoID, SourceInfoID, DeviceNo, Size, FreeSpace, Usage, Descr, Status, RecordDateTime)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Size, @FreeSpace, @Usage, @Descr, @Status, @RecordDateTime);";

                            cnn.Execute(query, item, tran);
                        }

                        foreach (var item in info.FlowRecords)
                        {
                            query = @"Insert Into FlowInfo(InfoID, SourceInfoID, DeviceNo, Received, Sent, Average, Usage, Descr, RecordDateTime, Status)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Received, @Sent, @Average, @Usage, @Descr, @RecordDateTime, @Status);";

                            cnn.Execute(query, item, tran);
                        }

                        // Commit has to happen before the using block disposes the connection, or
                        // the rows are lost.
                        tran.Commit();
                        cnn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new empty Output when the alarm cycle is not yet due. Otherwise it returns the
        /// aggregate row, whose AlarmCount is zeroed when the alarm should not be raised. It also
        /// writes RecordTime and AlarmTime onto setting, because the queries below read them as
        /// parameters.
        /// </summary>
        private AlarmInfoClass.Cloud.Output CheckLinux(AlarmInfoClass.Item alarmItem, AlarmInfoClass.Cloud.Setting setting)
        {
            var output = new AlarmInfoClass.Cloud.Output();

            using (SQLiteConnection cnn = new SQLiteConnection(_conn))
            {
                try
                {
                    cnn.Open();

                    // Finds the newest alarm already recorded for this device and alarm item. The
                    // fixed DeviceNo value is part of the key for every record this method reads.
                    var query = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 3 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                    var alarmTime = cnn.Query<DateTime>(query, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();

                    // FirstOrDefault gives DateTime.MinValue when there is no earlier alarm.
                    // Setting the time one cycle back makes the check below pass at once, e.g.
                    // cycle 10 at 10:00 gives 9:50, and 9:50 plus 10 is not after 10:00.
                    if (alarmTime == DateTime.MinValue)
                        alarmTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);

                    // Both times are cut to whole minutes as yyyyMMddHHmm numbers, so seconds are
                    // ignored. An alarm at 10:04:50 with a 5 minute cycle is due from 10:09:00,
                    // not 10:09:50.
                    if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(alarmTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm"))
                        && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                    {
                        query = "SELECT RecordDateTime FROM LinuxInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                        // Dapper takes DeviceID from setting, so this gives the newest stored
                        // reading for the device.
                        var recordTime = cnn.Query<DateTime>(query, setting).FirstOrDefault();

                        // A reading older than two cycles counts as stale. With cycle 5 at 10:00,
                        // the cutoff is 9:50, so a last reading at 9:45 is replaced by now as the
                        // anchor.
                        var idleTime = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                        if (recordTime == DateTime.MinValue || recordTime < idleTime)
                            recordTime = DateTime.Now;
                        // The window starts one cycle plus 5 seconds before the anchor, e.g.
                        // anchor 10:00 and cycle 5 give 9:54:55, so a reading taken exactly one
                        // cycle earlier is still inside.
                        setting.RecordTime = recordTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                        setting.AlarmTime = alarmTime;

                        if (alarmItem == AlarmInfoClass.Item.CpuUsageWarning)
                        {
                            // Counts distinct readings at or above the limit since RecordTime,
                            // with their average and first and last times. The subquery compares
                            // AlarmTime to the newest record of the fixed AlarmNo, and IFNULL
                            // makes that test pass when no such record exists.
                            query = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(CpuUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [LinuxInfo] WHERE DeviceID = @DeviceID AND CpuUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=2 AND DeviceNo=3 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                        }
                        if (alarmItem == AlarmInfoClass.Item.RamUsageWarning)
                        {
                            query = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(RamUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [LinuxInfo] WHERE DeviceID = @DeviceID AND RamUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=3 AND DeviceNo=3 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                        }
                        if (alarmItem == AlarmInfoClass.Item.HddUsageWarning)
                        {
                            // The WHERE filter on D columns drops rows with no matching disk, so
                            // this left join acts like an inner join. Disk and flow items use a
                            // strict greater-than, while CPU and RAM use greater-than-or-equal.
                            query = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(D.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [LinuxInfo] TT Left Join DiskInfo D ON TT.InfoID = D.SourceInfoID 
                                          WHERE D.DeviceNo = 3 AND TT.DeviceID = @DeviceID AND D.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=4 AND DeviceNo=3 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                        }
                        if (alarmItem == AlarmInfoClass.Item.FlowUsageWarning)
                        {
                            query = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(SS.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [LinuxInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 3 AND TT.DeviceID = @DeviceID AND SS.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=1 AND DeviceNo=3 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                        }
                        if (alarmItem == AlarmInfoClass.Item.FlowSentWarning)
                        {
                            // Sent is divided by 1024.0 for both the comparison and the reported
                            // average, so AlarmLimit must be given in those units.
                            query = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Sent)/1024.0) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [LinuxInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 3 AND TT.DeviceID = @DeviceID AND (SS.Sent/1024.0) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=11 AND DeviceNo=3 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                        }
                        if (alarmItem == AlarmInfoClass.Item.FlowReceivedWarning)
                        {
                            // Here the divisor is the integer 1024, so with integer Received
                            // values SQLite truncates, e.g. 2047 becomes 1 before the comparison.
                            query = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Received)/1024) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [LinuxInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 3 AND TT.DeviceID = @DeviceID AND (SS.Received/1024) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=12 AND DeviceNo=3 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                        }

                        // An aggregate with no GROUP BY always returns one row, so output is not
                        // null. AlarmCount is 0 when nothing matched.
                        output = cnn.Query<AlarmInfoClass.Cloud.Output>(query, setting).FirstOrDefault();

                        if (output.AlarmCount > 0)
                        {
                            // Picks the highest condition whose AbnormalValue is at or below the
                            // average. With conditions at 70 and 90, an average of 85 picks 70. If
                            // the average is below all of them, the lowest condition is used, so
                            // Conditions must not be empty.
                            var condition = setting.Conditions.Where(x => (double)output.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                            if (condition == null)
                                condition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();

                            output.AlarmLevel = condition.WarningLevel;
                            output.AlarmLimit = (decimal)condition.AbnormalValue;
                        }

                        // The alarm is kept only when the last matching reading is at most one
                        // cycle old and at least one reading matched.
                        var remainTime = new TimeSpan(DateTime.Now.Ticks - output.AlarmEndTime.Ticks);
                        if (remainTime.TotalMinutes <= setting.AlarmCycle && output.AlarmCount > 0)
                        {
                            var elapsedTime = new TimeSpan(DateTime.Now.Ticks - output.AlarmStartTime.Ticks);

                            //如果此次警報為一開始就警報的時候，延遲到超過警報單位時間才通知
                            var alarmUnit = setting.AlarmUnit;
                            if (elapsedTime.Seconds < 59 && elapsedTime.Minutes <= alarmUnit)
                                alarmUnit = 0;

                            query = "SELECT COUNT(*) FROM LinuxInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                            // Counts readings of this device between AlarmUnit and three times
                            // AlarmUnit after the alarm start. With a unit of 5 and a start at
                            // 10:00, that is 10:05 to 10:15.
                            var checkOK = cnn.Query<int>(query, new { DeviceID = setting.DeviceID, S1 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit), S2 = output.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3) }).FirstOrDefault();

                            // When start and end are equal, usually a single matching reading, the
                            // count is kept without the follow-up check.
                            if (output.AlarmStartTime != output.AlarmEndTime)
                            {
                                if (checkOK > 0)
                                {
                                    // gap.Minutes is the minutes part of the span, not its total.
                                    // If it is under the cycle, e.g. 10:02 to 10:04 with cycle 5,
                                    // the reported start moves back to the window start in
                                    // setting.RecordTime.
                                    var gap = new TimeSpan(output.AlarmEndTime.Ticks - output.AlarmStartTime.Ticks);
                                    if (gap.Minutes < setting.AlarmCycle)
                                        output.AlarmStartTime = setting.RecordTime;
                                }
                                else
                                {
                                    // With no readings in the follow-up window, the alarm is
                                    // dropped by zeroing the count.
                                    output.AlarmCount = 0;
                                }
                            }
                        }
                        else
                        {
                            // Stale or empty results end here with a zero count, even though the
                            // aggregate times stay in output.
                            output.AlarmCount = 0;
                        }
                    }

                    cnn.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            // Callers should treat AlarmCount above 0 as the signal to raise an alarm; the other
            // fields hold the aggregate times, average and chosen level.
            return output;
        }

        /// <summary>
        /// 新增MAC裝置資料
        /// </summary>
        public void InsertData(MacInfoClass info)
        {
            // Takes the same syncer lock as the Linux insert, so Linux and Mac writes never
            // interleave.
            lock (syncer)
            {
            using (SQLiteConnection cnn = new SQLiteConnection(_conn))
            {
                try
                {
                    cnn.Open();
                    // As with the Linux insert, the purge and every insert succeed or fail
                    // together because they all use this transaction.
                    SQLiteTransaction tran = cnn.BeginTransaction();
                    //先刪除超過一年的數據
                    var deleteSql = @"DELETE FROM MacInfo WHERE RecordDateTime <= date('now', '-356 day');
                                 DELETE FROM DiskInfo WHERE RecordDateTime <= date('now', '-356 day');
                                 DELETE FROM FlowInfo WHERE RecordDateTime <= date('now', '-356 day');";
                    // Purges DiskInfo and FlowInfo for all devices, including child rows written
                    // by the Linux insert.
                    cnn.Execute(deleteSql, null, tran);

                    // The parent row uses the same column set as LinuxInfo, so the same info
                    // property names must exist on the Mac class.
                    var query = @"Insert Into MacInfo(InfoID, DeviceID, SnmpServiceIP, SnmpServicePort, SnmpCommunityName, CpuUsage, HddUsage, HddFreeSpace, HddSize, RamUsage, RamFreeSpace, RamSize, FlowReceived, FlowSent, FlowAverage, FlowUsage, RecordDateTime)  Values(@InfoID, @DeviceID, @SnmpServiceIP, @SnmpServicePort, @SnmpCommunityName, @CpuUsage, @HddUsage, @HddFreeSpace, @HddSize, @RamUsage, @RamFreeSpace, @RamSize, @FlowReceived, @FlowSent, @FlowAverage, @FlowUsage, @RecordDateTime);";
                    // As in the Linux insert, the outer lock covers the purge and every insert, and
                    // the transaction still makes all rows commit together.
                    lock (syncer)
                    {
                        cnn.Execute(query, info, tran);
                    }

                    // Child rows are only linked to the MacInfo row by the SourceInfoID values
                    // already set on each item.
                    foreach (var item in info.DiskRecords)
                    {
                        query = @"Insert Into DiskInfo(InfoID, SourceInfoID, DeviceNo, Size, FreeSpace, Usage, Descr, Status, RecordDateTime)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Size, @FreeSpace, @Usage, @Descr, @Status, @RecordDateTime);";
                        lock (syncer)
                        {
                            cnn.Execute(query, item, tran);
                        }
                    }

                    foreach (var item in info.FlowRecords)
                    {
                        query = @"Insert Into FlowInfo(InfoID, SourceInfoID, DeviceNo, Received, Sent, Average, Usage, Descr, RecordDateTime, Status)  Values(@InfoID, @SourceInfoID, @DeviceNo, @Received, @Sent, @Average, @Usage, @Descr, @RecordDateTime, @Status);";
                        lock (syncer)
                        {
                            cnn.Execute(query, item, tran);
                        }
                    }

                    // Nothing written above is visible to other connections until this commit
                    // succeeds.
                    tran.Commit();
                    cnn.Close();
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
