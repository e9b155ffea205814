using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Customer profile with the same agreement flags as RegisterInfo, but without a password or
    /// contact fields.
    /// </summary>
    public class CustomerInfo
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 同意提升用户体验
        /// </summary>
        public bool AgreeToUxImproving { get; set; }

        /// <summary>
        /// 同意eBestGP考用户表示
        /// </summary>
        public bool AgreeToE10Examination { get; set; }

        /// <summary>
        /// 同意TMS回收申请条款
        /// </summary>
        public bool AgreeToTMS { get; set; }
    }

    /// <summary>
    /// Registration payload: CustomerInfo's fields plus Password and the three Contract* contact
    /// fields. Password is held as a plain string, so anything that serializes this type writes it
    /// out as well.
    /// </summary>
    public class RegisterInfo
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 联系邮箱
        /// </summary>
        public string ContractEmail { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string ContractPhone { get; set; }

        /// <summary>
        /// 联系微信
        /// </summary>
        public string ContractWeChat { get; set; }

        /// <summary>
        /// 同意提升用户体验
        /// </summary>
        public bool AgreeToUxImproving { get; set; }

        /// <summary>
        /// 同意eBestGP考用户表示
        /// </summary>
        public bool AgreeToE10Examination { get; set; }

        /// <summary>
        /// 同意TMS回收申请条款
        /// </summary>
        public bool AgreeToTMS { get; set; }
    }

    /// <summary>
    /// 状态参数
    /// </summary>
    public class StatusCode
    {
        /// <summary>
        /// 成功
        /// </summary>
        public static int OK = 0;

        /// <summary>
        /// 参数验证失败
        /// </summary>
        public static int IllegalArgument = 1;

        /// <summary>
        /// 用户名已被注册
        /// </summary>
        public static int UsernameExist = 2;

        /// <summary>
        /// 已注册
        /// </summary>
        public static int RegisterAlready = 3;

        /// <summary>
        /// 用户不存在
        /// </summary>
        public static int UsernameNotExist = 4;

        /// <summary>
        /// 未注册
        /// </summary>
        public static int NotRegister = 5;
    }
}
