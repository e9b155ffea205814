/*
 * Collects Acronis backup results from local SQLite stores and a local log, and turns backup
 * activities into AcronisInfoClass records that are returned and stored. GetInfo takes at most one
 * device. It reads the license expiry from the monitoring database and the maintenance expiry and
 * product version from the account server log. It then walks last month's run activities in the
 * task manager database, adding device data, child backup activities and the matching backup plan.
 * Each plan match yields a copied entry that is listed and passed to DbActionControl.InsertData,
 * and CheckIfColumnExists picks the device query along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Data.SQLite;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;
using System.Data.Common;
using System.IO;
using System.Management;


namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup
{
    public class AcronisInfoControl
    {

        private bool CheckIfColumnExists(string tableName, string columnName)
        {
            // 建立SQLite連線
            using (SQLiteConnection sqliteCon = new SQLiteConnection("Data Source=C:/ProgramData/Acronis/MonitoringServer/am-database/collector.db"))
            {
                sqliteCon.Open();
                SQLiteCommand cmd = sqliteCon.CreateCommand();

                // 查詢表格結構
                cmd.CommandText = string.Format("PRAGMA table_info({0})", tableName);
                SQLiteDataReader reader = cmd.ExecuteReader();

                int columnNameIndex = reader.GetOrdinal("Name");

                // 讀取表格結構信息
                while (reader.Read())
                {
                    if (reader.GetString(columnNameIndex).Equals(columnName))
                    {
                        sqliteCon.Close();
                        return true; // 欄位存在
                    }
                }
                sqliteCon.Close();
            }

            return false; // 欄位不存在
        }

        /// <summary>
        /// 取得Acronis備份相關資訊
        /// </summary>
        public List<AcronisInfoClass> GetInfo()
        {
            // infos gets one copied entry per matching backup plan row; it comes back empty when
            // no device is found or no activity reaches a plan.
            List<AcronisInfoClass> infos = new List<AcronisInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                // Acronis devices are preferred, and Windows devices are loaded only when none are
                // registered; if both lists are empty the loop below has nothing to run.
                List<Row> dt = da.LoadDevices(Item.Acronis);
                if (dt.Count == 0)
                {
                    dt = da.LoadDevices(Item.Windows);
                }
                // Take(1) allows at most one iteration, so Partinfo, Tks and Dts below are only
                // ever touched by a single thread.
                Parallel.ForEach(dt.Take(1), device =>
                {
                    AcronisInfoClass Partinfo = new AcronisInfoClass();
                    // Task here is the nested class declared below, not
                    // System.Threading.Tasks.Task, because the nested type name is found first
                    // inside AcronisInfoControl.
                    Task Tks = new Task();
                    Date Dts = new Date();
                    // Every device would read the same two local files, so only the first device
                    // is processed.
                    SQLiteConnection sqliteCon = new SQLiteConnection("Data Source =C:/ProgramData/Acronis/MonitoringServer/am-database/collector.db");
                    // Two connections stay open for the whole iteration: sqliteCon serves the
                    // license, device and backup_plan queries, and sqliteCon1 serves both activity
                    // queries.
                    SQLiteConnection sqliteCon1 = new SQLiteConnection("Data Source =C:/ProgramData/Acronis/TaskManager/task_manager_db.sqlite3");
                    sqliteCon.Open();
                    sqliteCon1.Open();
                    SQLiteCommand cmdType = sqliteCon.CreateCommand();
                    SQLiteCommand cmdType1, cmdType3;
                    SQLiteCommand cmdType2 = sqliteCon.CreateCommand();
                    cmdType1 = sqliteCon1.CreateCommand();
                    cmdType3 = sqliteCon1.CreateCommand();
                    SQLiteCommand cmdType01 = sqliteCon.CreateCommand();
                    cmdType01.CommandText = "select * from license where assigned=1";
                    SQLiteDataReader dr01 = cmdType01.ExecuteReader();
                    // With several assigned licenses Dts keeps the expiration_ts of the last row
                    // read; with none, Dts.Expiration stays 0 and every entry's Expiration becomes
                    // "0".
                    while (dr01.Read())
                    {
                        Dts = new Date
                        {
                            Expiration = dr01.GetInt32(dr01.GetOrdinal("expiration_ts")),
                        };

                    }
                    /*取得授權維護到期日*/
                    string line;
                    string contextLine = "MaintenanceExpiration:\"";
                    int line_num = 0;
                    // FileShare.ReadWrite lets the log be read while another process still has it
                    // open for writing.
                    FileStream fs = new FileStream("C:/ProgramData/Acronis/AccountServer/Logs/account_server.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader rd = new StreamReader(fs, System.Text.Encoding.Default);
                    // Every line is scanned: MaintenanceExpiration is overwritten by each matching
                    // line, so the last one wins, while ProductVersion is set only while still
                    // empty, so the first one wins.
                    while ((line = rd.ReadLine()) != null)
                    {
                        line_num++;
                        if (line.Contains(contextLine))
                        {
                            string[] parseArray = new string[] { contextLine };
                            string[] parsedArray = line.Split(parseArray, StringSplitOptions.RemoveEmptyEntries);
                            // The text after the marker is cut at the next double quote; a
                            // non-empty value of the form dateTtime is then shortened to the part
                            // before 'T', leaving only the date.
                            string[] Line = parsedArray[1].Split('"');
                            Partinfo.MaintenanceExpiration = Line[0];
                            if (Partinfo.MaintenanceExpiration != "")
                            {
                                Line = Line[0].Split('T');
                                Partinfo.MaintenanceExpiration = Line[0];
                            }
                        }
                        /*取得代理程式版本*/
                        if (Partinfo.ProductVersion == "" && line.Contains("productVersion"))
                        {
                            string[] parseArray = new string[] { "productVersion\":\"" };
                            string[] parsedArray = line.Split(parseArray, StringSplitOptions.RemoveEmptyEntries);
                            string[] Line = parsedArray[1].Split('"');
                            Partinfo.ProductVersion = Line[0];
                        }
                    }
                    Console.WriteLine(line_num);
                    rd.Dispose();
                    // The Unix epoch expressed in local time, so adding a stored seconds value
                    // yields a local DateTime; it is also the base for the window start t1.
                    DateTime TimeRds = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                    DateTime n = DateTime.Now;
                    n = n.AddMonths(-1);
                    // The window starts at local midnight one month back, given in seconds since
                    // the epoch; the date part of that time is taken directly.
                    long t1 = (long)(n.Date - TimeRds).TotalSeconds;
                    // Outer query: run activities in the window with titles longer than two
                    // characters other than 'Backing up' and a non-empty run_mode, oldest first.
                    // Its rows supply task, agent, status, title, policy and times.
                    cmdType1.CommandText = "SELECT * FROM activities where (LENGTH(title)>2 and title!='Backing up')  AND run_mode!='' and started_at>=@start ORDER BY started_at ";
                    cmdType1.Parameters.AddWithValue("@start", t1);
                    SQLiteDataReader dr_Activity1 = cmdType1.ExecuteReader();
                    if (dr_Activity1.HasRows)
                    {
                        int ProductFlag = 0;

                        while (dr_Activity1.Read())
                        {
                            Partinfo.TaskID = dr_Activity1.GetString(dr_Activity1.GetOrdinal("task_id"));
                            Partinfo.AgentName = dr_Activity1.GetString(dr_Activity1.GetOrdinal("agent_name"));
                            // The column check repeats for every run row; once it has succeeded,
                            // ProductFlag stays above zero, so agent_version is read from the
                            // device rows.
                            if (CheckIfColumnExists("device", "agent_version"))
                            {
                                ProductFlag++;
                                cmdType2.CommandText = "select Distinct name,agent_version,ip from device INNER join license on device.license=license.license where agent_name=@AgentName ";
                                cmdType2.Parameters.AddWithValue("@AgentName", Partinfo.AgentName);
                            }
                            else
                            {
                                cmdType2.CommandText = "select Distinct name,ip from device INNER join license on device.license=license.license where agent_name=@AgentName ";
                                cmdType2.Parameters.AddWithValue("@AgentName", Partinfo.AgentName);
                            }
                            SQLiteDataReader dr_device = cmdType2.ExecuteReader();
                            if (dr_device.HasRows)
                            {
                                while (dr_device.Read())
                                {
                                    // With several device rows, DeviceName and ProductVersion end
                                    // up holding the values of the last row.
                                    Partinfo.DeviceName = dr_device.GetString(dr_device.GetOrdinal("name"));
                                    if (ProductFlag > 0)
                                        Partinfo.ProductVersion = dr_device.GetString(dr_device.GetOrdinal("agent_version"));
                                    // The IP is read only from a row whose name equals the agent
                                    // name. The raw ip blob is decoded with the default encoding
                                    // and split on "(?". Trailing '?' and '.' are trimmed from the
                                    // second piece, and the text after the first remaining '?' is
                                    // kept. If no '?' remains, IndexOf gives -1 and the whole
                                    // piece is kept.
                                    if (Partinfo.DeviceName == Partinfo.AgentName)
                                    {
                                        string[] parseArray = new string[] { "(?" };//取 Device IP
                                        // GetBytes with a null buffer returns the field length,
                                        // which sizes the array before the second call copies the
                                        // bytes.
                                        byte[] Ip = new byte[dr_device.GetBytes(dr_device.GetOrdinal("ip"), 0, null, 0, int.MaxValue)];
                                        dr_device.GetBytes(dr_device.GetOrdinal("ip"), 0, Ip, 0, Ip.Length);
                                        string IpBegin = Encoding.Default.GetString(Ip);
                                        string[] withoutIpBegin = IpBegin.Split(parseArray, StringSplitOptions.RemoveEmptyEntries);
                                        string IpEnd = withoutIpBegin[1].TrimEnd('?', '.');
                                        int GetChar = IpEnd.IndexOf('?');
                                        Partinfo.DeviceIP = IpEnd.Substring(GetChar + 1);
                                    }
                                }
                            }
                            dr_device.Dispose();
                            // Inner query: the activities of the same task in the window whose
                            // title is two characters long or 'Backing up', oldest first; one
                            // entry is built per row.
                            cmdType3.CommandText = "SELECT * FROM activities where (LENGTH(title)=2 OR title='Backing up') AND task_id=@Task_ID and started_at>=@start ORDER BY started_at ";
                            cmdType3.Parameters.AddWithValue("@Task_ID", Partinfo.TaskID);
                            cmdType3.Parameters.AddWithValue("@start", t1);
                            SQLiteDataReader dr_Activity = cmdType3.ExecuteReader();
                            string[] bytesSaved = new string[] { "\"bytesSaved\":" };
                            string[] findword = new string[] { "\"suberror\":{},\"text\":\"" };//"\"suberror\":{},\"text\":\"Task settings have been changed. The backup will be performed later.\"}"
                            if (dr_Activity.HasRows)
                            {
                                while (dr_Activity.Read())
                                {
                                    // These fields and the three times come from the outer run row
                                    // dr_Activity1, which stays on its current row while the inner
                                    // reader advances; only result is read from the inner row.
                                    Partinfo.ActivityID = dr_Activity1.GetString(dr_Activity1.GetOrdinal("id"));
                                    Partinfo.Status = dr_Activity1.GetString(dr_Activity1.GetOrdinal("status"));
                                    Partinfo.PlanName = dr_Activity1.GetString(dr_Activity1.GetOrdinal("title"));
                                    Partinfo.Run_Mode = dr_Activity1.GetString(dr_Activity1.GetOrdinal("run_mode"));
                                    Partinfo.PolicyID = dr_Activity1.GetString(dr_Activity1.GetOrdinal("policy_id"));
                                    Partinfo.Error = dr_Activity1.GetString(dr_Activity1.GetOrdinal("errors"));
                                    Partinfo.Warning = dr_Activity1.GetString(dr_Activity1.GetOrdinal("warnings"));
                                    Tks = new Task
                                    {
                                        ScheduleTime = dr_Activity1.GetInt32(dr_Activity1.GetOrdinal("created_at")),
                                        StartTime = dr_Activity1.GetInt32(dr_Activity1.GetOrdinal("started_at")),
                                        FinishTime = dr_Activity1.GetInt32(dr_Activity1.GetOrdinal("completed_at")),
                                        DataSize = dr_Activity.GetString(dr_Activity.GetOrdinal("result")),
                                    };
                                    long EventScheduleTime = Tks.ScheduleTime;
                                    long EventStartTime = Tks.StartTime;
                                    long EventFinishTime = Tks.FinishTime;
                                    // The license seconds are added to the local epoch and
                                    // formatted, so 86400 gives the epoch plus one day.
                                    if (Dts.Expiration != 0)
                                    {
                                        long Exp = Dts.Expiration;
                                        DateTime Expration = TimeRds.AddSeconds(Exp);
                                        Partinfo.Expiration = Expration.ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    else
                                    {
                                        string Exp = "0";
                                        Partinfo.Expiration = Exp;
                                    }
                                    Partinfo.ScheduleTime = TimeRds.AddSeconds(EventScheduleTime);
                                    Partinfo.StartTime = TimeRds.AddSeconds(EventStartTime);
                                    Partinfo.FinishTime = TimeRds.AddSeconds(EventFinishTime);
                                    // SpendTime is the TimeSpan text of finish minus start;
                                    // started_at 100 and completed_at 3700 give "01:00:00".
                                    Partinfo.SpendTime = (Partinfo.FinishTime - Partinfo.StartTime).ToString();
                                    // A result of "{}" gives size 0. Otherwise the number after
                                    // "bytesSaved": up to the first '}' is parsed with the current
                                    // culture and divided by 1073741824 (2^30). For example,
                                    // 1610612736 gives 1.5 and 1234567890 gives 1.15 after
                                    // rounding.
                                    if (Tks.DataSize != "{}")
                                    {
                                        string[] sentences = Tks.DataSize.Split(bytesSaved, StringSplitOptions.RemoveEmptyEntries);
                                        string[] sentences1 = sentences[1].Split('}');
                                        double a = double.Parse(sentences1[0]) / 1073741824;//換算為GB，取到小數點下三位
                                        double b = Math.Round(a, 3, MidpointRounding.AwayFromZero);
                                        Partinfo.DataSize = b;
                                    }
                                    else
                                    {
                                        Partinfo.DataSize = 0;
                                    }
                                    // Only error and warning runs get a message: it is taken from
                                    // the warnings when they are not "[]", otherwise from the
                                    // errors, and in both cases from the text after the findword
                                    // marker.
                                    if (Partinfo.Status == "error" || Partinfo.Status == "warning")
                                    {
                                        string[] timeFormat = new string[] { ",\"Time\":" };
                                        if (Partinfo.Warning != "[]")
                                        {
                                            string[] sentences = Partinfo.Warning.Split(findword, StringSplitOptions.RemoveEmptyEntries);//"\"suberror\":{},\"text\":\""
                                            string[] sentences1 = sentences[1].Split('。'); //只切到。，避免次報錯誤碼記錄到
                                            if (Partinfo.Warning.Contains(",\"Time\":")) //有時section表格內容會有亂碼，導致切換會報錯
                                                sentences1 = sentences[1].Split(timeFormat, StringSplitOptions.RemoveEmptyEntries);
                                            Partinfo.Message = sentences1[0].Replace("}", "").Replace("\"", "").Trim('}', '"', ',');
                                        }
                                        else
                                        {
                                            string[] sentences = Partinfo.Error.Split(findword, StringSplitOptions.RemoveEmptyEntries);
                                            string[] sentences1 = sentences[1].Split('。');
                                            if (Partinfo.Error.Contains(",\"Time\":"))
                                                sentences1 = sentences[1].Split(timeFormat, StringSplitOptions.RemoveEmptyEntries);
                                            // Replace removes every brace and quote in the piece,
                                            // and Trim then drops commas at its ends.
                                            Partinfo.Message = sentences1[0].Replace("}", "").Replace("\"", "").Trim(',');
                                        }
                                    }
                                    else
                                    {
                                        Partinfo.Message = "";
                                    }

                                    // The plan is looked up by the policy ID of the outer run row;
                                    // without a matching backup_plan row no entry is produced for
                                    // this activity.
                                    cmdType.CommandText = "select * from backup_plan where uid = @PolicyID";
                                    cmdType.Parameters.AddWithValue("@PolicyID", Partinfo.PolicyID);
                                    SQLiteDataReader dr_policy = cmdType.ExecuteReader();
                                    if (dr_policy.HasRows)
                                    {
                                        while (dr_policy.Read())
                                        {
                                            Partinfo.PlanID = dr_policy.GetString(dr_policy.GetOrdinal("uid"));
                                            Partinfo.Source = dr_policy.GetString(dr_policy.GetOrdinal("source"));
                                            Partinfo.Destination = dr_policy.GetString(dr_policy.GetOrdinal("target"));
                                            // Each entry is stamped with the moment it is created,
                                            // not with the activity times.
                                            Partinfo.RecordDateTime = DateTime.Now;
                                            // A copy of Partinfo is added and inserted for every
                                            // matching plan row, so later changes do not show in
                                            // entries already in infos.
                                            AcronisInfoClass Entry = Partinfo.Copy();
                                            infos.Add(Entry);
                                            da.InsertData(Entry);
                                        }
                                    }
                                    dr_policy.Dispose();
                                }
                            }
                            dr_Activity.Dispose();
                        }
                    }
                    dr_Activity1.Dispose();
                    dr01.Dispose();
                    sqliteCon.Close();
                    sqliteCon1.Close();
                });
            }
            catch (Exception)
            {
                // Rethrows whatever was raised, including the AggregateException that
                // Parallel.ForEach wraps around an error from the loop body.
                throw;
            }
            return infos;
        }
        /// <summary>
        /// Carries one activity's created, started and completed times as raw seconds, plus its
        /// result JSON text, before they are converted into Partinfo.
        /// </summary>
        public class Task
        {
            public int ScheduleTime { get; set; }              //預定時間
            public int StartTime { get; set; }              //開始時間
            public int FinishTime { get; set; }             //完成時間
            public string DataSize { get; set; }
        }
        /// <summary>
        /// Carries the license expiration_ts in seconds; 0 means no assigned license row was read.
        /// </summary>
        public class Date
        {
            public int Expiration { get; set; }             //預計服務年限
        }
    }
}
