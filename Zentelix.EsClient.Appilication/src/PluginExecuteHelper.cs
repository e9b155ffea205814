using System;
using System.IO;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// The per-day folders of the plugin execute records.
    /// </summary>
    public static class PluginExecuteHelper
    {
        public static string CurrentDate
        {
            get { return DateTime.Now.ToString("yyyyMMdd"); }
        }

        public static string GetDictionary(string date)
        {
            return Path.Combine(PathUtils.PluginExecuteRecordPath, date);
        }
    }
}
