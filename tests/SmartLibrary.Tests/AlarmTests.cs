using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;

namespace SmartLibrary.Tests
{
    public class AlarmTests
    {
        readonly DbActionControl da = Db.Control();

        static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }

        /// <summary>Ten WindowsInfo readings one minute apart, the newest now; `high` of them at 90% CPU.</summary>
        static Guid WindowsDevice(int high)
        {
            var device = Db.Device(DeviceInfoClass.Item.Windows, "192.0.2.10");
            for (int k = 0; k < 10; k++)
                new DbActionControl().InsertData(new WorkingInfoClass { DeviceID = device.ID, CpuUsage = k < high ? 90 : 10, RecordDateTime = DateTime.Now.AddMinutes(-k) });
            return device.ID;
        }

        static AlarmInfoClass.Cloud.Setting Setting() => new AlarmInfoClass.Cloud.Setting
        {
            AlarmLimit = 80, AlarmCycle = 10, AlarmUnit = 1, ServerRoles = new List<string> { Guid.NewGuid().ToString() },
            Conditions = new List<AlarmInfoClass.Cloud.Condition>
            {
                new AlarmInfoClass.Cloud.Condition { AbnormalValue = 80, WarningLevel = AlarmInfoClass.Cloud.Level.Warning },
                new AlarmInfoClass.Cloud.Condition { AbnormalValue = 95, WarningLevel = AlarmInfoClass.Cloud.Level.Error },
            }
        };

        [Fact]
        public void CpuAlarmFiresAtEightyPercentOfCycleAndNotifies()
        {
            int httpPort = FreePort(), smtpPort = FreePort();
            var http = new HttpListener();
            http.Prefixes.Add($"http://127.0.0.1:{httpPort}/hook/");
            http.Start();
            var slack = new List<string>();
            new Thread(() => { try { while (true) { var c = http.GetContext(); slack.Add(new StreamReader(c.Request.InputStream).ReadToEnd()); c.Response.Close(); } } catch { } }) { IsBackground = true }.Start();
            var smtp = new TcpListener(IPAddress.Loopback, smtpPort);
            smtp.Start();
            var mail = new StringBuilder();
            new Thread(() => SmtpSink(smtp, mail)) { IsBackground = true }.Start();
            da.SaveSetting(new Dictionary<string, string>
            {
                { "SlackWebhook", $"http://127.0.0.1:{httpPort}/hook/" }, { "SlackProxyHost", "" }, { "SlackProxyPort", "" },
                { "SmtpHost", "127.0.0.1" }, { "SmtpPort", smtpPort.ToString() }, { "SmtpMailFrom", "monitor@example.com" }, { "SmtpMailTo", "admin@example.com" },
                { "SmtpMailBcc", "" }, { "SmtpAccount", "" }, { "SmtpPw", "" }, { "SmtpSsl", "0" },
            });

            Guid atShare = WindowsDevice(8), belowShare = WindowsDevice(7);
            var records = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Windows, AlarmInfoClass.Item.CpuUsageWarning, Setting());

            var record = Assert.Single(records, r => r.DeviceID == atShare);
            Assert.DoesNotContain(records, r => r.DeviceID == belowShare);
            Assert.Equal(90m, record.AlarmValue);
            Assert.Equal((int)AlarmInfoClass.Cloud.Level.Warning, record.warningLevel);
            Assert.Equal((int)DeviceInfoClass.Item.Windows, record.DeviceNo);
            Assert.Contains(slack, s => s.StartsWith("payload=") && WebUtility.UrlDecode(s).Contains("CPU"));
            for (int i = 0; i < 50 && !mail.ToString().Contains("\r\n.\r\n"); i++) Thread.Sleep(100);
            Assert.Contains("RCPT TO:<admin@example.com>", mail.ToString());
            http.Stop(); smtp.Stop();

            // Repeat window: once stored, the same alarm stays quiet for one cycle.
            da.InsertData(records);
            Assert.DoesNotContain(new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Windows, AlarmInfoClass.Item.CpuUsageWarning, Setting()), r => r.DeviceID == atShare);
        }

        [Fact]
        public void AlarmRepeatsOnlyAfterOneCycle()
        {
            Guid recent = WindowsDevice(10), old = WindowsDevice(10);
            da.InsertData(new List<AlarmInfoClass.Record>
            {
                new AlarmInfoClass.Record { DeviceID = recent, DeviceNo = 10, AlarmNo = 2, RecordTime = DateTime.Now.AddMinutes(-5) },
                new AlarmInfoClass.Record { DeviceID = old, DeviceNo = 10, AlarmNo = 2, RecordTime = DateTime.Now.AddMinutes(-11) },
            });
            var records = new CommonActionControl().AlarmConfirm(DeviceInfoClass.Item.Windows, AlarmInfoClass.Item.CpuUsageWarning, Setting());
            Assert.Contains(records, r => r.DeviceID == old);
            Assert.DoesNotContain(records, r => r.DeviceID == recent);
        }

        static void SmtpSink(TcpListener listener, StringBuilder log)
        {
            try
            {
                using (var client = listener.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream);
                    var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\r\n" };
                    writer.WriteLine("220 sink");
                    for (string line; (line = reader.ReadLine()) != null;)
                    {
                        lock (log) log.Append(line + "\r\n");
                        if (line.StartsWith("EHLO") || line.StartsWith("HELO")) writer.WriteLine("250 sink");
                        else if (line == "DATA") writer.WriteLine("354 go");
                        else if (line == "QUIT") { writer.WriteLine("221 bye"); break; }
                        else if (line == "." ) writer.WriteLine("250 queued");
                        else if (!log.ToString().EndsWith("354 go") && (line.StartsWith("MAIL") || line.StartsWith("RCPT") || line.StartsWith("RSET"))) writer.WriteLine("250 ok");
                    }
                }
            }
            catch { }
        }
    }
}
