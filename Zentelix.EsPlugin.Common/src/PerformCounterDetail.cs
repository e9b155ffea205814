using System.Xml.Serialization;
namespace Zentelix.EsPlugin.Common
{
    [XmlType("counterOption")]
    public class CounterOption
    {
        public CounterOption()
        {
            PerformCounterDetails = new System.Collections.ObjectModel.Collection<PerformCounterDetail>();
        }

        /// <summary>
        /// 性能计数器关联情报一览
        /// </summary>
        [XmlArray("performCounterDetails")]
        public System.Collections.ObjectModel.Collection<PerformCounterDetail> PerformCounterDetails { get; set; }
    }
    /// <summary>
    /// 性能计数器关联情报
    /// </summary>
    [XmlType("performCounterDetail")]
    public class PerformCounterDetail
    {
        /// <summary>
        /// 性能计数器编码
        /// </summary>
        [XmlElement("PerformanceCounterCode")]
        public string PerformanceCounterCode { get; set; }

        /// <summary>
        /// 性能计数器カテゴリ名称
        /// </summary>
        [XmlElement("categoryName")]
        public string CategoryName { get; set; }

        /// <summary>
        /// 性能计数器カウンター名称
        /// </summary>
        [XmlElement("counterName")]
        public string CounterName { get; set; }

        /// <summary>
        /// インスタンス名称
        /// </summary>
        [XmlElement("instanceName")]
        public string InstanceName { get; set; }
    }
}
