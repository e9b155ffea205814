/*
 * Counts login events in the local Security event log for two targets, WindowsLogin and
 * MsSqlLogin, from a cutoff time on, and gathers distinct values from field 19 of those entries
 * into IpAddress. GetInfo picks one local device record and scans the log once per target, each in
 * parallel. It stamps each target with the current time and stores the whole list through
 * DbActionControl.InsertData before returning it.
 */
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.EventLog;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.RMS;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.EventLog
{
    public class WindowsEventControl
    {
        public List<WindowsEventClass> GetInfo(List<string> serverRoles, int timeRange)
        {
            DbActionControl da = new DbActionControl();
            List<WindowsEventClass> targets = new List<WindowsEventClass>();
            targets.Add(new WindowsEventClass { EventTarget = "Security_WindowsLogin" });
            targets.Add(new WindowsEventClass { EventTarget = "Security_MsSqlLogin" });

            DateTime dt;
            // timeRange is in minutes: 30 puts the cutoff half an hour back, and 0 puts it at the
            // call time, so only entries written after it count.
            if (timeRange == 0)
                dt = DateTime.Now.AddSeconds(0);
            else
                dt = DateTime.Now.AddMinutes(-timeRange);

            string netIp = CommonActionControl.NetService.GetLocalIP();
            // At most one Windows device is used, and only one registered with the loopback
            // address or this machine's IP.
            List<Row> Devices = da.LoadDevices(Item.Windows).Where(x=> x.Ip == "127.0.0.1" || x.Ip == netIp).Take(1).ToList();
            if (Devices.Count == 0)
            {
                Devices.Add(new WorkingInfoControl().LocalDevice());
                // Without such a device, the local device is built and given the ID parsed from
                // the last serverRoles entry. An empty list or a value that is not a GUID throws
                // here, before the try.
                Devices[0].ID = Guid.Parse(serverRoles[serverRoles.Count - 1]); 
            }

            try
            {
                // The single device runs both targets in parallel, each on its own target object,
                // so the counts and DeviceId of one target are never shared with another thread.
                Parallel.ForEach(Devices, device =>
                {
                    Parallel.ForEach(targets, target =>
                    {
                        target.DeviceId = device.ID;
                        // The log name is the target name before the underscore, so both current
                        // targets open the Security log.
                        System.Diagnostics.EventLog logs = new System.Diagnostics.EventLog(target.EventTarget.Split('_')[0]);

                        foreach (EventLogEntry log in logs.Entries)
                        {
                            // Targets not starting with Security count Error entries. Security
                            // targets count entries by InstanceId, 4625 for WindowsLogin and 18456
                            // for MsSqlLogin, always strictly after the cutoff.
                            if (!target.EventTarget.StartsWith("Security"))
                            {
                                if (log.TimeGenerated > dt && log.EntryType == EventLogEntryType.Error) target.EventMatches++;
                            }
                            else
                            {
                                if (target.EventTarget.Contains("WindowsLogin") && log.TimeGenerated > dt && log.InstanceId == 4625)
                                {
                                    target.EventMatches++;
                                    // Index 19 is read only when at least 20 replacement strings
                                    // exist, and each non-empty value is added once per target.
                                    if (log.ReplacementStrings != null && log.ReplacementStrings.Length >= 20)
                                    {
                                        if(!string.IsNullOrEmpty(log.ReplacementStrings[19]) && !target.IpAddress.Contains(log.ReplacementStrings[19]))
                                            target.IpAddress.Add(log.ReplacementStrings[19]);
                                    }

                                }
                                if (target.EventTarget.Contains("MsSqlLogin") && log.TimeGenerated > dt && log.InstanceId == 18456)
                                {
                                    target.EventMatches++;
                                    if (log.ReplacementStrings != null && log.ReplacementStrings.Length >= 20)
                                    {
                                        if (!string.IsNullOrEmpty(log.ReplacementStrings[19]) && !target.IpAddress.Contains(log.ReplacementStrings[19]))
                                            target.IpAddress.Add(log.ReplacementStrings[19]);
                                    }
                                }

                            }
                        }                        
                        target.EventDateTime = DateTime.Now;
                    });
                });
                // All targets are inserted together, only after both scans have finished.
                da.InsertData(targets);
            }
            catch (Exception)
            {
                throw;
            }
            return targets;
        }
    }
}
