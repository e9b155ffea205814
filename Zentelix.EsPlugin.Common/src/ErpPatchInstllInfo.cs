using System.Xml.Serialization;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsPlugin.Common
{
    /// <summary>
    /// ErpPatch安装信息实体
    /// </summary>
    [XmlType("ErpPatchInstllInfo")]
    public class ErpPatchInstllInfo
    {
        /// <summary>
        /// 队列号
        /// </summary>
        [XmlElement("QueueId")]
        public string QueueId { get; set; }

        /// <summary>
        /// 产品代码
        /// </summary>
        [XmlElement("ProductCode")]
        public string ProductCode { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        [XmlElement("ProductVersion")]
        public string ProductVersion { get; set; }

        /// <summary>
        /// 功能编码
        /// </summary>
        [XmlElement("ProgramCode")]
        public string ProgramCode { get; set; }

        /// <summary>
        /// 安装时间
        /// </summary>
        [XmlElement("InstallTime")]
        public string InstallTime { get; set; }

        /// <summary>
        /// 安装结果
        /// </summary>
        [XmlElement("InstallResult")]
        public string InstallResult { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        [XmlElement("ErrorMsg")]
        public string ErrorMsg { get; set; }
    }
}
