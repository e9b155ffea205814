using System.Collections.Generic;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsPlugin.SmartMonitor
{
    /// <summary>
    /// JSON 擴充方法
    /// </summary>
    public static class JsonExtensions
    {
        /// <summary>
        /// Reads a JSON array written by JsonUtils (camelCase, "yyyy-MM-dd HH:mm:ss"), as the cloud
        /// services return it.
        /// </summary>
        public static List<T> DeserializeJsonToList<T>(this string json) where T : class
        {
            return JsonUtils.DeserializeJsonToList<T>(json);
        }
    }
}
