using Zentelix.Common;
using Zentelix.Mars.Common;
using Zentelix.SettingCenter;
using System;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// A single shared instance handles concurrent calls, so the methods must not keep per-call
    /// state in fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class EsClientLicenseService : ServiceComponent, IEsClientLicenseService
    {
        private const string LogFileName = "EsClientLicenseService";

        /// <summary>
        /// A null esAccount throws, is caught and is reported as EsClientError.
        /// </summary>
        public EsResult UpdateEsAccount(string esAccount)
        {
            try
            {
                DebugLog("UpdateEsAccount");
                EsLicense license = LicenseUtils.ReadEsLicense();
                if (!esAccount.Equals(license.EsAccount))
                {
                    license.EsAccount = esAccount;
                    LicenseUtils.SaveEsLicense(license);
                }
                return new EsResult { StatusCode = EsResultStatus.OK };
            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateEsAccount", ex);
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        public EsResult UpdateEsLicense(EsLicense license)
        {
            try
            {
                DebugLog("UpdateEsLicense");
                EsLicense dbLicense = LicenseUtils.ReadEsLicense();
                // The != here compares references, so any license received through the service is
                // saved whenever it is not null.
                if (license != null && license != dbLicense)
                {
                    LicenseUtils.SaveEsLicense(license);
                }
                return new EsResult { StatusCode = EsResultStatus.OK };
            }
            catch (Exception ex)
            {
                ExceptionLog("UpdateEsAccount", ex);
                return new EsResult { StatusCode = EsResultStatus.EsClientError };
            }
        }

        /// <summary>
        /// Writes to the log file named EsClientLicenseService.
        /// </summary>
        private void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// 除错讯息
        /// </summary>
        /// <param name="content">除错讯息内容</param>
        [System.Diagnostics.Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }
    }
}
