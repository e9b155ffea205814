using System;
using System.Collections.Generic;
using System.ServiceModel;
using Zentelix.Common;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsClient.Start
{
    /// <summary>
    /// The client service: creates the application's services, registers them with the process's
    /// provider under the interfaces the code asks for, starts them and opens the WCF endpoints.
    /// </summary>
    public sealed class ClientHost
    {
        private const string LogFileName = "EsClientStart";

        private readonly List<ServiceHost> _hosts = new List<ServiceHost>();
        private PluginDispatchServiceContainer _dispatcher;
        private DataUploadService _upload;
        private RemotePluginDispatchService _remote;
        private ProgramUpdateService _programUpdate;
        private PluginConfigUpdateService _pluginConfigUpdate;
        private EsClientConfigManager _configManager;
        private EsMasterConfigManager _masterConfigManager;
        private System.Threading.Timer _configSync;

        public void Start()
        {
            FileLog.LogOperation(LogFileName, "Start");
            // Made here once on a first start, before the services below read it from their threads.
            EsClientDeviceUtils.ReadEsId();
            // The saved proxy is the process's default proxy, as the management tool sets it at its start.
            ProxySetHelper.SetGlobalProxy(ProxySetHelper.ReadProxyConfig());
            var provider = ResourceServiceProvider.Default;
            _dispatcher = new PluginDispatchServiceContainer();
            _upload = new DataUploadService();
            _remote = new RemotePluginDispatchService();
            _programUpdate = new ProgramUpdateService();
            _pluginConfigUpdate = new PluginConfigUpdateService();
            _configManager = new EsClientConfigManager();
            _masterConfigManager = new EsMasterConfigManager();
            var dbConfigService = new DBConfigService();
            var esCloudUserService = new EsCloudUserService();
            var productCodeServerRoleService = new ProductCodeServerRoleService();

            provider.AddService(typeof(IPluginDispatchServiceContainer), _dispatcher);
            provider.AddService(typeof(IDataUploadService), _upload);
            provider.AddService(typeof(IRemotePluginDispatchService), _remote);
            provider.AddService(typeof(IProgramUpdateService), _programUpdate);
            provider.AddService(typeof(IPluginConfigUpdateService), _pluginConfigUpdate);
            provider.AddService(typeof(IEsClientConfigManager), _configManager);
            provider.AddService(typeof(IEsMasterConfigManager), _masterConfigManager);
            provider.AddService(typeof(IDBConfigManager), new DBConfigManager());
            provider.AddService(typeof(IDBConfigService), dbConfigService);
            provider.AddService(typeof(IEsCloudUserService), esCloudUserService);
            provider.AddService(typeof(ISnmpConfigService), new SnmpConfigService());
            provider.AddService(typeof(IProductCodeServerRoleService), productCodeServerRoleService);

            _pluginConfigUpdate.PluginConfigUpdated += (sender, e) => _dispatcher.Restart();

            Run("DataUploadService", _upload.Start);
            Run("PluginDispatchServiceContainer", () => { _dispatcher.PrepareDataFiles(); _dispatcher.Start(); });
            Run("RemotePluginDispatchService", _remote.Start);
            Run("ProgramUpdateService", _programUpdate.Start);
            Run("PluginConfigUpdateService", _pluginConfigUpdate.Start);
            Run("EsClientConfigManager", _configManager.Start);
            Run("EsMasterConfigManager", _masterConfigManager.Start);
            // The config and the authorised products are fetched from the cloud at start, then hourly.
            _configSync = new System.Threading.Timer(_ => _configManager.RequestUpdate(), null, TimeSpan.FromSeconds(5), TimeSpan.FromHours(1));

            var ports = NetworkUtils.DefaultEsClientPorts;
            Open("EsClientConfig", NetworkUtils.CreateEsClientConfigServiceHost(new EsClientConfigService(), ports));
            Open("EsCloudUser", NetworkUtils.CreateEsCloudUserServiceHost(esCloudUserService, ports));
            Open("EsClientLicense", NetworkUtils.CreateEsClientLicenseServiceHost(new EsClientLicenseService(), ports));
            Open("EsClientCustomerIssue", NetworkUtils.CreateEsClientEsClientCustomerIssueServiceHost(new EsClientCustomerIssueService(), ports));
            Open("EsClientTestUploadData", NetworkUtils.CreateEsClientTestUploadDataServiceHost(new EsClientTestUploadDataService(), ports));
            Open("DBConfigService", NetworkUtils.CreateDBConfigServiceHost(dbConfigService, ports));
            Open("ProductCodeServerRoleService", NetworkUtils.CreateProductCodeServerRoleServiceHost(productCodeServerRoleService, ports));
            Open("EsMasterConfig", NetworkUtils.CreateEsMasterConfigrServiceHost(new EsMasterConfigService(), ports));
            FileLog.LogOperation(LogFileName, "Started");
        }

        public void Stop()
        {
            FileLog.LogOperation(LogFileName, "Stop");
            _configSync.Dispose();
            foreach (var host in _hosts)
                Run("Close " + host.BaseAddresses[0], host.Close);
            _hosts.Clear();
            Run("EsMasterConfigManager", _masterConfigManager.Stop);
            Run("EsClientConfigManager", _configManager.Stop);
            Run("PluginConfigUpdateService", _pluginConfigUpdate.Stop);
            Run("ProgramUpdateService", _programUpdate.Stop);
            Run("RemotePluginDispatchService", _remote.Stop);
            Run("PluginDispatchServiceContainer", _dispatcher.Stop);
            Run("DataUploadService", _upload.Stop);
        }

        private void Open(string name, ServiceHost host)
        {
            if (host == null)
            {
                FileLog.LogException(LogFileName, "No port could be opened for " + name, null);
                return;
            }
            _hosts.Add(host);
            FileLog.LogOperation(LogFileName, "Opened " + host.BaseAddresses[0]);
        }

        private static void Run(string name, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                FileLog.LogException(LogFileName, name, ex);
            }
        }
    }
}
