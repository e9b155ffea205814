/*
 * Collects backup entries from the local Application event log. Each entry whose Source is
 * "Windows Backup" or "Microsoft-Windows-Backup" becomes a WindowsServerInfoClass holding its
 * index, time, type, source, instance ID and message, plus the host's first DNS address and the
 * machine name. The Windows device list only gates the work: Take(1) runs the body at most once
 * and no device field is read. All collected entries go to InsertData in one call and are also
 * returned.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup
{
    public class WindowsServerInfoControl
    {
        public List<ClassLibrary.Backup.WindowsServerInfoClass> GetInfo()
        {
            var targets = new List<WindowsServerInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                var devices = da.LoadDevices(DeviceInfoClass.Item.Windows);
                Parallel.ForEach(devices.Take(1), (device) => 
                {
                    var info = new WindowsServerInfoClass();
                    try
                    {
                        System.Diagnostics.EventLog eventLog = new System.Diagnostics.EventLog("Application");
                        // The address is the first one the DNS lookup of the local host name
                        // returns, and every record shares it.
                        IPAddress ip = new IPAddress(Dns.GetHostByName(Dns.GetHostName()).AddressList[0].Address);
                        Console.Write("IP=" + ip.ToString());
                        Console.Write("MachineName: {0}", System.Environment.MachineName);

                        foreach (EventLogEntry log in eventLog.Entries)
                        {
                            if (log.Source == "Windows Backup" || log.Source == "Microsoft-Windows-Backup")
                            {
                                // A fresh object for each entry keeps every list item distinct.
                                info = new WindowsServerInfoClass();
                                info.IndexID = log.Index;
                                info.Time = log.TimeGenerated;
                                info.EntryType = log.EntryType.ToString();
                                info.Source = log.Source;
                                info.InstanceID = log.InstanceId;
                                info.Message = log.Message;
                                info.IP = ip.ToString();
                                info.Computer = System.Environment.MachineName;

                                // No lock is needed, because Take(1) keeps this on a single
                                // thread.
                                targets.Add(info);
                            }

                    }

                        da.InsertData(targets);
                }
                catch (Exception ex)
                    {
                        // Exceptions are not logged here: Parallel.ForEach wraps them in an
                        // AggregateException, which the outer catch passes on to the caller.
                        throw;
                    }
                });
            }
            catch (Exception ex)
            {
                throw;
            }
            return targets;
        }

    }
}
