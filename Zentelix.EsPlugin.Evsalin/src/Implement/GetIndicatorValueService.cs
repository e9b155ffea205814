/*
 * Posts JSON parameters for an issue tree to the ITM service and pulls values out of the JToken
 * replies. The host is read once, in the constructor, so a missing or empty address makes
 * construction throw. Both public readers take the "result" property of the first element of the
 * reply and skip its first two entries before reading values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zentelix.EsPlugin.Evsalin.Implement.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zentelix.EsPlugin.Evsalin.Implement
{
    public class GetIndicatorValueService : IGetIndicatorValueService
    {
        private IWebRequestService _webRequestService = null;
        private IConfigService _configService = null;

        private string ITMServiceHost = string.Empty;

        /// <summary>
        /// The host is fixed for the life of the instance, so a later edit to the config file needs
        /// a new instance.
        /// </summary>
        public GetIndicatorValueService()
        {
            _webRequestService = new WebRequestService();
            _configService = new ConfigService();
            ITMServiceHost = _configService.GetITMServiceHost();
        }

        
        public JToken GetHistoryDataToJToken(string issueTreeDid, string startDate, string endDate, string kpiCycle)
        {
            // ContrastMark is always sent as "0"; the other fields pass through unchanged as
            // strings.
            return _webRequestService.PostToJToken(GetUrl("ExecuteWithHistory"), JsonConvert.SerializeObject(new HistoryRequestParameter()
            {
                IssueTreeDid = issueTreeDid,
                StartDate = startDate,
                EndDate = endDate,
                KpiCycle = kpiCycle,
                ContrastMark = "0"
            }));        
        }

        public string GetHistoryData(string issueTreeDid, string startDate, string endDate, string kpiCycle)
        {
            JToken returnValue = GetHistoryDataToJToken(issueTreeDid, startDate, endDate, kpiCycle);

            // The reply must be a non-empty sequence whose first element has a "result" property;
            // otherwise First or the indexer fails.
            JToken result = returnValue.Take(1).First()["result"];

            // The entries after the first two are the data rows, and each row's first and second
            // values form two parallel arrays. Example: rows ["a","5"] and ["b","7"] serialize to
            // [["a","b"],["5","7"]].
            JToken[] tokens = result.Skip(2).ToArray();

            string resultString = string.Empty;
            // When there are no data rows, an empty string is returned rather than two empty
            // arrays.
            if (tokens.Length != 0)
            {
                resultString = JsonConvert.SerializeObject(
                    new IEnumerable<string>[] {
                        tokens.Select<JToken, string>(as_ => as_.Values<string>().ToArray()[0])
                        ,
                        tokens.Select<JToken, string>(as_ => as_.Values<string>().ToArray()[1])
                    });
            }

            return resultString;
        }

        public decimal GetRealTimeActualTargetValue(string issueTreeDid, string date, string kpiCycle)
        {
            JToken returnValue = _webRequestService.PostToJToken(GetUrl("Execute"), JsonConvert.SerializeObject(new RealTimeRequestParameter()
            {
                IssueTreeDid = issueTreeDid,
                CurrentDate = date,
                KpiCycle = kpiCycle
            }));

            JToken result = returnValue.Take(1).First()["result"];

            // Only the third entry of "result" is read, and its first value is the actual value.
            IEnumerable<string> enumerable = result.Skip(2).Take(1).Values<string>();

            // Returns 0 when there is no third entry or its first value is null or empty.
            decimal actualValue = default(decimal);
            if (enumerable.Count() > 0)
            {
                string actualValueString = enumerable.FirstOrDefault();
                if (!string.IsNullOrEmpty(actualValueString))
                {
                    // The invariant culture means "12.5" parses as 12.5 on any machine locale.
                    actualValue = Convert.ToDecimal(actualValueString, CultureInfo.InvariantCulture);
                }
            }

            return actualValue;
        }

        string GetUrl(string serviceName)
        {
            // Adds a slash only when one is missing. Example: "host/api" with "Execute" gives
            // "host/api/Execute", and "host/api/" gives the same.
            return ITMServiceHost + (ITMServiceHost.EndsWith("/") ? string.Empty : "/") + serviceName;
        }
    }

    /// <summary>
    /// Fields shared by both request bodies, serialized with lower-camel JSON names.
    /// </summary>
    public class RequestParameterBase
    {
        [JsonProperty("issueTreeDid")]
        public string IssueTreeDid { get; set; }

        [JsonProperty("kpiCycle")]
        public string KpiCycle { get; set; }
    }

    public class RealTimeRequestParameter : RequestParameterBase
    {
        [JsonProperty("currentDate")]
        public string CurrentDate { get; set; }
    }

    /// <summary>
    /// History requests add a date range and the contrast flag.
    /// </summary>
    public class HistoryRequestParameter : RequestParameterBase
    {
        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        [JsonProperty("contrastMark")]
        public string ContrastMark { get; set; }
    }
}
