using System;

namespace Zentelix.EsPlugin.Common
{
    public class CounterData
    {
        public string PerformCounterCode { get; set; }

        public DateTime CollectedTime { get; set; }

        public float Value { get; set; }
    }
}
