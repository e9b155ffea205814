using Zentelix.Common;
using System;
using System.Collections.Generic;
using System.IO;
using Zentelix.EsClient.Appilication;
using System.Net;


namespace Zentelix.EsPlugin.Common
{
    /// <summary>
    /// ERP版更包下载插件
    /// </summary>
    public class ErpPatchDownloadPlugin : ServiceComponent, IPlugin
    {

        private const string LogFileName = "ErpPatchDownloadPlugin";

        /// <summary>
        /// 插件执行环境上下文信息
        /// </summary>
        public PluginExecuteContext PluginExecuteContext { get; set; }

        /// <summary>
        /// 执行入口
        /// <returns>PluginExecuteResult</returns>
        /// </summary>
        public PluginExecuteResult Execute()
        {
            foreach (var product in PluginExecuteContext.CurrentProducts)
            {
                DownLoadErpPatch(product);
            }
            return new PluginExecuteResult(false, "");
        }

        private EsClientConfig _esClientConfig;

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
        /// ES Cloud 访问令牌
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

        private List<ERPPatchQueue> getERPPatchQueues(Product product, string productVersion, string programVersion,string serverName)
        {
            var ERPPatchQueues = new List<ERPPatchQueue>();
            var productCode = product.ProductCode == "HRESS" ? "HR" : product.ProductCode;
            var json = "";
            var errMsg = "";
            var url = EsCloudUrlUtils.EsCloudErpPatchApi + "/erppatch/updatequeue/" + product.CustomerCode + "/" + productCode + "?ptv=" + productVersion + "&pmv=" + programVersion + "&serverName=" + serverName;
            var statusCode = HttpStatusCode.NotFound;
            try
            {
                DebugLog("0.请求的URL-" + url);
                HttpUtils.HttpGet(url, esClientConfig.ProxyAddress, out statusCode, out json);
            }
            catch (Exception ex)
            {
                ExceptionLog(url + " 获取失败:", ex);
                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    _accessToken = "";
                }
            }
           

            if(json != "")
            {
                var ERPPatchQueueGetResponse = SerializationUtils.JsonDeserialize<ERPPatchQueueGetResponse>(json);
                if (ERPPatchQueueGetResponse != null )
                {
                    ERPPatchQueues = ERPPatchQueueGetResponse.erpPatchQueues;
                    if (ERPPatchQueueGetResponse.code != "0")
                    {
                        errMsg = ERPPatchQueueGetResponse.errMsg;
                    }
                }
            }      

            if (ERPPatchQueues == null)
            {
                DebugLog("1.1无请求-版更包为NULL");
            }
            else
            {
                if (!(ERPPatchQueues.Count > 0))
                {
                    DebugLog("1.1无请求-找不到需下载版更包");
                }
            }

            if (!string.IsNullOrEmpty(errMsg))
                DebugLog("1.2Error:" + errMsg);  

            return ERPPatchQueues;
        }


