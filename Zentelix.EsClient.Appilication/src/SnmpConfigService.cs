/*
 * Calls two cloud API endpoints over HTTP GET, one to fetch the SNMP configuration list and one to
 * report a device's update state, and maps each outcome onto an EsResult. Both build a URL from
 * the customer id and this client's device id and append a lazily fetched access token last. When
 * a request throws after an Unauthorized status, the cached token is discarded and the request is
 * retried once. The proxy address comes from a client configuration cached in a static field that
 * RefreshCache reloads.
 */
using System.Net;
using System.Text;

namespace Zentelix.EsClient.Appilication
{
    internal class SnmpConfigService : ISnmpConfigService, ISupportRefreshCache
    {
        private const string LOG_NAME = "SnmpConfigService";

        /// <summary>
        /// Read once at type initialization and shared by all instances; it changes only when
        /// RefreshCache runs.
        /// </summary>
        private static EsClientConfig _currentConfig = EsClientConfigUtils.ReadEsClientConfig();
        private string _accessToken = null;

        private string AccessToken
        {
            get
            {
                // The token is fetched on first use and kept for this instance until
                // CheckAuthorized clears it after an Unauthorized status.
                if (_accessToken == null)
                {
                    _accessToken = LicenseUtils.GetAccessToken(_currentConfig.ProxyAddress);
                }
                return _accessToken;
            }
        }
        public EsResult GetSnmpConfigList()
        {
            var result = new EsResult();
            var requestUrlBuilder = new StringBuilder(EsCloudUrlUtils.EsCloudApi);
            requestUrlBuilder.Append("/GetSnmpConfigList?customerId="); requestUrlBuilder.Append(LicenseUtils.GetCustomerID());
            requestUrlBuilder.Append("&deviceId="); requestUrlBuilder.Append(EsClientDeviceUtils.ReadEsId());
            requestUrlBuilder.Append("&isShowDeletedDevice=1");
            // The token parameter stays last and empty here so each attempt can append the current
            // token; a retry after re-authorization then sends the new one.
            requestUrlBuilder.Append("&token=");
            string responseContent; HttpStatusCode code = default(HttpStatusCode);
            var requestUrl = requestUrlBuilder.ToString(); bool reAuthorized = false;
            while (true)
            {
                try
                {
                    var url = requestUrl + AccessToken;
                    // Logs the URL without the token.
                    DebugLog(requestUrl);
                    HttpUtils.HttpGet(url, _currentConfig.ProxyAddress, out code, out responseContent);
                    // A non-OK status returned without an exception is reported as EsCloudNotFound
                    // and is not retried; only the catch path can retry.
                    if (code != HttpStatusCode.OK)
                    {
                        result.Result = "GetSnmpConfigList fail by return code not OK, current code:" + code;
                        result.StatusCode = EsResultStatus.EsCloudNotFound;
                    }
                    else if (!string.IsNullOrWhiteSpace(responseContent))
                    {
                        var config = JsonUtils.DeserializeJsonToObject<SnmpConfigListRespone>(responseContent);
                        // A Code of "0" marks success and the config list is reserialized to JSON
                        // for Result; any other code returns the cloud's ErrMsg.
                        if ("0".Equals(config.Code, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            result.Result = JsonUtils.SerializeObject(config.SnmpConfigList);
                            result.StatusCode = EsResultStatus.OK;
                        }
                        else
                        {
                            result.Result = config.ErrMsg;
                            result.StatusCode = EsResultStatus.EsCloudError;
                        }
                    }
                    else
                    {
                        result.Result = "GetSnmpConfigList fail by response data is empty";
                        result.StatusCode = EsResultStatus.EsCloudError;
                    }
                    break;
                }
                catch (System.Exception ex)
                {
                    // Trace: a first failure with code Unauthorized sets reAuthorized and loops
                    // with a fresh token; a second Unauthorized failure gets null and ends as an
                    // authorization error; any other code ends at once as a client error.
                    var needRetry = CheckAuthorized(code, reAuthorized);
                    if (needRetry == null)
                    {
                        ExceptionLog("GetSnmpConfigList authorized error!", ex);
                        result.Result = ex.ToString();
                        result.StatusCode = EsResultStatus.EsClientError;
                        break;
                    }
                    else if (needRetry.Value)
                    {
                        reAuthorized = true;
                        continue;
                    }
                    ExceptionLog("GetSnmpConfigList error!", ex);
                    result.Result = ex.ToString();
                    result.StatusCode = EsResultStatus.EsClientError;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Tri-state result: false means the failure was not an authorization problem, true means
        /// retry after the token is cleared, and null means the one retry was already used.
        /// </summary>
        private bool? CheckAuthorized(HttpStatusCode statusCode, bool reAuthorized)
        {
            if (statusCode != HttpStatusCode.Unauthorized)
            {
                return false;
            }
            else if (reAuthorized)
            {
                return null;
            }
            else
            {
                DebugLog("ReGet AccessToken");
                _accessToken = null;
                return true;
            }
        }

        public EsResult UploadSnmpDeviceUpdateState(string deviceId)
        {
            var esResult = new EsResult();
            var requestUrlBuilder = new StringBuilder(EsCloudUrlUtils.EsCloudApi);
            requestUrlBuilder.Append("/UploadSnmpDeviceUpdateState?customerId="); requestUrlBuilder.Append(LicenseUtils.GetCustomerID());
            // proxyDeviceId carries this client's own id, while deviceId names the device being
            // reported.
            requestUrlBuilder.Append("&proxyDeviceId="); requestUrlBuilder.Append(EsClientDeviceUtils.ReadEsId());
            requestUrlBuilder.Append("&deviceId="); requestUrlBuilder.Append(deviceId);
            requestUrlBuilder.Append("&token=");
            string responseContent; HttpStatusCode code = default(HttpStatusCode);
            var requestUrl = requestUrlBuilder.ToString(); bool reAuthorized = false;
            while (true)
            {
                try
                {
                    var url = requestUrl + AccessToken;
                    DebugLog(requestUrl);
                    HttpUtils.HttpGet(url, _currentConfig.ProxyAddress, out code, out responseContent);
                    if (code != HttpStatusCode.OK)
                    {
                        esResult.Result = "update status fail by return code not OK, current code:" + code;
                        esResult.StatusCode = EsResultStatus.EsCloudNotFound;
                    }
                    else if (!string.IsNullOrWhiteSpace(responseContent))
                    {
                        // For this endpoint an empty body means success; any non-blank body is
                        // passed back as error text with EsCloudError.
                        esResult.Result = responseContent;
                        esResult.StatusCode = EsResultStatus.EsCloudError;
                    }
                    else
                    {
                        esResult.StatusCode = EsResultStatus.OK;
                    }
                    break;
                }
                catch (System.Exception ex)
                {
                    var needRetry = CheckAuthorized(code, reAuthorized);
                    if (needRetry == null)
                    {
                        ExceptionLog("UploadSnmpDeviceUpdateState authorized error!", ex);
                        esResult.Result = ex.ToString();
                        esResult.StatusCode = EsResultStatus.EsClientError;
                        break;
                    }
                    else if (needRetry.Value)
                    {
                        reAuthorized = true;
                        continue;
                    }
                    ExceptionLog("UploadSnmpDeviceUpdateState error!", ex);
                    esResult.Result = ex.ToString();
                    esResult.StatusCode = EsResultStatus.EsClientError;
                    break;
                }
            }
            return esResult;
        }

        public void RefreshCache()
        {
            // Reloads the shared config so later requests use a changed proxy address; the cached
            // access token is not reset.
            _currentConfig = EsClientConfigUtils.ReadEsClientConfig();
        }

        private static void ExceptionLog(string content, System.Exception ex)
        {
            FileLog.LogException(LOG_NAME, content, ex);
        }

        /// <summary>
        /// Compiled away, arguments included, in builds without DEBUG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LOG_NAME, content);
        }
    }
}
