using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IEsClientCustomerIssueService
    {
        [OperationContract]
        void UploadIssue(string data, out string responseData, out bool successed);

        [OperationContract]
        void GetCustomerInfo(out string customerCode, out string accessToken, out string proxyAddress);
    }
}
