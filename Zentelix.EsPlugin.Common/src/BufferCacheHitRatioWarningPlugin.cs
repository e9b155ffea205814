/*
 * Warning plugin bound to SQL Server's Buffer Manager cache hit ratio counter; it supplies no
 * warning details, because GetWarningDetailData returns null for any condition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsPlugin.Common
{
    public class BufferCacheHitRatioWarningPlugin:PerformCounterWarningPluginBase
    {
        protected override PerformanceCounter CreatePerformanceCounter()
        {
            return new PerformanceCounter("SQLServer:Buffer Manager", "Buffer cache hit ratio");
        }

        protected override List<DetailData> GetWarningDetailData(WarningCondition hintCondition)
        {
            return null;
        }
    }
}
