using Zentelix.EsClient.Common;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 自定义插件序列化类
    /// </summary>
    [XmlType("pluginDefinition")]
    public class PluginDefinition
    {
        /// <summary>
        /// The collection is created here so that an empty or missing pluginConfigs element yields
        /// an empty collection instead of null.
        /// </summary>
        public PluginDefinition()
        {
            PluginConfigs = new Collection<PluginConfig>();
        }

        /// <summary>
        /// 插件配置集合
        /// </summary>
        [XmlArray("pluginConfigs")]
        public Collection<PluginConfig> PluginConfigs { get; set; }
    }
}
