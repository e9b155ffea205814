using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;

namespace SmartLibrary.Tests
{
    public class StorageTests
    {
        readonly DbActionControl da = Db.Control();

        [Fact]
        public void DevicesAreSavedUpdatedAndLoaded()
        {
            var first = Db.Device(DeviceInfoClass.Item.Ups, "192.0.2.1");
            var second = new DeviceInfoClass.Row { Ip = "192.0.2.2", No = (int)DeviceInfoClass.Item.Ups };
            da.SaveInfo(second);                                  // the 10-column insert
            da.UpdateDeviceMIB(first.ID, (int)NetServiceClass.MIB.QNAP_NAS);
            first.Operator = "U"; first.Name = "renamed";
            Assert.True(da.UpdateDevice(first));
            da.SaveInfo(new DeviceInfoClass.Row { Ip = "0.0.0.0", No = (int)DeviceInfoClass.Item.Ups }); // no address: not stored
            MemoryCache<List<DeviceInfoClass.Row>>.Remove("deviceRecords");

            var ups = da.LoadDevices(DeviceInfoClass.Item.Ups);
            Assert.Equal(2, ups.Count);
            Assert.Equal("renamed", ups.Single(x => x.ID == first.ID).Name);
            Assert.Equal(1, ups.Single(x => x.ID == second.ID).MIB);
            Assert.Contains(da.LoadDevices(DeviceInfoClass.Item.ALL), x => x.ID == second.ID);

            second.Operator = "D";
            da.SaveInfo(second);
            MemoryCache<List<DeviceInfoClass.Row>>.Remove("deviceRecords");
            Assert.Single(da.LoadDevices(DeviceInfoClass.Item.Ups));
        }

        [Fact]
        public void SettingsSavedByKeywordKeepOtherKeys()
        {
            var smtpHost = da.LoadSetting()["SmtpHost"];            // shipped with the schema
            da.SaveSetting(new Dictionary<string, string> { { "SlackWebhook", "http://127.0.0.1:1/" }, { "SmtpHost", "ignored" } }, "Slack");
            var settings = da.LoadSetting();
            Assert.Equal("http://127.0.0.1:1/", settings["SlackWebhook"]);
            Assert.Equal(smtpHost, settings["SmtpHost"]);
            Assert.False(settings.ContainsKey("SlackProxyHost"));
        }

        [Fact]
        public void ExceptionLogKeepsSevenDays()
        {
            try { throw new InvalidOperationException("boom"); } catch (Exception ex) { da.ExceptionLog(ex); }
            foreach (var days in new[] { -8, -6 })
                Db.Exec("INSERT INTO ExceptionLog(ExID, ExMessage, ExDateTime) VALUES(@id, @m, @t)", new { id = Guid.NewGuid(), m = "old" + days, t = DateTime.Now.AddDays(days) });

            da.ClearExLog();

            var log = da.LoadExceptionLog(50);
            Assert.Equal("boom", log[0].ExMessage);
            Assert.Contains(log, x => x.ExMessage == "old-6");
            Assert.DoesNotContain(log, x => x.ExMessage == "old-8");
        }

        [Fact]
        public void InsertDataDropsRowsOlderThan356Days()
        {
            var device = Guid.NewGuid();
            foreach (var days in new[] { -357, -355 })
                Db.Exec("INSERT INTO OutlookInfo(InfoID, DeviceID, MailPath, RecordDateTime) VALUES(@id, @d, @p, @t)", new { id = Guid.NewGuid(), d = device, p = "old" + days, t = DateTime.Now.AddDays(days) });

            da.InsertData(new OutlookInfoClass { DeviceID = device, MailPath = "new", MailSpace = 1.5m });

            var paths = string.Join(",", Db.Scalar<string>("SELECT group_concat(MailPath) FROM (SELECT MailPath FROM OutlookInfo WHERE DeviceID = @device ORDER BY MailPath)", new { device }));
            Assert.Equal("new,old-355", paths);

            da.ClearTable(DateTime.Now.AddDays(-1));
            Assert.Equal(1L, Db.Scalar<long>("SELECT COUNT(*) FROM OutlookInfo WHERE DeviceID = @device", new { device }));
        }

        [Fact]
        public void WindowsStoragesOfADeviceWithoutReadingsStayEmpty()
        {
            var row = new Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Report.Windows.PcInfoClass.Row();
            Assert.Equal(0m, da.GetWindowsStorages(ref row));
            Assert.Equal(0m, row.ramSize);
        }
    }
}
