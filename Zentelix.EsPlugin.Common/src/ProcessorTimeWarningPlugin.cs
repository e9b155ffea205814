/*
 * Supplies the total processor time counter as the monitored value, and each process's WMI
 * PercentProcessorTime as the per-process values its base class requests.
 */
using System.Collections.Generic;
using Zentelix.EsClient.Appilication;
using System.Diagnostics;

namespace Zentelix.EsPlugin.Common
{
    public class ProcessorTimeWarningPlugin:PerformCounterWarningWithProcessDataPluginBase
    {
        protected override IEnumerable<NameValueTuple> GetProcessValues()
        {
            return Win32_ProcessHelper.GetProcessValues("PercentProcessorTime");
        }
        protected override PerformanceCounter CreatePerformanceCounter()
        {
            return new PerformanceCounter("Processor", "% Processor Time", "_Total");
        }
    }


}
