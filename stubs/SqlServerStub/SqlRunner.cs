// Stand-in for Microsoft SQL Server: runs a T-SQL batch on the SQLite file of the session's database.
// Only the T-SQL that the project's own queries use is rewritten:
//   statements split at keywords as well as ';'; db.dbo.table / db..table -> attached file db.table;
//   dbo.x and [x] -> x; sys.databases, master..sysdatabases -> a table built from the data folder;
//   #temp tables -> SQLite TEMP tables; N'..' -> '..'; ISNULL( -> IFNULL(; 'a' + x -> 'a' || x;
//   SELECT TOP n -> LIMIT n; sysname -> nvarchar(128); INSERT t -> INSERT INTO t;
//   INSERT t EXEC proc; EXEC sp_executesql; EXEC master.dbo.xp_msver; IF cond stmt [ELSE stmt];
//   CREATE DATABASE x (new file <data>/x.db);
//   functions SERVERPROPERTY, OBJECT_ID, GETDATE, DATEDIFF(day, a, b).
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace SqlServerStub
{
    internal sealed class SqlRunner : IDisposable
    {
        private static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "SELECT", "INSERT", "UPDATE", "DELETE", "CREATE", "DROP", "EXEC", "EXECUTE", "IF", "DECLARE", "SET", "USE", "ALTER", "TRUNCATE" };

        private readonly string _dataDir;
        private readonly HashSet<string> _attached = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private SQLiteConnection _conn;
        private string _file;

        public string Database { get; private set; }

        public SqlRunner(string dataDir) { _dataDir = dataDir; }

        public void Dispose() => _conn?.Dispose();

        /// <summary>(Re)opens the session on db's file; temp tables and attachments are dropped.</summary>
        public void Open(string db)
        {
            _conn?.Dispose();
            _attached.Clear();
            _file = Catalog.FilePath(_dataDir, db);
            Database = Catalog.DbName(_file);
            _conn = new SQLiteConnection("Data Source=" + _file + ";Default Timeout=30");
            _conn.Open();
            Bind("SERVERPROPERTY", 1, a => a[0] is DBNull ? DBNull.Value : Catalog.ServerProperty(_dataDir, a[0].ToString()));
            Bind("OBJECT_ID", -1, ObjectId);
            Bind("GETDATE", 0, a => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
            Bind("DATEDIFF", 3, DateDiff);
        }

        private void Bind(string name, int args, Func<object[], object> f)
            => _conn.BindFunction(new SQLiteFunctionAttribute(name, args, FunctionType.Scalar), new Fn(f));

        private sealed class Fn : SQLiteFunction
        {
            private readonly Func<object[], object> _f;
            public Fn(Func<object[], object> f) { _f = f; }
            public override object Invoke(object[] args) => _f(args);
        }

        public void ExecuteBatch(string sql, Dictionary<string, object> parameters, Action<Result> sink)
        {
            foreach (List<Tok> s in Split(Tokenize(sql))) ExecuteStatement(s, parameters, sink);
        }

        private void ExecuteStatement(List<Tok> s, Dictionary<string, object> p, Action<Result> sink)
        {
            if (s[0].Is("IF")) RunIf(s, p, sink);
            else if (s[0].Is("EXEC") || s[0].Is("EXECUTE")) RunExec(s, 1, p, sink);
            else if (s[0].Is("INSERT") && s.Any(t => t.Is("EXEC") || t.Is("EXECUTE"))) RunInsertExec(s, p, sink);
            else if (s[0].Is("CREATE") && s.Count == 3 && s[1].Is("DATABASE")) CreateDatabase(s[2].Text, sink);
            else RunSql(s, p, sink);
        }

        #region statements

        private void RunSql(List<Tok> s, Dictionary<string, object> p, Action<Result> sink)
        {
            var used = new HashSet<string>();
            string text = Rewrite(s, used);
            var r = new Result();
            using (var cmd = new SQLiteCommand(text, _conn))
            {
                foreach (string name in used)
                {
                    object v;
                    if (!p.TryGetValue(name, out v)) throw new StubSqlException(137, $"Must declare the scalar variable \"@{name}\".");
                    cmd.Parameters.AddWithValue("@" + name, ToSqlite(v));
                }
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.FieldCount > 0) ReadRows(reader, r);
                    else
                    {
                        reader.Close();
                        string verb = s[0].Text.ToUpperInvariant();
                        r.CurCmd = verb == "INSERT" ? (ushort)0xC3 : verb == "DELETE" ? (ushort)0xC4 : verb == "UPDATE" ? (ushort)0xC5 : (ushort)0;
                        if (r.CurCmd != 0) r.RecordsAffected = reader.RecordsAffected;
                    }
                }
            }
            sink(r);
        }

        // IF cond stmt [ELSE stmt]: cond is run as SELECT CASE WHEN cond THEN 1 ELSE 0 END.
        private void RunIf(List<Tok> s, Dictionary<string, object> p, Action<Result> sink)
        {
            int depth = 0, k = 1;
            for (; k < s.Count; k++)
            {
                depth += s[k].Depth();
                if (depth == 0 && k > 1 && s[k].Kind == TK.Word && StatementStarts.Contains(s[k].Text) && !s[k - 1].Is("(")) break;
            }
            var used = new HashSet<string>();
            var probe = new List<Tok> { new Tok(TK.Word, "SELECT"), new Tok(TK.Word, "CASE"), new Tok(TK.Word, "WHEN") };
            probe.AddRange(s.GetRange(1, k - 1));
            probe.AddRange(Tokenize("THEN 1 ELSE 0 END"));
            bool cond = false;
            RunSql(probe, p, r => cond = r.Rows != null && r.Rows.Count > 0 && Convert.ToInt64(r.Rows[0][0]) == 1);

            List<Tok> rest = s.GetRange(k, s.Count - k);
            int e = -1, cases = 0;
            depth = 0;
            for (int i = 0; i < rest.Count && e < 0; i++)
            {
                depth += rest[i].Depth();
                if (rest[i].Is("CASE")) cases++;
                else if (rest[i].Is("END") && cases > 0) cases--;
                else if (depth == 0 && cases == 0 && rest[i].Is("ELSE")) e = i;
            }
            List<List<Tok>> a = Split(e < 0 ? rest : rest.GetRange(0, e));
            List<List<Tok>> b = e < 0 ? new List<List<Tok>>() : Split(rest.GetRange(e + 1, rest.Count - e - 1));
            if (cond && a.Count > 0) ExecuteStatement(a[0], p, sink);
            if (!cond && b.Count > 0) ExecuteStatement(b[0], p, sink);
            foreach (List<Tok> after in (e < 0 ? a : b).Skip(1)) ExecuteStatement(after, p, sink);
        }

        private void RunExec(List<Tok> s, int at, Dictionary<string, object> p, Action<Result> sink)
        {
            int i = at;
            List<Tok> parts = NameParts(s, ref i);
            string proc = parts.Count > 0 ? parts[parts.Count - 1].Text : "";
            i++;
            if (string.Equals(proc, "xp_msver", StringComparison.OrdinalIgnoreCase))
            {
                var r = new Result
                {
                    Names = new[] { "Index", "Name", "Internal_Value", "Character_Value" },
                    Types = new[] { typeof(int), typeof(string), typeof(int), typeof(string) },
                    Rows = new List<object[]>(),
                };
                foreach (var prop in Catalog.ServerProperties(_dataDir))
                    r.Rows.Add(new object[] { r.Rows.Count + 1, prop.Key, DBNull.Value, (object)prop.Value ?? DBNull.Value });
                sink(r);
                return;
            }
            if (!string.Equals(proc, "sp_executesql", StringComparison.OrdinalIgnoreCase))
                throw new StubSqlException(2812, $"Could not find stored procedure '{proc}'.");

            // sp_executesql N'stmt' [, N'@a type, ...' [, @a = value ...]]
            var args = new List<List<Tok>> { new List<Tok>() };
            for (int depth = 0; i < s.Count; i++)
            {
                depth += s[i].Depth();
                if (depth == 0 && s[i].Is(",")) args.Add(new List<Tok>());
                else args[args.Count - 1].Add(s[i]);
            }
            var inner = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (List<Tok> arg in args.Skip(2))
            {
                if (arg.Count != 3 || arg[0].Kind != TK.Param || !arg[1].Is("=")) continue;
                Tok v = arg[2];
                object value;
                if (v.Kind == TK.Param) value = p.TryGetValue(v.Text.Substring(1), out value) ? value : DBNull.Value;
                else if (v.Kind == TK.Str) value = v.Text;
                else if (v.Kind == TK.Num) value = v.Text.Contains(".") ? (object)double.Parse(v.Text, CultureInfo.InvariantCulture) : long.Parse(v.Text);
                else value = DBNull.Value;
                inner[arg[0].Text.Substring(1)] = value;
            }
            if (args[0].Count != 1 || args[0][0].Kind != TK.Str) throw new StubSqlException(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
            ExecuteBatch(args[0][0].Text, inner, sink);
        }

        // INSERT [INTO] target [(cols)] EXEC proc: the proc's last result set goes into target.
        private void RunInsertExec(List<Tok> s, Dictionary<string, object> p, Action<Result> sink)
        {
            int e = s.FindIndex(t => t.Is("EXEC") || t.Is("EXECUTE"));
            Result source = null;
            RunExec(s, e + 1, p, r => { if (r.Rows != null) source = r; });
            int from = s[1].Is("INTO") ? 2 : 1;
            string target = Rewrite(s.GetRange(from, e - from), new HashSet<string>());
            int count = 0;
            foreach (object[] row in source?.Rows ?? new List<object[]>())
                using (var cmd = new SQLiteCommand($"INSERT INTO {target} VALUES ({string.Join(",", row.Select((v, i) => "@p" + i))})", _conn))
                {
                    for (int i = 0; i < row.Length; i++) cmd.Parameters.AddWithValue("@p" + i, ToSqlite(row[i]));
                    count += cmd.ExecuteNonQuery();
                }
            sink(new Result { RecordsAffected = count, CurCmd = 0xC3 });
        }

        private void CreateDatabase(string name, Action<Result> sink)
        {
            if (Catalog.FilePath(_dataDir, name) != null) throw new StubSqlException(1801, $"Database '{name}' already exists. Choose a different database name.");
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new StubSqlException(15151, $"Invalid database name '{name}'.");
            SQLiteConnection.CreateFile(Path.Combine(_dataDir, name + ".db"));
            sink(new Result());
        }

        #endregion

        #region rewriting

        private string Rewrite(List<Tok> s, HashSet<string> usedParams)
        {
            var sb = new StringBuilder();
            string limit = null;
            for (int i = 0; i < s.Count; i++)
            {
                Tok t = s[i];
                Tok prev = i > 0 ? s[i - 1] : null, next = i + 1 < s.Count ? s[i + 1] : null;
                string o = t.Text;
                switch (t.Kind)
                {
                    case TK.Str: o = "'" + t.Text.Replace("'", "''") + "'"; break;
                    case TK.Param: o = "@" + t.Text.Substring(1).ToLowerInvariant(); usedParams.Add(t.Text.Substring(1).ToLowerInvariant()); break;
                    case TK.Temp: o = Q(t.Text); break;
                    case TK.Punct: if (t.Text == "+" && (prev?.Kind == TK.Str || next?.Kind == TK.Str)) o = "||"; break;
                    case TK.Quoted:
                    case TK.Word:
                        int j = i;
                        List<Tok> parts = NameParts(s, ref j);
                        if (parts.Count > 1) { o = ResolveName(parts); i = j; break; }
                        if (t.Kind == TK.Quoted) { o = Q(t.Text); break; }
                        if (t.Is("ISNULL") && next != null && next.Is("(")) o = "IFNULL";
                        else if (t.Is("sysname")) o = "nvarchar(128)";
                        else if (t.Is("sysdatabases")) o = SysDatabases();
                        else if (t.Is("INSERT") && next != null && !next.Is("INTO")) o = "INSERT INTO";
                        else if (t.Is("CREATE") && next != null && next.Is("TABLE") && i + 2 < s.Count && s[i + 2].Kind == TK.Temp) o = "CREATE TEMP";
                        else if (t.Is("DATEDIFF") && next != null && next.Is("(") && i + 2 < s.Count && s[i + 2].Kind == TK.Word)
                        {
                            o = "DATEDIFF('" + s[i + 2].Text + "'";
                            i += 2;
                        }
                        else if (t.Is("TOP") && prev != null && (prev.Is("SELECT") || prev.Is("DISTINCT")))
                        {
                            bool paren = next != null && next.Is("(");
                            limit = s[i + (paren ? 2 : 1)].Text;
                            i += paren ? 3 : 1;
                            continue;
                        }
                        break;
                }
                sb.Append(o).Append(' ');
            }
            if (limit != null) sb.Append("LIMIT ").Append(limit);
            return sb.ToString();
        }

        /// <summary>The dotted name starting at s[i] (a..b gives an empty middle part); i ends on its last token.</summary>
        private static List<Tok> NameParts(List<Tok> s, ref int i)
        {
            var parts = new List<Tok>();
            if (i >= s.Count || (s[i].Kind != TK.Word && s[i].Kind != TK.Quoted)) return parts;
            parts.Add(s[i]);
            while (i + 2 < s.Count && s[i + 1].Is("."))
            {
                if (s[i + 2].Is(".")) { parts.Add(new Tok(TK.Quoted, "")); i++; }
                else if (s[i + 2].Kind == TK.Word || s[i + 2].Kind == TK.Quoted) { parts.Add(s[i + 2]); i += 2; }
                else break;
            }
            return parts;
        }

        private string ResolveName(List<Tok> parts)
        {
            string first = parts[0].Text, obj = parts[parts.Count - 1].Text, schema = parts[parts.Count - 2].Text;
            if (IsSysDatabases(schema, obj)) return SysDatabases();
            if (parts.Count == 2)
                return string.Equals(first, "dbo", StringComparison.OrdinalIgnoreCase) ? Q(obj) : Q(first) + "." + Q(obj);
            string db = parts[parts.Count - 3].Text;
            if (string.Equals(db, Database, StringComparison.OrdinalIgnoreCase)) return Q(obj);
            return Q(Attach(db)) + "." + Q(obj);
        }

        private static bool IsSysDatabases(string schema, string obj)
            => string.Equals(obj, "sysdatabases", StringComparison.OrdinalIgnoreCase)
               || (string.Equals(schema, "sys", StringComparison.OrdinalIgnoreCase) && string.Equals(obj, "databases", StringComparison.OrdinalIgnoreCase));

        private string Attach(string db)
        {
            string file = Catalog.FilePath(_dataDir, db)
                ?? throw new StubSqlException(911, $"Database '{db}' does not exist. Make sure that the name is entered correctly.");
            string alias = Catalog.DbName(file);
            if (_attached.Add(alias))
                using (var cmd = new SQLiteCommand($"ATTACH DATABASE '{file.Replace("'", "''")}' AS {Q(alias)}", _conn)) cmd.ExecuteNonQuery();
            return alias;
        }

        /// <summary>Fills the session's temp table sys_databases from the data folder's files.</summary>
        private string SysDatabases()
        {
            using (var cmd = new SQLiteCommand(
                "CREATE TEMP TABLE IF NOT EXISTS sys_databases(name NVARCHAR(128) COLLATE NOCASE, database_id INT, dbid INT, create_date DATETIME, crdate DATETIME);" +
                "DELETE FROM temp.sys_databases;", _conn)) cmd.ExecuteNonQuery();
            foreach (var d in Catalog.Databases(_dataDir))
                using (var cmd = new SQLiteCommand("INSERT INTO temp.sys_databases VALUES (@n, @id, @id, @c, @c)", _conn))
                {
                    cmd.Parameters.AddWithValue("@n", d.Item1);
                    cmd.Parameters.AddWithValue("@id", d.Item2);
                    cmd.Parameters.AddWithValue("@c", ToSqlite(d.Item3));
                    cmd.ExecuteNonQuery();
                }
            return "temp.sys_databases";
        }

        private static string Q(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        #endregion

        #region functions and values

        // OBJECT_ID('[db.][schema.]name' [, 'U'|'V']): rowid in that file's sqlite_master, or NULL.
        private object ObjectId(object[] a)
        {
            if (a.Length == 0 || a[0] is DBNull) return DBNull.Value;
            string[] parts = a[0].ToString().Split('.').Select(x => x.Trim().TrimStart('[').TrimEnd(']')).ToArray();
            string obj = parts[parts.Length - 1], schema = parts.Length > 1 ? parts[parts.Length - 2] : "";
            if (IsSysDatabases(schema, obj)) return -1L;
            string file = parts.Length > 2 ? Catalog.FilePath(_dataDir, parts[parts.Length - 3]) : _file;
            if (file == null) return DBNull.Value;
            string type = a.Length > 1 && !(a[1] is DBNull) ? a[1].ToString().Trim().ToUpperInvariant() : "";
            string kinds = type == "U" ? "'table'" : type == "V" ? "'view'" : "'table','view'";
            using (var conn = new SQLiteConnection("Data Source=" + file + ";Read Only=True"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand($"SELECT rowid FROM sqlite_master WHERE type IN ({kinds}) AND name = @n COLLATE NOCASE", conn))
                {
                    cmd.Parameters.AddWithValue("@n", obj);
                    return cmd.ExecuteScalar() ?? DBNull.Value;
                }
            }
        }

        // DATEDIFF(day, a, b): day boundaries crossed from a to b.
        private static object DateDiff(object[] a)
        {
            string unit = a[0].ToString().ToLowerInvariant();
            if (unit != "day" && unit != "dd" && unit != "d") throw new StubSqlException(155, $"'{unit}' is not a recognized datediff option in this stand-in.");
            if (a[1] is DBNull || a[2] is DBNull) return DBNull.Value;
            return (long)(ToDate(a[2]).Date - ToDate(a[1]).Date).TotalDays;
        }

        private static DateTime ToDate(object v)
            => v is DateTime d ? d : DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture);

        private static object ToSqlite(object v)
        {
            switch (v)
            {
                case DateTime d: return d.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture);
                case bool b: return b ? 1L : 0L;
                case decimal m: return m == decimal.Truncate(m) && Math.Abs(m) < long.MaxValue ? (object)(long)m : (double)m;
                case Guid g: return g.ToString();
                default: return v;
            }
        }

        private static void ReadRows(SQLiteDataReader reader, Result r)
        {
            int n = reader.FieldCount;
            r.Names = new string[n];
            r.Types = new Type[n];
            r.Rows = new List<object[]>();
            r.CurCmd = 0xC1;
            var declared = new string[n];
            for (int c = 0; c < n; c++)
            {
                r.Names[c] = reader.GetName(c);
                try { declared[c] = (reader.GetDataTypeName(c) ?? "").ToUpperInvariant(); } catch (Exception) { declared[c] = ""; }
            }
            while (reader.Read())
            {
                var row = new object[n];
                for (int c = 0; c < n; c++) row[c] = reader.GetValue(c);
                r.Rows.Add(row);
            }
            for (int c = 0; c < n; c++)
            {
                object sample = r.Rows.Select(x => x[c]).FirstOrDefault(v => !(v is DBNull));
                Type t = TypeOf(declared[c], sample);
                if (t == typeof(int) && r.Rows.Any(x => x[c] is long l && (l > int.MaxValue || l < int.MinValue))) t = typeof(long);
                r.Types[c] = t;
                foreach (object[] row in r.Rows)
                    if (!(row[c] is DBNull))
                        row[c] = t == typeof(string) ? Convert.ToString(row[c], CultureInfo.InvariantCulture)
                               : t == typeof(DateTime) ? ToDate(row[c])
                               : Convert.ChangeType(row[c], t, CultureInfo.InvariantCulture);
            }
        }

        // The declared column type (SQL Server type names) decides; an expression's value type otherwise.
        private static Type TypeOf(string declared, object sample)
        {
            if (declared.Contains("BIGINT")) return typeof(long);
            if (declared.Contains("INT")) return typeof(int);
            if (declared.Contains("BIT") || declared.Contains("BOOL")) return typeof(bool);
            if (declared.Contains("DATE") || declared.Contains("TIME")) return typeof(DateTime);
            if (declared.Contains("DEC") || declared.Contains("NUMERIC") || declared.Contains("MONEY")) return typeof(decimal);
            if (declared.Contains("FLOA") || declared.Contains("REAL") || declared.Contains("DOUB")) return typeof(double);
            if (declared.Length > 0 || sample == null) return typeof(string);
            switch (sample)
            {
                case long _: case int _: case short _: case byte _: return typeof(int);
                case bool _: return typeof(bool);
                case double _: case float _: return typeof(double);
                case decimal _: return typeof(decimal);
                case DateTime _: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        #endregion

        #region tokens

        internal enum TK { Word, Quoted, Str, Num, Param, Temp, Punct }

        internal sealed class Tok
        {
            public readonly TK Kind;
            public readonly string Text;
            public Tok(TK kind, string text) { Kind = kind; Text = text; }
            public bool Is(string w) => (Kind == TK.Word || Kind == TK.Punct) && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
            public int Depth() => Kind != TK.Punct ? 0 : Text == "(" ? 1 : Text == ")" ? -1 : 0;
        }

        private static List<Tok> Tokenize(string sql)
        {
            var list = new List<Tok>();
            int i = 0, n = sql.Length;
            while (i < n)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && sql[i + 1] == '-') { while (i < n && sql[i] != '\n') i++; continue; }
                if (c == '/' && i + 1 < n && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? n : end + 2;
                    continue;
                }
                if ((c == 'N' || c == 'n') && i + 1 < n && sql[i + 1] == '\'') { i++; c = '\''; }
                if (c == '\'' || c == '[' || c == '"')
                {
                    char close = c == '[' ? ']' : c;
                    var sb = new StringBuilder();
                    i++;
                    while (i < n)
                    {
                        if (sql[i] == close)
                        {
                            if (i + 1 < n && sql[i + 1] == close) { sb.Append(close); i += 2; continue; }
                            i++;
                            break;
                        }
                        sb.Append(sql[i++]);
                    }
                    list.Add(new Tok(c == '\'' ? TK.Str : TK.Quoted, sb.ToString()));
                    continue;
                }
                if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
                {
                    int start = i++;
                    while (i < n && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '$' || sql[i] == '@' || sql[i] == '#')) i++;
                    list.Add(new Tok(c == '@' ? TK.Param : c == '#' ? TK.Temp : TK.Word, sql.Substring(start, i - start)));
                    continue;
                }
                if (char.IsDigit(c))
                {
                    int start = i;
                    while (i < n && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    list.Add(new Tok(TK.Num, sql.Substring(start, i - start)));
                    continue;
                }
                string two = i + 1 < n ? sql.Substring(i, 2) : "";
                if (two == "<>" || two == "<=" || two == ">=" || two == "!=" || two == "||") { list.Add(new Tok(TK.Punct, two)); i += 2; continue; }
                list.Add(new Tok(TK.Punct, c.ToString()));
                i++;
            }
            return list;
        }

        /// <summary>Splits a batch into statements at ';' and at statement keywords (T-SQL needs no ';').</summary>
        private static List<List<Tok>> Split(List<Tok> tokens)
        {
            var result = new List<List<Tok>>();
            var cur = new List<Tok>();
            int depth = 0;
            foreach (Tok t in tokens)
            {
                if (depth == 0 && t.Is(";"))
                {
                    if (cur.Count > 0) result.Add(cur);
                    cur = new List<Tok>();
                    continue;
                }
                if (depth == 0 && cur.Count > 0 && t.Kind == TK.Word && StatementStarts.Contains(t.Text) && !Continues(cur, t))
                {
                    result.Add(cur);
                    cur = new List<Tok>();
                }
                depth += t.Depth();
                cur.Add(t);
            }
            if (cur.Count > 0) result.Add(cur);
            return result;
        }

        private static bool Continues(List<Tok> cur, Tok t)
        {
            Tok first = cur[0], prev = cur[cur.Count - 1];
            if (first.Is("IF")) return true;
            if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS") || prev.Is("(")) return true;
            if (first.Is("INSERT") && (t.Is("SELECT") || t.Is("EXEC") || t.Is("EXECUTE"))
                && !cur.Any(x => x.Is("SELECT") || x.Is("EXEC") || x.Is("EXECUTE") || x.Is("VALUES"))) return true;
            if (first.Is("UPDATE") && t.Is("SET")) return true;
            if ((first.Is("DROP") || first.Is("CREATE")) && t.Is("IF")) return true;
            return false;
        }

        #endregion
    }
}
