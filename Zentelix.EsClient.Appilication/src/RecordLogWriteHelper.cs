/*
 * Sends operation records to the cloud log API as JSON over HTTP. A static table maps each
 * EsCloudLogType to its endpoint URL, AddOperationLog builds an OperateLog on a background task,
 * and WriteLogCore looks up the URL, posts the JSON through HttpUtils with the configured proxy
 * address, and records a local FileLog entry when the type has no URL, the post throws, or the
 * reply is not the text true.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 记录日志写入工具类（至运维平台Api）
    /// </summary>
    public static class RecordLogWriteHelper
    {
        private const string LOG_NAME = "RecordWriteHelper";

        static Dictionary<EsCloudLogType, string> _dicUrl;

        static RecordLogWriteHelper()
        {
            // The capacity is the number of EsCloudLogType names; only the six types added below
            // have URLs, and WriteLogCore drops any other type after logging it locally.
            _dicUrl = new Dictionary<EsCloudLogType, string>(Enum.GetNames(typeof(EsCloudLogType)).Length);
            _dicUrl.Add(EsCloudLogType.StartLog, EsCloudUrlUtils.EsCloudApi_ZenteLix + "/escloudlog/startLogMessage");
            _dicUrl.Add(EsCloudLogType.LoginLog, EsCloudUrlUtils.EsCloudApi_ZenteLix + "/escloudlog/loginLogMessage");
            _dicUrl.Add(EsCloudLogType.ActiveLog, EsCloudUrlUtils.EsCloudApi_ZenteLix + "/escloudlog/registerLogMessage");
            _dicUrl.Add(EsCloudLogType.OperatorLog, EsCloudUrlUtils.EsCloudApi_ZenteLix + "/escloudlog/operationLogMessage");
            _dicUrl.Add(EsCloudLogType.ErrorLog, EsCloudUrlUtils.EsCloudApi_ZenteLix + "/escloudlog/errorLogMessage");
            _dicUrl.Add(EsCloudLogType.ShutdownLog, EsCloudUrlUtils.EsCloudApi_ZenteLix + "/escloudlog/startLogMessage");
        }

        /// <summary>
        /// 获取当前时间
        /// </summary>
        /// <returns>DateTime</returns>
        private static DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Builds a new dictionary on each call with the device id and three license values under
        /// fixed key names.
        /// </summary>
        public static Dictionary<string, string> GetBasicInfoDic()
        {
            var dic = new Dictionary<string, string>();
            dic.Add("DeviceId", EsClientDeviceUtils.ReadEsId());
            dic.Add("ServiceCode", LicenseUtils.GetCustomerCode());
            dic.Add("CustomerId", LicenseUtils.GetCustomerID());
            dic.Add("RegisterCode", LicenseUtils.GetRegisterCode());
            return dic;
        }

        /// <summary>
        /// 新增操作日志
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="result">结果</param>
        /// <param name="logName">当前类名，无则获取默认值</param>
        /// <param name="userId">用户</param>
        public static void AddOperationLog(string content, string result, string type="EsClient", string logName = LOG_NAME, string userId = null, bool needLoginId =true)
        {
            // The work runs on a thread-pool task and the method returns at once, so the caller
            // gets no result and does not see failures from the post.
            Task.Factory.StartNew(() =>
            {
                // Blank log names and user ids are replaced inside the task: the name by LOG_NAME
                // and the user by the device id.
                if (string.IsNullOrWhiteSpace(logName))
                {
                    logName = LOG_NAME;
                }

                // The time is local time in the fixed yyyy-MM-dd HH:mm:ss.fff pattern with
                // invariant culture, so the text does not depend on the machine's regional
                // settings.
                string time = GetCurrentTime().ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

                if (string.IsNullOrWhiteSpace(userId))
                {
                    userId = EsClientDeviceUtils.ReadEsId();
                }
                // Each log gets a new 32-digit GUID without hyphens as its OperateId.
                OperateLog log = new OperateLog()
                {
                    UserId = userId,
                    OperateContent = content,
                    OperateId = Guid.NewGuid().ToString("N"),
                    OperateTime = time,
                    OperateType = type,
                    OperateResult = result
                };

                // This description is only for the local log written on failure; the server
                // receives the JSON of the OperateLog.
                var description = new StringBuilder("Write operation log content:");
                description.Append(content);
                description.Append(" userId:");
                description.Append(userId);
                description.Append(" type:");
                description.Append(type);
                WriteLogCore(EsCloudLogType.OperatorLog, JsonUtils.SerializeObject(log), logName, description.ToString());
            });
        }

        /// <summary>
        /// 写日志到后台
        /// </summary>
        /// <param name="esCloudLogType">日志类型</param>
        /// <param name="content">日志内容</param>
        /// <param name="logName">例外日志名称</param>
        /// <param name="logContent">例外日志内容</param>
        private static void WriteLogCore(EsCloudLogType esCloudLogType, string content, string logName, string logContent)
        {

            string url = string.Empty;
            // A type with no URL is logged locally with the description as the exception message,
            // and nothing is sent.
            if (!_dicUrl.TryGetValue(esCloudLogType, out url))
            {
                FileLog.LogException(logName, "EsCloud log not write, not support log type." + esCloudLogType,
                    new Exception(logContent));
                return;
            }

            var esClientConfig = EsClientConfigUtils.ReadEsClientConfig();
            HttpStatusCode httpStatusCode;
            string result = string.Empty;
            bool isSucessd = false;
            try
            {
                HttpUtils.HttpJsonPost(url, content, esClientConfig.ProxyAddress, out httpStatusCode, out result);
                // Success needs a reply that bool.TryParse reads as true, such as "true" or
                // "True"; an empty reply, "false" or any other text is logged with the current
                // stack trace.
                if (!(!string.IsNullOrWhiteSpace(result) && bool.TryParse(result, out isSucessd)) || !isSucessd)
                {
                    FileLog.LogException(logName, logContent + " fail, result is " + result, new Exception((new System.Diagnostics.StackTrace()).ToString()));
                }
            }
            catch (Exception ex) {
                // A thrown error is logged and not passed on, so the background task ends
                // normally.
                FileLog.LogException(logName, logContent + " error.", ex);
            }
        }


    }
}
