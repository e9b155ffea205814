using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.EventLog;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;

namespace SmartLibrary.Tests
{
    /// <summary>
    /// Local-machine collectors; WMI answers from ./wmi (the WmiLight stand-in's default folder).
    /// </summary>
    public class CollectorTests
    {
        readonly DbActionControl da = Db.Control();
        readonly string temp = Path.Combine(Path.GetTempPath(), "smartlib-" + Guid.NewGuid().ToString("N"));
        readonly List<string> roles = new List<string> { Guid.NewGuid().ToString() };

        public CollectorTests() { Directory.CreateDirectory(temp); }

        [Fact]
        public void HardwareInfoReadsWmiSmartAntivirusAndUpdates()
        {
            // Windows Update history through the WUApiLib stand-in; its dates are shown in "Taipei Standard Time",
            // which Mono finds through TZDIR.
            Environment.SetEnvironmentVariable("WUAPI_DATA_DIR", temp);
            File.WriteAllText(Path.Combine(temp, "AutomaticUpdates.json"), "{\"ServiceEnabled\": true}");
            File.WriteAllText(Path.Combine(temp, "UpdateHistory.json"), "[{\"Date\": \"2024-05-01T02:00:00Z\"}]");
            File.Copy("/usr/share/zoneinfo/Asia/Taipei", Path.Combine(temp, "Taipei Standard Time"));
            Environment.SetEnvironmentVariable("TZDIR", temp);

            var info = new HardwareInfoControl().GetInfo(roles);

            Assert.Equal(Guid.Parse(roles[0]), info.DeviceID);
            Assert.Equal("PC01", info.ComputerName);
            Assert.Equal("CORP", info.ComputerGroup);
            Assert.Equal("Xeon A | Xeon B", info.CpuCaption);
            Assert.Equal("DIMM0 8192MB", info.MemoryCpation);
            Assert.Equal("Samsung SSD (466GB,SCSI)", info.HddCaption);
            Assert.Equal("Intel NIC(00:11:22:33:44:55)", info.NetworkCaption);
            Assert.Equal("open", info.UpdateStatus);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 0).ToString(), info.UpdateTime);
            Assert.Equal("True", info.AntiVrius.AntivirusRunStatus);
            Assert.Equal("True", info.AntiVrius.AntivirusUpdateStatus);
            Assert.Equal("Defender", Db.Scalar<string>("SELECT AntivirusCaption FROM HardwareInfo WHERE InfoID = @InfoID", new { info.InfoID }));

            var drive = Assert.Single(new HardwareInfoControl().DiskDrivesInfo(Guid.NewGuid()));
            Assert.Equal(42m, drive.Temperature);
            Assert.Equal("BAD", drive.SmartInfo.Attributes[5].Status);
            Assert.Equal(10, drive.SmartInfo.Attributes[5].Threshold);
            Assert.Null(drive.SmartInfo.Attributes[9].Data);
        }

        [Fact]
        public void OutlookSizeOfMailFile()
        {
            string pst = Path.Combine(temp, "mail.pst");
            using (var f = File.Create(pst)) f.SetLength(3L * 1024 * 1024 * 1024 / 2); // sparse 1.5 GB
            var device = Db.Device(DeviceInfoClass.Item.Outlook);
            device.Operator = "U"; device.Placement = pst;
            da.UpdateDevice(device);
            MemoryCache<List<DeviceInfoClass.Row>>.Remove("deviceRecords");

            var info = Assert.Single(new OutlookInfoControl().GetInfo(), x => x.DeviceID == device.ID);
            Assert.Equal(1.5m, info.MailSpace);
            Assert.Equal(1.5m, Db.Scalar<decimal>("SELECT MailSpace FROM OutlookInfo WHERE InfoID = @InfoID", new { info.InfoID }));
        }

        [Fact]
        public void SecurityEventsCountedWithSourceAddresses()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + temp);
            const string source = "Microsoft-Windows-Security-Auditing";
            if (!EventLog.SourceExists(source)) EventLog.CreateEventSource(source, "Security");
            foreach (var (id, ip) in new[] { (4625L, "192.0.2.7"), (4625L, "192.0.2.7"), (4625L, "192.0.2.8"), (18456L, "192.0.2.9"), (4624L, "192.0.2.6") })
            {
                var values = Enumerable.Range(0, 21).Select(i => (object)("v" + i)).ToArray();
                values[19] = ip;
                EventLog.WriteEvent(source, new EventInstance(id, 0, EventLogEntryType.FailureAudit), values);
            }

            var targets = new WindowsEventControl().GetInfo(roles, 10);

            var windows = targets.Single(x => x.EventTarget == "Security_WindowsLogin");
            Assert.Equal(3, windows.EventMatches);
            Assert.Equal(new[] { "192.0.2.7", "192.0.2.8" }, windows.IpAddress.OrderBy(x => x));
            Assert.Equal(1, targets.Single(x => x.EventTarget == "Security_MsSqlLogin").EventMatches);
            Assert.Equal("192.0.2.7,192.0.2.8", Db.Scalar<string>("SELECT IpAddress FROM WindowsEvent WHERE InfoID = @InfoID", new { windows.InfoID }).Split(',').OrderBy(x => x).Aggregate((a, b) => a + "," + b));
        }
    }
}
