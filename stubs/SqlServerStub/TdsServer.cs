// Stand-in for Microsoft SQL Server (the server that System.Data.SqlClient talks to over TDS).
//
// A small TDS server on 127.0.0.1 that runs each SQL batch on plain SQLite files:
//   <data>/<dbname>.db   one SQLite file per database (master.db, msdb.db, SMARTDSCSYS.db, ...).
//   master.db            created on Start if missing; its table server_properties(name, value) answers
//                        SERVERPROPERTY(...) and xp_msver and gives the version sent at login
//                        (rows ProductVersion, ProductLevel, Edition, ServerName, MachineName are put
//                        in when the table is new; change or add rows to change the answers,
//                        e.g. InstanceName).
//   sys.databases / master..sysdatabases are built from the *.db files in the folder
//   (master 1, tempdb 2, model 3, msdb 4, the rest from 5 on in name order).
// A test or run seeds rows either by writing these SQLite files itself (declare columns with the
// SQL Server type names: NVARCHAR, INT, BIGINT, BIT, DATETIME, NUMERIC(20,0), FLOAT; store
// datetimes as text 'yyyy-MM-dd HH:mm:ss[.fff]'), or through SqlClient: CREATE DATABASE x,
// then CREATE TABLE / INSERT on a connection to x (or with x.dbo.table names).
// Any login is accepted; a login to a database with no file fails like SQL Server (error 4060).
// Start:  mono SqlServerStub.exe --port 14330 --data <dir>
// In-process: var s = new SqlServerStub.TdsServer(); s.Start(0, dir); ... s.Port ...; s.Stop();
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    public sealed class TdsServer
    {
        private TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public int Port { get; private set; }
        public string DataDir { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port, see Port) and serves dataDir.</summary>
        public void Start(int port, string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            Catalog.EnsureMaster(DataDir);
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(AcceptLoop) { IsBackground = true, Name = "tds-accept" }.Start();
        }

        public void Stop()
        {
            _listener?.Stop();
            lock (_clients)
            {
                foreach (TcpClient c in _clients) c.Close();
                _clients.Clear();
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (_clients) _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true, Name = "tds-session" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (var session = new TdsSession(client.GetStream(), DataDir)) session.Run();
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (_clients) _clients.Remove(client);
                client.Close();
            }
        }
    }

    /// <summary>One client connection: packets in, token stream out.</summary>
    internal sealed class TdsSession : IDisposable
    {
        private const byte PktBatch = 0x01, PktRpc = 0x03, PktReply = 0x04, PktAttention = 0x06, PktLogin7 = 0x10, PktPrelogin = 0x12;
        internal const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;

        private readonly Stream _stream;
        private readonly string _dataDir;
        private SqlRunner _runner;
        private string _loginDb;
        private int _packetSize = 4096;
        private byte _packetId;

        public TdsSession(Stream stream, string dataDir)
        {
            _stream = stream;
            _dataDir = dataDir;
        }

        public void Dispose()
        {
            _runner?.Dispose();
        }

        public void Run()
        {
            while (true)
            {
                bool reset;
                byte type;
                byte[] msg = ReadMessage(out type, out reset);
                if (msg == null) return;
                if (reset && _runner != null) _runner.Open(_loginDb);
                switch (type)
                {
                    case PktPrelogin: Send(Prelogin()); break;
                    case PktLogin7: if (!Login(msg)) return; break;
                    case PktBatch: Send(Execute(msg, false)); break;
                    case PktRpc: Send(Execute(msg, true)); break;
                    case PktAttention:
                        var w = new TokenWriter();
                        w.Done(0xFD, DoneAttn, 0, 0);
                        Send(w);
                        break;
                    default: return;
                }
            }
        }

        private byte[] ReadMessage(out byte type, out bool reset)
        {
            type = 0;
            reset = false;
            var body = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadFull(header, 8)) return null;
                type = header[0];
                if ((header[1] & 0x08) != 0) reset = true;
                int len = (header[2] << 8) | header[3];
                byte[] data = new byte[len - 8];
                if (!ReadFull(data, data.Length)) return null;
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0) return body.ToArray();
            }
        }

        private bool ReadFull(byte[] buf, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = _stream.Read(buf, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private void Send(TokenWriter w)
        {
            byte[] data = w.ToArray();
            int max = _packetSize - 8, pos = 0;
            do
            {
                int n = Math.Min(max, data.Length - pos);
                bool last = pos + n >= data.Length;
                byte[] pkt = new byte[n + 8];
                pkt[0] = PktReply;
                pkt[1] = (byte)(last ? 1 : 0);
                pkt[2] = (byte)((n + 8) >> 8);
                pkt[3] = (byte)(n + 8);
                pkt[5] = 1; // SPID 1
                pkt[6] = ++_packetId;
                Buffer.BlockCopy(data, pos, pkt, 8, n);
                _stream.Write(pkt, 0, pkt.Length);
                pos += n;
            } while (pos < data.Length);
            _stream.Flush();
        }

        // PRELOGIN answer: version, ENCRYPT_NOT_SUP (so no TLS at all), instance matched, no MARS.
        private TokenWriter Prelogin()
        {
            int[] v = Catalog.ProductVersion(_dataDir);
            byte[] version = { (byte)v[0], (byte)v[1], (byte)(v[2] >> 8), (byte)v[2], 0, 0 };
            var options = new List<KeyValuePair<byte, byte[]>>
            {
                new KeyValuePair<byte, byte[]>(0x00, version),
                new KeyValuePair<byte, byte[]>(0x01, new byte[] { 0x02 }),
                new KeyValuePair<byte, byte[]>(0x02, new byte[] { 0x00 }),
                new KeyValuePair<byte, byte[]>(0x03, new byte[0]),
                new KeyValuePair<byte, byte[]>(0x04, new byte[] { 0x00 }),
            };
            var w = new TokenWriter();
            int offset = options.Count * 5 + 1;
            foreach (var o in options)
            {
                w.Byte(o.Key);
                w.UShortBE(offset);
                w.UShortBE(o.Value.Length);
                offset += o.Value.Length;
            }
            w.Byte(0xFF);
            foreach (var o in options) w.Bytes(o.Value);
            return w;
        }

        private bool Login(byte[] msg)
        {
            uint tdsVersion = BitConverter.ToUInt32(msg, 4);
            int requested = BitConverter.ToInt32(msg, 8);
            string user = LoginString(msg, 40);
            string db = LoginString(msg, 68);
            if (string.IsNullOrEmpty(db)) db = "master";

            var w = new TokenWriter();
            string file = Catalog.FilePath(_dataDir, db);
            if (file == null)
            {
                w.Error(4060, 11, $"Cannot open database \"{db}\" requested by the login. The login failed.");
                w.Error(18456, 14, $"Login failed for user '{user}'.");
                w.Done(0xFD, DoneError, 0, 0);
                Send(w);
                return false;
            }
            _loginDb = Catalog.DbName(file);
            _runner = new SqlRunner(_dataDir);
            _runner.Open(_loginDb);
            if (requested >= 512 && requested <= 32767) _packetSize = requested;

            w.EnvChange(1, _runner.Database, "master");
            w.EnvChangeBytes(7, TokenWriter.Collation);
            int[] v = Catalog.ProductVersion(_dataDir);
            w.LoginAck(tdsVersion, v);
            w.EnvChange(4, _packetSize.ToString(), _packetSize.ToString());
            w.Done(0xFD, 0, 0, 0);
            Send(w);
            return true;
        }

        private static string LoginString(byte[] msg, int at)
        {
            int offset = BitConverter.ToUInt16(msg, at), chars = BitConverter.ToUInt16(msg, at + 2);
            return Encoding.Unicode.GetString(msg, offset, chars * 2);
        }

        // SQL_BATCH: text after ALL_HEADERS. RPC: sp_executesql with its parameters.
        private TokenWriter Execute(byte[] msg, bool rpc)
        {
            var w = new TokenWriter();
            byte inProc = rpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                int pos = BitConverter.ToInt32(msg, 0);
                string sql;
                var parameters = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (rpc) sql = RpcReader.Read(msg, pos, parameters);
                else sql = Encoding.Unicode.GetString(msg, pos, msg.Length - pos);
                _runner.ExecuteBatch(sql, parameters, r => w.Result(r, inProc));
                if (rpc) { w.ReturnStatus(0); w.Done(0xFE, 0, 0, 0); }
                else w.Done(0xFD, 0, 0, 0);
            }
            catch (StubSqlException ex)
            {
                w.Error(ex.Number, 16, ex.Message);
                w.Done(rpc ? (byte)0xFE : (byte)0xFD, DoneError, 0, 0);
            }
            catch (Exception ex)
            {
                // SQLite's message is "SQL logic error\r\nno such table: x": keep the last line.
                string message = ex.Message.Split('\n').Last().Trim();
                if (message.StartsWith("no such table: ")) w.Error(208, 16, $"Invalid object name '{message.Substring(15)}'.");
                else w.Error(50000, 16, message);
                w.Done(rpc ? (byte)0xFE : (byte)0xFD, DoneError, 0, 0);
            }
            return w;
        }
    }

    internal sealed class StubSqlException : Exception
    {
        public int Number { get; }
        public StubSqlException(int number, string message) : base(message) { Number = number; }
    }

    /// <summary>Reads an RPC request (sp_executesql) into its statement text and parameters.</summary>
    internal static class RpcReader
    {
        public static string Read(byte[] m, int pos, Dictionary<string, object> parameters)
        {
            int nameLen = BitConverter.ToUInt16(m, pos); pos += 2;
            string proc;
            if (nameLen == 0xFFFF)
            {
                int id = BitConverter.ToUInt16(m, pos); pos += 2;
                proc = id == 10 ? "sp_executesql" : "proc#" + id;
            }
            else
            {
                proc = Encoding.Unicode.GetString(m, pos, nameLen * 2); pos += nameLen * 2;
            }
            if (!proc.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new StubSqlException(2812, $"Could not find stored procedure '{proc}'.");
            pos += 2; // option flags
            string sql = null;
            int index = 0;
            while (pos < m.Length)
            {
                int n = m[pos++];
                string name = Encoding.Unicode.GetString(m, pos, n * 2); pos += n * 2;
                pos++; // status flags
                object value = ReadValue(m, ref pos);
                if (index == 0) sql = (string)value;
                else if (index > 1) parameters[name.TrimStart('@')] = value;
                index++;
            }
            return sql;
        }

        private static object ReadValue(byte[] m, ref int pos)
        {
            byte type = m[pos++];
            switch (type)
            {
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: // INTN BITN FLTN DATETIMN GUID
                    {
                        pos++; // max length
                        int len = m[pos++];
                        int at = pos; pos += len;
                        if (len == 0) return DBNull.Value;
                        switch (type)
                        {
                            case 0x26: return len == 1 ? m[at] : len == 2 ? BitConverter.ToInt16(m, at) : len == 4 ? BitConverter.ToInt32(m, at) : (object)BitConverter.ToInt64(m, at);
                            case 0x68: return m[at] != 0;
                            case 0x6D: return len == 4 ? BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
                            case 0x24: { var g = new byte[16]; Buffer.BlockCopy(m, at, g, 0, 16); return new Guid(g); }
                            default: return TokenWriter.FromTdsDateTime(m, at, len);
                        }
                    }
                case 0x6A: case 0x6C: // DECIMALN NUMERICN
                    {
                        pos += 2; // max length, precision
                        int scale = m[pos++];
                        int len = m[pos++];
                        int at = pos; pos += len;
                        if (len == 0) return DBNull.Value;
                        var mag = new int[4];
                        for (int i = 0; i < 4 && 1 + i * 4 < len; i++) mag[i] = BitConverter.ToInt32(m, at + 1 + i * 4);
                        return new decimal(mag[0], mag[1], mag[2], m[at] == 0, (byte)scale);
                    }
                case 0xE7: case 0xEF: // NVARCHAR NCHAR
                    {
                        int max = BitConverter.ToUInt16(m, pos); pos += 2 + 5; // + collation
                        if (max != 0xFFFF)
                        {
                            int len = BitConverter.ToUInt16(m, pos); pos += 2;
                            if (len == 0xFFFF) return DBNull.Value;
                            string s = Encoding.Unicode.GetString(m, pos, len); pos += len;
                            return s;
                        }
                        ulong total = BitConverter.ToUInt64(m, pos); pos += 8;
                        if (total == ulong.MaxValue) return DBNull.Value;
                        var sb = new MemoryStream();
                        while (true)
                        {
                            int chunk = BitConverter.ToInt32(m, pos); pos += 4;
                            if (chunk == 0) break;
                            sb.Write(m, pos, chunk); pos += chunk;
                        }
                        return Encoding.Unicode.GetString(sb.ToArray());
                    }
                case 0x63: // NTEXT (SqlClient sends statements over 4000 characters so)
                    {
                        pos += 4 + 5; // max length, collation
                        int len = BitConverter.ToInt32(m, pos); pos += 4;
                        if (len < 0) return DBNull.Value;
                        string s = Encoding.Unicode.GetString(m, pos, len); pos += len;
                        return s;
                    }
                default:
                    throw new StubSqlException(8016, $"Parameter type 0x{type:X2} is not supported by this stand-in.");
            }
        }
    }
}
