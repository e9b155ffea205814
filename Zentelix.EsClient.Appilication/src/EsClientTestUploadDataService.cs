using Zentelix.Common;
using Zentelix.Mars.Common;
using Zentelix.SettingCenter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Sends a heartbeat and then one test upload for each distinct customer code, and returns the
    /// send timestamp as the result.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal sealed class EsClientTestUploadDataService : ServiceComponent, IEsClientTestUploadDataService
    {
        public EsResult ExecuteTest()
        {
            EsResult result = new EsResult();
            try
            {
                IRemotePluginDispatchService pluginDispatchSrv;
                if (!TryGetService<IRemotePluginDispatchService>(null, out pluginDispatchSrv))
                {
                    result.StatusCode = EsResultStatus.EsClientError;
                    result.Result = "not get IRemotePluginDispatchService";
                    return result;
                }

                // A direct cast, so any other implementation of the interface throws here and the
                // call is reported as EsClientError.
                RemotePluginDispatchService remotePluginDispatchSrv = (RemotePluginDispatchService)pluginDispatchSrv;

                DateTime now = System.DateTime.Now;
                // Because the pattern is digits only, it parses as a decimal; for example,
                // 14:03:05.42 on a given day gives yyyyMMdd140305.42.
                string timeStamp = now.ToString("yyyyMMddHHmmss.ff", System.Globalization.CultureInfo.InvariantCulture);
                decimal elapsedMillionSecond = decimal.Parse(timeStamp, System.Globalization.CultureInfo.InvariantCulture);

                EsClientConfig config = EsClientConfigUtils.ReadEsClientConfig();
                string esId = EsClientDeviceUtils.ReadEsId();

                string typeKey = "HeartBeat";
                DispatchMessage heartBeatDispatchMessage = new DispatchMessage()
                {
                    header = new DispatchMessageHeader() { typeKey = typeKey, deviceId = esId },
                    body = new DispatchMessageBody()
                };

                // If the heartbeat fails, the upload test does not run, and the plugin's error
                // message is returned.
                if (!ExecutePluginCore(remotePluginDispatchSrv, heartBeatDispatchMessage, typeKey, ref result))
                {
                    //报错
                    return result;
                }                

                typeKey = "TestUploadData";
                HashSet<string> customerCodeHash = new HashSet<string>();
                foreach (var cp in config.CurrentProducts)
                {
                    var serviceCode = cp.CustomerCode;
                    // Only the first product for each customer code is tested; later products with
                    // the same code are skipped.
                    if (customerCodeHash.Contains(serviceCode))
                        continue;

                    DispatchMessage dispatchMessage = new DispatchMessage()
                    {
                        header = new DispatchMessageHeader()
                        {
                            typeKey = typeKey,
                            serviceCode = serviceCode,
                            productParam = new ProductParam() { productCode = cp.ProductCode },
                            deviceId = esId
                        },
                        body = new DispatchMessageBody()
                        {
                            content = timeStamp
                        }
                    };

                    if (!ExecutePluginCore(remotePluginDispatchSrv, dispatchMessage, typeKey, ref result))
                    {
                        //报错
                        return result;
                    }

                    // The code is added only after a successful send, but any failure returns at
                    // once, so a retry never happens.
                    customerCodeHash.Add(serviceCode);
                }

                result.StatusCode = EsResultStatus.OK;

                // "#.##" keeps at most two decimals, which is exactly the precision of the
                // timestamp.
                result.Result = elapsedMillionSecond.ToString("#.##", System.Globalization.CultureInfo.InvariantCulture);

            }
            catch (Exception ex)
            {
                result.StatusCode = EsResultStatus.EsClientError;
                result.Result = ex.ToString();
            }
            return result;
        }

        /// <summary>
        /// Returns false and fills in the result when the code is not "0". An empty data field
        /// counts as success, and nothing is uploaded for it.
        /// </summary>
        private bool ExecutePluginCore(RemotePluginDispatchService srv, DispatchMessage message, string typeKey, ref EsResult result)
        {
            PluginExecuteResultGetResponse pluginResult = srv.ExcutePlugin(message);

            if (pluginResult.code != "0")
            {
                result.StatusCode = EsResultStatus.EsClientError;
                result.Result = pluginResult.errMsg;
                return false;
            }

            string jsonMessage = pluginResult.data;

            if (string.IsNullOrWhiteSpace(jsonMessage))
            {
                return true;
            }
            
            srv.RequestUpload(typeKey, jsonMessage);

            return true;
        }
    }
}
