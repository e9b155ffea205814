using System;
using System.Collections.Generic;
using System.Linq;

namespace Zentelix.EsPlugin.SmartLibrary.HelperLibrary
{
    /// <summary>
    /// 記憶體快取: one static store per value type T. An entry lives for the Expiration in force when
    /// it was set; expired entries are swept at most once every MaintenanceStep.
    /// </summary>
    public static class MemoryCache<T>
    {
        private static readonly object locker = new object();
        private static readonly Dictionary<string, KeyValuePair<DateTime, T>> entries = new Dictionary<string, KeyValuePair<DateTime, T>>();
        private static DateTime lastMaintenance = DateTime.Now;

        public static TimeSpan Expiration { get; set; } = TimeSpan.FromMinutes(10);

        public static TimeSpan MaintenanceStep { get; set; } = TimeSpan.FromMinutes(5);

        /// <summary>
        /// 取得快取值; default(T) when missing or expired
        /// </summary>
        public static T Get(string key)
        {
            lock (locker)
            {
                Maintain();
                KeyValuePair<DateTime, T> entry;
                if (entries.TryGetValue(key, out entry) && entry.Key > DateTime.Now) return entry.Value;
                return default(T);
            }
        }

        public static void Set(string key, T value)
        {
            lock (locker)
            {
                Maintain();
                entries[key] = new KeyValuePair<DateTime, T>(DateTime.Now.Add(Expiration), value);
            }
        }

        /// <summary>
        /// 移除快取值, returning the value removed (default(T) when there was none)
        /// </summary>
        public static T Remove(string key)
        {
            lock (locker)
            {
                KeyValuePair<DateTime, T> entry;
                if (!entries.TryGetValue(key, out entry)) return default(T);
                entries.Remove(key);
                return entry.Value;
            }
        }

        private static void Maintain()
        {
            if (DateTime.Now - lastMaintenance < MaintenanceStep) return;
            lastMaintenance = DateTime.Now;
            foreach (var key in entries.Where(x => x.Value.Key <= DateTime.Now).Select(x => x.Key).ToList())
                entries.Remove(key);
        }
    }
}
