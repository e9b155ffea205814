/*
 * Uploads ERP patch install results. Each run scans the download data folder for
 * erpPatch_Install_*.xml files whose names contain _W_ or _F_, deserializes each one, and posts
 * its queue id, result and time to the cloud patch API as a progress record. A file is deleted
 * only after the server answers 200 OK, so failed uploads are tried again on a later run.
 * Configuration and the access token are loaded lazily and cached on the instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Zentelix.EsClient.Appilication;
using System.Net;
using System.Diagnostics;

namespace Zentelix.EsPlugin.Common
{
    public class ErpPatchInstallResultUploadPlugin : IPlugin
    {
        private const string LogFileName = "ErpPatchInstallResultUploadPlugin";
        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            var toDoFileInfos = GetToDoFiles();
            if (toDoFileInfos != null && toDoFileInfos.Count > 0)
            {
                foreach (FileInfo fi in toDoFileInfos)
                {
                    ErpPatchInstllInfo info = ReadErpPatchInstllInfo(fi.FullName);
                    long parsedQueueId;
                    // Files that fail to deserialize or whose QueueId is not a long are skipped
                    // but kept, so they are read again on every run.
                    if (info != null && long.TryParse(info.QueueId, out parsedQueueId))
                    {
                        ERPPatchQueueProgress progress = new ERPPatchQueueProgress()
                        {
                            queueId = parsedQueueId,
                            processType = info.InstallResult,
                            processTime = info.InstallTime,
                            serverName = PluginExecuteContext.ServerName,
                            downloadPath = ""
                        };
                        if (SubmitERPPatchQueueProgress(progress))
                            fi.Delete();
                    }
                }
            }
            else
            {
                DebugLog("No Files To Upload");
            }

            // The result is the same whatever was uploaded; the work of this plugin is the upload
            // and the file deletion.
            return new PluginExecuteResult(false, "");
        }

        /// <summary>
        /// Turns any exception during deserialization into null, which lets Execute skip the file
        /// instead of aborting the whole loop.
        /// </summary>
        public static ErpPatchInstllInfo ReadErpPatchInstllInfo(string filename)
        {
            try
            {
                return SerializationUtils.XmlDeserializeFromFile<ErpPatchInstllInfo>(filename);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private EsClientConfig _esClientConfig;
        /// <summary>
        /// The config is read on first access and the cached instance is reused on every later
        /// access.
        /// </summary>
        public EsClientConfig esClientConfig
        {
            get
            {
                if (_esClientConfig == null)
                    _esClientConfig = EsClientConfigUtils.ReadEsClientConfig();
                return _esClientConfig;
            }
        }

        private string _accessToken;
        /// <summary>
        /// The token is fetched through the configured proxy whenever the cached value is empty, so
        /// clearing _accessToken forces a new fetch on the next read.
        /// </summary>
        public string accessToken
        {
            get
            {
                if (string.IsNullOrEmpty(_accessToken))
                    _accessToken = LicenseUtils.GetAccessToken(esClientConfig.ProxyAddress);
                return _accessToken;
            }
        }

        private List<FileInfo> GetToDoFiles()
        {
            var result = new List<FileInfo>();
            DirectoryInfo di = new DirectoryInfo(PathUtils.DownloadDataPatch);
            // A missing folder gives an empty list, which Execute treats as nothing to upload.
            if (!di.Exists) { return result; }
            foreach (FileInfo fi in di.GetFiles("erpPatch_Install_*.xml"))
            {
                // Only names containing _W_ or _F_ are taken; other files matching the pattern
                // stay untouched.
                if (fi.Name.Contains("_W_") || fi.Name.Contains("_F_"))
                {
                    result.Add(fi);
                }
            }
            return result;
        }

        private bool SubmitERPPatchQueueProgress(ERPPatchQueueProgress progress)
        {
            var responseContent = "";
            // For queue 42 this gives the API base followed by /erppatch/updatequeue/42/progress.
            string desUrl = EsCloudUrlUtils.EsCloudErpPatchApi + "/erppatch/updatequeue/" + progress.queueId + "/progress";
            // Starts as NotFound, so a status that is never written still counts as non-OK.
            var resCode = HttpStatusCode.NotFound;
            try
            {
                HttpUtils.HttpPost(desUrl, SerializationUtils.JsonSerialization(progress), esClientConfig.ProxyAddress, out resCode, out responseContent);
                if (resCode == HttpStatusCode.OK)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                ExceptionLog(desUrl + " 请求失败:", ex);

                // After an Unauthorized failure the cached token is dropped, so the next read of
                // accessToken fetches a fresh one.
                if (resCode == HttpStatusCode.Unauthorized)
                {
                    _accessToken = "";
                }
                return false;
            }
        }

        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// Because of the Conditional attribute, calls are removed unless DEBUG is defined, so
        /// builds without DEBUG log nothing for an empty folder.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }

    }
}
