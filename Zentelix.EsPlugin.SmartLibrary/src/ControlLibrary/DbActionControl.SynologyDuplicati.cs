/*
 * Records backup-job results in SQLite and turns recent failures into cloud alarm outputs. The two
 * InsertData overloads trim old rows and add a result only if it is not already stored.
 * CheckSynology and CheckDuplicati run the alarm side: first a throttle based on the last
 * AlarmRecords entry, then failure counts since the last backup-failure alarm, then a warning
 * level picked from the setting's thresholds. Every method opens its own connection inside a lock
 * on the shared static syncer, so database work in this part of the class runs one call at a time
 * across all instances.
 */
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using AlarmCloud = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Cloud;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup.Synology;
using System;
using System.Data.SQLite;
using System.Linq;
namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        /// <summary>
        /// Static, so one lock covers every DbActionControl instance, not just the current one.
        /// </summary>
        private static object syncer = new object( );
        /// <summary>
        /// Takes the table to scan from item and the device number from itemNo. It returns an empty
        /// Output when the alarm cycle has not yet elapsed, and a filled one otherwise.
        /// </summary>
        private AlarmCloud.Output CheckSynology(Item alarmItem, AlarmCloud.Setting setting, string item, string itemNo)
        {
            var result = new AlarmCloud.Output( );

            lock ( DbActionControl.syncer )
            {
                using ( var connection = new SQLiteConnection(this._conn) )
                {
                    try
                    {
                        connection.Open( );

                        // Takes the newest alarm time stored for this device, item number and
                        // alarm kind. It is the starting point for the throttle below.
                        var query = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = @ItemNo AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        var recordTime = connection.Query<DateTime>(query, new
                        {
                            DeviceID = setting.DeviceID,
                            ItemNo = itemNo,
                            AlarmNo = (int)alarmItem
                        }).FirstOrDefault( );

                        // If no alarm has been recorded, the last one is taken to be exactly one
                        // cycle ago, so the throttle passes on the first run.
                        if ( recordTime == DateTime.MinValue ) recordTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        // Compares both times as yyyyMMddHHmm numbers, so seconds are ignored.
                        // With AlarmCycle 30 and a last record at 10:00, the check fails at 10:29
                        // and passes from 10:30. GetInitDateTime must also be at or before now.
                        if ( decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(recordTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) &&
                             DateTime.Now >= GetInitDateTime(setting.AlarmCycle) )
                        {
                            // item is spliced into the SQL as a table name, so it must name an
                            // existing table that has RecordDateTime and Status columns.
                            query = "SELECT RecordDateTime FROM " + item + " Where Status='失敗' ORDER BY RecordDateTime Desc LIMIT 1;";
                            var maxTime = connection.Query<DateTime>(query, setting).FirstOrDefault( );

                            // Two cycles back is the cut-off for a failure that still counts as
                            // recent.
                            var deviationTime = DateTime.Now.AddMinutes(( 0 - setting.AlarmCycle ) * 2);
                            // Example with AlarmCycle 30: a failure 20 minutes old is kept, but
                            // one 90 minutes old, or none at all, is replaced by now.
                            if ( maxTime == DateTime.MinValue || maxTime < deviationTime ) maxTime = DateTime.Now;
                            // Puts RecordTime one cycle plus five seconds before the chosen time,
                            // e.g. 10:00:00 becomes 09:29:55.
                            setting.RecordTime = maxTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            // The last alarm time is passed on to the queries as @AlarmTime.
                            setting.AlarmTime = recordTime;

                            // Binds the setting's properties as named parameters and adds @ItemNo,
                            // which the Dapper anonymous object above could not reuse.
                            var parameters = new DynamicParameters(setting);
                            parameters.Add("ItemNo", itemNo);

                            if ( alarmItem == Item.BackupFailureWarning )
                            {
                                // finaltime is the latest EndTime of alarm 5 for this device if it
                                // is non-empty, otherwise local midnight yesterday. The query
                                // aggregates the failure rows recorded after finaltime whose
                                // EndTime is after midnight yesterday. The last AND lets rows
                                // through only when @AlarmTime is at or after the newest alarm-5
                                // RecordTime; with no such record, IFNULL compares @AlarmTime with
                                // itself.
                                query = @"SELECT case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = @ItemNo order by EndTime desc limit 1) !='' 
                                                       then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = @ItemNo order by EndTime desc limit 1)
                                                       else strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) end as finaltime,
                                                       COUNT(Status='失敗') AS AlarmCount,COUNT(Status='失敗') AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime
                                                FROM [" + item + @"] WHERE Status='失敗' and " + item + @".RecordDateTime > finaltime and  " + item + @".EndTime>strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime'))
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=@ItemNo ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            result = connection.Query<AlarmCloud.Output>(query, parameters).FirstOrDefault( );
                            // Sets a level only when at least one failure was counted.
                            if ( result.AlarmCount > 0 )
                            {
                                // Picks the highest threshold that AlarmValue reaches; if it
                                // reaches none, the lowest threshold is used. With thresholds 1
                                // and 3, a value of 2 gives 1, 5 gives 3, and with thresholds 2
                                // and 5 a value of 1 gives 2.
                                var iter = setting.Conditions.Where(x => (double)result.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault( );
                                if ( iter == null ) iter = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault( );
                                result.AlarmLevel = iter.WarningLevel;
                                result.AlarmLimit = (decimal)iter.AbnormalValue;
                            }
                            // Same filters as the summary query, but only the count is kept. With
                            // no GROUP BY the aggregate yields a single row, so the detail array
                            // has one entry.
                            query = @"SELECT count(*) as Alarmcount, 
                                                case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = @ItemNo order by EndTime desc limit 1) !=''
                                                then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = @ItemNo order by EndTime desc limit 1)
                                                else strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) end as finaltime
                                                FROM [" + item + @"] WHERE Status='失敗' and " + item + @".RecordDateTime > finaltime and  " + item + @".EndTime >=strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) 
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=@ItemNo ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            var dt = connection.Query<AlarmCloud.Output>(query, parameters).ToList( );
                            // The array is sized from the row count so that each row fills one
                            // slot by index.
                            result.AlarmDetail = CommonActionControl.InitializeArray<Detail>(dt.Count);
                            var index = 0;
                            foreach ( var d in dt )
                            {
                                var tmp = new Detail( );
                                tmp.AlarmValue = d.AlarmCount;
                                result.AlarmDetail[index] = tmp;
                                index++;
                            }
                        }
                        connection.Close( );
                    }
                    catch ( Exception ex )
                    {
                        throw ex;
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// item is the target table name, spliced into both statements.
        /// </summary>
        public void InsertData(CloudStationInfoClass info, string item)
        {
            lock ( DbActionControl.syncer )
            {
                using ( var connection = new SQLiteConnection(this._conn) )
                {
                    try
                    {
                        connection.Open( );
                        // The purge and the insert run in one transaction, so a failure in either
                        // commits neither.
                        var transaction = connection.BeginTransaction( );

                        // Removes rows whose RecordDateTime is 356 or more days back, before each
                        // new insert, to keep the table bounded.
                        connection.Execute("DELETE FROM " + item + " WHERE RecordDateTime <= date('now', '-356 day');", null, transaction);
                        // INSERT…SELECT…WHERE NOT EXISTS skips a record whose CreateTime, EndTime
                        // and Status are already stored, so the same job result can be polled and
                        // passed in again without making a duplicate row.
                        var sql = @"INSERT INTO " + item + @"(CreateTime,Status,Source,Destination,EndTime,RecordDateTime) SELECT @CreateTime,@Status,@Source,@Destination,@EndTime,@RecordDateTime 
                                       WHERE NOT EXISTS(SELECT EndTime FROM " + item + " WHERE CreateTime = @CreateTime AND EndTime=@EndTime AND Status=@Status )";
                        // Dapper maps the @ names to properties of info with the same names.
                        connection.Execute(sql, info, transaction);

                        transaction.Commit( );
                        connection.Close( );
                    }
                    catch ( Exception ex )
                    {
                        throw ex;
                    }
                }
            }
        }
        /// <summary>
        /// Stores one Duplicati run in DuplicatiInfo, the fixed table that CheckDuplicati reads.
        /// </summary>
        public void InsertData(DuplicatiInfoClass info)
        {
            lock ( DbActionControl.syncer )
            {
                using ( var connection = new SQLiteConnection(this._conn) )
                {
                    try
                    {
                        connection.Open( );
                        var transaction = connection.BeginTransaction( );

                        // Same 356-day purge as the other overload, inside the same transaction as
                        // the insert.
                        connection.Execute("DELETE FROM DuplicatiInfo WHERE RecordDateTime <= date('now', '-356 day');", null, transaction);
                        // A run is treated as a duplicate when its PlanID and StartTime match an
                        // existing row, and is then skipped.
                        var sql = @"INSERT INTO DuplicatiInfo(PlanID, PlanName,StartTime,EndTime,
                                         SpendTime,Source,Destination,Status,Message,
                                         Version,RecordDateTime)
                                         SELECT @PlanID,@PlanName,@StartTime,@EndTime,@SpendTime,@Source,
                                         @Destination,@Status,@Message,@Version,@RecordDateTime
                                       WHERE NOT EXISTS(SELECT PlanID FROM DuplicatiInfo WHERE PlanID=@PlanID and StartTime=@StartTime)";
                        connection.Execute(sql, info, transaction);
                        transaction.Commit( );
                        connection.Close( );
                    }
                    catch ( Exception ex )
                    {
                        throw ex;
                    }
                }
            }
        }
        /// <summary>
        /// Works like CheckSynology but always reads DuplicatiInfo, uses device number 29, and
        /// treats Status 'error' as a failure.
        /// </summary>
        private AlarmCloud.Output CheckDuplicati(Item alarmItem, AlarmCloud.Setting setting)
        {
            var result = new AlarmCloud.Output( );

            lock ( DbActionControl.syncer )
            {
                using ( var connection = new SQLiteConnection(this._conn) )
                {
                    try
                    {
                        connection.Open( );

                        // The device number is written into the SQL as 29, so only Duplicati alarm
                        // history is matched.
                        var query = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 29 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        var recordTime = connection.Query<DateTime>(query, new
                        {
                            DeviceID = setting.DeviceID,
                            AlarmNo = (int)alarmItem
                        }).FirstOrDefault( );

                        if ( recordTime == DateTime.MinValue ) recordTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        // Same minute-level throttle and GetInitDateTime check as in
                        // CheckSynology.
                        if ( decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(recordTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) &&
                             DateTime.Now >= GetInitDateTime(setting.AlarmCycle) )
                        {

                            query = "SELECT RecordDateTime FROM DuplicatiInfo Where Status='error' ORDER BY RecordDateTime Desc LIMIT 1;";
                            var maxTime = connection.Query<DateTime>(query, setting).FirstOrDefault( );

                            var deviationTime = DateTime.Now.AddMinutes(( 0 - setting.AlarmCycle ) * 2);
                            // A missing failure, or one older than two cycles, falls back to now.
                            if ( maxTime == DateTime.MinValue || maxTime < deviationTime ) maxTime = DateTime.Now;
                            setting.RecordTime = maxTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = recordTime;

                            if ( alarmItem == Item.BackupFailureWarning )
                            {
                                // The same finaltime and @AlarmTime filters as the Synology query,
                                // with device 29 and status 'error'.
                                query = @"SELECT case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '29' order by EndTime desc limit 1) !='' 
                                                       then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '29' order by EndTime desc limit 1)
                                                       else strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) end as finaltime,
                                                       COUNT(Status='error') AS AlarmCount,COUNT(Status='error') AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime
                                                FROM [DuplicatiInfo] WHERE Status='error' and DuplicatiInfo.RecordDateTime > finaltime and  DuplicatiInfo.EndTime>strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime'))
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=29 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";

                            }

                            // The setting object alone provides @AlarmTime and the other
                            // parameters, because this query has no @ItemNo.
                            result = connection.Query<AlarmCloud.Output>(query, setting).FirstOrDefault( );
                            if ( result.AlarmCount > 0 )
                            {
                                // Same threshold choice as in CheckSynology: the highest threshold
                                // reached, otherwise the lowest.
                                var iter = setting.Conditions.Where(x => (double)result.AlarmValue >= x.AbnormalValue).OrderByDescending(x => x.AbnormalValue).FirstOrDefault( );
                                if ( iter == null ) iter = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault( );
                                result.AlarmLevel = iter.WarningLevel;
                                result.AlarmLimit = (decimal)iter.AbnormalValue;
                            }
                            // Groups the failures by PlanName, so each failing plan returns its
                            // own row and count.
                            query = @"SELECT PlanName as AlarmName,count(*) as Alarmcount, 
                                                case when (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '29' order by EndTime desc limit 1) !=''
                                                then (SELECT EndTime from AlarmRecords where AlarmNo='5' and DeviceNo = '29' order by EndTime desc limit 1)
                                                else strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) end as finaltime
                                                FROM [DuplicatiInfo] WHERE Status='error' and DuplicatiInfo.RecordDateTime > finaltime and  DuplicatiInfo.EndTime >=strftime('%Y-%m-%d 00:00',datetime('now','-1 day','localtime')) 
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=29 ORDER BY RecordTime Desc LIMIT 1), @AlarmTime))group by PlanName;";
                            var dt = connection.Query<AlarmCloud.Output>(query, setting).ToList( );
                            result.AlarmDetail = CommonActionControl.InitializeArray<Detail>(dt.Count);
                            var index = 0;
                            foreach ( var d in dt )
                            {
                                var tmp = new Detail( );
                                // Appends text such as "[Nightly(2)]" to tmp.Name, so any starting
                                // value Detail gives Name comes first.
                                tmp.Name = tmp.Name + "[" + d.AlarmName + "(" + d.AlarmCount.ToString( ) + ")]";
                                tmp.AlarmValue = d.AlarmCount;
                                result.AlarmDetail[index] = tmp;
                                index++;
                            }
                        }
                        connection.Close( );
                    }
                    catch ( Exception ex )
                    {
                        throw ex;
                    }
                }
            }

            return result;
        }
    }
}
