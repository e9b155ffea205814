// Stand-in for the WmiLight package (WMI queries), which is not served here and needs Windows WMI.
// It answers WQL queries from a data folder: $WMI_DATA_DIR, or <base directory>/wmi when unset.
// Objects of class C in namespace N are in <dir>/<N lower-cased, '\' -> '_'>/<C>.json, a JSON array
// of objects mapping property name -> value. A missing file means no objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WmiLight
{
    public class WmiConnection : IDisposable
    {
        private readonly string _folder;

        public WmiConnection() : this(@"root\cimv2") { }

        public WmiConnection(string path)
        {
            string dir = Environment.GetEnvironmentVariable("WMI_DATA_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi");
            string ns = path.Trim();
            if (ns.StartsWith(@"\\")) ns = ns.Substring(ns.IndexOf('\\', 2) + 1); // \\server\root\x
            _folder = Path.Combine(dir, ns.ToLowerInvariant().Replace('\\', '_').Replace('/', '_'));
        }

        /// <summary>
        /// WQL: SELECT * | a,b FROM Class [WHERE Prop = value [AND Prop = value ...]]
        /// </summary>
        public IEnumerable<WmiObject> CreateQuery(string wql)
        {
            Match m = Regex.Match(wql.Trim(), @"^select\s+(.+?)\s+from\s+(\w+)(?:\s+where\s+(.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) throw new ArgumentException("Invalid query: " + wql);
            string[] columns = m.Groups[1].Value.Trim() == "*" ? null : m.Groups[1].Value.Split(',').Select(c => c.Trim()).ToArray();
            var conditions = new List<KeyValuePair<string, string>>();
            if (m.Groups[3].Success)
            {
                foreach (string part in Regex.Split(m.Groups[3].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
                {
                    Match c = Regex.Match(part.Trim(), @"^(\w+)\s*=\s*(?:'([^']*)'|""([^""]*)""|(\S+))$");
                    if (!c.Success) throw new ArgumentException("Invalid condition: " + part);
                    string value = c.Groups[2].Success ? c.Groups[2].Value : c.Groups[3].Success ? c.Groups[3].Value : c.Groups[4].Value;
                    conditions.Add(new KeyValuePair<string, string>(c.Groups[1].Value, value));
                }
            }

            string file = Path.Combine(_folder, m.Groups[2].Value + ".json");
            if (!File.Exists(file)) yield break;
            foreach (JObject item in JArray.Parse(File.ReadAllText(file)).OfType<JObject>())
            {
                var all = new WmiObject(item, null);
                if (conditions.All(c => string.Equals(Convert.ToString(all[c.Key], System.Globalization.CultureInfo.InvariantCulture), c.Value, StringComparison.OrdinalIgnoreCase)))
                    yield return new WmiObject(item, columns);
            }
        }

        public void Dispose() { }
    }

    public class WmiObject
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal WmiObject(JObject item, string[] columns)
        {
            foreach (JProperty p in item.Properties())
                if (columns == null || columns.Contains(p.Name, StringComparer.OrdinalIgnoreCase))
                    _properties[p.Name] = ToValue(p.Value);
        }

        /// <summary>
        /// Property value, or null when the object has no such property.
        /// </summary>
        public object this[string propertyName]
        {
            get { object value; return _properties.TryGetValue(propertyName, out value) ? value : null; }
        }

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Null: return null;
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.Integer: return (long)token;
                case JTokenType.Float: return (double)token;
                case JTokenType.Array:
                    var items = token.Children().ToList();
                    // uint8[] properties (e.g. SMART VendorSpecific) come back as byte arrays
                    if (items.Count > 0 && items.All(i => i.Type == JTokenType.Integer && (long)i >= 0 && (long)i <= 255))
                        return items.Select(i => (byte)(long)i).ToArray();
                    return items.Select(i => (string)i).ToArray();
                default: return (string)token;
            }
        }
    }
}
