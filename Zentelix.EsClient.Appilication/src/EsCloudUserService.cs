/*
 * Acts as a client for a cloud user API: it queries and registers the customer account, updates
 * its password and agreement flags, and reads or sets its activation. Each public operation wraps
 * a private worker that takes a retry flag. The worker builds a URL from a template, the cloud
 * base address and the cached customer code and access token, sends it through HttpUtils with the
 * configured proxy, and maps failures to EsResultStatus values. On HTTP 401 a worker clears the
 * cached token and calls itself once more with retry false, so an operation sends at most two
 * requests. Successful registration and agreement updates are also stored through
 * IEsMasterConfigManager.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using Zentelix.Common;
using Zentelix.Mars.Common;
using Zentelix.Mars.Common.Logging;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// A single instance serves every call and may run calls concurrently, so the cached token,
    /// customer code and manager are shared by all callers.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    class EsCloudUserService : ServiceComponent, IEsCloudUserService
    {
        #region fields

        private const string LogFileName = "EsCloudUserService";

        /// <summary>
        /// In the URL templates, {0} receives EsCloudUrlUtils.EsCloudApi, {1} the customer code and
        /// {2} the access token.
        /// </summary>
        private const string EsCloudUserUrl = "{0}/EsCloudUser?customerCode={1}&accessToken={2}";

        private const string EsCloudUserRegisteredUrl = "{0}/EsCloudUser/Registered?customerCode={1}&accessToken={2}";

        /// <summary>
        /// <BaseUrl>/EsCloudUser/isactivated
        /// </summary>
        private const string EsCloudUserIsActivate = "{0}/EsCloudUser/IsActivated?customerCode={1}&accessToken={2}";

        /// <summary>
        /// <BaseUrl>/EsCloudUser/LicenseIsActivated
        /// </summary>
        private const string EsCloudUserServerIsActivate = "{0}/EsCloudUser/LicenseIsActivated?customerCode={1}&accessToken={2}&licenseCode={3}";

        /// <summary>
        /// <BaseUrl>/EsCloudUser/Activate
        /// </summary>
        private const string EsCloudUserActivate = "{0}/EsCloudUser/Activate?customerCode={1}&accessToken={2}";
        /// <summary>
        /// This is the form body for Actived. string.Format writes each bool as True or False, for
        /// example isActivated=True&amp;isAgreeToUxImproving=False.
        /// </summary>
        private const string ParamsActivate = "isActivated={0}&isAgreeToUxImproving={1}&isAgreeToE10Examination={2}&isAgreeToTMS={3}";

        //更新商业使用协议现况
        private const string EsCloudUserCustomerAgreementStateUrl = "{0}/EsCloudUser/CustomerAgreementState?customerCode={1}&accessToken={2}";

        //更新密码
        private const string EsCloudUserPasswordUrl = "{0}/EsCloudUser/Password?customerCode={1}&accessToken={2}";
        private const string ParamsUpdateAgreement = "agreeToUxImproving={0}&agreeToE10Examination={1}&agreeToTMS={2}";
        /// <summary>
        /// Used when contractEmail is null or empty. ParamsRegister2 adds contractEmail and moves
        /// the agreement flags to placeholders {4} to {6}.
        /// </summary>
        private const string ParamsRegister = "username={0}&password={1}&remark={2}&agreeToUxImproving={3}&agreeToE10Examination={4}&agreeToTMS={5}";
        private const string ParamsRegister2 = "username={0}&password={1}&remark={2}&contractEmail={3}&agreeToUxImproving={4}&agreeToE10Examination={5}&agreeToTMS={6}";
        private const string ParamsUpdatePassword = "password={0}";
        /// <summary>
        /// Set to null after a 401, so the next AccessToken read fetches a fresh token.
        /// </summary>
        private string _accessToken;
        private string _customerCode;
        private string _licenseCode;
        private IEsMasterConfigManager _esMasterConfigManager;

        #endregion

        /// <summary>
        /// Looked up lazily through TryGetService. While the lookup leaves the field null, each
        /// access tries again, and a caller that then uses it throws, which the public wrappers
        /// turn into EsClientError.
        /// </summary>
        private IEsMasterConfigManager EsMasterConfigManager
        {
            get
            {
                if (_esMasterConfigManager == null)
                    TryGetService(out _esMasterConfigManager);
                return _esMasterConfigManager;
            }
        }
        /// <summary>
        ///   輕雲客戶簡碼
        /// </summary>
        private string CustomerCode
        {
            get
            {
                // Cached after the first non-empty value. Unlike the token, this class never
                // clears it.
                if (string.IsNullOrEmpty(_customerCode))
                {
                    var licenseOperatorAddress = EsMasterConfigManager.GetLicenseOperatorServiceAddress();
                    _customerCode = LicenseUtils.GetCustomerCode();
                }
                return _customerCode;
            }
        }

        /// <summary>
        ///   輕雲存取碼
        /// </summary>
        private string AccessToken
        {
            get
            {
                // Double-checked lock: the outer test skips locking once a token is cached, and
                // the inner test stops two threads that both saw an empty token from each fetching
                // one.
                if (string.IsNullOrEmpty(_accessToken))
                {
                    lock (this)
                    {
                        if (string.IsNullOrEmpty(_accessToken))
                            _accessToken = LicenseUtils.GetAccessToken(_accessToken, EsMasterConfigManager.GetProxyAddress());
                    }
                }
                return _accessToken;
            }
        }
        private string LicenseCode
        {
            get
            {
                if (string.IsNullOrEmpty(_licenseCode))
                {
                    lock (this)
                    {
                        if (string.IsNullOrEmpty(_licenseCode))
                            _licenseCode = "";
                    }
                }
                return _licenseCode;
            }
        }

        /// <summary>
        /// Fetches the customer record. Any exception that escapes the worker, such as a failure
        /// while building the URL, is logged and returned as EsClientError.
        /// </summary>
        public EsResult Query()
        {
            try
            {
                var result = Query(true);
                // XmlSerialize runs only in DEBUG builds, because DebugLog is conditional and its
                // argument is removed along with the call.
                DebugLog(string.Format("Query,Result:{0}", SerializationUtils.XmlSerialize(result)));
                return result;
            }
            catch (Exception ex)
            {
                ExceptionLog("Query", ex);
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }

        }
        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// Percent-encodes a form value, so "a b&amp;c" becomes "a%20b%26c". Null becomes an empty
        /// string, so the key still appears with no value.
        /// </summary>
        private static string FormEncode(string value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value);
        }

        [Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }

        public EsResult UpdatePassword(string password)
        {
            // Unlike Query, this wrapper and the other plain wrappers return EsClientError without
            // logging the exception.
            try
            {
                var result = UpdatePassword(password, true);
                return result;
            }
            catch (Exception)
            {
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        public EsResult CheckRegistered()
        {
            try
            {
                var result = CheckRegistered(true);
                return result;
            }
            catch (Exception)
            {
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        /// <summary>
        /// 更新商业使用协议现况
        /// </summary>
        /// <param name="agreeToUxImproving"></param>
        /// <param name="agreeToE10Examination"></param>
        /// <param name="agreeToTMS"></param>
        /// <returns></returns>
        public EsResult UpdateCustomerAgreementState(bool agreeToUxImproving, bool agreeToE10Examination, bool agreeToTMS)
        {

            // Registered is always true; only the three agreement flags come from the caller.
            var customerAgreementState = new CustomerAgreementState()
            {
                Registered = true,
                AgreeToUxImproving = agreeToUxImproving,
                AgreeToE10Examination = agreeToE10Examination,
                AgreeToTMS = agreeToTMS
            };
            try
            {
                var result = UpdateCustomerAgreementState(customerAgreementState, true);
                // The state object is passed to Format, so its ToString output is what appears in
                // the log.
                DebugLog(string.Format("UpdateCustomerAgreementState{0},Result:{1}", customerAgreementState, SerializationUtils.XmlSerialize(result)));
                return result;
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("UpdateCustomerAgreementState{0}", customerAgreementState), ex);
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        /// <summary>
        /// The parameter order differs from the eight-argument worker: contractEmail is last here
        /// but fourth there, and the RegisterInfo overload does the reordering.
        /// </summary>
        public EsResult Register(string username, string password, string remark, bool AgreeToUxImproving, bool agreeToE10Examination, bool agreeToTMS, string contractEmail)
        {
            return Register(new RegisterInfo { Username = username, Password = password, Remark = remark, ContractEmail = contractEmail, AgreeToUxImproving = AgreeToUxImproving, AgreeToE10Examination = agreeToE10Examination, AgreeToTMS = agreeToTMS });
        }

        private EsResult Register(RegisterInfo registerInfo)
        {
            try
            {
                var result = Register(registerInfo.Username, registerInfo.Password, registerInfo.Remark, registerInfo.ContractEmail, registerInfo.AgreeToUxImproving, registerInfo.AgreeToE10Examination, registerInfo.AgreeToTMS, true);
                return result;
            }
            catch (Exception)
            {
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        /// <summary>
        /// POSTs the registration form to the EsCloudUser URL. The URL is built before the try
        /// block, so an exception while getting the customer code or token goes to the wrapper and
        /// becomes EsClientError, not a mapped HTTP status.
        /// </summary>
        private EsResult Register(string username, string password, string remark, string contractEmail, bool agreeToUxImproving, bool agreeToE10Examination, bool agreeToTMS, bool retry)
        {
            var result = new EsResult();
            var requestUrl = string.Format(EsCloudUserUrl, EsCloudUrlUtils.EsCloudApi, CustomerCode, AccessToken);
            string requestParams;
            //增量abf客户没有contractEmail
            if (string.IsNullOrEmpty(contractEmail))
            {
                requestParams = string.Format(ParamsRegister, FormEncode(username), FormEncode(password), FormEncode(remark), agreeToUxImproving, agreeToE10Examination, agreeToTMS);
            }
            else
            {
                requestParams = string.Format(ParamsRegister2, FormEncode(username), FormEncode(password), FormEncode(remark), FormEncode(contractEmail), agreeToUxImproving, agreeToE10Examination, agreeToTMS);
            }

            // Starts at 0. HttpUtils sets it through the out parameter; if it throws before doing
            // so, the value stays 0, which falls through to EsCloudError.
            var statusCode = (HttpStatusCode)0;
            try
            {
                string content;
                HttpUtils.HttpFormPost(requestUrl, requestParams, EsMasterConfigManager.GetProxyAddress(), out statusCode, out content);
                var customerAgreementState = new CustomerAgreementState()
                {
                    Registered = true,
                    AgreeToUxImproving = agreeToUxImproving,
                    AgreeToE10Examination = agreeToE10Examination,
                    AgreeToTMS = agreeToTMS
                };
                // Runs only when the POST returned without throwing. It records locally that the
                // customer is registered, together with the flags that were submitted.
                EsMasterConfigManager.SetCustomerAgreementState(customerAgreementState);
                result.StatusCode = EsResultStatus.OK;
                result.Result = content;
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("Register:{0}", requestUrl), ex);

                // Worked case: the first call with retry true gets 401, clears _accessToken and
                // recurses with retry false. That call's AccessToken read fetches a new token, and
                // a second 401 returns Unauthorize.
                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    if (retry)
                    {
                        _accessToken = null;
                        return Register(username, password, remark, contractEmail, agreeToUxImproving, agreeToE10Examination, agreeToTMS, false);
                    }
                    result.StatusCode = EsResultStatus.Unauthorize;
                    return result;
                }

                // A 404 maps to EsCloudNotFound, and any other status, including 0, maps to
                // EsCloudError. Neither of these is retried.
                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.StatusCode = EsResultStatus.EsCloudNotFound;
                    return result;
                }

                result.StatusCode = EsResultStatus.EsCloudError;
            }
            return result;
        }

        /// <summary>
        /// GETs the customer record from the EsCloudUser URL and returns the raw response body in
        /// Result. It uses the same one-retry-on-401 and status mapping as Register.
        /// </summary>
        private EsResult Query(bool retry)
        {
            var result = new EsResult();
            var requestUrl = string.Format(EsCloudUserUrl, EsCloudUrlUtils.EsCloudApi, CustomerCode, AccessToken);

            var statusCode = (HttpStatusCode)0;
            try
            {
                string content;
                HttpUtils.HttpGet(requestUrl, EsMasterConfigManager.GetProxyAddress(), out statusCode, out content);
                result.StatusCode = EsResultStatus.OK;
                result.Result = content;
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("Query:{0}", requestUrl), ex);

                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    if (retry)
                    {
                        _accessToken = null;
                        return Query(false);
                    }
                    result.StatusCode = EsResultStatus.Unauthorize;
                    return result;
                }

                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.StatusCode = EsResultStatus.EsCloudNotFound;
                    return result;
                }

                result.StatusCode = EsResultStatus.EsCloudError;
            }
            return result;
        }

        /// <summary>
        /// PUTs the percent-encoded new password as a form to the Password URL, with the same retry
        /// and status mapping.
        /// </summary>
        private EsResult UpdatePassword(string password, bool retry)
        {
            var result = new EsResult();
            var requestUrl = string.Format(EsCloudUserPasswordUrl, EsCloudUrlUtils.EsCloudApi, CustomerCode, AccessToken);
            var requestParams = string.Format(ParamsUpdatePassword, FormEncode(password));
            var statusCode = (HttpStatusCode)0;
            try
            {
                string content;
                HttpUtils.HttpFormPut(requestUrl, requestParams, EsMasterConfigManager.GetProxyAddress(), out statusCode, out content);
                result.StatusCode = EsResultStatus.OK;
                result.Result = content;
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("UpdatePassword:{0}", requestUrl), ex);

                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    if (retry)
                    {
                        _accessToken = null;
                        return UpdatePassword(password, false);
                    }
                    result.StatusCode = EsResultStatus.Unauthorize;
                    return result;
                }

                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.StatusCode = EsResultStatus.EsCloudNotFound;
                    return result;
                }

                result.StatusCode = EsResultStatus.EsCloudError;
            }
            return result;
        }

        /// <summary>
        /// GETs the Registered URL and returns its raw body, with the same retry and status
        /// mapping.
        /// </summary>
        private EsResult CheckRegistered(bool retry)
        {
            var result = new EsResult();
            var requestUrl = string.Format(EsCloudUserRegisteredUrl, EsCloudUrlUtils.EsCloudApi, CustomerCode, AccessToken);

            var statusCode = (HttpStatusCode)0;
            try
            {
                string content;
                HttpUtils.HttpGet(requestUrl, EsMasterConfigManager.GetProxyAddress(), out statusCode, out content);
                result.StatusCode = EsResultStatus.OK;
                result.Result = content;
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("CheckRegistered:{0}", requestUrl), ex);

                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    if (retry)
                    {
                        _accessToken = null;
                        return CheckRegistered(false);
                    }
                    result.StatusCode = EsResultStatus.Unauthorize;
                    return result;
                }

                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.StatusCode = EsResultStatus.EsCloudNotFound;
                    return result;
                }

                result.StatusCode = EsResultStatus.EsCloudError;
            }
            return result;
        }
        /// <summary>
        /// PUTs the three agreement flags, written as True or False. Only when the PUT does not
        /// throw is the same state object stored locally through the config manager.
        /// </summary>
        private EsResult UpdateCustomerAgreementState(CustomerAgreementState customerAgreementState, bool retry)
        {
            var result = new EsResult();
            var requestUrl = string.Format(EsCloudUserCustomerAgreementStateUrl, EsCloudUrlUtils.EsCloudApi, CustomerCode, AccessToken);
            var requestParams = string.Format(ParamsUpdateAgreement, customerAgreementState.AgreeToUxImproving, customerAgreementState.AgreeToE10Examination, customerAgreementState.AgreeToTMS);
            var statusCode = (HttpStatusCode)0;
            try
            {
                string content;
                HttpUtils.HttpFormPut(requestUrl, requestParams, EsMasterConfigManager.GetProxyAddress(), out statusCode, out content);

                EsMasterConfigManager.SetCustomerAgreementState(customerAgreementState);
                result.StatusCode = EsResultStatus.OK;
                result.Result = content;
            }
            catch (Exception ex)
            {
                // This worker logs the form body as well as the URL.
                ExceptionLog(string.Format("UpdateCustomerAgreementState:{0}[{1}]", requestUrl, requestParams), ex);

                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    if (retry)
                    {
                        _accessToken = null;
                        return UpdateCustomerAgreementState(customerAgreementState, false);
                    }
                    result.StatusCode = EsResultStatus.Unauthorize;
                    return result;
                }

                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.StatusCode = EsResultStatus.EsCloudNotFound;
                    return result;
                }

                result.StatusCode = EsResultStatus.EsCloudError;
            }
            return result;
        }


        /// <summary>
        /// Builds the local agreement state from an activation check and, if the customer is
        /// active, a customer query. It returns false when the check fails or its body is not a
        /// bool. bool.TryParse accepts true or false in any case, with surrounding whitespace, so a
        /// body of "1" returns false. When active, a failed Query still returns true with all flags
        /// false. A body that fails JSON deserialization throws to the caller.
        /// </summary>
        public bool TryGetCustomerAgreementState(out CustomerAgreementState customerAgreementState)
        {
            // These defaults are returned as they are on the false path, and the flags keep them
            // when Query fails.
            customerAgreementState = new CustomerAgreementState()
            {
                Registered = true,
                Actived = false,
                AgreeToUxImproving = false,
                AgreeToE10Examination = false,
                AgreeToTMS = false
            };
            var actiived = CheckActived();
            if (actiived.StatusCode == EsResultStatus.OK)
            {
                bool actived;
                if (bool.TryParse(actiived.Result, out actived))
                {
                    customerAgreementState.Actived = actived;
                    if (actived)
                    {
                        var result = Query();
                        if (result.StatusCode == EsResultStatus.OK)
                        {
                            // Result holds the raw JSON from the Query GET. Only the three
                            // agreement flags are copied from it.
                            var customerInfo = SerializationUtils.JsonDeserialize<CustomerInfo>(result.Result);
                            customerAgreementState.AgreeToUxImproving = customerInfo.AgreeToUxImproving;
                            customerAgreementState.AgreeToE10Examination = customerInfo.AgreeToE10Examination;
                            customerAgreementState.AgreeToTMS = customerInfo.AgreeToTMS;
                        }
                    }
                    else
                    {
                        customerAgreementState.AgreeToUxImproving = false;
                        customerAgreementState.AgreeToE10Examination = false;
                        customerAgreementState.AgreeToTMS = false;
                    }
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// GETs the IsActivated URL and returns its raw body, with the same retry and status
        /// mapping. TryGetCustomerAgreementState parses that body as a bool.
        /// </summary>
        private EsResult CheckActived(bool retry)
        {
            var result = new EsResult();
            var requestUrl = string.Format(EsCloudUserIsActivate, EsCloudUrlUtils.EsCloudApi, CustomerCode, AccessToken);

            var statusCode = (HttpStatusCode)0;
            try
            {
                string content;
                HttpUtils.HttpGet(requestUrl, EsMasterConfigManager.GetProxyAddress(), out statusCode, out content);
                result.StatusCode = EsResultStatus.OK;
                result.Result = content;
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("CheckActived:{0}", requestUrl), ex);

                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    if (retry)
                    {
                        _accessToken = null;
                        return CheckActived(false);
                    }
                    result.StatusCode = EsResultStatus.Unauthorize;
                    return result;
                }

                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.StatusCode = EsResultStatus.EsCloudNotFound;
                    return result;
                }

                result.StatusCode = EsResultStatus.EsCloudError;
            }
            return result;
        }

        public EsResult CheckServerActived()
        {
            try
            {
                var result = CheckServerActived(true);
                return result;
            }
            catch (Exception)
            {
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        /// <summary>
        /// Uses the same GET, the same single retry after clearing the token on 401, and the same
        /// status mapping as CheckActived.
        /// </summary>
        private EsResult CheckServerActived(bool retry)
        {
            var result = new EsResult();
            var requestUrl = string.Format(EsCloudUserIsActivate, EsCloudUrlUtils.EsCloudApi, CustomerCode, AccessToken, LicenseCode);

            var statusCode = (HttpStatusCode)0;
            try
            {
                string content;
                HttpUtils.HttpGet(requestUrl, EsMasterConfigManager.GetProxyAddress(), out statusCode, out content);
                result.StatusCode = EsResultStatus.OK;
                result.Result = content;
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("CheckActived:{0}", requestUrl), ex);

                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    if (retry)
                    {
                        _accessToken = null;
                        return CheckServerActived(false);
                    }
                    result.StatusCode = EsResultStatus.Unauthorize;
                    return result;
                }

                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.StatusCode = EsResultStatus.EsCloudNotFound;
                    return result;
                }

                result.StatusCode = EsResultStatus.EsCloudError;
            }
            return result;
        }

        /// <summary>
        /// An exception that escapes the worker, such as one from building the URL, becomes
        /// EsClientError without being logged.
        /// </summary>
        public EsResult CheckActived()
        {
            try
            {
                var result = CheckActived(true);
                return result;
            }
            catch (Exception)
            {
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        /// <summary>
        /// Active calls the worker Actived, which POSTs the activation flag and the three agreement
        /// flags as a form. Unlike Register, it does not store the agreement state locally.
        /// </summary>
        public EsResult Active(bool isActivated, bool isAgreeToUxImproving, bool isAgreeToE10Examination, bool isAgreeToTMS)
        {
            try
            {
                var result = Actived(true, isActivated, isAgreeToUxImproving, isAgreeToE10Examination, isAgreeToTMS);
                return result;
            }
            catch (Exception)
            {
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        private EsResult Actived(bool retry, bool isActivated, bool isAgreeToUxImproving, bool isAgreeToE10Examination, bool isAgreeToTMS)
        {
            var result = new EsResult();
            var requestUrl = string.Format(EsCloudUserActivate, EsCloudUrlUtils.EsCloudApi, CustomerCode, AccessToken);

            var requestParams = string.Format(ParamsActivate, isActivated, isAgreeToUxImproving, isAgreeToE10Examination, isAgreeToTMS);
            var statusCode = (HttpStatusCode)0;
            try
            {
                string content;
                HttpUtils.HttpFormPost(requestUrl, requestParams, EsMasterConfigManager.GetProxyAddress(), out statusCode, out content);
                result.StatusCode = EsResultStatus.OK;
                result.Result = content;
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("Actived:{0}", requestUrl), ex);

                if (statusCode == HttpStatusCode.Unauthorized)
                {
                    if (retry)
                    {
                        _accessToken = null;
                        return Actived(false, isActivated, isAgreeToUxImproving, isAgreeToE10Examination, isAgreeToTMS);
                    }
                    result.StatusCode = EsResultStatus.Unauthorize;
                    return result;
                }

                if (statusCode == HttpStatusCode.NotFound)
                {
                    result.StatusCode = EsResultStatus.EsCloudNotFound;
                    return result;
                }

                result.StatusCode = EsResultStatus.EsCloudError;
            }
            return result;
        }
    }
}
