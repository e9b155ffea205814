using Zentelix.Common;
using Zentelix.Common.Util;
using Zentelix.Mars.AutoUpdate;
using System;
using System.Linq;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// One shared instance serves concurrent calls, so members must keep no per-call state in
    /// fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class EsClientCustomerIssueService : ServiceComponent, IEsClientCustomerIssueService
    {
        private const string LogFileName = "EsClientCustomerIssueService";

        public void UploadIssue(string data,out string responseData,out bool successed)
        {
            // Failure is the default, kept when no upload service is found or the upload throws;
            // only a throw is logged.
            successed = false;
            responseData = "";
            IDataUploadService componentServcie;
            if (TryGetService(out componentServcie))
            {
                try
                {
                    componentServcie.RequestDerictUpload("CustomerIssues", data,out responseData);
                    successed = true;
                }
                catch (Exception ex)
                {
                    this.ExceptionLog("IDataUploadService", ex);
                }
                
            }
        }

        public void GetCustomerInfo(out string customerCode,out string accessToken,out string proxyAddress)
        {
            var config = EsClientConfigUtils.ReadEsClientConfig();
            customerCode = LicenseUtils.GetCustomerCode();
            // The token is requested for the same proxy address that is returned, taken from one
            // config read.
            accessToken = LicenseUtils.GetAccessToken(config.ProxyAddress);
            proxyAddress = config.ProxyAddress;
        }
    
        private void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }
    }
}
