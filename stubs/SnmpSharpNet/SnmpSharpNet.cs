// Stand-in for the SnmpSharpNet package (SNMP client), which is not served here. A small SNMP v1/v2c
// client: GET and WALK (GETNEXT for v1, GETBULK for v2c), BER-encoded over UDP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace SnmpSharpNet
{
    public enum SnmpVersion { Ver1 = 0, Ver2 = 1 }

    /// <summary>
    /// Object identifier in dotted form.
    /// </summary>
    public class Oid
    {
        public Oid(string value) { Value = value.Trim().TrimStart('.'); }
        public string Value { get; private set; }
        public uint[] Parts { get { return Value.Split('.').Select(uint.Parse).ToArray(); } }
        public bool IsRootOf(Oid other) { return other.Value.StartsWith(Value + "."); }
        public override string ToString() { return Value; }
        public override bool Equals(object obj) { return obj is Oid && ((Oid)obj).Value == Value; }
        public override int GetHashCode() { return Value.GetHashCode(); }
    }

    /// <summary>
    /// A variable binding value: its BER type tag and decoded value (long, ulong, string, byte[], Oid or null).
    /// </summary>
    public class AsnType
    {
        public const byte Integer = 0x02, OctetString = 0x04, Null = 0x05, ObjectId = 0x06, IpAddress = 0x40,
            Counter32 = 0x41, Gauge32 = 0x42, TimeTicks = 0x43, Counter64 = 0x46, NoSuchObject = 0x80, NoSuchInstance = 0x81, EndOfMibView = 0x82;

        public AsnType(byte type, object value) { Type = type; Value = value; }
        public byte Type { get; private set; }
        public object Value { get; private set; }
        public bool IsException { get { return Type >= NoSuchObject && Type <= EndOfMibView; } }

        public override string ToString()
        {
            byte[] bytes = Value as byte[];
            if (bytes == null) return Value == null ? string.Empty : Value.ToString();
            if (Type == IpAddress && bytes.Length == 4) return new IPAddress(bytes).ToString();
            if (bytes.All(b => b >= 0x20 && b < 0x7f || b == '\r' || b == '\n' || b == '\t' || b == 0))
                return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
            return BitConverter.ToString(bytes).Replace('-', ' ');
        }
    }

    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message) { }
    }

    /// <summary>
    /// SNMP agent at host:port with a community name.
    /// </summary>
    public class SimpleSnmp
    {
        private readonly IPEndPoint _peer;
        private readonly string _community;
        private static int _requestId = new Random().Next(1, 100000);

        public SimpleSnmp(string peerName, int peerPort, string community)
        {
            IPAddress address;
            if (!IPAddress.TryParse(peerName, out address))
                address = Dns.GetHostAddresses(peerName).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            _peer = new IPEndPoint(address, peerPort);
            _community = community;
            Timeout = 2000;
            Retry = 1;
            MaxRepetitions = 20;
        }

        public int Timeout { get; set; }
        public int Retry { get; set; }
        public int MaxRepetitions { get; set; }

        /// <summary>
        /// GET of the given OIDs; OIDs the agent lacks are left out.
        /// </summary>
        public Dictionary<Oid, AsnType> Get(SnmpVersion version, string[] oids)
        {
            var result = new Dictionary<Oid, AsnType>();
            foreach (var vb in Request(version, 0xA0, oids.Select(o => new Oid(o)).ToList(), 0, 0))
                if (!vb.Value.IsException) result[vb.Key] = vb.Value;
            return result;
        }

        /// <summary>
        /// All variables below rootOid, in agent order.
        /// </summary>
        public Dictionary<Oid, AsnType> Walk(SnmpVersion version, string rootOid)
        {
            var root = new Oid(rootOid);
            var result = new Dictionary<Oid, AsnType>();
            Oid current = root;
            while (true)
            {
                var list = version == SnmpVersion.Ver1
                    ? Request(version, 0xA1, new List<Oid> { current }, 0, 0)
                    : Request(version, 0xA5, new List<Oid> { current }, 0, MaxRepetitions);
                if (list.Count == 0) return result;
                foreach (var vb in list)
                {
                    if (vb.Value.IsException || !root.IsRootOf(vb.Key) || result.ContainsKey(vb.Key)) return result;
                    result[vb.Key] = vb.Value;
                    current = vb.Key;
                }
            }
        }

        private List<KeyValuePair<Oid, AsnType>> Request(SnmpVersion version, byte pduType, List<Oid> oids, int nonRepeaters, int maxRepetitions)
        {
            int id = System.Threading.Interlocked.Increment(ref _requestId);
            var varbinds = new MemoryStream();
            foreach (var oid in oids) Tlv(varbinds, 0x30, Concat(EncodeOid(oid), new byte[] { 0x05, 0x00 }));
            var pdu = Concat(EncodeInt(id), EncodeInt(pduType == 0xA5 ? nonRepeaters : 0), EncodeInt(pduType == 0xA5 ? maxRepetitions : 0), Wrap(0x30, varbinds.ToArray()));
            var message = Wrap(0x30, Concat(EncodeInt((int)version), Wrap(0x04, Encoding.ASCII.GetBytes(_community)), Wrap(pduType, pdu)));

            using (var udp = new UdpClient(_peer.AddressFamily))
            {
                udp.Client.ReceiveTimeout = Timeout;
                for (int attempt = 0; ; attempt++)
                {
                    udp.Send(message, message.Length, _peer);
                    try
                    {
                        while (true)
                        {
                            IPEndPoint from = null;
                            byte[] reply = udp.Receive(ref from);
                            var parsed = Parse(reply, id);
                            if (parsed != null) return parsed;
                        }
                    }
                    catch (SocketException)
                    {
                        if (attempt >= Retry) throw new SnmpException("No response from " + _peer);
                    }
                }
            }
        }

        private static List<KeyValuePair<Oid, AsnType>> Parse(byte[] data, int id)
        {
            int pos = 0;
            var message = new Reader(Read(data, ref pos).Value);
            message.Next(); message.Next(); // version, community
            var pdu = message.Next();
            if (pdu.Key != 0xA2) return null;
            var fields = new Reader(pdu.Value);
            if ((int)DecodeInt(fields.Next().Value) != id) return null;
            long errorStatus = DecodeInt(fields.Next().Value);
            fields.Next();
            if (errorStatus == 2) return new List<KeyValuePair<Oid, AsnType>>(); // noSuchName (v1): end of view / missing
            if (errorStatus != 0) throw new SnmpException("SNMP error status " + errorStatus);
            var result = new List<KeyValuePair<Oid, AsnType>>();
            var list = new Reader(fields.Next().Value);
            while (!list.End)
            {
                var vb = new Reader(list.Next().Value);
                var oid = DecodeOid(vb.Next().Value);
                var value = vb.Next();
                result.Add(new KeyValuePair<Oid, AsnType>(oid, new AsnType(value.Key, DecodeValue(value.Key, value.Value))));
            }
            return result;
        }

        private static object DecodeValue(byte type, byte[] v)
        {
            switch (type)
            {
                case AsnType.Integer: return DecodeInt(v);
                case AsnType.Counter32: case AsnType.Gauge32: case AsnType.TimeTicks: case AsnType.Counter64:
                    ulong u = 0; foreach (byte b in v) u = (u << 8) | b; return u;
                case AsnType.ObjectId: return DecodeOid(v);
                case AsnType.OctetString: case AsnType.IpAddress: return v;
                default: return null;
            }
        }

        private class Reader
        {
            private readonly byte[] _data; private int _pos;
            public Reader(byte[] data) { _data = data; }
            public bool End { get { return _pos >= _data.Length; } }
            public KeyValuePair<byte, byte[]> Next() { return Read(_data, ref _pos); }
        }

        private static KeyValuePair<byte, byte[]> Read(byte[] data, ref int pos)
        {
            byte tag = data[pos++];
            int len = data[pos++];
            if ((len & 0x80) != 0)
            {
                int n = len & 0x7f; len = 0;
                for (int i = 0; i < n; i++) len = (len << 8) | data[pos++];
            }
            var value = new byte[len];
            Array.Copy(data, pos, value, 0, len);
            pos += len;
            return new KeyValuePair<byte, byte[]>(tag, value);
        }

        private static long DecodeInt(byte[] v)
        {
            long n = (v.Length > 0 && (v[0] & 0x80) != 0) ? -1 : 0;
            foreach (byte b in v) n = (n << 8) | b;
            return n;
        }

        private static Oid DecodeOid(byte[] v)
        {
            var parts = new List<ulong> { (ulong)(v[0] / 40), (ulong)(v[0] % 40) };
            ulong n = 0;
            for (int i = 1; i < v.Length; i++)
            {
                n = (n << 7) | (ulong)(v[i] & 0x7f);
                if ((v[i] & 0x80) == 0) { parts.Add(n); n = 0; }
            }
            return new Oid(string.Join(".", parts));
        }

        private static byte[] EncodeOid(Oid oid)
        {
            uint[] p = oid.Parts;
            var body = new List<byte> { (byte)(p[0] * 40 + p[1]) };
            for (int i = 2; i < p.Length; i++)
            {
                var chunk = new Stack<byte>();
                uint n = p[i];
                chunk.Push((byte)(n & 0x7f));
                while ((n >>= 7) > 0) chunk.Push((byte)(0x80 | (n & 0x7f)));
                body.AddRange(chunk);
            }
            return Wrap(0x06, body.ToArray());
        }

        private static byte[] EncodeInt(int value)
        {
            var bytes = BitConverter.GetBytes(value).Reverse().ToList();
            while (bytes.Count > 1 && ((bytes[0] == 0 && (bytes[1] & 0x80) == 0) || (bytes[0] == 0xff && (bytes[1] & 0x80) != 0))) bytes.RemoveAt(0);
            return Wrap(0x02, bytes.ToArray());
        }

        private static byte[] Wrap(byte tag, byte[] value) { var ms = new MemoryStream(); Tlv(ms, tag, value); return ms.ToArray(); }

        private static void Tlv(Stream s, byte tag, byte[] value)
        {
            s.WriteByte(tag);
            if (value.Length < 0x80) s.WriteByte((byte)value.Length);
            else
            {
                var len = BitConverter.GetBytes(value.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                s.WriteByte((byte)(0x80 | len.Length));
                s.Write(len, 0, len.Length);
            }
            s.Write(value, 0, value.Length);
        }

        private static byte[] Concat(params byte[][] parts) { return parts.SelectMany(p => p).ToArray(); }
    }
}
