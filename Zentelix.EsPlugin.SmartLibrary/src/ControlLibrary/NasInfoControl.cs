/*
 * Polls every NAS device loaded from the database over SNMP in parallel and builds one
 * NasInfoClass per device with CPU, storage, memory and network-flow figures. Each reading is
 * saved through DbActionControl.InsertData and also collected into the returned list. Devices with
 * no usable address are skipped. A failure on one device is logged without stopping the others, so
 * the list may hold fewer entries than there are devices. Its order follows completion rather than
 * load order.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public class NasInfoControl
    {              
        public List<NasInfoClass> GetInfo()
        {
            List<NasInfoClass> infos = new List<NasInfoClass>();
            DbActionControl da = new DbActionControl();

            try
            {
                var devices = da.LoadDevices(DeviceInfoClass.Item.Nas);
                // Devices are polled concurrently, and every iteration shares the single
                // DbActionControl instance created above.
                Parallel.ForEach(devices, (device) =>
                {
                    try
                    {
                        NasInfoClass info = new NasInfoClass();
                        info.DeviceID = device.ID;

                        info.SnmpServiceIP = device.Ip;
                        info.SnmpServicePort = device.Port;
                        info.SnmpCommunityName = device.Acc;
                        info.SnmpVersionNo = 1;

                        if (!string.IsNullOrEmpty(info.SnmpServiceIP) && info.SnmpServiceIP != "0.0.0.0")
                        {
                            var smp = new CommonActionControl.SnmpService();

                            // CPU is read with the MIB value stored on the device, while storage
                            // below is always read with HOST_RESOURCES.
                            info.CpuUsage = smp.CpuInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, (NetServiceClass.MIB)device.MIB);

                            var storageInfo = smp.StorageInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, info.InfoID, info.DeviceID, 6, NetServiceClass.MIB.HOST_RESOURCES);
                            info.DiskRecords = storageInfo.Disks;
                            info.DiskDriveRecords = storageInfo.DiskDrives;
                            info.RamSize = storageInfo.RamSize;
                            info.RamFreeSpace = storageInfo.RamFreeSpace;
                            info.RamUsage = storageInfo.RamUsage;
                            info.HddSize = storageInfo.HddSize;
                            info.HddFreeSpace = storageInfo.HddFreeSpace;
                            info.HddUsage = storageInfo.HddUsage;

                            var flowInfo = smp.FlowInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, info.InfoID, 6);
                            info.FlowRecords = flowInfo.Records;
                            info.FlowReceived = flowInfo.FlowReceived;
                            info.FlowSent = flowInfo.FlowSent;
                            info.FlowAverage = flowInfo.FlowAverage;
                            info.FlowUsage = flowInfo.FlowUsage;

                            // The timestamp is taken after all three SNMP reads, so it marks when
                            // polling ended rather than when it began.
                            info.RecordDateTime = DateTime.Now;

                            da.InsertData(info);
                            // List<T> is not thread-safe, so additions from parallel iterations
                            // are serialized by locking on the list itself.
                            lock (infos)
                            {
                                infos.Add(info);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only this device is dropped. If the failure happened before InsertData,
                        // its reading is neither stored nor returned.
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
