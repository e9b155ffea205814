using System.Collections.ObjectModel;
using Zentelix.EsClient.Appilication;

namespace Common.Tests
{
    internal static class Plugins
    {
        /// <summary>Runs a plugin the way the dispatcher does: context with the option, then Execute.</summary>
        public static PluginExecuteResult Run(IPlugin plugin, string option, params Product[] products)
        {
            if (plugin.PluginExecuteContext == null)
            {
                plugin.PluginExecuteContext = new PluginExecuteContext(new PluginConfig { TypeKey = plugin.GetType().Name, Option = option },
                    new Collection<Product>(products), "SRV1");
            }
            return plugin.Execute();
        }
    }
}
