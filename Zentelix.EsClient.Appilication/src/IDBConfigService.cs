using System.Collections.Generic;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IDBConfigService
    {
        [OperationContract]
        Dictionary<string, List<DBConnectionInfo>> GetDBConnectionInfoDic();

        [OperationContract]
        List<DBConnectionInfo> GetCurrentProductDBConnectionInfoList(string productCode);

        [OperationContract]
        void Reload();
    }
}
