using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// Firewall 工作資訊: CPU, RAM, disks (HOST-RESOURCES-MIB) and flow (IF-MIB) of every Firewall device over SNMP;
    /// each reading is saved, and the saved readings are returned.
    /// </summary>
    public class FirewallInfoControl
    {
        public List<FirewallInfoClass> GetInfo()
        {
            List<FirewallInfoClass> infos = new List<FirewallInfoClass>();
            DbActionControl da = new DbActionControl();
            int deviceNo = (int)DeviceInfoClass.Item.Firewall;

            Parallel.ForEach(da.LoadDevices(DeviceInfoClass.Item.Firewall), (device) =>
            {
                try
                {
                    FirewallInfoClass info = new FirewallInfoClass();
                    info.DeviceID = device.ID;
                    info.SnmpServiceIP = device.Ip;
                    info.SnmpServicePort = device.Port;
                    info.SnmpCommunityName = device.Acc;

                    if (!string.IsNullOrEmpty(info.SnmpServiceIP) && info.SnmpServiceIP != "0.0.0.0")
                    {
                        var smp = new CommonActionControl.SnmpService();
                        info.CpuUsage = smp.CpuInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName);

                        var storageInfo = smp.StorageInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, info.InfoID, info.DeviceID, deviceNo);
                        info.DiskRecords = storageInfo.Disks;
                        info.HddSize = storageInfo.HddSize;
                        info.HddFreeSpace = storageInfo.HddFreeSpace;
                        info.HddUsage = storageInfo.HddUsage;
                        info.RamSize = storageInfo.RamSize;
                        info.RamFreeSpace = storageInfo.RamFreeSpace;
                        info.RamUsage = storageInfo.RamUsage;

                        var flowInfo = smp.FlowInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, info.InfoID, deviceNo);
                        info.FlowRecords = flowInfo.Records;
                        info.FlowReceived = flowInfo.FlowReceived;
                        info.FlowSent = flowInfo.FlowSent;
                        info.FlowAverage = flowInfo.FlowAverage;
                        info.FlowUsage = flowInfo.FlowUsage;

                        info.RecordDateTime = DateTime.Now;
                        da.InsertData(info);
                        lock (infos)
                        {
                            infos.Add(info);
                        }
                    }
                }
                catch (Exception ex)
                {
                    da.ExceptionLog(ex);
                }
            });

            return infos;
        }
    }
}
