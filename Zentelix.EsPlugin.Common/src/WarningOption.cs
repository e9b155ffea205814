using System.Collections.Generic;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsPlugin.Common
{
    /// <summary>
    /// Warning plugin Option (XML): the conditions checked on each run.
    /// </summary>
    public class WarningOption
    {
        public WarningOption()
        {
            WarningConditions = new List<WarningCondition>();
        }

        public List<WarningCondition> WarningConditions { get; set; }
    }

    /// <summary>
    /// Fires when more than Abnormal of the last Total samples compare (CompareOperator) past
    /// AbnormalValue; a repeat is held back for WarningInterval seconds.
    /// </summary>
    public class WarningCondition
    {
        public WarningLevel WarningLevel { get; set; }
        public string WarningField { get; set; }
        public int WarningInterval { get; set; }
        public int Total { get; set; }
        public int Abnormal { get; set; }
        public double AbnormalValue { get; set; }
        public CompareOperator CompareOperator { get; set; }
    }
}
