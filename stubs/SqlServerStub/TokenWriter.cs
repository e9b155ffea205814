// Stand-in for Microsoft SQL Server: writes the TDS token stream (LOGINACK, ENVCHANGE, COLMETADATA,
// ROW, DONE, ERROR) that SqlClient reads back from the server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStub
{
    /// <summary>One statement's outcome: a result set (Names/Types/Rows) or a count of rows changed.</summary>
    internal sealed class Result
    {
        public string[] Names;
        public Type[] Types;      // string, int, long, bool, double, decimal, DateTime
        public List<object[]> Rows; // null when the statement returns no result set
        public int RecordsAffected = -1;
        public ushort CurCmd;     // 0xC1 SELECT, 0xC3 INSERT, 0xC4 DELETE, 0xC5 UPDATE
    }

    internal sealed class TokenWriter
    {
        // SQL_Latin1_General_CP1_CI_AS: LCID 1033, case-insensitive, sort id 52.
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        private readonly MemoryStream _ms = new MemoryStream();

        public byte[] ToArray() => _ms.ToArray();
        public void Byte(int b) => _ms.WriteByte((byte)b);
        public void Bytes(byte[] b) => _ms.Write(b, 0, b.Length);
        public void UShort(int v) { Byte(v); Byte(v >> 8); }
        public void UShortBE(int v) { Byte(v >> 8); Byte(v); }
        public void Int(int v) => Bytes(BitConverter.GetBytes(v));
        public void Long(long v) => Bytes(BitConverter.GetBytes(v));
        private void BVarChar(string s) { s = s ?? ""; Byte(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        private void UsVarChar(string s) { UShort(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UShort(3 + 2 * (newValue.Length + oldValue.Length));
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        public void EnvChangeBytes(int type, byte[] newValue)
        {
            Byte(0xE3);
            UShort(3 + newValue.Length);
            Byte(type);
            Byte(newValue.Length);
            Bytes(newValue);
            Byte(0);
        }

        public void LoginAck(uint tdsVersion, int[] version)
        {
            const string prog = "Microsoft SQL Server";
            Byte(0xAD);
            UShort(1 + 4 + 1 + prog.Length * 2 + 4);
            Byte(1); // SQL_TSQL
            Byte((int)(tdsVersion >> 24)); Byte((int)(tdsVersion >> 16)); Byte((int)(tdsVersion >> 8)); Byte((int)tdsVersion);
            BVarChar(prog);
            Byte(version[0]); Byte(version[1]); Byte(version[2] >> 8); Byte(version[2]);
        }

        public void Error(int number, int severity, string message)
        {
            const string server = "SqlServerStub";
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4);
            Int(number);
            Byte(1); // state
            Byte(severity);
            UsVarChar(message);
            BVarChar(server);
            BVarChar("");
            Int(1); // line
        }

        public void Done(byte token, ushort status, ushort curCmd, long count)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(count);
        }

        public void ReturnStatus(int value) { Byte(0x79); Int(value); }

        /// <summary>A statement's tokens, ended by a DONE (batch) or DONEINPROC (RPC) with DONE_MORE.</summary>
        public void Result(Result r, byte doneToken)
        {
            if (r.Rows == null)
            {
                ushort status = r.RecordsAffected >= 0 ? (ushort)(TdsSession.DoneMore | TdsSession.DoneCount) : TdsSession.DoneMore;
                Done(doneToken, status, r.CurCmd, Math.Max(0, r.RecordsAffected));
                return;
            }
            int n = r.Names.Length;
            var isMax = new bool[n];
            var scale = new byte[n];
            for (int c = 0; c < n; c++)
                foreach (object[] row in r.Rows)
                {
                    if (row[c] is string s && s.Length > 4000) isMax[c] = true;
                    if (row[c] is decimal d) scale[c] = Math.Max(scale[c], (byte)((decimal.GetBits(d)[3] >> 16) & 0xFF));
                }

            Byte(0x81);
            UShort(n);
            for (int c = 0; c < n; c++)
            {
                Int(0);     // user type
                UShort(1);  // nullable
                Type t = r.Types[c];
                if (t == typeof(int)) { Byte(0x26); Byte(4); }
                else if (t == typeof(long)) { Byte(0x26); Byte(8); }
                else if (t == typeof(bool)) { Byte(0x68); Byte(1); }
                else if (t == typeof(double)) { Byte(0x6D); Byte(8); }
                else if (t == typeof(DateTime)) { Byte(0x6F); Byte(8); }
                else if (t == typeof(decimal)) { Byte(0x6A); Byte(17); Byte(38); Byte(scale[c]); }
                else { Byte(0xE7); UShort(isMax[c] ? 0xFFFF : 8000); Bytes(Collation); }
                BVarChar(r.Names[c]);
            }

            foreach (object[] row in r.Rows)
            {
                Byte(0xD1);
                for (int c = 0; c < n; c++) Value(r.Types[c], row[c], isMax[c], scale[c]);
            }
            Done(doneToken, (ushort)(TdsSession.DoneMore | TdsSession.DoneCount), 0xC1, r.Rows.Count);
        }

        private void Value(Type t, object v, bool isMax, byte scale)
        {
            bool isNull = v == null || v is DBNull;
            if (t == typeof(string))
            {
                if (!isMax)
                {
                    if (isNull) { UShort(0xFFFF); return; }
                    byte[] b = Encoding.Unicode.GetBytes((string)v);
                    UShort(b.Length);
                    Bytes(b);
                    return;
                }
                if (isNull) { Long(-1); return; }
                byte[] data = Encoding.Unicode.GetBytes((string)v);
                Long(data.Length);
                if (data.Length > 0) { Int(data.Length); Bytes(data); }
                Int(0);
                return;
            }
            if (isNull) { Byte(0); return; }
            if (t == typeof(int)) { Byte(4); Int((int)v); }
            else if (t == typeof(long)) { Byte(8); Long((long)v); }
            else if (t == typeof(bool)) { Byte(1); Byte((bool)v ? 1 : 0); }
            else if (t == typeof(double)) { Byte(8); Bytes(BitConverter.GetBytes((double)v)); }
            else if (t == typeof(DateTime))
            {
                DateTime d = (DateTime)v;
                int days = (d.Date - Epoch).Days;
                long ticks = (long)Math.Round(d.TimeOfDay.Ticks / 10000m * 0.3m);
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                Byte(8); Int(days); Int((int)ticks);
            }
            else
            {
                decimal d = Math.Round((decimal)v, scale);
                int[] bits = decimal.GetBits(d);
                int cur = (bits[3] >> 16) & 0xFF;
                var mag = new BigInteger((uint)bits[0]) + (new BigInteger((uint)bits[1]) << 32) + (new BigInteger((uint)bits[2]) << 64);
                mag *= BigInteger.Pow(10, scale - cur);
                byte[] raw = mag.ToByteArray();
                Byte(17);
                Byte(d < 0 ? 0 : 1);
                var b = new byte[16];
                Buffer.BlockCopy(raw, 0, b, 0, Math.Min(16, raw.Length));
                Bytes(b);
            }
        }

        public static DateTime FromTdsDateTime(byte[] m, int at, int len)
        {
            if (len == 4) return Epoch.AddDays(BitConverter.ToUInt16(m, at)).AddMinutes(BitConverter.ToUInt16(m, at + 2));
            return Epoch.AddDays(BitConverter.ToInt32(m, at)).AddTicks((long)Math.Round(BitConverter.ToUInt32(m, at + 4) * 10000m / 0.3m));
        }
    }
}
