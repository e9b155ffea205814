using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WmiLight;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows
{
    /// <summary>
    /// Windows 運作資訊: CPU, storage and flow of the Windows devices over SNMP, the local drives
    /// (with S.M.A.R.T) through WMI; stored through DbActionControl.
    /// </summary>
    public class WorkingInfoControl
    {
        /// <summary>
        /// Reads every stored Windows device. With none, and unless the roles hold "SnmpProxy", the
        /// local machine is read under the ID in the last serverRoles entry.
        /// </summary>
        public List<WorkingInfoClass> GetInfo(List<string> serverRoles)
        {
            List<WorkingInfoClass> infos = new List<WorkingInfoClass>();
            DbActionControl da = new DbActionControl();
            List<DeviceInfoClass.Row> devices = da.LoadDevices(DeviceInfoClass.Item.Windows);
            if (devices.Count == 0 && !serverRoles.Contains("SnmpProxy"))
            {
                devices.Add(LocalDevice());
                devices[0].ID = Guid.Parse(serverRoles[serverRoles.Count - 1]);
            }
            string netIp = CommonActionControl.NetService.GetLocalIP();

            Parallel.ForEach(devices, (device) =>
            {
                try
                {
                    WorkingInfoClass info = new WorkingInfoClass();
                    info.DeviceID = device.ID;
                    info.SnmpServiceIP = device.Ip;
                    info.SnmpServicePort = device.Port;
                    info.SnmpCommunityName = device.Acc;

                    var smp = new CommonActionControl.SnmpService();
                    info.CpuUsage = smp.CpuInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName);

                    var storageInfo = smp.StorageInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, info.InfoID, info.DeviceID, (int)DeviceInfoClass.Item.Windows);
                    info.DiskRecords = storageInfo.Disks;
                    info.HddSize = storageInfo.HddSize;
                    info.HddFreeSpace = storageInfo.HddFreeSpace;
                    info.HddUsage = storageInfo.HddUsage;
                    info.RamSize = storageInfo.RamSize;
                    info.RamFreeSpace = storageInfo.RamFreeSpace;
                    info.RamUsage = storageInfo.RamUsage;

                    var flowInfo = smp.FlowInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, info.InfoID, (int)DeviceInfoClass.Item.Windows);
                    info.FlowRecords = flowInfo.Records;
                    info.FlowReceived = flowInfo.FlowReceived;
                    info.FlowSent = flowInfo.FlowSent;
                    info.FlowAverage = flowInfo.FlowAverage;
                    info.FlowUsage = flowInfo.FlowUsage;

                    // Drives and S.M.A.R.T are read through WMI, so only for this machine.
                    if (device.Ip == "127.0.0.1" || device.Ip == netIp)
                        info.DiskDriveRecords = new HardwareInfoControl().DiskDrivesInfo(info.DeviceID);

                    info.RecordDateTime = DateTime.Now;
                    da.InsertData(info);
                    lock (infos)
                    {
                        infos.Add(info);
                    }
                }
                catch (Exception ex)
                {
                    da.ExceptionLog(ex);
                }
            });

            return infos;
        }

        /// <summary>
        /// 本機設備: a Windows device at 127.0.0.1 with the SNMP defaults
        /// </summary>
        public DeviceInfoClass.Row LocalDevice()
        {
            DeviceInfoClass.Row row = new DeviceInfoClass.Row();
            row.Ip = "127.0.0.1";
            row.No = (int)DeviceInfoClass.Item.Windows;
            row.Item = DeviceInfoClass.Item.Windows.ToString();
            row.Name = Environment.MachineName;
            row.Placement = string.Empty;
            return row;
        }

        /// <summary>
        /// 電腦資訊: name and workgroup (or domain) from WMI Win32_ComputerSystem, placement and address from the device
        /// </summary>
        public WorkingInfoClass.BaseInfo ComputerInfo(DeviceInfoClass.Row device)
        {
            WorkingInfoClass.BaseInfo info = new WorkingInfoClass.BaseInfo();
            info.DeviceID = device.ID;
            info.ComputerPlacement = device.Placement;
            info.ComputerAddress = device.Ip == "127.0.0.1" ? CommonActionControl.NetService.GetLocalIP() : device.Ip;
            using (WmiConnection conn = new WmiConnection())
            {
                var mObject = conn.CreateQuery("SELECT Caption,Workgroup,Domain FROM Win32_ComputerSystem").First();
                info.ComputerName = mObject["Caption"].ToString();
                info.ComputerGroup = mObject["Workgroup"] != null ? mObject["Workgroup"].ToString() : mObject["Domain"].ToString();
            }
            return info;
        }
    }
}
