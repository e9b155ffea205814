using System.Collections.ObjectModel;

namespace Zentelix.EsClient.Appilication
{
    interface IEsClientConfigManager
    {
        void UpdateProxyAddress(string proxyAddress);
        void UpdateProxyConfig(ProxyConfig proxyConfig);
        void UpdateSettingCenter(bool isSettingCenter, string settingCenterAddress);
        void UpdateCurrentProducts(Collection<CurrentProduct> currentProducts);
        void UpdateCustomerAgreementState(CustomerAgreementState customerAgreementState);
        void Start();
        void Stop();
    }
}
