using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// ESXi 工作資訊: CPU, RAM, disks (HOST-RESOURCES-MIB) and flow (IF-MIB) of every ESXi device over SNMP;
    /// each reading is saved, and the saved readings are returned.
    /// </summary>
    public class EsxiInfoControl
    {
        public List<EsxiInfoClass> GetInfo()
        {
            return Collect<EsxiInfoClass>(DeviceInfoClass.Item.Esxi, (da, info) => da.InsertData(info));
        }

        /// <summary>
        /// Collects every device of the kind the same way; insert saves a reading in its kind's table.
        /// </summary>
        internal static List<T> Collect<T>(DeviceInfoClass.Item item, Action<DbActionControl, T> insert) where T : EsxiInfoClass, new()
        {
            List<T> infos = new List<T>();
            DbActionControl da = new DbActionControl();
            int deviceNo = (int)item;

            Parallel.ForEach(da.LoadDevices(item), (device) =>
            {
                try
                {
                    T info = new T();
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
                        insert(da, info);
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
