using System;
using System.Collections.Generic;
using System.Text;
using MqttClient;
using Newtonsoft.Json;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows;

namespace Zentelix.EsPlugin.SmartMonitor
{
    /// <summary>
    /// MQTT 推播: publishes infos as JSON on ChannelPath, and answers pull requests on PullPath.
    /// The broker is read from the Settings table: MqttHost (default 127.0.0.1) and MqttPort
    /// (default 1883). Both methods run on threads nobody waits for, so errors only go to the
    /// exception log.
    /// </summary>
    public class MqttHelper
    {
        /// <summary>
        /// 拉取等待秒數: how long PullFromMQTT listens for requests.
        /// </summary>
        public static int PullSeconds = 60;

        /// <summary>
        /// Each pull topic and the plugin whose run answers it (the plugin publishes its own data).
        /// </summary>
        private static readonly Dictionary<string, Func<IPlugin>> PullAnswers = new Dictionary<string, Func<IPlugin>>
        {
            { "Pull/Windows/HardwareInfo", () => new InfoPlugin.Windows.Hardware() },
        };

        public string ChannelPath { get; set; }

        public string PullPath { get; set; }

        public object infos { get; set; }

        /// <summary>
        /// 推送至MQTT
        /// </summary>
        public void PushToMQTT()
        {
            try
            {
                if (string.IsNullOrEmpty(ChannelPath)) return;
                var payload = JsonConvert.SerializeObject(infos, new FormatModelConverter(typeof(Guid), typeof(DateTime)));
                using (var connection = Connect())
                    connection.Publish(ChannelPath, Encoding.UTF8.GetBytes(payload));
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        /// <summary>
        /// 從MQTT拉取: listens on PullPath for PullSeconds and answers each request that arrives.
        /// </summary>
        public void PullFromMQTT()
        {
            try
            {
                Func<IPlugin> answer;
                if (string.IsNullOrEmpty(PullPath) || !PullAnswers.TryGetValue(PullPath, out answer)) return;
                using (var connection = Connect())
                {
                    connection.Subscribe(PullPath);
                    var end = DateTime.Now.AddSeconds(PullSeconds);
                    while (DateTime.Now < end)
                    {
                        var request = connection.Receive((int)Math.Max(1, (end - DateTime.Now).TotalMilliseconds));
                        if (request != null) answer().Execute();
                    }
                }
            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        private static MqttConnection Connect()
        {
            var settings = new DbActionControl().LoadSetting();
            string host, port;
            if (!settings.TryGetValue("MqttHost", out host) || string.IsNullOrWhiteSpace(host)) host = "127.0.0.1";
            if (!settings.TryGetValue("MqttPort", out port) || string.IsNullOrWhiteSpace(port)) port = "1883";
            string clientId;
            try { clientId = new HardwareInfoControl().LocalComputerInfo().ClientId; }
            catch (Exception) { clientId = "ZentelixClient_" + Environment.MachineName; }
            // several plugins publish at once; each connection needs its own id
            return new MqttConnection(host.Trim(), int.Parse(port), clientId + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
        }

        private static void Log(Exception ex)
        {
            try { new DbActionControl().ExceptionLog(ex); } catch (Exception) { }
        }
    }
}
