// Stand-in for the Windows Update Agent COM library (WUApiLib interop), which exists only on Windows.
// It holds the members the code calls and answers from a data folder: $WUAPI_DATA_DIR, or
// <base directory>/wuapi when unset. AutomaticUpdates.json: {"ServiceEnabled": true};
// UpdateHistory.json: [{"Date": "2024-05-01T02:00:00Z"}, ...] newest first, dates in UTC.
// Missing files mean: service disabled, empty history.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace WUApiLib
{
    internal static class Data
    {
        public static JToken Load(string name)
        {
            string dir = Environment.GetEnvironmentVariable("WUAPI_DATA_DIR");
            if (string.IsNullOrEmpty(dir)) dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wuapi");
            string file = Path.Combine(dir, name);
            return File.Exists(file) ? JToken.Parse(File.ReadAllText(file)) : null;
        }
    }

    public class AutomaticUpdates
    {
        public bool ServiceEnabled
        {
            get { JToken data = Data.Load("AutomaticUpdates.json"); return data != null && (bool)data["ServiceEnabled"]; }
        }
    }

    public class UpdateSession
    {
        public IUpdateSearcher CreateUpdateSearcher() { return new UpdateSearcher(); }
    }

    public interface IUpdateSearcher
    {
        int GetTotalHistoryCount();
        IUpdateHistoryEntryCollection QueryHistory(int startIndex, int Count);
    }

    public interface IUpdateHistoryEntry
    {
        DateTime Date { get; }
    }

    public interface IUpdateHistoryEntryCollection : IEnumerable
    {
    }

    internal class UpdateSearcher : IUpdateSearcher
    {
        private static List<IUpdateHistoryEntry> History()
        {
            JToken data = Data.Load("UpdateHistory.json");
            if (data == null) return new List<IUpdateHistoryEntry>();
            return data.Select(e => (IUpdateHistoryEntry)new HistoryEntry(DateTime.Parse((string)e["Date"], CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal))).ToList();
        }

        public int GetTotalHistoryCount() { return History().Count; }

        public IUpdateHistoryEntryCollection QueryHistory(int startIndex, int Count)
        {
            return new HistoryCollection(History().Skip(startIndex).Take(Count).ToList());
        }
    }

    internal class HistoryEntry : IUpdateHistoryEntry
    {
        public HistoryEntry(DateTime date) { Date = date; }
        public DateTime Date { get; private set; }
    }

    internal class HistoryCollection : IUpdateHistoryEntryCollection
    {
        private readonly List<IUpdateHistoryEntry> _items;
        public HistoryCollection(List<IUpdateHistoryEntry> items) { _items = items; }
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }
}
