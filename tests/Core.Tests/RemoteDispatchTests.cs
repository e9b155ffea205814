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
                WithService(root, service =>
                {
                    var session = Send("TestUploadData", CommunicationType.Async, "20260101120000.50");
                    Assert.True(WaitFor(() => root.Requests("/api/upload/TestUploadData", "20260101120000.5").Length == 1));
                    Assert.Single(root.Requests(session, "ExcutePlugin"));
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
