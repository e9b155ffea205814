/*
 * WCF contract with one operation, Reload, that returns nothing to the caller.
 */
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IProductCodeServerRoleService
    {
        [OperationContract]
        void Reload();
    }
}
