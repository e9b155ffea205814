using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zentelix.EsCloud.Install
{
    /// <summary>
    /// 安装参数的节点
    /// </summary>
    [XmlType("installParams")]
    public class InstallParamsSection
    {
        /// <summary>
        /// 产品的序列
        /// </summary>
        [XmlArray("products")]
        [XmlArrayItem("product", typeof(ProductSection))]
        public List<ProductSection> ProductList { get; set; }
    }

    /// <summary>
    /// 产品节点
    /// </summary>
    [XmlType("product")]
    public class ProductSection
    {
        /// <summary>
        /// 产品线代码
        /// </summary>
        [XmlAttribute("productCode")]
        public string ProductCode { get; set; }

        /// <summary>
        /// 产品线名称
        /// </summary>
        [XmlAttribute("productName")]
        public string ProductName { get; set; }

        /// <summary>
        /// 产品的角色
        /// </summary>
        [XmlArray("serverRoles")]
        [XmlArrayItem("serverRole", typeof(ServerRoleSection))]
        public List<ServerRoleSection> ServerRoleList { get; set; }
    }

    /// <summary>
    /// 产品角色节点
    /// </summary>
    [XmlType("serverRole")]
    public class ServerRoleSection
    {
        /// <summary>
        /// 产品角色代码
        /// </summary>
        [XmlAttribute("serverRole")]
        public string ServerRole { get; set; }

        /// <summary>
        /// 产品角色名称
        /// </summary>
        [XmlAttribute("serverRoleName")]
        public string ServerRoleName { get; set; }
    }

}
