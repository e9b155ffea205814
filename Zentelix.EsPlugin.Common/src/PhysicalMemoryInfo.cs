/*
 * Lists each installed memory module from WMI Win32_PhysicalMemory with its slot locator and its
 * capacity in gigabytes, then sums the capacities into TotalGB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Zentelix.EsPlugin.Common
{
    public class PhysicalMemoryInfo
    {
        /// <summary>
        /// 物理内存总计
        /// </summary>
        public double TotalGB { get; set; }
        /// <summary>
        /// 物理内存组件
        /// </summary>
        public List<PhysicalMemory> PhysicalMemories { get; set; }
        internal static PhysicalMemoryInfo CurrentPhysicalMemoryInfo
        {
            get { return CreatePhysicalMemoryInfo(); }
        }
        private static PhysicalMemoryInfo CreatePhysicalMemoryInfo()
        {
            var memoryInfo = new PhysicalMemoryInfo
            {
                TotalGB=0,
                PhysicalMemories = new List<PhysicalMemory>()
            };
            var query = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory ");
            foreach (var obj in query.Get())
            {
                var managementObject = (ManagementObject)obj;
                var val = new PhysicalMemory();
                foreach (PropertyData item in managementObject.Properties)
                {
                    // A property whose value is null or unparsable is skipped; that field keeps
                    // its default, and the module is still added.
                    try
                    {
                        if (item.Name.Equals("DeviceLocator"))
                        {
                            val.DeviceLocator = item.Value.ToString();
                        }
                        if (item.Name.Equals("Capacity"))
                        {
                            // Capacity is in bytes; dividing by 1024 three times and rounding to
                            // two places turns 8589934592 into 8 and 4294967296 into 4.
                            val.CapacityGB = Math.Round((Double.Parse(item.Value.ToString()) / 1024 / 1024 / 1024), 2);
                        }                        
                    }
                    catch (Exception)
                    {
                    }
                }
                memoryInfo.PhysicalMemories.Add(val);
            }
            // Adds up the already rounded per-module values, so TotalGB can differ slightly from
            // rounding the raw total.
            memoryInfo.TotalGB = memoryInfo.PhysicalMemories.Sum((source)=>source.CapacityGB);
            return memoryInfo;
        }
    }
}
