using System;
using System.Collections.Generic;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartMonitor;
using Item = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item;
using Warn = Zentelix.EsPlugin.SmartMonitor.WarningPlugin;

namespace SmartMonitor.Tests
{
    /// <summary>
    /// Warning plugins: thresholds from CacheHelper (here the Settings keys &lt;prefix&gt;AlarmLimit|Cycle|Unit,
    /// a one-minute cycle), one fresh reading past the threshold on one device and one short of it
    /// on another; the first fires (alarm stored, posted to Slack, published on Data/All/AlarmInfo),
    /// the second stays quiet. @F is true for the device that should fire.
    /// </summary>
    public class WarningTests
    {
        public WarningTests() { Env.Init(); Env.ClearDevices(); }

        const string Row = "INSERT INTO {0}(InfoID,DeviceID,{1},RecordDateTime) VALUES(@I,@D,CASE WHEN @F THEN {2} ELSE {3} END,@T)";

        public static IEnumerable<object[]> Kinds => new[]
        {
            new object[] { typeof(Warn.Windows.CpuUsage), Item.Windows, "WindowsCpu", 90, string.Format(Row, "WindowsInfo", "CpuUsage", 95, 50) },
            new object[] { typeof(Warn.Esxi.RamUsage), Item.Esxi, "EsxiRam", 90, string.Format(Row, "EsxiInfo", "RamUsage", 95, 50) },
            new object[] { typeof(Warn.Mac.CpuUsage), Item.Mac, "MacCpu", 90, string.Format(Row, "MacInfo", "CpuUsage", 95, 50) },
            new object[] { typeof(Warn.NAS.CpuUsage), Item.Nas, "NasCpu", 90, string.Format(Row, "NasInfo", "CpuUsage", 95, 50) },
            // UPS capacity (charge %) alarms below its limit
            new object[] { typeof(Warn.UPS.Capacity), Item.Ups, "UpsCapacity", 10, string.Format(Row, "UpsInfo", "BtteryCapacity", 5, 30) },
            new object[] { typeof(Warn.RMS.iLO.HealthFans), Item.iLO, "iLOHealthFans", 1, string.Format(Row, "iLOInfo", "FansHealth", "'Critical'", "'OK'") },
            new object[] { typeof(Warn.Backup.VeeamFailure), Item.Veeam, "VeeamBackup", 1, string.Format(Row, "VeeamInfo", "FailedJobRuns", 2, 0) },
            // RAID usage skips storage pool entries
            new object[] { typeof(Warn.RAID.HddUsage), Item.Raid, "RaidSize", 90, "INSERT INTO RaidInfo(InfoID,DeviceID,RecordDateTime) VALUES(@I,@D,@T);"
                + "INSERT INTO DiskInfo(InfoID,SourceInfoID,DeviceNo,Size,FreeSpace,Usage,Descr,Status,RecordDateTime) VALUES(@J,@I,11,100,5,95,CASE WHEN @F THEN 'Volume 1' ELSE 'Storage Pool 1' END,'Ready',@T)" },
            // a switch port alarms when it is down (2) after having been up (1)
            new object[] { typeof(Warn.Switch.OperStatus), Item.Switch, "SwitchStatus", 1, "INSERT INTO SwitchInfo(InfoID,DeviceID,RecordDateTime) VALUES(@I,@D,@T);"
                + "INSERT INTO FlowInfo(InfoID,SourceInfoID,DeviceNo,Descr,Status,RecordDateTime) VALUES(@J,@I,8,@P,2,@T);"
                + "INSERT INTO FlowInfo(InfoID,SourceInfoID,DeviceNo,Descr,Status,RecordDateTime) SELECT @K,@K,8,@P,1,@T WHERE @F" },
        };

        [Theory, MemberData(nameof(Kinds))]
        public void FiresPastThresholdOnly(Type plugin, Item kind, string prefix, int limit, string plant)
        {
            Env.Setting(prefix + "AlarmLimit", limit.ToString()); Env.Setting(prefix + "AlarmCycle", "1"); Env.Setting(prefix + "AlarmUnit", "1");
            Guid past = Env.Device(kind, 0, "0.0.0.0").ID, short_ = Env.Device(kind, 0, "0.0.0.0").ID;
            foreach (var (device, fire) in new[] { (past, true), (short_, false) })
                Env.Exec(plant, new { I = Guid.NewGuid(), J = Guid.NewGuid(), K = Guid.NewGuid(), D = device, F = fire, T = DateTime.Now.AddSeconds(-10), P = "port-" + device.ToString("N") });

            var result = ((IPlugin)Activator.CreateInstance(plugin)).Execute();

            Assert.True(result.NeedUpload);
            Assert.Contains(past.ToString("N"), result.DataContent);
            Assert.DoesNotContain(short_.ToString("N"), result.DataContent);
            Assert.Equal(1L, Env.Scalar<long>("SELECT COUNT(*) FROM AlarmRecords WHERE DeviceID = @past", new { past }));
            Assert.Equal(0L, Env.Scalar<long>("SELECT COUNT(*) FROM AlarmRecords WHERE DeviceID = @short_", new { short_ }));
            Env.Message("Data/All/AlarmInfo", past.ToString("N"));
            Assert.Contains(Env.Http.ReadRequests(), r => r.Contains("/slack"));
        }

        [Fact]
        public void SeriesYoungerThanOneUnitFires()
        {
            // a ten-minute cycle in five-minute units, past the limit since three minutes ago
            Env.Setting("MacCpuAlarmLimit", "90"); Env.Setting("MacCpuAlarmCycle", "10"); Env.Setting("MacCpuAlarmUnit", "5");
            Guid device = Env.Device(Item.Mac, 0, "0.0.0.0").ID;
            foreach (int minutes in new[] { 3, 1 })
                Env.Exec("INSERT INTO MacInfo(InfoID,DeviceID,CpuUsage,RecordDateTime) VALUES(@I,@D,95,@T)", new { I = Guid.NewGuid(), D = device, T = DateTime.Now.AddMinutes(-minutes) });

            Assert.Contains(device.ToString("N"), new Warn.Mac.CpuUsage().Execute().DataContent);
        }

        [Fact]
        public void ThresholdsFromDefinitionListUnlessSetLocally()
        {
            // the shipped list: UpsOutputLoadWarning every 300 s, Option warningInterval 900 s, abnormalValue 80
            var setting = new CacheHelper().LoadCloudPluginConfig("UpsOutputLoadWarning", "UpsOutput");
            Assert.Equal((80m, 15, 5), (setting.AlarmLimit, setting.AlarmCycle, setting.AlarmUnit));
            Assert.Equal(80d, Assert.Single(setting.Conditions).AbnormalValue);
            Assert.Equal(EsClientDeviceUtils.ReadEsId(), setting.ServerRoles[setting.ServerRoles.Count - 1]);

            Env.Setting("UpsOutputAlarmLimit", "70");
            setting = new CacheHelper().LoadCloudPluginConfig("UpsOutputLoadWarning", "UpsOutput");
            Assert.Equal((70m, 15), (setting.AlarmLimit, setting.AlarmCycle));
            Assert.Equal(70d, Assert.Single(setting.Conditions).AbnormalValue);
        }
    }
}
