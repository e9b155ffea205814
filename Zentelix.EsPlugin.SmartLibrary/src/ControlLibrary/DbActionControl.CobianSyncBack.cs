/*
 * Stores monitoring records in a SQLite database and evaluates backup-failure alarms from them.
 * Every method takes the shared syncer lock and opens its own connection from _conn. The write
 * methods run in one transaction that first deletes old or stale rows and then writes, so the
 * prune and the write are kept or dropped together. The two check methods follow the same pattern.
 * They read the last alarm time from AlarmRecords and return an empty output until a full alarm
 * cycle has passed. Otherwise they count failure rows since the last alarm's EndTime, pick a
 * warning level from setting.Conditions and build one detail entry per plan.
 */
using System;
using System.Linq;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Dapper;
using System.Data.SQLite;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        #region Public Methods

        #region 插入

        #region Windows UpdateInfo

        /// <summary>
        /// Save Windows UpdateInfo data
        /// </summary>
        /// <param name="info"></param>
        public void InsertData(WindowsUpdateInfoClass info)
        {
            // Serializes this method with every other method here that locks the same syncer
            // object, so writes and alarm checks never interleave.
            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        // The delete and all inserts share this transaction; if anything throws
                        // before Commit, disposing the connection drops the uncommitted delete as
                        // well.
                        var trans = conn.BeginTransaction();
                        // Clears the whole table, so it only ever holds the latest snapshot; an
                        // info with no Records leaves it empty.
                        var sqlDelete = "DELETE FROM WindowsUpdateInfo;";
                        conn.Execute(sqlDelete, null, trans);
                        var sqlInsert =
                            @"INSERT INTO WindowsUpdateInfo(DeviceName,UpdateName,Description,RealseTime,Size,RecordDateTime)
                                             Values(@ComputerName, @UpdateName, @Description, @RealseTime, @Size, @RecordDateTime)";
                        // Each row takes its own fields from the record, but RecordDateTime comes
                        // from the enclosing info, so all rows of one call share it; ComputerName
                        // is written to the DeviceName column.
                        foreach (var item in info.Records)
                        {
                            conn.Execute(sqlInsert,
                                new
                                {
                                    item.ComputerName,
                                    item.UpdateName,
                                    item.Description,
                                    item.RealseTime,
                                    item.Size,
                                    info.RecordDateTime
                                },
                                trans);
                        }

                        trans.Commit();
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        // Rethrows to the caller; Commit was not reached, so nothing from this
                        // call is kept.
                        throw ex;
                    }
                }
            }
        }

        #endregion Windows UpdateInfo

        #region Backup syncBack相關

        /// <summary>
        /// save sync back info
        /// </summary>
        /// <param name="info"></param>
        public void InsertData(SyncBackInfoClass info)
        {
            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        var trans = conn.BeginTransaction();
                        // date('now', '-356 day') yields a 'YYYY-MM-DD' text, so rows whose
                        // RecordDateTime sorts at or before that day are pruned before the insert.
                        string sqlDelete = "DELETE FROM SyncBackInfo WHERE RecordDateTime <= date('now', '-356 day');";
                        conn.Execute(sqlDelete, null, trans);
                        // INSERT ... SELECT ... WHERE NOT EXISTS skips the row when one with the
                        // same PlanName, Message and StartTime already exists, so resubmitting the
                        // same result adds nothing. Dapper binds the @ names to info's properties.
                        string sql =
                            @"INSERT INTO SyncBackInfo(PlanName, Status, SpendTime, RecordDateTime, Destination, StartTime, EndTime, Source,SizeMB,Message)
                                        SELECT @PlanName, @Status, @SpendTime, @RecordDateTime, @Destination, @StartTime, @EndTime, @Source,@SizeMB,@Message
                                        WHERE NOT EXISTS(SELECT Message FROM SyncBackInfo WHERE PlanName=@PlanName AND Message = @Message AND StartTime=@StartTime)";
                        conn.Execute(sql, info, trans);
                        trans.Commit();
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

        #region NakivoInfo

        public void InsertData(NakivoInfoClass info)
        {
            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        var trans = conn.BeginTransaction();
                        // Same prune rule as for SyncBackInfo, keyed on jobStartDate here.
                        string sqlDelete = "DELETE FROM NakivoInfo WHERE jobStartDate <= date('now', '-356 day');";
                        conn.Execute(sqlDelete, null, trans);
                        // Status is always written as 'OK'. Duplicates are skipped when
                        // jobStartDate, EndDateTime, path and Source all match. The @...1
                        // parameter names must exist as properties on NakivoInfoClass for Dapper
                        // to bind them.
                        string sql =
                            @"INSERT INTO NakivoInfo(jobStartDate,EndDateTime,path,Source,Status,RecordDateTime)
                                   SELECT  @jobStartDate1,@EndDateTime1,@path1,@Source1,'OK',@RecordDateTime WHERE NOT EXISTS(SELECT Source FROM NakivoInfo WHERE  jobStartDate=@jobStartDate1 AND EndDateTime=@EndDateTime1 AND path=@path1 AND Source=@Source1)";
                        conn.Execute(sql, info, trans);
                        trans.Commit();
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        public void UpdateData(NakivoInfoClass info1)
        {
            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        var trans = conn.BeginTransaction();
                        // The update prunes old rows first, just like the insert.
                        string sqlDelete = "DELETE FROM NakivoInfo WHERE jobStartDate <= date('now', '-356 day');";
                        conn.Execute(sqlDelete, null, trans);
                        // Marks the row whose jobStartDate equals ErrorTime1, so the error time
                        // must match the job's start value exactly; if no row matches, nothing
                        // changes and no error is raised.
                        string sql =
                            @"Update NakivoInfo Set ErrorTime =@ErrorTime1,Status=@Status1,Title=@Title1,Description=@Description1 WHERE  jobStartDate=@ErrorTime1";
                        conn.Execute(sql, info1, trans);
                        trans.Commit();
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        #endregion NakivoInfo

        #endregion 插入

        #region 查詢

        #region Private

        #region CheckCobian

        /// <summary>
        /// Evaluates the failure alarm for CobianInfo rows under DeviceNo 22. It returns a blank
        /// Output when the alarm cycle has not elapsed. As a side effect it overwrites
        /// setting.RecordTime and setting.AlarmTime.
        /// </summary>
        private Cloud.Output CheckCobian(Item alarmItem, Cloud.Setting setting)
        {
            var output = new Cloud.Output();

            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        // Latest alarm time already recorded for this device and alarm number;
                        // FirstOrDefault gives DateTime.MinValue when there is none.
                        string sql =
                            "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 22 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        var lastAlarmDateTime = conn.Query<DateTime>(sql,
                            new { setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();
                        // With no earlier alarm, the last alarm is treated as one cycle ago, so
                        // the time gate below passes at once.
                        if (lastAlarmDateTime == DateTime.MinValue) lastAlarmDateTime =
                            DateTime.Now.AddMinutes(-setting.AlarmCycle);
                        // Compares minute-truncated timestamps as yyyyMMddHHmm numbers. Example:
                        // last alarm 10:00 with AlarmCycle 30 passes from 10:30 onward. Now must
                        // also be at or after GetInitDateTime for the cycle.
                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >=
                            decimal.Parse(lastAlarmDateTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) &&
                            DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            sql =
                                "SELECT RecordDateTime FROM CobianInfo Where Status='error' ORDER BY RecordDateTime Desc LIMIT 1;";
                            var recordDateTime = conn.Query<DateTime>(sql, setting).FirstOrDefault();
                            var limitTime = DateTime.Now.AddMinutes(-setting.AlarmCycle * 2);
                            // A missing error row, or one older than two cycles, is replaced by
                            // now. Example: cycle 30, now 12:00, latest error 10:50 is before
                            // 11:00, so now is used.
                            if (recordDateTime == DateTime.MinValue || recordDateTime < limitTime)
                                recordDateTime = DateTime.Now;
                            // RecordTime becomes that time minus one cycle and 5 seconds;
                            // AlarmTime is bound as @AlarmTime in the queries below.
                            setting.RecordTime = recordDateTime.AddMinutes(-setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = lastAlarmDateTime;
                            #region switch sql條件

                            // Only BackupFailureWarning assigns an alarm query in this switch.
                            switch (alarmItem)
                            {
                                case Item.BackupFailureWarning:
                                    // finaltime is the newest EndTime of alarm 5 for device 22
                                    // when it is non-empty. When no such alarm exists, the
                                    // subquery yields NULL, the comparison is not true, and
                                    // yesterday 00:00 local time is used. The query counts error
                                    // rows recorded after finaltime that finished after yesterday
                                    // midnight. The last condition holds when @AlarmTime is not
                                    // earlier than the newest alarm-5 RecordTime; IFNULL makes it
                                    // true when there is none.
                                    sql = @"SELECT case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '22' order by EndTime desc limit 1) !='' 
                                                       then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '22' order by EndTime desc limit 1)
                                                       else strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) end as finaltime,
                                                       COUNT(Status='error') AS AlarmCount,COUNT(Status='error') AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime
                                                FROM [CobianInfo] WHERE Status='error' and CobianInfo.RecordDateTime > finaltime and  FinishTime>strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime'))
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=22 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                                    break;
                            }

                            #endregion
                            // An aggregate without GROUP BY always returns one row in SQLite, so
                            // output is non-null here, with AlarmCount 0 when nothing matched.
                            output = conn.Query<Cloud.Output>(sql, setting).FirstOrDefault();
                            if (output.AlarmCount > 0)
                            {
                                // Picks the highest threshold not above AlarmValue and falls back
                                // to the lowest threshold. Example: thresholds 2 and 5 give 2 for
                                // a value of 3 and 5 for a value of 7; a value of 1 falls back to
                                // 2. Conditions must hold at least one entry, or tmp is null.
                                var tmp = setting.Conditions.Where(x => (double)output.AlarmValue >= x.AbnormalValue)
                                    .OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (tmp == null) tmp = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();
                                output.AlarmLevel = tmp.WarningLevel;
                                output.AlarmLimit = (decimal)tmp.AbnormalValue;
                            }

                            #region 異常詳細資料
                            // Per-plan breakdown using the same filters as the summary, grouped by
                            // PlanName, with AlarmCount holding each plan's row count.
                            sql = @"SELECT PlanName as AlarmName,count(*) as Alarmcount, 
                                                case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '22' order by EndTime desc limit 1) !=''
                                                then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '22' order by EndTime desc limit 1)
                                                else strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) end as finaltime
                                                FROM [CobianInfo] WHERE Status='error' and CobianInfo.RecordDateTime > finaltime and  FinishTime >=strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) 
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=22 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime))group by PlanName;";
                            var detail = conn.Query<Cloud.Output>(sql, setting).ToList();
                            // One Detail slot per plan group; zero groups give an empty array.
                            output.AlarmDetail = CommonActionControl.InitializeArray<Record.Detail>(detail.Count);
                            for (int i = 0; i < detail.Count; i++)
                            {
                                var obj1 = new Record.Detail();
                                // Rows with an empty PlanName get a fixed label plus the count;
                                // the others are shown as "[name(count)]". AlarmValue carries the
                                // count.
                                if (detail[i].AlarmName == "") obj1.Name += "[僅紀錄錯誤(" + detail[i].AlarmCount.ToString() + ")]";
                                else obj1.Name += "[" + detail[i].AlarmName + "("+ detail[i].AlarmCount.ToString()+")]";
                                obj1.AlarmValue = (decimal) detail[i].AlarmCount;
                                output.AlarmDetail[i] = obj1;
                            }
                            #endregion
                         
                        }

                        // When the time gate failed, no query beyond the first ran and the blank
                        // Output created at the start is returned.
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

        #endregion CheckCobian

        #region CheckSyncBack

        /// <summary>
        /// Same flow as the Cobian check, but for SyncBackInfo rows under DeviceNo 23. Failure
        /// appears under either of two Status texts, 'Failure' or '失敗'.
        /// </summary>
        private Cloud.Output CheckSyncBack(Item alarmItem, Cloud.Setting setting)
        {
            var output = new Cloud.Output();
            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        string sql =
                            "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 23 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        var lastAlarmDateTime = conn.Query<DateTime>(sql,
                            new { setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();
                        if (lastAlarmDateTime == DateTime.MinValue) lastAlarmDateTime =
                            DateTime.Now.AddMinutes(-setting.AlarmCycle);
                        if (decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >=
                            decimal.Parse(lastAlarmDateTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) &&
                            DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            sql =
                                "SELECT RecordDateTime FROM SyncBackInfo Where Status='失敗' OR Status='Failure' ORDER BY RecordDateTime Desc LIMIT 1;";
                            var recordDateTime = conn.Query<DateTime>(sql, setting).FirstOrDefault();
                            var limitTime = DateTime.Now.AddMinutes(-setting.AlarmCycle * 2);
                            if (recordDateTime == DateTime.MinValue || recordDateTime < limitTime)
                                recordDateTime = DateTime.Now;
                            setting.RecordTime = recordDateTime.AddMinutes(-setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = lastAlarmDateTime;

                            #region switch 條件

                            switch (alarmItem)
                            {
                                case Item.BackupFailureWarning:
                                    // Unlike the Cobian query, this one bounds rows by EndTime >=
                                    // finaltime instead of a fixed yesterday-midnight FinishTime.
                                    // It applies the same last-alarm and IFNULL rule, keyed on
                                    // DeviceNo 23.
                                    sql = @"SELECT case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '23' order by EndTime desc limit 1) !='' 
                                                       then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '23' order by EndTime desc limit 1)
                                                       else strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) end as finaltime,
                                                       COUNT(Status='Failure' OR status ='失敗') AS AlarmCount,COUNT(Status='Failure' OR status ='失敗') AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime
                                                FROM [SyncBackInfo] WHERE (Status='Failure' OR status ='失敗') and SyncBackInfo.RecordDateTime > finaltime and SyncBackInfo.EndTime >=finaltime
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=23 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                                    break;
                            }

                            #endregion

                            // One aggregate row is always returned; the level lookup below only
                            // runs when at least one failure was counted.
                            output = conn.Query<Cloud.Output>(sql, setting).FirstOrDefault();
                            if (output.AlarmCount > 0)
                            {
                                var tmp = setting.Conditions.Where(x => (double)output.AlarmValue >= x.AbnormalValue)
                                    .OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (tmp == null) tmp = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();
                                output.AlarmLevel = tmp.WarningLevel;
                                output.AlarmLimit = (decimal)tmp.AbnormalValue;
                            }

                            #region 異常細節資料
                            // Requires EndTime strictly after finaltime, where the summary uses
                            // >=, so a row whose EndTime equals finaltime counts in the summary
                            // but not here. The fallback finaltime here includes seconds.
                            sql = @"SELECT PlanName as AlarmName,count(*) as Alarmcount, 
                                            case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '23' order by EndTime desc limit 1) !=''
                                            then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '23' order by EndTime desc limit 1)
                                            else strftime('%Y-%m-%d 00:00:00',datetime('now','-1 day','localtime')) end as finaltime
                                            FROM [SyncBackInfo] WHERE (Status='Failure' OR status ='失敗') and SyncBackInfo.RecordDateTime > finaltime and SyncBackInfo.EndTime >finaltime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=23 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime))group by PlanName;";
                            var detail = conn.Query<Cloud.Output>(sql, setting).ToList();
                            output.AlarmDetail = CommonActionControl.InitializeArray<Record.Detail>(detail.Count);
                            for (int i = 0; i < detail.Count; i++)
                            {
                                var obj1 = new Record.Detail();
                                // Every plan is labelled "[name(count)]"; there is no separate
                                // label for an empty PlanName here.
                                obj1.Name += "[" + detail[i].AlarmName + "(" + detail[i].AlarmCount.ToString() + ")]";
                                obj1.AlarmValue = (decimal)detail[i].AlarmCount;
                                output.AlarmDetail[i] = obj1;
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

            // Returns either the evaluated alarm with its detail list or the blank Output when the
            // cycle had not yet elapsed.
            return output;
        }

        #endregion CheckSyncBack

        #endregion

        #endregion

        #endregion Public Methods
    }
}
