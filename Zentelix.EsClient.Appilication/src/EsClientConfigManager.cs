using Zentelix.Mars.Common;
using Zentelix.SettingCenter.SysConfig;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Text;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Keeps the local client configuration in step with the cloud service, persists changes as XML
    /// and restarts the dependent services that read it.
    /// </summary>
    internal sealed class EsClientConfigManager : EsClientSyncEsCloudConfigBase, IEsClientConfigManager
    {
        private const string LOG_NAME = "EsClientConfigManager";
        private const string THREAD_NAME = "EsClientConfigManager";
        /// <summary>
        /// Static, so every instance serialises its writes to the one shared configuration file.
        /// </summary>
        private static readonly object _lockObj = new object();
        /// <summary>
        /// Placeholder 3 is the device id and comes before customer and register code in the path;
        /// the fifth argument passed to Format is not used.
        /// </summary>
        private const string EsClientConfigGetUrl = "{0}/EsClientConfig/{3}?customerId={1}&regesterCode={2}";

        protected override string LogFileName
        {
            get { return LOG_NAME; }
        }

        protected override string ThreadName
        {
            get { return THREAD_NAME; }
        }

        /// <summary>
        /// Stores the proxy address, derives the message queue address from its host, then restarts
        /// every service that connects through the proxy. The restarts happen even when nothing
        /// changed.
        /// </summary>
        public void UpdateProxyAddress(string proxyAddress)
        {
            try
            {
                EsClientConfig esClientConfig = EsClientConfig;
                DebugLog(string.Format("UpdateProxyAddress:{0}", proxyAddress));
                // Checked once without the lock to skip locking in the common case, then again
                // inside it so that two callers do not both save.
                if (!string.Equals(esClientConfig.ProxyAddress, proxyAddress))
                {
                    lock (_lockObj)
                    {
                        if (!string.Equals(esClientConfig.ProxyAddress, proxyAddress))
                        {
                            esClientConfig.ProxyAddress = proxyAddress;
                            SaveEsClientConfig(esClientConfig);
                        }
                    }
                }



                var mqAddress = proxyAddress;
                try
                {
                    var addrArr = mqAddress.Split(':');
                    if (addrArr.Length > 0)
                        mqAddress = addrArr[0] + ":13129";
                }
                catch (Exception ex)
                {
                    ExceptionLog("Nginx代理服务器更新失败", ex);
                }            

                if (!string.Equals(esClientConfig.MqAddress, mqAddress))
                {
                    lock (_lockObj)
                    {
                        if (!string.Equals(esClientConfig.MqAddress, mqAddress))
                        {
                            esClientConfig.MqAddress = mqAddress;
                            SaveEsClientConfig(esClientConfig);
                        }
                    }
                }



                // Each restart has its own try block, so one failing service does not stop the
                // others from restarting.
                DebugLog("Restart Service IPluginDispatchServiceContainer");
                IPluginDispatchServiceContainer pluginDispatchSrv;
                if (TryGetService(out pluginDispatchSrv))
                {
                    try
                    {
                        pluginDispatchSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IPluginDispatchServiceContaine ", ex);
                    }
                }

                DebugLog("Restart Service IRemotePluginDispatchService");
                IRemotePluginDispatchService remotePluginDispatchSrv;
                if (TryGetService(out remotePluginDispatchSrv))
                {
                    try
                    {
                        remotePluginDispatchSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IRemotePluginDispatchService ", ex);
                    }
                }

                DebugLog("Restart Service IDataUploadService");
                IDataUploadService uploadSrv;
                if (TryGetService(out uploadSrv))
                {
                    try
                    {
                        uploadSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IDataUploadService", ex);
                    }
                }

                DebugLog("Restart Service IProgramUpdateService");
                IProgramUpdateService programUpdateSrv;
                if (TryGetService(out programUpdateSrv))
                {
                    try
                    {
                        programUpdateSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IProgramUpdateService", ex);
                    }
                }

                DebugLog("Restart Service IPluginConfigUpdateService");
                IPluginConfigUpdateService pluginUpdateSrv;
                if (TryGetService(out pluginUpdateSrv))
                {
                    try
                    {
                        pluginUpdateSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IPluginConfigUpdateService", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateProxyAddress", ex);
            }
        }

        /// <summary>
        /// Writes the proxy file and sets the process default proxy under the shared lock, then
        /// restarts the same services as UpdateProxyAddress and refreshes the SNMP and local
        /// caches.
        /// </summary>
        public void UpdateProxyConfig(ProxyConfig proxyConfig)
        {
            try
            {
                DebugLog(string.Format("UpdateProxyAddress:{0}", Newtonsoft.Json.JsonConvert.SerializeObject(proxyConfig)));
                lock (_lockObj)
                {
                    //写入到约定的代理配置文件
                    ProxySetHelper.SaveProxyConfig(proxyConfig);

                     //设置进程的默认代理
                    ProxySetHelper.SetGlobalProxy(proxyConfig);
                }

                
                DebugLog("Restart Service IPluginDispatchServiceContainer");
                IPluginDispatchServiceContainer pluginDispatchSrv;
                if (TryGetService(out pluginDispatchSrv))
                {
                    try
                    {
                        pluginDispatchSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IPluginDispatchServiceContaine ", ex);
                    }
                }

                DebugLog("Restart Service IRemotePluginDispatchService");
                IRemotePluginDispatchService remotePluginDispatchSrv;
                if (TryGetService(out remotePluginDispatchSrv))
                {
                    try
                    {
                        remotePluginDispatchSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IRemotePluginDispatchService ", ex);
                    }
                }

                DebugLog("Restart Service IDataUploadService");
                IDataUploadService uploadSrv;
                if (TryGetService(out uploadSrv))
                {
                    try
                    {
                        uploadSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IDataUploadService", ex);
                    }
                }

                DebugLog("Restart Service IProgramUpdateService");
                IProgramUpdateService programUpdateSrv;
                if (TryGetService(out programUpdateSrv))
                {
                    try
                    {
                        programUpdateSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IProgramUpdateService", ex);
                    }
                }

                DebugLog("Restart Service IPluginConfigUpdateService");
                IPluginConfigUpdateService pluginUpdateSrv;
                if (TryGetService(out pluginUpdateSrv))
                {
                    try
                    {
                        pluginUpdateSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IPluginConfigUpdateService", ex);
                    }
                }

                ISnmpConfigService sysSnmpCfg;
                if (TryGetService(out sysSnmpCfg))
                {
                    // Only refreshed when the SNMP service also supports cache refresh; otherwise
                    // it is silently skipped.
                    ISupportRefreshCache sysSnmpCfgCache = sysSnmpCfg as ISupportRefreshCache;
                    if (sysSnmpCfgCache != null)
                    {
                        try
                        {
                            sysSnmpCfgCache.RefreshCache();
                        }
                        catch (Exception ex)
                        {
                            ExceptionLog("Refresh Service ISnmpConfigService", ex);
                        }
                    }
                }

                RefreshCache();

            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateProxyAddress", ex);
            }
        }

        /// <summary>
        /// Saves only when the flag or the address actually changed. Unlike the other update
        /// methods, nothing is restarted.
        /// </summary>
        public void UpdateSettingCenter(bool isSettingCenter, string settingCenterAddress)
        {
            EsClientConfig esClientConfig = EsClientConfig;
            DebugLog(string.Format("UpdateSettingCenter:{0}", settingCenterAddress));
            if (!object.Equals(esClientConfig.IsSettingCenter, isSettingCenter) || !string.Equals(esClientConfig.SettingCenterAddress, settingCenterAddress))
            {
                lock (_lockObj)
                {
                    if (!object.Equals(esClientConfig.IsSettingCenter, isSettingCenter) || !string.Equals(esClientConfig.SettingCenterAddress, settingCenterAddress))
                    {
                        esClientConfig.IsSettingCenter = isSettingCenter;
                        esClientConfig.SettingCenterAddress = settingCenterAddress;
                        SaveEsClientConfig(esClientConfig);
                    }
                }
            }
        }

        public void UpdateCurrentProducts(Collection<CurrentProduct> currentProducts)
        {
            DebugLog(string.Format("UpdateCurrentProducts:{0}", SerializationUtils.JsonSerialization(currentProducts)));
            bool restartDispatcher = false;
            EsClientConfig esClientConfig = EsClientConfig;
            // object.Equals on collections compares references, so any new collection instance
            // counts as a change and causes a save and a dispatcher restart.
            if (!object.Equals(esClientConfig.CurrentProducts, currentProducts))
            {
                lock (_lockObj)
                {
                    if (!object.Equals(esClientConfig.CurrentProducts, currentProducts))
                    {
                        esClientConfig.CurrentProducts = currentProducts;
                        SaveEsClientConfig(esClientConfig);
                        restartDispatcher = true;
                    }
                }

                if (restartDispatcher)
                {
                    DebugLog("Restart Service IPluginDispatchServiceContainer");
                    IPluginDispatchServiceContainer pluginDispatchSrv;
                    if (TryGetService(out pluginDispatchSrv))
                    {
                        try
                        {
                            pluginDispatchSrv.Restart();
                        }
                        catch (Exception ex)
                        {
                            ExceptionLog("Restart Service IPluginDispatchServiceContaine ", ex);
                        }
                    }
                }
            }
        }

        public void UpdateCustomerAgreementState(CustomerAgreementState customerAgreementState)
        {
            DebugLog(string.Format("UpdateCustomerAgreementState:{0}", SerializationUtils.JsonSerialization(customerAgreementState)));
            bool restartDispatcher = false;
            EsClientConfig esClientConfig = EsClientConfig;
            // Also a reference comparison, so each newly deserialised state triggers a save and a
            // restart.
            if (!object.Equals(esClientConfig.CustomerAgreementState, customerAgreementState))
            {
                lock (_lockObj)
                {
                    if (!object.Equals(esClientConfig.CustomerAgreementState, customerAgreementState))
                    {
                        esClientConfig.CustomerAgreementState = customerAgreementState;
                        SaveEsClientConfig(esClientConfig);
                        restartDispatcher = true;
                    }
                }

                if (restartDispatcher)
                {
                    DebugLog("Restart Service IPluginDispatchServiceContainer");
                    IPluginDispatchServiceContainer pluginDispatchSrv;
                    if (TryGetService(out pluginDispatchSrv))
                    {
                        try
                        {
                            pluginDispatchSrv.Restart();
                        }
                        catch (Exception ex)
                        {
                            ExceptionLog("Restart Service IPluginDispatchServiceContaine ", ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one sync pass: it fetches the client configuration and the authorised products
        /// separately, merges both into the local copy under the lock, saves once, and restarts the
        /// dispatcher outside the lock.
        /// </summary>
        protected override void DoUpdate()
        {
            DebugLog("UpdateEsClientConfig Execute");
            EsClientConfig reConfig = null;
            EsClientConfig orgConfig = EsClientConfig;
            string customerId = LicenseUtils.GetCustomerID();
            string registerCode = LicenseUtils.GetRegisterCode();
            string esId = EsClientDeviceUtils.ReadEsId();
            string proxyAddress = orgConfig.ProxyAddress;
            string token = LicenseUtils.GetAccessToken(proxyAddress);
            // The token is passed to Format but the pattern has no placeholder for it, so this
            // request carries no token.
            string url = string.Format(EsClientConfigGetUrl, EsCloudUrlUtils.EsCloudApi, customerId, registerCode, esId, token);
            HttpStatusCode statusCode = default(HttpStatusCode);
            try
            {
                DebugLog("GetEsClientConfigFromEsCloud");
                string resultSting;
                HttpUtils.HttpGet(url, proxyAddress, out statusCode, out resultSting);
                //解析返回结果
                if (statusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(resultSting))
                {
                    reConfig = SerializationUtils.JsonDeserialize<EsClientConfig>(resultSting);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("Query:{0}", url), ex);
            }

            // The same statusCode variable is reused, so a failure in the first request does not
            // affect this one.
            url = GetAuthProductUrl(customerId, esId, registerCode, token);
            Collection<string> newAuthProducts = null;
            // A separate flag, so that a failed request never clears the stored products; a
            // successful reply that has a null list still counts.
            bool getAuthProductSuc = false;
            try
            {
                DebugLog("GetEsClientAuthProductConfigFromEsCloud");
                string resultSting;
                HttpUtils.HttpGet(url, proxyAddress, out statusCode, out resultSting);
                //解析返回结果
                if (statusCode == HttpStatusCode.OK && !string.IsNullOrWhiteSpace(resultSting))
                {
                    EsClientAuthProductResponse responseData = SerializationUtils.JsonDeserialize<EsClientAuthProductResponse>(resultSting);
                    string responseCode = responseData.Code;
                    // The service reports success in the body with the code "0", even when the
                    // HTTP status is OK.
                    if ("0".Equals(responseCode))
                    {
                        newAuthProducts = responseData.ProductCodes;
                        getAuthProductSuc = true;
                    }
                    else
                    {
                        ExceptionLog("GetEsClientAuthProduct response code is not zero." + responseCode, new Exception(responseData.ErrMsg));
                    }
                }
            }
            catch (Exception ex)
            {
                // The URL is rebuilt with the token masked so that the access token never reaches
                // the log.
                ExceptionLog(string.Format("Query:{0}", GetAuthProductUrl(customerId, esId, registerCode, "***")), ex);
            }

            bool isSettingItem = false;
            bool restartDispatcher = false;
            lock (_lockObj)
            {
                // 确保原配置每个产品都有客户代码，无则以授权文件为准
                try
                {
                    // Fills in a missing customer code from the license on each pass; if
                    // CurrentProducts is null, the throw is caught and logged.
                    foreach (var cp in orgConfig.CurrentProducts)
                    {
                        if (string.IsNullOrEmpty(cp.CustomerCode))
                        {
                            cp.CustomerCode = LicenseUtils.GetCustomerCode();
                            isSettingItem = true;
                            restartDispatcher = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ExceptionLog("", ex);
                }

                // Only the setting center address and the agreement state are taken from the
                // cloud; the proxy and product fields stay local.
                if (reConfig != null)
                {
                    if (!string.Equals(orgConfig.SettingCenterAddress, reConfig.SettingCenterAddress))
                    {
                        orgConfig.SettingCenterAddress = reConfig.SettingCenterAddress;
                        isSettingItem = true;
                    }
                    if (!IsEqualCustomerAgreementState(orgConfig.CustomerAgreementState, reConfig.CustomerAgreementState))
                    {
                        orgConfig.CustomerAgreementState = reConfig.CustomerAgreementState;
                        isSettingItem = true;
                        restartDispatcher = true;
                    }
                }

                if (getAuthProductSuc)
                {
                    if (!IsEqualAuthProduct(orgConfig.AuthProducts, newAuthProducts))
                    {
                        orgConfig.AuthProducts = newAuthProducts;
                        DebugLog("Changed AuthProducts");
                        isSettingItem = true;
                        restartDispatcher = true;
                    }
                }

                if (isSettingItem)
                {
                    DebugLog("SaveEsClientConfig");
                    SaveEsClientConfig(orgConfig);
                }
                else
                {
                    DebugLog("NoUpdate EsClientConfig");
                }
            }

            // Runs after the lock is released, so that restarting the dispatcher does not hold up
            // other configuration writers.
            if (restartDispatcher)
            {
                DebugLog("Restart Service IPluginDispatchServiceContainer");
                IPluginDispatchServiceContainer pluginDispatchSrv;
                if (TryGetService(out pluginDispatchSrv))
                {
                    try
                    {
                        pluginDispatchSrv.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IPluginDispatchServiceContaine ", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The access token is placed in the query string; callers pass "***" in its place to get a
        /// URL that is safe to log.
        /// </summary>
        private string GetAuthProductUrl(string customerId, string esId, string registerCode, string token)
        {
            StringBuilder sbProductUrl = new StringBuilder(EsCloudUrlUtils.EsCloudApi);
            sbProductUrl.Append("/mc/auth/product/code/");
            sbProductUrl.Append(customerId);
            sbProductUrl.Append("/");
            sbProductUrl.Append(esId);
            sbProductUrl.Append("/");
            sbProductUrl.Append(registerCode);
            sbProductUrl.Append("?token=");
            sbProductUrl.Append(token);
            return sbProductUrl.ToString();
        }

        /// <summary>
        /// A null new state counts as equal, so a reply without a state never clears the stored
        /// one.
        /// </summary>
        private bool IsEqualCustomerAgreementState(CustomerAgreementState currentState, CustomerAgreementState newState)
        {
            if (newState == null)
                return true;
            if (currentState == null)
                return false;

            if (currentState.Actived == newState.Actived
                && currentState.Registered == newState.Registered
                && currentState.AgreeToE10Examination == newState.AgreeToE10Examination
                && currentState.AgreeToUxImproving == newState.AgreeToUxImproving
                && currentState.AgreeToTMS == newState.AgreeToTMS)
                return true;
            return false;
        }

        /// <summary>
        /// Compared as sets of the same size, ignoring order. With duplicates, ["a","a"] against
        /// ["a","b"] returns false, because "a" is removed on the first hit.
        /// </summary>
        private bool IsEqualAuthProduct(Collection<string> authProducts, Collection<string> newList)
        {
            if (authProducts == null
                && newList != null)
            {
                return false;
            }
            else if (authProducts != null
                && newList == null)
            {
                return false;
            }
            else if (authProducts == null
                && newList == null)
            {
                return true;
            }

            if (authProducts.Count != newList.Count)
            {
                return false;
            }
            HashSet<string> authProductHash = new HashSet<string>(authProducts);
            foreach (var p in newList)
            {
                if (authProductHash.Contains(p))
                {
                    authProductHash.Remove(p);
                }
                else
                {
                    return false;
                }
            }
            if (authProductHash.Count != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A failed write is logged and swallowed, so the in-memory change can stay ahead of the
        /// file.
        /// </summary>
        private void SaveEsClientConfig(EsClientConfig config)
        {
            try
            {
                File.WriteAllText(PathUtils.EsClientConfigPath, SerializationUtils.XmlSerialize(config));
            }
            catch (Exception ex)
            {
                ExceptionLog("SaveEsClientConfig", ex);
            }
        }
    }
}
