/*
 * Holds a subscribed issue's request: account, issue ID, period, cycle, the actual/target value
 * and a history flag. Its start and end dates are computed rather than read from JSON. Assigning
 * KpiCycles, whether in code or by Newtonsoft.Json during deserialization, sets the end date to
 * now. The same assignment sets the start date to the beginning of the current cycle: the day,
 * calendar month, quarter or year, the last seven days, or the current ten-day part of the month.
 * CalcStartDateValueHandler can then widen the start when Period is "1". That method shifts
 * whatever start is present, and a later cycle assignment overwrites its result.
 */
#region

using Newtonsoft.Json;
using System;
using System.Globalization;

#endregion

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    ///     云上订阅部件的消息
    /// </summary>
    public class CustomizeIssueData
    {
        #region Field(s)

        private KpiCycles _kpiCycles;

        #endregion

        #region Propert(y|ie)s

        /// <summary>
        ///     账号ID [值来自ESC的工厂模型]
        /// </summary>
        [JsonProperty("accountSetId")]
        public string AccountSetId { get; set; }

        /// <summary>
        ///     指标发布件ID
        /// </summary>
        [JsonProperty("issueId")]
        public string IssueId { get; set; }

        /// <summary>
        ///     值有：year，quarter，month，day，week，ten
        /// </summary>
        [JsonProperty("period")]
        public string Period { get; set; }

        /// <summary>
        ///     年度的值有：year，quarter，month，day，ten（年度下最细粒度日期）
        ///     季度的值有：quarter，month，day，ten（季度下最细粒度日期）
        ///     月度的值有：month，day，ten（月度下最细粒度日期）
        ///     日的值有：day，week，ten（日下最细粒度日期）
        ///     周的值有：week
        ///     旬的值有：ten，day（最细粒度日期）
        /// </summary>
        [JsonProperty("kpiCycles")]
        public KpiCycles KpiCycles
        {
            get { return _kpiCycles; }
            set
            {
                _kpiCycles = value;
                // Both dates come from this single read of the clock, so the end is never earlier
                // than the start computed here.
                var now = DateTime.Now;
                switch (_kpiCycles)
                {
                    case KpiCycles.Day:
                        StartDateValue = now;
                        break;
                    case KpiCycles.Month:
                        // AddDays(1 - Day) lands on the 1st and keeps the time of day; for
                        // example, the 17th goes back 16 days.
                        StartDateValue = now.AddDays(1 - now.Day);
                        break;
                    case KpiCycles.Quarter:
                        // Moves to day 1, then back to the first month of the quarter, e.g.
                        // 2024-08-17 goes to August 1, then back (8-1)%3 = 1 month to July 1.
                        StartDateValue = now.AddDays(1 - now.Day).AddMonths(0 - (now.Month - 1) % 3);
                        break;
                    case KpiCycles.Year:
                        // Unlike the other cases, this drops the time of day, giving midnight on
                        // January 1.
                        StartDateValue = new DateTime(now.Year, 1, 1);
                        break;
                    case KpiCycles.Week:
                        //当天开始往前推7天
                        StartDateValue = now.AddDays(-6);
                        break;
                    case KpiCycles.Ten:
                        // Splits the month into three parts by the two-digit day: days 01–10 start
                        // on the 1st, 11–20 on the 11th, and 21 onward on the 21st. Day 10 needs
                        // its own check because "10" starts with "1", and day 20 needs one because
                        // "20" starts with "2". For example, day 25 is "25", matches neither
                        // earlier branch and starts on the 21st at midnight.
                        var calcStartDateFunc = new Func<DateTime>(() =>
                         {
                             var nowDay = now.Day.ToString().PadLeft(2, '0');
                             if (nowDay.StartsWith("0", StringComparison.CurrentCulture) ||
                                Convert.ToInt32(nowDay, CultureInfo.CurrentCulture) == 10)
                             {
                                 return new DateTime(now.Year, now.Month, 1);
                             }
                             else if (nowDay.StartsWith("1", StringComparison.CurrentCulture) 
                             || 
                             Convert.ToInt32(nowDay, CultureInfo.CurrentCulture) == 20)
                             {
                                 return new DateTime(now.Year, now.Month, 11);
                             }
                             else
                             {
                                 return new DateTime(now.Year, now.Month, 21);
                             }
                         });
                        StartDateValue = calcStartDateFunc();
                        break;
                    // Cycles outside the listed ones get a start equal to the end.
                    default:
                        StartDateValue = now;
                        break;
                }
                // Set after the switch, so every cycle ends at the same moment the start was
                // derived from.
                EndDateValue = now;
            }
        }

        /// <summary>
        ///     开始日期[值来自ESC的工厂模型]
        /// </summary>
        [JsonIgnore]
        public DateTime StartDateValue { get; set; }

        /// <summary>
        ///     开始日期[值来自ESC的工厂模型]
        /// </summary>
        [JsonIgnore]
        public string StartDate
        {
            // StartDate and EndDate are marked JsonIgnore, so these yyyy-MM-dd strings are
            // available only in code.
            get { return this.StartDateValue.ToString("yyyy-MM-dd"); }
        }

        /// <summary>
        ///     结束时间
        /// </summary>
        [JsonIgnore]
        public DateTime EndDateValue { get; set; }

        [JsonIgnore]
        public string EndDate
        {
            get
            {
                return this.EndDateValue.ToString("yyyy-MM-dd");
            }
        }

        /// <summary>
        /// Maps the month to a quarter label; for example, month 8 gives the year followed by "Q3".
        /// </summary>
        private string GetQuarterDateFormatValue(DateTime dateTime)
        {
            switch (dateTime.Month)
            {
                case 1:
                case 2:
                case 3:
                    return dateTime.Year + "Q1";

                case 4:
                case 5:
                case 6:
                    return dateTime.Year + "Q2";

                case 7:
                case 8:
                case 9:
                    return dateTime.Year + "Q3";

                case 10:
                case 11:
                case 12:
                    return dateTime.Year + "Q4";
            }
            return dateTime.Year + "Q1";
        }

        /// <summary>
        /// Uses the same day split as the Ten case: yyyyMM plus T1 for days 1–10, T2 for 11–20 and
        /// T3 from 21 on. For example, day 25 of month 08 gives the year, "08" and "T3".
        /// </summary>
        private string GetTemDateFormatValue(DateTime dateTime)
        {
            var day = dateTime.Day;
            var nowDay = day.ToString().PadLeft(2, '0');
            if (nowDay.StartsWith("0", StringComparison.CurrentCulture) || day == 10)
            {
                return dateTime.ToString("yyyyMM") + "T1";
            }
            else if (nowDay.StartsWith("1", StringComparison.CurrentCulture) || day == 20)
            {
                return dateTime.ToString("yyyyMM") + "T2";
            }
            else
            {
                return dateTime.ToString("yyyyMM") + "T3";
            }
        }

        /// <summary>
        /// 计算起始时间范围
        /// </summary>
        public void CalcStartDateValueHandler()
        {
            //如果为空则默认为当前日期
            if (StartDateValue == DateTime.MinValue)
            {
                // MinValue is DateTime's default, so a start that was never assigned, such as when
                // no KpiCycles was set, is treated as now.
                StartDateValue = DateTime.Now;
            }

            // Only Period "1" widens the range. The shift is relative to the current start, so
            // each further call moves it again.
            if (Period == "1")
            {
                switch (KpiCycles)
                {
                    // Day and any unlisted cycle step back six days, making seven days counting
                    // the start day. Month steps back five months; for example, the 1st of month 8
                    // becomes the 1st of month 3, six months including the start month.
                    case KpiCycles.Day:
                    default:
                        StartDateValue = StartDateValue.AddDays(-6);
                        break;

                    case KpiCycles.Month:
                        StartDateValue = StartDateValue.AddMonths(-5);
                        break;
                }
            }

        }


        [JsonProperty("actualTargetValue")]
        public decimal ActualTargetValue { get; set; }

        /// <summary>
        /// 历史数据 [值只有0/1]
        ///历史数据必须按照维度直接，过去年/季/月/周/ , 取1年的时候,取最近这一年/4个季度/12月份/51周
        /// </summary>
        [JsonProperty("historyData")]
        public string HistoryData { get; set; } = string.Empty;
        #endregion
    }
}
