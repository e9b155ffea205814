// Stand-in for an MQTT client library (no MQTT client for net48 is served here): a small MQTT 3.1.1
// client over TCP that connects, publishes (QoS 0 or 1), subscribes and receives, as SmartMonitor's
// MqttHelper needs. It talks to a real broker (Debian's mosquitto on 127.0.0.1).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace MqttClient
{
    /// <summary>One message received on a subscribed topic.</summary>
    public class MqttMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
    }

    public sealed class MqttConnection : IDisposable
    {
        private readonly TcpClient _tcp;
        private readonly Stream _stream;
        private ushort _packetId;

        /// <summary>Opens the TCP connection and sends CONNECT (clean session); throws unless CONNACK accepts.</summary>
        public MqttConnection(string host, int port, string clientId, string user = null, string password = null, int keepAliveSeconds = 60)
        {
            _tcp = new TcpClient(host, port) { ReceiveTimeout = 10000, SendTimeout = 10000 };
            _stream = _tcp.GetStream();
            var body = new MemoryStream();
            WriteString(body, "MQTT");
            body.WriteByte(4); // protocol level 3.1.1
            byte flags = 0x02; // clean session
            if (!string.IsNullOrEmpty(user)) flags |= 0x80;
            if (!string.IsNullOrEmpty(password)) flags |= 0x40;
            body.WriteByte(flags);
            body.WriteByte((byte)(keepAliveSeconds >> 8)); body.WriteByte((byte)keepAliveSeconds);
            WriteString(body, clientId);
            if (!string.IsNullOrEmpty(user)) WriteString(body, user);
            if (!string.IsNullOrEmpty(password)) WriteString(body, password);
            Send(0x10, body.ToArray());
            var ack = ReadPacket(out byte type);
            if (type >> 4 != 2 || ack.Length < 2 || ack[1] != 0)
                throw new IOException("MQTT connection refused, return code " + (ack.Length > 1 ? ack[1] : -1));
        }

        /// <summary>Publishes; with QoS 1 waits for the broker's PUBACK.</summary>
        public void Publish(string topic, byte[] payload, int qos = 1, bool retain = false)
        {
            var body = new MemoryStream();
            WriteString(body, topic);
            ushort id = 0;
            if (qos > 0) { id = NextId(); body.WriteByte((byte)(id >> 8)); body.WriteByte((byte)id); }
            body.Write(payload, 0, payload.Length);
            Send((byte)(0x30 | (qos > 0 ? 0x02 : 0) | (retain ? 1 : 0)), body.ToArray());
            if (qos == 0) return;
            while (true)
            {
                var ack = ReadPacket(out byte type);
                if (type >> 4 == 4 && ack.Length >= 2 && ((ack[0] << 8) | ack[1]) == id) return;
            }
        }

        /// <summary>Subscribes at QoS 0 and waits for SUBACK.</summary>
        public void Subscribe(string topic)
        {
            var body = new MemoryStream();
            ushort id = NextId();
            body.WriteByte((byte)(id >> 8)); body.WriteByte((byte)id);
            WriteString(body, topic);
            body.WriteByte(0);
            Send(0x82, body.ToArray());
            while (true)
            {
                var ack = ReadPacket(out byte type);
                if (type >> 4 == 9)
                {
                    if (ack.Length < 3 || ack[2] == 0x80) throw new IOException("MQTT subscription refused: " + topic);
                    return;
                }
            }
        }

        /// <summary>Waits up to timeoutMs for a PUBLISH; null when none came. Sends PINGREQ while waiting.</summary>
        public MqttMessage Receive(int timeoutMs)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                int wait = (int)Math.Min(30000, Math.Max(1, (end - DateTime.Now).TotalMilliseconds));
                if (!_tcp.Client.Poll(wait * 1000, SelectMode.SelectRead))
                {
                    Send(0xC0, new byte[0]);
                    continue;
                }
                var body = ReadPacket(out byte type);
                if (type >> 4 != 3) continue;
                int len = (body[0] << 8) | body[1];
                int start = 2 + len + (((type >> 1) & 3) > 0 ? 2 : 0);
                if (((type >> 1) & 3) == 1) Send(0x40, new[] { body[2 + len], body[3 + len] });
                var payload = new byte[body.Length - start];
                Array.Copy(body, start, payload, 0, payload.Length);
                return new MqttMessage { Topic = Encoding.UTF8.GetString(body, 2, len), Payload = payload };
            }
            return null;
        }

        public void Dispose()
        {
            try { Send(0xE0, new byte[0]); } catch (Exception) { }
            _tcp.Close();
        }

        private ushort NextId() { if (++_packetId == 0) _packetId = 1; return _packetId; }

        private static void WriteString(Stream s, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            s.WriteByte((byte)(bytes.Length >> 8)); s.WriteByte((byte)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        private void Send(byte header, byte[] body)
        {
            var packet = new MemoryStream();
            packet.WriteByte(header);
            int len = body.Length;
            do { byte b = (byte)(len % 128); len /= 128; if (len > 0) b |= 0x80; packet.WriteByte(b); } while (len > 0);
            packet.Write(body, 0, body.Length);
            lock (_stream) _stream.Write(packet.ToArray(), 0, (int)packet.Length);
        }

        private byte[] ReadPacket(out byte type)
        {
            type = ReadByte();
            int len = 0, mul = 1;
            byte b;
            do { b = ReadByte(); len += (b & 0x7F) * mul; mul *= 128; } while ((b & 0x80) != 0);
            var body = new byte[len];
            for (int read = 0; read < len;)
            {
                int n = _stream.Read(body, read, len - read);
                if (n <= 0) throw new IOException("MQTT connection closed");
                read += n;
            }
            return body;
        }

        private byte ReadByte()
        {
            int b = _stream.ReadByte();
            if (b < 0) throw new IOException("MQTT connection closed");
            return (byte)b;
        }
    }
}
