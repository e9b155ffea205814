/*
 * Base class for the per-product database managers and home of the shared SQL Server helpers. A
 * static constructor registers one manager instance per product code, and TryGetDBManager hands
 * these out. Subclasses supply only a log name, the common database and table names, and how to
 * list detected databases. The instance checks connect to a server, look for the subclass's common
 * database in sys.databases and then for its table, and report every database on the server.
 * GetSqlConnectionString assembles all connection strings and quotes account and password values
 * so that a semicolon inside them stays part of the value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text;
using Zentelix.Common;

namespace Zentelix.EsClient.Appilication
{
    public abstract class ProductDBManagerBase : IProductDBManager
    {
        static ProductDBManagerBase()
        {
            // The same instance serves every lookup for its code for the life of the process.
            Dictionary<string, IProductDBManager> dic = new Dictionary<string, IProductDBManager>();
            dic.Add("02", new WorkflowDBManager());
            dic.Add("10", new SmartERPDBManager());
            dic.Add("61", new CosmosERPDBManager());
            _dic = dic;
        }

        private static Dictionary<string, IProductDBManager> _dic;
        #region Abstract

        protected abstract string LogFileName { get; }
        public abstract string CommonDBName { get; }
        public abstract string CommonDBTableName { get; }
        public abstract List<string> GetDetectDBs(DBConnectSetting dbConnectSetting);
        #endregion

        public static bool TryGetDBManager(string productCode, out IProductDBManager dbManager)
        {
            // An unknown code gives false and a null manager. A null code makes the dictionary
            // lookup throw ArgumentNullException.
            if (_dic.TryGetValue(productCode, out dbManager))
            {
                return true;
            }
            dbManager = null;
            return false;
        }

        /// <summary>
        /// 检查数据库连接
        /// </summary>
        /// <returns></returns>
        public static bool CheckDBConnection(string serverName, bool isIntegratedSecurity, out string errorMsg, string account = null, string pwd = null)
        {
            bool isConnected = false;
            errorMsg = null;
            try
            {
                // No database name is given, so the login's default database is used. Only opening
                // the connection is tested.
                string connectString = GetSqlConnectionString(serverName, isIntegratedSecurity, account, pwd);
                using (SqlConnection cn = new SqlConnection(connectString))
                {
                    cn.Open();
                    isConnected = true;
                }
            }
            catch (Exception ex)
            {
                FileLog.LogException("ProductDBManagerBase", "CheckDBConnection error.", ex);
                // This static method has no subclass LogFileName, so it logs under a fixed name
                // and returns the exception message through errorMsg.
                errorMsg = ex.Message.ToString();
            }
            return isConnected;
        }



        /// <summary>
        /// 取得Sql数据库连接字符串
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="account"></param>
        /// <param name="pwd"></param>
        /// <param name="dbName"></param>
        public static string GetSqlConnectionString(string serverName, bool isIntegratedSecurity, string account = null, string pwd = null, string dbName = null, int? maxPoolSize = null, int? timeout = null)
        {
            // Builds the string in a fixed order: server, optional catalog, credentials, then
            // optional pooling and timeout. Example: ("srv", false, "u1", "p;w", "db1", 50) gives
            // Data Source=srv; Initial Catalog=db1; User ID=u1; Password="p;w"; Pooling=true; Max
            // Pool Size=50;
            StringBuilder connectionString = new StringBuilder("Data Source=");
            connectionString.Append(serverName);
            // A null or blank dbName leaves out Initial Catalog, so the server uses the login's
            // default database.
            if (!string.IsNullOrWhiteSpace(dbName))
            {
                connectionString.Append("; Initial Catalog=");
                connectionString.Append(dbName);
            }
            // With integrated security, the account and password are left out entirely.
            if (isIntegratedSecurity)
            {
                connectionString.Append("; Integrated Security=True");
            }
            else
            {
                connectionString.Append("; User ID=");
                connectionString.Append(QuoteConnectionValue(account));
                connectionString.Append("; Password=");
                connectionString.Append(QuoteConnectionValue(pwd));
            }
            connectionString.Append(";");

            // Pooling options appear only when a pool size is given. A timeout alone adds just
            // Connection Timeout.
            if (maxPoolSize.HasValue)
            {
                connectionString.Append(" Pooling=true; Max Pool Size=");
                connectionString.Append(maxPoolSize.Value);
                connectionString.Append(";");
            }
            if (timeout.HasValue)
            {
                connectionString.Append(" Connection Timeout=");
                connectionString.Append(timeout.Value);
                connectionString.Append(";");
            }
            return connectionString.ToString();
        }

        /// <summary>
        /// 连接字符串值含分号、引号或首尾空白时以双引号括起，内部双引号加倍
        /// </summary>
        private static string QuoteConnectionValue(string value)
        {
            // Null and empty values pass through unchanged. Append then writes nothing, which
            // gives "User ID=;".
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            // A value with no semicolon, single or double quote, and no leading or trailing
            // whitespace is returned as is. Example: x"y becomes "x""y", and a value with a
            // leading space is wrapped in double quotes without other change.
            if (value.IndexOfAny(new[] { ';', '\'', '"' }) < 0 && value.Trim() == value)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// 以方括号引用表名，各部分分别引用
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        protected static string QuoteTableName(string tableName)
        {
            // Null or blank names are returned unchanged, so the calling query has no table name
            // and fails when it runs.
            if (string.IsNullOrWhiteSpace(tableName))
            {
                return tableName;
            }
            // Each dot-separated part is trimmed, stripped of leading [ and trailing ], has any
            // inner ] doubled, and is bracketed again. Example: dbo.[DSCMB] becomes [dbo].[DSCMB],
            // and a]b becomes [a]]b]. A dot inside a name is treated as a separator.
            string[] parts = tableName.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = "[" + parts[i].Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]";
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// 尝试得到数据库连接列表
        /// </summary>
        /// <param name="lst"></param>
        /// <returns></returns>
        public virtual bool TryGetDBList(string serverName, bool isIntegratedSecurity, out List<string> list, string account = null, string pwd = null)
        {
            // The list is created before the try, so callers always get a non-null list. After a
            // failure it may hold the names read before the error.
            list = new List<string>();
            try
            {
                string connectionString = GetSqlConnectionString(
                    serverName, isIntegratedSecurity, account, pwd
                    );
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    // The Databases schema collection of SqlConnection gives one row per database,
                    // with its name in database_name.
                    DataTable dt = cn.GetSchema("Databases");
                    foreach (DataRow row in dt.Rows)
                    {
                        list.Add(row.Field<string>("database_name"));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("get db list error.", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查是否存在公用DB
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public virtual bool CheckCommonDBExist(string serverName, bool isIntegratedSecurity, out List<string> list, string account = null, string pwd = null, bool checkCommonTable = true)
        {
            bool isExist = false;
            list = null;
            // Uses this manager's own CommonDBName constant, unlike GetDetectDBs, which uses the
            // name stored in the setting.
            string commonDBName = CommonDBName;

            // The name is passed as a parameter and compared as a value. The query returns
            // database_id, or no row at all.
            string sql = "SELECT database_id FROM sys.databases WHERE Name = @COMMONDB_NAME";
            try
            {
                string connectionString = GetSqlConnectionString(
                    serverName, isIntegratedSecurity, account, pwd
                    );
                using (SqlConnection cn = new SqlConnection(connectionString))
                using (SqlCommand sqlCmd = new SqlCommand(sql, cn))
                {
                    sqlCmd.Parameters.AddWithValue("COMMONDB_NAME", commonDBName);
                    cn.Open();
                    int count = 0;
                    object obj = sqlCmd.ExecuteScalar();
                    // No row gives null, and count stays 0. An existing database gives its
                    // positive id. Example: id 7 gives count 7, which gives true.
                    if (obj != null)
                    {
                        int.TryParse(obj.ToString(), out count);
                    }
                    isExist = (count > 0);
                }

                // The table check opens a second connection, this time directly into the common
                // database.
                if (checkCommonTable && isExist)
                {
                    // 检查主要Table是否存在
                    isExist = CheckCommonDBTableExist(serverName, isIntegratedSecurity, account, pwd, commonDBName);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("CheckCommonDBExist error.", ex);
                isExist = false;
            }

            // Runs on every path, including after an error, so list is filled even when the result
            // is false. It may be empty, and it uses its own connection.
            TryGetDBList(serverName, isIntegratedSecurity, out list, account, pwd);
            return isExist;
        }

        /// <summary>
        /// 检查是否存在公用DB主要Table,主要是数据迁移重建之后，会出现公用DB存在，但主要Table不存在的情况
        /// </summary>
        /// <param name="serverName"></param>
        /// <returns></returns>
        public virtual bool CheckCommonDBTableExist(string serverName, bool isIntegratedSecurity, string account, string pwd, string dbName)
        {
            bool isExist = false;
            // OBJECT_ID with type 'U' matches only user tables, so a view with that name counts as
            // missing. The query always returns one row, holding 1 or 0.
            string sql = @"SELECT CASE WHEN OBJECT_ID(@COMMONDB_TABLE_NAME, 'U') IS NOT NULL THEN 1 ELSE 0 END";

            try
            {
                // Connects into dbName, so an unqualified table name is resolved against the
                // user's default schema in that database.
                string connectionString = GetSqlConnectionString(
                    serverName, isIntegratedSecurity, account, pwd, dbName
                    );
                using (SqlConnection cn = new SqlConnection(connectionString))
                using (SqlCommand sqlCmd = new SqlCommand(sql, cn))
                {
                    // Looks up the subclass's CommonDBTableName, not the table name stored in the
                    // setting.
                    sqlCmd.Parameters.AddWithValue("COMMONDB_TABLE_NAME", CommonDBTableName);
                    cn.Open();
                    int count = 0;
                    object obj = sqlCmd.ExecuteScalar();
                    if (obj != null)
                    {
                        int.TryParse(obj.ToString(), out count);
                    }
                    isExist = (count > 0);

                }
            }
            catch (Exception ex)
            {
                ExceptionLog("CheckCommonDBTableExist error.", ex);
                isExist = false;
            }

            return isExist;
        }

        protected void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }
        [Conditional("DEBUG")]
        protected void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }
    }
}
