/*
 * Describes one file of a database, as listed in DatabaseInfo.DatabaseFiles; Growth 10 means
 * growth steps of 10 percent when GrowthType is 0 and of 10 MB when it is 1.
 */
using System;

namespace Zentelix.EsPlugin.Mars
{
    public class DatabaseFileInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Type { get; set; }
        public double Size { get; set; }
        public double UsedSpace { get; set; }
        public double MaxSize { get; set; }

        /// <summary>
        /// 0:% 增長; 1:MB 增長
        /// </summary>
        public int GrowthType { get; set; }
        /// <summary>
        /// 根據不同的GrowthType有不同的單位
        /// </summary>
        public double Growth { get; set; }
    }
}
