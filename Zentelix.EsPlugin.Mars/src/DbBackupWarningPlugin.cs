/*
 * Gathers recent full and differential SQL Server backup records for every configured database and
 * returns them as JSON. Execute reads the connection list from IDBConfigService, builds a
 * connection string per database and calls GetAccountDataBaseBackupLog with a cutoff of midnight
 * yesterday. That method first calls GetSqlInstanse on its own connection to learn the server and
 * instance names, then reads msdb.dbo.backupset. A database with no matching rows yields one entry
 * flagged as not successful. SQL errors are logged through Log and do not stop the loop over the
 * other databases.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Mars;
using System.Data.SqlClient;
using Zentelix.Common;


namespace Zentelix.EsPlugin.Mars
{
    public class DbBackupWarningPlugin : ServiceComponent, IPlugin
    {
        /// <summary>
        /// Yields one row with the server name first and the instance name second; ISNULL turns the
        /// NULL reported for a default instance into MSSQLSERVER.
        /// </summary>
        private const string QuerySqlServer =
    @"create table #SVer(ID int,  Name  sysname, Internal_Value int, Value nvarchar(512))
insert #SVer exec master.dbo.xp_msver
SELECT
SERVERPROPERTY(N'ServerName') AS [ServerName],
CAST(ISNULL(SERVERPROPERTY(N'InstanceName'),N'MSSQLSERVER')AS sysname) AS [InstanceName]
drop table #SVer";

        /// <summary>
        /// Filters on the two parameters set in GetAccountDataBaseBackupLog; the SELECT order is
        /// the ordinal order read there, so reordering these columns breaks the GetString and
        /// GetDecimal calls.
        /// </summary>
        private const string QueryDbBackupLog =
        @"/*  查詢完整備份或差異備份最後備份日期 */
