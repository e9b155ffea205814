/*
 * Gathers hardware, disk SMART, network, antivirus and Windows Update details for the local
 * Windows machine through WMI and the Windows Update COM API, and stores each snapshot through
 * DbActionControl. GetInfo and GetAntiVirusInfo keep only the stored device rows that match
 * loopback or the local IP. When none match, they build a local device whose ID comes from the
 * last server role. For each device they fill one shared result object, which the private helpers
 * receive by ref and fill from a fresh WMI connection each. HddInfo goes through DiskDrivesInfo,
 * which then merges SMART data through WindowsHddSmart. Failures for a single device are logged
 * rather than thrown.
 */
using Newtonsoft.Json;
using SnmpSharpNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WmiLight;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;


namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows
{
    public class HardwareInfoControl
    {
        /// <summary>
        /// When no stored device matches, serverRoles must be non-empty and its last entry must
        /// parse as a Guid, because that entry becomes the fallback device ID. The returned object
        /// holds the values of the last device processed.
        /// </summary>
        public HardwareInfoClass GetInfo(List<string> serverRoles)
        {
            HardwareInfoClass info = new HardwareInfoClass();
            DbActionControl da = new DbActionControl();
            List<DeviceInfoClass.Row> devices;
            try
            {
                string netIp = CommonActionControl.NetService.GetLocalIP();
                devices = da.LoadDevices(DeviceInfoClass.Item.Windows).Where(x => x.Ip == "127.0.0.1" || x.Ip == netIp).ToList();
                if (devices.Count == 0)
                {
                    devices.Add(new WorkingInfoControl().LocalDevice());
                    // Indexing an empty list or parsing a non-Guid entry throws here, and that
                    // exception escapes through the outer rethrow before any device is processed.
                    devices[0].ID = Guid.Parse(serverRoles[serverRoles.Count - 1]);
                }
                // Every iteration writes the same shared info object, so the devices run one at a
                // time and each row is stored whole; the value returned is the last device's.
                Parallel.ForEach(devices, new ParallelOptions { MaxDegreeOfParallelism = 1 }, (device) =>
                {
                    try
                    {


                        WorkingInfoClass.BaseInfo computerInfo = new WorkingInfoControl().ComputerInfo(device);
                        info.DeviceID = computerInfo.DeviceID;
                        info.ComputerName = computerInfo.ComputerName;
                        info.ComputerGroup = computerInfo.ComputerGroup;
                        info.ComputerPlacement = computerInfo.ComputerPlacement;
                        info.ComputerAddress = computerInfo.ComputerAddress;
                        info.ServerRoles = serverRoles;
                        // DeviceID is assigned above before these calls because HddInfo passes
                        // info.DeviceID on to DiskDrivesInfo.
                        CpuInfo(ref info);
                        MemoryInfo(ref info);
                        HddInfo(ref info);
                        NetworkInfo(ref info);
                        HardwareInfoClass.AntiVirusInfoClass antiVirus = new HardwareInfoClass.AntiVirusInfoClass();
                        // The antivirus record is tied to this snapshot through InfoID and
                        // DeviceID before AntiVirusInfo fills the rest of its fields.
                        antiVirus.InfoId = info.InfoID;
                        antiVirus.DeviceId = info.DeviceID;
                        AntiVirusInfo(ref antiVirus);
                        info.AntiVrius = antiVirus;
                        BaseBoardInfo(ref info);
                        // When the automatic update service is disabled, the else branch sets
                        // UpdateTime to empty and UpdateStatus to "close" instead of reading the
                        // history.
                        WUApiLib.AutomaticUpdates auto = new WUApiLib.AutomaticUpdates();
                        bool isAuto = auto.ServiceEnabled;
                        if (isAuto)
                        {
                            WUApiLib.UpdateSession session = new WUApiLib.UpdateSession();
                            WUApiLib.IUpdateSearcher searcher = session.CreateUpdateSearcher();
                            int count = searcher.GetTotalHistoryCount();
                            if (count > 0)
                            {
                                // Only the first entry returned by QueryHistory(0, count) is used,
                                // because the loop breaks after one pass. When the count is zero,
                                // UpdateTime and UpdateStatus keep whatever the shared object
                                // already held.
                                WUApiLib.IUpdateHistoryEntryCollection result = searcher.QueryHistory(0, count);
                                foreach (WUApiLib.IUpdateHistoryEntry entry in result)
                                {
                                    TimeZoneInfo zoneInfo = TimeZoneInfo.FindSystemTimeZoneById("Taipei Standard Time");
                                    // The entry's date is treated as UTC, converted to the Taipei
                                    // Standard Time zone, and then formatted with the current
                                    // culture's default DateTime format.
                                    DateTime lclDateTime = TimeZoneInfo.ConvertTimeFromUtc(entry.Date, zoneInfo);
                                    info.UpdateTime = lclDateTime.ToString();
                                    info.UpdateStatus = "open";
                                    break;
                                }
                            }
                        }
                        else
                        {
                            info.UpdateTime = string.Empty;
                            info.UpdateStatus = "close";
                        }

                        // If any step above throws, this insert is skipped for the device, the
                        // error is logged, and the loop continues with the next device.
                        da.InsertData(info);
                    }
                    catch (Exception ex)
                    {
                        da.ExceptionLog(ex);
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
            return info;
        }
        /// <summary>
        /// Uses the same device selection and fallback as GetInfo, but gathers only the antivirus
        /// fields and stores one antivirus record per device.
        /// </summary>
        public HardwareInfoClass.AntiVirusInfoClass GetAntiVirusInfo(List<string> serverRoles)
        {
            HardwareInfoClass.AntiVirusInfoClass info = new HardwareInfoClass.AntiVirusInfoClass();
            DbActionControl da = new DbActionControl();
            List<DeviceInfoClass.Row> devices;
            try
            {
                string netIp = CommonActionControl.NetService.GetLocalIP();
                devices = da.LoadDevices(DeviceInfoClass.Item.Windows).Where(x => x.Ip == "127.0.0.1" || x.Ip == netIp).ToList();
                if (devices.Count == 0)
                {
                    devices.Add(new WorkingInfoControl().LocalDevice());
                    devices[0].ID = Guid.Parse(serverRoles[serverRoles.Count - 1]);
                }
                // The single info object is shared across iterations, so the devices run one at a
                // time and the last device processed decides what is returned.
                Parallel.ForEach(devices, new ParallelOptions { MaxDegreeOfParallelism = 1 }, (device) =>
                {
                    try
                    {
                        WorkingInfoClass.BaseInfo computerInfo = new WorkingInfoControl().ComputerInfo(device);
                        info.DeviceId = computerInfo.DeviceID;
                        // AntiVirusInfo logs its own exceptions instead of throwing, so this
                        // insert still runs with whatever fields were filled before a failure.
                        AntiVirusInfo(ref info);
                        da.InsertData(info);
                    }
                    catch (Exception ex)
                    {
                        da.ExceptionLog(ex);
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
            return info;
        }
        private void ComputerInfo(ref HardwareInfoClass info)
        {
            try
            {
                using (WmiConnection conn = new WmiConnection())
                {
                    var mObject = conn.CreateQuery("SELECT Caption,Workgroup,Domain FROM Win32_ComputerSystem").FirstOrDefault();
                    info.ComputerName = mObject["Caption"].ToString();
                    info.ComputerGroup = mObject["Workgroup"] != null ? mObject["Workgroup"].ToString() : mObject["Domain"].ToString();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Reads the computer name from the "LocalDeviceName" cache entry and queries
        /// Win32_ComputerSystem only when the entry is null or empty.
        /// </summary>
        public string LocalComputerName()
        {
            string deviceName = "LOCAL";
            try
            {
                deviceName = MemoryCache<string>.Get("LocalDeviceName");
                if (string.IsNullOrEmpty(deviceName))
                {

                    using (var mConn = new WmiConnection())
                    {
                        var os = mConn.CreateQuery("SELECT Caption,Workgroup FROM Win32_ComputerSystem").FirstOrDefault();
                        deviceName = os["Caption"].ToString();
                        // The 30-minute expiration and 20-minute maintenance step are assigned on
                        // MemoryCache<string> itself right before Set, so they are settings of
                        // that type as a whole rather than arguments for this one key.
                        MemoryCache<string>.Expiration = TimeSpan.FromMinutes(30);
                        MemoryCache<string>.MaintenanceStep = TimeSpan.FromMinutes(20);
                        MemoryCache<string>.Set("LocalDeviceName", deviceName);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return deviceName;
        }
        /// <summary>
        /// Builds the client identity from the cached computer name and the current local IP;
        /// nothing is stored.
        /// </summary>
        public MqttInfoClass.ClientInfo LocalComputerInfo()
        {
            MqttInfoClass.ClientInfo info = new MqttInfoClass.ClientInfo();
            try
            {
                // The client id is derived from the cached computer name, e.g. a machine named
                // PC01 gives "ZentelixClient_PC01".
                info.ClientId = $"ZentelixClient_{LocalComputerName()}";
                info.ClientIp = CommonActionControl.NetService.GetLocalIP();
            }
            catch (Exception)
            {
                throw;
            }
            return info;
        }
        private void CpuInfo(ref HardwareInfoClass info)
        {
            try
            {
                // The fields are cleared first because the loop below appends to them. For
                // example, two processors give "Name1 | Name2" for the caption and "OK | OK" for
                // the status.
                info.CpuCaption = string.Empty;
                info.CpuStatus = string.Empty;
                using (WmiConnection conn = new WmiConnection())
                {
                    var result = conn.CreateQuery("SELECT Name,Status FROM Win32_Processor").ToList();
                    int index = 0;
                    foreach (var item in result)
                    {
                        info.CpuCaption += item["Name"].ToString();
                        // The separator is appended after every item except the last. Index starts
                        // at 0, so the lower bound always holds.
                        if (index >= 0 && index < result.Count - 1)
                            info.CpuCaption += $" | ";
                        info.CpuStatus += item["Status"].ToString();
                        if (index >= 0 && index < result.Count - 1)
                            info.CpuStatus += $" | ";
                        index++;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void MemoryInfo(ref HardwareInfoClass info)
        {
            try
            {
                info.MemoryCpation = string.Empty;
                info.MemoryStatus = string.Empty;
                using (WmiConnection conn = new WmiConnection())
                {
                    var result = conn.CreateQuery("SELECT DeviceLocator,Capacity,Status FROM Win32_PhysicalMemory").ToList();
                    int index = 0;
                    foreach (var item in result)
                    {
                        decimal bytes = decimal.Parse(item["Capacity"].ToString());
                        // Capacity is in bytes and is divided twice by 1024 without rounding. For
                        // example, 8589934592 bytes gives 8192, shown as "8192MB"; a non-whole
                        // result keeps its decimals.
                        bytes = bytes / 1024 / 1024;
                        info.MemoryCpation += string.Format("{0} {1}MB", item["DeviceLocator"].ToString(), bytes.ToString());
                        if (index >= 0 && index < result.Count - 1)
                            info.MemoryCpation += $" | ";
                        info.MemoryStatus += item["Status"].EmptyIfNull();
                        if (index >= 0 && index < result.Count - 1)
                            info.MemoryStatus += $" | ";
                        index++;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Lists only physical disks that report a Size, converted to whole gigabytes, then
        /// overlays SMART attributes. Any exception from the SMART step is swallowed, so the list
        /// is still returned, just without attribute values.
        /// </summary>
        public List<StorageInfoClass.DiskDrive> DiskDrivesInfo(Guid deviceId)
        {
            List<StorageInfoClass.DiskDrive> diskDrives = new List<StorageInfoClass.DiskDrive>();
            try
            {
                using (WmiConnection conn = new WmiConnection())
                {
                    var result = conn.CreateQuery("select Index,Caption,Size,Status,InterfaceType,PNPDeviceID from Win32_DiskDrive").ToList();
                    foreach (var item in result)
                    {
                        StorageInfoClass.DiskDrive info = new StorageInfoClass.DiskDrive();
                        if (item["Size"] != null && !string.IsNullOrEmpty(item["Size"].ToString()))
                        {
                            decimal bytes = decimal.Parse(item["Size"].ToString());
                            // For example, 500107862016 bytes divided by 1024 three times is about
                            // 465.76, which decimal.Round rounds to 466 (banker's rounding at
                            // exact midpoints).
                            bytes = bytes / 1024 / 1024 / 1024;
                            // The PNPDeviceID stored here is the prefix that WindowsHddSmart
                            // matches against WMI InstanceName values.
                            info.InstanceName = item["PNPDeviceID"].ToString();
                            // Disks are numbered from one, so WMI Index 0 becomes "HDD1".
                            info.Descr = string.Format("HDD{0}", int.Parse(item["Index"].ToString()) + 1);
                            info.Model = item["Caption"].ToString();
                            info.Type = item["InterfaceType"].ToString();
                            info.Size = decimal.Round(bytes, 0);
                            info.Status = item["Status"].EmptyIfNull();
                            info.DeviceNo = 10;
                            info.RecordDateTime = DateTime.Now;
                            diskDrives.Add(info);
                        }
                    }
                    try
                    {
                        WindowsHddSmart(deviceId, 10, ref diskDrives);
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return diskDrives;
        }
        private void BaseBoardInfo(ref HardwareInfoClass info)
        {
            try
            {
                using (WmiConnection conn = new WmiConnection())
                {
                    var result = conn.CreateQuery("SELECT Manufacturer,Product,SerialNumber FROM Win32_BaseBoard").FirstOrDefault();
                    info.BoardManufacturer = result["Manufacturer"].ToString();
                    info.BoardProductName = result["Product"].ToString();
                    info.BoardSerialNumber = result["SerialNumber"].ToString();
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Writes SMART current, worst, raw data and status, and then thresholds, into the
        /// SmartInfo.Attributes of matching drives. In both passes a WMI InstanceName is matched,
        /// ignoring case, to the first drive whose PNPDeviceID it starts with. Instances with no
        /// matching drive are skipped.
        /// </summary>
        private void WindowsHddSmart(Guid DeviceId, int DeviceNo, ref List<StorageInfoClass.DiskDrive> diskDrives)
        {
            try
            {
                using (WmiConnection conn = new WmiConnection(@"root\WMI"))
                {
                    List<WmiObject> results = new List<WmiObject>();
                    results = conn.CreateQuery("Select * from MSStorageDriver_FailurePredictData").ToList();
                    foreach (var result in results)
                    {
                        string instanceName = result["InstanceName"].ToString().Trim();
                        StorageInfoClass.DiskDrive diskDrive = diskDrives.FirstOrDefault(d => instanceName.StartsWith(d.InstanceName, StringComparison.InvariantCultureIgnoreCase));
                        if (diskDrive == null)
                            continue;
                        byte[] VendorSpecific = (byte[])result["VendorSpecific"];
                        // VendorSpecific is read as 30 records of 12 bytes each, starting 2 bytes
                        // in. Record i has its id at 12i+2, flags at 12i+4, current at 12i+5,
                        // worst at 12i+6, and six raw bytes from 12i+7; for example, i=1 reads its
                        // id from byte 14.
                        for (int i = 0; i < 30; i++)
                        {
                            // An exception for one record, such as an index past the end of the
                            // buffer, is swallowed, and the loop moves on to the next record.
                            try
                            {
                                int id = VendorSpecific[i * 12 + 2];
                                int flags = VendorSpecific[i * 12 + 4];
                                // Bit 0 of the flags byte decides the status: set gives "BAD" and
                                // clear gives "OK".
                                bool failureImminent = ((flags & (1 << 0)) == (1 << 0));
                                int value = VendorSpecific[i * 12 + 5];
                                int worst = VendorSpecific[i * 12 + 6];
                                // Records whose id byte is 0 are skipped without touching any
                                // attribute.
                                if (id == 0)
                                    continue;
                                var attr = diskDrive.SmartInfo.Attributes[id];
                                attr.Current = value;
                                attr.Worst = worst;
                                attr.Data = BitConverter.ToString(VendorSpecific, i * 12 + 7, 6);
                                attr.Status = !failureImminent ? "OK" : "BAD";

                                if (id == 194)
                                {
                                    // BitConverter.ToString produces hyphenated hex such as
                                    // "2A-00-00-00-00-00". The first two characters are parsed as
                                    // base 16 for the temperature, so "2A" gives 42.
                                    diskDrive.Temperature = (decimal)Convert.ToInt32(attr.Data.Substring(0, 2), 16);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // The threshold pass uses the same 12-byte record layout but reads the
                    // threshold from byte 12i+3.
                    results = conn.CreateQuery("Select * from MSStorageDriver_FailurePredictThresholds").ToList();
                    foreach (var result in results)
                    {
                        string instanceName = result["InstanceName"].ToString().Trim();
                        StorageInfoClass.DiskDrive diskDrive = diskDrives.FirstOrDefault(d => instanceName.StartsWith(d.InstanceName, StringComparison.InvariantCultureIgnoreCase));
                        if (diskDrive == null)
                            continue;
                        byte[] vendorSpecific = (byte[])result["VendorSpecific"];
                        for (int i = 0; i < 30; i++)
                        {
                            try
                            {
                                int id = vendorSpecific[i * 12 + 2];
                                int threshold = vendorSpecific[i * 12 + 3];
                                if (id == 0)
                                    continue;
                                var attr = diskDrive.SmartInfo.Attributes[id];
                                attr.Threshold = threshold;
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void HddInfo(ref HardwareInfoClass info)
        {
            try
            {
                // Both fields are cleared because the loop appends to them. For example, one disk
                // yields a caption like "Model (466GB,SCSI)", and several disks are joined with "
                // | ", with their statuses in the same order.
                info.HddCaption = string.Empty;
                info.HddStatus = string.Empty;

                int index = 0;
                List<StorageInfoClass.DiskDrive> diskDrives = DiskDrivesInfo(info.DeviceID);
                foreach (var item in diskDrives)
                {
                    info.HddCaption += string.Format("{0} ({1}GB,{2})", item.Model, item.Size.ToString(), item.Type);
                    if (index >= 0 && index < diskDrives.Count - 1)
                        info.HddCaption += $" | ";
                    info.HddStatus += item.Status.EmptyIfNull();
                    if (index >= 0 && index < diskDrives.Count - 1)
                        info.HddStatus += $" | ";
                    index++;
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        private void NetworkInfo(ref HardwareInfoClass info)
        {
            try
            {
                using (WmiConnection conn = new WmiConnection())
                {
                    // Only adapters that the WHERE clause returns with NetConnectionStatus 2 are
                    // considered. Of those, only adapters whose PNPDeviceID contains "PCI" or
                    // "USB" (a case-sensitive check) are kept, then listed as "Name(MAC)" joined
                    // with " | ".
                    var result = conn.CreateQuery("SELECT Name,MaCAddress,Status,PNPDeviceID FROM Win32_NetworkAdapter Where NetConnectionStatus = 2").ToList();
                    List<WmiObject> actives = new List<WmiObject>();
                    int index = 0;
                    foreach (var nic in result)
                    {
                        if (nic["PNPDeviceID"].ToString().Contains("PCI") || nic["PNPDeviceID"].ToString().Contains("USB"))
                        {
                            actives.Add(nic);
                        }
                    }
                    foreach (var item in actives)
                    {
                        info.NetworkCaption += string.Format("{0}({1})", item["Name"].ToString(), item["MaCAddress"].ToString());
                        if (index >= 0 && index < actives.Count - 1)
                            info.NetworkCaption += $" | ";
                        info.NetworkStatus += item["Status"].EmptyIfNull();
                        if (index >= 0 && index < actives.Count - 1)
                            info.NetworkStatus += $" | ";
                        index++;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Picks a source by the OS ProductType. An empty value or "1" reads root\SecurityCenter2,
        /// falling back to root\SecurityCenter if that query throws before any caption was set. "3"
        /// reads MSFT_MpComputerStatus, and any other value leaves the fields unset. Each source
        /// loop stops at the first product whose run status parses as true; otherwise the last
        /// product's values remain. Exceptions are logged here, not rethrown.
        /// </summary>
        private void AntiVirusInfo(ref HardwareInfoClass.AntiVirusInfoClass info)
        {
            try
            {
                string os = "1";
                using (WmiConnection conn = new WmiConnection())
                {
                    var result = conn.CreateQuery("SELECT ProductType FROM Win32_OperatingSystem").FirstOrDefault();
                    os = result["ProductType"].ToString();
                }
                if (string.IsNullOrEmpty(os) || os == "1")
                {
                    try
                    {
                        using (WmiConnection conn = new WmiConnection(@"root\SecurityCenter2"))
                        {
                            var results = conn.CreateQuery("SELECT displayName,productState FROM AntivirusProduct").ToList();
                            foreach (var result in results)
                            {
                                info.AntivirusCaption = result["displayName"].ToString();
                                Antivirus.Result policy = new Antivirus.Result();
                                if (result["productState"] != null && !string.IsNullOrEmpty(result["productState"].ToString()))
                                {
                                    // The productState integer is passed to Antivirus.Decode. An
                                    // Outdated result gives update status "False", and the run
                                    // status is "True" only when Enabled and Scanning are both
                                    // set.
                                    policy = Antivirus.Decode(int.Parse(result["productState"].ToString()));
                                    info.AntivirusUpdateStatus = policy.Outdated ? "False" : "True";
                                    info.AntivirusRunStatus = policy.Enabled && policy.Scanning ? "True" : "False";
                                }
                                if (bool.Parse(info.AntivirusRunStatus))
                                {
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        if (string.IsNullOrEmpty(info.AntivirusCaption))
                        {
                            using (WmiConnection conn = new WmiConnection(@"root\SecurityCenter"))
                            {
                                // In this older namespace, the boolean properties are stored as
                                // their string text and then parsed back to decide whether to
                                // stop.
                                var results = conn.CreateQuery("SELECT displayName,onAccessScanningEnabled,productUptoDate FROM AntivirusProduct").ToList();
                                foreach (var result in results)
                                {
                                    info.AntivirusCaption = result["displayName"].ToString();
                                    info.AntivirusUpdateStatus = result["productUptoDate"].ToString();
                                    info.AntivirusRunStatus = result["onAccessScanningEnabled"].ToString();
                                    if (bool.Parse(info.AntivirusRunStatus))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                if (os == "3")
                {
                    using (WmiConnection conn = new WmiConnection(@"root\microsoft\windows\defender"))
                    {
                        var results = conn.CreateQuery("select AntivirusEnabled,AntivirusSignatureAge,AntivirusSignatureLastUpdated,AntivirusSignatureVersion,RealTimeProtectionEnabled from MSFT_MpComputerStatus").ToList();
                        foreach (var result in results)
                        {
                            info.AntivirusCaption = "Windows Defender";
                            string updated = result["AntivirusSignatureLastUpdated"].ToString();
                            if (!string.IsNullOrEmpty(updated))
                            {
                                // Only the first 14 characters, the yyyyMMddHHmmss part of the WMI
                                // datetime text, are parsed. The result is compared with local
                                // now, so signatures updated within the last seven days give
                                // "True" and older ones give "False".
                                DateTime lastUpdate = DateTime.ParseExact(updated.Substring(0, 14), "yyyyMMddHHmmss", null);
                                var isOk = lastUpdate > DateTime.Now.AddDays(-7);
                                info.AntivirusUpdateStatus = $"{isOk}";
                            }
                            info.AntivirusRunStatus = result["RealTimeProtectionEnabled"].ToString();
                            if (bool.Parse(info.AntivirusRunStatus))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DbActionControl da = new DbActionControl();
                da.ExceptionLog(ex);
            }
        }
    }
}
