/*
 * Reads recent job log files under the given folder and turns each job, which ends at a "工作完成狀態:"
 * line, into a VeritasInfoClass. Each record holds the plan name, machine names, start and end
 * times, duration and status. The devices only gate the work: the Item.Veritas list, or the
 * Windows list when that one is empty, lets the body run once, reading no device field. Files are
 * read oldest first, and the record and its counters carry across files, so one job may span
 * files. Jobs not named with "測試" are added to the result and passed to InsertData, and error
 * lines go separately to UpdateData.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup
{
    public class VeritasInfoControl
    {
        public List<VeritasInfoClass> GetInfo(string service)
        {
            var infos = new List<ClassLibrary.Backup.VeritasInfoClass>();
            DbActionControl da = new DbActionControl();

            try
            {
                var devices = da.LoadDevices(DeviceInfoClass.Item.Veritas);
                if(devices.Count == 0)
                {
                    devices = da.LoadDevices(DeviceInfoClass.Item.Windows);
                }
                Parallel.ForEach(devices.Take(1), (device) =>
                {
                    try
                    {
                        var info = new VeritasInfoClass();
                        var score = new VeritasInfoClass();
                        string line;

                        int rows = 0;
                        int j = 0;

                        // service is joined directly to "Data\", so it must end with a path
                        // separator.
                        DirectoryInfo Folder = new DirectoryInfo(service + @"Data\");

                        // Selects files under Data\ and its subfolders whose names contain this
                        // machine's name and that were written since midnight five days ago,
                        // ordered by write time.
                        var fileList = Folder.GetFiles("*" + System.Environment.MachineName + "*", SearchOption.AllDirectories).Where(a => a.LastWriteTime >= DateTime.Now.Date.AddDays(-5)).OrderBy(t => t.LastWriteTime).ToList();

                        foreach (FileInfo names in fileList)
                        {
                            FileStream iff = new FileStream(names.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            StreamReader ifff = new StreamReader(iff, Encoding.Default);

                            while ((line = ifff.ReadLine()) != null)
                            {
                                // rows stays 0 only until a "工作作業 - 驗證" line is seen. Header
                                // fields are parsed only before that, and the flag is reset when a
                                // job completes.
                                if (rows == 0)
                                {
                                    if (line.Contains("<name>"))
                                    {
                                        info.PlanName = CommonSplit("工作名稱: ", line);
                                    }
                                    if (line.Contains("已開始工作: "))
                                    {
                                        // The start text is split at "(在 " and the part up to ")"
                                        // is appended, so "X (在 Y)" is parsed as "X Y".
                                        string[] datetime = CommonSplit("已開始工作: ", line).Split(new string[] { "(在 " }, StringSplitOptions.RemoveEmptyEntries); //轉換時間
                                        string[] second = datetime[1].Split(')');
                                        info.StartTime = DateTime.Parse(datetime[0] + second[0]).ToString("yyyy-MM-dd HH:mm:ss");
                                    }
                                    if (line.Contains("<machine_name>"))
                                    {
                                        string[] input = CommonSplit("<machine_name>", line).Split(new string[] { "</machine_name>" }, StringSplitOptions.RemoveEmptyEntries);
                                        // The first machine name replaces MachineName, and later
                                        // ones are appended after " ; ".
                                        if (j == 0)
                                            info.MachineName = input[0];
                                        else info.MachineName = info.MachineName + " ; " + input[0];
                                        j++;
                                    }
                                    if (line.Contains("工作作業 - 驗證"))
                                        rows++;
                                }
                                // Either end marker sets EndTime. The text after the first ": " is
                                // parsed the same way as the start time.
                                if (line.Contains("已結束工作: ") || line.Contains("工作結束時間: ")) //工作有幾個條目 就抓多少個
                                {
                                    string[] datetime = CommonSplit(": ", line).Split(new string[] { "(在 " }, StringSplitOptions.RemoveEmptyEntries); //轉換時間
                                    string[] second = datetime[1].Split(')');
                                    info.EndTime = DateTime.Parse(datetime[0] + second[0]).ToString("yyyy-MM-dd HH:mm:ss");

                                    var StartTime = Convert.ToDateTime(info.StartTime);
                                    var EndTime = Convert.ToDateTime(info.EndTime);
                                    TimeSpan interval = EndTime.Subtract(StartTime);
                                    // Hours, minutes and seconds go through DateTime.Parse only to
                                    // get two-digit fields: 1 h 5 min 3 s gives "1:5:3", then
                                    // "01:05:03".
                                    string time = interval.Hours.ToString() + ":" + interval.Minutes.ToString() + ":" + interval.Seconds.ToString();
                                    // Whole days are placed in the seconds field so that "ss" pads
                                    // them: 2 days gives "00:00:2", then "02", and SpendTime
                                    // becomes "02:01:05:03". This parse accepts only day counts
                                    // from 0 to 59.
                                    string day = "00:00:" + interval.Days.ToString();
                                    string time1 = DateTime.Parse(time).ToString("HH:mm:ss");

                                    if (day != "00:00:0")
                                    {
                                        info.SpendTime = DateTime.Parse(day).ToString("ss") + ":" + time1;
                                    }
                                    else
                                    {
                                        info.SpendTime = time1;
                                    }

                                }
                                if (line.Contains("工作完成狀態:"))
                                {
                                        // Jobs whose plan name contains "測試" are dropped, but they
                                        // still reset the state below.
                                        if (!info.PlanName.Contains("測試"))
                                        {
                                            info.Status = CommonSplit("工作完成狀態: ", line);
                                            infos.Add(info);
                                            da.InsertData(info);
                                        }
                                        info = new VeritasInfoClass();

                                        rows = 0; j = 0;
                                        info.SpendTime = "";
                                        info.EndTime = "";
                                        info.StartTime = "";
                                        info.PlanName = "";
                                        info.MachineName = "";
                                        info.SpendTime = "";
                                }
                                // score is a separate record used only to carry the error message
                                // to UpdateData. Clearing Message afterwards keeps it from
                                // carrying over to the next error.
                                if (line.Contains("最終錯誤: "))
                                {
                                    score.Message = CommonSplit("最終錯誤: ", line);
                                        da.UpdateData(score);
                                    score.Message = "";
                                }
                            }

                            ifff.Close();

                        }
                     }
                    catch (Exception ex)
                        {
                        // An exception stops the scan of all remaining lines and files.
                        da.ExceptionLog(ex);
                    }
                });

            }
            catch (Exception ex)
            {
                throw;
            }
            return infos;
        }

        /// <summary>
        /// Returns the text after the first occurrence of str; for example, str ": " and line "a:
        /// b" give "b". If line begins with str, the empty leading piece is dropped, so index 1 is
        /// the text after a second occurrence, or an IndexOutOfRangeException when there is none.
        /// </summary>
        public static string CommonSplit(string str, string line)
        {
            string[] datetime = line.Split(new string[] { str }, StringSplitOptions.RemoveEmptyEntries);
            string time = datetime[1];

            return time;
        }

    }
}
