/*
 * Reads backup results from 72 hours before today's local midnight onward out of SQLite databases
 * and stores each one through DbActionControl.InsertData. The server database under logPath,
 * opened with a password, lists the backup plans with their target, their own database path and
 * their source folders. For each plan, successful runs come from the LogData table of the plan's
 * database, with begin and end times cut out of the Message text, and failures from the server
 * database's ErrorLog table. One DuplicatiInfoClass object is reused for every insert, its fields
 * overwritten each time.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Data.SQLite;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup
{
    /// <summary>
    /// Duplicati讀SQLite DB
    /// </summary>
    public class DuplicatiInfoControl
    {
        public List<DuplicatiInfoClass> GetInfo(string logPath)
        {
            List<DuplicatiInfoClass> infos = new List<DuplicatiInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                // With no Duplicati device the Windows devices are used instead. Each would read
                // the same server database, so only the first device is processed.
                List<Row> devices = da.LoadDevices(Item.Duplicati);
                if (devices.Count == 0)
                {
                    devices = da.LoadDevices(Item.Windows);
                }

                Parallel.ForEach(devices.Take(1), device =>
                {
                    SQLiteConnection conn = null;
                    SQLiteConnection conn3 = null;
                    try
                    {
                        string strCon = "";
                        DuplicatiInfoClass info = new DuplicatiInfoClass();

                        // The password is set before Open so the encrypted server database can be
                        // read.
                        conn = new SQLiteConnection("Data Source =" + logPath + "Duplicati-server.sqlite");
                        conn.SetPassword("Duplicati_Key_42");
                        conn.Open();
                        SQLiteCommand command = conn.CreateCommand();
                        SQLiteCommand command1 = conn.CreateCommand();
                        SQLiteCommand VersionCommand = conn.CreateCommand();//新版本的Log.sqlite是在Progress.sqlite裡面
                        SQLiteCommand cmd = conn.CreateCommand();
                        command.CommandText = "select * from Backup";
                        command1.CommandText = "select * from Source";
                        VersionCommand.CommandText = "select * from Version";
                        cmd.CommandText = "select * from ErrorLog where Timestamp>=@Timestamp and Message like '%\"Backup\"%' and BackupID =@BackupID";

                        //讀取Duplicati的版本資訊
                        SQLiteDataReader dr4 = VersionCommand.ExecuteReader();
                        // Each Version row overwrites the value, so the last row read wins.
                        while (dr4.Read())
                        {
                            info.Version = dr4.GetInt32(dr4.GetOrdinal("Version"));
                        }

                        SQLiteDataReader dr = command.ExecuteReader();
                        // One pass per backup plan; the shared info object takes this plan's id,
                        // name and target URL.
                        while (dr.Read())
                        {
                            info.PlanID = dr.GetInt32(dr.GetOrdinal("ID"));
                            info.PlanName = dr.GetString(dr.GetOrdinal("Name"));
                            info.Destination = dr.GetString(dr.GetOrdinal("TargetURL"));

                            strCon = dr.GetString(dr.GetOrdinal("DBPath"));

                            SQLiteDataReader sr = command1.ExecuteReader();
                            // The whole Source table is rescanned for each plan; the last path
                            // whose BackupID matches wins, and if none matches the previous plan's
                            // Source stays.
                            while (sr.Read())
                            {
                                if (info.PlanID == sr.GetInt32(sr.GetOrdinal("BackupID"))) info.Source = sr.GetString(sr.GetOrdinal("Path"));
                            }

                            // DBPath names the plan's own database, which holds LogData.
                            conn3 = new SQLiteConnection("Data Source =" + strCon);
                            conn3.Open();

                            SQLiteCommand command3 = conn3.CreateCommand();
                            command3.CommandText = "select * from LogData where Timestamp>=@Timestamp ";
                            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)); // 当地时区
                            // dtStart is the local-time form of the Unix epoch, so timeStamp is
                            // the seconds from the epoch to today's local midnight; subtracting
                            // 259200 seconds, 72 hours, gives the cutoff both queries use.
                            long timeStamp = (long)(DateTime.Today - dtStart).TotalSeconds; // 相差秒数
                            command3.Parameters.AddWithValue("@Timestamp", (timeStamp - 259200));
                            // Parameters are cleared on cmd for each plan, because the same command
                            // object is reused across plans.
                            cmd.Parameters.Clear();
                            cmd.Parameters.AddWithValue("@Timestamp", (timeStamp - 259200));

                            SQLiteDataReader dr3 = command3.ExecuteReader();
                            //讀取Progress.sqlite的成功失敗資料
                            while (dr3.Read())
                            {
                                // Each Message is expected to contain a ParsedResult with
                                // BeginTime and EndTime. A row without a ParsedResult is skipped;
                                // one without the times throws, which ends this device's processing.
                                var result = dr3.GetString(dr3.GetOrdinal("Message")).Split(new[] { "},\"ParsedResult\":" }, StringSplitOptions.RemoveEmptyEntries);
                                if (result.Length < 2) continue;
                                // For a ParsedResult containing "BeginTime":"B" and "EndTime":"E",
                                // the text after each key up to the next quote is parsed, so
                                // StartTime is B and EndTime is E in yyyy-MM-dd HH:mm:ss.
                                var strResult = result[1].Split(new[] { "\"EndTime\":\"" }, StringSplitOptions.RemoveEmptyEntries);
                                var timeEnd = strResult[1].Split('"');
                                var strResult1 = result[1].Split(new[] { "\"BeginTime\":\"" }, StringSplitOptions.RemoveEmptyEntries);
                                var timeStart = strResult1[1].Split('"');
                                info.EndTime = DateTime.Parse(timeEnd[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                info.StartTime = DateTime.Parse(timeStart[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                // SpendTime is TimeSpan text, such as "00:05:03" for five minutes
                                // and three seconds; a run of a day or more gains a day prefix, as
                                // in "1.02:00:00".
                                TimeSpan oTimeSpan = DateTime.Parse(info.EndTime).Subtract(DateTime.Parse(info.StartTime));
                                info.SpendTime = oTimeSpan.ToString();
                                var resultMsg = result[1].Split('}');
                                info.Message = "";
                                info.Status = "ok";
                                // Every LogData row in the window is inserted as a separate ok
                                // record for the current plan.
                                da.InsertData(info);
                            }

                            //Progress.Sqlite沒有寫入失敗的資料，須讀取Log.sqlite
                            cmd.Parameters.AddWithValue("@BackupID", info.PlanID);
                            // Reads this plan's ErrorLog rows whose Message contains "Backup" in
                            // quotes.
                            SQLiteDataReader dr5 = cmd.ExecuteReader();
                            while (dr5.Read())
                            {
                                var Start = dr5.GetInt32(dr5.GetOrdinal("Timestamp")).ToString();
                                DateTime dtEpoch = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                                // The integer Timestamp is seconds since the epoch, converted like
                                // the cutoff; it serves as both start and end time, with zero
                                // duration.
                                info.StartTime = dtEpoch.AddSeconds(Convert.ToDouble(Int64.Parse(Start))).ToString("yyyy-MM-dd HH:mm:ss");
                                var str3Result = dr5.GetString(dr5.GetOrdinal("Exception")).Split('\n');
                                info.Message = str3Result[0];
                                info.Status = "error";
                                info.EndTime = info.StartTime;
                                info.SpendTime = "00:00:00";
                                da.InsertData(info);
                            }
                            sr.Close();
                            dr5.Close();
                            dr3.Close();
                            conn3.Close();

                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure is logged and skips every remaining plan.
                        da.ExceptionLog(ex);
                    }
                    finally
                    {
                        // conn3 holds the last plan's connection; earlier ones were closed in the
                        // loop.
                        conn3?.Dispose();
                        conn?.Dispose();
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
            return infos;
        }
    }
}
