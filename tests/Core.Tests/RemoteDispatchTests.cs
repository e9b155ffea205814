using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zentelix.Common;
using Zentelix.EsClient.Appilication;
using Publisher = DispatchPublisher.Publisher;

namespace Core.Tests
{
    /// <summary>
    /// Remote runs dispatched over the RabbitMQ broker on this machine (user &lt;MQ_USERNAME&gt;).
    /// </summary>
    public class RemoteDispatchTests
    {
        private static string Send(string typeKey, CommunicationType type, string content = "", string session = null, bool tamper = false)
        {
            var message = new DispatchMessage
            {
                sessionId = session ?? Guid.NewGuid().ToString("N"),
                header = new DispatchMessageHeader { typeKey = typeKey, communicationType = type },
                body = new DispatchMessageBody { content = content }
            };
            string routingKey = LicenseUtils.GetCustomerCode() + "__" + EsClientDeviceUtils.ReadEsId();
            Publisher.Publish("localhost", EsCloudUrlUtils.MqDefaultPort, "<MQ_USERNAME>", "<MQ_PASSWORD>", routingKey,
                Publisher.Sign(message, "acc-key", tamper));
            return message.sessionId;
        }

        private static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < until && !condition())
                Thread.Sleep(200);
            return condition();
        }

        private static void WithService(ClientRoot root, Action<RemotePluginDispatchService> test)
        {
            var upload = new DataUploadService();
            ResourceServiceProvider.Default.AddService(typeof(IDataUploadService), upload);
            var service = new RemotePluginDispatchService();
            service.Start();
            try
            {
                test(service);
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void SyncRunIsReportedToTheDispatchLogAndRepeatsAreDropped()
        {
            using (var root = new ClientRoot())
            {
                // A first start: the client service makes its esId, and its queue is bound to it.
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Zentelix\EsClient"))
                    key.DeleteValue("eSID", false);
                var host = new Zentelix.EsClient.Start.ClientHost();
                host.Start();
                try
                {
                    var session = Send("TestRemote", CommunicationType.Sync);
                    Assert.True(WaitFor(() => root.Requests(session, "ResponseFromEsclient", "Execute Success").Length == 1));
                    Send("TestRemote", CommunicationType.Sync, session: session);
                    var failed = Send("TestRemoteException", CommunicationType.Sync);
                    Assert.True(WaitFor(() => root.Requests(failed, "ResponseFromEsclient", "Test Remote Exception").Length == 1));
                    // The repeated session was logged as consumed once more but never run again.
                    Assert.Single(root.Requests(session, "ResponseFromEsclient"));
                }
                finally
                {
                    host.Stop();
                }
            }
        }

        [Fact]
        public void AsyncRunIsWrittenToSendDataAndUploaded()
        {
            using (var root = new ClientRoot())
            {
                string session = null;
                WithService(root, service =>
                {
                    session = Send("TestUploadData", CommunicationType.Async, "20260101120000.50");
                    Assert.True(WaitFor(() => root.Requests("/api/upload/TestUploadData", "20260101120000.5").Length == 1));
                    Assert.Single(root.Requests(session, "ExcutePlugin"));
                });
                // After a restart the consume record file it continues keeps the first run's records.
                WithService(root, service =>
                {
                    var again = Send("TestUploadData", CommunicationType.Async, "20260101120100.50");
                    Assert.True(WaitFor(() => root.Requests(again, "ExcutePlugin").Length == 1));
                    var records = File.ReadAllText(Directory.GetFiles(Path.Combine(PathUtils.PluginExecuteRecordPath, "ConsumeMessage")).Single());
                    Assert.Contains(session, records);
                    Assert.Contains(again, records);
                });
            }
        }

        [Fact]
        public void BadSignatureAndUnregisteredClientRunNothing()
        {
            using (var root = new ClientRoot(registered: false))
            {
                WithService(root, service =>
                {
                    var tampered = Send("TestRemote", CommunicationType.Sync, tamper: true);
                    var unregistered = Send("TestRemote", CommunicationType.Sync);
                    Assert.True(WaitFor(() => root.Requests(unregistered, "ResponseFromEsclient").Length == 1));
                    Assert.Contains("is null", root.Requests(unregistered, "ResponseFromEsclient")[0]);
                    Assert.Empty(root.Requests(tampered));
                });
            }
        }

        [Fact]
        public void ASecondConnectWhileOneIsUnderwayLeavesItAlone()
        {
            // a broker address that accepts connections and never answers the AMQP handshake
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            int accepted = 0;
            new Thread(() => { try { while (true) { silent.AcceptTcpClient(); Interlocked.Increment(ref accepted); } } catch { } }) { IsBackground = true }.Start();
            RabbitMQFactory.MQ_Host = "127.0.0.1";
            RabbitMQFactory.MQ_Port = ((System.Net.IPEndPoint)silent.LocalEndpoint).Port;
            RabbitMQFactory.QueueName = RabbitMQFactory.RoutingKey = "silent";
            var first = new Thread(RabbitMQFactory.InitEventingBasicConsumer);
            using (new ClientRoot())
            try
            {
                first.Start();
                Assert.True(WaitFor(() => accepted == 1));
                RabbitMQFactory.InitEventingBasicConsumer();
                RabbitMQFactory.InitEventingBasicConsumer();
                Thread.Sleep(500);
                Assert.Equal(1, accepted);
            }
            finally
            {
                first.Join();
                silent.Stop();
                RabbitMQFactory.MQ_Host = EsCloudUrlUtils.MqDefaultHost;
                RabbitMQFactory.MQ_Port = EsCloudUrlUtils.MqDefaultPort;
            }
        }

        [Fact]
        public void ConfiguredProxyTunnelsTheBrokerConnection()
        {
            using (var root = new ClientRoot())
            using (var proxy = new LoggingProxy())
            {
                ProxySetHelper.SaveProxyConfig(new ProxyConfig { ProxyType = "2", ProxyAddress = "127.0.0.1", ProxyPort = proxy.Port.ToString() });
                WithService(root, service =>
                {
                    var session = Send("TestRemote", CommunicationType.Sync);
                    Assert.True(WaitFor(() => root.Requests(session, "ResponseFromEsclient", "Execute Success").Length == 1));
                    Assert.Contains("CONNECT 127.0.0.1:" + EsCloudUrlUtils.MqDefaultPort + " HTTP/1.1", proxy.Requests);
                });
            }
        }
    }
}
