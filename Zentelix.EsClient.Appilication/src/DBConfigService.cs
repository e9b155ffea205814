using Zentelix.Common;
using Zentelix.SettingCenter.SysConfig;
using System.Collections.Generic;
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    internal sealed class DBConfigService : ServiceComponent, IDBConfigService
    {
        private IDBConfigManager _dbConfigMgr;
        /// <summary>
        /// Resolved lazily; if the lookup fails, the field stays null and each call below throws a
        /// NullReferenceException.
        /// </summary>
        private IDBConfigManager DBConfigMgr
        {
            get
            {
                if (_dbConfigMgr == null)
                {
                    TryGetService(out _dbConfigMgr);
                }
                return _dbConfigMgr;
            }
        }

        public List<DBConnectionInfo> GetCurrentProductDBConnectionInfoList(string productCode)
        {
            return DBConfigMgr.GetCurrentProductDBConnectionInfoList(productCode);
        }

        public Dictionary<string, List<DBConnectionInfo>> GetDBConnectionInfoDic()
        {
            return DBConfigMgr.GetDBConnectionInfoDic();
        }

        public void Reload()
        {
            DBConfigMgr.Reload();
        }
    }
}
