/*
 * Reads the backup program's HTML log pages in logpath and turns each backed-up folder pair into a
 * record that is inserted through DbActionControl and added to the returned list. Only first-page
 * logs written since yesterday are read. Each page is scanned line by line; a label line, such as
 * profile name, start or end time, result or critical errors, is followed by its value on the next
 * line, which is read ahead. One working record collects the values and a destination folder line
 * completes it. For failed runs the message comes from the plan's highest-numbered log page.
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
    /// SyncBackInfo類別
    /// </summary>
    public class SyncBackInfoControl
    {
        public List<SyncBackInfoClass> GetInfo(string logpath)
        {
            List<SyncBackInfoClass> infos = new List<SyncBackInfoClass>();
            DbActionControl da = new DbActionControl();

            try
            {
                // With no SyncBack device the Windows devices are used instead. Each would read
                // the same log folder, so only the first device is processed.
                List<Row> devices = da.LoadDevices(Item.SyncBack);
                if (devices.Count == 0 )
                {
                    devices = da.LoadDevices(Item.Windows);
                }

                Parallel.ForEach(devices.Take(1), device =>
                {
                    try
                    {
                        string line;
                        SyncBackInfoClass info = new SyncBackInfoClass();
                        // last_Position tracks the current profile's result section: 0 before its
                        // result line, 1 after it, 2 once an aborted or successful status is
                        // handled; success_Position counts size lines. Both reset when a profile
                        // name is read.
                        int last_Position = 0;
                        int success_Position = 0;
                        string source_Positon = "來源資料夾: ";
                        string destination_Positon = "目標資料夾: ";
                        // Only files directly in logpath are listed, not subfolders.
                        string[] fileEntries = Directory.GetFiles(logpath);
                        string str = DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd");

                        foreach (string fileName in fileEntries)
                        {
                            if (fileName.Contains("Log_Page1.html"))
                            {
                                string WriteTime = File.GetLastWriteTime(fileName).ToString("yyyy-MM-dd");

                                // Both values are zero-padded yyyy-MM-dd, so text order matches
                                // date order; pages last written before yesterday are skipped.
                                if (String.Compare(WriteTime, str) < 0) continue;

                                //讀檔案內容
                                FileStream myFile = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                StreamReader sr = new StreamReader(myFile, System.Text.Encoding.Default);

                                // When a label matches, the next line is read into line, so the
                                // checks that follow in this pass test that value line, not the
                                // label.
                                while ((line = sr.ReadLine()) != null)
                                {
                                    if (line.Contains("工作名稱") || line.Contains("Profile Name"))
                                    {
                                        if ((line = sr.ReadLine()) != null)
                                        {
                                            // A new profile name starts a fresh record object, so
                                            // lines of later profiles do not change records
                                            // already listed.
                                            info = new SyncBackInfoClass();
                                            last_Position = 0;
                                            success_Position = 0;
                                            // For "<td><font>Daily</font></td>", CommonSplit keeps
                                            // the text before "</font>" and returns its last piece
                                            // after '>', giving "Daily".
                                            info.PlanName = CommonSplit("</font>", line, '>');
                                        }
                                    }

                                    if (line.Contains("同步工作開始時間") || line.Contains("Profile Start Time"))
                                    {
                                        if ((line = sr.ReadLine()) != null)
                                        {
                                            // A time followed by a note in parentheses is cut at
                                            // '(' before parsing; either way it is stored as
                                            // yyyy-MM-dd HH:mm:ss.
                                            if (line.Contains("("))
                                            {
                                                var s = CommonSplit("</font>", line, '>').Split('(');
                                                info.StartTime = DateTime.Parse(s[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                            }
                                            else
                                            {
                                                info.StartTime = DateTime.Parse(CommonSplit("</font>", line, '>')).ToString("yyyy-MM-dd HH:mm:ss");
                                            }
                                        }
                                    }

                                    if (line.Contains("同步工作結束時間") || line.Contains("Profile End Time"))
                                    {
                                        if ((line = sr.ReadLine()) != null)
                                        {
                                            var s = CommonSplit("</font>", line, '>').Split('(');
                                            info.EndTime = DateTime.Parse(s[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                            // SpendTime is this end minus the start read earlier
                                            // for the profile, as TimeSpan text such as
                                            // "00:12:30".
                                            TimeSpan timeSpan = DateTime.Parse(info.EndTime) - DateTime.Parse(info.StartTime);
                                            info.SpendTime = timeSpan.ToString();
                                            info.RecordDateTime = DateTime.Now;
                                        }
                                    }
                                    // && binds tighter than ||, so a Chinese size line is always
                                    // read, while an English "Bytes" line counts only as the
                                    // profile's first size line.
                                    if (line.Contains("位元組") || (line.Contains("Bytes") && success_Position == 0))
                                    {
                                        string size = CommonSplit(" 位元組", line, '(').Replace(",", "");
                                       
                                        if (line.Contains("Bytes"))
                                        {
                                            // The byte count is the text between the last '(' and
                                            // " Bytes" with commas removed, divided by 1048576 and
                                            // rounded to two places; "(5,242,880 Bytes)" gives 5.
                                            info.SizeMB = Math.Round(Convert.ToDouble((double.Parse(CommonSplit(" Bytes", line, '(').Replace(",", "")) / 1048576)), 2, MidpointRounding.AwayFromZero);
                                        }
                                        else
                                            info.SizeMB = Math.Round(Convert.ToDouble((double.Parse(CommonSplit(" 位元組", line, '(').Replace(",", "")) / 1048576)), 2, MidpointRounding.AwayFromZero);
                                        success_Position++;
                                    }

                                    //當總檔案大小為 0 位元組(0 Kbytes)
                                    if (line.Contains("沒有發現差異") || line.Contains("No differences were found."))
                                        info.SizeMB = 0;

                                    // As with sizes, an English "Result" line counts only while
                                    // last_Position is 0, before this profile's status was read.
                                    if (line.Contains("結果") || (line.Contains("Result") && last_Position == 0))
                                    {
                                        // The status is the text after the last ';' before
                                        // "</font>", so a leading entity is dropped:
                                        // "&nbsp;Success</font>" gives "Success".
                                        if ((line = sr.ReadLine()) != null)
                                            info.Status = CommonSplit("</font>", line, ';');

                                        last_Position++;
                                        DirectoryInfo folderPath = new DirectoryInfo(logpath);
                                        string ch = "&#12290;";
                                        if (info.Status == "Failure" || info.Status == "失敗")
                                        {
                                            // The plan's pages are sorted so the highest page
                                            // number comes first; with no matching page
                                            // FileNames[0] throws and the catch below ends the
                                            // run.
                                            FileInfo[] FileNames = folderPath.GetFiles(info.PlanName + "_Log_Page*.*");
                                            SyncBackInfoControl.SortAsFileName(ref FileNames);
                                            FileStream file = new FileStream(logpath + FileNames[0].Name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                            StreamReader msg = new StreamReader(file, System.Text.Encoding.Default);
                                            info.Message = "";

                                            while ((line = msg.ReadLine()) != null)
                                            {
                                                int error_Positon = 0;

                                                // Each occurrence of the ch entity appends the
                                                // HTML-decoded line's text before "</font>" after
                                                // the last '>', followed by CRLF.
                                                while ((error_Positon = line.IndexOf(ch, error_Positon)) != -1)
                                                {
                                                    error_Positon += ch.Length;
                                                    string change = System.Web.HttpUtility.HtmlDecode(line);
                                                    info.Message += CommonSplit("</font>", change, '>') + "\r\n";
                                                }
                                            }
                                        }
                                    }

                                    

                                    //中止和關鍵錯誤的text字串比較
                                    if (info.Status == "Aborted" || info.Status == "終止")
                                    {
                                        info.SizeMB = 0;

                                        // The critical-error text is taken only right after the
                                        // status, while last_Position is 1, and becomes the whole
                                        // message.
                                        if ((line.Contains("關鍵錯誤") || line.Contains("Critical Errors")) && last_Position == 1)
                                        {
                                            last_Position ++;
                                            info.Message = "";

                                            if ((line = sr.ReadLine()) != null)
                                            {
                                                info.Message += CommonSplit("</font>", line, '>');
                                            }
                                        }
                                    }

                                    //成功的時候也須重置狀態，不然會一直卡住
                                    if ((info.Status == "Success" || info.Status == "成功") && last_Position == 1)
                                    {
                                        // Moving last_Position to 2 keeps later lines of this
                                        // profile from repeating the status handling.
                                        last_Position++;
                                        info.Message = "";
                                    }

                                    //找來源資料夾
                                    int source = 0;
                                    // Source is the text after the label up to "</button>", taken
                                    // only from lines that also contain a backslash.
                                    if (line.Contains("來源資料夾: ") && line.Contains(@"\") )
                                    {
                                        while ((source = line.IndexOf(source_Positon, source)) != -1)
                                        {
                                            source += source_Positon.Length;
                                            var plan1 = new[] { "來源資料夾: " };
                                            var substr1 = line.Split(plan1, StringSplitOptions.RemoveEmptyEntries);
                                            var Source = new[] { "</button>" };
                                            var substr2 = substr1[1].Split(Source, StringSplitOptions.RemoveEmptyEntries);
                                            info.Source = substr2[0];
                                        }
                                    }

                                    //找目的資料夾
                                    int destination = 0;
                                    // A line with this Chinese label and a backslash completes the
                                    // record; without such a line no record is written.
                                    if (line.Contains("目標資料夾: ") && line.Contains(@"\") )
                                    {
                                        while ((destination = line.IndexOf(destination_Positon, destination)) != -1)
                                        {
                                            destination += destination_Positon.Length;
                                            var plan1 = new[] { "目標資料夾: " };
                                            var substr1 = line.Split(plan1, StringSplitOptions.RemoveEmptyEntries);
                                            var Source = new[] { "</button>" };
                                            var substr2 = substr1[1].Split(Source, StringSplitOptions.RemoveEmptyEntries);
                                            info.Destination = substr2[0];

                                            info.SizeMB = info.SizeMB;
                                        }

                                        // The same object is listed and inserted; if another
                                        // destination line comes before the next profile name,
                                        // that object is changed and added again.
                                        infos.Add(info);
                                        da.InsertData(info);
                                    }
                                }
                                sr.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including a failed date parse, is logged and stops
                        // reading every remaining file.
                        da.ExceptionLog(ex);
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }

            return infos;
        }


        public static void SortAsFileName(ref FileInfo[] arrFi)
        {
            // Names are compared by the page number after "_Log_Page", in descending order; a name
            // without it makes int.Parse throw.
            Array.Sort(arrFi, delegate (FileInfo x1, FileInfo x2)
            {
                // RightToLeft takes the last page number in each name, so Plan_Log_Page10.html
                // sorts before Plan_Log_Page2.html.
                return int.Parse(System.Text.RegularExpressions.Regex.Match(x2.Name, @"(?<=_Log_Page)\d+", System.Text.RegularExpressions.RegexOptions.RightToLeft).Value).CompareTo
                    (int.Parse(System.Text.RegularExpressions.Regex.Match(x1.Name, @"(?<=_Log_Page)\d+", System.Text.RegularExpressions.RegexOptions.RightToLeft).Value));
            });
        }


        /// <summary>
        /// Splits line at str, keeps the first non-empty piece and returns its last part after
        /// symbol; a line starting with str yields the text after it, and a line made only of str
        /// leaves no piece and throws.
        /// </summary>
        public static string CommonSplit(string str,string line,char symbol)
        {
            var plan1 = new[] { str };
            var substr1 = line.Split(plan1, StringSplitOptions.RemoveEmptyEntries);
            var substr2 = substr1[0].Split(symbol).Last();
            return substr2;
        }

    }
}
