using System;
using System.Collections;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using Zentelix.EsPlugin.SmartLibrary.ResourceLibrary;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        #region 本端資料庫檔案
        private static readonly object dbFileLocker = new object();

        /// <summary>
        /// 本端SQLite資料庫檔: SmartLibrary.db in the base directory. When the file is missing it is
        /// created with the tables of ResourceLibrary.DbScripts.
        /// </summary>
        private static string _dbFile
        {
            get
            {
                string dbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartLibrary.db");
                if (!File.Exists(dbFile))
                {
                    lock (dbFileLocker)
                    {
                        if (!File.Exists(dbFile)) CreateDatabase(dbFile);
                    }
                }
                return dbFile;
            }
        }

        private static void CreateDatabase(string dbFile)
        {
            string tempFile = dbFile + ".new";
            if (File.Exists(tempFile)) File.Delete(tempFile);
            using (var conn = new SQLiteConnection(string.Format("Data Source={0};Pooling=false;Version=3;BinaryGUID=False;UTF8Encoding=True;", tempFile)))
            {
                conn.Open();
                var scripts = DbScripts.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, true)
                    .Cast<DictionaryEntry>().OrderBy(x => (string)x.Key, StringComparer.Ordinal);
                using (var tran = conn.BeginTransaction())
                {
                    foreach (var script in scripts)
                    {
                        if (string.IsNullOrEmpty(script.Value as string)) continue;
                        using (var command = new SQLiteCommand((string)script.Value, conn, tran)) command.ExecuteNonQuery();
                    }
                    tran.Commit();
                }
                conn.Close();
            }
            File.Move(tempFile, dbFile);
        }
        #endregion
    }
}
