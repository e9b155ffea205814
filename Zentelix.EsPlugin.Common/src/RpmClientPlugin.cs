/*
 * Builds a full machine inventory and returns it as JSON through MachineInfoPlugin. MachineInfo
 * gathers its parts one after another from static Current properties, each of which reads WMI, the
 * registry or the network stack afresh on every access. IIS and .NET details come from registry
 * keys, processors from WMI Win32_Processor, and network adapters from NetworkInterface. Some
 * parts swallow their own errors and leave fields null, while others let exceptions escape and
 * fail the whole Execute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using Zentelix.EsClient.Appilication;
namespace Zentelix.EsPlugin.Common
{
    /// <summary>
    /// Plugin entry point that reports a complete MachineInfo snapshot.
    /// </summary>
    public class MachineInfoPlugin:IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }
        public PluginExecuteResult Execute()
        {
            // Every call collects all parts again; nothing is kept between executions.
            var machineInfo = MachineInfo.CurrentMachineInfo;
            // Reports success whenever collection completes; an exception from any unguarded part
            // propagates out of Execute instead.
            return new PluginExecuteResult(true,SerializationUtils.JsonSerialization(machineInfo));
        }
    }
    public class IISInfo
    {
        /// <summary>
        /// IIS版本
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// IIS安装路径
        /// </summary>
        public string InstallPath { get; set; }
        /// <summary>
        /// 默认网站(wwwroot)
        /// </summary>
        public string WWWRootPath { get; set; }
        /// <summary>
        /// Reads a new snapshot from the InetStp registry key on each access; a machine without
        /// that key ends up with null fields rather than an error.
        /// </summary>
        internal static IISInfo CurrentIISInfo
        {
            get { return CreateIISVersion(); }
        }
        /// <summary>
        /// Each of the three reads is guarded separately, so a failing value leaves only its own
        /// property null.
        /// </summary>
        private static IISInfo CreateIISVersion()
        {
            var result = new IISInfo();
            try
            {
                // The default "0" applies when a value is missing but the key exists, which gives
                // a version of 0.0. When the key is missing, GetValue returns null, ToString
                // throws and Version stays null.
                string majorVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp", "MajorVersion","0").ToString();
                string minorVersion = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp", "MinorVersion", "0").ToString();
                result.Version = string.Format("{0}.{1}", majorVersion, minorVersion);
            }
            catch (Exception)
            {
            }
            try
            {
                // FullName normalizes the stored path; when the value is missing, the default "0"
                // is resolved relative to the process's current directory.
                var dir = new System.IO.DirectoryInfo(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp", "PathWWWRoot", "0").ToString());
                result.WWWRootPath = dir.FullName;
            }
            catch
            {
            }
            try
            {
                var dir = new System.IO.DirectoryInfo(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\InetStp", "InstallPath", "0").ToString());
                result.InstallPath = dir.FullName;
            }
            catch (Exception)
            {
            }

            return result;
        }
    }
    public class NetworkAdapterInfo
    {
        /// <summary>
        /// The constructor makes sure NetworkAdapters is never null, even when no adapter
        /// qualifies.
        /// </summary>
        public NetworkAdapterInfo()
        {
            NetworkAdapters = new List<NetworkAdapter>();
        }
        /// <summary>
        /// 网卡组件
        /// </summary>
        public List<NetworkAdapter> NetworkAdapters { get; set; }
        internal static NetworkAdapterInfo CurrentNetworkAdapterInfo
        {
            get { return CreateNetworkAdapterInfo(); }
        }
        private static NetworkAdapterInfo CreateNetworkAdapterInfo()
        {
            var netInfos = new NetworkAdapterInfo();
            foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Tunnel and loopback interfaces are left out; every other interface is listed,
                // whether it is up or down.
                if (netInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel ||
                    netInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }
                var adapter = new NetworkAdapter();
                var machineAddress = netInterface.GetPhysicalAddress();
                // All unicast addresses, IPv4 and IPv6, are kept as strings.
                var addressCollection = netInterface.GetIPProperties().UnicastAddresses;
              
                adapter.IPAddresses = addressCollection.Select(source => source.Address.ToString()).ToList();
                adapter.Name = netInterface.Name;
                // PhysicalAddress.ToString gives hex digits without separators, and an empty
                // string for an interface that has no hardware address.
                adapter.PhysicalAddress = machineAddress.ToString();
                adapter.Type = netInterface.NetworkInterfaceType;
                // Speed is in bits per second; integer division by 1000 twice turns 1000000000
                // into 1000 and drops any fractional part.
                adapter.SpeedMb = netInterface.Speed / 1000 / 1000;
                netInfos.NetworkAdapters.Add(adapter);
            }
            return netInfos;
        }
    }
    public class NetworkAdapter
    {
        /// <summary>
        /// 物理地址
        /// </summary>
        public string PhysicalAddress { get; set; }
        /// <summary>
        /// 网卡名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 网卡类型
        /// </summary>
        public NetworkInterfaceType Type { get; set; }
        /// <summary>
        /// 网络带宽
        /// </summary>
        public long SpeedMb { get; set; }
        /// <summary>
        /// IP地址
        /// </summary>
        public List<string> IPAddresses { get; set; }
    }
    public class ProcessorInfo
    {
        public List<Processor> Processors { get; set; }
        internal static ProcessorInfo CurrentProcessorInfo
        {
            get { return CreateProcessorInfo(); }
        }
        private static ProcessorInfo CreateProcessorInfo()
        {
            var result=new ProcessorInfo
            {
                Processors=new List<Processor>()
            };
            // Shared scratch values for TryParse; when a parse fails, the processor's field keeps
            // its default of 0.
            int intTmp = 0;
            double doublTmp = 0;
            var query = new ManagementObjectSearcher("SELECT * FROM Win32_Processor ");
            // Adds one Processor entry per Win32_Processor object, so a multi-socket machine
            // yields several entries.
            foreach (var obj in query.Get())
            {
                var managementObject = (ManagementObject)obj;
                var processor = new Processor();

                foreach (PropertyData propertyData in managementObject.Properties)
                {
                    string name = propertyData.Name;
                    // Properties with blank names are skipped before any comparison.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        continue;
                    }
                    object value = propertyData.Value;
                    // Property names are matched case-insensitively, and properties other than the
                    // six listed are ignored.
                    if ("DeviceID".Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Null values become empty strings rather than null.
                        processor.DeviceId = value == null ? string.Empty : value.ToString();
                    }
                    else if ("Name".Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        processor.Name = value == null ? string.Empty : value.ToString();
                    }
                    else if ("NumberOfCores".Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if ((value != null) && int.TryParse(value.ToString(), out intTmp))
                        {
                            processor.NumberOfCores = intTmp;
                        }
                    }
                    else if ("MaxClockSpeed".Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if ((value != null) && double.TryParse(value.ToString(), out doublTmp))
                        {
                            processor.ClockSpeedMHz = doublTmp;
                        }
                    }
                    else if ("L2CacheSize".Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if ((value != null) && int.TryParse(value.ToString(), out intTmp))
                        {
                            processor.L2CacheSize = intTmp;
                        }
                    }
                    else if ("L3CacheSize".Equals(name, StringComparison.InvariantCultureIgnoreCase))
                    {
                        if ((value != null) && int.TryParse(value.ToString(), out intTmp))
                        {
                            processor.L3CacheSize = intTmp;
                        }
                    }
                }
                result.Processors.Add(processor);
            }
            return result;
        }
    }
    public class Processor
    {
        public string DeviceId { get; set; }
        /// <summary>
        /// 型号
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// CPU内核数量
        /// </summary>
        public int NumberOfCores { get; set; }
        /// <summary>
        /// 运行速度
        /// </summary>
        public double ClockSpeedMHz { get; set; }
        /// <summary>
        /// 二级高速缓存
        /// </summary>
        public int L2CacheSize { get; set; }
        /// <summary>
        /// 三级高速缓存
        /// </summary>
        public int L3CacheSize { get; set; }
    }
    public class NetFrameworkInfo
    {
        /// <summary>
        /// .Net版本信息
        /// </summary>
        public List<NetFramework> NetFrameworks { get; set; }
        internal static NetFrameworkInfo CurrentNetFrameworkInfo
        {
            get { return CreateNetFrameworkInfo(); }
        }
        private static NetFrameworkInfo CreateNetFrameworkInfo()
        {
            var result=new NetFrameworkInfo();
            result.NetFrameworks=new List<NetFramework>();
            // If the NDP key is absent, an empty list is returned.
            var ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
            if (ndpKey != null)
            {
                var versionNames = ndpKey.GetSubKeyNames();
                foreach (var versionName in versionNames)
                {
                    // A subkey that cannot be opened yields null and is skipped.
                    var versionKey = ndpKey.OpenSubKey(versionName);
                    if (versionKey == null)
                    {
                        continue;
                    }
                    // Each version subkey is checked itself and through its Client and Full
                    // subkeys, so one version can produce up to three entries; a missing subkey
                    // arrives as null and is ignored.
                    CreateVesion(versionKey, versionName, result);
                    CreateVesion(versionKey.OpenSubKey("Client"), versionName + " Client", result);
                    CreateVesion(versionKey.OpenSubKey("Full"), versionName + " Full", result);
                }
            }
            return result;
        }
        /// <summary>
        /// Adds an entry only when key is non-null and its Install value is a DWORD equal to 1.
        /// </summary>
        private static void CreateVesion(RegistryKey key, string name , NetFrameworkInfo netframeworkInfo)
        {
            if (key == null)
            {
                return;
            }
            var val = key.GetValue("Install");
            // The is check also rejects a missing Install value, because null is not an Int32.
            if (!(val is Int32) || ((int)val != 1))
            {
                return;
            }
            var version = (string)key.GetValue("Version");
            val = key.GetValue("SP");
            // A missing SP value counts as service pack 0.
            int sp = val == null ? 0 : (int)val;
            if (string.IsNullOrEmpty(version))
            {
                // Without a Version value, the name minus its first character is used; for
                // example, v4 Full becomes 4 Full.
                version = name.Substring(1);
            }
            // DisplayName combines name, service pack and version; for the case above it reads
            // .Net Framework v4 Full SP 0 [4 Full].
            netframeworkInfo.NetFrameworks.Add(new NetFramework
            {
                Name = name,
                Version = version,
                ServicePack = sp,
                DisplayName = string.Format(@".Net Framework {0} SP {1} [{2}]", name, sp, version)
            });
        }
    }
    public class NetFramework
    {
        /// <summary>
        /// 版本名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 版号
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// ServicePack
        /// </summary>
        public int ServicePack { get; set; }
        /// <summary>
        /// 显示名
        /// </summary>
        public string DisplayName { get; set; }
    }
    public class MachineInfo
    {
        /// <summary>
        /// 型号
        /// </summary>
        public ModelInfo ModelInfo { get; set; }
        /// <summary>
        /// 操作系统
        /// </summary>
        public OperatingSystemInfo OperatingSystemInfo { get; set; }
        /// <summary>
        /// 当前用户所属域信息
        /// </summary>
        public DomainInfo DomainInfo { get; set; }
        /// <summary>
        /// IIS信息
        /// </summary>
        public IISInfo IISInfo { get; set; }
        /// <summary>
        /// .Net信息
        /// </summary>
        public NetFrameworkInfo NetFrameworkInfo { get; set; }
        /// <summary>
        /// CPU信息
        /// </summary>
        public ProcessorInfo ProcessorInfo { get; set; }
        /// <summary>
        /// 内存信息
        /// </summary>
        public PhysicalMemoryInfo PhysicalMemoryInfo { get; set; }
        /// <summary>
        /// 磁盘信息
        /// </summary>
        public DiskInfo DiskDriverInfo { get; set; }
        /// <summary>
        /// 网络信息
        /// </summary>
        public NetworkAdapterInfo NetworkAdapterInfo { get; set; }
        internal static MachineInfo CurrentMachineInfo
        {
            get
            {
                // Parts are collected in this order. DomainInfo may be null, and an exception in
                // an unguarded part, such as the operating system or processor WMI queries, stops
                // the remaining parts from being collected.
                return new MachineInfo
                {
                    ModelInfo = ModelInfo.CurrentModelInfo,
                    OperatingSystemInfo = OperatingSystemInfo.CurrentOperatingSystemInfo,
                    DomainInfo = DomainInfo.CurrentDomainInfo,
                    IISInfo =IISInfo.CurrentIISInfo,
                    NetFrameworkInfo=NetFrameworkInfo.CurrentNetFrameworkInfo,
                    ProcessorInfo = ProcessorInfo.CurrentProcessorInfo,
                    PhysicalMemoryInfo=PhysicalMemoryInfo.CurrentPhysicalMemoryInfo,
                    DiskDriverInfo=DiskInfo.CurrentDiskInfo,
                    NetworkAdapterInfo=Common.NetworkAdapterInfo.CurrentNetworkAdapterInfo
                };
            }
        }
    }
}
