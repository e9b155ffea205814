/*
 * Stores monitoring data in a local SQLite database and decides when device alarms are due. The
 * database methods here each take the shared syncer lock, open a new connection from the _conn
 * string and dispose it when done, so calls are serialized. The two InsertData overloads first
 * delete rows older than 356 days, then write a Windows host snapshot (disks, drives with SMART
 * attributes, network flows) or a batch of Windows events inside one transaction. SelectData
 * routes an alarm check to a device-specific Check method, and CheckInit decides whether an alarm
 * cycle has elapsed and writes the record and alarm times back into the setting object.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Text;
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.EventLog;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        #region 組裝Conn字串
        public Dictionary<string, string> Settings;

        /// <summary>
        /// 取回字串
        /// </summary>
        private string _conn
        {
            get
            {
                // Builds the SQLite connection string from _dbFile on every read.
                // FailIfMissing=false lets SQLite create the file if it does not exist,
                // BinaryGUID=False stores Guid values as text rather than blobs, and Journal
                // Mode=Off turns off the rollback journal.
                return string.Format("Data Source={0};Pooling=true;FailIfMissing=false;Version=3;BinaryGUID=False;UTF8Encoding=True;Journal Mode=Off;", _dbFile);
            }
        }

        /// <summary>
        /// 取回MsSql字串
        /// </summary>
        private string _connMsSQL(MsSqlInfoClass info)
        {
            // SQL Server authentication is used only when both user and password are non-empty; if
            // either is missing, it falls back to Windows integrated security. The server is
            // written as "host,port", the form SqlClient uses for an explicit TCP port.
            if (!string.IsNullOrEmpty(info.SqlServerUser) && !string.IsNullOrEmpty(info.SqlServerPw))
                return string.Format("Persist Security Info=False;User ID={2};Password={3};Server={0},{1}", info.SqlServerIP, info.SqlServerPort, info.SqlServerUser, info.SqlServerPw);

            return string.Format("Server={0},{1};Integrated Security=True;", info.SqlServerIP, info.SqlServerPort);
        }
        #endregion

        #region ExceptionLog
        /// <summary>
        /// Writes one row per exception under a new Guid and the local time. ExContent holds the
        /// full ToString text, including inner exceptions, next to the separate message, source and
        /// stack trace columns.
        /// </summary>
        public void ExceptionLog(Exception ex)
        {
            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        //開啟連線
                        conn.Open();

                        #region 新增資料
                        var sql_Insert = @"Insert Into ExceptionLog(ExID,ExHelpLink,ExMessage,ExSource,ExStackTrace,ExTargetSite,ExContent,ExDateTime) Values(@ExID, @ExHelpLink, @ExMessage, @ExSource, @ExStackTrace, @ExTargetSite, @ExContent, @ExDateTime)";
                        // Dapper binds each anonymous-object property to the @ parameter with the
                        // same name.
                        conn.Execute(sql_Insert, new
                        {
                            ExID = System.Guid.NewGuid(),
                            ExHelpLink = ex.HelpLink,
                            ExMessage = ex.Message,
                            ExSource = ex.Source,
                            ExStackTrace = ex.StackTrace,
                            ExTargetSite = ex.TargetSite.ToString(),
                            ExContent = ex.ToString(),
                            ExDateTime = DateTime.Now
                        });
                        #endregion

                        conn.Close();

                    }
                    catch (Exception ex2)
                    {
                        // Any failure is passed on to the caller, and the using block still
                        // disposes the connection.
                        throw ex2;
                    }
                }
            }
        }
        #endregion

        #region  InsertData Windows
        /// <summary>
        /// 寄送資料至DB
        /// </summary>
        public void InsertData(WorkingInfoClass info)
        {            
            // Inserts one WindowsInfo snapshot and its child rows as a single transaction, so
            // readers see either the whole snapshot or none of it.
            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        //開啟連線
                        conn.Open();

                        //開啟交易
                        SQLiteTransaction transaction = conn.BeginTransaction();

                        //刪除一年前的歷史數據
                        conn.Execute(@"DELETE FROM WindowsInfo WHERE RecordDateTime <= date('now', '-356 day');
                                     DELETE FROM DiskInfo WHERE RecordDateTime <= date('now', '-356 day');
                                     DELETE FROM DiskSmartInfo WHERE RecordDateTime <= date('now', '-356 day');
                                     DELETE FROM DiskDriveInfo WHERE RecordDateTime <= date('now', '-356 day');
                                     DELETE FROM FlowInfo WHERE RecordDateTime <= date('now', '-356 day');"
                                    , transaction: transaction);

                        #region WindowsInfo
                        var sql_insert = @"Insert Into 
                                                      WindowsInfo(InfoID, DeviceID, SnmpServiceIP, SnmpServicePort, SnmpCommunityName,
                                                                  CpuUsage, HddUsage, HddFreeSpace, HddSize, RamUsage, RamFreeSpace, RamSize, 
                                                                  FlowReceived, FlowSent, FlowAverage, FlowUsage, RecordDateTime) 
                                                       Values(@InfoID, @DeviceID, @SnmpServiceIP, @SnmpServicePort, @SnmpCommunityName,
                                                              @CpuUsage, @HddUsage, @HddFreeSpace, @HddSize, @RamUsage, @RamFreeSpace, @RamSize, 
                                                              @FlowReceived, @FlowSent, @FlowAverage, @FlowUsage, @RecordDateTime);";
                        // Dapper reads the parameter values from info's properties by name, so
                        // InfoID, DeviceID and the usage fields must already be filled in by the
                        // caller.
                        conn.Execute(sql_insert, info, transaction: transaction);
                        #endregion

                        #region DiskInfo
                        // Disk rows are inserted exactly as supplied. Unlike drive rows below,
                        // their SourceInfoID is not set here and must come from the caller.
                        foreach (var disk in info.DiskRecords)
                        {
                            sql_insert = @"Insert Into DiskInfo(InfoID, SourceInfoID, DeviceNo, Size, FreeSpace, Usage, Descr, Status, RecordDateTime) 
                                               Values(@InfoID, @SourceInfoID, @DeviceNo, @Size, @FreeSpace, @Usage, @Descr, @Status, @RecordDateTime);";
                            conn.Execute(sql_insert, disk, transaction: transaction);
                        }
                        #endregion

                        #region DiskDriveInfo
                        //刪除重複記錄
                        if (info.DiskDriveRecords.Count > 0)
                        {
                            // Runs only when drive records exist, and before the new SMART rows
                            // are inserted, so the fresh rows are not deleted. It removes SMART
                            // rows whose drive has DeviceNo 10 and whose host row has this
                            // DeviceID. The WHERE on d and w columns drops unmatched rows, so the
                            // LEFT JOINs act like inner joins.
                            conn.Execute(@"DELETE FROM DiskSmartInfo WHERE InfoID IN(
                                                       SELECT s.InfoID FROM DiskSmartInfo AS s 
                                                       LEFT JOIN DiskDriveInfo d on s.SourceInfoID = d.InfoID
                                                       LEFT JOIN WindowsInfo w on d.SourceInfoID = w.InfoID
                                                       WHERE w.DeviceID=@DeviceID AND d.DeviceNo=@DeviceNo); ",
                                                       new { DeviceID = info.DeviceID, DeviceNo = 10 },
                                                       transaction: transaction);
                        }

                        foreach (var disk in info.DiskDriveRecords)
                        {
                            // Links each drive row to this snapshot's WindowsInfo row. The SMART
                            // delete above follows that link back to DeviceID.
                            disk.SourceInfoID = info.InfoID;
                            sql_insert = @"Insert Into DiskDriveInfo(InfoID, SourceInfoID, DeviceNo, Descr, Model, Size, Status, Temperature, RecordDateTime) 
                                               Values(@InfoID, @SourceInfoID, @DeviceNo, @Descr, @Model, @Size, @Status, @Temperature, @RecordDateTime);";
                            conn.Execute(sql_insert, disk, transaction: transaction);

                            // Only attributes with non-null Data are stored. Each gets a new Guid
                            // and points at its drive through disk.InfoID, so the drive row must
                            // be inserted first.
                            foreach (var x in disk.SmartInfo.Attributes)
                            {
                                var smart = x.Value;
                                if (smart.Data != null)
                                {
                                    sql_insert = @"Insert Into DiskSmartInfo
                                                        (InfoID,SourceInfoID,Attribute,Current,Worst,Threshold,Data,Status) 
                                                        Values(@InfoID,@SourceInfoID,@Attribute,@Current,@Worst,@Threshold,@Data,@Status);";
                                    conn.Execute(sql_insert, new
                                    {
                                        InfoID = Guid.NewGuid(),
                                        SourceInfoID = disk.InfoID,
                                        Attribute = smart.Attribute,
                                        Current = smart.Current,
                                        Worst = smart.Worst,
                                        Threshold = smart.Threshold,
                                        Data = smart.Data,
                                        Status = smart.Status
                                    }, transaction: transaction);
                                }
                            }
                        }
                        #endregion

                        #region FlowInfo
                        foreach (var record in info.FlowRecords)
                        {
                            sql_insert = @"Insert Into FlowInfo(InfoID, SourceInfoID, DeviceNo, Received, Sent, Average, 
                                                                Usage, Descr, RecordDateTime, Status) 
                                                       Values(@InfoID, @SourceInfoID, @DeviceNo, @Received, @Sent, @Average, 
                                                              @Usage, @Descr, @RecordDateTime, @Status);";
                            // Flow records are written as supplied, with their own InfoID and
                            // SourceInfoID.
                            conn.Execute(sql_insert, record, transaction: transaction);
                        }
                        #endregion

                        // Nothing is committed if any earlier statement throws, because the
                        // exception skips this line.
                        transaction.Commit();
                        conn.Close();
                    }
                    catch (Exception ex2)
                    {
                        throw ex2;
                    }

                }
            }
        }
        #endregion

        #region  InsertData WindowsEvent
        /// <summary>
        /// WindowsEvent
        /// </summary>
        public void InsertData(List<WindowsEventClass> targets)
        {
            // Saves a batch of event records in one transaction after deleting events whose
            // EventDateTime is on or before the UTC date 356 days back. An empty list still runs
            // the delete and commits.
            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        //開啟連線
                        conn.Open();

                        //開啟交易
                        SQLiteTransaction transaction = conn.BeginTransaction();

                        //刪除一年前的歷史數據
                        conn.Execute(@"DELETE FROM WindowsEvent WHERE EventDateTime <= date('now', '-356 day');"
                                    , transaction: transaction);

                        #region WindowsEvent
                        // The insert text is built once and reused for every item in the loop.
                        var sql_insert = @"Insert Into 
                                                      WindowsEvent(InfoID, DeviceID, EventTarget, EventMatches, EventDateTime, IpAddress) 
                                                       Values(@InfoID, @DeviceID, @EventTarget, @EventMatches, @EventDateTime, @IpAddress);";

                        foreach (var item in targets)
                        {
                            // The IpAddress list is stored as one comma-joined string. For
                            // example, two addresses "a" and "b" become "a,b".
                            conn.Execute(sql_insert, new { 
                                                            InfoID = item.InfoID ,
                                                            DeviceID = item.DeviceId,
                                                            EventTarget = item.EventTarget,
                                                            EventMatches = item.EventMatches,
                                                            EventDateTime = item.EventDateTime,
                                                            IpAddress =string.Join(",",item.IpAddress)
                                                         }, transaction: transaction);
                        }

                        #endregion

                        transaction.Commit();
                        conn.Close();
                    }
                    catch (Exception ex2)
                    {
                        throw ex2;
                    }

                }
            }
        }
        #endregion

        #region  SelectAlarmDevice
        /// <summary>
        /// SelectAlarmDevice
        /// </summary>
        public AlarmInfoClass.Cloud.Output SelectData(DeviceInfoClass.Item deviceItem, AlarmInfoClass.Item alarmItem , AlarmInfoClass.Cloud.Setting setting)
        {
            // A default Output is returned for None and for device types with no check
            // (GuardService, HyperV, POS, 平板, IMM), and for any value not listed. Unlike the
            // database methods, this dispatcher takes no lock itself.
            AlarmInfoClass.Cloud.Output result = new AlarmInfoClass.Cloud.Output();

            switch (deviceItem)
            {
                case DeviceInfoClass.Item.None:
                    break;
                case DeviceInfoClass.Item.Esxi:
                    result = CheckEsxi(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Firewall:
                    result = CheckFirewall(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Linux:
                    result = CheckLinux(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Mac:
                    result = CheckMac(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.MsSQL:
                    result = CheckMsSQL(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Nas:
                    result = CheckNas(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Outlook:
                    result = CheckOutlook(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Switch:
                    result = CheckSwitch(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Ups:
                    result = CheckUps(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Windows:
                    result = CheckWindows(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Raid:
                    result = CheckRaid(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Veeam:
                    result = CheckVeeam(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.GuardService:
                    break;
                case DeviceInfoClass.Item.HyperV:
                    break;
                case DeviceInfoClass.Item.POS:
                    break;
                case DeviceInfoClass.Item.平板:
                    break;
                case DeviceInfoClass.Item.iLO:
                    result = CheckILO(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.IMM:
                    break;
                case DeviceInfoClass.Item.iDRAC:
                    result = CheckIDRAC(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Acronis:
                    result = CheckAcronis(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Cobian:
                    result = CheckCobian(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.SyncBack:
                    result = CheckSyncBack(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Nakivo:
                    result = CheckNakivo(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.Veritas:
                    result = CheckVeritas(alarmItem, setting);
                    break;
                case DeviceInfoClass.Item.SynologyDataReplicator:
                    // The Synology check goes through a shared CheckSynology method, which is
                    // given the table name "SynologyDataReplicatorInfo" and the code "26".
                    result = CheckSynology(alarmItem, setting, "SynologyDataReplicatorInfo", "26");
                    break;
                case DeviceInfoClass.Item.Duplicati:
                    result = CheckDuplicati(alarmItem, setting);
                    break;
            }

            return result;
        }
        #endregion

        #region 檢查是否需要發送
        /// <summary>
        /// Returns true when the alarm for this DeviceID, DeviceNo and AlarmNo is due. When it is
        /// due and a script is given, it also sets setting.RecordTime and setting.AlarmTime as a
        /// side effect, and callers read those values afterwards.
        /// </summary>
        private bool CheckInit(int DeviceNo, int AlarmNo, string RecordTimeScript, AlarmInfoClass.Cloud.Setting setting)
        {
            bool chk = false;
            lock (syncer)
            {
                using (var conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        //開啟連線
                        conn.Open();

                        #region 取得上次發送時間
                        var sql_LastAlarmTime = @"SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = @DeviceNo AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        // FirstOrDefault returns DateTime.MinValue when AlarmRecords has no
                        // matching row.
                        var ensexiAlarm = conn.Query<DateTime>(sql_LastAlarmTime, new { DeviceID = setting.DeviceID, DeviceNo = DeviceNo, AlarmNo = AlarmNo }).FirstOrDefault();
                        // With no earlier alarm, the last alarm time is set to one AlarmCycle ago,
                        // so the first check passes the elapsed-time test.
                        if (ensexiAlarm == DateTime.MinValue) ensexiAlarm = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        // Both times are cut down to minutes by formatting them as yyyyMMddHHmm
                        // and parsing the result as a number. For example, a last alarm at
                        // 10:00:40 with AlarmCycle 5 gives 10:05, so at 10:05:10 the alarm is
                        // already due. It must also be at or after the time GetInitDateTime
                        // returns for that cycle.
                        chk = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm")) >= decimal.Parse(ensexiAlarm.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm")) && DateTime.Now >= GetInitDateTime(setting.AlarmCycle);



                        if (chk && !string.IsNullOrEmpty(RecordTimeScript))
                        {
                            // The caller's script is run with setting as its parameter object to
                            // get the newest data timestamp.
                            var newest = conn.Query<DateTime>(RecordTimeScript, setting).FirstOrDefault();
                            DateTime Timeout = DateTime.Now.AddMinutes(0 - setting.AlarmCycle * 2);
                            // If no data time is found, or it is older than two cycles (with
                            // AlarmCycle 5, more than 10 minutes ago), the current time is used
                            // instead.
                            if (newest == DateTime.MinValue || newest < Timeout)
                                newest = DateTime.Now;
                            // Starts the reporting window one cycle plus five seconds before the
                            // newest data. For example, newest 10:20:00 with AlarmCycle 5 gives
                            // 10:14:55.
                            setting.RecordTime = newest.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            setting.AlarmTime = ensexiAlarm;
                        }

                        #endregion
                        conn.Close();
                    }
                    catch (Exception ex2)
                    {
                        throw ex2;
                    }
                }
            }

            // Stays false when the cycle has not elapsed. A database error is rethrown rather than
            // returned as false.
            return chk;
        }
        #endregion

    }
}
