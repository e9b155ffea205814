/*
 * A read-only bundle of the inputs a plugin run receives: its configuration, the current products,
 * the server name, the folders for collected and outgoing data, and a custom-mode flag.
 */
using System.Collections.ObjectModel;

namespace Zentelix.EsClient.Appilication
{
    public class PluginExecuteContext
    {
        private Collection<Product> _currentProducts;
        private readonly PluginConfig _pluginConfig;
        private readonly string _serverName;

        /// <summary>
        /// The shorter constructors take both folder paths from PathUtils, and the three-argument
        /// form also sets CustomMode to false.
        /// </summary>
        public PluginExecuteContext(PluginConfig pluginConfig, Collection<Product> currentProducts, string serverName, bool customMode) :
            this(pluginConfig, currentProducts, serverName, PathUtils.CollectedDataPath, PathUtils.SendDataPath, customMode)
        {
        }

        public PluginExecuteContext(PluginConfig pluginConfig, Collection<Product> currentProducts, string serverName) :
            this(pluginConfig, currentProducts, serverName, PathUtils.CollectedDataPath, PathUtils.SendDataPath, false)
        {
        }

        public PluginExecuteContext(PluginConfig pluginConfig, Collection<Product> currentProducts, string serverName, string collectedDataPath,
            string sendDataPath, bool customMode)
        {
            _pluginConfig = pluginConfig;
            // The collection is kept by reference, so later changes the caller makes to it are
            // visible through CurrentProducts.
            _currentProducts = currentProducts;
            _serverName = serverName;
            CollectedDataPath = collectedDataPath;
            SendDataPath = sendDataPath;
            CustomMode = customMode;
        }

        public PluginConfig PluginConfig
        {
            get { return _pluginConfig; }
        }

        public Collection<Product> CurrentProducts
        {
            get { return _currentProducts; }
        }

        public string ServerName
        {
            get { return _serverName; }
        }

        public string CollectedDataPath { get; private set; }

        public string SendDataPath { get; private set; }

        public bool CustomMode { get; private set; }
    }
}
