namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 安装检查项目
    /// </summary>
    public class InstallCheckItem
    {
        /// <summary>
        /// 检查项详细说明
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 建议解决办法
        /// </summary>
        public string Solution { get; set; }
    }
}
