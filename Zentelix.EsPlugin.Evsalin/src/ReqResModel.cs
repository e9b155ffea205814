using Newtonsoft.Json;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    /// 自定义报表插件请求报文
    /// </summary>
    public class CustomizeRequestBody
    {
        /// <summary>
        /// 报表通知
        /// </summary>
        public ReportNotification Notification { get; set; }

        /// <summary>
        /// 屏幕形态对应报表通知的配置
        /// </summary>
        public string Configure { get; set; }
    }

    /// <summary>
    /// 自定义报表插件请求体配置
    /// </summary>
    public class ConfigureRequestBody
    {
        /// <summary>
        /// An empty array by default, so a request without Data still supports Distinct and Any.
        /// </summary>
        public ConfigureRequestBody()
        {
            // Configure holds JSON as a string and is deserialized into this type separately from
            // the outer body.
            Data = new CustomizeIssueData[0];
        }

        /// <summary>
        /// 屏幕形态Id
        /// </summary>
        public string ScreenId { get; set; }

        /// <summary>
        /// 屏幕形态名称
        /// </summary>
        public string ScreenName { get; set; }

        /// <summary>
        /// 报表数据
        /// </summary>
        public IEnumerable<CustomizeIssueData> Data { get; set; }
    }

    /// <summary>
    /// 自定义报表插件返回数据
    /// </summary>
    public class CustomizeReportData
    {
        /// <summary>
        /// Defaults ensure the serialized result always has issueDatas and notification, even when
        /// the request supplied neither.
        /// </summary>
        public CustomizeReportData()
        {
            IssueDatas = new CustomizeIssueData[0];
            Notification = new ReportNotification();
        }

        /// <summary>
        /// 报表项数据
        /// </summary>
        [JsonProperty("issueDatas")]
        public IEnumerable<CustomizeIssueData> IssueDatas { get; set; }

        /// <summary>
        /// 报表通知数据
        /// </summary>
        [JsonProperty("notification")]
        public ReportNotification Notification { get; set; }
    }
}
