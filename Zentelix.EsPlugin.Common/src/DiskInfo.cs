using System;
using System.Collections.Generic;
using System.Management;
using System.IO;

namespace Zentelix.EsPlugin.Common
{
    #region DiskInfo
    /// <summary>
    /// 磁盘信息实体
    /// </summary>
    public class DiskInfo
    {
        /// <summary>
        /// 磁盘列表
        /// </summary>
        public List<DiskDriver> DiskDrivers { get; set; }

        #region Static Methods

        /// <summary>
        /// 获取当前磁盘信息
        /// </summary>
        internal static DiskInfo CurrentDiskInfo
        {
            get { return CreateDiskDriverInfo(); }
        }

        /// <summary>
        /// 创建磁盘信息
        /// </summary>
        /// <returns>磁盘信息</returns>
        private static DiskInfo CreateDiskDriverInfo()
        {
            var diskDriverInfo = new DiskInfo {DiskDrivers = new List<DiskDriver>()};

            var drives = DriveInfo.GetDrives();
            foreach (var drive in drives)
            {
                try
                {
                    var diskDriver = new DiskDriver
                    {
                        Name = drive.Name,
                        TotalGB = Math.Round((((double)drive.TotalSize) / 1073741824), 2),
                        FreeGB = Math.Round((((double)drive.TotalFreeSpace) / 1073741824), 2),
                        DriveFormat = drive.DriveFormat
                    };
                    diskDriverInfo.DiskDrivers.Add(diskDriver);
                }
                catch
                {
                }
            }
            return diskDriverInfo;
        }

        #endregion
    }
    #endregion

    #region DiskDriver
    /// <summary>
    /// 磁盘信息
    /// </summary>
    public class DiskDriver
    {
        /// <summary>
        /// 磁盘名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 磁盘格式
        /// </summary>
        public string DriveFormat { get; set; }

        /// <summary>
        /// 磁盘总容量(GB)
        /// </summary>
        public double TotalGB { get; set; }

        /// <summary>
        /// 磁盘剩余空间(GB)
        /// </summary>
        public double FreeGB { get; set; }
    }
    #endregion
}
