using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Core.Tests
{
    /// <summary>
    /// A small HTTP proxy on 127.0.0.1 that records each request line: CONNECT is tunnelled, and a
    /// plain request, whatever host it names, is sent on to that port of this machine.
    /// </summary>
    internal sealed class LoggingProxy : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public LoggingProxy()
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

        private void Tunnel(TcpClient client)
        {
            var stream = client.GetStream();
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
                head.Append((char)stream.ReadByte());
            var lines = head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            var parts = lines[0].Split(' ');
            Requests.Enqueue(lines[0]);
            TcpClient server;
            if (parts[0] == "CONNECT")
            {
                var target = parts[1].Split(':');
                server = new TcpClient(target[0], int.Parse(target[1]));
                var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                stream.Write(reply, 0, reply.Length);
            }
            else
            {
                // One request a connection: the origin-form line, this machine as the host.
                var uri = new Uri(parts[1]);
                server = new TcpClient("127.0.0.1", uri.Port);
                var forward = new StringBuilder(parts[0] + " " + uri.PathAndQuery + " " + parts[2] + "\r\n");
                foreach (var line in lines.Skip(1).Where(l => !l.StartsWith("Host:") && !l.Contains("Connection:")))
                    forward.Append(line + "\r\n");
                forward.Append("Host: 127.0.0.1:" + uri.Port + "\r\nConnection: close\r\n\r\n");
                var bytes = Encoding.ASCII.GetBytes(forward.ToString());
                server.GetStream().Write(bytes, 0, bytes.Length);
            }
            var upstream = server.GetStream();
            new Thread(() => { try { upstream.CopyTo(stream); client.Close(); } catch (Exception) { } }) { IsBackground = true }.Start();
            try { stream.CopyTo(upstream); } catch (Exception) { }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
