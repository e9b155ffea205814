using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Mars;

namespace Plugins.Tests
{
    public class DbBackupWarningTests
    {
        private static List<DataBaseBackupLog> Run(params object[] dbAndBackup)
        {
            var server = new SqlServerStub.TdsServer();
            server.Start(0, Env.NewDir("sql"));
            try
            {
                Env.Sql(server, "master", "CREATE DATABASE msdb");
                Env.Sql(server, "msdb", "CREATE TABLE backupset(server_name NVARCHAR(128), database_name NVARCHAR(128), backup_finish_date DATETIME, type NVARCHAR(1), backup_size NUMERIC(20,0), name NVARCHAR(128))");
                var config = new TestDBConfig();
                var list = new List<DBConnectionInfo>();
                for (int i = 0; i < dbAndBackup.Length; i += 3)
                {
                    string db = (string)dbAndBackup[i];
                    Env.Sql(server, "master", "CREATE DATABASE " + db);
                    Env.Sql(server, "msdb", "INSERT INTO backupset VALUES ('SQLHOST', @p0, @p1, @p2, 1048576, NULL)",
                        db, ((DateTime)dbAndBackup[i + 1]).ToString("yyyy-MM-dd HH:mm:ss"), dbAndBackup[i + 2]);
                    list.Add(new DBConnectionInfo("127.0.0.1," + server.Port, false, db, "sa", "x"));
                }
                config.Dic["E10"] = list;
                Env.Register<IDBConfigService>(config);

                PluginExecuteResult result = new DbBackupWarningPlugin().Execute();

                Assert.True(result.NeedUpload);
                return JsonConvert.DeserializeObject<List<DataBaseBackupLog>>(result.DataContent);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void FlagsDatabaseWithoutFullOrDifferentialBackupSinceYesterday()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            var logs = Run("DBFULL", yesterday.AddHours(22), "D", "DBDIFF", DateTime.Now, "I", "DBLOG", DateTime.Now, "L");

            Assert.Equal(3, logs.Count);
            Assert.True(logs[0].IsSuccessed);
            Assert.Equal("D", logs[0].BackUpType);
            Assert.Equal("MSSQLSERVER", logs[0].InstanceName);
            Assert.True(logs[1].IsSuccessed);
            Assert.False(logs[2].IsSuccessed);
            Assert.Equal("DBLOG", logs[2].DataBaseName);
        }

        [Fact]
        public void BackupAtMidnightYesterdayCountsAndOneSecondEarlierDoesNot()
        {
            DateTime yesterday = DateTime.Today.AddDays(-1);
            var logs = Run("DBYESTERDAY", yesterday, "D", "DBDAYBEFORE", yesterday.AddSeconds(-1), "D");

            Assert.True(logs[0].IsSuccessed);
            Assert.Equal(yesterday, logs[0].BackUpDate);
            Assert.False(logs[1].IsSuccessed);
            Assert.Equal("DBDAYBEFORE", logs[1].DataBaseName);
        }
    }
}
