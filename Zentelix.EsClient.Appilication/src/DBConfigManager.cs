/*
 * Builds and caches the SQL Server connections to use for each product code.
 * GetDBConnectionInfoDic reads the stored DBConfig and keeps only settings whose product code has
 * a registered manager. For each product it adds one common-database entry, then one entry per
 * database that manager detects on the server. The result stays cached in a field until Reload
 * clears it, and GetCurrentProductDBConnectionInfoList reads through that cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Zentelix.Common;

namespace Zentelix.EsClient.Appilication
{
    internal sealed class DBConfigManager : ServiceComponent, IDBConfigManager
    {
        private static readonly string _configPath = PathUtils.DBConfigPath;
        private const string LogFileName = "DBConfigService";

        /// <summary>
        /// Cache keyed by product code. Null means it has not been built yet or was cleared by
        /// Reload.
        /// </summary>
        private Dictionary<string, List<DBConnectionInfo>> _dbConnectionInfoDic;


        #region IConfigService Members

        public void Reload()
        {
            _dbConnectionInfoDic = null;
        }
        public Dictionary<string, List<DBConnectionInfo>> GetDBConnectionInfoDic()
        {
            // Reads the field into a local once, so a concurrent Reload cannot make the value null
            // between the check and the return.
            var values = _dbConnectionInfoDic;
            if (values != null)
            {
                return values;
            }

            DBConfig config = DBConfigUtils.ReadDBConfig();
            var dbConnectSettings = config.DBConnectSettings;
            values = new Dictionary<string, List<DBConnectionInfo>>();
            List<DBConnectionInfo> serverAddrList;
            IProductDBManager dBManager;

            foreach (DBConnectSetting item in dbConnectSettings)
            {
                var productCode = item.ProductCode;
                // Settings with an unknown product code are skipped and add no key to the result.
                if (!ProductDBManagerBase.TryGetDBManager(productCode, out dBManager)) continue;
                var serverName = item.ServerName;
                var account = item.Account;
                var pwd = item.CurrentPassword();

                // Only the first setting seen for a product adds the common-database entry, with
                // isCommonDB set to true. Later settings for the same product append to the same
                // list. Example: two settings with code 10 on servers A and B give [A common, A's
                // databases, B's databases].
                if (!values.TryGetValue(productCode, out serverAddrList))
                {
                    serverAddrList = new List<DBConnectionInfo>();
                    values.Add(productCode, serverAddrList);
                    serverAddrList.Add(new DBConnectionInfo(serverName, false, item.CommonDBName, account, pwd, true));
                }

                try
                {
                    // Exclusions match database names exactly, using the default string comparer.
                    // A failure here or during detection is logged with the setting's details and
                    // keeps the entries already added, so the product still has its
                    // common-database entry.
                    var excludeDB = new HashSet<string>(item.ExcludeDB);
                    var dbList = dBManager.GetDetectDBs(item);
                    foreach (var dbName in dbList)
                    {
                        if (excludeDB.Contains(dbName)) continue;
                        serverAddrList.Add(new DBConnectionInfo(serverName, false, dbName, account, pwd));
                    }
                }
                catch (Exception ex)
                {
                    var exeMsg = new StringBuilder("serverName:");
                    exeMsg.Append(serverName);
                    exeMsg.Append(" account:");
                    exeMsg.Append(account);
                    exeMsg.Append(" productCode:");
                    exeMsg.Append(productCode);
                    exeMsg.Append(" commonDB:");
                    exeMsg.Append(item.CommonDBName);
                    exeMsg.Append(" commonDBTable:");
                    exeMsg.Append(item.CommonTableName);
                    exeMsg.Append(" GetDetectDBs error.");
                    ExceptionLog(exeMsg.ToString(), ex);
                }
            }

            _dbConnectionInfoDic = values;
            return values;
        }

        public List<DBConnectionInfo> GetCurrentProductDBConnectionInfoList(string productCode)
        {
            var dic = _dbConnectionInfoDic;
            if (dic == null)
            {
                dic = GetDBConnectionInfoDic();
            }
            List<DBConnectionInfo> dbInfoList;
            if (!dic.TryGetValue(productCode, out dbInfoList))
            {
                // An unknown product gets a new empty list, which is not cached. A known product
                // gets the cached list itself, so changes a caller makes to it show up in later
                // lookups.
                dbInfoList = new List<DBConnectionInfo>();
            }
            return dbInfoList;
        }
        #endregion

        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }
        [Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }
    }
}
