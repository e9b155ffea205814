/*
 * XML-serializable definition that holds a list of customized plugin configurations under a
 * pluginConfigs element.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    [XmlType("pluginDefinition")]
    public class CustomizePluginDefinition
    {
        public CustomizePluginDefinition()
        {
            // Starting with an empty collection keeps PluginConfigs non-null when the XML lists no
            // entries.
            PluginConfigs = new Collection<CustomizePluginConfig>();
        }

        [XmlArray("pluginConfigs")]
        [XmlArrayItem("pluginConfig")]
        public Collection<CustomizePluginConfig> PluginConfigs { get; set; }
    }
}
