using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RabbitMQ.Client;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// A RabbitMQ connection through an HTTP proxy: the proxy is asked to CONNECT to the broker
    /// (with Basic authentication when a user is set) and the stream then carries AMQP.
    /// </summary>
    internal sealed class TunneledTcpClient : ITcpClient
    {
        private readonly TcpClient _client;
        private readonly string _proxyAddress;
        private readonly int _proxyPort;
        private readonly string _proxyUser;
        private readonly string _proxyPwd;

        public TunneledTcpClient(AddressFamily addressFamily, string proxyAddress, int proxyPort, string proxyUser, string proxyPwd)
        {
            _client = new TcpClient(addressFamily) { NoDelay = true };
            _proxyAddress = proxyAddress;
            _proxyPort = proxyPort;
            _proxyUser = proxyUser;
            _proxyPwd = proxyPwd;
        }

        public Socket Client
        {
            get { return _client.Client; }
        }

        public bool Connected
        {
            get { return _client.Connected; }
        }

        public TimeSpan ReceiveTimeout
        {
            get { return TimeSpan.FromMilliseconds(_client.ReceiveTimeout); }
            set { _client.ReceiveTimeout = (int)value.TotalMilliseconds; }
        }

        public async Task ConnectAsync(string host, int port)
        {
            await _client.ConnectAsync(_proxyAddress, _proxyPort).ConfigureAwait(false);
            var request = new StringBuilder();
            request.AppendFormat("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\n", host, port);
            if (!string.IsNullOrEmpty(_proxyUser))
            {
                string credential = Convert.ToBase64String(Encoding.UTF8.GetBytes(_proxyUser + ":" + _proxyPwd));
                request.AppendFormat("Proxy-Authorization: Basic {0}\r\n", credential);
            }
            request.Append("\r\n");
            NetworkStream stream = _client.GetStream();
            byte[] bytes = Encoding.ASCII.GetBytes(request.ToString());
            await stream.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);

            // Reads the proxy's answer byte by byte up to the blank line, so that no AMQP byte is
            // taken from the stream.
            var response = new StringBuilder();
            var one = new byte[1];
            while (!response.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                if (await stream.ReadAsync(one, 0, 1).ConfigureAwait(false) == 0)
                    throw new IOException("Proxy closed the connection.");
                response.Append((char)one[0]);
            }
            string statusLine = response.ToString().Split('\r')[0];
            string[] parts = statusLine.Split(' ');
            if (parts.Length < 2 || parts[1] != "200")
                throw new IOException("Proxy refused the tunnel: " + statusLine);
        }

        public NetworkStream GetStream()
        {
            return _client.GetStream();
        }

        public void Close()
        {
            _client.Close();
        }

        public void Dispose()
        {
            _client.Close();
        }
    }
}
