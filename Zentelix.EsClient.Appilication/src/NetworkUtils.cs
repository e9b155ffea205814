using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace Zentelix.EsClient.Appilication
{
    public static class NetworkUtils
    {
        #region ---服务名字---

        /// <summary>
        /// Each service name is the last path segment of its endpoint, so a host and its clients
        /// must use the same name to meet at one address.
        /// </summary>
        public static readonly string EsClientConfigServiceName = "EsClientConfig";

        public static readonly string EsMasterConfigServiceName = "EsMasterConfig";

        public static readonly string EsCloudUserServiceName = "EsCloudUser";

        public static readonly string EsClientCustomerIssueServiceName = "EsClientCustomerIssue";

        public static readonly string EsClientERPVersionCheckServiceName = "EsClientERPVersionCheck";

        public static readonly string EsClientServiceReportServiceName = "EsClientServiceReport";

        public static readonly string EsClientLicenseServiceName = "EsClientLicense";

        public static readonly string EsClientDeviceServiceName = "EsClientDevice";

        public static readonly string EsClientTestUploadDataServiceName = "EsClientTestUploadDataService";

        public static readonly string DBConfigServiceName = "DBConfigService";

        public static readonly string ProductCodeServerRoleServiceName = "ProductCodeServerRoleService";
        #endregion

        public static readonly string LocalHost = "127.0.0.1";

        /// <summary>
        /// MergePort appends these after the caller's ports, so they are tried last as fallbacks.
        /// </summary>
        public static readonly string[] DefaultEsClientPorts = new[] { "7512", "8403", "9165" };

        /// <summary>
        /// Built lazily on the first call to CreateLicenseOperatorServiceInstanse and reused by
        /// every later call; it uses the binding from CreateBasicHttpBinding.
        /// </summary>
        private static ChannelFactory<ILicenseOperatorService> _netTcpChannelFactory;

        /// <summary>
        /// Unlike the other clients, this takes a complete address rather than an ip and a port
        /// list, so there is no port fallback. A malformed or null address makes the
        /// EndpointAddress constructor throw, and the swallowed exception yields null.
        /// </summary>
        internal static ILicenseOperatorService CreateLicenseOperatorServiceInstanse(string licenseCenterAddress)
        {
            BasicHttpBinding binding;

            if (_netTcpChannelFactory == null)
            {
                binding = CreateBasicHttpBinding();

                _netTcpChannelFactory = new ChannelFactory<ILicenseOperatorService>(binding);
            }

            try
            {
                // CreateChannel builds a proxy without contacting the server, so an unreachable
                // license center only shows up on the first call made through the returned
                // channel.
                var channel = _netTcpChannelFactory.CreateChannel(new EndpointAddress(licenseCenterAddress));

                return channel;
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Hosts serviceInstance on the first merged port that opens; a null result means no port
        /// could be opened.
        /// </summary>
        internal static ServiceHost CreateEsClientLicenseServiceHost(IEsClientLicenseService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), EsClientLicenseServiceName, serviceInstance);
        }

        /// <summary>
        /// Returns a proxy, not a checked connection; see GetBasicHttpServiceInstance for when
        /// later ports are tried.
        /// </summary>
        internal static IEsClientLicenseService GetEsClientLicenseService(string ip, IEnumerable<string> tryPorts)
        {
            return GetBasicHttpServiceInstance<IEsClientLicenseService>(ip, MergePort(tryPorts), EsClientLicenseServiceName);
        }

        /// <summary>
        /// Returns the remote method's result, or null when that method returns nothing or every
        /// port failed.
        /// </summary>
        public static object DoFunctionEsClientLicenseService(string ip, IEnumerable<string> tryPorts, string funcName, object[] parameters)
        {
            return DoFunctionBasicHttpServiceInstance<IEsClientLicenseService>(ip, MergePort(tryPorts), EsClientLicenseServiceName, funcName, parameters);
        }

        internal static ServiceHost CreateEsClientConfigServiceHost(IEsClientConfigService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), EsClientConfigServiceName, serviceInstance);
        }

        internal static IEsClientConfigService GetEsClientConfigService(string ip, IEnumerable<string> tryPorts)
        {
            return GetBasicHttpServiceInstance<IEsClientConfigService>(ip, MergePort(tryPorts), EsClientConfigServiceName);
        }

        public static object DoFunctionEsClientConfigService(string ip, IEnumerable<string> tryPorts, string funcName, object[] parameters)
        {
            return DoFunctionBasicHttpServiceInstance<IEsClientConfigService>(ip, MergePort(tryPorts), EsClientConfigServiceName, funcName, parameters);
        }

        public static ServiceHost CreateEsCloudUserServiceHost(IEsCloudUserService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), EsCloudUserServiceName, serviceInstance);
        }

        public static IEsCloudUserService GetEsCloudUserService(string ip, IEnumerable<string> tryPorts)
        {
            return GetBasicHttpServiceInstance<IEsCloudUserService>(ip, MergePort(tryPorts), EsCloudUserServiceName);
        }

        internal static ServiceHost CreateEsMasterConfigrServiceHost(IEsMasterConfigService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), EsMasterConfigServiceName, serviceInstance);
        }

        internal static IEsMasterConfigService GetEsMasterConfigService(string ip, IEnumerable<string> tryPorts)
        {
            return GetBasicHttpServiceInstance<IEsMasterConfigService>(ip, MergePort(tryPorts), EsMasterConfigServiceName);
        }

        public static ServiceHost CreateEsClientEsClientCustomerIssueServiceHost(IEsClientCustomerIssueService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), EsClientCustomerIssueServiceName, serviceInstance);
        }

        public static IEsClientCustomerIssueService GetEsClientCustomerIssueService(string ip, IEnumerable<string> tryPorts)
        {
            return GetBasicHttpServiceInstance<IEsClientCustomerIssueService>(ip, MergePort(tryPorts), EsClientCustomerIssueServiceName);
        }

        public static ServiceHost CreateEsClientERPVersionCheckServiceHost(IEsClientERPVersionCheckService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), EsClientERPVersionCheckServiceName, serviceInstance);
        }

        public static IEsClientERPVersionCheckService GetEsClientERPVersionCheckService(string ip, IEnumerable<string> tryPorts)
        {
            return GetBasicHttpServiceInstance<IEsClientERPVersionCheckService>(ip, MergePort(tryPorts), EsClientERPVersionCheckServiceName);
        }

        public static object DoFunctionEsClientERPVersionCheckService(string ip, IEnumerable<string> tryPorts, string funcName, object[] parameters)
        {
            return DoFunctionBasicHttpServiceInstance<IEsClientERPVersionCheckService>(ip, MergePort(tryPorts), EsClientERPVersionCheckServiceName, funcName, parameters);
        }


        /// <summary>
        /// For the device service, only the reflective call path is provided here.
        /// </summary>
        public static object DoFunctionEsClientDeviceService(string ip, IEnumerable<string> tryPorts, string funcName, object[] parameters)
        {
            return DoFunctionBasicHttpServiceInstance<IEsClientDeviceService>(ip, MergePort(tryPorts), EsClientDeviceServiceName, funcName, parameters);
        }

        public static ServiceHost CreateEsClientServiceReportServiceHost(IEsClientServiceReportService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), EsClientServiceReportServiceName, serviceInstance);
        }

        public static IEsClientServiceReportService GetEsClientServiceReportService(string ip, IEnumerable<string> tryPorts)
        {
            return GetBasicHttpServiceInstance<IEsClientServiceReportService>(ip, MergePort(tryPorts), EsClientServiceReportServiceName);
        }

        #region ------------运营数据相关---------------
        public static ServiceHost CreateEsClientTestUploadDataServiceHost(IEsClientTestUploadDataService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), EsClientTestUploadDataServiceName, serviceInstance);
        }

        public static IEsClientTestUploadDataService GetEsClientTestUploadDataService(string ip, IEnumerable<string> tryPorts)
        {
            return GetBasicHttpServiceInstance<IEsClientTestUploadDataService>(ip, MergePort(tryPorts), EsClientTestUploadDataServiceName);
        }

        public static object DoFunctionEsClientTestUploadDataService(string ip, IEnumerable<string> tryPorts, string funcName, object[] parameters)
        {
            return DoFunctionBasicHttpServiceInstance<IEsClientTestUploadDataService>(ip, MergePort(tryPorts), EsClientTestUploadDataServiceName, funcName, parameters);
        }
        #endregion

        #region ---------------公开服务类-----------------
        /// <summary>
        /// Calls funcName through a proxy for each port in turn and returns the first result.
        /// Invoke performs the remote call, so an unreachable port, a server fault or an unknown
        /// method throws; the exception is swallowed and the next port is tried. A null return is
        /// ambiguous, because it can come from a void or null-returning method as well as from
        /// failure on every port. The parameters must match the method's signature.
        /// </summary>
        private static object DoFunctionBasicHttpServiceInstance<T>(string ip, IEnumerable<string> ports, string serviceName, string funcName, object[] parameters) where T : class
        {
            var binding = CreateBasicHttpBinding();

            // One factory serves every port in the loop; only the endpoint address changes between
            // attempts.
            var channelFactory = new ChannelFactory<T>(binding);

            foreach (var port in ports)
            {
                var endpointAddress = "http://" + ip + ":" + port + "/" + serviceName;
                try
                {
                    var channel = channelFactory.CreateChannel(new EndpointAddress(endpointAddress));

                    // GetMethod looks the name up on the interface type T. An unknown name returns
                    // null and an overloaded name makes GetMethod throw; both cases end in the
                    // catch below.
                    return typeof(T).GetMethod(funcName).Invoke(channel, parameters);
                }
                catch (Exception) { }
            }
            return null;
        }


        /// <summary>
        /// 数据库相关
        /// </summary>
        public static ServiceHost CreateDBConfigServiceHost(IDBConfigService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), DBConfigServiceName, serviceInstance);
        }

        public static IDBConfigService GetDBConfigService(string ip, IEnumerable<string> tryPorts)
        {
            return GetBasicHttpServiceInstance<IDBConfigService>(ip, MergePort(tryPorts), DBConfigServiceName);
        }

        public static object DoFunctionDBConfigService(string ip, IEnumerable<string> tryPorts, string funcName, object[] parameters)
        {
            return DoFunctionBasicHttpServiceInstance<IDBConfigService>(ip, MergePort(tryPorts), DBConfigServiceName, funcName, parameters);
        }

        /// <summary>
        /// 本项目产品服务器配置表添加
        /// </summary>
        public static ServiceHost CreateProductCodeServerRoleServiceHost(IProductCodeServerRoleService serviceInstance, IEnumerable<string> tryPorts)
        {
            return CreateBasicHttpServiceHost(LocalHost, MergePort(tryPorts), ProductCodeServerRoleServiceName, serviceInstance);
        }

        #endregion

        #region ---------------内部服务类-----------------

        private static ServiceHost CreateBasicHttpServiceHost<T>(string ip, IEnumerable<string> ports, string serviceName, T serviceInstance)
        {
            var binding = CreateBasicHttpBinding();

            foreach (var port in ports)
            {
                var endpointAddress = "http://" + ip + ":" + port + "/" + serviceName;
                try
                {
                    // Passing an object instance rather than a type makes this host serve every
                    // request with that one object.
                    var serviceHost = new ServiceHost(serviceInstance, new Uri(endpointAddress));
                    serviceHost.AddServiceEndpoint(typeof(T), binding, endpointAddress);

                    //添加Http元数据支持
                    var serviceMetaData = new ServiceMetadataBehavior();
                    // This lets clients fetch the service's WSDL from the base address with a
                    // plain HTTP GET.
                    serviceMetaData.HttpGetEnabled = true;
                    serviceHost.Description.Behaviors.Add(serviceMetaData);

                    // Open is the step that actually claims the port, so failures from a busy port
                    // appear here.
                    serviceHost.Open();
                    return serviceHost;
                }
                catch (Exception) { }
            }
            return null;
        }

        /// <summary>
        /// Creates a new binding on each call, and hosts and clients both use it, so the two sides
        /// agree: no transport or message security, and message-size limits set well above the
        /// defaults.
        /// </summary>
        private static BasicHttpBinding CreateBasicHttpBinding()
        {
            var binding = new BasicHttpBinding(BasicHttpSecurityMode.None);
            // 500 * 1024 * 1024 = 524,288,000 bytes of pooled buffers; the received-message limit
            // below is 625 * 1024 * 1024 = 655,360,000 bytes.
            binding.MaxBufferPoolSize = 500 * 1024 * 1024;
            binding.MaxReceivedMessageSize = 625 * 1024 * 1024;
            // Removes the array-length cap so that large arrays in a message can be read.
            binding.ReaderQuotas.MaxArrayLength = Int32.MaxValue;

            // All four timeouts are one minute, given as hours, minutes and seconds.
            binding.ReceiveTimeout = new TimeSpan(0, 1, 0);
            binding.SendTimeout = new TimeSpan(0, 1, 0);
            binding.OpenTimeout = new TimeSpan(0, 1, 0);
            binding.CloseTimeout = new TimeSpan(0, 1, 0);
            return binding;
        }

        /// <summary>
        /// Returns a proxy for the first port whose address and channel can be built. CreateChannel
        /// does not contact the server, so a proxy comes back even when nothing listens there, and
        /// connection errors surface on its first call. Later ports are tried only when building
        /// the channel throws, for example for a malformed address.
        /// </summary>
        private static T GetBasicHttpServiceInstance<T>(string ip, IEnumerable<string> ports, string serviceName) where T : class
        {
            var binding = CreateBasicHttpBinding();

            foreach (var port in ports)
            {
                var endpointAddress = "http://" + ip + ":" + port + "/" + serviceName;
                try
                {
                    var channelFactory = new ChannelFactory<T>(binding);
                    var service = channelFactory.CreateChannel(new EndpointAddress(endpointAddress));
                    return service;
                }
                catch (Exception) { }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Joins the caller's ports and DefaultEsClientPorts in that order. A null argument yields
        /// only the defaults. Duplicates are kept, so a port that appears in both lists is tried
        /// twice. Example: {"9000"} becomes 9000, 7512, 8403, 9165.
        /// </summary>
        private static IEnumerable<string> MergePort(IEnumerable<string> tryPorts)
        {
            var mergePort = new List<string>();
            if (null != tryPorts)
            {
                mergePort.AddRange(tryPorts);
            }
            mergePort.AddRange(DefaultEsClientPorts);
            return mergePort;
        }
    }
}
