namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    /// 格式化处理类
    /// </summary>
    public class Formatter
    {
        /// <summary>
        /// 千分位格式化
        /// </summary>
        public bool ThousandFormat { get; set; }

        /// <summary>
        /// 百分比格式化
        /// </summary>
        public bool PercentFormat { get; set;}

        /// <summary>
        /// 单位数值格式化
        /// </summary>
        public bool UnitFormat { get; set; }

        /// <summary>
        /// 设置保留小数位
        /// </summary>
        public int Precision { get; set; }

        /// <summary>
        /// 设置数量单位
        /// </summary>
        public Unit Unit { get; set; }
    }
}
