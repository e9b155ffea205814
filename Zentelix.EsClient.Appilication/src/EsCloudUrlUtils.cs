using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// The cloud's addresses. They are read from esCloudUrl.cfg in the config folder
    /// (appSettings form: &lt;add key="EsCloudApi" value="..."/&gt;) on every access, so a changed
    /// file takes effect at once; a missing key falls back to the default below.
    /// </summary>
    public static class EsCloudUrlUtils
    {
        private const string DefaultHost = "http://127.0.0.1:18080";

        public static string EsCloudApi { get { return Read("EsCloudApi", DefaultHost + "/api"); } }

        public static string EsCloudApi_ZenteLix { get { return Read("EsCloudApi_ZenteLix", DefaultHost + "/zentelix"); } }

        public static string EsCloudMtServiceApi { get { return Read("EsCloudMtServiceApi", DefaultHost + "/mt"); } }

        public static string EsCloudErpPatchApi { get { return Read("EsCloudErpPatchApi", DefaultHost + "/patch"); } }

        public static string EsUpdate { get { return Read("EsUpdate", "http://127.0.0.1:18081"); } }

        public static string MqDefaultHost { get { return Read("MqDefaultHost", "127.0.0.1"); } }

        public static int MqDefaultPort { get { return int.Parse(Read("MqDefaultPort", "5672"), CultureInfo.InvariantCulture); } }

        public static int EsCloudDefaultMqPort { get { return int.Parse(Read("EsCloudDefaultMqPort", "5672"), CultureInfo.InvariantCulture); } }

        private static string Read(string key, string defaultValue)
        {
            try
            {
                if (File.Exists(PathUtils.EsCloudUrlPath))
                {
                    var document = new XmlDocument();
                    document.Load(PathUtils.EsCloudUrlPath);
                    var node = document.SelectSingleNode(string.Format("//add[@key='{0}']/@value", key));
                    if (node != null && !string.IsNullOrWhiteSpace(node.Value))
                        return node.Value.Trim().TrimEnd('/');
                }
            }
            catch (Exception ex)
            {
                FileLog.LogException("EsCloudUrlUtils", "Read " + key, ex);
            }
            return defaultValue;
        }
    }
}
