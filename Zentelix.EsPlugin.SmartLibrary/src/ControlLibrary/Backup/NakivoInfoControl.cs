/*
 * Reads job and error details from the log files of the local Windows service named
 * "backup_replication". The service's install folder is found through its WMI PathName. jobs.log
 * is then scanned line by line for path, start, source and end markers, and each "Finished." line
 * sends the job record to InsertData. events.log is scanned for "[ERROR]" lines, and each complete
 * one fills a separate error record that is passed to UpdateData. The loaded Windows devices only
 * decide whether the scan runs at all. Exceptions are not caught and logged here; they reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup
{
    public class NakivoInfoControl
    {
        public List<NakivoInfoClass> GetInfo()
        {
            var infos = new List<NakivoInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                var devices = da.LoadDevices(DeviceInfoClass.Item.Windows);
                // Take(1) makes the body run at most once, and the device's fields are never read,
                // so the loaded list only decides whether any scan happens. With a single run,
                // info and infos are used without locking.
                Parallel.ForEach(devices.Take(1), (device) => 
                {
                    try
                    {
                        var info = new NakivoInfoClass();
                        // score is kept apart from info. It carries error fields from events.log
                        // to UpdateData, while info carries job fields from jobs.log.
                        var score = new NakivoInfoClass();
                    string line;
                    string StartLog = "Starting plugin call:";
                    string Starting = "Starting.";
                    string Finished = "Finished.";
                    string START = "path='";
                    string ERROR;
                    string ERROR1 = "br.update.failed: ";
                    string ERRORS = "[ERROR]";
                    string path = "";

                    ServiceController[] scServices;
                    scServices = ServiceController.GetServices();

                    // If no service is named "backup_replication", path stays empty and both log
                    // reads are skipped, so the returned list is empty.
                    foreach (ServiceController scTemp in scServices)
                    {
                        if (scTemp.ServiceName == "backup_replication")
                        {
                            ManagementObject service = new ManagementObject("Win32_Service.Name='" + scTemp.ServiceName + "'");
                            service.Get();

                            Console.WriteLine("    Start name:      {0}",
                                service["StartName"]);
                            Console.WriteLine("    Description:     {0}",
                                service["PathName"]);
                            // The install folder is the text before "\native", split on double
                            // quotes, keeping the piece after the first quote. A PathName such as
                            // "C:\Prog\native\x.exe" yields C:\Prog.
                            string[] paths = service["PathName"].ToString().Split(new string[] { "\\native" }, StringSplitOptions.RemoveEmptyEntries);
                            string[] sss = paths[0].Split('"');
                            path = sss[1];
                        }
                    }
                    if (path != "")
                    {
                            // FileShare.ReadWrite lets the log be opened while another process
                            // still holds it open for writing.
                            using (FileStream fileStream = new FileStream(path + "\\logs\\0\\jobs.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (StreamReader streamReader = new StreamReader(fileStream, Encoding.Default))
                            while ((line = streamReader.ReadLine()) != null)
                        {
                            // Each marker search below restarts from position 0 and moves past
                            // each match, so one line is checked for all four markers
                            // independently.
                            int tempPosition = 0;//開始位置

                            while ((tempPosition = line.IndexOf(START, tempPosition)) != -1)
                            {
                                tempPosition += START.Length;
                                // Every match recomputes the same value: the text between the
                                // first "path='" on the line and the following "',".
                                string[] path1 = line.Split(new string[] { "path='" }, StringSplitOptions.RemoveEmptyEntries);
                                string[] path2 = path1[1].Split(new string[] { "'," }, StringSplitOptions.RemoveEmptyEntries);
                                info.path1 = path2[0];
                                Console.WriteLine(info.path1);
                            }
                            tempPosition = 0;
                            while ((tempPosition = line.IndexOf(Starting, tempPosition)) != -1)
                            {
                                tempPosition += Starting.Length;
                                // The timestamp is the text before the first "[", cut at the first
                                // ",". A line like "T,123 [x] Starting." yields T, which
                                // DateTime.Parse must accept, or the exception ends the whole
                                // scan.
                                string[] times = line.Split(new string[] { "[" }, StringSplitOptions.RemoveEmptyEntries);
                                string[] timess = times[0].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                info.jobStartDate1 = DateTime.Parse(timess[0]);
                                Console.WriteLine(info.jobStartDate1);
                            }
                            tempPosition = 0;
                            while ((tempPosition = line.IndexOf(StartLog, tempPosition)) != -1)
                            {
                                tempPosition += StartLog.Length;
                                // Source1 is the last '/'-separated segment of the text between
                                // "[VM" and the next "]", so "[VM a/b/c]" gives "c".
                                string[] source = line.Split(new string[] { "[VM" }, StringSplitOptions.RemoveEmptyEntries);
                                string[] sources = source[1].Split(new string[] { "]" }, StringSplitOptions.RemoveEmptyEntries);
                                info.Source1 = sources[0].Split('/').Last();
                                Console.WriteLine(info.Source1);
                            }

                            tempPosition = 0;
                            while ((tempPosition = line.IndexOf(Finished, tempPosition)) != -1)
                            {
                                tempPosition += Finished.Length;
                                string[] ends = line.Split(new string[] { "[" }, StringSplitOptions.RemoveEmptyEntries);
                                string[] endss = ends[0].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                var start = info.jobStartDate1;
                                // This uses the same timestamp rule as "Starting.". Because info
                                // is not recreated between jobs, each InsertData call sends the
                                // latest path, start, source and end seen so far, including values
                                // from an earlier job when a later job lacks a marker.
                                info.EndDateTime1 = DateTime.Parse(endss[0]);
                                Console.WriteLine(info.EndDateTime1);
                                info.RecordDateTime = DateTime.Now;
                                da.InsertData(info);
                            }

                        }
                            using (FileStream fileStream1 = new FileStream(path + "\\logs\\0\\events.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            using (StreamReader streamReader1 = new StreamReader(fileStream1, Encoding.Default))
                            while ((ERROR = streamReader1.ReadLine()) != null)
                        {
                            int tempPosition = 0;//開始位置
                            // tempPosition is advanced before the checks, so each continue below
                            // moves on to the next "[ERROR]" on the same line rather than retrying
                            // the same one.
                            while ((tempPosition = ERROR.IndexOf(ERRORS, tempPosition)) != -1)
                            {
                                tempPosition += ERRORS.Length;

                                string[] errorTime = ERROR.Split(new string[] { "[ERROR]" }, StringSplitOptions.RemoveEmptyEntries);
                                string[] errorTimes = errorTime[0].Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                // A line is used only if it contains "[Events]", then "title='",
                                // then "'," and "description='" in that order. The title is the
                                // text up to "',", and the description is the text after
                                // "description='" up to the first ". ".
                                string[] errors = ERROR.Split(new string[] { "[Events]" }, StringSplitOptions.RemoveEmptyEntries);
                                if (errors.Length < 2) continue;
                                string[] errorss = errors[1].Split(new string[] { "title='" }, StringSplitOptions.RemoveEmptyEntries);
                                if (errorss.Length < 2) continue;
                                string[] errorsss = errorss[1].Split(new string[] { "title='" }, StringSplitOptions.RemoveEmptyEntries);
                                string[] error = errorsss[0].Split(new string[] { "'," }, StringSplitOptions.RemoveEmptyEntries);
                                if (error.Length < 2) continue;
                                string[] errors1 = error[1].Split(new string[] { "description='" }, StringSplitOptions.RemoveEmptyEntries);
                                if (errors1.Length < 2) continue;
                                string[] errors2 = errors1[1].Split(new string[] { ". " }, StringSplitOptions.RemoveEmptyEntries);
                                // The error time is the text before "[ERROR]", cut at the first
                                // ",".
                                score.ErrorTime1 = DateTime.Parse(errorTimes[0]);
                                score.Status1 = "Error";
                                score.Title1 = error[0];
                                score.Description1 = errors2[0];
                                Console.WriteLine(score.ErrorTime1);
                                Console.WriteLine(score.Status1);
                                Console.WriteLine(score.Title1);
                                Console.WriteLine(score.Description1);
                                da.UpdateData(score);
                            }
                        }


                        // Only the one info object, holding the last job's values, is added to the
                        // result, and only after both logs are read.
                        infos.Add(info);
                    }
                }
                catch (System.Exception ex)
                {
                        // Nothing is logged here: the exception leaves Parallel.ForEach wrapped in
                        // an AggregateException, and the outer catch passes it on to the caller.
                        throw;
                }
                });
            }
                catch (Exception ex)
            {
                throw;
            }
            return infos;
        }
    }
    
}
