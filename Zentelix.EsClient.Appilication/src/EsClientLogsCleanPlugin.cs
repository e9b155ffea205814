using System;
using System.IO;
using System.Diagnostics;

namespace Zentelix.EsClient.Appilication
{
	/// <summary>
	/// Deletes files older than the configured number of days from the log base path, the per-date
	/// plugin execute record folders and the send-data path.
	/// </summary>
	internal class EsClientLogsCleanPlugin
        : Zentelix.Common.ServiceComponent, IPlugin
	{
		const string LogFileName = "EsClientLogsCleanPlugin";

        public PluginExecuteContext PluginExecuteContext { get; set; }

		public PluginExecuteResult Execute()
		{
			// The value read here is never used; only the cleanup below has an effect.
			var esUpdate = EsCloudUrlUtils.EsUpdate;
            CleanLogs();
			// Returns false with an empty payload, so this plugin never produces data to upload.
			return new PluginExecuteResult(false, "");
		}

        #region Private Method

        void CleanLogs()
        {
            var logBaseDirInfo = new DirectoryInfo(PathUtils.LogBasePath);
            // Log files use LogsCleanDays, while the send-data files below use DataFilesCleanDays.
            CleanLogs(logBaseDirInfo, EsClientParameter.LogsCleanDays, false);

            var pluginExecuteRecordPathInfo = new DirectoryInfo(PathUtils.PluginExecuteRecordPath);
            var subDirectories = pluginExecuteRecordPathInfo.GetDirectories("*", SearchOption.TopDirectoryOnly);
            foreach (var directoryInfo in subDirectories)
            {
                // Skips today's record folder so records still being written are not deleted.
                // Older date folders are also removed once emptied.
                if (!String.Equals(directoryInfo.FullName, PluginExecuteHelper.GetDictionary(PluginExecuteHelper.CurrentDate)))
                {
                    CleanLogs(directoryInfo, EsClientParameter.LogsCleanDays, true);
                }
            }

            var sendDataPathInfo = new DirectoryInfo(PathUtils.SendDataPath);
            CleanLogs(sendDataPathInfo, EsClientParameter.DataFilesCleanDays, false);
        }

        /// <summary>
        /// Deletes files whose last access time is more than fileCleanDays old, then tries every
        /// subdirectory, and the directory itself only when doCleanSelf is true. Directories that
        /// still hold files fail to delete and are silently left in place.
        /// </summary>
        void CleanLogs(DirectoryInfo directoryInfo, int fileCleanDays, bool doCleanSelf)
        {
            var fileInfos = directoryInfo.GetFiles("*.*", SearchOption.AllDirectories);
            foreach (var fileInfo in fileInfos)
            {
                try
                {
                    // For example, with 7 days a file last accessed 8 days ago is deleted. A value
                    // of 0 deletes every file accessed before now.
                    if (fileInfo.LastAccessTime.AddDays(fileCleanDays) < DateTime.Now)
                        File.Delete(fileInfo.FullName);
                }
                catch (Exception ex)
                {
                    // One file that fails to delete is logged and skipped, so the remaining files
                    // are still processed.
                    ExceptionLog(String.Format("Delete Log File {0}", fileInfo.Name), ex);
                }
            }

            //删除日志间接目录(不存在内容)
            var subDirectories = directoryInfo.GetDirectories("*", SearchOption.AllDirectories);
            foreach (var tempDir in subDirectories)
            {
                try
                {
                    // Checked again because deleting a parent earlier in the list can make a
                    // nested directory disappear.
                    if (tempDir.Exists)
                    {
                        tempDir.Delete();
                    }
                }
                catch (Exception)
                {
                }
            }

            if (doCleanSelf)
            {
                try
                {
                    directoryInfo.Delete();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region internal static Method

        internal static PluginConfig GetPluginConfig()
        {
            return new PluginConfig
            {
                TypeKey = "EsClientLogsClean",
                AssemblyQualifiedName = "Zentelix.EsClient.Appilication.EsClientLogsCleanPlugin,Zentelix.EsClient.Appilication",
                UploadType = UploadType.T,
                ResetTimer = true,
                ExecuteDelay = 30,
                CollectionInterval = 60 * 60 * 24,
                EnableProducts = new System.Collections.ObjectModel.Collection<EnableProduct> {
					new EnableProduct{ ProductCode = "ALL", EnableServerRoles = new System.Collections.ObjectModel.Collection<string>(){	"ALL"}}
				},
                Option = "",
                PluginType = PluginType.Internal,
                IsEnable = true
            };
        }

        #endregion

        #region Log

        static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// Calls are removed from release builds, so operation logging only appears in DEBUG
        /// builds.
        /// </summary>
        [Conditional("DEBUG")]
        static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }

        #endregion
    }

}
