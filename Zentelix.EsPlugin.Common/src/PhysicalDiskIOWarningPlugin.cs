/*
 * Supplies the total average seconds per disk transfer as the monitored counter, and each
 * process's WMI IODataOperationsPersec value as the per-process values its base class requests.
 */
using System.Collections.Generic;
using System.Diagnostics;
namespace Zentelix.EsPlugin.Common
{
    public class PhysicalDiskIOWarningPlugin:PerformCounterWarningWithProcessDataPluginBase
    {      
        protected override PerformanceCounter CreatePerformanceCounter()
        {
            return  new PerformanceCounter("PhysicalDisk", "Avg. Disk sec/Transfer", "_Total");
        }
        protected override IEnumerable<NameValueTuple> GetProcessValues()
        {
            return Win32_ProcessHelper.GetProcessValues("IODataOperationsPersec");
        }
    }
}
