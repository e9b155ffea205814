/*
 * Stores iDRAC host and drive snapshots, alarm records, device rows and key/value settings in a
 * local SQLite database, and judges iDRAC health alarms from the stored snapshots. Each database
 * method takes the shared static lock syncer before opening its own connection from _conn, so
 * database work from different threads in this process runs one call at a time. Write methods run
 * all their statements in one transaction committed at the end, so a failure part way leaves none
 * of that call's changes committed. CheckIDRAC reads the rows written by both InsertData
 * overloads: the snapshots show which hosts or drives were unhealthy, and the latest AlarmRecords
 * row for the same alarm and device marks where a new alarm window may begin. Settings and the
 * device list are kept in MemoryCache under "localSettings" and "deviceRecords", and SaveSetting
 * removes the settings entry so the next LoadSetting reads the table again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using Dapper;

using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// DataBase」本端SQLite連線實現類。
    /// </summary>
    public partial class DbActionControl
    {
        /// <summary>
        /// 新增 iDRAC 紀錄至本端SQLite
        /// </summary>
        /// <param name="info"></param>
        public void InsertData(iDRACInfoClass info)
        {
            // The lock is taken before the connection opens, so this purge-and-insert never
            // interleaves with another method's reads or writes in this process.
            lock (DbActionControl.syncer)
            {
                using (var conn = new SQLiteConnection(this._conn))
                {
                    try
                    {
                        conn.Open();
                        var tran = conn.BeginTransaction();
                        // Pruning runs inside the same transaction as the inserts, so old rows are
                        // removed only if the new snapshot also commits. SQLite's date('now', ...)
                        // is a UTC calendar date such as 'YYYY-MM-DD', compared as text against
                        // RecordDateTime, so rows dated on or before the day 356 days back are
                        // removed.
                        conn.Execute("DELETE FROM iDRACHostInfo WHERE RecordDateTime <= date('now', '-356 day');" +
                            "DELETE FROM iDRACStorageInfo WHERE RecordDateTime <= date('now', '-356 day');",
                            null, tran);

                        // Host Info
                        var sql = @"Insert Into iDRACHostInfo(InfoID, DeviceID, ServerIP, ServerPort, 
                                                    HostId, HostName, HostModel, BiosVersion, SerialNumber, MemorySize, MemoryStatus,
                                                    ProcessorRealCount, ProcessorLogicalCount, ProcessorModel, ProcessorStatus,
                                                    SystemHealth, RecordDateTime) 
                                             Values(@InfoID, @DeviceID, @ServerIP, @ServerPort, 
                                                    @HostId, @HostName, @HostModel, @BiosVersion, @SerialNumber, @MemorySize, @MemoryStatus,
                                                    @ProcessorRealCount, @ProcessorLogicalCount, @ProcessorModel, @ProcessorStatus,
                                                    @SystemHealth, @RecordDateTime);";
                        // Every host row reuses info.InfoId and info.RecordDateTime, so all hosts
                        // of one snapshot share an ID and a timestamp; an empty HostDevices list
                        // writes no host rows.
                        foreach (var host in info.HostDevices)
                        {
                            conn.Execute(sql, new
                            {
                                InfoID = info.InfoId,
                                DeviceID = info.DeviceId,
                                ServerIP = info.ServerIP,
                                ServerPort = info.ServerPort,
                                HostId = host.HostId,
                                HostName = host.HostName,
                                HostModel = host.HostModel,
                                BiosVersion = host.BiosVersion,
                                SerialNumber = host.SerialNumber,
                                MemorySize = host.MemorySize,
                                MemoryStatus = host.MemoryStatus,
                                ProcessorRealCount = host.ProcessorRealCount,
                                ProcessorLogicalCount = host.ProcessorLogicalCount,
                                ProcessorModel = host.ProcessorModel,
                                ProcessorStatus = host.ProcessorStatus,
                                SystemHealth = host.SystemHealth,
                                RecordDateTime = info.RecordDateTime
                            }, tran);
                        }

                        // Storage Info
                        sql = @"Insert Into iDRACStorageInfo(InfoID, SourceInfoID, DeviceID, ServerIP, ServerPort, 
                                                    DriveId, DriveName, DriveModel, SerialNumber, DriveCapacitySize, DriveUsedSize,
                                                    DriveHealth, RecordDateTime) 
                                             Values(@InfoID, @SourceInfoID, @DeviceID, @ServerIP, @ServerPort, 
                                                    @DriveId, @DriveName, @DriveModel, @SerialNumber, @DriveCapacitySize, @DriveUsedSize,
                                                    @DriveHealth, @RecordDateTime);";
                        foreach (var drive in info.StorageDrives)
                        {
                            // Each drive row gets a fresh Guid as its own InfoID, while
                            // SourceInfoID carries info.InfoId, which links the drive rows back to
                            // the host rows of the same snapshot.
                            conn.Execute(sql, new
                            {
                                InfoID = Guid.NewGuid(),
                                SourceInfoID = info.InfoId,
                                DeviceID = info.DeviceId,
                                ServerIP = info.ServerIP,
                                ServerPort = info.ServerPort,
                                DriveId = drive.DriveId,
                                DriveName = drive.DriveName,
                                DriveModel = drive.DriveModel,
                                SerialNumber = drive.SerialNumber,
                                DriveCapacitySize = drive.DriveCapacitySize,
                                DriveUsedSize = drive.DriveUsedSize,
                                DriveHealth = drive.DriveHealth,
                                RecordDateTime = info.RecordDateTime
                            }, tran);
                        }

                        // Commit comes only after every host and drive insert has succeeded; if an
                        // insert throws, the catch rethrows and the transaction is never
                        // committed.
                        tran.Commit();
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
        /// 檢查 iDRAC 警告
        /// </summary>
        /// <param name="alarmItem">警告項目</param>
        /// <param name="setting">警告設定</param>
        /// <returns></returns>
        private AlarmInfoClass.Cloud.Output CheckIDRAC(AlarmInfoClass.Item alarmItem, AlarmInfoClass.Cloud.Setting setting)
        {
            // A new Output is returned unchanged when CheckInit declines, so callers then see its
            // default values, including an AlarmCount of zero.
            var result = new AlarmInfoClass.Cloud.Output();

            lock (DbActionControl.syncer)
            {
                using (var conn = new SQLiteConnection(this._conn))
                {
                    try
                    {
                        conn.Open();
                        var sql = string.Empty;

                        //狀態健康度警告
                        if (alarmItem == AlarmInfoClass.Item.HealthStatusWarning)
                            sql = "SELECT RecordDateTime FROM iDRACHostInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                        //硬碟狀態告警
                        else if (alarmItem == AlarmInfoClass.Item.HealthStorageWarning)
                            sql = "SELECT RecordDateTime FROM iDRACStorageInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";

                        // The query handed to CheckInit selects the newest RecordDateTime of this
                        // device from the table that matches the alarm item; for any other item it
                        // is an empty string. The alarm is evaluated only when CheckInit returns
                        // true.
                        var checkInit = this.CheckInit((int)AlarmInfoClass.Type.iDRAC, (int)alarmItem, sql, setting);
                        if (checkInit)
                        {
                            #region 查詢 iDRAC Health Status 警告內容

                            // The select builds the window values per row: AlarmCount is
                            // AlarmCycle divided by AlarmUnit, and AlarmStartTime shifts
                            // RecordDateTime back by AlarmCycle minutes written as hours. For
                            // example, AlarmCycle 90 gives the modifier '-1.5 hours', and
                            // AlarmUnit 15 gives a count of 6. AlarmEndTime is RecordDateTime
                            // itself.
                            sql = @"SELECT ((@AlarmCycle / @AlarmUnit)) AS AlarmCount
	                                            ,1 AS AlarmValue
	                                            ,datetime (
		                                            RecordDateTime
		                                            ,cast((0 - (@AlarmCycle / 60.0)) as string) || ' hours'
		                                            ) AS AlarmStartTime
	                                            ,datetime (
		                                            RecordDateTime
		                                            ,'+0 hours'
		                                            ) AS AlarmEndTime ";

                            // Host alarms name each row by HostName, using '未命名' when the name is
                            // empty, and match only rows whose SystemHealth is not 'OK'.
                            if (alarmItem == AlarmInfoClass.Item.HealthStatusWarning)
                            {
                                sql += @"	, CASE length(HostName) 
                                                           WHEN 0
                                                               THEN '未命名' 
                                                           ELSE HostName
                                                       END AS AlarmName
                                                FROM [iDRACHostInfo]
                                                WHERE SystemHealth != 'OK' ";
                            }

                            if (alarmItem == AlarmInfoClass.Item.HealthStorageWarning)
                            {
                                // Drive alarms name each row by DriveName and match only drives
                                // whose DriveHealth is not 'OK'.
                                sql += @"	,DriveName AS AlarmName
                                                FROM [iDRACStorageInfo]
                                                WHERE DriveHealth != 'OK' ";
                            }

                            // Rows must fall in the last AlarmCycle minutes up to AlarmTime, and
                            // the window start must not be earlier than the newest AlarmRecords
                            // time for this alarm number, device type and device. With no earlier
                            // record, IFNULL compares the window start with itself, so the check
                            // passes. Ascending order makes the first row the earliest unhealthy
                            // one.
                            sql += @"	AND RecordDateTime >= datetime (
		                                            @AlarmTime
		                                            ,cast((0 - (@AlarmCycle / 60.0)) as string) || ' hours'
		                                            )
	                                            AND RecordDateTime <= @AlarmTime
	                                            AND datetime (
		                                            @AlarmTime
		                                            ,cast((0 - (@AlarmCycle / 60.0)) as string) || ' hours'
		                                            ) >= (
		                                            SELECT IFNULL((
					                                            SELECT RecordTime
					                                            FROM AlarmRecords
					                                            WHERE AlarmNo = @AlarmNo
						                                            AND DeviceNo = @DeviceNo
						                                            AND DeviceID = @DeviceID
					                                            ORDER BY RecordTime Desc LIMIT 1
					                                            ), datetime (
					                                            @AlarmTime
					                                            ,cast((0 - (@AlarmCycle / 60.0)) as string) || ' hours'
					                                            ))
		                                            )
                                            ORDER BY RecordDateTime;";

                            // AlarmTime is written back into the caller's setting object, so the
                            // time used for this query stays visible to the caller after the call.
                            setting.AlarmTime = DateTime.Now;
                            var alarmlist = conn.Query<AlarmInfoClass.Cloud.Output>(sql, new
                            {
                                AlarmCycle = setting.AlarmCycle,
                                AlarmUnit = setting.AlarmUnit,
                                AlarmTime = setting.AlarmTime,
                                DeviceID = setting.DeviceID,
                                AlarmNo = (int)alarmItem,
                                DeviceNo = (int)AlarmInfoClass.Type.iDRAC
                            }).ToList();

                            //將上面查詢到的異常警告，取出欄位內容，組成輸出內容
                            if (alarmlist != null && alarmlist.Count > 0)
                            {
                                // Count and times come from the first, earliest row; every row
                                // carries the same AlarmCount because it depends only on the
                                // setting.
                                result.AlarmCount = alarmlist[0].AlarmCount;
                                result.AlarmEndTime = alarmlist[0].AlarmEndTime;
                                result.AlarmStartTime = alarmlist[0].AlarmStartTime;

                                // The detail array has one slot per returned row, and slot j
                                // follows row j, so a repeated name leaves its slot as
                                // InitializeArray created it.
                                result.AlarmDetail = CommonActionControl.InitializeArray<AlarmInfoClass.Record.Detail>(alarmlist.Count);
                                // Tally trace: rows named A, A, B put A with value 2 in slot 0,
                                // leave slot 1 as initialized, and put B with value 1 in slot 2.
                                int j = 0;

                                //獲取設備型號名稱，外層讀回異常警告的數據
                                foreach (var item in alarmlist)
                                {
                                    var det = new AlarmInfoClass.Record.Detail();
                                    det.Name = item.AlarmName;
                                    det.AlarmValue = 1;
                                    int exist = 0;

                                    //迴圈檢查，有的話，異常警告值+1
                                    foreach (var _det in result.AlarmDetail)
                                    {
                                        if (_det.Name == det.Name)
                                        {
                                            _det.AlarmValue += det.AlarmValue;
                                            exist = 1;
                                        }
                                    }

                                    //迴圈檢查，無的話，把異常警告值+1，存到該數據中
                                    if (exist == 0) result.AlarmDetail[j] = det;
                                    j += 1;
                                }

                                //在此再移除所有沒有含設備號的資料(含解除)
                                List<AlarmInfoClass.Record.Detail> newDet = new List<AlarmInfoClass.Record.Detail>();
                                // Only slots with a name and a positive value are kept. Walking
                                // from the end reverses the order, so the trace above becomes B,
                                // A.
                                for (int i = result.AlarmDetail.Length - 1; i >= 0; i--)
                                {
                                    if (!string.IsNullOrEmpty(result.AlarmDetail[i].Name)
                                        && result.AlarmDetail[i].AlarmValue > 0)
                                    {
                                        newDet.Add(result.AlarmDetail[i]);
                                    }
                                }
                                // If no slot survives, the unfiltered array stays in place rather
                                // than an empty one.
                                if (newDet.Count > 0) result.AlarmDetail = newDet.ToArray();

                                // The value is the mean count per named host or drive, so it can
                                // be fractional: B=1 and A=2 give 1.5.
                                result.AlarmValue = result.AlarmDetail.Average(x => x.AlarmValue);//計算結果為小數
                            }

                            //在此檢查警告值，把對應的警告值寫回
                            if (result.AlarmCount > 0)
                            {
                                // The chosen condition is the one with the highest AbnormalValue
                                // not above AlarmValue. With thresholds 1 and 3, a value of 1.5
                                // picks 1.
                                var selectCondition = setting.Conditions.Where(x => (double)result.AlarmValue >= x.AbnormalValue)
                                    .OrderByDescending(x => x.AbnormalValue)
                                    .FirstOrDefault();
                                // When every threshold is above the value, such as 0.5 against 1
                                // and 3, the lowest threshold is used instead.
                                if (selectCondition == null)
                                    selectCondition = setting.Conditions.OrderBy(x => x.AbnormalValue).FirstOrDefault();

                                result.AlarmLevel = selectCondition.WarningLevel;
                                result.AlarmLimit = (decimal)selectCondition.AbnormalValue;
                            }

                            #endregion

                            //檢查是否在警告時間範圍，有解除告警時間範圍
                            var diff = new TimeSpan(DateTime.Now.Ticks - result.AlarmEndTime.Ticks);
                            // TimeSpan.TotalMinutes is the whole gap. A gap of 1 h 05 min reads as
                            // 65 here.
                            if (diff.TotalMinutes <= setting.AlarmCycle && result.AlarmCount > 0)
                            {
                                //檢查是否在勾稽完整的設定區間內
                                sql = string.Empty;
                                //狀態健康度
                                if (alarmItem == AlarmInfoClass.Item.HealthStatusWarning)
                                {
                                    // These counts are filtered by DeviceID, so only records from
                                    // this device fall into the range.
                                    sql = "SELECT COUNT(*) FROM iDRACHostInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                }
                                //硬碟狀態告警
                                if (alarmItem == AlarmInfoClass.Item.HealthStorageWarning)
                                {
                                    // Drive alarms count storage rows of this device inside the
                                    // same range.
                                    sql = "SELECT COUNT(*) FROM iDRACStorageInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                }
                                // The count runs only for the two iDRAC items above; any other
                                // item keeps the result as it stands.
                                if (!string.IsNullOrEmpty(sql))
                                {
                                    // The range starts one AlarmUnit after the alarm start and
                                    // ends one full cycle later plus 5 seconds. With AlarmCycle 60
                                    // and AlarmUnit 5, S1 is start+5 min and S2 is start+60 min 5
                                    // s. Both are written in the same text form as the stored
                                    // times so the string comparison lines up.
                                    var S1 = result.AlarmStartTime.AddMinutes(setting.AlarmUnit).ToString("yyyy-MM-dd HH:mm:ss");
                                    var S2 = result.AlarmStartTime.AddMinutes(setting.AlarmUnit * (setting.AlarmCycle / setting.AlarmUnit))
                                        .AddSeconds(5).ToString("yyyy-MM-dd HH:mm:ss");
                                    var sqlCount = conn.Query<int>(sql, new { S1 = S1, S2 = S2, DeviceID = setting.DeviceID }).FirstOrDefault();

                                    // Equal start and end times, as when AlarmCycle is 0, skip the
                                    // check and leave the result as it is.
                                    if (result.AlarmStartTime != result.AlarmEndTime)
                                    {
                                        if (sqlCount > 0)
                                        {
                                            // Records inside the range keep the alarm, and its
                                            // start is replaced by setting.RecordTime.
                                            result.AlarmStartTime = setting.RecordTime;
                                        }
                                        else
                                        {
                                            // No records in the range clears the alarm by zeroing
                                            // its count.
                                            result.AlarmCount = 0;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This branch is reached when the earliest matched record ended
                                // more than AlarmCycle minutes ago, or when no alarm was found. If
                                // no rows matched, AlarmEndTime is still its default value, so the
                                // gap is very large.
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

        /// <summary> 
        /// 保存、刪除系統設定。
        /// </summary>        
        /// <param name="settings">系統配置</param>
        /// <param name="keyword">Settings.SettingKey 關鍵保存字串。(空白則會刪除全部 Settings)</param>
        public void SaveSetting(Dictionary<string, string> settings, string keyword = "")
        {
            try
            {
                lock (DbActionControl.syncer)
                {
                    using (var conn = new SQLiteConnection(this._conn))
                    {
                        try
                        {
                            conn.Open();
                            var tran = conn.BeginTransaction();
                            // With an empty keyword, every setting is deleted and the whole
                            // dictionary is written back.
                            var sql = "DELETE FROM Settings;";
                            // With a keyword, only keys beginning with that prefix are deleted,
                            // and the same prefix filters the inserts, so the rest of the Settings
                            // table is kept.
                            if (!string.IsNullOrEmpty(keyword))
                                sql = @"DELETE FROM Settings WHERE SettingKey IN (
                                                                            SELECT SettingKey from Settings WHERE SettingKey LIKE @keyword || '%');";

                            conn.Execute(sql, new { keyword = keyword }, tran);

                            sql = "INSERT INTO Settings(SettingKey,SettingValue) VALUES(@SettingKey, @SettingValue);";
                            foreach (var pair in settings)
                            {
                                // Pairs outside the keyword prefix are ignored, so a partial save
                                // never adds or changes keys of other groups.
                                if (string.IsNullOrEmpty(keyword) || pair.Key.StartsWith(keyword))
                                {
                                    conn.Execute(sql, new { SettingKey = pair.Key, SettingValue = pair.Value }, tran);
                                }
                            }
                            // The cache entry is removed only after the commit, so a failed save
                            // leaves the cached settings as they were.
                            tran.Commit();
                            conn.Close();

                            //清除快取，讓設定能即時生效(本地設定使用)
                            MemoryCache<Dictionary<string, string>>.Remove("localSettings");
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 取得系統設定。
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> LoadSetting()
        {
            // This empty dictionary is replaced by the cache lookup that follows, so it is not
            // what callers receive.
            var settings = new Dictionary<string, string>();

            try
            {
                //取快取
                settings = MemoryCache<Dictionary<string, string>>.Get("localSettings");

                //檢查快取是否有值，如果沒有值，再取資料庫
                if (settings == null || settings.Count == 0)
                {
                    // An empty cached dictionary counts as a miss, so an empty Settings table is
                    // queried again on every call.
                    lock (DbActionControl.syncer)
                    {
                        using (var conn = new SQLiteConnection(this._conn))
                        {
                            conn.Open();

                            // The aliases Key and Value match KeyValuePair's member names so that
                            // Dapper can build each pair.
                            var sql = "SELECT SettingKey as Key,SettingValue as Value FROM Settings;";

                            // ToDictionary throws if the table ever holds the same SettingKey
                            // twice; the exception then reaches the caller through the catch.
                            settings = conn.Query<KeyValuePair<string, string>>(sql, null)
                                .ToDictionary(pair => pair.Key, pair => pair.Value);

                            conn.Close();
                        }
                    }

                    //設定快取
                    MemoryCache<Dictionary<string, string>>.Expiration = TimeSpan.FromMinutes(10);
                    MemoryCache<Dictionary<string, string>>.MaintenanceStep = TimeSpan.FromMinutes(5);
                    // The cache settings are assigned before Set, so the entry is stored with a
                    // 10-minute expiration and a 5-minute maintenance step.
                    MemoryCache<Dictionary<string, string>>.Set("localSettings", settings);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return settings;
        }

        /// <summary>
        /// 保存資料庫
        /// </summary>
        /// <param name="device">設備物件</param>
        public void SaveInfo(DeviceInfoClass.Row device)
        {
            // The device object itself is the Dapper parameter source, so its property names must
            // match the placeholders ID, Ip, Port, Acc, Pwd, No, Model, Placement and the two date
            // fields.
            lock (DbActionControl.syncer)
            {
                using (var conn = new SQLiteConnection(this._conn))
                {
                    try
                    {
                        conn.Open();
                        var tran = conn.BeginTransaction();
                        var sql = string.Empty;

                        if (device.Operator == "I" && !string.IsNullOrEmpty(device.Ip) && device.Ip != "0.0.0.0")
                        {

                            sql = "Insert Into DeviceRecords(ID, Ip, Port, Acc, Pwd, No, Model, Placement, CreateDateTime, ModifyDateTime) Values(@ID, @Ip, @Port, @Acc, @Pwd,  @No, @Model, @Placement, @CreateDateTime, @ModifyDateTime);";

                        }
                        if (device.Operator == "U")
                        {
                            sql = "Update DeviceRecords Set Ip=@Ip, Port=@Port, Acc=@Acc, Pwd=@Pwd, No=@No, Model = @Model, Placement = @Placement, ModifyDateTime = @ModifyDateTime  Where ID = @ID;";
                        }
                        if (device.Operator == "D")
                        {
                            sql = "Delete From DeviceRecords Where ID = @ID;";
                        }
                        // An unknown Operator, or an insert with a blank IP, leaves the SQL empty,
                        // and the empty transaction below still commits.
                        if (!string.IsNullOrEmpty(sql))
                        {
                            conn.Execute(sql, device, tran);
                        }

                        tran.Commit();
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
        /// 寫入 Alarm 數據
        /// </summary>
        /// <param name="items"></param>
        public void InsertData(List<AlarmInfoClass.Record> items)
        {
            // An empty list returns before the lock is taken or a connection is opened.
            if (items.Count == 0) return;

            lock (DbActionControl.syncer)
            {
                using (var conn = new SQLiteConnection(this._conn))
                {
                    try
                    {
                        conn.Open();
                        var tran = conn.BeginTransaction();

                        // All records go in one transaction, so either the whole batch commits or
                        // none of it does.
                        foreach (var item in items)
                        {
                            var sql = "Insert Into AlarmRecords(RecordID, DeviceID, DeviceNo, DeviceIP, AlarmNo, AlarmValue, StartTime, EndTime, RecordTime, AlarmDetail) "
                                        + " Values(@RecordID, @DeviceID, @DeviceNo, @DeviceIP, @AlarmNo, @AlarmValue, @StartTime, @EndTime, @RecordTime, @detail);";

                            // Records without details store an empty string; otherwise the details
                            // are stored as a JSON array.
                            string db_detail = "";
                            if (item.AlarmDetail != null && item.AlarmDetail.Length > 0)
                                db_detail = JsonConvert.SerializeObject(item.AlarmDetail);

                            conn.Execute(sql, new
                            {
                                RecordID = item.RecordID,
                                DeviceID = item.DeviceID,
                                DeviceNo = item.DeviceNo,
                                DeviceIP = item.DeviceIP,
                                AlarmNo = item.AlarmNo,
                                AlarmValue = item.AlarmValue,
                                StartTime = item.StartTime,
                                EndTime = item.EndTime,
                                RecordTime = item.RecordTime,
                                detail = db_detail
                            }, tran);
                        }
                        tran.Commit();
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
        /// 取得設備列表
        /// </summary>
        /// <returns>設備列表</returns>
        public List<DeviceInfoClass.Row> LoadDevices()
        {
            // The cached list is reused across calls; an empty list counts as a miss and is read
            // again.
            List<DeviceInfoClass.Row> rows = MemoryCache<List<DeviceInfoClass.Row>>.Get("deviceRecords");

            if (rows == null || rows.Count == 0)
            {
                try
                {
                    lock (DbActionControl.syncer)
                    {
                        using (var conn = new SQLiteConnection(this._conn))
                        {
                            conn.Open();

                            // Rows are ordered by No, and rows with the same No list the most
                            // recently modified first.
                            var sql = "SELECT * FROM DeviceRecords ORDER BY No, ModifyDateTime Desc;";

                            rows = conn.Query<DeviceInfoClass.Row>(sql, null).ToList();

                            conn.Close();
                        }
                    }

                    // The list is cached for one day with a 16-hour maintenance step, assigned
                    // before Set as in LoadSetting.
                    MemoryCache<List<DeviceInfoClass.Row>>.Expiration = TimeSpan.FromDays(1);
                    MemoryCache<List<DeviceInfoClass.Row>>.MaintenanceStep = TimeSpan.FromHours(16);
                    MemoryCache<List<DeviceInfoClass.Row>>.Set("deviceRecords", rows);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return rows;
        }

        /// <summary>
        /// 讀取設備, By NO
        /// </summary>
        /// <param name="device">設備型號</param>
        /// <param name="ipAddress">遠端 IP</param>
        /// <returns></returns>
        public DeviceInfoClass.Row LoadDevices(DeviceInfoClass.Item device, string ipAddress)
        {
            DeviceInfoClass.Row result = new DeviceInfoClass.Row();
            List<DeviceInfoClass.Row> rows;
            try
            {
                // Candidates come from the overload filtered by device type; a failure there is
                // caught below.
                rows = LoadDevices(device);
                // FirstOrDefault gives null when no row has this IP, so callers receive null, not
                // an empty Row, for an unknown address.
                result = rows.Where(x => x.Ip == ipAddress).FirstOrDefault();
            }
            catch (Exception ext)
            {
                // On any exception the error is logged through a new DbActionControl instance and
                // an empty Row is returned instead of throwing.
                new DbActionControl().ExceptionLog(ext);
                result = new DeviceInfoClass.Row();
            }

            return result;
        }
    }
}
