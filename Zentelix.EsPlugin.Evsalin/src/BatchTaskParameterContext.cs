/*
 * Groups one BatchTaskParameterItem per KPI cycle (year, quarter, month, day, week and ten) into a
 * single object. Newtonsoft.Json writes each item under its lower-case key. The constructor
 * creates all six items, so a new context already carries a date window and an empty issue list
 * for every cycle.
 */
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    /// OMP 云上任务参数
    /// </summary>
    public class BatchTaskParameterContext
    {
        /// <summary>
        /// Every item is built from DateTime.Now at this moment. The date windows are therefore
        /// fixed when the context is created and do not move if it is serialized later.
        /// </summary>
        public BatchTaskParameterContext()
        {
            Year = new BatchTaskParameterItem(KpiCycles.Year);
            Quarter = new BatchTaskParameterItem(KpiCycles.Quarter);
            Month = new BatchTaskParameterItem(KpiCycles.Month);
            Day = new BatchTaskParameterItem(KpiCycles.Day);
            Week = new BatchTaskParameterItem(KpiCycles.Week);
            Ten = new BatchTaskParameterItem(KpiCycles.Ten);
        }
        /// <summary>
        /// 年 BatchTaskParameterItem
        /// </summary>
        [JsonProperty("year")]
        public BatchTaskParameterItem Year { get; set; }

        /// <summary>
        /// 季度 BatchTaskParameterItem
        /// </summary>
        [JsonProperty("quarter")]
        public BatchTaskParameterItem Quarter { get; set; }

        /// <summary>
        /// 月 BatchTaskParameterItem
        /// </summary>
        [JsonProperty("month")]
        public BatchTaskParameterItem Month { get; set; }

        /// <summary>
        /// 日 BatchTaskParameterItem
        /// </summary>
        [JsonProperty("day")]
        public BatchTaskParameterItem Day { get; set; }

        /// <summary>
        /// 周 BatchTaskParameterItem
        /// </summary>
        [JsonProperty("week")]
        public BatchTaskParameterItem Week { get; set; }

        /// <summary>
        /// 旬 BatchTaskParameterItem
        /// </summary>
        [JsonProperty("ten")]
        public BatchTaskParameterItem Ten { get; set; }
    }
}
