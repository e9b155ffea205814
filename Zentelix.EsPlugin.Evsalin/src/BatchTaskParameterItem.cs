/*
 * Holds one cycle's request parameters: a list of issue IDs plus a begin date and an end date. The
 * dates are kept as DateTime values and reach JSON only as yyyyMMdd strings. Setting KpiCycles
 * derives the begin date by stepping back from the current time by a span chosen per cycle. The
 * end date defaults to the moment of construction. Because the constructor sets the cycle, both
 * dates are filled as soon as an item exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.Evsalin
{
    public class BatchTaskParameterItem
    {
        private KpiCycles _kpiCycles;

        /// <summary>
        /// The initializer runs before the constructor body, and the KpiCycles setter never touches
        /// this value. Reassigning the cycle later therefore moves only the begin date.
        /// </summary>
        [JsonIgnore]
        public DateTime EndDateValue { get; set; } = DateTime.Now;
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="kpiCycles"></param>
        public BatchTaskParameterItem(KpiCycles kpiCycles)
        {
            // Assigning through the property rather than the field runs the setter, which fills
            // BeginDateValue.
            this.KpiCycles = kpiCycles;
            // The list starts empty instead of null, so an item whose issues are never set
            // serializes as [].
            Issue = Enumerable.Empty<string>();
        }

        /// <summary>
        /// 指标发布件ID
        /// </summary>
        [JsonProperty("issue")]
        public IEnumerable<string> Issue { get; set; }

        /// <summary>
        /// 起始日期
        /// </summary>
        [JsonProperty("beginDate")]
        public string BeginDate { get => this.BeginDateValue.ToString("yyyyMMdd"); }

        /// <summary>
        /// 起始日期
        /// </summary>
        [JsonIgnore]
        public DateTime BeginDateValue { get; set; }

        /// <summary>
        /// 截止日期
        /// </summary>
        [JsonProperty("endDate")]
        public string EndDate { get => this.EndDateValue.ToString("yyyyMMdd"); }

        /// <summary>
        /// 指标周期
        /// </summary>
        [JsonIgnore]
        public KpiCycles KpiCycles
        {
            get { return _kpiCycles; }
            // Each assignment recomputes the begin date from the current time. The spans are: Day
            // 7 days, Week 3 months, Month 6 months, Quarter and Year 1 year, Ten 30 days. A value
            // matching no case leaves BeginDateValue unchanged, which on first construction is
            // DateTime.MinValue, giving "00010101".
            set
            {
                _kpiCycles = value;
                DateTime now = DateTime.Now;
                switch (_kpiCycles)
                {
                    case KpiCycles.Day:
                        this.BeginDateValue = now.AddDays(-7);
                        break;
                    case KpiCycles.Month:
                        this.BeginDateValue = now.AddMonths(-6);
                        break;
                    case KpiCycles.Quarter:
                    case KpiCycles.Year:
                        this.BeginDateValue = now.AddYears(-1);
                        break;
                    case KpiCycles.Week:
                        this.BeginDateValue = now.AddMonths(-3);
                        break;
                    case KpiCycles.Ten:
                        this.BeginDateValue = now.AddDays(-30);
                        break;
                }
            }
        }
    }
}
