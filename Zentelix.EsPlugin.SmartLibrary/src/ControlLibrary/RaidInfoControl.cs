/*
 * Runs the same parallel SNMP polling as for NAS devices, but for RAID devices and only for
 * storage: disk records and total, free and used disk space. Each reading is stored through
 * InsertData and collected in the returned list. Devices without a usable address, or whose
 * polling throws, are left out, and each failure is logged.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public class RaidInfoControl
    {
        public List<RaidInfoClass> GetInfo()
        {
            List<RaidInfoClass> infos = new List<RaidInfoClass>();
            DbActionControl da = new DbActionControl();

            try
            {
                var devices = da.LoadDevices(DeviceInfoClass.Item.Raid);
                Parallel.ForEach(devices, (device) =>
                {
                    try
                    {
                        RaidInfoClass info = new RaidInfoClass();
                        info.DeviceID = device.ID;

                        info.SnmpServiceIP = device.Ip;
                        info.SnmpServicePort = device.Port;
                        info.SnmpCommunityName = device.Acc;
                        info.SnmpVersionNo = 1;

                        if (!string.IsNullOrEmpty(info.SnmpServiceIP) && info.SnmpServiceIP != "0.0.0.0")
                        {
                            var smp = new CommonActionControl.SnmpService();
                            // Unlike the NAS path, storage here is read with the device's own MIB
                            // value instead of a fixed HOST_RESOURCES.
                            var storageInfo = smp.StorageInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, info.InfoID, info.DeviceID, 11, (NetServiceClass.MIB)device.MIB);
                            info.DiskRecords = storageInfo.Disks;                            
                            info.HddSize = storageInfo.HddSize;
                            info.HddFreeSpace = storageInfo.HddFreeSpace;
                            info.HddUsage = storageInfo.HddUsage;
                            
                            da.InsertData(info);
                            // The lock is needed because the list is shared across parallel
                            // iterations.
                            lock (infos)
                            {
                                infos.Add(info);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging per device lets the remaining devices finish polling.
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
    }
}
