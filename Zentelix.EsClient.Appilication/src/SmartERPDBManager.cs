/*
 * Supplies this product's common-database and common-table names and lists the database names
 * stored in a configured common table. Of the three managers registered in ProductDBManagerBase,
 * this one uses its own CommonDBName constant, while the other two share one.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 智能企业产品的DBManager(超智慧)
    /// </summary>
    public sealed class SmartERPDBManager : ProductDBManagerBase
    {
        private const string LOG_NAME = "SmartERPDBManager";
        protected override string LogFileName { get { return LOG_NAME; } }

        private const string DSCSYS = "SMARTDSCSYS"; // 共用DB
        private const string DSCMB = "DSCMB"; // 共用DB的主要Table

        public override string CommonDBName { get { return DSCSYS; } }
        public override string CommonDBTableName { get { return DSCMB; } }
        #region override

        public override List<string> GetDetectDBs(DBConnectSetting dbConnectSetting)
        {
            // 获取当前包含的DB
            List<string> lst = new List<string>();
            // Uses the setting's CommonDBName and CommonTableName, not this class's constants,
            // which feed only the existence checks in ProductDBManagerBase.
            string connectionstring = GetSqlConnectionString(dbConnectSetting.ServerName, dbConnectSetting.IsIntegratedSecurity, dbConnectSetting.Account, dbConnectSetting.CurrentPassword(), dbConnectSetting.CommonDBName);
            using (SqlConnection cn = new SqlConnection(connectionstring))
            using (SqlCommand sqlCmd = new SqlCommand("SELECT ISNULL(MB003,'') AS MB003 FROM " + QuoteTableName(dbConnectSetting.CommonTableName), cn))
            {
                // Returns one entry per row, reading a NULL MB003 as an empty string. Errors are
                // not caught here and reach DBConfigManager, which logs them.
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
