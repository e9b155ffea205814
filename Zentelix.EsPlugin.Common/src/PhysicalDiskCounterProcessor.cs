using System;
using System.Collections.Generic;
using System.Diagnostics;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsPlugin.Common
{
    internal sealed class PhysicalDiskCounterProcessor : PerformCounterProcessorBase
    {
        #region Private
        public const string CATETORY_NAME = "PhysicalDisk";
        #endregion

        #region Public
        public override IEnumerable<PerformCounterDetail> ProcessingPerformCounterDetail(string performanceCounterCode, string categoryName, string counterName, string instanceName)
        {
            IEnumerable<PerformCounterDetail> returnResult = null;
            if (TOTAL_INSTANCE_NAME.Equals(instanceName, StringComparison.InvariantCultureIgnoreCase) || ALL_INSTANCE_NAME.Equals(instanceName, StringComparison.InvariantCultureIgnoreCase))
            {
                returnResult = base.ProcessingPerformCounterDetail(performanceCounterCode, categoryName, counterName, instanceName);
                return returnResult;
            }
            bool success = false;
            try
            {
                var category = new PerformanceCounterCategory(CATETORY_NAME);
                List<PerformCounterDetail> performCounterDetails = new List<PerformCounterDetail>();
                var instanceNames = category.GetInstanceNames();
                foreach (var name in instanceNames)
                {
                    if (TOTAL_INSTANCE_NAME.Equals(name) || ALL_INSTANCE_NAME.Equals(name))
                    {
                        continue;
                    }
                    performCounterDetails.Add(CreatePerformCounterDetail(performanceCounterCode, categoryName, counterName, name));
                }
                returnResult = performCounterDetails;
                success = performCounterDetails.Count > 0;
            }
            catch (Exception ex)
            {
                FileLog.LogException(typeof(PhysicalDiskCounterProcessor).Name, "ProcessingPerformCounterDetail error.", ex);
            }
            finally
            {
                if (!success)
                {
                    returnResult = base.ProcessingPerformCounterDetail(performanceCounterCode, categoryName, counterName, instanceName);
                }
            }
            return returnResult;
        }
        #endregion
    }
}
