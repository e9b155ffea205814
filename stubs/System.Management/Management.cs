// Stand-in for the framework's System.Management (WMI), which Mono leaves unimplemented.
// Answers WQL queries and object paths from JSON files: the objects of WMI class C in namespace N
// are a JSON array of {property: value} in <WMI_DATA_DIR>/<n>/C.json, where <n> is N lower-cased
// with '\' turned into '_' (root\cimv2 -> root_cimv2). WMI_DATA_DIR defaults to <program folder>/wmi.
// A missing file is a class with no objects.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(WmiData.Query(WmiData.DefaultNamespace, _query));
        }
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>
    {
        private readonly List<ManagementBaseObject> _items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items)
        {
            _items = items;
        }

        public IEnumerator<ManagementBaseObject> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagementBaseObject
    {
        internal List<PropertyData> Props = new List<PropertyData>();

        public PropertyDataCollection Properties => new PropertyDataCollection(Props);

        public object this[string propertyName]
        {
            get
            {
                var p = Props.FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase));
                if (p == null)
                {
                    throw new ArgumentException("Not found", propertyName);
                }
                return p.Value;
            }
        }
    }

    /// <summary>A WMI object; new ManagementObject("Class.Key='value'") is bound by Get().</summary>
    public class ManagementObject : ManagementBaseObject
    {
        private static readonly Regex PathRegex = new Regex(@"^\s*(?<cls>\w+)\.(?<keys>.+)$");
        private static readonly Regex KeyRegex = new Regex(@"(?<k>\w+)\s*=\s*(?:'(?<v>(?:[^'\\]|\\.)*)'|""(?<v>(?:[^""\\]|\\.)*)""|(?<v>[^,]+))\s*(?:,|$)");
        private readonly string _path;

        internal ManagementObject()
        {
        }

        public ManagementObject(string path)
        {
            _path = path;
        }

        public void Get()
        {
            var m = PathRegex.Match(_path ?? "");
            if (!m.Success)
            {
                throw new ArgumentException("Invalid object path", "path");
            }
            var keys = KeyRegex.Matches(m.Groups["keys"].Value).Cast<Match>()
                .Select(k => new KeyValuePair<string, string>(k.Groups["k"].Value, WmiData.Unescape(k.Groups["v"].Value.Trim())))
                .ToList();
            var found = WmiData.Load(WmiData.DefaultNamespace, m.Groups["cls"].Value)
                .FirstOrDefault(o => keys.All(k => WmiData.Matches(o, k.Key, "=", k.Value)));
            if (found == null)
            {
                throw new InvalidOperationException("Not found: " + _path);
            }
            Props = found.Props;
        }
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly List<PropertyData> _items;

        internal PropertyDataCollection(List<PropertyData> items)
        {
            _items = items;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }

    /// <summary>Reads the class files and runs WQL "SELECT * | a,b FROM Class [WHERE P = v [AND ...]]"
    /// (operators =, &lt;&gt;, !=; string comparison ignores case, as WQL does).</summary>
    internal static class WmiData
    {
        internal const string DefaultNamespace = @"root\cimv2";
        private static readonly Regex SelectRegex = new Regex(@"^\s*SELECT\s+(?<props>.+?)\s+FROM\s+(?<cls>\w+)(?:\s+WHERE\s+(?<where>.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex AndRegex = new Regex(@"\s+AND\s+(?=(?:[^']*'[^']*')*[^']*$)", RegexOptions.IgnoreCase);
        private static readonly Regex CondRegex = new Regex(@"^\s*(?<p>\w+)\s*(?<op>=|<>|!=)\s*(?:'(?<v>(?:[^'\\]|\\.)*)'|""(?<v>(?:[^""\\]|\\.)*)""|(?<v>\S+))\s*$");

        internal static string DataDir
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("WMI_DATA_DIR");
                return string.IsNullOrEmpty(dir) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi") : dir;
            }
        }

        internal static List<ManagementBaseObject> Query(string wmiNamespace, string wql)
        {
            var m = SelectRegex.Match(wql ?? "");
            if (!m.Success)
            {
                throw new ArgumentException("Invalid query: " + wql);
            }
            var conditions = new List<string[]>();
            if (m.Groups["where"].Success)
            {
                foreach (var part in AndRegex.Split(m.Groups["where"].Value))
                {
                    var c = CondRegex.Match(part);
                    if (!c.Success)
                    {
                        throw new ArgumentException("Invalid query: " + wql);
                    }
                    conditions.Add(new[] { c.Groups["p"].Value, c.Groups["op"].Value, Unescape(c.Groups["v"].Value) });
                }
            }
            string props = m.Groups["props"].Value.Trim();
            string[] selected = props == "*" ? null : props.Split(',').Select(p => p.Trim()).ToArray();

            var result = new List<ManagementBaseObject>();
            foreach (var obj in Load(wmiNamespace, m.Groups["cls"].Value))
            {
                if (!conditions.All(c => Matches(obj, c[0], c[1], c[2])))
                {
                    continue;
                }
                if (selected != null)
                {
                    obj.Props = selected
                        .Select(s => obj.Props.FirstOrDefault(p => string.Equals(p.Name, s, StringComparison.OrdinalIgnoreCase)) ?? new PropertyData(s, null))
                        .ToList();
                }
                result.Add(obj);
            }
            return result;
        }

        internal static string Unescape(string literal) => Regex.Replace(literal, @"\\(.)", "$1");

        internal static bool Matches(ManagementBaseObject obj, string property, string op, string literal)
        {
            var p = obj.Props.FirstOrDefault(x => string.Equals(x.Name, property, StringComparison.OrdinalIgnoreCase));
            string value = p?.Value == null ? null : Convert.ToString(p.Value, Globalization.CultureInfo.InvariantCulture);
            bool equal = string.Equals(literal, "NULL", StringComparison.OrdinalIgnoreCase)
                ? value == null
                : string.Equals(value, literal, StringComparison.OrdinalIgnoreCase);
            return op == "=" ? equal : !equal;
        }

        /// <summary>The objects of a class, each with its properties in file order.</summary>
        internal static List<ManagementObject> Load(string wmiNamespace, string className)
        {
            var result = new List<ManagementObject>();
            string dir = Path.Combine(DataDir, wmiNamespace.ToLowerInvariant().Replace('\\', '_'));
            if (!Directory.Exists(dir))
            {
                return result;
            }
            string file = Directory.GetFiles(dir, "*.json")
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), className, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                return result;
            }
            JArray array;
            using (var reader = new JsonTextReader(new StreamReader(file)) { DateParseHandling = DateParseHandling.None })
            {
                array = JArray.Load(reader);
            }
            foreach (var item in array.OfType<JObject>())
            {
                var obj = new ManagementObject();
                obj.Props = item.Properties().Select(p => new PropertyData(p.Name, ToValue(p.Value))).ToList();
                result.Add(obj);
            }
            return result;
        }

        private static object ToValue(JToken token)
        {
            if (token is JArray array)
            {
                return array.Select(ToValue).ToArray();
            }
            return (token as JValue)?.Value;
        }
    }
}
