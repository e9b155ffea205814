/*
 * Keeps one saved master configuration (registered server lists, proxy address, license-operator
 * address and customer agreement state) and pushes a per-host slice of it to the known clients.
 * Update methods change the shared config under a lock on that config object, write it to disk,
 * and then set a manual-reset event. A background thread started by Start waits on that event. On
 * each wake it prunes registrations older than a day, groups servers by resolved IPv4 address and
 * calls each host's remote config service. Stop sets a cancel flag and the event so the thread
 * leaves its wait, and aborts the thread if a pass keeps running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Net.Sockets;
using Zentelix.Common;
using Newtonsoft.Json;

namespace Zentelix.EsClient.Appilication
{
    internal class EsMasterConfigManager : ServiceComponent, IEsMasterConfigManager
    {
        /// <summary>
        /// Used both as the log file name passed to FileLog and as the broadcast thread's name.
        /// </summary>
        private const string LogFileName = "EsMasterConfigManager";
        /// <summary>
        /// Starts unsignalled; RequestBroadcast and Stop set it, and Execute resets it each time it
        /// wakes.
        /// </summary>
        private readonly ManualResetEvent _broadcastMre = new ManualResetEvent(false);
        /// <summary>
        /// Loaded once when the instance is built, either from disk or as a freshly saved default,
        /// and also serves as the lock object for every write to the configuration.
        /// </summary>
        private readonly EsMasterConfig _currentConfig = ReadEsMasterConfig();
        private Thread _broadcastThread;
        /// <summary>
        /// Volatile because Stop and Dispose write it on another thread while the broadcast loop
        /// and DoBroadcast poll it.
        /// </summary>
        private volatile bool _cancel;
        /// <summary>
        /// True only while Execute is inside one pass; Stop polls it to learn when the thread has
        /// finished.
        /// </summary>
        private bool _running;

        #region IEsMasterConfigManager Members

        /// <summary>
        /// Records the server list reported under registerId and refreshes its timestamp so
        /// RemoveInvalidServers keeps it. A broadcast is requested only when the list or the
        /// license address actually changed.
        /// </summary>
        public void UpdateServers(string registerId, List<Server> servers)
        {
            string serviceIp = null;
            // If several servers carry the LICENSESERVER role, the last one in the list decides
            // the IP. With none, serviceIp stays null and the license address falls back to the
            // config file value or a local IP.
            foreach (var item in servers)
            {
                if (item.ServerRoles.Contains("LICENSESERVER"))
                {
                    serviceIp = item.ServerIP;
                }
            }
            DebugLog(string.Format("UpdateServers:\n{0}\n{1}", registerId, SerializationUtils.XmlSerialize(servers)));
            var updateTime = DateTime.Now;
            var changed = false;
            lock (_currentConfig)
            {
                // The timestamp is refreshed even when nothing else changed, so a registration
                // that keeps reporting the same list is not pruned.
                _currentConfig.LastUpdateTimes[registerId] = updateTime;
                List<Server> currentServers;
                // A registerId seen for the first time leaves currentServers null, which
                // ServersAreEqual treats as unequal, so a first report always counts as a change.
                _currentConfig.Servers.TryGetValue(registerId, out currentServers);
                if (!ServersAreEqual(currentServers, servers))
                {
                    _currentConfig.Servers[registerId] = servers;
                    changed = true;
                }

                string licenseOperatorService;
                if (TryGetLicenseOperatorServiceAddress(serviceIp, out licenseOperatorService))
                {
                    if (!Equals(_currentConfig.LicenseOperatorServiceAddress, licenseOperatorService))
                    {
                        _currentConfig.LicenseOperatorServiceAddress = licenseOperatorService;
                        changed = true;
                    }
                }

                // Saved on every call, even when changed is false, because the timestamp above was
                // updated.
                SaveEsMasterConfig(_currentConfig);
            }
            // 设置变更则马上广播
            if (changed)
            {
                RequestBroadcast();
            }
        }

        public void RequestBroadcast()
        {
            DebugLog(string.Format("RequestBroadcast"));
            _broadcastMre.Set();
        }

        public string GetProxyAddress()
        {
            return _currentConfig.ProxyAddress;
        }

        public void UpdateProxyAddress(string proxyAddress)
        {
            DebugLog(string.Format("UpdateProxyAddress:{0}", proxyAddress));
            // Checked once without the lock to skip locking when nothing differs, then again
            // inside it so two concurrent callers cannot both write.
            if (!string.Equals(_currentConfig.ProxyAddress, proxyAddress))
            {
                lock (_currentConfig)
                {
                    if (!string.Equals(_currentConfig.ProxyAddress, proxyAddress))
                    {
                        _currentConfig.ProxyAddress = proxyAddress;
                        SaveEsMasterConfig(_currentConfig);
                    }
                }
            }
            // 设置变更则马上广播
            RequestBroadcast();
        }

        /// <summary>
        /// Stores proxy settings through ProxySetHelper rather than in the master config; the lock
        /// on _currentConfig only keeps the save from overlapping other config writes. A broadcast
        /// is requested whether or not the settings differed.
        /// </summary>
        public void UpdateProxyConfig(ProxyConfig proxyConfig)
        {
            DebugLog(string.Format("UpdateProxyAddress:{0}", JsonConvert.SerializeObject(proxyConfig)));
            if (!Equals(ProxySetHelper.ReadProxyConfig(), proxyConfig))
            {
                lock (_currentConfig)
                {
                    ProxySetHelper.SaveProxyConfig(proxyConfig);
                }
            }
            // 设置变更则马上广播
            RequestBroadcast();
        }

        public string GetLicenseOperatorServiceAddress()
        {
            return _currentConfig.LicenseOperatorServiceAddress;
        }

        #endregion

        /// <summary>
        /// Compares the two lists as sets: every server on each side must have a match on the
        /// other, so order and duplicates are ignored, e.g. [A, A] equals [A]. A null list on
        /// either side always compares unequal.
        /// </summary>
        private static bool ServersAreEqual(List<Server> left, List<Server> right)
        {
            if (left == null || right == null) return false;

            foreach (var leftServer in left)
            {
                if (!right.Any(rightServer => ServerAreEqual(leftServer, rightServer))) return false;
            }

            foreach (var rightServer in right)
            {
                if (!left.Any(leftServer => ServerAreEqual(rightServer, leftServer))) return false;
            }

            return true;
        }

        /// <summary>
        /// Two servers match when their IP strings are equal (ordinal, case-sensitive) and every
        /// role of each appears in the other, again ignoring order and repeats.
        /// </summary>
        private static bool ServerAreEqual(Server left, Server right)
        {
            if (left == null || right == null) return false;

            if (!string.Equals(left.ServerIP, right.ServerIP)) return false;
            foreach (var leftRole in left.ServerRoles)
            {
                if (!right.ServerRoles.Contains(leftRole)) return false;
            }
            foreach (var rightRole in right.ServerRoles)
            {
                if (!left.ServerRoles.Contains(rightRole)) return false;
            }
            return true;
        }

        /// <summary>
        /// Always requests a broadcast after saving; the private overload lets callers choose
        /// whether to.
        /// </summary>
        public void SetCustomerAgreementState(CustomerAgreementState customerAgreementState)
        {
            SetCustomerAgreementState(customerAgreementState, true);
        }

        private void SetCustomerAgreementState(CustomerAgreementState customerAgreementState, bool needBroadcast)
        {
            lock (_currentConfig)
            {
                _currentConfig.CustomerAgreementState = customerAgreementState;
                SaveEsMasterConfig(_currentConfig);
            }
            // 设置变更则马上广播
            if (needBroadcast)
            {
                RequestBroadcast();
            }
        }

        /// <summary>
        /// Drops the server lists of registrations whose last report is more than one day old, and
        /// saves only if something was dropped.
        /// </summary>
        private void RemoveInvalidServers()
        {
            var changed = false;
            lock (_currentConfig)
            {
                // Example: at noon, a registration last updated at 11:00 the previous day is older
                // than the cutoff and is removed, while one updated at 13:00 the previous day is
                // kept.
                var invalidDateTime = DateTime.Now.AddDays(-1);
                DebugLog(string.Format("RemoveInvalidServers:" + invalidDateTime));
                foreach (var registerId in _currentConfig.LastUpdateTimes.Keys)
                {
                    if (_currentConfig.LastUpdateTimes[registerId] < invalidDateTime)
                    {
                        DebugLog("Remove:" + registerId + ":" + _currentConfig.LastUpdateTimes[registerId]);
                        _currentConfig.Servers.Remove(registerId);
                        changed = true;
                    }
                    else
                    {
                        DebugLog("Not Remove:" + registerId + ":" + _currentConfig.LastUpdateTimes[registerId]);
                    }
                }
                if (changed)
                {
                    SaveEsMasterConfig(_currentConfig);
                }
            }
        }

        /// <summary>
        /// Reads key/value pairs from the first appSettings element of an XML config file. Any
        /// failure, such as a missing file, no appSettings element or a duplicate key, is logged,
        /// and whatever was read before it is returned. Callers may therefore get an empty or
        /// partial dictionary, and the method does not throw.
        /// </summary>
        private static Dictionary<string, string> ReadAppConfig(string configFileName)
        {
            var appSettings = new Dictionary<string, string>();

            try
            {
                var xdoc = new XmlDocument();
                xdoc.Load(configFileName);

                var node = xdoc.GetElementsByTagName("appSettings")[0];
                var lst = node.ChildNodes;
                foreach (XmlNode xngch in lst)
                {
                    appSettings.Add(xngch.Attributes["key"].Value, xngch.Attributes["value"].Value);
                }
            }
            catch (Exception ex)
            {
                ExceptionLog(string.Format("ReadAppConfig:{0}", configFileName), ex);
            }

            return appSettings;
        }

        /// <summary>
        /// Runs one broadcast pass. It refreshes the agreement state from the cloud user service
        /// when one is available, then builds one config per host and sends each in turn. A failure
        /// for one host is logged and the loop moves on to the next.
        /// </summary>
        internal void DoBroadcast()
        {
            DebugLog("InnerBroadCast Execute");

            IEsCloudUserService esCloudUserService;
            if (TryGetService(out esCloudUserService))
            {
                DebugLog("CheckEsCloudRegistered");
                //通过MasterClient注册ESA以后保存用户认证信息
                if ((esCloudUserService as EsCloudUserService).TryGetCustomerAgreementState(out var serverCustomerAgreementState))
                {
                    SetCustomerAgreementState(serverCustomerAgreementState);
                }
            }

            // Stale registrations are pruned before merging, so their servers are left out of this
            // pass.
            RemoveInvalidServers();
            var configs = MergeServersToBroadcast();
            DebugLog("Begin BroadCast");
            // Cancellation is checked before contacting each host, so Stop ends a pass between
            // remote calls rather than during one.
            foreach (var remoteServer in configs.Keys)
            {
                // 若取消，则退出
                if (_cancel)
                {
                    DebugLog("BroadCast Cancled");
                    return;
                }
                // A null result is logged and that host is skipped for this pass.
                var remoteEsClientConfigService = NetworkUtils.GetEsClientConfigService(remoteServer, null);
                if (remoteEsClientConfigService == null)
                {
                    ExceptionLog(string.Format("Cannot Get Remote IEsClientConfigService:{0}", remoteServer), null);
                    continue;
                }
                try
                {
                    DebugLog(string.Format("Begin Broadcast To {0}:{1}", remoteServer, SerializationUtils.XmlSerialize(configs[remoteServer])));
                    var update = remoteEsClientConfigService.Update(configs[remoteServer]);
                    DebugLog(string.Format("End Broadcast To {0}:{1}", remoteServer, update));
                }
                catch (Exception ex)
                {
                    ExceptionLog(string.Format("Failed Broadcast To {0}", remoteServer), ex);
                }
            }
            DebugLog("End BroadCast");
        }

        /// <summary>
        /// Flattens all registrations into one EsClientConfig per host, keyed by the server's
        /// resolved IPv4 address. The same machine listed under several register IDs, or once by
        /// host name and once by IP, therefore yields a single entry. The first server seen for a
        /// key creates the entry, copying the current agreement state and proxy address.
        /// </summary>
        private Dictionary<string, EsClientConfig> MergeServersToBroadcast()
        {
            DebugLog("MergeServers:" + SerializationUtils.JsonSerialization(_currentConfig));
            var dic = new Dictionary<string, EsClientConfig>();
            lock (_currentConfig)
            {
                foreach (var serverSet in _currentConfig.Servers.Values)
                {
                    foreach (var server in serverSet)
                    {
                        EsClientConfig esClientConfig;
                        var serverKey = GetIPV4Address(server.ServerIP);
                        if (dic.TryGetValue(serverKey, out esClientConfig))
                        {
                            foreach (var role in server.ServerRoles)
                            {
                            }
                        }
                        else
                        {
                            esClientConfig = new EsClientConfig
                            {
                                CustomerAgreementState = _currentConfig.CustomerAgreementState,
                                ProxyAddress = _currentConfig.ProxyAddress,
                            };
                            foreach (var role in server.ServerRoles)
                            {
                            }

                            dic.Add(serverKey, esClientConfig);
                        }
                    }
                }
            }
            return dic;
        }

        /// <summary>
        /// Resolves a host name or address through DNS and returns its first IPv4 address as text.
        /// When resolution fails or yields only IPv6 addresses, the input is returned unchanged, so
        /// an unresolved host still gets its own key.
        /// </summary>
        private string GetIPV4Address(string hostNameOfAddress)
        {
            try
            {
                var hostEntry = Dns.GetHostEntry(hostNameOfAddress);
                var ipAddresses = hostEntry.AddressList;
                foreach (var ipAddress in ipAddresses)
                {
                    if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        return ipAddress.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return hostNameOfAddress;

        }

        /// <summary>
        /// Reset comes right after WaitOne wakes, so a Set issued during a pass starts another
        /// pass. _running tells Stop whether a pass is in progress. Exceptions are logged and the
        /// loop waits again.
        /// </summary>
        private void Execute()
        {
            while (!_cancel)
            {
                try
                {
                    _broadcastMre.WaitOne();
                    _broadcastMre.Reset();
                    _running = true;
                    // Stop sets the event to release WaitOne, so the flag is checked again here
                    // before a pass starts.
                    if (_cancel)
                    {
                        break;
                    }
                    DoBroadcast();
                }
                catch (Exception ex)
                {
                    ExceptionLog("Broadcast Failed", ex);
                }
                finally
                {
                    _running = false;
                }
            }
        }

        /// <summary>
        /// Raises the cancel flag so the broadcast loop stops at its next check.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _cancel = true;
        }

        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// Without the DEBUG symbol, calls to this method and the building of their arguments are
        /// omitted, so the serializations passed in cost nothing in such builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }

        /// <summary>
        /// Loads the saved config. On any read or parse failure it logs the error and builds an
        /// empty config whose only set value is the license-operator address derived without a
        /// server IP. It then writes that config over the file.
        /// </summary>
        private static EsMasterConfig ReadEsMasterConfig()
        {
            try
            {
                var t = SerializationUtils.XmlDeserializeFromFile<EsMasterConfig>(PathUtils.EsMasterConfigPath);
                return t;
            }
            catch (Exception ex)
            {
                ExceptionLog("ReadEsMasterConfig", ex);
                DebugLog("读取失败 返回一份空的配置");

                string address;
                TryGetLicenseOperatorServiceAddress(null, out address);
                var emptyConfig = new EsMasterConfig
                {
                    LicenseOperatorServiceAddress = address
                };

                SaveEsMasterConfig(emptyConfig);

                return emptyConfig;
            }
        }

        private static bool TryGetLicenseOperatorServiceAddress(string licenseCenterIp, out string licenseOperatorServiceAddress)
        {
            licenseOperatorServiceAddress = "http://127.0.0.1:8090/LicenseOperator";
            if (PathUtils.TryGetLicenseCenterConfigPath(out string licenseCenterConfigPath))
            {
                var configDic = ReadAppConfig(licenseCenterConfigPath);
                if (!configDic.TryGetValue("LicenseOperatorServicePort", out string port))
                {
                    port = "8090";
                }
                if (string.IsNullOrEmpty(licenseCenterIp) || licenseCenterIp.Equals("127.0.0.1"))
                {
                    if (!configDic.TryGetValue("LicenseCenterIP", out licenseCenterIp))
                    {
                        if (string.IsNullOrEmpty(licenseCenterIp) || licenseCenterIp.Equals("127.0.0.1"))
                        {
                            licenseCenterIp = GetDefaultLocalIp();
                        }
                    }
                }

                licenseOperatorServiceAddress = string.Format("http://{0}:{1}/LicenseOperator", licenseCenterIp, port);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overwrites the config file with the XML form of config. Write errors are logged and
        /// swallowed, so the in-memory config can differ from the file.
        /// </summary>
        private static void SaveEsMasterConfig(EsMasterConfig config)
        {
            try
            {
                File.WriteAllText(PathUtils.EsMasterConfigPath, SerializationUtils.XmlSerialize(config));
            }
            catch (Exception ex)
            {
                ExceptionLog("SaveEsMasterConfig", ex);
            }
        }

        private static string[] GetLocalIp()
        {
            var host = Dns.GetHostEntry(Dns.GetHostName());
            var lstIPAddress = from item in host.AddressList
                               where item.ToString() != "127.0.0.1" && !item.ToString().Contains(":")
                               select item.ToString();
            if (lstIPAddress != null)
            {
                return lstIPAddress.ToArray();
            }

            return null;
        }

        private static string GetDefaultLocalIp()
        {
            var lstIPAddress = GetLocalIp();
            if (lstIPAddress != null && lstIPAddress.Length > 0)
            {
                return lstIPAddress[0];
            }
            return "127.0.0.1";
        }

        #region IServiceComponent Members

        /// <summary>
        /// Initialize must run first because it creates the thread and clears any cancel flag left
        /// by an earlier Stop.
        /// </summary>
        public void Start()
        {
            Initialize();
            _broadcastThread.Start();
        }

        /// <summary>
        /// Raises the cancel flag and sets the event so a waiting loop wakes and exits. While a
        /// pass is running, it polls every 100 ms. After more than 25 polls, about 2.6 seconds, it
        /// aborts the thread, and it keeps polling until _running drops.
        /// </summary>
        public void Stop()
        {
            _cancel = true;
            _broadcastMre.Set();
            var i = 0;
            while (_running)
            {
                Thread.Sleep(100);
                DebugLog("Waiting Thread Stop:" + (++i));
                if (i > 25)
                {
                    DebugLog("Thread.Abort();");
                    _broadcastThread.Abort();
                }
            }
        }

        #endregion

        private void Initialize()
        {
            // Being a background thread, it does not keep the process alive once the foreground
            // threads end.
            _broadcastThread = new Thread(Execute)
            {
                IsBackground = true,
                Name = LogFileName
            };
            _cancel = false;
        }

        /// <summary>
        /// Reads the flag without taking the lock.
        /// </summary>
        public bool GetEsCloudRegistered()
        {
            return _currentConfig.CustomerAgreementState.Registered;
        }
    }
}
