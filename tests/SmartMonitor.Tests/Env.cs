using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Dapper;
using MqttClient;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartMonitor.Tests
{
    /// <summary>
    /// What the plugins run against, made once per run: Debian's mosquitto and two snmpd agents (the
    /// second also answering UPS-MIB values) on 127.0.0.1, the HTTP stand-in for the cloud and Slack,
    /// a fresh SmartLibrary.db, the shipped plugin definition list in ../config, and a subscriber that
    /// keeps every message the broker passes on.
    /// </summary>
    static class Env
    {
        public static readonly string Temp = Path.Combine(Path.GetTempPath(), "smartmonitor-" + Guid.NewGuid().ToString("N"));
        public static readonly string Config = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "config"));
        public static readonly HttpStub.StubServer Http;
        public static readonly int MqttPort, SnmpPort, UpsPort;
        static readonly string DbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SmartLibrary.db");
        static readonly List<MqttMessage> messages = new List<MqttMessage>();

        static Env()
        {
            Directory.CreateDirectory(Temp);
            Directory.CreateDirectory(Config);
            File.Delete(DbFile);
            File.Delete(Path.Combine(Config, "mergedPluginDefinition.list"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../Zentelix.EsClient.Start/config/pluginDefinition.list"), Path.Combine(Config, "pluginDefinition.list"), true);
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Temp);
            // Windows Update history (WUApiLib stand-in) shown in "Taipei Standard Time", found through TZDIR
            Environment.SetEnvironmentVariable("WUAPI_DATA_DIR", Temp);
            File.WriteAllText(Path.Combine(Temp, "AutomaticUpdates.json"), "{\"ServiceEnabled\": true}");
            File.WriteAllText(Path.Combine(Temp, "UpdateHistory.json"), "[{\"Date\": \"2024-05-01T02:00:00Z\"}]");
            File.Copy("/usr/share/zoneinfo/Asia/Taipei", Path.Combine(Temp, "Taipei Standard Time"));
            Environment.SetEnvironmentVariable("TZDIR", Temp);

            MqttPort = HttpStub.StubServer.FreePort();
            File.WriteAllText(Path.Combine(Temp, "mosquitto.conf"), $"listener {MqttPort} 127.0.0.1\nallow_anonymous true\n");
            Start("/usr/sbin/mosquitto", $"-c {Temp}/mosquitto.conf");
            SnmpPort = Snmpd("plain", "");
            UpsPort = Snmpd("ups", "override .1.3.6.1.2.1.33.1.2.4.0 integer 25\noverride .1.3.6.1.2.1.33.1.2.7.0 integer 31\noverride .1.3.6.1.2.1.33.1.4.4.1.5.1 integer 40\n");
            Http = HttpStub.StubServer.Start(Path.Combine(Temp, "http"));
            Answer("POST/slack", "ok");

            Setting("MqttHost", "127.0.0.1"); Setting("MqttPort", MqttPort.ToString());
            Setting("SlackWebhook", Http.BaseUrl + "slack"); Setting("SlackProxyHost", ""); Setting("SlackProxyPort", "");
            Setting("SmtpHost", ""); Setting("SmtpPort", "25");
            // alarms need the monitor to have run for one cycle
            MemoryCache<string>.Set("monitorInitDateTime", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd HH:mm:ss"));

            var subscriber = new MqttConnection("127.0.0.1", MqttPort, "tests");
            subscriber.Subscribe("#");
            new Thread(() => { while (true) { var m = subscriber.Receive(60000); if (m != null) lock (messages) messages.Add(m); } }) { IsBackground = true }.Start();
        }

        public static void Init() { }

        /// <summary>Starts a server that ends when this test process does.</summary>
        static void Start(string file, string args)
        {
            int self = Process.GetCurrentProcess().Id;
            Process.Start(new ProcessStartInfo("/bin/sh", $"-c \"{file} {args} & c=$!; while kill -0 {self} 2>/dev/null; do sleep 1; done; kill $c\"") { UseShellExecute = false });
        }

        static int Snmpd(string name, string extra)
        {
            var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)); int port = ((IPEndPoint)u.Client.LocalEndPoint).Port; u.Close();
            File.WriteAllText(Path.Combine(Temp, name + ".conf"), "rocommunity testing 127.0.0.1\n" + extra);
            Start("/usr/sbin/snmpd", $"-f -C -c {Temp}/{name}.conf -Lf {Temp}/{name}.log -M /dev/null udp:127.0.0.1:{port}");
            var snmp = new SnmpSharpNet.SimpleSnmp("127.0.0.1", port, "testing");
            for (int i = 0; i < 50; i++)
            {
                try { if (snmp.Get(SnmpSharpNet.SnmpVersion.Ver2, new[] { "1.3.6.1.2.1.1.1.0" }).Count > 0) break; } catch (Exception) { }
                Thread.Sleep(200);
            }
            return port;
        }

        /// <summary>Puts the HTTP stand-in's answer for "METHOD/path".</summary>
        public static void Answer(string route, string content, string headers = null)
        {
            string file = Path.Combine(Http.DataDir, route);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
            if (headers != null) File.WriteAllText(file + ".headers", headers);
        }

        public static void Setting(string key, string value)
        {
            new DbActionControl().SaveSetting(new Dictionary<string, string> { { key, value } }, key);
        }

        public static T Scalar<T>(string sql, object args = null)
        {
            new DbActionControl().LoadSetting();
            using (var conn = new SQLiteConnection($"Data Source={DbFile};BinaryGUID=False;Pooling=true"))
                return conn.ExecuteScalar<T>(sql, args);
        }

        public static void Exec(string sql, object args = null) { Scalar<object>(sql, args); }

        /// <summary>Only the given devices are stored afterwards.</summary>
        public static void ClearDevices()
        {
            Exec("DELETE FROM DeviceRecords");
            MemoryCache<List<DeviceInfoClass.Row>>.Remove("deviceRecords");
        }

        public static DeviceInfoClass.Row Device(DeviceInfoClass.Item kind, int port, string ip = "127.0.0.1", int mib = 1)
        {
            var row = new DeviceInfoClass.Row { Ip = ip, Port = port, Acc = "testing", No = (int)kind, isAuth = "1", Name = kind + "-dev", MIB = mib };
            new DbActionControl().UpdateDevice(row);
            MemoryCache<List<DeviceInfoClass.Row>>.Remove("deviceRecords");
            return row;
        }

        /// <summary>The payload of the first message on the topic whose payload holds the text.</summary>
        public static string Message(string topic, string text, int seconds = 20)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                lock (messages)
                {
                    var m = messages.FirstOrDefault(x => x.Topic == topic && Encoding.UTF8.GetString(x.Payload).Contains(text));
                    if (m != null) return Encoding.UTF8.GetString(m.Payload);
                }
                Thread.Sleep(100);
            }
            Assert.Fail($"no message on {topic} holding {text}");
            return null;
        }

        public static void Publish(string topic, string payload, bool retain = false)
        {
            using (var c = new MqttConnection("127.0.0.1", MqttPort, "tests-pub"))
                c.Publish(topic, Encoding.UTF8.GetBytes(payload), 1, retain);
        }
    }
}
