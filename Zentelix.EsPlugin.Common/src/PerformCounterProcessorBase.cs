using System.Collections.Generic;
using Zentelix.EsClient.Appilication;
namespace Zentelix.EsPlugin.Common
{
    internal abstract class PerformCounterProcessorBase
    {
        #region Public
        public const string TOTAL_INSTANCE_NAME = "_Total";

        public const string ALL_INSTANCE_NAME = "*";

        /// <summary>
        /// 性能计数器关联对象
        /// </summary>
        public PerformCounterDetail CreatePerformCounterDetail(string performanceCounterCode, string categoryName, string counterName, string instanceName)
        {
            return new PerformCounterDetail
            {
                PerformanceCounterCode = performanceCounterCode,
                CategoryName = categoryName,
                CounterName = counterName,
                InstanceName = instanceName
            };
        }

        /// <summary>
        /// 性能计数器关联处理
        /// </summary>
        /// <param name="performanceCounterCode"></param>
        /// <param name="categoryName"></param>
        /// <param name="counterName"></param>
        /// <param name="instanceName"></param>
        /// <returns></returns>
        public virtual IEnumerable<PerformCounterDetail> ProcessingPerformCounterDetail(string performanceCounterCode, string categoryName, string counterName, string instanceName)
        {
            return new[] { CreatePerformCounterDetail(performanceCounterCode, categoryName, counterName, instanceName) };
        }
        #endregion
    }
}
