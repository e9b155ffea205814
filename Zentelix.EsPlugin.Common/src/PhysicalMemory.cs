using System.Management;

namespace Zentelix.EsPlugin.Common
{
    /// <summary>
    /// 物理内存信息类
    /// </summary>
    public class PhysicalMemory
    {
        /// <summary>
        /// 部件定位信息
        /// </summary>
        public string DeviceLocator { get; set; }

        /// <summary>
        /// 物理内存容量
        /// </summary>
        public double CapacityGB { get; set; }
    }
}
