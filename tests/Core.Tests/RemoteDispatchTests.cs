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
                WithService(root, service =>
                {
                    var session = Send("TestRemote", CommunicationType.Sync);
                    Assert.True(WaitFor(() => root.Requests(session, "ResponseFromEsclient", "Execute Success").Length == 1));
                    Send("TestRemote", CommunicationType.Sync, session: session);
                    var failed = Send("TestRemoteException", CommunicationType.Sync);
                    Assert.True(WaitFor(() => root.Requests(failed, "ResponseFromEsclient", "Test Remote Exception").Length == 1));
                    // The repeated session was logged as consumed once more but never run again.
                    Assert.Single(root.Requests(session, "ResponseFromEsclient"));
                });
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

        /// <summary>A small HTTP CONNECT proxy on 127.0.0.1 that records what it tunnelled to.</summary>
        private sealed class ConnectProxy : IDisposable
        {
            private readonly System.Net.Sockets.TcpListener _listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            public readonly System.Collections.Concurrent.ConcurrentQueue<string> Requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
            public int Port { get { return ((System.Net.IPEndPoint)_listener.LocalEndpoint).Port; } }

            public ConnectProxy()
            {
                _listener.Start();
                new Thread(() =>
                {
                    try
                    {
                        while (true)
                        {
                            var client = _listener.AcceptTcpClient();
                            new Thread(() => Tunnel(client)) { IsBackground = true }.Start();
                        }
                    }
                    catch (Exception) { }
                }) { IsBackground = true }.Start();
            }

            private void Tunnel(System.Net.Sockets.TcpClient client)
            {
                var stream = client.GetStream();
                var head = new System.Text.StringBuilder();
                while (!head.ToString().EndsWith("\r\n\r\n"))
                    head.Append((char)stream.ReadByte());
                var target = head.ToString().Split(' ')[1].Split(':');
                Requests.Enqueue(head.ToString().Split('\r')[0]);
                var server = new System.Net.Sockets.TcpClient(target[0], int.Parse(target[1]));
                var reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                stream.Write(reply, 0, reply.Length);
                var upstream = server.GetStream();
                new Thread(() => { try { upstream.CopyTo(stream); } catch (Exception) { } }) { IsBackground = true }.Start();
                try { stream.CopyTo(upstream); } catch (Exception) { }
            }

            public void Dispose()
            {
                _listener.Stop();
            }
        }

        [Fact]
        public void ConfiguredProxyTunnelsTheBrokerConnection()
        {
            using (var root = new ClientRoot())
            using (var proxy = new ConnectProxy())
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
