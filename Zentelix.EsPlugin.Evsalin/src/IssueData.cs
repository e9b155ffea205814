/*
 * Holds one indicator's settings, its reporting period and its current value, and turns that value
 * into display text using the formatting flags inherited from Formatter. Setting KpiCycle
 * recomputes StartDateValue and EndDateValue from the clock at the moment of assignment.
 * ClonePropertyValueWithParent reassigns the cycle, so it also refreshes the dates.
 * ValuesIssueDataStartDateSpecialHandler shifts the start that the cycle has already chosen, so it
 * has to run after KpiCycle is set. MultipleData groups a rate indicator, a values indicator and
 * their series for the Multiple display mode.
 */
using Zentelix.EsPlugin.Evsalin.Implement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;

namespace Zentelix.EsPlugin.Evsalin
{
    public class IssueData:Formatter
    {
        #region Fields
        private KpiCycles _kpiCycle;
        #endregion

        #region Public Properties
        public string IssueID { get; set; }

        public string IssueCode { get; set; }

        public string IssueName { get; set; }

        public DisplayMode DisplayMode { get; set; }

        public IEnumerable<ReportType> ReportTypes { get; set; }

        public MultipleData MultipleData { get; set; }

        /// <summary>
        /// EndDateValue becomes now for every cycle. A cycle the switch does not list leaves
        /// StartDateValue unchanged.
        /// </summary>
        public KpiCycles KpiCycle
        {
            get { return _kpiCycle; }
            set
            {
                _kpiCycle = value;
                DateTime dateTime = DateTime.Now;
                switch (_kpiCycle)
                {
                    case KpiCycles.Day:
                        StartDateValue = dateTime;
                        break;
                    case KpiCycles.Month:
                        // Steps back to day 1 while keeping the time of day; e.g. on the 17th,
                        // AddDays(-16).
                        StartDateValue = dateTime.AddDays(1 - dateTime.Day);
                        break;
                    case KpiCycles.Quarter:
                        // In month 5, (5-1)%3 = 1, so on the 17th the result is month 4, day 17;
                        // AddDays(-16) then gives day 1 of month 4, the first month of the
                        // quarter.
                        StartDateValue = dateTime.AddMonths(0 - ((dateTime.Month - 1) % 3)).AddDays(1 - dateTime.Day);
                        break;
                    case KpiCycles.Year:
                        StartDateValue = new DateTime(dateTime.Year, 1, 1);
                        break;
                    case KpiCycles.Week:
                        // Seven days back, keeping the time of day. Year and Ten use new DateTime
                        // instead, which gives midnight.
                        StartDateValue = dateTime.AddDays(-7);
                        break;
                    case KpiCycles.Ten:
                        Func<DateTime> func = () =>
                        {
                            //上旬:1-10 中旬:11-20 下旬:21-月末
                            var smallUnit = dateTime.Day.ToString().PadLeft(2, '0');
                            // The day is padded to two digits. Days 1–9 start with "0" and day 10
                            // is matched explicitly, giving the 1st. Days 11–19 start with "1" and
                            // day 20 is matched explicitly, giving the 11th; e.g. day 20 → 11. All
                            // later days give the 21st.
                            if (smallUnit.StartsWith("0", StringComparison.CurrentCulture) || Convert.ToInt32(smallUnit, System.Globalization.CultureInfo.CurrentCulture) == 10)
                            {
                                //上旬
                                return new DateTime(dateTime.Year, dateTime.Month, 1);
                            }
                            else if (smallUnit.StartsWith("1", StringComparison.CurrentCulture) || Convert.ToInt32(smallUnit, System.Globalization.CultureInfo.CurrentCulture) == 20)
                            {
                                //中旬
                                return new DateTime(dateTime.Year, dateTime.Month, 11);
                            }
                            else
                            {
                                //下旬
                                return new DateTime(dateTime.Year, dateTime.Month, 21);
                            }
                        };
                        StartDateValue = func();
                        break;
                }
                EndDateValue = dateTime;
            }
        }

        public DateTime StartDateValue{ get;set; }

        /// <summary>
        /// Both date strings drop the time of day.
        /// </summary>
        public string StartDate { get { return StartDateValue.ToString("yyyy-MM-dd"); } }

        public DateTime EndDateValue { set; get; }

        public string EndDate{ get { return EndDateValue.ToString("yyyy-MM-dd"); } }

        public string TargetSql { get; set; }

        public string TargetSource { get; set; }

