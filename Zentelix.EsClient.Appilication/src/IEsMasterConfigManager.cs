/*
 * Internal master configuration contract. It takes server lists per register id, proxy address and
 * config updates, and the customer agreement state. It exposes the proxy and license operator
 * addresses, plus Start and Stop.
 */
using System;
using System.Collections.Generic;

namespace Zentelix.EsClient.Appilication
{
    interface IEsMasterConfigManager
    {
        void UpdateServers(string registerId, List<Server> servers);
        void RequestBroadcast();
        String GetProxyAddress();
        void UpdateProxyAddress(string proxyAddress);
        void UpdateProxyConfig(ProxyConfig proxyConfig);
        void SetCustomerAgreementState(CustomerAgreementState customerAgreementState);
        String GetLicenseOperatorServiceAddress();
        void Start();
        void Stop();
    }
}
