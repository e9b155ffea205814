using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;

namespace SmartLibrary.Tests
{
    /// <summary>
    /// Debian's snmpd on 127.0.0.1 (HOST-RESOURCES-MIB, IF-MIB of this machine); the vendor MIBs and UPS-MIB
    /// subtrees it serves through its "pass" directive from a data file (snmp/pass.pl reading snmp/*.txt).
    /// </summary>
    public sealed class Snmpd : IDisposable
    {
        public static readonly string[] Roots = { ".1.3.6.1.2.1.33", ".1.3.6.1.4.1.24681", ".1.3.6.1.4.1.6574", ".1.3.6.1.4.1.44738" };
        readonly Process process;
        public readonly int Port;
        public readonly string Community;

        public Snmpd(string community, string dataFile = null, params string[] roots)
        {
            var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)); Port = ((IPEndPoint)u.Client.LocalEndPoint).Port; u.Close();
            Community = community;
            string dir = Path.Combine(Path.GetTempPath(), "snmpd-" + Port), snmp = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "snmp");
            Directory.CreateDirectory(dir);
            File.WriteAllLines(Path.Combine(dir, "snmpd.conf"), new[] { $"rocommunity {community} 127.0.0.1" }
                .Concat((dataFile == null ? new string[0] : roots.Length > 0 ? roots : Roots).Select(r => $"pass {r} /usr/bin/perl {snmp}/pass.pl {snmp}/{dataFile} {r}")));
            var start = new ProcessStartInfo("/usr/sbin/snmpd", $"-f -C -c {dir}/snmpd.conf -Lf {dir}/log -M /dev/null -I -smux udp:127.0.0.1:{Port}") { UseShellExecute = false };
            start.EnvironmentVariables["SNMP_PERSISTENT_DIR"] = dir; // pass output goes through a cache file there, one per agent
            process = Process.Start(start);
            Wait("1.3.6.1.2.1.1.3.0"); // sysUpTime: answers once started
        }

        /// <summary>
        /// Until the agent answers oid with a non-zero value (net-snmp fills its CPU counters a few seconds after start).
        /// </summary>
        public Snmpd Wait(string oid = "1.3.6.1.4.1.2021.11.53.0")
        {
            var client = new SnmpSharpNet.SimpleSnmp("127.0.0.1", Port, Community) { Timeout = 500 };
            for (int i = 0; i < 30; i++)
            {
                try { if (client.Get(SnmpSharpNet.SnmpVersion.Ver2, new[] { oid }).Values.Any(v => v.ToString() != "0")) break; }
                catch (SnmpSharpNet.SnmpException) { }
                System.Threading.Thread.Sleep(500);
            }
            return this;
        }

        public DeviceInfoClass.Row Device(DeviceInfoClass.Item item, NetServiceClass.MIB mib = NetServiceClass.MIB.HOST_RESOURCES, string community = null)
        {
            var row = new DeviceInfoClass.Row { Ip = "127.0.0.1", Port = Port, Acc = community ?? Community, No = (int)item, MIB = (int)mib, isAuth = "1", Name = item + "@" + Port };
            new DbActionControl().UpdateDevice(row);
            MemoryCache<List<DeviceInfoClass.Row>>.Remove("deviceRecords");
            return row;
        }

        public void Dispose() { process.Kill(); process.WaitForExit(); }
    }

    /// <summary>
    /// Two agents: A (community alpha) with QNAP NAS-MIB and UPS-MIB data, B (beta) with Synology and UPS-MIB data.
    /// The SNMP device rows are removed before and after, so other tests' devices are not polled.
    /// </summary>
    public sealed class SnmpAgents : IDisposable
    {
        public readonly Snmpd A = new Snmpd("alpha", "qnap.txt").Wait(), B = new Snmpd("beta", "synology.txt").Wait();
        public SnmpAgents() { Clear(); }
        public static void Clear()
        {
            Db.Exec("DELETE FROM DeviceRecords WHERE No IN (1, 2, 3, 4, 6, 8, 9, 11)");
            MemoryCache<List<DeviceInfoClass.Row>>.Remove("deviceRecords");
        }
        public void Dispose() { Clear(); A.Dispose(); B.Dispose(); }
    }

    public class SnmpDeviceTests : IClassFixture<SnmpAgents>
    {
        readonly Snmpd a, b;
        public SnmpDeviceTests(SnmpAgents agents) { a = agents.A; b = agents.B; SnmpAgents.Clear(); }

        static long Count(string table, Guid infoId) => Db.Scalar<long>($"SELECT COUNT(*) FROM {table} WHERE SourceInfoID = @infoId", new { infoId });

        [Fact]
        public void NasAndRaidCollectVolumesDisksAndFlowPerDevice()
        {
            var nasA = a.Device(DeviceInfoClass.Item.Nas); var nasB = b.Device(DeviceInfoClass.Item.Nas);
            a.Device(DeviceInfoClass.Item.Raid, NetServiceClass.MIB.QNAP_NAS); var raidB = b.Device(DeviceInfoClass.Item.Raid, NetServiceClass.MIB.SYNOLOGY_RAID);

            var nas = new NasInfoControl().GetInfo();
            Assert.Equal(2, nas.Count);
            Assert.All(nas, n => Assert.True(n.CpuUsage >= 0 && n.RamSize > 0 && n.HddSize > 0 && n.DiskRecords.Count > 0 && n.FlowRecords.Count > 0));
            var qnap = nas.Single(n => n.DeviceID == nasA.ID).DiskDriveRecords;
            Assert.Equal(new[] { "HDD1:38:0", "HDD2:41:-5" }, qnap.Select(d => $"{d.Descr}:{d.Temperature}:{d.Status}").OrderBy(s => s));
            Assert.Equal(1863.68m, qnap[0].Size);
            Assert.Equal("ST4000VN008", nas.Single(n => n.DeviceID == nasB.ID).DiskDriveRecords.Single().Model);
            Assert.All(nas, n => Assert.Equal(n.DiskDriveRecords.Count, Count("DiskDriveInfo", n.InfoID)));
            Assert.Equal(2L, Db.Scalar<long>("SELECT COUNT(*) FROM DeviceRecords WHERE No = 6 AND MIB IN (2, 3)")); // MatchMIB result kept
            Assert.StartsWith("Linux", new DeviceInfoControl().GetModel(nasA));

            var raid = new RaidInfoControl().GetInfo();
            Assert.Equal(2, raid.Count);
            var volumes = raid.Single(r => r.DeviceID == raidB.ID).DiskRecords;
            Assert.Equal(new[] { "Storage Pool 1:11:4000:0", "Volume 1:1:4000:1000" }, volumes.Select(d => $"{d.Descr}:{d.Status}:{d.Size}:{d.FreeSpace}").OrderBy(s => s));
            var vol = raid.Single(r => r.DeviceID != raidB.ID).DiskRecords.Single();
            Assert.Equal("DataVol1 1843.20 921.60 50 Ready", $"{vol.Descr} {vol.Size} {vol.FreeSpace} {vol.Usage} {vol.Status}");
            Assert.All(raid, r => Assert.Equal((long)r.DiskRecords.Count, Count("DiskInfo", r.InfoID)));
            Assert.Equal(2L, Db.Scalar<long>("SELECT COUNT(*) FROM RaidInfo WHERE HddSize > 0"));
        }

        [Fact]
        public void SwitchWritesPortFlowAndStatusAndSkipsUnreachableDevices()
        {
            a.Device(DeviceInfoClass.Item.Switch); b.Device(DeviceInfoClass.Item.Switch);
            var wrong = a.Device(DeviceInfoClass.Item.Switch, community: "wrong");
            long errors = Db.Scalar<long>("SELECT COUNT(*) FROM ExceptionLog");

            var switches = new SwitchInfoControl().GetInfo();

            Assert.Equal(2, switches.Count);
            Assert.DoesNotContain(switches, s => s.DeviceID == wrong.ID);
            Assert.True(Db.Scalar<long>("SELECT COUNT(*) FROM ExceptionLog WHERE ExMessage LIKE 'No response%'") > 0 && Db.Scalar<long>("SELECT COUNT(*) FROM ExceptionLog") > errors);
            foreach (var s in switches)
            {
                Assert.NotEmpty(s.FlowRecords);
                Assert.All(s.FlowRecords, f => Assert.True(f.DeviceNo == 8 && f.Status >= 1 && f.Status <= 7 && f.Received >= 0));
                Assert.Equal(s.FlowRecords.Sum(f => f.Sent), s.FlowSent);
                Assert.Equal((long)s.FlowRecords.Count, Db.Scalar<long>("SELECT COUNT(*) FROM FlowInfo WHERE SourceInfoID = @InfoID AND Status IN (1, 2, 3, 4, 5, 6, 7)", new { s.InfoID }));
            }
        }

        [Fact]
        public void UpsReadsChargeRemainingTemperatureAndHighestOutputLoad()
        {
            var upsA = a.Device(DeviceInfoClass.Item.Ups); var upsB = b.Device(DeviceInfoClass.Item.Ups);

            var ups = new UpsInfoControl().GetInfo();

            Assert.Equal("88 31 37", string.Join(" ", ups.Where(u => u.DeviceID == upsA.ID).Select(u => $"{u.BtteryCapacity} {u.BatteryTemperature} {u.BatteryOutput}")));
            Assert.Equal("64 44 80", string.Join(" ", ups.Where(u => u.DeviceID == upsB.ID).Select(u => $"{u.BtteryCapacity} {u.BatteryTemperature} {u.BatteryOutput}")));
            Assert.Equal(64m, Db.Scalar<decimal>("SELECT BtteryCapacity FROM UpsInfo WHERE DeviceID = @ID AND BatteryOutput = 80", new { upsB.ID }));
        }

        [Fact]
        public void EsxiLinuxMacAndFirewallCollectCpuRamDisksAndFlow()
        {
            var kinds = new[] { DeviceInfoClass.Item.Esxi, DeviceInfoClass.Item.Linux, DeviceInfoClass.Item.Mac, DeviceInfoClass.Item.Firewall };
            foreach (var kind in kinds) { a.Device(kind); b.Device(kind); }

            var results = new Dictionary<DeviceInfoClass.Item, List<(Guid id, int disks, int flows)>>
            {
                { DeviceInfoClass.Item.Esxi, new EsxiInfoControl().GetInfo().Select(i => (i.InfoID, i.DiskRecords.Count, i.FlowRecords.Count)).ToList() },
                { DeviceInfoClass.Item.Linux, new LinuxInfoControl().GetInfo().Select(i => (i.InfoID, i.DiskRecords.Count, i.FlowRecords.Count)).ToList() },
                { DeviceInfoClass.Item.Mac, new MacInfoControl().GetInfo().Select(i => (i.InfoID, i.DiskRecords.Count, i.FlowRecords.Count)).ToList() },
                { DeviceInfoClass.Item.Firewall, new FirewallInfoControl().GetInfo().Select(i => (i.InfoID, i.DiskRecords.Count, i.FlowRecords.Count)).ToList() },
            };

            foreach (var kind in kinds)
            {
                Assert.Equal(2, results[kind].Count);
                Assert.Equal(2L, Db.Scalar<long>($"SELECT COUNT(*) FROM {kind}Info WHERE RamSize > 0 AND HddSize > 0 AND CpuUsage BETWEEN 0 AND 100"));
                foreach (var info in results[kind])
                {
                    Assert.True(info.disks > 0 && info.flows > 0);
                    Assert.Equal((long)info.disks, Db.Scalar<long>("SELECT COUNT(*) FROM DiskInfo WHERE SourceInfoID = @id AND DeviceNo = @no", new { info.id, no = (int)kind }));
                    Assert.Equal((long)info.flows, Db.Scalar<long>("SELECT COUNT(*) FROM FlowInfo WHERE SourceInfoID = @id AND DeviceNo = @no", new { info.id, no = (int)kind }));
                }
            }
        }

        [Fact]
        public void MatchMibPicksTheFamilyTheAgentAnswers()
        {
            var snmp = new SnmpActionControl();
            using (var upsOnly = new Snmpd("gamma", "qnap.txt", ".1.3.6.1.2.1.33"))
            using (var plain = new Snmpd("delta"))
            {
                Assert.Equal(NetServiceClass.MIB.QNAP_NAS, snmp.MatchMIB("127.0.0.1", a.Port, a.Community, (int)DeviceInfoClass.Item.Nas));
                Assert.Equal(NetServiceClass.MIB.SYNOLOGY_RAID, snmp.MatchMIB("127.0.0.1", b.Port, b.Community, (int)DeviceInfoClass.Item.Raid));
                Assert.Equal(NetServiceClass.MIB.UPS_RFC1628, snmp.MatchMIB("127.0.0.1", upsOnly.Port, upsOnly.Community, (int)DeviceInfoClass.Item.Linux));
                Assert.Equal(NetServiceClass.MIB.HOST_RESOURCES, snmp.MatchMIB("127.0.0.1", plain.Port, plain.Community, (int)DeviceInfoClass.Item.Linux));
            }
        }

        [Fact]
        public void FlowRateIsTheCounterDeltaPerSecond()
        {
            var first = new KeyValuePair<decimal, decimal>(1000, 5000);
            var rate = SnmpActionControl.FlowRate(first, new KeyValuePair<decimal, decimal>(3048, 5512), 2, 100000);
            Assert.Equal("1024 256 640 8.19", $"{rate.Received} {rate.Sent} {rate.Average} {rate.Usage:0.##}");
            // a counter that went back (agent restart) gives no traffic; no speed gives no usage
            var reset = SnmpActionControl.FlowRate(first, new KeyValuePair<decimal, decimal>(10, 5100), 0.5m, 0);
            Assert.Equal("0 200 100 0", $"{reset.Received:0.##} {reset.Sent:0.##} {reset.Average:0.##} {reset.Usage:0.##}");
        }
    }
}
