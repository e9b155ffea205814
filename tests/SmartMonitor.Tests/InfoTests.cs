using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartMonitor;
using Item = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item;
using Info = Zentelix.EsPlugin.SmartMonitor.InfoPlugin;

namespace SmartMonitor.Tests
{
    /// <summary>
    /// Info plugins: each collects from its devices, stores rows and publishes them on Data/&lt;kind&gt;/...
    /// </summary>
    public class InfoTests
    {
        public InfoTests() { Env.Init(); Env.ClearDevices(); }

        public static IEnumerable<object[]> SnmpKinds => new[]
        {
            new object[] { typeof(Info.NAS), Item.Nas, "NasInfo", "Data/Nas/WorkingInfo" },
            new object[] { typeof(Info.RAID), Item.Raid, "RaidInfo", "Data/Raid/WorkingInfo" },
            new object[] { typeof(Info.Switch), Item.Switch, "SwitchInfo", "Data/Switch/WorkingInfo" },
            new object[] { typeof(Info.UPS), Item.Ups, "UpsInfo", "Data/UPS/WorkingInfo" },
            new object[] { typeof(Info.Esxi), Item.Esxi, "EsxiInfo", "Data/Esxi/WorkingInfo" },
            new object[] { typeof(Info.Linux), Item.Linux, "LinuxInfo", "Data/Linux/WorkingInfo" },
            new object[] { typeof(Info.Mac), Item.Mac, "MacInfo", "Data/Mac/WorkingInfo" },
            new object[] { typeof(Info.Firewall), Item.Firewall, "FirewallInfo", "Data/Firewall/WorkingInfo" },
        };

        [Theory, MemberData(nameof(SnmpKinds))]
        public void SnmpKindStoresAndPublishes(Type plugin, Item kind, string table, string topic)
        {
            var device = Env.Device(kind, kind == Item.Ups ? Env.UpsPort : Env.SnmpPort);

            var result = ((IPlugin)Activator.CreateInstance(plugin)).Execute();

            Assert.False(result.NeedUpload);
            Assert.Contains(device.ID.ToString(), result.DataContent);
            Assert.True(Env.Scalar<long>($"SELECT COUNT(*) FROM {table} WHERE DeviceID = @ID", new { device.ID }) > 0);
            Env.Message(topic, device.ID.ToString("N"));
        }

        [Fact]
        public void WindowsPluginsStoreAndPublish()
        {
            var windows = Env.Device(Item.Windows, Env.SnmpPort);
            MqttHelper.PullSeconds = 10;

            Assert.Contains(windows.ID.ToString(), new Info.Windows.Working().Execute().DataContent);
            Assert.True(Env.Scalar<long>("SELECT COUNT(*) FROM WindowsInfo WHERE DeviceID = @ID", new { windows.ID }) > 0);
            Env.Message("Data/Windows/WorkingInfo", windows.ID.ToString("N"));
            // the pull Working leaves listening: a request on Pull/Windows/HardwareInfo is answered with the hardware
            Env.Publish("Pull/Windows/HardwareInfo", "{}", true);
            Assert.Contains("PC01", Env.Message("Data/Windows/HardwareInfo", windows.ID.ToString("N")));
            Env.Publish("Pull/Windows/HardwareInfo", "", true);

            new Info.Windows.Software().Execute();
            Assert.Contains("Backup Agent", Env.Message("Data/Windows/SoftwareInfo", windows.ID.ToString("N")));

            string pst = Path.Combine(Env.Temp, "mail.pst");
            using (var f = File.Create(pst)) f.SetLength(3L << 29); // sparse 1.5 GB
            var outlook = Env.Device(Item.Outlook, 0);
            outlook.Operator = "U"; outlook.Placement = pst;
            new DbActionControl().UpdateDevice(outlook);
            Zentelix.EsPlugin.SmartLibrary.HelperLibrary.MemoryCache<List<DeviceInfoClass.Row>>.Remove("deviceRecords");
            new Info.Windows.Outlook().Execute();
            Assert.Equal(1L, Env.Scalar<long>("SELECT COUNT(*) FROM OutlookInfo WHERE DeviceID = @ID", new { outlook.ID }));
            Env.Message("Data/Windows/OutlookInfo", outlook.ID.ToString("N"));

            const string source = "Microsoft-Windows-Security-Auditing";
            if (!EventLog.SourceExists(source)) EventLog.CreateEventSource(source, "Security");
            var values = Enumerable.Range(0, 21).Select(i => (object)"192.0.2.7").ToArray();
            EventLog.WriteEvent(source, new EventInstance(4625, 0, EventLogEntryType.FailureAudit), values);
            new Info.EventLog.Windows().Execute();
            Assert.True(Env.Scalar<long>("SELECT COUNT(*) FROM WindowsEvent WHERE DeviceID = @ID AND EventMatches > 0", new { windows.ID }) > 0);
            Env.Message("Data/EventLog/Windows", "192.0.2.7");
        }

