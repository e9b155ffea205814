/*
 * WCF contract that queries the proxy address and pushes server lists, a proxy address or a proxy
 * config, each answered with an EsResult.
 */
using System.ServiceModel;
using System.Collections.Generic;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IEsMasterConfigService
    {
        [OperationContract]
        EsResult QueryProxyAddress();

        [OperationContract]
        EsResult UpdateServers(string registerId, List<Server> servers);

        [OperationContract]
        EsResult UpdateProxyAddress(string proxyAddress);

        [OperationContract]
        EsResult UpdateProxyConfig(ProxyConfig proxyConfig);
    }
}
