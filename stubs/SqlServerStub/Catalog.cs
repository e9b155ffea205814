// Stand-in for Microsoft SQL Server: the server's catalog, read from the data folder
// (<data>/<dbname>.db files and master.db's server_properties table).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace SqlServerStub
{
    internal static class Catalog
    {
        /// <summary>Creates master.db and its server_properties table (with a first set of rows) when missing.</summary>
        public static void EnsureMaster(string dataDir)
        {
            string file = FilePath(dataDir, "master") ?? Path.Combine(dataDir, "master.db");
            using (var conn = new SQLiteConnection("Data Source=" + file))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("SELECT count(*) FROM sqlite_master WHERE name = 'server_properties'", conn))
                    if (Convert.ToInt64(cmd.ExecuteScalar()) > 0) return;
                using (var cmd = new SQLiteCommand(
                    "CREATE TABLE server_properties(name NVARCHAR(128) PRIMARY KEY COLLATE NOCASE, value NVARCHAR(4000));" +
                    "INSERT INTO server_properties VALUES ('ProductVersion','15.0.2000.5'),('ProductLevel','RTM')," +
                    "('Edition','Developer Edition (64-bit)'),('ServerName',@m),('MachineName',@m);", conn))
                {
                    cmd.Parameters.AddWithValue("@m", Environment.MachineName);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Path of the database's file (name matched without regard to case), or null.</summary>
        public static string FilePath(string dataDir, string db)
        {
            if (string.IsNullOrEmpty(db) || db.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) return null;
            return Directory.GetFiles(dataDir, "*.db")
                .FirstOrDefault(f => string.Equals(DbName(f), db, StringComparison.OrdinalIgnoreCase));
        }

        public static string DbName(string file) => Path.GetFileNameWithoutExtension(file);

        public static List<KeyValuePair<string, string>> ServerProperties(string dataDir)
        {
            var list = new List<KeyValuePair<string, string>>();
            using (var conn = new SQLiteConnection("Data Source=" + FilePath(dataDir, "master") + ";Read Only=True"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("SELECT name, value FROM server_properties ORDER BY rowid", conn))
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) list.Add(new KeyValuePair<string, string>(r.GetString(0), r.IsDBNull(1) ? null : r.GetString(1)));
            }
            return list;
        }

        public static object ServerProperty(string dataDir, string name)
        {
            foreach (var p in ServerProperties(dataDir))
                if (string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)) return (object)p.Value ?? DBNull.Value;
            return DBNull.Value;
        }

        /// <summary>ProductVersion as {major, minor, build}; the login and prelogin answers carry it.</summary>
        public static int[] ProductVersion(string dataDir)
        {
            string[] parts = (ServerProperty(dataDir, "ProductVersion") as string ?? "").Split('.');
            var v = new int[3];
            for (int i = 0; i < 3 && i < parts.Length; i++) int.TryParse(parts[i], out v[i]);
            return v;
        }

        /// <summary>Rows of sys.databases: one per *.db file; master 1, tempdb 2, model 3, msdb 4, others 5.. by name.</summary>
        public static List<Tuple<string, int, DateTime>> Databases(string dataDir)
        {
            var system = new[] { "master", "tempdb", "model", "msdb" };
            var list = new List<Tuple<string, int, DateTime>>();
            int next = 5;
            foreach (string f in Directory.GetFiles(dataDir, "*.db").OrderBy(DbName, StringComparer.OrdinalIgnoreCase))
            {
                string name = DbName(f);
                int sys = Array.FindIndex(system, s => string.Equals(s, name, StringComparison.OrdinalIgnoreCase));
                list.Add(Tuple.Create(name, sys >= 0 ? sys + 1 : next++, File.GetCreationTime(f)));
            }
            return list.OrderBy(t => t.Item2).ToList();
        }
    }
}
