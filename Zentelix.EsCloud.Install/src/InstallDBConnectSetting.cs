using System.Collections.Generic;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 产品安装参数
    /// </summary>
    public class InstallDBConnectSetting
    {
        /// <summary>
        /// 数据库类型(SQL/ORACLE/MySql...)
        /// </summary>
        public Zentelix.EsClient.Appilication.DBType DBType { get; set; }
        /// <summary>
        /// 是否经过身份验证
        /// </summary>
        public bool IsIntegratedSecurity { get; set; }

        /// <summary>
        /// 数据库连接字符串中的Server
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// 连接数据库的用户名
        /// </summary>
        public string Account { get; set; }

        /// <summary>
        /// 连接数据库的密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 获取产品线代码
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// 产品线名称
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// 公共服务的数据库名称
        /// </summary>
        public string CommonDBName { get; set; }

        /// <summary>
        /// 公共服务的表名称
        /// </summary>
        public string CommonTableName { get; set; }

        /// <summary>
        /// 需要屏蔽的数据库列表
        /// </summary>
        public List<string> ExcludeDB { get; set; }

    }
}
