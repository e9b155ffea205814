using SnmpSharpNet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// SNMP 讀取: HOST-RESOURCES-MIB (CPU, hrStorage), IF-MIB (flow), and the NAS/RAID vendor MIBs
    /// (QNAP NAS-MIB, Synology disk/raid tables). Sizes are in GB, usages in %, flow in bytes/second.
    /// </summary>
    public class SnmpActionControl
    {
        private const string hrProcessorLoad = "1.3.6.1.2.1.25.3.3.1.2";
        private const string ucdSystemStats = "1.3.6.1.4.1.2021.11";
        private const string hrStorageEntry = "1.3.6.1.2.1.25.2.3.1";
        private const string hrStorageRam = "1.3.6.1.2.1.25.2.1.2";
        private const string hrStorageFixedDisk = "1.3.6.1.2.1.25.2.1.4";
        private const string ifEntry = "1.3.6.1.2.1.2.2.1";
        private const string ifXEntry = "1.3.6.1.2.1.31.1.1.1";
        private const string qnapVolumeEntry = "1.3.6.1.4.1.24681.1.2.17.1";
        private const string qnapDiskEntry = "1.3.6.1.4.1.24681.1.2.11.1";
        private const string synologyDiskEntry = "1.3.6.1.4.1.6574.2.1.1";
        private const string synologyRaidEntry = "1.3.6.1.4.1.6574.3.1.1";
        private const string asustorEnterprise = "1.3.6.1.4.1.44738";
        private const string upsIdent = "1.3.6.1.2.1.33.1.1";
        private const string upsEstimatedChargeRemaining = "1.3.6.1.2.1.33.1.2.4.0";
        private const string upsBatteryTemperature = "1.3.6.1.2.1.33.1.2.7.0";
        private const string upsOutputPercentLoad = "1.3.6.1.2.1.33.1.4.4.1.5";
        private const decimal GB = 1024m * 1024m * 1024m;

        /// <summary>
        /// CPU使用率: average hrProcessorLoad over all processors
        /// </summary>
        public void GetCpuInfo(string ip, int port, string community, out decimal cpuUsage, SnmpVersion version, NetServiceClass.MIB mib)
        {
            var snmp = new SimpleSnmp(ip, port, community);
            var loads = snmp.Walk(version, hrProcessorLoad).Values.Select(x => ToDecimal(x.ToString())).ToList();
            if (loads.Count > 0)
            {
                cpuUsage = Math.Round(loads.Average(), 0);
                return;
            }
            // Agents without hrProcessorLoad (net-snmp before its load history fills): UCD-SNMP-MIB raw CPU
            // counters, sampled until they move (net-snmp refreshes them every few seconds); usage = busy share of the ticks.
            var first = CpuTicks(snmp, version);
            var second = first;
            for (int i = 0; i < 6 && second.Value == first.Value; i++)
            {
                Thread.Sleep(1000);
                second = CpuTicks(snmp, version);
            }
            decimal total = second.Value - first.Value, idle = second.Key - first.Key;
            if (first.Value == 0 || total <= 0) throw new SnmpException("no CPU load at " + ip);
            cpuUsage = Math.Round((total - idle) / total * 100, 0);
        }

        /// <summary>
        /// ssCpuRawIdle and the sum of ssCpuRawUser, Nice, System, Idle, Wait, Interrupt, SoftIRQ
        /// </summary>
        private static KeyValuePair<decimal, decimal> CpuTicks(SimpleSnmp snmp, SnmpVersion version)
        {
            var ticks = snmp.Get(version, new[] { 50, 51, 52, 53, 54, 56, 61 }.Select(x => ucdSystemStats + "." + x + ".0").ToArray())
                .ToDictionary(x => x.Key.ToString(), x => ToDecimal(x.Value.ToString()));
            decimal idle;
            ticks.TryGetValue(ucdSystemStats + ".53.0", out idle);
            return new KeyValuePair<decimal, decimal>(idle, ticks.Values.Sum());
        }

        /// <summary>
        /// 網路流量: octet counters sampled twice one second apart, per interface (loopback left out)
        /// </summary>
        public List<FlowInfoClass.Record> GetFlowInfo(string ip, int port, string community, Guid sourceInfoID, int deviceNo)
        {
            var snmp = new SimpleSnmp(ip, port, community);
            var table = Table(snmp, ifEntry);
            var tableX = Table(snmp, ifXEntry);
            var first = Counters(snmp, tableX);
            var watch = Stopwatch.StartNew();
            Thread.Sleep(1000);
            var second = Counters(snmp, tableX);
            decimal seconds = (decimal)watch.Elapsed.TotalSeconds;

            var records = new List<FlowInfoClass.Record>();
            foreach (var index in table.Keys)
            {
                var row = table[index];
                if (Field(row, 3) == "24" || !first.ContainsKey(index) || !second.ContainsKey(index)) continue;
                // ifHighSpeed (Mbit/s) when present, else ifSpeed (bit/s)
                decimal speed = tableX.ContainsKey(index) && ToDecimal(Field(tableX[index], 15)) > 0 ? ToDecimal(Field(tableX[index], 15)) * 1000000 : ToDecimal(Field(row, 5));
                var record = FlowRate(first[index], second[index], seconds, speed);
                record.SourceInfoID = sourceInfoID;
                record.DeviceNo = deviceNo;
                record.Descr = Field(row, 2);
                record.Status = (int)ToDecimal(Field(row, 8));
                records.Add(record);
            }
            return records;
        }

        /// <summary>
        /// 兩次取樣的流量: in/out octet counters (Key/Value) of one interface at two samples taken seconds apart;
        /// Received/Sent/Average in bytes/second, Usage = the busier direction as % of speed (bit/s).
        /// A counter that went back (reset or wrap) counts as no traffic.
        /// </summary>
        public static FlowInfoClass.Record FlowRate(KeyValuePair<decimal, decimal> first, KeyValuePair<decimal, decimal> second, decimal seconds, decimal speed)
        {
            var record = new FlowInfoClass.Record();
            record.Received = Math.Round(Math.Max(0, second.Key - first.Key) / seconds, 2);
            record.Sent = Math.Round(Math.Max(0, second.Value - first.Value) / seconds, 2);
            record.Average = Math.Round((record.Received + record.Sent) / 2, 2);
            if (speed > 0) record.Usage = Math.Round(Math.Max(record.Received, record.Sent) * 8 / speed * 100, 2);
            return record;
        }

        /// <summary>
        /// 磁碟 (hrStorageFixedDisk) with the RAM (hrStorageRam) figures
        /// </summary>
        public List<StorageInfoClass.Disk> GetStorageInfo(string ip, int port, string community, Guid sourceInfoID, int deviceNo, out decimal ramSize, out decimal ramFreeSpace, out decimal ramUsage)
        {
            ramSize = ramFreeSpace = ramUsage = 0;
            var disks = new List<StorageInfoClass.Disk>();
            foreach (var row in Table(new SimpleSnmp(ip, port, community), hrStorageEntry).Values)
            {
                decimal unit = ToDecimal(Field(row, 4));
                decimal size = Math.Round(ToDecimal(Field(row, 5)) * unit / GB, 2);
                decimal free = Math.Round((ToDecimal(Field(row, 5)) - ToDecimal(Field(row, 6))) * unit / GB, 2);
                decimal usage = size > 0 ? Math.Round((size - free) / size * 100, 0) : 0;
                if (Field(row, 2) == hrStorageRam)
                {
                    ramSize = size;
                    ramFreeSpace = free;
                    ramUsage = usage;
                }
                if (Field(row, 2) == hrStorageFixedDisk && size > 0)
                {
                    var disk = new StorageInfoClass.Disk();
                    disk.SourceInfoID = sourceInfoID;
                    disk.DeviceNo = deviceNo;
                    disk.Descr = Regex.Replace(Field(row, 3), @"\s+Label:.*$", "");
                    disk.Size = size;
                    disk.FreeSpace = free;
                    disk.Usage = usage;
                    disks.Add(disk);
                }
            }
            return disks;
        }

        /// <summary>
        /// 磁碟區 from the vendor MIB (QNAP sysVolumeTable, Synology raidTable); other MIBs use hrStorage
        /// </summary>
        public List<StorageInfoClass.Disk> GetVolumeInfo(string ip, int port, string community, Guid sourceInfoID, int deviceNo, NetServiceClass.MIB mib)
        {
            var snmp = new SimpleSnmp(ip, port, community);
            var disks = new List<StorageInfoClass.Disk>();
            if (mib == NetServiceClass.MIB.QNAP_NAS || mib == NetServiceClass.MIB.SYNOLOGY_RAID)
            {
                bool qnap = mib == NetServiceClass.MIB.QNAP_NAS;
                foreach (var row in Table(snmp, qnap ? qnapVolumeEntry : synologyRaidEntry).Values)
                {
                    var disk = new StorageInfoClass.Disk();
                    disk.SourceInfoID = sourceInfoID;
                    disk.DeviceNo = deviceNo;
                    disk.Descr = Field(row, 2);
                    disk.Status = Field(row, qnap ? 6 : 3);
                    disk.Size = qnap ? ParseSize(Field(row, 4)) : Math.Round(ToDecimal(Field(row, 5)) / GB, 2);
                    disk.FreeSpace = qnap ? ParseSize(Field(row, 5)) : Math.Round(ToDecimal(Field(row, 4)) / GB, 2);
                    if (disk.Size > 0) disk.Usage = Math.Round((disk.Size - disk.FreeSpace) / disk.Size * 100, 0);
                    disks.Add(disk);
                }
                return disks;
            }
            decimal ramSize, ramFreeSpace, ramUsage;
            return GetStorageInfo(ip, port, community, sourceInfoID, deviceNo, out ramSize, out ramFreeSpace, out ramUsage);
        }

        /// <summary>
        /// 實體硬碟 from the vendor MIB (QNAP hdTable, Synology diskTable); statuses are kept as the MIB gives them
        /// </summary>
        public List<StorageInfoClass.DiskDrive> GetStorageInfo(string ip, int port, string community, Guid sourceInfoID, int deviceNo, NetServiceClass.MIB mib)
        {
            var drives = new List<StorageInfoClass.DiskDrive>();
            if (mib != NetServiceClass.MIB.QNAP_NAS && mib != NetServiceClass.MIB.SYNOLOGY_RAID) return drives;
            bool qnap = mib == NetServiceClass.MIB.QNAP_NAS;
            foreach (var row in Table(new SimpleSnmp(ip, port, community), qnap ? qnapDiskEntry : synologyDiskEntry).Values)
            {
                var drive = new StorageInfoClass.DiskDrive();
                drive.SourceInfoID = sourceInfoID;
                drive.DeviceNo = deviceNo;
                drive.Descr = Field(row, 2);
                drive.Model = Field(row, qnap ? 5 : 3).Trim();
                drive.Status = Field(row, qnap ? 4 : 5);
                drive.Temperature = ToDecimal(Regex.Match(Field(row, qnap ? 3 : 6), @"-?\d+").Value);
                drive.Size = qnap ? ParseSize(Field(row, 6)) : 0;
                drives.Add(drive);
            }
            return drives;
        }

        /// <summary>
        /// UPS (UPS-MIB, RFC 1628): estimated charge remaining (%), battery temperature (°C) and the highest
        /// output load (%) over the output lines
        /// </summary>
        public void GetUpsInfo(string ip, int port, string community, out decimal capacity, out decimal temperature, out decimal outputLoad)
        {
            var snmp = new SimpleSnmp(ip, port, community);
            var values = snmp.Get(SnmpVersion.Ver2, new[] { upsEstimatedChargeRemaining, upsBatteryTemperature }).ToDictionary(x => x.Key.ToString(), x => ToDecimal(x.Value.ToString()));
            var loads = Walk(snmp, upsOutputPercentLoad).Values.Select(ToDecimal).ToList();
            if (values.Count == 0 && loads.Count == 0) throw new SnmpException("no UPS-MIB at " + ip);
            values.TryGetValue(upsEstimatedChargeRemaining, out capacity);
            values.TryGetValue(upsBatteryTemperature, out temperature);
            outputLoad = loads.Count > 0 ? loads.Max() : 0;
        }

        /// <summary>
        /// 比對MIB: the vendor MIB (or UPS-MIB) the agent answers to, else HOST_RESOURCES; 0 when the agent has neither,
        /// -1 for a RAID device without volumes
        /// </summary>
        public NetServiceClass.MIB MatchMIB(string ip, int port, string community, int deviceNo)
        {
            var snmp = new SimpleSnmp(ip, port, community);
            if (Table(snmp, qnapVolumeEntry).Count > 0 || Table(snmp, qnapDiskEntry).Count > 0) return NetServiceClass.MIB.QNAP_NAS;
            if (Table(snmp, synologyRaidEntry).Count > 0 || Table(snmp, synologyDiskEntry).Count > 0) return NetServiceClass.MIB.SYNOLOGY_RAID;
            if (Walk(snmp, asustorEnterprise).Count > 0) return NetServiceClass.MIB.ASUSTOR_DISK;
            if (Walk(snmp, upsIdent).Count > 0) return NetServiceClass.MIB.UPS_RFC1628;
            var storages = Table(snmp, hrStorageEntry);
            if (storages.Count == 0) return (NetServiceClass.MIB)0;
            if (deviceNo == (int)DeviceInfoClass.Item.Raid && !storages.Values.Any(x => Field(x, 2) == hrStorageFixedDisk)) return (NetServiceClass.MIB)(-1);
            return NetServiceClass.MIB.HOST_RESOURCES;
        }

        #region SNMP
        private static Dictionary<string, string> Walk(SimpleSnmp snmp, string root)
        {
            return snmp.Walk(SnmpVersion.Ver2, root).ToDictionary(x => x.Key.ToString(), x => x.Value.ToString());
        }

        /// <summary>
        /// Table rows by index: entryOid.column.index -> row[column]
        /// </summary>
        private static Dictionary<string, Dictionary<int, string>> Table(SimpleSnmp snmp, string entryOid)
        {
            var rows = new Dictionary<string, Dictionary<int, string>>();
            foreach (var pair in Walk(snmp, entryOid))
            {
                string rest = pair.Key.Substring(entryOid.Length + 1);
                int dot = rest.IndexOf('.');
                if (dot < 0) continue;
                string index = rest.Substring(dot + 1);
                if (!rows.ContainsKey(index)) rows[index] = new Dictionary<int, string>();
                rows[index][int.Parse(rest.Substring(0, dot))] = pair.Value;
            }
            return rows;
        }

        /// <summary>
        /// In/out octets per interface index: 64-bit counters (ifHCInOctets/ifHCOutOctets) when the agent has them
        /// </summary>
        private static Dictionary<string, KeyValuePair<decimal, decimal>> Counters(SimpleSnmp snmp, Dictionary<string, Dictionary<int, string>> tableX)
        {
            var counters = new Dictionary<string, KeyValuePair<decimal, decimal>>();
            bool hc = tableX.Values.Any(x => x.ContainsKey(6));
            var inOctets = Walk(snmp, hc ? ifXEntry + ".6" : ifEntry + ".10");
            var outOctets = Walk(snmp, hc ? ifXEntry + ".10" : ifEntry + ".16");
            foreach (var pair in inOctets)
            {
                string index = pair.Key.Substring(pair.Key.LastIndexOf('.') + 1);
                string outKey = (hc ? ifXEntry + ".10." : ifEntry + ".16.") + index;
                if (outOctets.ContainsKey(outKey)) counters[index] = new KeyValuePair<decimal, decimal>(ToDecimal(pair.Value), ToDecimal(outOctets[outKey]));
            }
            return counters;
        }

        private static string Field(Dictionary<int, string> row, int column)
        {
            string value;
            return row.TryGetValue(column, out value) ? value : string.Empty;
        }

        private static decimal ToDecimal(string value)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// QNAP sizes are text such as "1.80 TB" or "512.00 MB"; result in GB
        /// </summary>
        private static decimal ParseSize(string text)
        {
            var m = Regex.Match(text ?? "", @"([\d.]+)\s*([KMGT]?)B", RegexOptions.IgnoreCase);
            if (!m.Success) return 0;
            decimal value = ToDecimal(m.Groups[1].Value);
            switch (m.Groups[2].Value.ToUpperInvariant())
            {
                case "T": return value * 1024;
                case "M": return Math.Round(value / 1024, 2);
                case "K": return Math.Round(value / 1024 / 1024, 2);
                default: return value;
            }
        }
        #endregion
    }
}
