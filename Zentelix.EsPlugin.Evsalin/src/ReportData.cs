/*
 * Splits a list of IssueData into four JSON strings, one per report category, and exposes them as
 * Datas. Each string is built by concatenation: a Single item becomes "code":"text", and a
 * Multiple item becomes an object with Value, ValueData and PointData. Datas is rebuilt on every
 * read from the current IssueDatas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using System.Globalization;

namespace Zentelix.EsPlugin.Evsalin
{
    public class ReportData
    {
        /// <summary>
        /// IssueDatas must be set before Datas is read, since the filter below enumerates it.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<IssueData> IssueDatas { get; set; }


        [JsonProperty("datas")]
        public IssueResult Datas {

            get
            {
                // An item listed under several report types appears in each matching string;
                // ReportType.None is never output.
                return new IssueResult()
                {
                    BossData = SpliceIssueDataJson(ReportType.Boss),
                    SalesData = SpliceIssueDataJson(ReportType.Sales),
                    ProducesData = SpliceIssueDataJson(ReportType.Produces),
                    FinanceData = SpliceIssueDataJson(ReportType.Finance)
                };
            }
        }        

        /// <summary>
        /// Example: Single items A with text "5" and B with text "6" give {"A":"5","B":"6"}, and a
        /// report type with no items gives "{}".
        /// </summary>
        string SpliceIssueDataJson(ReportType reportType)
        {
            string json = string.Empty;

            json += "{";

            IssueData[] issueDatasByReportType = IssueDatas.Where(
                                                    as_ => as_.ReportTypes.Contains(reportType))
                                                    .ToArray();

            for (int i = 0; i < issueDatasByReportType.Length; i++)
            {
                IssueData issueDataItem = issueDatasByReportType[i];
                switch (issueDataItem.DisplayMode)
                {
                    case DisplayMode.Single:                        
                        json += "\"" + issueDataItem.IssueCode + "\":\"" + issueDataItem.GetIndicatorText() + "\"";                                               
                        break;
                    case DisplayMode.Multiple:
                        json += "\"" + issueDataItem.IssueCode + "\":{";
                        json += "\"Value\":\"" + issueDataItem.MultipleData.RateIssueData.GetIndicatorText() + "\",";

                        // A null or empty ValueData writes []; otherwise each formatted value is
                        // quoted and joined with commas.
                        json += "\"ValueData\":" + (issueDataItem.MultipleData.ValueData == null || issueDataItem.MultipleData.ValueData.Count() == 0 ? "[]" : "[\"" + string.Join("\",\"", GetFormatValues(issueDataItem).ToArray()) + "\"]") + ",";

                        // Point values are written as given, without formatting.
                        json += "\"PointData\":" + (issueDataItem.MultipleData.PointData == null || issueDataItem.MultipleData.PointData.Count() == 0 ? "[]" : "[\"" + string.Join("\",\"", issueDataItem.MultipleData.PointData.ToArray()) + "\"]");
                        json += "}";
                        break;
                }

                // A comma goes between entries but not after the last one.
                if (i < issueDatasByReportType.Length - 1)
                    json += ",";
            }

            json += "}";

            return json;
        }

        /// <summary>
        /// Formats each raw value with the ValuesIssueData settings through GetIndicatorText and
        /// then removes every "%" sign.
        /// </summary>
        IEnumerable<string> GetFormatValues(IssueData issueData)
        {
            IList<string> formatValues = new List<string>();

            foreach (string item in issueData.MultipleData.ValueData)
            {
                // The service writes values with a decimal point, whatever the local culture.
                formatValues.Add(issueData.GetIndicatorText(issueData.MultipleData.ValuesIssueData, Convert.ToDecimal(item, CultureInfo.InvariantCulture)).Replace("%", ""));
            }
            return formatValues;
        }
    }

    /// <summary>
    /// Each field holds a complete JSON object as a string, so it is serialized as a quoted string,
    /// not as nested JSON.
    /// </summary>
    public class IssueResult
    {
        [JsonProperty("bossData")]
        public string BossData { get; set; }

        [JsonProperty("salesData")]
        public string SalesData { get; set; }

        [JsonProperty("producesData")]
        public string ProducesData { get; set; }

        [JsonProperty("financeData")]
        public string FinanceData { get; set; }

    }
}
