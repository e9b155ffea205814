/*
 * Stores backup and Windows event records in a local SQLite database and derives backup alarms
 * from them. Each insert opens its own connection, deletes rows older than 356 days in the target
 * table and inserts the new data in the same transaction. The insert only adds a row when no row
 * with the same identifying columns exists. CheckAcronis reads the last alarm time from
 * AlarmRecords to decide whether a new check is due, then runs item-specific aggregate queries
 * over AcronisInfo. It maps the resulting value onto the configured warning levels. Every method
 * holds the shared syncer lock, so calls on one instance run one at a time.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        /// <summary>
        /// 插入Acronis數據
        /// </summary>
        /// <param name="info"></param>
        public void InsertData(AcronisInfoClass info)
        {
            // Holding syncer for the whole connection lifetime keeps this purge and insert from
            // interleaving with the other locked methods on this instance.
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        // The purge and the insert share this transaction, so both take effect
                        // together or, if an exception occurs before Commit, neither does.
                        SQLiteTransaction trans = conn.BeginTransaction();

                        conn.Execute("DELETE FROM AcronisInfo WHERE RecordDateTime <= date('now', '-356 day');", transaction: trans);
                        // INSERT ... SELECT ... WHERE NOT EXISTS makes a repeated ActivityID a
                        // no-op instead of a second row, so re-reading the same activity is
                        // harmless.
                        string strSQL = @"INSERT INTO AcronisInfo(PlanID, ActivityID,DeviceIP,DeviceName,
                                         ScheduleTime,StartTime,FinishTime,SpendTime,DataSize,
                                         Source,Destination,ProductVersion,Expiration,Status,
                                         Message,RecordDateTime,PlanName,Run_Mode,MaintenanceExpiration)
                                         SELECT @PlanID,@ActivityID,@DeviceIP,@DeviceName,@ScheduleTime,@StartTime,
                                         @FinishTime,@SpendTime,@DataSize,@Source,@Destination,
                                         @ProductVersion,@Expiration,@Status,@Message,@RecordDateTime,@PlanName,@Run_Mode,@MaintenanceExpiration
                                       WHERE NOT EXISTS(SELECT ActivityID FROM AcronisInfo WHERE ActivityID = @ActivityID)";

                        conn.Execute(strSQL, info, transaction: trans);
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

        /// <summary>
        /// 檢查Acronis告警
        /// </summary>
        /// <param name="alarmItem"></param>
        /// <param name="setting"></param>
        /// <returns></returns>
        private ClassLibrary.AlarmInfoClass.Cloud.Output CheckAcronis(Item alarmItem, ClassLibrary.AlarmInfoClass.Cloud.Setting setting)
        {
            // Starts as an empty Output, which is what the caller gets back when the check is not
            // yet due.
            ClassLibrary.AlarmInfoClass.Cloud.Output result = new ClassLibrary.AlarmInfoClass.Cloud.Output();
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        string Expiration = "Expiration";
                        // Finds when this alarm item last fired for this device; FirstOrDefault
                        // yields DateTime.MinValue when there is no such record.
                        string strSQL = @"SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 21 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        DateTime currDateTime = conn.Query<DateTime>(strSQL, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();
                        // With no previous alarm, pretending one fired a full cycle ago makes the
                        // check due immediately.
                        if (currDateTime == DateTime.MinValue)
                            currDateTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        // Both times are formatted as yyyyMMddHHmm numbers, so the comparison
                        // below works to the minute and ignores seconds; for example, a last alarm
                        // at 10:00 with a 60-minute cycle gives setTime 11:00, and the check runs
                        // from 11:00 on.
                        decimal nowTime = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm"));
                        decimal setTime = decimal.Parse(currDateTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm"));
                        DateTime startTime = DateTime.Now;
                        DateTime endTime = GetInitDateTime(setting.AlarmCycle);

                        // The check runs only when a full AlarmCycle has passed since the last
                        // alarm and the current time has reached the value from GetInitDateTime.
                        if (nowTime >= setTime && startTime >= endTime)
                        {
                            if (alarmItem == Item.BackupFailureWarning)
                            {
                                strSQL = @"SELECT RecordDateTime FROM AcronisInfo Where Status='error' ORDER BY RecordDateTime Desc LIMIT 1;";
                            }

                            if (alarmItem == Item.ContractExpiredWarning)
                            {
                                strSQL = @"SELECT RecordDateTime FROM AcronisInfo ORDER BY RecordDateTime Desc LIMIT 1;";
                            }
                            // Runs whichever latest-record query was chosen above for this alarm
                            // item, with setting supplying the parameters.
                            DateTime recordTime = conn.Query<DateTime>(strSQL, setting).FirstOrDefault();
                            DateTime timeLimit = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);
                            // A missing record or one older than two cycles is replaced by now;
                            // for example, with a 30-minute cycle, anything older than 60 minutes
                            // is treated as now.
                            if (recordTime == DateTime.MinValue || recordTime < timeLimit)
                            {
                                recordTime = DateTime.Now;
                            }
                            // RecordTime becomes one cycle plus five seconds before the chosen
                            // record time, and AlarmTime is the last alarm time that the queries
                            // below bind as @AlarmTime.
                            setting.RecordTime = recordTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = currDateTime;
                            if (alarmItem == Item.BackupFailureWarning)
                            {
                                // finaltime is the latest EndTime of alarm 5 on device 21, or one
                                // day ago if that is empty. The query counts error rows finished
                                // after finaltime and within the last day, skipping the 'Deleting
                                // snapshot' plan. Because it aggregates without GROUP BY, it
                                // returns one row.
                                strSQL = @"SELECT case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '21' order by EndTime desc limit 1) !='' 
                                                       then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '21' order by EndTime desc limit 1)
                                                       else datetime('now','-1 day','localtime') end as finaltime,
                                                       COUNT(Status='error') AS AlarmCount,COUNT(Status='error') AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime
                                                FROM [AcronisInfo] WHERE Status='error' and AcronisInfo.FinishTime > finaltime and  FinishTime>datetime('now','-1 day','localtime') and PlanName!='Deleting snapshot'
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=21 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }
                            if (alarmItem == Item.ContractExpiredWarning)
                            {
                                // If any row with Expiration '0' finished in the last eight days,
                                // the expiry date is read from MaintenanceExpiration instead of
                                // Expiration.
                                Object IsMax = conn.Query("select status from AcronisInfo where Expiration='0' and FinishTime> datetime('now','-8 day','localtime') order by StartTime DESC")
                               .FirstOrDefault();
                                if (IsMax != null)
                                {
                                    Expiration = "MaintenanceExpiration";
                                }

                                // Expiration holds one of two fixed column names and is spliced
                                // into the SQL text. AlarmValue is the number of whole days from
                                // today's local date to that expiry date. Only values from 1 to 7
                                // count; for example, an expiry five days ahead gives AlarmValue
                                // 5.
                                strSQL = @"SELECT case when (SELECT RecordTime from AlarmRecords where AlarmNo='16' and DeviceNo = '21' order by EndTime desc limit 1) !='' 
                                                       then (SELECT RecordTime from AlarmRecords where AlarmNo='16' and DeviceNo = '21' order by EndTime desc limit 1)
                                                       else datetime('now','-1 day','localtime') end as finaltime,
                                                       COUNT(DISTINCT InfoID) AS AlarmCount,(julianday(strftime('%Y-%m-%d',datetime(" + Expiration + @")))-julianday(strftime('%Y-%m-%d',datetime('now','localtime')))) AS AlarmValue,MAX(FinishTime) AlarmStartTime,MAX(FinishTime) AlarmEndTime
                                                FROM [AcronisInfo]
                                                WHERE AlarmValue <= 7 AND AlarmValue > 0 AND FinishTime>=finaltime 
	                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=16 AND DeviceNo=21 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime)) LIMIT 1;";
                            }

                            result = conn.Query<ClassLibrary.AlarmInfoClass.Cloud.Output>(strSQL, setting).FirstOrDefault();
                            // A zero value means nothing to report, so the count is cleared and
                            // the detail and level steps below are skipped.
                            if (result.AlarmValue == 0) { result.AlarmCount = 0; }
                            // An expiry further away than AlarmLimit days is not an alarm; with a
                            // limit of 3 and an AlarmValue of 5, the count is cleared.
                            if (alarmItem == Item.ContractExpiredWarning && result.AlarmValue > setting.AlarmLimit) { result.AlarmCount = 0; }
                            if (result.AlarmCount > 0 && alarmItem == Item.BackupFailureWarning)
                            {
                                // Repeats the failure filters but groups by PlanName to give one
                                // row per failing plan. Dapper maps Alarmcount onto AlarmCount
                                // because its column matching ignores case.
                                strSQL = @"SELECT PlanName as AlarmName,count(*) as Alarmcount, 
                                                case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '21' order by EndTime desc limit 1) !=''
                                                then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '21' order by EndTime desc limit 1)
                                                else datetime('now','-1 day','localtime') end as finaltime
                                                FROM [AcronisInfo] WHERE Status='error' and AcronisInfo.FinishTime > finaltime and  FinishTime >=datetime('now','-1 day') and PlanName!='Deleting snapshot'
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=21 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime))group by PlanName;";

                                List<ClassLibrary.AlarmInfoClass.Cloud.Output> PlanValues = conn.Query<ClassLibrary.AlarmInfoClass.Cloud.Output>(strSQL, setting).ToList();
                                result.AlarmDetail = CommonActionControl.InitializeArray<Record.Detail>(PlanValues.Count);
                                int j = 0;
                                foreach (ClassLibrary.AlarmInfoClass.Cloud.Output info in PlanValues)
                                {
                                    Record.Detail CredentialsTemp = new Record.Detail();
                                    // Each detail name takes the form [plan(count)], and its value
                                    // is that plan's error count.
                                    CredentialsTemp.Name += "[" + info.AlarmName + "(" + info.AlarmCount + ")]";
                                    CredentialsTemp.AlarmValue = info.AlarmCount;
                                    result.AlarmDetail[j] = CredentialsTemp;
                                    j++;
                                }

                            }
                            if (result.AlarmCount > 0 && alarmItem == Item.ContractExpiredWarning)
                            {
                                // Returns the expiry text of the most recently started row that
                                // expires in 1 to 7 days. Query<string> reads the first column,
                                // which is the expiry value itself.
                                strSQL = @"SELECT " + Expiration + @",(julianday(strftime('%Y-%m-%d',datetime(" + Expiration + @")))-julianday(strftime('%Y-%m-%d',datetime('now','localtime'))))  as day FROM AcronisInfo WHERE day<=7 AND day>0 order by StartTime DESC LIMIT 1;";

                                List<string> PlanValues = conn.Query<string>(strSQL, setting).ToList();
                                // A one-slot array is enough because the query above returns at
                                // most one row.
                                result.AlarmDetail = CommonActionControl.InitializeArray<Record.Detail>(1);
                                int j = 0;
                                foreach (string info in PlanValues)
                                {
                                    Record.Detail CredentialsTemp = new Record.Detail();
                                    // The label names the software license when the Expiration
                                    // column is used, and the maintenance contract when
                                    // MaintenanceExpiration is used.
                                    if (Expiration == "Expiration")
                                        CredentialsTemp.Name = "[軟體授權]即將到期，到期日：[" + info + @"]";
                                    else
                                        CredentialsTemp.Name = "[維護合約]即將到期，到期日：[" + info + @"]";
                                    CredentialsTemp.AlarmValue = result.AlarmValue;
                                    result.AlarmDetail[j] = CredentialsTemp;
                                }
                            }
                            if (result.AlarmCount > 0)
                            {
                                // Picks the highest threshold that AlarmValue reaches. With
                                // thresholds 1, 3 and 5, a value of 4 selects 3. A value below
                                // every threshold falls back to the lowest, so 0.5 selects 1.
                                ClassLibrary.AlarmInfoClass.Cloud.Condition conditionItem = setting.Conditions.Where(x => (double)result.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault();
                                if (conditionItem == null) conditionItem = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();
                                result.AlarmLevel = conditionItem.WarningLevel;
                                result.AlarmLimit = (decimal)conditionItem.AbnormalValue;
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
            // The result holds zero counts unless the check was due and found matching rows.
            return result;
        }

        /// <summary>
        /// 插入window系統日誌
        /// </summary>
        /// <param name="targets"></param>
        public void InsertData(List<WindowsServerInfoClass> targets)
        {
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        SQLiteTransaction trans = conn.BeginTransaction();

                        // Rows whose Time is 356 or more days old are purged in the same
                        // transaction as the insert.
                        conn.Execute("DELETE FROM WindowsServerInfo WHERE Time <= date('now', '-356 day');", transaction: trans);
                        string strSQL = @"INSERT INTO WindowsServerInfo (IndexID,Computer,Ip,Time,InstanceID,EntryType,Source,Message) 
                                           SELECT @IndexID,@Computer,@Ip,@Time,@InstanceID,@EntryType,@Source,@Message 
                                           WHERE NOT EXISTS (SELECT IndexID FROM WindowsServerInfo WHERE IndexID =@IndexID
                                           )";

                        // Passing the list makes Dapper run the insert once per element. Each
                        // element is skipped if its IndexID is already stored, so a batch that
                        // overlaps earlier ones adds only the new entries.
                        conn.Execute(strSQL, targets, transaction: trans);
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

        /// <summary>
        /// 插入Cobians數據
        /// </summary>
        /// <param name="info"></param>
        public void InsertData(CobianInfoClass info)
        {
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        SQLiteTransaction trans = conn.BeginTransaction();

                        conn.Execute("DELETE FROM CobianInfo WHERE RecordDateTime <= date('now', '-356 day');", transaction: trans);
                        // A row counts as a duplicate when PlanName, Message and StartTime match
                        // and the stored Error starts with the new Error's text before its first
                        // carriage return. If @Error has no carriage return, that prefix is empty
                        // and any non-null Error matches.
                        string strSQL = @"INSERT INTO CobianInfo(PlanName, Error, Message,Status,SpendTime,RecordDateTime,Destination,StartTime,FinishTime,Task,Source)
                                        SELECT @PlanName, @Error, @Message,@Status,@SpendTime,@RecordDateTime,@Destination,@StartTime,@FinishTime,@Task,@Source
                                        WHERE NOT EXISTS(SELECT Error FROM CobianInfo WHERE (PlanName=@PlanName) AND (Message = @Message)  AND (StartTime=@StartTime)AND (Error like substr(@Error,0,instr(@Error,char(13))) || '%'))";

                        conn.Execute(strSQL, info, transaction: trans);
                        // Rows with neither StartTime nor PlanName are removed after every insert,
                        // within the same transaction.
                        conn.Execute(@"DELETE FROM CobianInfo WHERE StartTime IS null and PlanName IS null;", transaction: trans);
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
        /// <summary>
        /// 更新Cobians數據
        /// </summary>
        /// <param name="info"></param>
        public void UpdateData(CobianInfoClass info)
        {
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        SQLiteTransaction trans = conn.BeginTransaction();
                        // Sets FinishTime and appends @Error to the stored Error for rows with the
                        // same StartTime. Rows whose Error already contains the new error's first
                        // line are skipped, so a repeated error is appended only once. When @Error
                        // has no carriage return, the pattern becomes '%%', which matches any
                        // non-null Error, so those rows are not updated.
                        string strSQL = "Update CobianInfo Set FinishTime =@FinishTime,Error=(select Error from CobianInfo where StartTime=@StartTime)||@Error WHERE  StartTime=@StartTime AND (Error not like '%'||(substr(@Error,0,instr(@Error,'\r')))||'%')";

                        // The update runs in its own transaction and is committed only if it
                        // completes without an exception.
                        conn.Execute(strSQL, info, transaction: trans);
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
    }
}
