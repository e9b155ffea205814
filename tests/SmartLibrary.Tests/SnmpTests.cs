using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;

namespace SmartLibrary.Tests
{
    /// <summary>
    /// NAS collection from a real SNMP agent: Debian's snmpd on 127.0.0.1 (HOST-RESOURCES-MIB, IF-MIB).
    /// </summary>
    public class SnmpTests
    {
        [Fact]
        public void NasReadOverSnmp()
        {
            var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)); int port = ((IPEndPoint)u.Client.LocalEndPoint).Port; u.Close();
            string dir = Path.Combine(Path.GetTempPath(), "snmpd-" + port);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "snmpd.conf"), "rocommunity testing 127.0.0.1\n");
            var snmpd = Process.Start(new ProcessStartInfo("/usr/sbin/snmpd", $"-f -C -c {dir}/snmpd.conf -Lf {dir}/log -M /dev/null udp:127.0.0.1:{port}") { UseShellExecute = false });
            try
            {
                var device = Db.Device(DeviceInfoClass.Item.Nas);
                device.Operator = "U"; device.Port = port; device.Acc = "testing";
                new DbActionControl().UpdateDevice(device);
                Zentelix.EsPlugin.SmartLibrary.HelperLibrary.MemoryCache<System.Collections.Generic.List<DeviceInfoClass.Row>>.Remove("deviceRecords");
                // net-snmp fills its CPU counters a few seconds after start
                var snmp = new SnmpSharpNet.SimpleSnmp("127.0.0.1", port, "testing");
                for (int i = 0; i < 20 && snmp.Get(SnmpSharpNet.SnmpVersion.Ver2, new[] { "1.3.6.1.4.1.2021.11.53.0" }).Values.All(v => v.ToString() == "0"); i++)
                    System.Threading.Thread.Sleep(500);

                var info = Assert.Single(new NasInfoControl().GetInfo(), x => x.DeviceID == device.ID);

                Assert.True(info.RamSize > 0 && info.RamUsage > 0 && info.RamUsage <= 100);
                Assert.NotEmpty(info.DiskRecords);
                Assert.All(info.DiskRecords, d => Assert.True(d.Size > 0 && d.Usage <= 100 && d.SourceInfoID == info.InfoID));
                Assert.NotEmpty(info.FlowRecords);
                Assert.DoesNotContain(info.FlowRecords, f => f.Descr == "lo");
                Assert.Equal((long)info.FlowRecords.Count, Db.Scalar<long>("SELECT COUNT(*) FROM FlowInfo WHERE SourceInfoID = @InfoID", new { info.InfoID }));
                Assert.Equal(NetServiceClass.MIB.HOST_RESOURCES, new SnmpActionControl().MatchMIB("127.0.0.1", port, "testing", (int)DeviceInfoClass.Item.Nas));
                Assert.StartsWith("Linux", new DeviceInfoControl().GetModel(device));
            }
            finally { snmpd.Kill(); }
        }
    }
}
