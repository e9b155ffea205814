/*
 * XML-serializable plugin settings: which type to load, which products and server roles enable it,
 * and how often and after what initial delay it runs. The serializer creates instances through the
 * default constructor, so the constructor's defaults apply to any element the XML leaves out.
 */
using System;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    [XmlType("pluginConfig")]
    [XmlInclude(typeof(CustomizePluginConfig))]
    public class PluginConfig
    {
        private int _executeDelay;

        public PluginConfig()
        {
            EnableProducts = new Collection<EnableProduct>();
            ExecuteType = ExecuteType.Miss;
            // The value -1 marks the delay as unset; ExecuteDelay then falls back to
            // CollectionInterval.
            _executeDelay = -1;
        }
        #region 可配置属性

        [XmlElement("typeKey")]
        public string TypeKey { get; set; }

        [XmlElement("pluginCategory")]
        public PluginCategory PluginCategory { get; set; }

        [XmlElement("pluginType")]
        public PluginType PluginType { get; set; }

        [XmlElement("assemblyQualifiedName")]
        public string AssemblyQualifiedName { get; set; }

        [XmlElement("dataInterface")]
        public string DataInterface { get; set; }

        [XmlArray("enableProducts")]
        [XmlArrayItem("product", typeof(EnableProduct))]
        public Collection<EnableProduct> EnableProducts { get; set; }

        [XmlElement("resetTimer")]
        public bool ResetTimer { get; set; }
        /// <summary>
        /// 执行延时时间，在间隔时间以下。比如间隔时间为60秒，这是延时时间可以设置为10秒。
        /// 那么执行时间为10秒之后，每60秒执行一次。
        /// </summary>
        [XmlElement("executeDelay")]
        public int ExecuteDelay
        {
            // The first read of an unset delay copies CollectionInterval and keeps it, so later
            // changes to the interval no longer affect it. Example: with the interval at 60 and no
            // delay set, a read gives 60; setting the interval to 30 afterwards still reads 60.
            // Serialization reads this getter, so an unset delay is written out as the interval
            // value.
            get
            {
                if (_executeDelay == -1)
                {
                    _executeDelay = CollectionInterval;
                }
                return _executeDelay;
            }
            set { _executeDelay = value; }
        }

        /// <summary>
        /// 是否同步更新。默认值为异步更新。
        /// </summary>
        [XmlElement("executeType")]
        public ExecuteType ExecuteType { get; set; }

        /// <summary>
        /// 数据收集频率，单位为秒
        /// </summary>
        [XmlElement("collectionInterval")]
        public int CollectionInterval { get; set; }

        [XmlElement("uploadType")]
        public UploadType UploadType { get; set; }

        [XmlElement("option")]
        public string Option { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }
        #endregion

        /// <summary>
        /// A runtime-only value; XmlIgnore keeps it out of the serialized XML.
        /// </summary>
        [XmlIgnore]
        public object CustomArgument { get; set; }

        [XmlElement("isEnable")]
        public Boolean IsEnable { get; set; }
    }

    /// <summary>
    /// Pairs a product code with a list of server-role names and is serialized as a product
    /// element.
    /// </summary>
    [XmlType("product")]
    public class EnableProduct
    {
        public EnableProduct()
        {
            EnableServerRoles = new Collection<String>();
        }

        [XmlElement("productCode")]
        public string ProductCode { get; set; }

        [XmlArray("enableServerRoles")]
        [XmlArrayItem("serverRole", typeof(string))]
        public Collection<String> EnableServerRoles { get; set; }
    }
}
