/*
 * Holds fixed file names used by the auto-update code: the setup executable and the two manifest
 * XML files.
 */
namespace Zentelix.Mars.AutoUpdate
{
    public static class ConstUtils
    {
        public const string SETUP_FILE_NAME = "Setup.exe";
        /// <summary>
        /// 版本文件的名称(VersionManifest.xml)。
        /// </summary>
        public const string VersionManifestFileName = "VersionManifest.xml";

        /// <summary>
        /// 文件清单的名称(FileManifest.xml)。
        /// </summary>
        public const string FileManifestFileName = "FileManifest.xml";
    }
}
