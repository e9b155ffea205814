using System.Collections.Generic;
using System.Diagnostics;
using Zentelix.EsClient.Appilication;
using System.Resources;

namespace Zentelix.EsPlugin.Common
{
    public class LockWaitTimeWarningPlugin : PerformCounterWarningPluginBase
    {
        protected override PerformanceCounter CreatePerformanceCounter()
        {
            return new PerformanceCounter("SQLServer:Locks", "Lock Wait Time (ms)", "RID");
        }

        protected override List<DetailData> GetWarningDetailData(WarningCondition hintCondition)
        {
            return null;
        }
    }
}
