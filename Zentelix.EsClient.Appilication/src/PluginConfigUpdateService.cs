using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Zentelix.Common;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Applies the plugin definitions the cloud hands out ({EsCloudApi}/pluginconfig/{esId},
    /// a PluginConfigUpdateResponse): a definition that reads and differs from the file is saved
    /// (the old file kept as .bak), one that does not read is kept as .wrong, and
    /// PluginConfigUpdated is raised when a file changed.
    /// </summary>
    internal sealed class PluginConfigUpdateService : ServiceComponent, IPluginConfigUpdateService
    {
        private const string LogFileName = "PluginConfigUpdateService";

        private Timer _timer;

        public event EventHandler PluginConfigUpdated;

        public TimeSpan FirstCheck { get; set; } = TimeSpan.FromMinutes(1);

        public TimeSpan CheckInterval { get; set; } = TimeSpan.FromHours(1);

        public void Start()
        {
            if (_timer == null)
                _timer = new Timer(_ => Update(), null, FirstCheck, CheckInterval);
        }

        public void Stop()
        {
            if (_timer != null)
                _timer.Dispose();
            _timer = null;
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        /// <summary>
        /// One pass; returns true when a definition file changed.
        /// </summary>
        internal bool Update()
        {
            try
            {
                var config = EsClientConfigUtils.ReadEsClientConfig(LogFileName);
                string url = string.Format("{0}/pluginconfig/{1}?customerCode={2}&accessToken={3}", EsCloudUrlUtils.EsCloudApi,
                    EsClientDeviceUtils.ReadEsId(), HttpUtility.UrlEncode(LicenseUtils.GetCustomerCode()),
                    HttpUtility.UrlEncode(LicenseUtils.GetAccessToken(config.ProxyAddress)));
                HttpStatusCode statusCode;
                string content;
                HttpUtils.HttpGet(url, config.ProxyAddress, out statusCode, out content);
                var response = SerializationUtils.JsonDeserialize<PluginConfigUpdateResponse>(content);
                if (response == null || !"0".Equals(response.Code))
                    return false;
                bool changed = Apply<PluginDefinition>(response.DefaultPluginDefinition, PathUtils.PluginDefinitionPath);
                changed |= Apply<CustomizePluginDefinition>(response.CustomizePluginDefinition, PathUtils.CustomizePluginDefinitionPath);
                if (changed && PluginConfigUpdated != null)
                    PluginConfigUpdated(this, EventArgs.Empty);
                return changed;
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "Update", ex);
                return false;
            }
        }

        private static bool Apply<T>(string definition, string path)
        {
            if (string.IsNullOrWhiteSpace(definition))
                return false;
            var info = new UpdateConfigFileInfo(path, path + ".bak", path + ".wrong");
            info.ConfigFileMd5 = File.Exists(path) ? Md5(File.ReadAllText(path, Encoding.UTF8)) : null;
            if (Md5(definition) == info.ConfigFileMd5)
                return false;
            try
            {
                SerializationUtils.XmlDeserialize<T>(definition);
            }
            catch (Exception ex)
            {
                File.WriteAllText(info.WrongFilePath, definition, Encoding.UTF8);
                FileLog.LogException(LogFileName, "Wrong definition " + path, ex);
                return false;
            }
            if (File.Exists(path))
                File.Copy(path, info.BackupFilePath, true);
            File.WriteAllText(path, definition, Encoding.UTF8);
            FileLog.LogOperation(LogFileName, "Updated " + path);
            return true;
        }

        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
