namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 授权操作参数
    /// </summary>
    public class LicenseOperator
    {
        /// <summary>
        /// 当前说明操作状态
        /// 0：参数修改中
        /// 1：修改中（忽略当前操作）
        /// 2：立即生效中
        /// 3：等待kernel返回中
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 操作产品，New/Denew的产品库名
        /// </summary>
        public string Product { get; set; }

        /// <summary>
        /// 操作 New/Denew
        /// </summary>
        public string Operate { get; set; }

        /// <summary>
        /// 授权key
        /// </summary>
        public string LicenseKeySeed { get; set; }
    }
}
