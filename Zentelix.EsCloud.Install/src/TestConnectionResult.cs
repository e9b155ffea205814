using Zentelix.EsClient.Appilication;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// Result of testing the connection to the service centre. Result and StatusCode are public
    /// fields, while the other members are properties. The rest repeats the account, registration
    /// and opt-in values.
    /// </summary>
    public class TestConnectionResult
    {
        /// <summary>
        /// 客户ID
        /// </summary>
        public string CustomerID { get; set; }

        /// <summary>
        /// ESD账号
        /// </summary>
        public string EsAccount { get; set; }

        /// <summary>
        /// 服务系统编码
        /// </summary>
        public string ServiceCode { get; set; }

        /// <summary>
        /// 注册码
        /// </summary>
        public string RegisterCode { get; set; }

        /// <summary>
        /// 代理服务器地址
        /// </summary>
        public string ProxyAddress { get; set; }

        /// <summary>
        /// 是否参与优化计划
        /// </summary>
        public bool AgreeToUxImproving { get; set; }

        /// <summary>
        /// 是否参与e10考察
        /// </summary>
        public bool AgreeToE10Examination { get; set; }

        /// <summary>
        /// 是否参与TMS
        /// </summary>
        public bool AgreeToTMS { get; set; }

        /// <summary>
        /// 返回状态
        /// </summary>
        public string Result;

        /// <summary>
        /// 返回状态代码
        /// </summary>
        public EsResultStatus StatusCode;

    }
}
