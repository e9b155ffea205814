/*
 * Registered in ProductDBManagerBase's static constructor under code "02". Supplies its
 * common-database and common-table names and lists the database names stored in a configured
 * common table.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 工作流产品的DBManager
    /// </summary>
    public sealed class WorkflowDBManager : ProductDBManagerBase
    {
        private const string LOG_NAME = "WorkflowDBManager";

        protected override string LogFileName { get { return LOG_NAME; } }
        private const string DSCSYS = "DSCSYS"; // 共用DB
        private const string DSCMB = "DSCMB"; // 共用DB的主要Table

        public override string CommonDBName { get { return DSCSYS; } }
        public override string CommonDBTableName { get { return DSCMB; } }
        #region override
        public override List<string> GetDetectDBs(DBConnectSetting dbConnectSetting)
        {
            // 获取当前包含的DB
            List<string> lst = new List<string>();
            // Connects to the database named in the setting, with the decrypted password, rather
            // than to this class's CommonDBName constant.
            string connectionstring = GetSqlConnectionString(dbConnectSetting.ServerName, dbConnectSetting.IsIntegratedSecurity,
                dbConnectSetting.Account, dbConnectSetting.CurrentPassword(), dbConnectSetting.CommonDBName);
            using (SqlConnection cn = new SqlConnection(connectionstring))
            using (SqlCommand sqlCmd = new SqlCommand("SELECT ISNULL(MB003,'') AS MB003 FROM " + QuoteTableName(dbConnectSetting.CommonTableName), cn))
            {
                // Each row's MB003 becomes one entry, and ISNULL turns NULL into an empty string.
                // Errors propagate to DBConfigManager, which logs them and keeps the product's
                // common-database entry.
                cn.Open();
                SqlDataReader sdr = sqlCmd.ExecuteReader();
                while (sdr.Read())
                {
                    lst.Add(sdr["MB003"].ToString());
                }
            }
            return lst;
        }
        #endregion override
    }
}
