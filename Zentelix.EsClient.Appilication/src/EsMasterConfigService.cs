/*
 * Exposes the master configuration manager as a WCF service. Each public operation writes a debug
 * log line, passes the call to IEsMasterConfigManager and wraps the outcome in an EsResult. That
 * is OK when the manager returns, or EsClientError after the exception is logged to the
 * EsMasterConfigService log. The manager is resolved lazily on first use.
 */
using Zentelix.Common;
using Zentelix.Mars.Common;
using Zentelix.Mars.Common.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// One instance handles every call and may run calls on several threads at once. The only state
    /// it keeps is the cached manager reference.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    class EsMasterConfigService : ServiceComponent, IEsMasterConfigService
    {
        private IEsMasterConfigManager _esMasterConfigManager;
        private const string LogFileName = "EsMasterConfigService";

        private IEsMasterConfigManager EsMasterConfigManager
        {
            get
            {
                // Looked up again on each access while null. A null manager makes the next call
                // throw NullReferenceException, which the operation turns into EsClientError.
                if (_esMasterConfigManager == null)
                    TryGetService(out _esMasterConfigManager);
                return _esMasterConfigManager;
            }
        }

        public EsResult QueryProxyAddress()
        {
            try
            {
                DebugLog("QueryProxyAddress");
                // The proxy address is returned in Result, next to the OK status.
                return new EsResult { Result = EsMasterConfigManager.GetProxyAddress(), StatusCode = EsResultStatus.OK };
            }
            catch (Exception ex)
            {
                ExceptionLog("QueryProxyAddress", ex);
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        public EsResult UpdateServers(string registerId, List<Server> servers)
        {
            try
            {
                DebugLog("UpdateServers");
                // The register id and server list are passed on without any checks in this class.
                EsMasterConfigManager.UpdateServers(registerId, servers);
                return new EsResult { StatusCode = EsResultStatus.OK };
            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateServers", ex);
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        public EsResult UpdateProxyAddress(string proxyAddress)
        {
            try
            {
                DebugLog("UpdateProxyAddress");
                EsMasterConfigManager.UpdateProxyAddress(proxyAddress);
                return new EsResult { StatusCode = EsResultStatus.OK };
            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateProxyAddress", ex);
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        public EsResult UpdateProxyConfig(ProxyConfig proxyConfig)
        {
            try
            {
                DebugLog("UpdateProxyAddress");
                EsMasterConfigManager.UpdateProxyConfig(proxyConfig);
                return new EsResult { StatusCode = EsResultStatus.OK };
            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateProxyAddress", ex);
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }
        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// Conditional DEBUG removes these calls from other builds, so outside DEBUG the operations
        /// log only failures.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }
    }
}
