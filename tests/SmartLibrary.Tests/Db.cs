using System;
using System.Data.SQLite;
using System.IO;
using Dapper;
using Xunit;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartLibrary.Tests
{
    /// <summary>
    /// The library's database file (SmartLibrary.db in the base directory), removed once per run so
    /// the library creates it afresh; Exec reaches it directly to plant old rows.
    /// </summary>
    static class Db
    {
        static readonly string File = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartLibrary.db");
        static Db() { System.IO.File.Delete(File); }

        public static DbActionControl Control() => new DbActionControl();

        public static T Scalar<T>(string sql, object args = null)
        {
            new DbActionControl().LoadSetting(); // creates the file when missing
            using (var conn = new SQLiteConnection($"Data Source={File};BinaryGUID=False;Pooling=true"))
                return conn.ExecuteScalar<T>(sql, args);
        }

        public static void Exec(string sql, object args = null) { Scalar<object>(sql, args); }

        public static DeviceInfoClass.Row Device(DeviceInfoClass.Item item, string ip = "127.0.0.1")
        {
            var row = new DeviceInfoClass.Row { Ip = ip, No = (int)item, isAuth = "1", Name = "dev" };
            new DbActionControl().UpdateDevice(row);
            MemoryCache<System.Collections.Generic.List<DeviceInfoClass.Row>>.Remove("deviceRecords");
            return row;
        }
    }
}