        private IPluginDispatchServiceContainer _pluginServiceContainer;
        private IPluginDispatchServiceContainer PluginServiceContainer
        {
            get
            {
                return _pluginServiceContainer ??
                    (_pluginServiceContainer = ResourceServiceProvider.GetService(typeof(IPluginDispatchServiceContainer)) as IPluginDispatchServiceContainer);
            }
        }
        private void DownLoadErpPatch(Product product)
        {
            var productVersion = "";
            var userName = "";
            var password = "";
            var errMsg = "";
            var programVersion = "";
            var serverName = PluginExecuteContext.ServerName;
            try
            {
                if (PluginServiceContainer != null && PluginServiceContainer.ProductCustomData.ContainsKey(product.ProductCode))
                {
                    DebugLog("下载产品：" + product.ProductCode);
                    ProductCustomData productCustomData = null;

                    try
                    {
                        productCustomData = PluginServiceContainer.ProductCustomData[product.ProductCode] as ProductCustomData;
                    }
                    catch
                    {

                    }

                    if (productCustomData != null)
                    {
                        productVersion = productCustomData.ProductVersion == null ? "" : productCustomData.ProductVersion;
                        programVersion = productCustomData.ProgramVersion == null ? "" : productCustomData.ProgramVersion;

                        if (productCustomData.ErpPatchFTPAccount != null)
                        {
                            userName = productCustomData.ErpPatchFTPAccount.FTPUser == null ? "" : productCustomData.ErpPatchFTPAccount.FTPUser;
                            password = productCustomData.ErpPatchFTPAccount.FTPPassword == null ? "" : productCustomData.ErpPatchFTPAccount.FTPPassword;
                        }
                    }
                    else
                        productCustomData = new ProductCustomData();

                    DebugLog("1.版本：" + productVersion);

                        var _erpPatchQueues = getERPPatchQueues(product, productVersion, programVersion, serverName);
                        foreach (var _erpPatchQueue in _erpPatchQueues)
                        {
                            DebugLog("2.开始下载" + _erpPatchQueue.downloadFileName);
                            if (string.IsNullOrEmpty(_erpPatchQueue.downloadFileName))
                            {
                                continue;
                            }

                            var resourceUri = new Uri(_erpPatchQueue.downloadFileName);
                            var fileName = resourceUri.Segments[resourceUri.Segments.Length - 1];
                            var localPath = "";

                            if (fileName.IndexOf('.') > 0)
                            {
                                localPath = Path.Combine(PathUtils.ERPPatchDownloadPatch, fileName);
                            }
                            else
                            {
                                HttpWebRequest webRequest_file = (HttpWebRequest)WebRequest.Create(resourceUri);
                                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest_file.GetResponse())
                                {
                                    string fname = webResponse.Headers["Content-Disposition"];
                                    string realfilename = Path.GetFileName(fname.Split('=')[1].ToString().Replace("\"", ""));
                                    localPath = Path.Combine(PathUtils.ERPPatchDownloadPatch, realfilename);
                                }
                            }

                            string downloadKey = "";
                            string url = _erpPatchQueue.downloadFileName;
                            IDataDownloadService dataDownloadService = new DataDownloadService();
                            dataDownloadService.DownloadStarted += dataDownloadService_DownloadStarted;
                            dataDownloadService.DownloadSuccessed += dataDownloadService_DownloadSuccessed;
                            dataDownloadService.DownloadFailed += dataDownloadService_DownloadFailed;
                            dataDownloadService.RequestDownload(_erpPatchQueue.queueId.ToString(), resourceUri, localPath, downloadKey, url, userName, password, _erpPatchQueue);
                        }

                }

            }
            catch (Exception ex)
            {
                ExceptionLog("", ex);
            }


        }

        void dataDownloadService_DownloadStarted(object sender, FileDownloadEventArgs e)
        {
            try
            {
                //下载进度-下载开始
                var processDataW = new ERPPatchQueueProgress { queueId = long.Parse(e.DownloadKey), processType = "D", processTime = e.Start.ToString("yyyy-MM-dd HH:mm:ss"), serverName = PluginExecuteContext.ServerName,downloadPath = "" };
                SubmitERPPatchQueueProgress(processDataW);
            }
            catch (Exception ex)
            {
                ExceptionLog("dataDownloadService_DownloadStarted", ex);
            }
        }

        void dataDownloadService_DownloadSuccessed(object sender, FileDownloadEventArgs e)
        {
            try
            {
                DebugLog("3.下载成功  " + e.DownloadKey + "  File:" + e.DownloadFilePath);
                
                //下载进度-下载完成
                var processDataW = new ERPPatchQueueProgress { queueId = long.Parse(e.DownloadKey), processType = "W", processTime = e.End.ToString("yyyy-MM-dd HH:mm:ss"), serverName = PluginExecuteContext.ServerName , downloadPath = e.DownloadFilePath };
                SubmitERPPatchQueueProgress(processDataW);

                //生成ERP升级版本包安装信息
                var erpPatchQueue = e.CustomData as ERPPatchQueue;
                var erpPatchDownloadInfo = new ErpPatchDownloadInfo
                {
                    QueueId = erpPatchQueue.queueId.ToString(),
                    ProductCode = erpPatchQueue.productCode,
                    ProductVersion = erpPatchQueue.productVersion,
                    ProgramCode = erpPatchQueue.programCode,
                    PlanUpdateTime = erpPatchQueue.planUpdateTime,
                    IsAutoInstall = erpPatchQueue.isAutoInstall,
                    DownloadPath = e.DownloadFilePath
                };
                string strNDT = "erpPatch_Download_" + erpPatchQueue.productCode + "_W_" + erpPatchQueue.planUpdateTime.Replace("-", "").Replace(" ", "").Replace(":", "").Split('.')[0]+ "_" + erpPatchQueue.queueId.ToString() + ".xml";
                SaveErpPatchDownloadInfo(strNDT, erpPatchDownloadInfo);


                //生成ERP升级版本包下载记录
                var erpPatchDownloadLog = new ErpPatchDownloadInfo
                {
                    QueueId = erpPatchQueue.queueId.ToString(),
                    ProductCode = erpPatchQueue.productCode,
                    ProductVersion = erpPatchQueue.productVersion,
                    ProgramCode = erpPatchQueue.programCode,
                    DownloadTime = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss"),
                    IsAutoInstall = erpPatchQueue.isAutoInstall,
                    DownloadPath = e.DownloadFilePath,
                    RequestTime = erpPatchQueue.requestTime,
                    SourceUrl = erpPatchQueue.downloadFileName,
                    UpdateStatus = "下载成功"
                };

                string strDTI = "erpPatch_Download_" + erpPatchQueue.productCode + "" + DateTime.Now.ToString("yyyyMMddhhmmss") + "_" + erpPatchQueue.queueId.ToString() + ".xml";
                SaveErpPatchDownloadLog(strDTI, erpPatchDownloadLog);
            }
            catch (Exception ex)
            {
                ExceptionLog("dataDownloadService_DownloadSuccessed", ex);
            }
        }

        void dataDownloadService_DownloadFailed(object sender, FileDownloadEventArgs e)
        {
            try
            {
                DebugLog("3.下载失败  " + e.DownloadKey);
                //下载进度-下载失败
                var processDataE = new ERPPatchQueueProgress { queueId = long.Parse(e.DownloadKey), processType = "E", processTime = e.End.ToString("yyyy-MM-dd HH:mm:ss"), serverName = PluginExecuteContext.ServerName, downloadPath = "", description = e.Error.Message };
                SubmitERPPatchQueueProgress(processDataE);

                //保存ERP升级版本包下载日志
                var erpPatchQueue = e.CustomData as ERPPatchQueue;
                var erpPatchDownloadLog = new ErpPatchDownloadInfo
                {
                    QueueId = erpPatchQueue.queueId.ToString(),
                    ProductCode = erpPatchQueue.productCode,
                    ProductVersion = erpPatchQueue.productVersion,
                    ProgramCode = erpPatchQueue.programCode,
                    DownloadTime = DateTime.Now.ToString(),
                    IsAutoInstall = erpPatchQueue.isAutoInstall,
                    DownloadPath = e.DownloadFilePath,
                    RequestTime = erpPatchQueue.requestTime,
                    SourceUrl = erpPatchQueue.downloadFileName,
                    UpdateStatus = "下载失败"
                };
                string strDTI = "erpPatch_Download_" + erpPatchQueue.productCode +""+ DateTime.Now.ToString("yyyyMMddhhmmss") + "_" + erpPatchQueue.queueId.ToString() + ".xml";
                SaveErpPatchDownloadLog(strDTI, erpPatchDownloadLog);
            }
            catch (Exception ex)
            {
                ExceptionLog("dataDownloadService_DownloadFailed", ex);
            }
        }

        private void SubmitERPPatchQueueProgress(ERPPatchQueueProgress progress)
        {
            var json = "";
            var url = EsCloudUrlUtils.EsCloudErpPatchApi + "/erppatch/updatequeue/" + progress.queueId + "/progress";
            var statusCode = HttpStatusCode.NotFound;
            try
            {
                HttpUtils.HttpPost( url, SerializationUtils.JsonSerialization(progress), esClientConfig.ProxyAddress, out statusCode, out json);
            }
            catch (Exception ex)
            {
                ExceptionLog(url + " 请求失败:", ex);
                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    _accessToken = "";
                }
            }
        }

        private void SaveErpPatchDownloadInfo(string fileName, ErpPatchDownloadInfo file)
        {
            try
            {
                PathUtils.IssueDirectoryPathExist(PathUtils.ERPPatchDownloadLog);
                File.WriteAllText(Path.Combine(PathUtils.ERPPatchDownloadLog, fileName), SerializationUtils.XmlSerialize(file));
            }
            catch (Exception ex)
            {
                ExceptionLog("ErpPatchDownloadInfo File Save Failed", ex);
            }
        }

        private void SaveErpPatchDownloadLog(string fileName, ErpPatchDownloadInfo file)
        {
            try
            {
                PathUtils.IssueDirectoryPathExist(PathUtils.DownloadRecordPatch);
                File.WriteAllText(Path.Combine(PathUtils.DownloadRecordPatch, fileName), SerializationUtils.XmlSerialize(file));
            }
            catch (Exception ex)
            {
                ExceptionLog("ErpPatchDownloadLog File Save Failed", ex);
            }
        }

        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugLog(string message)
        {
            FileLog.LogOperation(LogFileName, message);
        }
    }
    public class ERPPatchQueueGetResponse
    {
        public List<ERPPatchQueue> erpPatchQueues;
        public string code;
        public string errMsg;

        public ERPPatchQueueGetResponse()
        {
            this.erpPatchQueues = new List<ERPPatchQueue>();
            this.code = "";
            this.errMsg = "";
        }
    
    }

    public class ERPPatchQueue
    {
        public int queueId;
        public string serviceCode;
        public string productCode;
        public string productVersion;
        public string programCode;
        public string requestTime;
        public string planUpdateTime;
        public bool isAutoInstall;
        public string updateStatus;
        public string downloadFileName;
    }

    public class ERPPatchQueueProgress
    {
        public long queueId;
        public string processType;
        public string processTime;
        public string serverName;
        public string downloadPath;
        public string description;
    }
}
