using System;
using System.IO;
using System.Linq;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// The client's folders and files. The program runs from a version folder
    /// (e.g. EsClient\1.0.0.0); config, data and logs sit beside it so that they outlive updates.
    /// </summary>
    public static class PathUtils
    {
        public static string BasePath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string RootPath
        {
            get { return Path.GetDirectoryName(BasePath.TrimEnd('\\', '/')); }
        }

        public static string ConfigPath { get { return Exist(Path.Combine(RootPath, "config")); } }

        public static string EsClientConfigPath { get { return Path.Combine(ConfigPath, "eSClient.cfg"); } }

        public static string EsLicensePath { get { return Path.Combine(ConfigPath, "eSLicense.xml"); } }

        public static string DBConfigPath { get { return Path.Combine(ConfigPath, "db.cfg"); } }

        public static string EsMasterConfigPath { get { return Path.Combine(ConfigPath, "esMaster.cfg"); } }

        public static string EsIdPath { get { return Path.Combine(ConfigPath, "eSID"); } }

        public static string EsCloudUrlPath { get { return Path.Combine(ConfigPath, "esCloudUrl.cfg"); } }

        public static string PluginDefinitionPath { get { return Path.Combine(ConfigPath, "pluginDefinition.list"); } }

        public static string CustomizePluginDefinitionPath { get { return Path.Combine(ConfigPath, "customizePluginDefinition.list"); } }

        public static string MergedPluginDefinitionPath { get { return Path.Combine(ConfigPath, "mergedPluginDefinition.list"); } }

        public static string MergedByRemotePluginDefinitionPath { get { return Path.Combine(ConfigPath, "mergedByRemotePluginDefinition.list"); } }

        public static string MergedBySocketPluginDefinitionPath { get { return Path.Combine(ConfigPath, "mergedBySocketPluginDefinition.list"); } }

        public static string DataPath { get { return Path.Combine(RootPath, "Data"); } }

        public static string CollectedDataPath { get { return Exist(Path.Combine(DataPath, "CollectedData")); } }

        public static string SendDataPath { get { return Exist(Path.Combine(DataPath, "SendData")); } }

        public static string PluginExecuteRecordPath { get { return Exist(Path.Combine(DataPath, "PluginExecuteRecord")); } }

        public static string ERPPatchDownloadPatch { get { return Exist(Path.Combine(DataPath, "ERPPatch", "Patch")); } }

        public static string ERPPatchDownloadLog { get { return Path.Combine(DataPath, "ERPPatch", "DownloadLog"); } }

        public static string DownloadRecordPatch { get { return Path.Combine(DataPath, "ERPPatch", "DownloadRecord"); } }

        public static string DownloadDataPatch { get { return Exist(Path.Combine(DataPath, "ERPPatch", "InstallResult")); } }

        public static string LogBasePath { get { return Exist(Path.Combine(RootPath, "Logs")); } }

        public static string LogPath { get { return Exist(Path.Combine(LogBasePath, DateTime.Now.ToString("yyyyMMdd"))); } }

        public static void IssueDirectoryPathExist(string directory)
        {
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        /// <summary>
        /// The licence centre's app.config, where the licence centre is installed in this client's root.
        /// </summary>
        public static bool TryGetLicenseCenterConfigPath(out string path)
        {
            path = Path.Combine(RootPath, "LicenseCenter", "app.config");
            return File.Exists(path);
        }

        /// <summary>
        /// The installed ERP product's version file (Version.xml in the E10 install path).
        /// </summary>
        public static bool TryGetVersionPath(out string path)
        {
            path = null;
            string installPath;
            if (!TryGetErpInstallPath("E10", out installPath))
                return false;
            path = Path.Combine(installPath, "Version.xml");
            return File.Exists(path);
        }

        /// <summary>
        /// The install path that the management tool saved for the product.
        /// </summary>
        public static bool TryGetErpInstallPath(string productCode, out string path)
        {
            path = null;
            try
            {
                var product = EsClientConfigUtils.ReadEsClientConfig().CurrentProducts
                    .FirstOrDefault(p => string.Equals(p.ProductCode, productCode, StringComparison.OrdinalIgnoreCase));
                if (product != null && !string.IsNullOrEmpty(product.ErpInstallPath))
                    path = product.ErpInstallPath;
            }
            catch (Exception)
            {
            }
            return path != null;
        }

        private static string Exist(string directory)
        {
            IssueDirectoryPathExist(directory);
            return directory;
        }
    }
}
