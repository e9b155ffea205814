/*
 * Implements a WCF configuration service whose single instance serves concurrent calls. Update
 * compares the incoming config with the stored one and saves it only when it differs. After
 * saving, it restarts a fixed sequence of services resolved through TryGetService and returns the
 * result as an XML string. The other update methods forward to a lazily resolved config manager
 * and turn success or any exception into an OK or EsClientError result. TestConnection builds its
 * answer from the stored config and license. Entries are written to one named log file, and debug
 * entries exist only in DEBUG builds.
 */
using Zentelix.Common;
using System;
using System.Diagnostics;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// With a single instance and multiple concurrency, every call shares this object, including
    /// the cached manager field, and calls may overlap.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    class EsClientConfigService : ServiceComponent, IEsClientConfigService
    {
        private const string LogFileName = "EsClientConfigService";
        private IEsClientConfigManager _esClientConfigManager;

        /// <summary>
        /// Resolves the manager on first access and caches it. If the lookup leaves the field null,
        /// the next access tries again. A null result makes the caller's method call throw, which
        /// the caller's catch turns into EsClientError.
        /// </summary>
        private IEsClientConfigManager EsClientConfigManager
        {
            get
            {
                if (_esClientConfigManager == null)
                {
                    TryGetService(out _esClientConfigManager);
                }
                return _esClientConfigManager;
            }
        }

        /// <summary>
        /// Unlike the other members, this returns the EsResult serialized to XML rather than the
        /// object itself.
        /// </summary>
        public string Update(EsClientConfig config)
        {
            var result = new EsResult
            {
                StatusCode = EsResultStatus.OK
            };

            try
            {
                // Reading, comparing, saving and serializing all run inside the outer try, so a
                // failure in any of them is reported as EsClientError with the exception message.
                var oldConfig = EsClientConfigUtils.ReadEsClientConfig();
                // An unchanged config returns OK at once, so no file is written and no service is
                // restarted.
                if (EsClientConfigUtils.EsClientConfigAreEqual(oldConfig, config))
                {
                    DebugLog($@"SaveEsClientConfig(OldConfig==NewConfig,Ignore):{SerializationUtils.XmlSerialize(config)}");
                    return SerializationUtils.XmlSerialize(result);
                }
                DebugLog($@"SaveEsClientConfig:{SerializationUtils.XmlSerialize(config)}");
                // Saving happens before any restart, so each service that is restarted below
                // starts up after the new config has been written.
                EsClientConfigUtils.SaveEsClientConfig(config);
                #region 启动所有服务
                //启动服务时，代理地址配置文件立刻生效，顺序不能变
                DebugLog("Restart Service IEsClientConfigManager");
                // Looks the manager up again here instead of using the cached property. A service
                // that cannot be found is skipped without a log entry.
                if (TryGetService(out IEsClientConfigManager esClientConfigManager))
                {
                    // Each restart has its own try, so one failing service is logged and the later
                    // ones are still restarted. The overall result stays OK.
                    try
                    {
                        esClientConfigManager.Stop();
                        esClientConfigManager.Start();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IEsClientConfigManager ", ex);
                    }
                }
                DebugLog("Restart Service IPluginDispatchServiceContainer");
                // Every block below follows the same pattern: resolve the service, skip it if it
                // is absent, restart it, and log any exception without stopping.
                if (TryGetService(out IPluginDispatchServiceContainer pluginDispatchServiceContainer))
                {

                    try
                    {
                        pluginDispatchServiceContainer.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IPluginDispatchServiceContaine ", ex);
                    }
                }
                DebugLog("Restart Service IDataUploadService");
                if (TryGetService(out IDataUploadService dataUploadService))
                {
                    try
                    {
                        dataUploadService.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IDataUploadService", ex);
                    }
                }
                DebugLog("Restart Service IProgramUpdateService");
                if (TryGetService(out IProgramUpdateService programUpdateService))
                {
                    try
                    {
                        programUpdateService.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IProgramUpdateService", ex);
                    }
                }
                DebugLog("Restart Service IPluginConfigUpdateService");
                if (TryGetService(out IPluginConfigUpdateService pluginConfigUpdateService))
                {
                    try
                    {
                        pluginConfigUpdateService.Restart();
                    }
                    catch (Exception ex)
                    {
                        ExceptionLog("Restart Service IPluginConfigUpdateService", ex);
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, "Update", ex);
                // This replaces the OK result built at the start, so the caller sees the error
                // status and the message text in the serialized reply.
                result = new EsResult
                {
                    StatusCode = EsResultStatus.EsClientError,
                    Result = ex.Message
                };
            }

            return SerializationUtils.XmlSerialize(result);
        }

        /// <summary>
        /// This method and the update methods after it share one pattern. Each forwards its
        /// arguments to the cached manager and returns OK, or logs the exception and returns
        /// EsClientError with no message.
        /// </summary>
        public EsResult UpdateProxyAddress(string proxyAddress)
        {
            try
            {
                DebugLog("UpdateProxyAddress");
                EsClientConfigManager.UpdateProxyAddress(proxyAddress);
                return new EsResult
                {
                    StatusCode = EsResultStatus.OK
                };
            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateProxyAddress", ex);
                return new EsResult
                {
                    StatusCode = EsResultStatus.EsClientError
                };
            }
        }


        public EsResult UpdateProxyConfig(ProxyConfig proxyConfig)
        {
            try
            {
                DebugLog("UpdateProxyAddress");
                EsClientConfigManager.UpdateProxyConfig(proxyConfig);
                return new EsResult
                {
                    StatusCode = EsResultStatus.OK
                };
            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateProxyAddress", ex);
                return new EsResult
                {
                    StatusCode = EsResultStatus.EsClientError
                };
            }
        }

        public EsResult UpdateSettingCenter(bool isSettingCenter, string settingCenterAddress)
        {
            try
            {
                DebugLog("UpdateSettingCenter");
                EsClientConfigManager.UpdateSettingCenter(isSettingCenter, settingCenterAddress);
                return new EsResult
                {
                    StatusCode = EsResultStatus.OK
                };
            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateSettingCenter", ex);
                return new EsResult
                {
                    StatusCode = EsResultStatus.EsClientError
                };
            }
        }

        /// <summary>
        /// The collection is passed to the manager as received, and a null argument is not checked
        /// here.
        /// </summary>
        public EsResult UpdateCurrentProducts(System.Collections.ObjectModel.Collection<CurrentProduct> currentProducts)
        {
            try
            {
                DebugLog("UpdateCurrentProducts");
                EsClientConfigManager.UpdateCurrentProducts(currentProducts);
                return new EsResult
                {
                    StatusCode = EsResultStatus.OK
                };

            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateCurrentProducts", ex);
                return new EsResult
                {
                    StatusCode = EsResultStatus.EsClientError
                };
            }
        }

        public EsResult UpdateCustomerAgreementState(CustomerAgreementState customerAgreementState)
        {
            try
            {
                DebugLog("UpdateCustomerAgreementState");
                EsClientConfigManager.UpdateCustomerAgreementState(customerAgreementState);
                return new EsResult
                {
                    StatusCode = EsResultStatus.OK
                };

            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateCustomerAgreementState", ex);
                return new EsResult
                {
                    StatusCode = EsResultStatus.EsClientError
                };
            }
        }

        public TestConnectionResult TestConnection()
        {
            try
            {
                DebugLog("TestConnection");
                // A missing license or agreement state makes the property reads below throw. That
                // is caught and returned as EsClientError, with none of the fields filled.
                var esClientConfig = EsClientConfigUtils.ReadEsClientConfig();
                var esLicense = LicenseUtils.ReadEsLicense();
                return new TestConnectionResult
                {
                    StatusCode = EsResultStatus.OK,
                    CustomerID = esLicense.CustomerID,
                    EsAccount = esLicense.EsAccount,
                    ServiceCode = esLicense.ServiceCode,
                    RegisterCode = esLicense.RegisterCode,
                    ProxyAddress = esClientConfig.ProxyAddress,
                    AgreeToUxImproving = esClientConfig.CustomerAgreementState.AgreeToUxImproving,
                    AgreeToE10Examination = esClientConfig.CustomerAgreementState.AgreeToE10Examination,
                    AgreeToTMS = esClientConfig.CustomerAgreementState.AgreeToTMS
                };

            }
            catch (Exception ex)
            {
                ExceptionLog("TestConnection", ex);
                return new TestConnectionResult
                {
                    StatusCode = EsResultStatus.EsClientError
                };
            }
        }

        /// <summary>
        /// Exception entries go to the same log file as debug entries, but they are written in
        /// every build.
        /// </summary>
        private void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method and the evaluation of their
        /// arguments are removed from non-DEBUG builds. The XmlSerialize calls inside the Update
        /// log messages therefore run only in DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }
    }
}