        [Fact]
        public void BackupAndIloStoreAndPublish()
        {
            Env.Answer("POST/api/sessionMngr", "", "X-RestSvcSessionId: S-1");
            Env.Answer("GET/api/reports/summary/job_statistics", "<JobStatisticsReportFrame xmlns=\"http://www.veeam.com/ent/v1.0\">" + string.Concat("RunningJobs ScheduledJobs ScheduledBackupJobs ScheduledReplicaJobs TotalJobRuns SuccessfulJobRuns WarningsJobRuns FailedJobRuns MaxJobDuration MaxBackupJobDuration MaxReplicaJobDuration".Split().Select(n => $"<{n}>1</{n}>"))
                + "<MaxDurationBackupJobName>Nightly</MaxDurationBackupJobName><MaxDurationReplicaJobName/></JobStatisticsReportFrame>");
            var veeam = Env.Device(Item.Veeam, Env.Http.Port);
            veeam.Operator = "U"; veeam.Pwd = CommonActionControl.StringEncrypt.aesEncryptBase64("secret");
            new DbActionControl().UpdateDevice(veeam);
            Zentelix.EsPlugin.SmartLibrary.HelperLibrary.MemoryCache<List<DeviceInfoClass.Row>>.Remove("deviceRecords");

            new Info.Backup.Veeam().Execute();
            Assert.Equal(1L, Env.Scalar<long>("SELECT FailedJobRuns FROM VeeamInfo WHERE DeviceID = @ID", new { veeam.ID }));
            Env.Message("Data/Backup/VeeamInfo", veeam.ID.ToString("N"));

            // iLO's Redfish is read over HTTPS: two stand-ins, each one device's BMC, serve it with the fixed test key (see bmc.pem)
            string cert = Path.Combine(Env.Temp, "bmc"), pem = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bmc.pem");
            Run("openssl", $"x509 -in {pem} -outform DER -out {cert}.cer");
            Run("openssl", $"rsa -in {pem} -outform PVK -pvk-none -out {cert}.pvk");
            var bmcs = new List<HttpStub.StubServer>(); var ilos = new List<DeviceInfoClass.Row>();
            foreach (var fans in new[] { "Critical", "OK" })
            {
                int port = HttpStub.StubServer.FreePort();
                HttpStub.StubServer.InstallCertificate(port, cert + ".cer", cert + ".pvk");
                string data = Path.Combine(Env.Temp, "bmc-" + port);
                Directory.CreateDirectory(Path.Combine(data, "GET/redfish/v1/systems"));
                File.WriteAllText(Path.Combine(data, "GET/redfish/v1/systems/_default"), "{\"Members\":[{\"@odata.id\":\"/redfish/v1/systems/1/\"}]}");
                File.WriteAllText(Path.Combine(data, "GET/redfish/v1/systems/1"), "{\"UUID\":\"u-1\",\"HostName\":\"srv" + port + "\",\"Model\":\"DL380\",\"BiosVersion\":\"U30\",\"SerialNumber\":\"SN1\",\"Oem\":{\"Hpe\":{\"HostOS\":{\"OsName\":\"Linux\"},\"AggregateHealthStatus\":{\"AgentlessManagementService\":\"Ready\",\"Fans\":{\"Status\":{\"Health\":\"" + fans + "\"}},\"Memory\":{\"Status\":{\"Health\":\"OK\"}}}}}}");
                bmcs.Add(HttpStub.StubServer.Start(data, new int[0], new[] { port }));
                ilos.Add(Env.Device(Item.iLO, port, "127.0.0.1:" + port));
            }
            using (bmcs[0]) using (bmcs[1])
            {
                long seen = Env.Scalar<long>("SELECT IFNULL(MAX(rowid), 0) FROM ExceptionLog");
                new Info.RMS.iLO().Execute();
                // each device's row holds its own BMC's host and fans; when one is missing, the failure shows the ExceptionLog rows
                string stored = string.Join(" ", ilos.Select(d => Env.Scalar<string>("SELECT HostName || ':' || FansHealth FROM iLOInfo WHERE DeviceID = @ID", new { d.ID })));
                Assert.True(stored == $"srv{ilos[0].Port}:Critical srv{ilos[1].Port}:OK", stored + "\nExceptionLog:\n" + Env.Scalar<string>("SELECT group_concat(ExHelpLink || ' ' || ExContent, char(10)) FROM ExceptionLog WHERE rowid > @seen", new { seen }));
                foreach (var d in ilos) Env.Message("Data/RMS/iLO", "srv" + d.Port);
            }
        }

        static void Run(string file, string args)
        {
            using (var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true })) { p.StandardError.ReadToEnd(); p.WaitForExit(); }
        }
    }
}
