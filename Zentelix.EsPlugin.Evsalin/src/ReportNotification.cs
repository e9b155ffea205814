using System;
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    /// 报表集成到OMP的消息
    /// </summary>
    public class ReportNotification
    {
        /// <summary>
        /// Each notice is stamped with its creation time, to microseconds, and marked as customized
        /// unless the caller changes it.
        /// </summary>
        public ReportNotification()
        {
            IsCustomize = true;
            // The format uses dashes and a dot before the fraction, e.g. "2024-08-17
            // 23:50:00.123456".
            CollectedTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ffffff");
        }

        #region Propertie(s)

        /// <summary>
        /// ESC组织ID【值来自ESC的工厂模型】
        /// ESC中的三元组里工厂的GUID
        /// </summary>
        [JsonProperty("orgId")]
        public int OrgId { get; set; }

        /// <summary>
        /// ESC组织编码【值来自ESC的工厂模型】
        /// ESC中的三元组里工厂编码
        /// </summary>
        [JsonProperty("orgCode")]
        public string OrgCode { get; set; }

        /// <summary>
        /// ESC组织名称【值来自ESC的工厂模型】
        /// ESC中的三元组里工厂名称
        /// </summary>
        [JsonProperty("orgName")]
        public string OrgName { get; set; }

        /// <summary>
        /// 订阅ID
        /// </summary>
        [JsonProperty("subscriptionId")]
        public int SubscriptionId { get; set; }

        /// <summary>
        /// 账号ID【值来自ESC的工厂模型】
        /// </summary>
        [JsonProperty("accounts")]
        public string Accounts { get; set; }

        /// <summary>
        /// 用户ID【值为当前用户ID】
        /// </summary>
        [JsonProperty("users")]
        public string Users { get; set; }

        /// <summary>
        /// 菜单ID
        /// 如果需要具体菜单实例对应具体集成的报表的话，此字段必填
        /// 没有菜单实例的话，可以使用productid
        /// </summary>
        [JsonProperty("reports")]
        public string Reports { get; set; }

        /// <summary>
        /// 产品ID
        /// </summary>
        [JsonProperty("product")]
        public string Product { get; set; }

        /// <summary>
        /// 采集时间 格式为：yyyy-mm-dd hh:mm:ss:ffffff
        /// </summary>
        [JsonProperty("collectedTime")]
        public string CollectedTime { get; set; }

        /// <summary>
        /// 报表用途
        /// </summary>
        [JsonProperty("isCustomize")]
        public bool IsCustomize { get; set; }

        /// <summary>
        /// 资讯发布件ID
        /// </summary>
        [JsonProperty("publishId")]
        public string PublishID { get; set; }

        /// <summary>
        /// 资讯发布件场景ID
        /// </summary>
        [JsonProperty("screenId")]
        public string ScreenId { get; set; }

        /// <summary>
        /// 资讯发布件场景名称
        /// </summary>
        [JsonProperty("screenName")]
        public string ScreenName { get; set; }

        #endregion
    }
}
