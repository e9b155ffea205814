/*
 * Supplies this product's common-database and common-table names and lists the database names
 * recorded in a configured common table. DBConfigManager calls GetDetectDBs for each setting of
 * this product, and the connection and quoting helpers come from ProductDBManagerBase.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Zentelix.EsClient.Appilication
{
    public class CosmosERPDBManager : ProductDBManagerBase
    {
        private const string LOG_NAME = "CosmosERPDBManager";
        protected override string LogFileName { get { return LOG_NAME; } }

        private const string DSCSYS = "DSCSYS"; // 共用DB
        private const string DSCMB = "DSCMB"; // 共用DB的主要Table


        public override string CommonDBName { get { return DSCSYS; } }
        public override string CommonDBTableName { get { return DSCMB; } }

        // 获取DBName
        public override List<string> GetDetectDBs(DBConnectSetting dbConnectSetting)
        {
            List<string> lst = new List<string>();
            // Connects to the database named by the setting's own CommonDBName, not the constant
            // above, using the decrypted password.
            string connectionstring = GetSqlConnectionString(dbConnectSetting.ServerName, dbConnectSetting.IsIntegratedSecurity, dbConnectSetting.Account, dbConnectSetting.CurrentPassword(), dbConnectSetting.CommonDBName);
            using (SqlConnection cn = new SqlConnection(connectionstring))
            using (SqlCommand sqlCmd = new SqlCommand("SELECT ISNULL(MB003,'') AS MB003 FROM " + QuoteTableName(dbConnectSetting.CommonTableName), cn))
            {
                // Each row's MB003 value becomes one entry, and ISNULL turns NULL into an empty
                // string. Connection and SQL errors are not caught here and reach the caller.
                cn.Open();
                SqlDataReader sdr = sqlCmd.ExecuteReader();
                while (sdr.Read())
                {
                    lst.Add(sdr["MB003"].ToString());
                }
            }
            return lst;
        }
    }
}
