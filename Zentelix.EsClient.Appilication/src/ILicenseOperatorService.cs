/*
 * WCF contract with a single operation that takes text and returns text.
 */
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface ILicenseOperatorService
    {
        [OperationContract]
        string LicenseOperator(string text);
    }
}
