/*
 * Assembles operating system details from WMI Win32_OperatingSystem properties and from the
 * Windows NT CurrentVersion registry key. Version, ServicePack and WindowsDriver come from WMI
 * first and fall back to the registry only when still null or empty. Edition, InstallationType and
 * ProductName are always read from the registry. Each individual read is wrapped so a missing
 * value leaves only its property null, but an exception from the WMI query itself escapes to the
 * caller.
 */
using System;
using System.Management;
using Microsoft.Win32;
using System.IO;

namespace Zentelix.EsPlugin.Common
{
    public class OperatingSystemInfo
    {
        /// <summary>
        /// 版本
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Service Pack
        /// </summary>
        public string ServicePack { get; set; }
        /// <summary>
        /// 操作系统安装类型
        /// </summary>
        public string InstallationType { get; set; }
        /// <summary>
        /// 版本类型
        /// </summary>
        public string Edition { get; set; }
        /// <summary>
        /// 产品组名
        /// </summary>
        public string ProductName { get; set; }
        /// <summary>
        /// 安装磁盘盘符
        /// </summary>
        public string WindowsDriver { get; set; }
        internal static OperatingSystemInfo CurrentOperatingSystemInfo
        {
            // Runs the WMI query and all registry reads afresh on each access.
            get { return CreateOperatingSystemInfo(); }
        }

        private static OperatingSystemInfo CreateOperatingSystemInfo()
        {
            var operatingInfo = new OperatingSystemInfo();
            var query = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem ");
            // If WMI returns more than one object, values from later objects overwrite earlier
            // ones.
            foreach (var obj in query.Get())
            {
                var managementObject = (ManagementObject)obj;
                foreach (PropertyData item in managementObject.Properties)
                {
                    // A null Value makes ToString throw; the empty catch then leaves that property
                    // unset so the registry fallback below can fill it.
                    try
                    {
                        if (item.Name.Equals("Version"))
                        {
                            operatingInfo.Version = item.Value.ToString();
                        }
                        if (item.Name.Equals("CSDVersion"))
                        {
                            // CSDVersion is null when no service pack is installed; storing an
                            // empty string still triggers the registry fallback, which gives
                            // NotDetected if that registry value is absent as well.
                            operatingInfo.ServicePack = item.Value == null ? "" : item.Value.ToString();
                        }
                        if (item.Name.Equals("WindowsDriver"))
                        {
                            operatingInfo.WindowsDriver = item.Value.ToString();
                        }
                    }
                    catch (Exception)
                    {
                    }
                   
                }
            }

            //读取注册表信息
            if (string.IsNullOrEmpty(operatingInfo.Version))
            {
                try
                {
                    // Registry.GetValue returns the supplied default when the value is missing but
                    // null when the key itself is missing; ToString on null then throws and the
                    // catch leaves the property empty.
                    operatingInfo.Version =Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "Version", "NotDetected").ToString();
                }
                catch (Exception)
                {
                }
            }
            if (string.IsNullOrEmpty(operatingInfo.ServicePack))
            {
                try
                {
                    operatingInfo.ServicePack = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion", "NotDetected").ToString();
                }
                catch (Exception)
                {
                }
            }

            if (string.IsNullOrEmpty(operatingInfo.WindowsDriver))
            {
                try
                {
                    var dir = new DirectoryInfo(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "Version", @"C:\").ToString());
                    // Root keeps only the root of the resolved path, so a value such as C:\Windows
                    // becomes C:\; a relative value is first resolved against the current
                    // directory.
                    operatingInfo.WindowsDriver = dir.Root.FullName;
                }
                catch (Exception)
                {
                }
            }

            //操作系统版本
            try
            {
                // These three values have no WMI source here and are read unconditionally, with
                // NotDetected marking a missing value.
                operatingInfo.Edition = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "EditionID", "NotDetected").ToString();
            }
            catch (Exception)
            {
            }
            
            //操作系统安装类型  Client
            try
            {
                operatingInfo.InstallationType = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "InstallationType", "NotDetected").ToString();
            }
            catch (Exception)
            {
            }
            //产品组名
            try
            {
                operatingInfo.ProductName = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "NotDetected").ToString();
            }
            catch (Exception)
            {
            }
            
            return operatingInfo;
        }
    }
}
