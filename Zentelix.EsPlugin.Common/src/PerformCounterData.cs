using System.Collections.Generic;

namespace Zentelix.EsPlugin.Common
{
    public class PerformCounterData
    {
        public PerformCounterDetail PerformCounterDetail { get; set; }

        public List<SummaryData> SummaryDatas { get; set; }
    }
}
