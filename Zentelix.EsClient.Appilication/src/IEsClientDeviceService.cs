using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Receives device records to pass on to the cloud; the SmartTool calls UploadDeviceInfo by
    /// name through NetworkUtils.DoFunctionEsClientDeviceService.
    /// </summary>
    [ServiceContract]
    public interface IEsClientDeviceService
    {
        [OperationContract]
        EsResult UploadDeviceInfo(DeviceInfo[] devices);
    }
}
