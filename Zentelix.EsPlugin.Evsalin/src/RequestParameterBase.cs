using Newtonsoft.Json;

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    /// 调用易飞契约服务Execute请求体(JSON)
    /// </summary>
    public class RequestParameterBase
    {
        /// <summary>
        /// 指标的目录树DID编号
        /// </summary>
        [JsonProperty("issueTreeDid")]
        public string IssueTreeDid { get; set; }

        /// <summary>
        /// 考核周期
        /// </summary>
        [JsonProperty("kpiCycle")]
        public string KpiCycle { get; set; }
    }

    /// <summary>
    /// 指标值类型:数值
    /// </summary>
    public class RealTimeRequestParameter: RequestParameterBase
    {
        /// <summary>
        /// 开始日期，格式yyyy-MM-dd
        /// </summary>
        [JsonProperty("currentDate")]
        public string CurrentDate { get; set; }
    }

    /// <summary>
    ///指标值类型:图形
    /// </summary>
    public class HistoryRequestParameter : RequestParameterBase
    {
        /// <summary>
        /// 开始日期，格式yyyy-MM-dd
        /// </summary>
        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        /// <summary>
        /// 结束日期，格式yyyy-MM-dd
        /// </summary>
        [JsonProperty("endDate")]
        public string EndDate { get; set; }

        /// <summary>
        /// 与去年、上月同期比较事件选择比较标记:0：无比较，1：与去年同期比较，2：与上月同期期间比较
        /// </summary>
        [JsonProperty("contrastMark")]
        public string ContrastMark { get; set; }
    }
}
