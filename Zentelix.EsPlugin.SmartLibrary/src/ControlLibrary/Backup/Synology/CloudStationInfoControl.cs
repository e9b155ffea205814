/*
 * Reads Synology Cloud Station Drive state from the sys.sqlite and history.sqlite files under a
 * given folder and turns each session row into a CloudStationInfoClass with status, start and end
 * times, source and destination. Each result is saved through DbActionControl.InsertData and also
 * collected into the returned list. Whether anything is read depends on the device lookup:
 * SynologyCloudDrive devices are tried first, Windows devices second, and at most one device is
 * processed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Data.SQLite;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup.Synology;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup.Synology
{
    /// <summary>
    /// CloudStationInfoControl類別
    /// </summary>
    public class CloudStationInfoControl
    {
        /// <summary>
        /// 取得備份資訊
        /// </summary>
        /// <param name="logpath">記錄檔路徑</param>
        /// <param name="item">設備項目</param>
        /// <returns>備份資訊集</returns>
        public List<CloudStationInfoClass> GetInfo(string logpath, string item)
        {
            List<CloudStationInfoClass> infos = new List<CloudStationInfoClass>();
            DbActionControl da = new DbActionControl();
            List<DeviceInfoClass.Row> devices;
            try
            {
                // Falls back to Windows devices only when no SynologyCloudDrive device is
                // registered.
                devices = da.LoadDevices(DeviceInfoClass.Item.SynologyCloudDrive);
                if (devices.Count == 0)
                {
                    devices = da.LoadDevices(DeviceInfoClass.Item.Windows);
                }

                // Math.Min(1, Count) limits the work to the first device: with 0 devices the range
                // is empty, nothing is read and an empty list is returned; with 3 devices only the
                // first runs.
                Parallel.ForEach(devices.GetRange(0, Math.Min(1, devices.Count)), device =>
                {
                    try
                    {
                        // logpath is joined to the file name as is, so it needs a trailing
                        // separator, e.g. "C:\logs\" + "sys.sqlite".
                        SQLiteConnection sysConnection = new SQLiteConnection("Data Source =" + logpath + "sys.sqlite");
                        SQLiteConnection historyConnection = new SQLiteConnection("Data Source =" + logpath + "history.sqlite");
                        sysConnection.Open();
                        historyConnection.Open();
                        SQLiteCommand sessionCommand = sysConnection.CreateCommand();
                        SQLiteCommand historyCommand = historyConnection.CreateCommand();
                        sessionCommand.CommandText = "select * from session_table";
                        // Only the newest history row (highest id) is fetched, so its update_time
                        // serves as the end time.
                        historyCommand.CommandText = "select update_time from history_table order by id desc limit 1";
                        SQLiteDataReader sessionReader = sessionCommand.ExecuteReader();
                        SQLiteDataReader historyReader = historyCommand.ExecuteReader();
                        // If history_table has no rows, endTime stays at DateTime.MinValue
                        // (0001-01-01).
                        DateTime endTime = default(DateTime);
                        while (sessionReader.Read())
                        {
                            CloudStationInfoClass info = new CloudStationInfoClass();
                            int error = 0;
                            error = sessionReader.GetInt32(sessionReader.GetOrdinal("error"));
                            // Any nonzero error code marks the session as failed ("失敗"); 0 marks
                            // it as successful ("成功").
                            if (error != 0) info.Status = "失敗"; else info.Status = "成功";
                            // The Unix epoch is shifted into local time, so adding stored seconds
                            // gives local times; at UTC+8, ctime 86400 becomes 1970-01-02 08:00.
                            DateTime epoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                            long createTime = sessionReader.GetInt32(sessionReader.GetOrdinal("ctime"));
                            // The history reader yields its single row during the first session,
                            // so every later session reuses the same endTime.
                            while (historyReader.Read())
                            {
                                long updateTime = historyReader.GetInt32(historyReader.GetOrdinal("update_time"));
                                endTime = epoch.AddSeconds(updateTime);
                            }
                            info.EndTime = endTime;
                            info.CreateTime = epoch.AddSeconds(createTime);
                            // Share name and remote path are joined with no separator between
                            // them.
                            info.Destination = sessionReader.GetString(sessionReader.GetOrdinal("share_name")) + sessionReader.GetString(sessionReader.GetOrdinal("Remote_path"));
                            info.Source = sessionReader.GetString(sessionReader.GetOrdinal("Sync_folder"));
                            info.RecordDateTime = DateTime.Now;
                            // The ForEach body may run on several threads, so adds to the shared
                            // list are serialized.
                            lock (infos)
                            {
                                infos.Add(info);
                            }
                            // Each row is written to the database as soon as it is built, tagged
                            // with the caller's item.
                            da.InsertData(info, item);
                        }
                        sysConnection.Close();
                        historyConnection.Close();
                    }
                    catch (Exception ex)
                    {
                        // Errors for a device are logged and swallowed, so the returned list may
                        // hold only the rows read before the failure.
                        da.ExceptionLog(ex);
                    }
                });
            }
            catch (Exception)
            {
                // Failures outside the per-device body, such as in LoadDevices, reach the caller
                // with their stack trace intact.
                throw;
            }
            return infos;
        }//eom
    }//eoc
}//eon
