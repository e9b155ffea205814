using System.Collections.ObjectModel;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IEsClientConfigService
    {
        [OperationContract]
        string Update(EsClientConfig config);

        [OperationContract]
        EsResult UpdateProxyAddress(string proxyAddress);

        [OperationContract]
        EsResult UpdateProxyConfig(ProxyConfig proxyConfig);

        [OperationContract]
        EsResult UpdateSettingCenter(bool isSettingCenter, string settingCenterAddress);

        [OperationContract]
        EsResult UpdateCurrentProducts(Collection<CurrentProduct> currentProducts);

        [OperationContract]
        EsResult UpdateCustomerAgreementState(CustomerAgreementState customerAgreementState);

        [OperationContract]
        TestConnectionResult TestConnection();
    }
}
