/*
 * Holds one server and database pair with its credentials, and lazily builds its SQL Server
 * connection string through ProductDBManagerBase.GetSqlConnectionString.
 */
using System.Data.SqlClient;


namespace Zentelix.EsClient.Appilication
{
    public sealed class DBConnectionInfo
    {
        private string _baseDBConnectionString;

        public DBConnectionInfo(string serverName, bool isIntegratedSecurity, string dbName, string account = null, string pwd = null,
            bool isCommonDB = false, DBType dbType = DBType.Mssql)
        {
            ServerName = serverName;
            IsIntegratedSecurity = isIntegratedSecurity;
            DBName = dbName;
            Account = account;
            // This value goes straight into the connection string, so DBConfigManager passes the
            // decrypted password here, unlike DBConnectSetting.Password.
            Password = pwd;
            IsCommonDB = isCommonDB;
            DBType = dbType;
        }

        public bool IsCommonDB { get; private set; }
        public bool IsIntegratedSecurity { get; set; }
        public string ServerName { get; private set; }
        public string Account { get; }
        public string Password { get; private set; }
        public string DBName { get; private set; }
        public DBType DBType { get; private set; }


        /// <summary>
        /// 获取DB基础连接字符串
        /// </summary>
        /// <param name="maxPoolSize"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public string GetBaseDBConnectionString(int? maxPoolSize = null, int? timeout = null)
        {
            // The string is built only once, and later calls ignore their arguments. Example: if
            // the first call passes maxPoolSize 50, every later result contains Max Pool Size=50,
            // even for a call that passes 100.
            if (string.IsNullOrWhiteSpace(this._baseDBConnectionString))
            {
                _baseDBConnectionString = ProductDBManagerBase.GetSqlConnectionString(
                     this.ServerName, this.IsIntegratedSecurity, this.Account, this.Password, this.DBName, maxPoolSize, timeout
                    );
            }
            return _baseDBConnectionString;
        }
    }
}
