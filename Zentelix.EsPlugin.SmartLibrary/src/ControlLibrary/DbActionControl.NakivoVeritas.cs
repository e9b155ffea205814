/*
 * Evaluates backup-job alarms and stores job logs in a SQLite database, each method holding the
 * shared syncer lock and opening its own connection from _conn. CheckNakivo and CheckVeritas run
 * the same gate: they read the newest AlarmRecords entry for the device and alarm item, and only
 * once a full AlarmCycle has passed (and GetInitDateTime's time is reached) do they query recent
 * failures. They then fill an Output with counts, time span and a warning level picked from
 * setting.Conditions. Both also write RecordTime and AlarmTime onto the setting they receive. The
 * InsertData overloads prune rows older than 356 days and add a log row unless a matching one
 * exists; UpdateData changes the message on the newest failed Veritas row.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using Dapper;
using System.Data;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Cloud;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup.Synology;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;


namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {

        /// <summary>
        /// Returns an empty Output when the cycle gate is closed; otherwise the failure summary for
        /// NakivoInfo rows.
        /// </summary>
        private Output CheckNakivo(Item alarmItem, Setting setting)
        {
            Output result = new Output();

            lock (syncer)
            {
                using (var mConn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        mConn.Open();

                        // Device number 24 separates these alarm records from the Veritas ones,
                        // which use 25.
                        string sql = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 24 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        DateTime largestAlarmTime = mConn.Query<DateTime>(sql, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem }).DefaultIfEmpty(DateTime.MinValue).First();
                        // With no prior alarm, the last alarm is taken as one cycle ago, so the
                        // gate below opens on the first call.
                        if (largestAlarmTime == DateTime.MinValue) largestAlarmTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        // Both sides are compared as yyyyMMddHHmm numbers, so seconds are dropped:
                        // last alarm 10:05:40 with a 5-minute cycle gives a deadline of 10:10:40,
                        // which is already reached at 10:10:00.
                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm"))
                            >= decimal.Parse(largestAlarmTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm"))
                            && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            sql = "SELECT RecordDateTime FROM NakivoInfo Where Status='error' ORDER BY RecordDateTime Desc LIMIT 1;";
                            // Newest error row in NakivoInfo, or DateTime.MinValue when there is
                            // none.
                            DateTime dtJobCheck = mConn.Query<DateTime>(sql, setting).DefaultIfEmpty(DateTime.MinValue).First();
                            DateTime dtJobCheckPoint = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);

                            // An error older than two cycles, or none at all, counts as recent, so
                            // the window is measured back from now.
                            if (dtJobCheck == DateTime.MinValue || dtJobCheck < dtJobCheckPoint)
                                dtJobCheck = DateTime.Now;

                            // One cycle plus five seconds before the check point: with a 10-minute
                            // cycle and a check point of 14:00:00 this gives 13:49:55.
                            setting.RecordTime = dtJobCheck.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            // Exposed to the query as @AlarmTime through the setting object.
                            setting.AlarmTime = largestAlarmTime;

                            if (alarmItem == Item.BackupFailureWarning)
                            {
                                // AlarmCount counts distinct sources; AlarmValue counts every
                                // matching row, because Status='Error' yields 0 or 1, never NULL.
                                // Rows must have ended within the last day by SQLite's 'now'. The
                                // last clause passes when no alarm 5 record exists for the device,
                                // since IFNULL then returns @AlarmTime itself, or when @AlarmTime
                                // is not earlier than the newest such record.
                                sql = @"SELECT COUNT(DISTINCT Source) AS AlarmCount,Count(Status='Error') AS AlarmValue,MIN(EndDateTime) AlarmStartTime,MAX(EndDateTime) AlarmEndTime
                                     FROM [NakivoInfo]                            
                                      WHERE Status= 'Error'                      
                                      AND EndDateTime > DATETIME('now','-1 days')           
                                      AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=24 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime))";

                            }
                            // Dapper maps the columns onto Output by name, and @AlarmTime and
                            // @DeviceID are read from setting.
                            result = mConn.Query<Output>(sql, setting).FirstOrDefault();

                            if (result.AlarmCount > 0)
                            {
                                // Picks the highest threshold the value reaches: thresholds 1, 5
                                // and 10 with a value of 7 select 5.
                                Condition condition = setting
                                                        .Conditions
                                                        .Where(x => (double)result.AlarmValue >= x.AbnormalValue)
                                                        .OrderByDescending(x => x.AbnormalValue)
                                                        .FirstOrDefault();

                                // When no threshold is reached (thresholds 3 and 5, value 2), the
                                // lowest one, 3, is used.
                                if (condition == null)
                                    condition = setting
                                                  .Conditions
                                                  .OrderBy(x => x.AbnormalValue)
                                                  .FirstOrDefault();

                                result.AlarmLevel = condition.WarningLevel;
                                result.AlarmLimit = (decimal)condition.AbnormalValue;
                            }

                            // Time since the newest failure; the span checks below run only when
                            // that failure falls within one cycle.
                            var timeTest = new TimeSpan(DateTime.Now.Ticks - result.AlarmEndTime.Ticks);
                            // TimeSpan.TotalMinutes is the whole span in minutes, so a gap of
                            // 1 hour 5 minutes reads as 65.
                            if (timeTest.TotalMinutes <= setting.AlarmCycle && result.AlarmCount > 0)
                            {
                                TimeSpan counttimeTest = new TimeSpan(DateTime.Now.Ticks - result.AlarmStartTime.Ticks);
                                int AlarmUnit = setting.AlarmUnit;
                                if (counttimeTest.Seconds < 59 && counttimeTest.Minutes <= AlarmUnit)
                                {

                                    AlarmUnit = 0;
                                }
                                // Counts log rows between one and three AlarmUnits after the first
                                // failure, inclusive: with a unit of 5 and a start of 10:00, rows
                                // from 10:05 to 10:15.
                                string sql2 = @"SELECT COUNT(*) FROM NakivoInfo WHERE RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                var dtLatestTime2 = mConn.Query<int>(sql2, new
                                {
                                    S1 = result.AlarmStartTime.AddMinutes(setting.AlarmUnit),
                                    S2 = result.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3),
                                }).DefaultIfEmpty().First();
                                // Only applies when the failures span more than one end time.
                                if (result.AlarmStartTime != result.AlarmEndTime)
                                {
                                    if (dtLatestTime2 > 0)
                                    {
                                        TimeSpan timeTest2 = new TimeSpan(result.AlarmEndTime.Ticks - result.AlarmStartTime.Ticks);
                                        // Minutes is the minutes part of the span, not its total,
                                        // so a span of 1 hour 5 minutes reads as 5 here.
                                        if (timeTest2.Minutes < setting.AlarmCycle)
                                            result.AlarmStartTime = setting.RecordTime;

                                    }
                                    else
                                    {
                                        // With no log rows in that window, AlarmCount is zeroed,
                                        // so the caller sees no active alarm.
                                        result.AlarmCount = 0;
                                    }
                                }

                            }
                        }
                        mConn.Close();
                    }
                    catch (Exception ex)
                    {
                        // The exception goes to the caller after the using block disposes the
                        // connection and the lock is released.
                        throw ex;
                    }
                }
            }

            // Holds default values when the cycle gate did not open.
            return result;
        }

        /// <summary>
        /// Stores one Veritas job log row; a repeated call with the same data adds nothing.
        /// </summary>
        public void InsertData(VeritasInfoClass info)
        {
            lock (syncer)
            {
                using (var mConn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        mConn.Open();
                        SQLiteTransaction mTransaction = mConn.BeginTransaction();
                        // Pruning runs in the same transaction as the insert, so both are
                        // committed together or not at all.
                        mConn.Execute("DELETE FROM VeritasInfo WHERE RecordDateTime <= date('now', '-356 day');", null, mTransaction);

                        // A row is skipped when one with the same PlanName, Status and StartTime
                        // already exists.
                        string sql = @"INSERT INTO VeritasInfo(PlanName,MachineName,StartTime,EndTime,SpendTime,Status,Message,RecordDateTime)
                                        SELECT @PlanName,@MachineName,@StartTime,@EndTime,@SpendTime,@Status,@Message,@RecordDateTime
                                        WHERE NOT EXISTS(SELECT Status FROM VeritasInfo WHERE PlanName=@PlanName AND Status=@Status AND StartTime=@StartTime)";
                        mConn.Execute(sql, info, mTransaction);
                        // If any statement throws first, nothing is committed, because the
                        // connection is disposed with the transaction still open.
                        mTransaction.Commit();
                        mConn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Only info1.Message is used; it is written to the failed row with the highest Info.
        /// </summary>
        public void UpdateData(VeritasInfoClass info1)
        {
            lock (syncer)
            {
                using (var mConn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        mConn.Open();
                        SQLiteTransaction mTransaction = mConn.BeginTransaction();

                        // With no '失敗' rows, max(Info) is NULL and Info = NULL matches no row, so
                        // nothing is updated.
                        string sql = @"UPDATE VeritasInfo SET Message=@Message where Info= (select max(Info) from VeritasInfo where Status='失敗')";
                        mConn.Execute(sql, info1, mTransaction);

                        mTransaction.Commit();
                        mConn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Same gate and level selection as CheckNakivo, for VeritasInfo and device number 25, plus
        /// a per-plan breakdown in AlarmDetail.
        /// </summary>
        private Output CheckVeritas(Item alarmItem, Setting setting)
        {
            Output result = new Output();

            lock (syncer)
            {
                using (var mConn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        mConn.Open();

                        string sql = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 25 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        DateTime largestAlarmTime = mConn.Query<DateTime>(sql, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem })
                                .DefaultIfEmpty(DateTime.MinValue)
                                .First();
                        if (largestAlarmTime == DateTime.MinValue) largestAlarmTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm"))
                            >= decimal.Parse(largestAlarmTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm"))
                            && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            // Newest failed row in VeritasInfo, using the '失敗' status value.
                            sql = "SELECT RecordDateTime FROM VeritasInfo Where Status='失敗' ORDER BY RecordDateTime Desc LIMIT 1;";
                            DateTime dtJobCheck = mConn.Query<DateTime>(sql, setting).DefaultIfEmpty(DateTime.MinValue).First();
                            DateTime dtJobCheckPoint = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);

                            if (dtJobCheck == DateTime.MinValue || dtJobCheck < dtJobCheckPoint)
                                dtJobCheck = DateTime.Now;

                            setting.RecordTime = dtJobCheck.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = largestAlarmTime;

                            if (alarmItem == Item.BackupFailureWarning)
                            {

                                // finaltime is the newest EndTime of an alarm 5 record on device
                                // 25; when there is none, NULL != '' is not true and local
                                // midnight of the previous day is used. Only failures recorded
                                // after finaltime that ended since that midnight are counted, and
                                // AlarmCount and AlarmValue both equal that row count.
                                sql = @"SELECT case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '25' order by EndTime desc limit 1) !='' 
                                                       then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '25' order by EndTime desc limit 1)
                                                       else strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) end as finaltime,
                                                       COUNT(Status='失敗') AS AlarmCount,COUNT(Status='失敗') AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime
                                                FROM [VeritasInfo] WHERE Status='失敗' and VeritasInfo.RecordDateTime > finaltime and  VeritasInfo.EndTime>strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime'))
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=25 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";

                            }
                            // The @AlarmTime parameter comes from the setting updated above.
                            result = mConn.Query<Output>(sql, setting).FirstOrDefault();

                            if (result.AlarmCount > 0)
                            {
                                Condition condition = setting
                                                        .Conditions
                                                        .Where(x => (double)result.AlarmValue >= x.AbnormalValue)
                                                        .OrderByDescending(x => x.AbnormalValue)
                                                        .FirstOrDefault();

                                if (condition == null)
                                    condition = setting
                                                  .Conditions
                                                  .OrderBy(x => x.AbnormalValue)
                                                  .FirstOrDefault();

                                result.AlarmLevel = condition.WarningLevel;
                                result.AlarmLimit = (decimal)condition.AbnormalValue;
                            }


                            // Groups the same failures by PlanName. This query runs whatever
                            // alarmItem was passed; its EndTime bound uses >= where the summary
                            // uses >.
                            sql = @"SELECT PlanName as AlarmName,count(*) as Alarmcount, 
                                                case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '25' order by EndTime desc limit 1) !=''
                                                then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '25' order by EndTime desc limit 1)
                                                else strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) end as finaltime
                                                FROM [VeritasInfo] WHERE Status='失敗' and VeritasInfo.RecordDateTime > finaltime and  VeritasInfo.EndTime >=strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) 
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=25 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime))group by PlanName;";
                            var count = mConn.Query<Output>(sql, setting).ToList();
                            // One Detail slot per plan group, filled in order by Anum.
                            result.AlarmDetail = CommonActionControl.InitializeArray<Detail>(count.Count);
                            int Anum = 0;
                            foreach(Output item2 in count)
                            {
                                Detail item = new Detail();
                                // A plan named Daily with 3 failures gives the name [Daily(3)].
                                item.Name += "[" + item2.AlarmName + "(" + item2.AlarmCount.ToString() + ")]";
                                item.AlarmValue = item2.AlarmCount;

                                result.AlarmDetail[Anum] = item;
                                Anum++;

                            }
                        }
                        mConn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Stores one data replicator log row in SynologyDataReplicatorInfo, pruning rows older
        /// than 356 days in the same transaction.
        /// </summary>
        public void InsertData(DataReplicatorInfoClass info)
        {
            lock (syncer)
            {
                using (var mConn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        mConn.Open();
                        SQLiteTransaction mTransaction = mConn.BeginTransaction();
                        mConn.Execute("DELETE FROM SynologyDataReplicatorInfo WHERE RecordDateTime <= date('now', '-356 day');", null, mTransaction);

                        // EndTime alone identifies a duplicate here, so a second run ending at the
                        // same time is not stored.
                        string sql = @"INSERT INTO SynologyDataReplicatorInfo(StartTime, EndTime, Status, Message, RecordDateTime)
                                            SELECT @StartTime,@EndTime, @Status,@Message,@RecordDateTime
                                            WHERE NOT EXISTS(SELECT EndTime FROM SynologyDataReplicatorInfo WHERE EndTime=@EndTime)";

                        mConn.Execute(sql, info, mTransaction);

                        mTransaction.Commit();
                        mConn.Close();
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
