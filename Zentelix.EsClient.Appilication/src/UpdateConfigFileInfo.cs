/*
 * Holds a config file path together with its backup and wrong-file paths, all fixed at
 * construction, plus a settable ConfigFileMd5 string.
 */
namespace Zentelix.EsClient.Appilication
{
    internal class UpdateConfigFileInfo
    {
        public UpdateConfigFileInfo(string configPath, string backupFilePath,string wrongFilePath)
        {
            ConfigPath = configPath;
            BackupFilePath = backupFilePath;
            WrongFilePath = wrongFilePath;
        }

        public string ConfigPath { get; }

        public string BackupFilePath { get; }

        public string WrongFilePath { get; }

        public string ConfigFileMd5 { get; set; }
    }
}
