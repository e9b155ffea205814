/*
 * Database probing contract. It exposes a common database and table name, lists a server's
 * databases, checks whether the common database and table exist, and returns databases to detect
 * for a connection setting.
 */
using System;
using System.Collections.Generic;

namespace Zentelix.EsClient.Appilication
{
    public interface IProductDBManager
    {
        string CommonDBName { get; }
        string CommonDBTableName { get; }
        Boolean TryGetDBList(String serverName, Boolean isIntegratedSecurity, out List<String> list, String account = null, String pwd = null);
        /// <summary>
        /// checkCommonTable defaults to true, so the table check is requested unless the caller
        /// passes false.
        /// </summary>
        bool CheckCommonDBExist(string serverName, bool isIntegratedSecurity, out List<string> list, string account = null, string pwd = null, bool checkCommonTable = true);
        bool CheckCommonDBTableExist(string serverName, bool isIntegratedSecurity, string account, string pwd, string dbName);
        List<string> GetDetectDBs(DBConnectSetting dbConnectSetting);
    }
}
