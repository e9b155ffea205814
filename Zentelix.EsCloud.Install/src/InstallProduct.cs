using System.Collections.Generic;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 产品结构
    /// </summary>
    public class InstallProduct
    {
        /// <summary>
        /// 产品线代码
        /// </summary>
        public string ProductCode;
        /// <summary>
        /// 产品线名称
        /// </summary>
        public string ProductName;
        /// <summary>
        /// 产品是否选择安装
        /// </summary>
        public bool IsChecked;      
        /// <summary>
        /// 产品角色
        /// </summary>
        public List<InstallServerRole> ServerRoles;

        /// <summary>
        /// Like the other fields, these are public fields that stay null until the caller sets
        /// them.
        /// </summary>
        public string ServiceCode;

        public string InstallPath;

        public string ProductCatogrey; //产品分类
    }

    /// <summary>
    /// 产品角色
    /// </summary>
    public class InstallServerRole
    {
        /// <summary>
        /// 角色代码
        /// </summary>
        public string ServerRole;
        /// <summary>
        /// 是否选择安装
        /// </summary>
        public bool IsChecked;
        /// <summary>
        /// 角色名称
        /// </summary>
        public string ServerRoleName;
        /// <summary>
        /// 初始化
        /// </summary>
        public InstallServerRole()
        {
            // Roles start unselected until the user ticks them.
            this.IsChecked = false;
        }
    }

}
