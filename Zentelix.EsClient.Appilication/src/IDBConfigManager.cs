/*
 * The contract DBConfigManager implements: build or return the cached connection lists for each
 * product, look up one product, and clear the cache.
 */
using System.Collections.Generic;

namespace Zentelix.EsClient.Appilication
{
   internal interface IDBConfigManager
    {
        Dictionary<string, List<DBConnectionInfo>> GetDBConnectionInfoDic();
        List<DBConnectionInfo> GetCurrentProductDBConnectionInfoList(string productCode);
       void Reload();
    }
}
