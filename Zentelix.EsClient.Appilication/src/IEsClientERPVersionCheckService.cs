/*
 * WCF contract for ERP version queries: check a patch version by type key, product and program
 * version, get file versions by server role and patches, and read a product's version.
 */
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IEsClientERPVersionCheckService
    {
        [OperationContract]
        VersionCheckResponse CheckE10PatchVersion(string typekey, string productVersion, string programVersion);
        [OperationContract]
        string GetFileVersionByMoudle(string serverRole, string patchs);

        [OperationContract]
        string GetProductVersion(string productCode);
    }
}
