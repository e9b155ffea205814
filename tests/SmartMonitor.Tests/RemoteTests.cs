using System;
using System.Linq;
using Newtonsoft.Json;
using Xunit;
using Zentelix.Common;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Remote;
using Zentelix.EsPlugin.SmartMonitor.RemotePlugin.Terminal;
using Item = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass.Item;

namespace SmartMonitor.Tests
{
    /// <summary>
    /// Remote plugins against the cloud stand-in ({EsCloudApi}/GetSnmpConfigList) and snmpd.
    /// </summary>
    public class RemoteTests
    {
        public RemoteTests() { Env.Init(); Env.ClearDevices(); }

        static SnmpConfig Config(Guid id, string name, int port, DateTime time, string update = "1", string del = "0") => new SnmpConfig
        {
            DeviceId = id.ToString("N"), DeviceName = name, SnmpType = (int)Item.Nas, Ip = "127.0.0.1", Port = port, Account = "testing",
            PlacePoint = "rack 1", UpdateState = update, DelState = del, Timestamp = time, IsAuth = "1"
        };

        static DispatchMessage Message(SnmpConfig config) => new DispatchMessage { body = new DispatchMessageBody { content = JsonConvert.SerializeObject(config) } };

        [Fact]
        public void ConfigCheckAnswersForOneDevice()
        {
            var reached = JsonConvert.DeserializeObject<TerminalInfoClass.ConnectedResponse>(new ConfigCheck().ExecuteByRemote(Message(Config(Guid.NewGuid(), "nas", Env.SnmpPort, DateTime.Now))).DataContent);
            Assert.True(reached.IsSuccess);
            Assert.StartsWith("Linux", reached.Remark);
            var wrongCommunity = Config(Guid.NewGuid(), "nas", Env.SnmpPort, DateTime.Now);
            wrongCommunity.Account = "nobody";
            Assert.False(JsonConvert.DeserializeObject<TerminalInfoClass.ConnectedResponse>(new ConfigCheck().ExecuteByRemote(Message(wrongCommunity)).DataContent).IsSuccess);
            Assert.Equal(0L, Env.Scalar<long>("SELECT COUNT(*) FROM DeviceRecords"));
        }

        [Fact]
        public void ConfigUpdateFollowsTheCloudList()
        {
            LicenseUtils.SaveEsLicense(new EsLicense { CustomerID = "C-1", ServiceCode = "S-1", RegisterCode = "R-1", EsAccount = "acc" });
            System.IO.File.WriteAllText(System.IO.Path.Combine(Env.Config, "esCloudUrl.cfg"), $"<appSettings><add key=\"EsCloudApi\" value=\"{Env.Http.BaseUrl}api\"/></appSettings>");
            Env.Answer("POST/api/accesstoken", "{\"Code\":\"0\",\"Data\":\"token-1\"}");
            Env.Answer("GET/api/UploadSnmpDeviceUpdateState", "");
            var service = (ISnmpConfigService)Activator.CreateInstance(typeof(ISnmpConfigService).Assembly.GetType("Zentelix.EsClient.Appilication.SnmpConfigService"), true);
            ResourceServiceProvider.Default.AddService(typeof(ISnmpConfigService), service);
            Guid id = Guid.NewGuid();
            Func<string> name = () => Env.Scalar<string>("SELECT Name FROM DeviceRecords WHERE ID = @id", new { id });
            Action<SnmpConfig> cloud = c => Env.Answer("GET/api/GetSnmpConfigList", JsonUtils.SerializeObject(new { Code = "0", SnmpConfigList = new[] { c } }));

            cloud(Config(id, "nas-1", Env.SnmpPort, DateTime.Now.AddHours(-3)));
            new ConfigUpdate().Execute();
            Assert.Equal("nas-1", name());
            Assert.Contains(Env.Http.ReadRequests(), r => r.Contains("UploadSnmpDeviceUpdateState") && r.Contains("deviceId=" + id.ToString("N")));
            Env.Message("Data/All/DeviceInfo", id.ToString("N"));

            cloud(Config(id, "nas-2", Env.SnmpPort, DateTime.Now.AddHours(-2), update: "0"));
            new ConfigUpdate().Execute();
            Assert.Equal("nas-2", name());

            // forced from the cloud, one device
            var forced = JsonConvert.DeserializeObject<TerminalInfoClass.ConnectedResponse>(new ConfigUpdate().ExecuteByRemote(Message(Config(id, "nas-3", Env.SnmpPort, DateTime.Now.AddHours(-2)))).DataContent);
            Assert.True(forced.IsSuccess);
            Assert.Equal("nas-3", name());
            Env.Message("Data/All/DeviceInfo/UPD", "nas-3");

            cloud(Config(id, "nas-3", Env.SnmpPort, DateTime.Now.AddHours(-1), del: "1"));
            new ConfigUpdate().Execute();
            Assert.Null(name());
            Env.Message("Data/All/DeviceInfo/DEL", id.ToString("N"));
        }
    }
}
