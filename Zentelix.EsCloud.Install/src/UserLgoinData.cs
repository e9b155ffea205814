namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 与云端服务器通信成功的返回值对象
    /// </summary>
    public class UserLgoinData
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// 账户信息
        /// </summary>
        public string UserName { get; set; }
        /// <summary>
        /// online账号
        /// </summary>
        public string UserAccount { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string UserPassword { get; set; }
        /// <summary>
        /// 服务系统编码
        /// </summary>
        public virtual string ServiceCode { get; set; }
    }
}
