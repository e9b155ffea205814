using System;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.Common
{
    internal static class PerformCounterProcessorEntry
    {
        private static Dictionary<string, PerformCounterProcessorBase> _dic;
        static PerformCounterProcessorEntry()
        {
            _dic = new Dictionary<string, PerformCounterProcessorBase>();
            _dic.Add(PhysicalDiskCounterProcessor.CATETORY_NAME, new PhysicalDiskCounterProcessor());
        }
        public static IEnumerable<PerformCounterDetail> GetCurrentPerformCounterDetail(string[] performCounterDetail) 
        {
            int itemLength = performCounterDetail.Length;
            if (itemLength > 2)
            {
                var performanceCounterCode = performCounterDetail[0].Trim();
                var categoryName = performCounterDetail[1].Trim();
                var counterName = performCounterDetail[2].Trim();
                string instanceName = null;
                if (itemLength > 3)
                {
                    instanceName = performCounterDetail[3].Trim(); 
                }

                PerformCounterProcessorBase performCounterProcessorBase;
                if (_dic.TryGetValue(categoryName, out performCounterProcessorBase))
                {
                    return performCounterProcessorBase.ProcessingPerformCounterDetail(performanceCounterCode, categoryName, counterName, instanceName);
                }
                else
                {
                    return new[]{ new PerformCounterDetail{ PerformanceCounterCode = performanceCounterCode, CategoryName = categoryName, CounterName = counterName, InstanceName = instanceName } };
                }
            }
            return new PerformCounterDetail[0];
        }
    }
}
