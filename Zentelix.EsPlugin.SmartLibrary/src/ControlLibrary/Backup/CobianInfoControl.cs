/*
 * Reads the backup program's text logs from the Logs folder under the service path and turns them
 * into backup records, each inserted through DbActionControl and copied into the returned list.
 * One working record is built line by line: a start line opens a plan with its name and start
 * time, ERR lines are collected, a duration line sets the elapsed time, and a finish line sets the
 * status and reported error count. On a finish line the plan list DB\MainList.lst is scanned for
 * the entry with the same name, adding its id, source and destination before the insert. ERR lines
 * outside a plan can become records of their own.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup
{
    /// <summary>
    /// Cobian讀Log
    /// </summary>
    public class CobianInfoControl
    {
        /// <summary>
        /// Parsing 發現No.631~635有三種以上同時ERR的時候紀錄會有錯誤
        /// </summary>
        /// <param name="service"></param>
        /// <returns></returns>
        public List<CobianInfoClass> GetInfo(string service)
        {
            // The parallel loop adds a copy of each record it finds to this list.
            List<CobianInfoClass> infos = new List<CobianInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                // When no Cobian device is registered, the Windows devices are used instead.
                List<Row> devices = da.LoadDevices(Item.Cobian);
                if (devices.Count == 0)
                {
                    devices = da.LoadDevices(Item.Windows);
                }

                // Every device would read the same log folder under service, so only the first
                // device is processed; the device row itself is not used inside the loop body.
                Parallel.ForEach(devices.Take(1), device =>
                {
                    try
                    {
                        // The working record lives across every file and line of the run, so a
                        // value set by one line stays until a later line overwrites or clears it;
                        // this is how a start line, its ERR lines, a duration line and a finish
                        // line end up in one record.
                        CobianInfoClass info = new CobianInfoClass();
                        CobianInfoClass Info2 = new CobianInfoClass();

                        string line;
                        string planLine;
                        List<string> dates = new List<string>();

                        string path = service + @"Logs\log ";
                        string todayFile = path + DateTime.Now.ToString("yyyy-MM-dd") + ".txt";

                        //查看有幾組備份
                        int Plan_Count = 0;

                        //檢查是否有一份一份都壞掉
                        int check = 0;


                        //備份開始
                        string start = "開始備份工作";

                        //備份結束
                        string finish = "備份完成";

                        //備份狀態ERR
                        string error = "ERR";

                        //備份結束時間
                        string times = "的備份時間：";

                        string id = "Id={";

                        string source = "Source=";

                        string destination = "Destination=";

                        string plan = "Name=";


                        //取今天日期前三天的log
                        info.Date = System.DateTime.Today.AddDays(-4).ToString("yyyy-MM-dd");
                        // The cutoff is today minus four days as yyyy-MM-dd, and dates holds only
                        // this entry, so dates[dates.Count - 1] below is always the cutoff; it
                        // filters both file names and line dates.
                        dates.Add(info.Date);


                        DirectoryInfo folderPath = new DirectoryInfo(service + @"Logs\");
                        // Takes every file in Logs and its subfolders last written at or after
                        // midnight three days ago, oldest first, so the working record carries
                        // state from an older log into the next one.
                        List<FileInfo> LogFiles = folderPath.GetFiles("*.*", SearchOption.AllDirectories).Where(a => a.LastWriteTime >= DateTime.Today.AddDays(-3)).OrderBy(t => t.LastWriteTime).ToList();
                        foreach (FileInfo LogFile in LogFiles)
                        {
                            // Skips a file whose string form sorts before "log " + cutoff +
                            // ".txt"; for names in that layout the zero-padded date makes text
                            // order match date order.
                            if (String.Compare(LogFile.ToString(), "log " + dates[dates.Count - 1] + ".txt") < 0) continue;
                            FileStream myFile = new FileStream(service + @"Logs\" + LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            StreamReader sr = new StreamReader(myFile, System.Text.Encoding.Default);


                            while ((line = sr.ReadLine()) != null)
                            {
                                if (line.Length > 10)
                                {
                                    // Characters 4 to 13 are read as the line's yyyy-MM-dd date,
                                    // so entries dated before the cutoff are skipped even inside a
                                    // file that passed the name check; a line of 11 to 13
                                    // characters makes Substring throw, ending the run through the
                                    // catch below.
                                    if (String.Compare(line.ToString().Substring(4, 10), dates[dates.Count - 1]) < 0) continue;

                                    //找備份開始
                                    int start_position = 0;
                                    int end_position = 0;
                                    int error_position = 0;
                                    int time_Position = 0;


                                    // Each start marker adds one to Plan_Count, which is never
                                    // reset during the call and later sets how many passes are
                                    // made over the plan list.
                                    while ((start_position = line.IndexOf(start, start_position)) != -1)
                                    {
                                        Plan_Count++;
                                        start_position += start.Length;
                                        var st = new[] { "開始備份工作「" };
                                        var stt = new[] { "**" };
                                        // The line is split at its first start marker, so repeated
                                        // markers give the same values. For "T
                                        // **開始備份工作「Nightly」**" the piece before the marker and
                                        // before "**" is T, parsed as the start time, and the
                                        // piece after it, cut at "**" and then at 」, is "Nightly".
                                        var substr1 = line.Split(st, StringSplitOptions.RemoveEmptyEntries);
                                        var substr1Result = substr1[0].Split(stt, StringSplitOptions.RemoveEmptyEntries);
                                        var result = substr1[1].Split(stt, StringSplitOptions.RemoveEmptyEntries);
                                        var planResult = result[0].Split('」');
                                        info.PlanName = planResult[0];
                                        info.StartTime = DateTime.Parse(substr1Result[0]).ToString("yyyy-MM-dd HH:mm");
                                        check = 0;
                                    }

                                    //找備份錯誤
                                    while ((error_position = line.IndexOf(error, error_position)) != -1)
                                    {
                                        error_position += error.Length;
                                        // An empty plan name means no plan is open, so this ERR
                                        // line is handled as a standalone error instead of being
                                        // added to a plan.
                                        if (info.PlanName == "")
                                        {
                                            var Time = new[] { "ERR " };
                                            var substr1 = line.Split(':');
                                            var substr2 = substr1[0].Split(Time, StringSplitOptions.RemoveEmptyEntries);
                                            var substr3 = substr1[1].Split(' ');
                                            // For a line "ERR yyyy-MM-dd HH:mm:ss text", the text
                                            // before the first colon with "ERR " removed is
                                            // "yyyy-MM-dd HH" and the piece after that colon up to
                                            // a space is "mm", giving "yyyy-MM-dd HH:mm", the same
                                            // layout as StartTime.
                                            string errorTime = substr2[0] + ":" + substr3[0];
                                            info.FinishTime = errorTime;
                                            info.Error = line + "\r\n";
                                            if (!line.Contains("新版本"))
                                            {
                                                // In that layout Substring(4, 10) runs from the dash
                                                // after the year to the colon after the hour, so
                                                // month, day and hour are compared but not year or
                                                // minutes. A later value inserts a new error record,
                                                // an equal one updates the stored record, an earlier
                                                // one records nothing.
                                                if (info.StartTime == "" || String.Compare(errorTime.Substring(4, 10), info.StartTime.Substring(4, 10)) > 0)
                                                {
                                                    info.StartTime = errorTime;
                                                    info.PlanName = "";
                                                    info.Status = "error";
                                                    info.RecordDateTime = DateTime.Now;
                                                    info.Message = "";
                                                    info.Source = "";
                                                    info.Destination = "";
                                                    info.SpendTime = "";
                                                    info.task = "";
                                                    info.Error = info.Error;
                                                    // The copy is taken before Error and PlanName are
                                                    // cleared, so the returned entry keeps the error
                                                    // text.
                                                    infos.Add(CopyInfo(info));
                                                    da.InsertData(info);
                                                    info.Error = "";
                                                    info.PlanName = "";
                                                    check = 0;
                                                }
                                                else if (String.Compare(errorTime.Substring(4, 10), info.StartTime.Substring(4, 10)) == 0)
                                                {
                                                    // An error in the same month, day and hour as
                                                    // StartTime goes to UpdateData rather than
                                                    // InsertData, and a copy is still listed.
                                                    infos.Add(CopyInfo(info));
                                                    da.UpdateData(info);
                                                    info.Error = "";
                                                    check = 0;
                                                }
                                            }
                                            info.StartTime = info.StartTime;
                                        }
                                        else
                                        {
                                            // Inside an open plan, a new-version line drops the
                                            // ERR text gathered so far and closes the plan, so its
                                            // finish line will not match a list entry.
                                            if (line.Contains("新版本"))
                                            {
                                                info.Error = "";
                                                info.PlanName = "";
                                                check = 0;

                                            }
                                            else
                                            {
                                                // Other ERR lines of an open plan accumulate in
                                                // Error, each ending in CRLF.
                                                info.Error = info.Error + line + "\r\n";
                                            }
                                        }
                                        // check counts ERR occurrences since the last reset; the
                                        // finish line writes a record only if this count equals
                                        // its reported error count.
                                        check++;
                                    }


                                    //找備份時間
                                    while ((time_Position = line.IndexOf(times, time_Position)) != -1)
                                    {
                                        // Hours are read before 小, minutes between the first ， and
                                        // 分, seconds between 分鐘， and 秒. For "…的備份時間：1小時，5分鐘，3秒"
                                        // this builds "1:5:3", which becomes "01:05:03".
                                        time_Position += times.Length;
                                        var times1 = new[] { "的備份時間：" };
                                        var Mins = new[] { "分鐘，" };
                                        var substr1 = line.Split(times1, StringSplitOptions.RemoveEmptyEntries);
                                        var substr2 = substr1[1].Split('小');
                                        string Hour = substr2[0];
                                        var substr3 = substr1[1].Split('，');
                                        var substr4 = substr3[1].Split('分');
                                        string Min = substr4[0];
                                        var substr5 = substr1[1].Split('秒');
                                        var substr6 = substr5[0].Split(Mins, StringSplitOptions.RemoveEmptyEntries);
                                        string Sec = substr6[1];
                                        string Time = Hour + ":" + Min + ":" + Sec;
                                        // The value is parsed as a time of day, so a duration of
                                        // 24 hours or more throws and ends the run through the
                                        // catch below.
                                        string Time2 = DateTime.Parse(Time).ToString("HH:mm:ss");
                                        info.SpendTime = Time2;
                                    }

                                    //找備份結束
                                    while ((end_position = line.IndexOf(finish, end_position)) != -1)
                                    {
                                        end_position += start.Length;
                                        var results = new[] { "備份完成。錯誤：" };
                                        var result1 = new[] { "**" };
                                        // For "T*備份完成。錯誤：2，…**", Message is the text after 錯誤： up
                                        // to "**", the error count is the number before the first
                                        // ，, and FinishTime comes from T, the text before the
                                        // first '*'.
                                        var substr1 = line.Split(results, StringSplitOptions.RemoveEmptyEntries);
                                        var substr2 = substr1[1].Split(result1, StringSplitOptions.RemoveEmptyEntries);
                                        var substr3 = substr1[1].Split('，');
                                        info.Message = substr2[0];
                                        var substr4 = substr1[0].Split('*');
                                        info.FinishTime = DateTime.Parse(substr4[0]).ToString("yyyy-MM-dd HH:mm");
                                        int msg_Error = int.Parse(substr3[0]);
                                        info.Message = "錯誤：" + info.Message;

                                        // Zero errors marks the record ok and drops the collected
                                        // ERR text; otherwise that text stays as the record's
                                        // error.
                                        if (msg_Error == 0)
                                        {
                                            info.Status = "ok";
                                            info.Status = info.Status;
                                            info.Error = "";
                                        }
                                        else
                                        {
                                            info.Status = "error";
                                            info.Status = info.Status;
                                            info.Error = info.Error;
                                        }

                                        // Reads the plan list Plan_Count + 1 times; since
                                        // Plan_Count counts every start marker seen so far, the
                                        // passes grow as more plans are parsed.
                                        for (int i = 0; i <= Plan_Count; i++)
                                        {
                                            //排程次序檔
                                            System.IO.StreamReader Planfile = new System.IO.StreamReader(service + @"DB\MainList.lst");
                                            // Values from the four keys are kept in the working
                                            // record across lines, so an entry is expected to list
                                            // Id, Name and Source before its Destination, the line
                                            // that triggers the match.
                                            while ((planLine = Planfile.ReadLine()) != null)
                                            {
                                                int id_Positon = 0;
                                                int plan_Positon = 0;
                                                int source_Positon = 0;
                                                int destination_Positon = 0;

                                                while ((id_Positon = planLine.IndexOf(id, id_Positon)) != -1)
                                                {
                                                    id_Positon += id.Length;
                                                    var id1 = new[] { "Id={" };
                                                    var planSubstr1 = planLine.Split(id1, StringSplitOptions.RemoveEmptyEntries);
                                                    var planSubstr2 = planSubstr1[0].Split('}');
                                                    info.task = planSubstr2[0];

                                                }

                                                while ((plan_Positon = planLine.IndexOf(plan, plan_Positon)) != -1)
                                                {
                                                    plan_Positon += plan.Length;
                                                    var plan1 = new[] { "Name=" };
                                                    var planSubstr1 = planLine.Split(plan1, StringSplitOptions.RemoveEmptyEntries);
                                                    info.PlanName1 = planSubstr1[0];
                                                }

                                                while ((source_Positon = planLine.IndexOf(source, source_Positon)) != -1)
                                                {
                                                    source_Positon += source.Length;
                                                    var plan1 = new[] { "=" };
                                                    var planSubstr1 = planLine.Split(plan1, StringSplitOptions.RemoveEmptyEntries);
                                                    // Source and Destination take the text between the
                                                    // first and second '=', so a value containing '=' is
                                                    // cut there.
                                                    info.Source = planSubstr1[1];
                                                }

                                                while ((destination_Positon = planLine.IndexOf(destination, destination_Positon)) != -1)
                                                {
                                                    destination_Positon += destination.Length;
                                                    var plan1 = new[] { "=" };
                                                    var planSubstr1 = planLine.Split(plan1, StringSplitOptions.RemoveEmptyEntries);
                                                    info.Destination = planSubstr1[1];


                                                    //將備份紀錄寫入Excel
                                                    if (info.PlanName1 == info.PlanName)
                                                    {
                                                        // A record is inserted only when the plan's ERR
                                                        // count equals the reported error count; on a
                                                        // mismatch only the counter is reset and the plan
                                                        // stays open.
                                                        if (check == msg_Error)
                                                        {
                                                            info.RecordDateTime = DateTime.Now;
                                                            info.task = info.task;
                                                            infos.Add(CopyInfo(info));
                                                            da.InsertData(info);
                                                            // Clearing the plan name closes the plan, so further
                                                            // passes for this finish line add nothing and later
                                                            // ERR lines take the standalone path.
                                                            info.PlanName = "";
                                                            info.Message = "";
                                                            info.Error = "";
                                                            check = 0;
                                                        }
                                                        else
                                                        {
                                                            check = 0;
                                                        }
                                                    }
                                                }
                                            }

                                            Planfile.Close();
                                        }
                                    }
                                }
                            }

                            sr.Close();
                            myFile.Close();

                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception anywhere in the parsing is logged and stops the rest of the
                        // run; records inserted and listed before it remain.
                        da.ExceptionLog(ex);
                    }

                });
            }
            catch (Exception)
            {
                throw;
            }
            // Records are inserted through da as they are found, and this returned list holds
            // a copy of each record as it was at that moment.
            return infos;
        }

        /// <summary>
        /// Takes a field-by-field snapshot of the working record, so later changes to it do not
        /// alter entries already in the returned list.
        /// </summary>
        private static CobianInfoClass CopyInfo(CobianInfoClass src)
        {
            return new CobianInfoClass
            {
                Date = src.Date,
                PlanName = src.PlanName,
                PlanName1 = src.PlanName1,
                StartTime = src.StartTime,
                FinishTime = src.FinishTime,
                Error = src.Error,
                Status = src.Status,
                RecordDateTime = src.RecordDateTime,
                Message = src.Message,
                Source = src.Source,
                Destination = src.Destination,
                SpendTime = src.SpendTime,
                task = src.task
            };
        }
    }
}