SELECT server_name, database_name, backup_finish_date , type, backup_size,  name
FROM msdb.dbo.backupset b 
WHERE 
b.database_name = @databaseName and backup_finish_date >= @queryDate
and b.type in ('D','I') 
/*  備份類型:'D':資料庫完整備份,'I':資料庫差異備份,
'L':資料庫交易記錄備份
'F':檔案或檔案群組
'G':差異檔案
'P':部分
'Q':差異部分
*/
";
        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            // The cutoff is the start of the previous day, not 24 hours back: run at 09:30, the
            // window covers about the last 33.5 hours.
            DateTime yesterday = DateTime.Now.AddDays(-1);
            // 獲得數據庫日志數組信息
            List<DataBaseBackupLog> list = new List<DataBaseBackupLog>();
            IDBConfigService configService;
            // Without the configuration service there is nothing to scan, so the plugin reports
            // failure with an empty message.
            if (!TryGetService(null, out configService))
            {
                return new PluginExecuteResult(false, "");
            }
            // Each dictionary entry holds a list of DBConnectionInfo, and each of those names one
            // database to check, so the result holds at least one entry per database.
            Dictionary<string, List<DBConnectionInfo>> connections = configService.GetDBConnectionInfoDic();
            if(connections != null)
            {
                foreach (var tenant in connections)
                {
                    foreach (var con in tenant.Value)
                    {
                        // Uses SQL authentication with the stored account and password and
                        // connects straight into the database being checked; the same string is
                        // used for both connections opened per database.
                        string connectionString =  @"Data Source=" + con.ServerName + ";" + "Initial Catalog=" + con.DBName + ";" + "User ID=" + con.Account + ";Pwd=" + con.Password + ";Pooling=true;Max Pool Size=4000";
                        string db = con.DBName;
                        // The cutoff goes in as text in the form yyyy-MM-dd 00:00:00 and is
                        // compared with backup_finish_date on the server.
                        List<DataBaseBackupLog> tempbackuplogs =  GetAccountDataBaseBackupLog(connectionString,db, yesterday.ToString("yyyy-MM-dd 00:00:00"));
                        list.AddRange(tempbackuplogs);
                    }
                }
            }
            else
                return new PluginExecuteResult(false, "");
            
            // Success is reported even when every entry has IsSuccessed false; callers must read
            // the flags in the JSON to find databases without a recent backup.
            return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(list));
        }

        private SqlServerInfo GetSqlInstanse(string connnectString, string queryDataBaseName)
        {
            // Returned even after a failure, so the caller gets null names rather than an
            // exception when the instance cannot be reached.
            SqlServerInfo sqlInstanceInfo = new SqlServerInfo();
            try
            {
                using (SqlConnection connection = new SqlConnection(connnectString))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand() { CommandText = string.Format(QuerySqlServer, queryDataBaseName), CommandTimeout = 600, Connection = connection })
                    {
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            // Only the first row is read; its columns follow the SELECT order in
                            // QuerySqlServer.
                            dr.Read();
                            sqlInstanceInfo.ServerName = dr.GetString(0);
                            sqlInstanceInfo.InstanceName = dr.GetString(1);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log(ex);
            }
            return sqlInstanceInfo;
        }


       

        /// <summary>
        ///  请求指定数据库的备份信息
        /// </summary>
        /// <param name="connnectString">数据库连接字符串</param>
        /// <param name="queryDataBaseName">数据库名称</param>
        /// <param name="querydate">查询的起始日期</param>
        /// <returns>数据库日志备份信息</returns>
        private List<DataBaseBackupLog> GetAccountDataBaseBackupLog(string connnectString, string queryDataBaseName, string querydate)
        {
            List<DataBaseBackupLog> backupLogList = new List<DataBaseBackupLog>();
            // The instance is looked up first because backupset rows carry a server name but no
            // instance name, and the failure entry below needs both names.
            SqlServerInfo sqlInstanceInfo = GetSqlInstanse(connnectString, queryDataBaseName);
            try
            {
                using (SqlConnection connection = new SqlConnection(connnectString))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand() { CommandText = QueryDbBackupLog, CommandTimeout = 600, Connection = connection })
                    {
                        // A null name or date becomes DBNull, so the WHERE comparison matches no
                        // rows and the failure entry below is produced.
                        command.Parameters.AddWithValue("@databaseName", (object)queryDataBaseName ?? DBNull.Value);
                        command.Parameters.AddWithValue("@queryDate", (object)querydate ?? DBNull.Value);
                        using (SqlDataReader dr = command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                //結構為 備份服務器名稱,資料庫名稱,備份完成日期,備份類型,備份大小,備份名稱
                                //特別注意MSSQL數據庫的備份名稱是取自分區名稱，並不是文件名稱
                                backupLogList.Add(
                                    new DataBaseBackupLog() {
                                        ServerName = dr.GetString(0),
                                        InstanceName = sqlInstanceInfo.InstanceName,
                                        DataBaseName = dr.GetString(1),
                                        IsSuccessed = true,
                                        BackUpDate = dr.GetDateTime(2),
                                        BackUpType = dr.GetString(3),
                                        BackUpSize = dr.GetDecimal(4),
                                        BackUpName = dr.IsDBNull(5) ? null : dr.GetString(5)
                                    });
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Rows read before an error stay in the list.
                Log(ex);
            }
            // No rows, whether from no recent backup, a connection failure or a query error, give
            // a single entry with IsSuccessed false so the database still appears in the report.
            if (backupLogList == null || !(backupLogList.Count > 0))
                backupLogList.Add(new DataBaseBackupLog() { 
                    ServerName = sqlInstanceInfo.ServerName,
                    InstanceName = sqlInstanceInfo.InstanceName,
                    DataBaseName = queryDataBaseName,IsSuccessed = false
                });
            return backupLogList;
        }

        /// <summary>
        /// Every exception is filed under the same source and method tags, whichever method caught
        /// it.
        /// </summary>
        private static void Log(Exception ex)
        {
            FileLog.LogException("DbBackupWarningPlugin", "Execute", ex);
        }
      
    }
}
