/*
 * Pairs a list of SQL Server instances with a list of databases.
 */
using System.Collections.Generic;

namespace Zentelix.EsPlugin.Mars
{
    public class SqlServerAndDatabaseInfo
    {
        public List<SqlServerInfo> SqlServers { get; set; }

        public List<DatabaseInfo> Databases { get; set; }
    }
}