        public decimal ActualTargetValue { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// 当前处理属性由父层级的issueData传递的值
        /// </summary>
        /// <param name="issueData">父层级的issueData</param>
        public void ClonePropertyValueWithParent(IssueData issueData)
        {
            IssueID = issueData.IssueID;
            // Assigning through the setter recomputes this object's dates from the current clock
            // rather than copying the parent's dates.
            KpiCycle = issueData.KpiCycle;
        }

        /// <summary>
        /// 清除上一次获取的指标值，Multiple组同时清除比率值与历史数值
        /// </summary>
        public void ClearValues()
        {
            ActualTargetValue = 0;
            // In Multiple mode, MultipleData and its RateIssueData must be non-null, or this
            // throws.
            if (DisplayMode == DisplayMode.Multiple)
            {
                MultipleData.RateIssueData.ActualTargetValue = 0;
                MultipleData.PointData = Enumerable.Empty<string>();
                MultipleData.ValueData = Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// StartDateValue值的特殊处理，如果KpiCycle为Month，则向前6月，其余情况向前7日
        /// StartDateValue由KpiCycle会被设置最大值
        /// </summary>
        public void ValuesIssueDataStartDateSpecialHandler()
        {
            // Month moves the first of the month back 6 months. Every other cycle subtracts 6
            // days, so Day gives a seven-day span counting both ends, and Week ends up 13 days
            // before now.
            switch (KpiCycle)
            {
                case KpiCycles.Month:
                    StartDateValue = StartDateValue.AddMonths(-6);
                    break;
                case KpiCycles.Day:
                default:
                    StartDateValue = StartDateValue.AddDays(-6);
                    break;
            }
        }

        /// <summary>
        /// 返回当前issueDate的当前实际值
        /// </summary>
        /// <returns>当前实际值：百分比，带单位，千分位</returns>
        public string GetIndicatorText()
        {
            return GetIndicatorText(this, this.ActualTargetValue);
        }

        /// <summary>
        /// 返回issueData传入的实际值
        /// </summary>
        /// <param name="issueData"></param>
        /// <param name="actualTargetValue"></param>
        /// <returns></returns>
        public string GetIndicatorText(IssueData issueData, decimal actualTargetValue)
        {
            string indicatorValueString = string.Empty;
            if (issueData.PercentFormat)
            {
                // The P format multiplies by 100 and adds the culture's percent sign, which is
                // then removed; e.g. 0.1234 with Precision 1 gives "12.3".
                indicatorValueString = actualTargetValue.ToString($@"P{issueData.Precision}").Replace("%", "");
            }
            else
            {
                decimal valueShow = actualTargetValue;
                if (issueData.UnitFormat && issueData.Unit != Unit.None)
                {
                    // e.g. 123456 with TenThousand is 12.3456, and rounding to 2 places gives
                    // 12.35. Rounding uses this instance's Precision, while the format strings use
                    // issueData.Precision; the two are the same through the parameterless
                    // overload.
                    switch (issueData.Unit)
                    {
                        case Unit.Thousand:
                            valueShow = actualTargetValue / 1000; break;
                        case Unit.TenThousand:
                            valueShow = actualTargetValue / 10000; break;
                        default: break;
                    }
                    valueShow = Math.Round(valueShow,
                                       Precision,
                                       MidpointRounding.AwayFromZero);
                }

                if (issueData.ThousandFormat)
                {
                    // N adds group separators and fixes the decimals; e.g. 12345.6 with Precision
                    // 2 gives "12,345.60" in a comma-grouping culture. Without the flag, the
                    // decimal keeps its own scale.
                    indicatorValueString = valueShow.ToString($@"N{issueData.Precision}");
                }
                else
                {
                    indicatorValueString = valueShow.ToString();
                }
            }
            if (string.IsNullOrEmpty(indicatorValueString))
            {
                indicatorValueString = "0";
            }
            return indicatorValueString;
        }
        #endregion
    }
    /// <summary>
    /// 多数据类
    /// </summary>
    public class MultipleData
    {
        /// <summary>
        /// 趋势图IssueData
        /// </summary>
        public IssueData RateIssueData { get; set; }
        /// <summary>
        /// 柱状图IssueData
        /// </summary>
        public IssueData ValuesIssueData { get; set; }
        /// <summary>
        /// 柱状图数据列表
        /// </summary>
        public IEnumerable<string> ValueData { get; set; }
        /// <summary>
        /// 趋势图数据列表
        /// </summary>
        public IEnumerable<string> PointData { get; set; }
    }
}
