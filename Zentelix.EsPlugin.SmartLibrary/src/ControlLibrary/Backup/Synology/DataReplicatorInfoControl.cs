/*
 * Parses a backup log file, given by its path, into one DataReplicatorInfoClass for each block
 * that ends with a "備份完畢" line. Each record holds a start time, an end time, a status and the
 * accumulated message lines. The devices only gate the work: the SynologyDataReplicator list, or
 * the Windows list when that one is empty, lets the parsing body run at most once, and no device
 * field is read. Each finished block is added to the result and passed to InsertData before a
 * fresh record starts. An exception goes to ExceptionLog and ends parsing of the rest of the file.
 */
using System;
using System.Collections.Generic;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup.Synology;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup.Synology
{
    public class DataReplicatorInfoControl
    {
        public List<DataReplicatorInfoClass> GetInfo(string logpath)
        {
            var infos = new List<DataReplicatorInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                var devices = da.LoadDevices(DeviceInfoClass.Item.SynologyDataReplicator);
                if(devices.Count == 0)
                {
                    devices = da.LoadDevices(DeviceInfoClass.Item.Windows);
                }
                // With Take(1) only one thread ever adds to infos, so no lock is taken.
                Parallel.ForEach(devices.Take(1), (device) =>
                {
                    try
                    {
                        var info = new DataReplicatorInfoClass();
                        using (var fileStream = File.Open(logpath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            // The file is read as Encoding.Unicode with byte-order-mark detection.
                            // The single Read() below consumes the first character, so the first
                            // line returned lacks it.
                            using (var fileStreamReader = new StreamReader(fileStream, Encoding.Unicode, true))
                            {
                                fileStreamReader.Read();
                                string line;
                                while ((line = fileStreamReader.ReadLine()) != null)
                                {
                                    if (line.Contains("備份開始"))
                                    {
                                        // The start time is the text before "1備份", parsed and
                                        // rewritten as "yyyy-MM-dd HH:mm:ss".
                                        var start = DateTime.Parse(CommonSplit(line, "1備份", "開始", 0)).ToString("yyyy-MM-dd HH:mm:ss");
                                        info.StartTime = start;
                                    }
                                    // Lines without any of the four markers become message text,
                                    // one per line.
                                    if (!line.Contains("錯誤發生") && !line.Contains("備份開始") && !line.Contains("備份完畢") && !line.Contains("刪除回"))
                                    {
                                        info.Message = info.Message + line + "\n";
                                    }
                                    if (line.Contains("錯誤發生"))
                                    {
                                        // An error line sets StartTime only when no start line was
                                        // seen in the current block. Its message is the text after
                                        // the first ": ".
                                        if (info.StartTime == "")
                                            info.StartTime = DateTime.Parse(CommonSplit(line, "0錯誤", "錯誤", 0)).ToString("yyyy-MM-dd HH:mm:ss");
                                        info.Message = info.Message + CommonSplit(line, ": ", "錯誤", 1) + "\n";
                                        info.Status = "失敗";
                                    }
                                    if (line.Contains("備份完畢"))
                                    {
                                        var end = DateTime.Parse(CommonSplit(line, "1備份", "完畢", 0)).ToString("yyyy-MM-dd HH:mm:ss");
                                        // A block is "成功" unless an earlier error line already
                                        // marked it "失敗".
                                        if (info.Status != "失敗")
                                        {
                                            info.Status = "成功";
                                        }
                                        info.EndTime = end;
                                        infos.Add(info);
                                        da.InsertData(info);
                                        info = new DataReplicatorInfoClass();
                                        // The new record's strings are set to empty, so the
                                        // StartTime == "" test and the Message concatenation start
                                        // clean for the next block.
                                        info.StartTime = "";
                                        info.Status = "";
                                        info.Message = "";
                                    }
                                }
                                fileStreamReader.Close();
                            }
                            fileStream.Close();
                        }
                    }
                    catch (Exception ex)
                    {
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
        /// Splits Line on str, dropping empty pieces, and returns piece 0 or 1 as i says. For Line
        /// "A1備份B" and str "1備份", it returns "A" when i is 0 and "B" when i is 1; any other i
        /// returns an empty string. Asking for piece 1 when str is absent throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string CommonSplit(string Line, string str, string line, int i)
        {
            var cline = "";
            string[] datetime = Line.Split(new string[] { str }, StringSplitOptions.RemoveEmptyEntries);
            if (i == 0)
                cline = datetime[0];
            if (i == 1)
                cline = datetime[1];
            return cline;
        }
    }
}
