namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 配置中心
    /// </summary>
    public class InstallSettingCenter
    {
        /// <summary>
        /// 是否使用配置中心
        /// </summary>
        public bool IsSettingCenter { get; set; }

        /// <summary>
        /// 配置中心IP,当IsSettingCenter为True时有效
        /// </summary>
        public string SettingCenterIP { get; set; }

        /// <summary>
        /// 配置中心端口,当IsSettingCenter为True时有效
        /// </summary>
        public string SettingCenterPort { get; set; }

        /// <summary>
        /// 是否测试过到达配置中心的连接
        /// </summary>
        public bool IsConnectSettingCenter { get; set; }

        /// <summary>
        /// 获取代理服务器地址(如果需要通过代理服务器连接配置中心)
        /// </summary>
        public string ProxyAddress { get; set; }

        /// <summary>
        /// 代理类型
        /// </summary>
        public string ProxyType { get; set; }
        /// <summary>
        /// 代理端口
        /// </summary>
        public string ProxyPort { get; set; }
        /// <summary>
        /// 代理用户名
        /// </summary>
        public string ProxyUser { get; set; }

        /// <summary>
        /// 代理密码
        /// </summary>
        public string ProxyPwd { get; set; }

        /// <summary>
        /// 代理的域
        /// </summary>
        public string ProxyDomain { get; set; }

        /// <summary>
        /// 服务系统编码
        /// </summary>
        public string ServiceCode { get; set; }

        /// <summary>
        /// 注册码
        /// </summary>
        public string RegisterCode { get; set; }

        /// <summary>
        /// 客户ID
        /// </summary>
        public string CustomerID { get; set; }

        /// <summary>
        /// ESD账号
        /// </summary>
        public string EsAccount { get; set; }

        /// <summary>
        /// 是否参与优化计划
        /// </summary>
        public bool AgreeToUxImproving { get; set; }

        /// <summary>
        /// 是否参与E10考察
        /// </summary>
        public bool AgreeToE10Examination { get; set; }

        /// <summary>
        /// 是否参与TMS
        /// </summary>
        public bool AgreeToTMS { get; set; }

        /// <summary>
        /// 本地注册码
        /// </summary>
        public string LocalRegisterCode { get; set; }

        /// <summary>
        /// 客户名
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        ///部署点 
        /// </summary>
        public string PlacementPoint { get; set; }
    }
}
