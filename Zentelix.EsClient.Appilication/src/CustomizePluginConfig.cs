using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// A plugin entry that can also mark a plugin for removal.
    /// </summary>
    public class CustomizePluginConfig
        : PluginConfig
    {
        /// <summary>
        /// 是否为移除插件
        /// </summary>
        [XmlElement("isRemove")]
        public bool IsRemove { get; set; }


    }
}
