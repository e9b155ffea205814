/*
 * Holds the global settings document, with attributes mapping each member to its XML element name.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 全局ESMaster配置
    /// </summary>
    [XmlType("eSMasterConfig")]
    public class EsMasterConfig
    {
        /// <summary>
        /// The constructor fills both dictionaries and the agreement state, so a new instance, or
        /// one read from XML lacking those elements, starts with them non-null.
        /// </summary>
        public EsMasterConfig()
        {
            Servers = new SerializableDictionary<List<Server>>();
            LastUpdateTimes = new SerializableDictionary<DateTime>();
            CustomerAgreementState = new CustomerAgreementState();
        }
        /// <summary>
        /// Servers maps a string key to a list of servers and is written through
        /// SerializableDictionary's item, key and value layout.
        /// </summary>
        [XmlElement("servers")]
        public SerializableDictionary<List<Server>> Servers { get; set; }
        [XmlElement("lastUpdateTimes")]
        public SerializableDictionary<DateTime> LastUpdateTimes { get; set; }
        /// <summary>
        /// 代理服务器地址
        /// </summary>
        [XmlElement("proxyAddress")]
        public string ProxyAddress { get; set; }
        /// <summary>
        /// 授权Login
        /// </summary>
        [XmlElement("licenseOperatorServiceAddress")]
        public string LicenseOperatorServiceAddress { get; set; }
        /// <summary>
        /// 客户协议信息
        /// </summary>
        [XmlElement("customerAgreementState")]
        public CustomerAgreementState CustomerAgreementState { get; set; }
    }
}
