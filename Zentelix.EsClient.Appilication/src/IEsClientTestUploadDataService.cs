/*
 * WCF contract with a single operation that runs a test and returns an EsResult.
 */
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IEsClientTestUploadDataService
    {
        [OperationContract]
        EsResult ExecuteTest();
    }
}
