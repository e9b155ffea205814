/*
 * WCF contract that updates the ES account string or submits an EsLicense, each answered with an
 * EsResult.
 */
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IEsClientLicenseService
    {
        [OperationContract]
        EsResult UpdateEsAccount(string esAccount);

        [OperationContract]
        EsResult UpdateEsLicense(EsLicense license);
    }
}
