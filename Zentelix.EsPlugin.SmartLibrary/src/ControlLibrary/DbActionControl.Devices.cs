/*
 * Reads and writes the plugin's SQLite database through Dapper: device rows are loaded, inserted,
 * updated or deleted according to each row's Operator code, and old monitoring and exception rows
 * are purged and the file compacted. Most single-row methods take the shared syncer lock and open
 * a fresh connection for each call. Each write runs in a transaction that is committed only after
 * every statement succeeds, and errors are rethrown to the caller. A separate path queries a SQL
 * Server instance for its version. Two timestamps, the monitor start time and the device update
 * time, are cached in MemoryCache so that repeated calls avoid the database.
 */
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Linq;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        #region Load DeviceRecords
        /// <summary>
        /// Returns the device rows ordered by No. Passing ALL keeps every row; any other Item keeps
        /// only rows whose No equals the enum's integer value. Failures are logged and never reach
        /// the caller.
        /// </summary>
        public List<DeviceInfoClass.Row> LoadDevices(DeviceInfoClass.Item device)
        {
            List<DeviceInfoClass.Row> result = new List<DeviceInfoClass.Row>();

            try
            {
                result = (device != DeviceInfoClass.Item.ALL) ?
                    LoadDevices().Where(x => x.No == (int)device).OrderBy(x => x.No).ToList() :
                    LoadDevices().OrderBy(x => x.No).ToList();
            }
            catch (Exception ex)
            {
                // Resetting to an empty list means callers always get a non-null list, even when
                // loading fails.
                new DbActionControl().ExceptionLog(ex);
                result = new List<DeviceInfoClass.Row>();
            }

            return result;
        }
        #endregion

        #region Update ALL  DeviceRecord

        /// <summary>
        /// Applies one row according to Operator: "I" inserts or replaces, "U" updates by ID, "D"
        /// deletes by ID. It returns true only when at least one row was affected, so deleting a
        /// missing ID or passing any other Operator returns false.
        /// </summary>
        public bool UpdateDevice(DeviceInfoClass.Row item)
        {
            bool result = false;
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(this._conn))
                {
                    try
                    {
                        conn.Open();
                        // If Execute throws, the transaction is left uncommitted and is discarded
                        // with the connection, so no partial write remains.
                        SQLiteTransaction trans = conn.BeginTransaction();

                        #region Commands
                        string strCommands = string.Empty;

                        //Insert
                        if (item.Operator == "I")
                        {
                            // VALUES is positional, so the table's column order must match these
                            // 14 parameters exactly. Dapper fills each @name from the item
                            // property of the same name.
                            strCommands += @"INSERT OR REPLACE INTO DeviceRecords
                                               VALUES(@ID,@Ip,@Port,@Acc,@Pwd,@No,@Model,@Placement,@CreateDateTime,@ModifyDateTime,@Memo,@Name,@MIB,@isAuth);";
                        }

                        //Update
                        if (item.Operator == "U")
                        {
                            // Update leaves ID, CreateDateTime and Memo untouched and writes every
                            // other mapped column.
                            strCommands += @"Update DeviceRecords Set Ip=@Ip,Name=@Name,Port=@Port,Acc=@Acc,Pwd=@Pwd,No=@No,Model=@Model,Placement=@Placement,ModifyDateTime=@ModifyDateTime,MIB=@MIB,isAuth=@isAuth Where ID=@ID;";
                        }

                        //Delete
                        if (item.Operator == "D")
                        {
                            strCommands += @"Delete from DeviceRecords Where ID=@ID;";
                        }

                        // An Operator other than I, U or D leaves the command empty. The empty
                        // transaction is still committed and the result stays false.
                        if (!string.IsNullOrEmpty(strCommands))
                        {
                            result = conn.Execute(strCommands, item, trans) > 0;
                        }
                        #endregion

                        trans.Commit();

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
        /// Applies every row in one transaction, so the whole batch is stored or none of it is. It
        /// returns true once the commit succeeds, whatever the row counts; an empty list also
        /// commits and returns true.
        /// </summary>
        public bool UpdateDevices(List<DeviceInfoClass.Row> items)
        {
            bool result = false;

            using (SQLiteConnection conn = new SQLiteConnection(this._conn))
            {
                try
                {
                    conn.Open();
                    SQLiteTransaction trans = conn.BeginTransaction();

                    foreach (DeviceInfoClass.Row item in items)
                    {
                        #region Commands
                        string strCommands = string.Empty;

                        //Insert
                        if (item.Operator == "I")
                        {
                            // Unlike UpdateDevice this is a plain INSERT of 10 named columns. An
                            // existing ID makes it throw and rolls back the whole batch, and Name,
                            // MIB, isAuth and Memo are not set.
                            strCommands += @"Insert Into DeviceRecords(ID,Ip,Port,Acc,Pwd,No,Model,Placement,CreateDateTime,ModifyDateTime) Values(@ID,@Ip,@Port,@Acc,@Pwd,@No,@Model,@Placement,@CreateDateTime,@ModifyDateTime);";
                        }

                        //Update
                        if (item.Operator == "U")
                        {
                            // This batch update does not write Name, MIB or isAuth, so those
                            // columns keep their stored values.
                            strCommands += @"Update DeviceRecords Set Ip=@Ip,Port=@Port,Acc=@Acc,Pwd=@Pwd,No=@No,Model=@Model,Placement=@Placement,ModifyDateTime=@ModifyDateTime Where ID=@ID;";
                        }

                        //Delete
                        if (item.Operator == "D")
                        {
                            strCommands += @"Delete from DeviceRecords Where ID=@ID;";
                        }

                        conn.Execute(strCommands, item, trans);
                        #endregion
                    }

                    trans.Commit();

                    conn.Close();

                    result = true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return result;
        }
        #endregion

        #region Update ALL  DeviceRecord

        /// <summary>
        /// Changes only the MIB number and ModifyDateTime, which is set to the current local time,
        /// for one device. It returns true only if a row with that ID exists.
        /// </summary>
        public bool UpdateDeviceMIB(Guid deviceId,int mibNo)
        {
            bool result = false;
            lock (syncer)
            {
                using (SQLiteConnection conn = new SQLiteConnection(this._conn))
                {
                    try
                    {
                        conn.Open();
                        SQLiteTransaction trans = conn.BeginTransaction();

                        #region Commands
                        string strCommands = string.Empty;

                        //Update
                        strCommands = @"Update DeviceRecords Set ModifyDateTime=@ModifyDateTime,MIB=@MIB Where ID=@ID;";

                        if (!string.IsNullOrEmpty(strCommands))
                        {
                            result = conn.Execute(strCommands, new { ID = deviceId, MIB = mibNo, ModifyDateTime=DateTime.Now }, trans) > 0;
                        }
                        #endregion

                        trans.Commit();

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

        #endregion

        #region Load Exception Log
        /// <summary>
        /// Returns the newest exception rows, newest first. The int top is formatted straight into
        /// LIMIT, so 0 returns nothing and, under SQLite rules, a negative value returns every row.
        /// </summary>
        public List<ExceptionInfoClass.Row> LoadExceptionLog(int top = 10)
        {
            List<ExceptionInfoClass.Row> result = new List<ExceptionInfoClass.Row>();
            try
            {
                lock (syncer)
                {
                    using (SQLiteConnection conn = new SQLiteConnection(this._conn))
                    {
                        conn.Open();

                        string strCommands = $"SELECT * FROM [ExceptionLog] ORDER By ExDateTime DESC LIMIT {top};";

                        // Dapper maps the result columns by name onto ExceptionInfoClass.Row
                        // properties.
                        result = conn.Query<ExceptionInfoClass.Row>(strCommands).ToList();

                        conn.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return result;
        }


        #endregion

        #region Backup

        /// <summary>
        /// Opens a SQL Server connection built from info and returns one string made of product
        /// name, version, patch level and edition, separated by spaces. Connection or query errors
        /// propagate.
        /// </summary>
        public string SqlVersion(MsSqlInfoClass info)
        {
            string version = string.Empty;
            using (SqlConnection conn = new SqlConnection(this._connMsSQL(info)))
            {

                try
                {

                    conn.Open();

                    string cmd = $@"SELECT
                                            'Microsoft SQL Server '+ 
		                                    CAST(SERVERPROPERTY('productversion') AS nvarchar) + ' ' + 
		                                    CAST(SERVERPROPERTY ('productlevel') AS nvarchar) + ' ' + 
		                                    CAST(SERVERPROPERTY ('edition') AS nvarchar)";

                    // The query always yields a single row, and FirstOrDefault turns a NULL value
                    // into a null string.
                    version = conn.Query<string>(cmd).FirstOrDefault();

                    conn.Close();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }


            return version;
        }
        #endregion

        #region Get DateTime
        /// <summary>
        /// Returns the cached monitor start time. On a cache miss it takes the earliest WindowsInfo
        /// record since local midnight, shifted by addMins, and uses it only when it falls on
        /// today's date and is earlier than now. Otherwise it uses the current time.
        /// </summary>
        public DateTime GetInitDateTime(int addMins = 0)
        {
            // A cached value short-circuits everything below, so addMins only matters on the first
            // call after the cache expires.
            string initDatetime = MemoryCache<string>.Get("monitorInitDateTime");

            if (initDatetime == null || string.IsNullOrEmpty(initDatetime.EmptyIfNull()))
            {
                initDatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                DateTime result = DateTime.Now;

                #region Lock
                lock (syncer)
                {
                    using (SQLiteConnection conn = new SQLiteConnection(this._conn))
                    {
                        try
                        {
                            conn.Open();

                            string sql = @"SELECT RecordDateTime FROM WindowsInfo WHERE RecordDateTime >= @QDT ORDER BY RecordDateTime LIMIT 1";

                            if (!string.IsNullOrEmpty(sql))
                            {
                                DateTime qDt = DateTime.Now;
                                // With a shift of a day or more the search starts from yesterday's
                                // midnight. For example, a first record yesterday at 09:00 with
                                // addMins 1440 becomes today 09:00, which can still pass the
                                // same-day test.
                                if (addMins >= 1440) qDt = qDt.AddDays(-1);

                                // When no row matches, FirstOrDefault gives DateTime.MinValue. Its
                                // date never equals today, so the current time is kept.
                                result = conn.Query<DateTime>(sql, new { QDT = qDt.ToString("yyyy-MM-dd 00:00:00.000") }).FirstOrDefault();

                                // For example, with now at 14:30, a first record today at 08:05
                                // and addMins 30, the result is 08:35, which is cached.
                                if (addMins > 0) result = result.AddMinutes(addMins);
                            }

                            conn.Close();
                        }
                        catch (Exception)
                        {
                            // Falling back to the current time is safe because it is never earlier
                            // than initDatetime, so initDatetime is kept.
                            result = DateTime.Now;
                        }
                    }
                }
                #endregion

                // Both checks are needed: the date check rejects MinValue and shifted values that
                // land on another day, and the comparison keeps the earlier of the two times.
                if (result.Date == DateTime.Parse(initDatetime).Date)
                {
                    if (result < DateTime.Parse(initDatetime))
                    {
                        initDatetime = result.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }

                // The one-day expiration makes the start time be worked out again at most about
                // daily. These settings are applied before Set so they govern the stored entry.
                MemoryCache<string>.Expiration = TimeSpan.FromDays(1);
                MemoryCache<string>.MaintenanceStep = TimeSpan.FromHours(16);
                MemoryCache<string>.Set("monitorInitDateTime", initDatetime);
            }

            return DateTime.Parse(initDatetime);
        }

        /// <summary>
        /// Returns the cached device update time. On a miss it caches and returns a fixed early
        /// default, so any real update time compares as newer.
        /// </summary>
        public DateTime GetDevicesUpdateTime()
        {
            string devicesUpdateDateTime = MemoryCache<string>.Get("devicesUpdateDateTime");

            if (devicesUpdateDateTime == null || string.IsNullOrEmpty(devicesUpdateDateTime.EmptyIfNull()))
            {
                devicesUpdateDateTime = "2000-01-01 00:00:00.000";

                MemoryCache<string>.Expiration = TimeSpan.FromDays(1);
                MemoryCache<string>.MaintenanceStep = TimeSpan.FromHours(16);
                MemoryCache<string>.Set("devicesUpdateDateTime", devicesUpdateDateTime);
            }
            return DateTime.Parse(devicesUpdateDateTime);
        }
        #endregion

        /// <summary>
        /// Stores the string unchanged, so it must be parseable by DateTime.Parse, or
        /// GetDevicesUpdateTime will throw on its next cache hit.
        /// </summary>
        public void SetDevicesUpdateTime(String updateDateTime)
        {
            MemoryCache<string>.Set("devicesUpdateDateTime", updateDateTime);
        }


        #region Execute SQL
        /// <summary>
        /// Deletes exception rows older than seven days from now, records the purge in DbLog, and
        /// then compacts the database file.
        /// </summary>
        public void ClearExLog()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(this._conn))
                {
                    try
                    {
                        conn.Open();
                        SQLiteTransaction trans = conn.BeginTransaction();

                        #region Commands
                        DateTime cleanDate = DateTime.Now.AddDays(-7);

                        string strCommands = @"   Delete From ExceptionLog Where ExDateTime < @CleanDate;";

                        // Rows stamped exactly at the cut-off are kept, because the comparison is
                        // strict.
                        conn.Execute(strCommands, new { CleanDate = cleanDate }, trans);
                        #endregion

                        //add log
                        conn.Execute($"Insert Into DbLog(CmdType,CmdMemo) Values('DELETE','插件定期自動刪除{cleanDate.ToString("yyyy-MM-dd")}前所有記錄');", null, trans);

                        trans.Commit();

                        // VACUUM runs only after Commit because SQLite cannot vacuum inside an
                        // open transaction. Deleted pages are released only after this step.
                        SQLiteCommand command = conn.CreateCommand();
                        command.CommandText = "vacuum; ";
                        command.ExecuteNonQuery();

                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Purges every monitoring table, alarms and the exception log of rows older than CleanDate
        /// in one transaction, logs the purge in DbLog, and then vacuums. Any failing statement
        /// rolls back every delete.
        /// </summary>
        public void ClearTable(DateTime CleanDate)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(this._conn))
                {
                    try
                    {
                        conn.Open();
                        SQLiteTransaction trans = conn.BeginTransaction();

                        #region Commands

                        // All the statements share the single @CleanDate parameter. AlarmRecords
                        // filters on RecordTime and ExceptionLog on ExDateTime, while the others
                        // use RecordDateTime.
                        string strCommands = @"   Delete From AlarmRecords Where RecordTime < @CleanDate;
                                                    Delete From DiskInfo Where RecordDateTime < @CleanDate;
                                                    Delete From EsxiInfo Where RecordDateTime < @CleanDate;
                                                    Delete From ExceptionLog Where ExDateTime < @CleanDate;
                                                    Delete From FirewallInfo Where RecordDateTime < @CleanDate;
                                                    Delete From FlowInfo Where RecordDateTime < @CleanDate;
                                                    Delete From HardwareInfo Where RecordDateTime < @CleanDate;
                                                    Delete From LinuxInfo Where RecordDateTime < @CleanDate;
                                                    Delete From MacInfo Where RecordDateTime < @CleanDate;
                                                    Delete From MsSqlInfo Where RecordDateTime < @CleanDate;
                                                    Delete From NasInfo Where RecordDateTime < @CleanDate;
                                                    Delete From OutlookInfo Where RecordDateTime < @CleanDate;
                                                    Delete From RaidInfo Where RecordDateTime < @CleanDate;
                                                    Delete From SoftwareInfo Where RecordDateTime < @CleanDate;
                                                    Delete From SwitchInfo Where RecordDateTime < @CleanDate;
                                                    Delete From UpsInfo Where RecordDateTime < @CleanDate;
                                                    Delete From VeeamInfo Where RecordDateTime < @CleanDate;
                                                    Delete From WindowsInfo Where RecordDateTime < @CleanDate;";

                        conn.Execute(strCommands, new { CleanDate = CleanDate }, trans);
                        #endregion

                        //add log
                        conn.Execute($"Insert Into DbLog(CmdType,CmdMemo) Values('DELETE','透過智能工具人為刪除{CleanDate.ToString("yyyy-MM-dd")}前所有記錄');", null, trans);

                        trans.Commit();

                        // Vacuuming after the commit shrinks the file. If this step throws, the
                        // deletes stay committed and the error still reaches the caller.
                        SQLiteCommand command = conn.CreateCommand();
                        command.CommandText = "vacuum; ";
                        command.ExecuteNonQuery();

                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion
    }


}
