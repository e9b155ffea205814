using Zentelix.Common;
using Zentelix.Mars.Common;
using Zentelix.SettingCenter.SysConfig;
using Zentelix.SettingCenter.SysConfig.OM;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal sealed class ProductCodeServerRoleService : ServiceComponent, IProductCodeServerRoleService
    {
        private const string LOG_NAME = "ProductCodeServerRoleService";
        private const string THREAD_NAME = "ProductCodeServerRoleService";

        /// <summary>
        /// Rebuilds the product list using the license service code as every product's customer
        /// code, then posts it with the server roles to the cloud.
        /// </summary>
        public void Reload()
        {
            EsClientConfig orgConfig = EsClientConfigUtils.ReadEsClientConfig();
            EsLicense esLicense = LicenseUtils.ReadEsLicense();
            DebugLog("Update ProductCodeServerRoleServicet Execute");

            Collection<CurrentProduct> products = new Collection<CurrentProduct>();

            foreach (var prd in orgConfig.CurrentProducts)
            {
                CurrentProduct newProduct = new CurrentProduct();
                newProduct.ProductCode = prd.ProductCode;
                newProduct.CustomerCode = esLicense.ServiceCode;
                newProduct.ErpInstallPath = prd.ErpInstallPath;
                foreach (var server in prd.ServerRoles)
                {
                    newProduct.ServerRoles.Add(server);
                }
                products.Add(newProduct);
            }




            //生成并发送云端请求
            try
            {
                string nowRegisterCode = EsClientRegisterCodeUtils.ReadNowRegisterCode();
                // When no current register code is stored yet, the license register code is saved
                // and used for both the registerCode and oriRegesterCode parameters.
                string url = string.Format(EsCloudUrlUtils.EsCloudApi + "/EsClientConfig/ProductCodeServerRole" +
                              "?customerId={0}&registerCode={1}&oriRegesterCode={2}&deviceId={3}",
                              esLicense.CustomerID, EsClientRegisterCodeUtils.ReadNowRegisterCode() == "" ? EsClientRegisterCodeUtils.SaveNowRegisterCode(esLicense.RegisterCode) : EsClientRegisterCodeUtils.ReadNowRegisterCode(), EsClientRegisterCodeUtils.ReadNowRegisterCode() == "" ? EsClientRegisterCodeUtils.SaveNowRegisterCode(esLicense.RegisterCode) : EsClientRegisterCodeUtils.ReadNowRegisterCode(), EsClientDeviceUtils.ReadEsId());


                string jsData = SerializationUtils.JsonSerialization(products);
                HttpStatusCode statusCode;
                string resultSting;
                HttpUtils.HttpPost(url, jsData, orgConfig.ProxyAddress, out statusCode, out resultSting);
                //解析返回结果
                if (statusCode == HttpStatusCode.OK && !string.IsNullOrWhiteSpace(resultSting))
                {
                    // The reply body is a JSON string in which "0" means success.
                    string responseData = SerializationUtils.JsonDeserialize<String>(resultSting);
                    if ("0".Equals(responseData))
                    {
                        DebugLog("end Update ProductCodeServerRoleServicet Execute");
                    }
                    else
                    {
                        FileLog.LogException(LOG_NAME, "GetEsClientAuthProduct response code is not zero.", new Exception(""));
                    }
                }
                else
                {
                    DebugLog("end2 Update ProductCodeServerRoleServicet Execute");
                }

            }
            catch (Exception ex)
            {
                FileLog.LogException(LOG_NAME, "Fail to ProductCodeServerRoleService", ex);
            }
        }

        [Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LOG_NAME, content);
        }
    }
}
