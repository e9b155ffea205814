using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// The XML element names form the on-disk license format; renaming them breaks files that are
    /// already stored.
    /// </summary>
    [XmlType("eSLicense")]
    public class EsLicense
    {
        [XmlElement("customerId")]
        public string CustomerID { get; set; }

        [XmlElement("customerName")]
        public string CustomerName { get; set; }

        [XmlElement("serviceCode")]
        public string ServiceCode { get; set; }

        [XmlElement("registerCode")]
        public string RegisterCode { get; set; }

        [XmlElement("esAccount")]
        public string EsAccount { get; set; }
        //DCIHE用储存注册码
        [XmlElement("localRegisterCode")]
        public string LocalRegisterCode { get; set; }
    }

    /// <summary>
    /// Persisted through XmlSerializer; the element names must stay stable for config files that
    /// already exist.
    /// </summary>
    [XmlType("eSClientConfig")]
    public class EsClientConfig
    {
        /// <summary>
        /// Starts with an empty product list and an empty agreement state, so these are never null
        /// for a new object. AuthProducts gets no default and may be null.
        /// </summary>
        public EsClientConfig()
        {
            this.CurrentProducts = new Collection<CurrentProduct>();
            this.CustomerAgreementState = new CustomerAgreementState();
        }

        [XmlElement("isSettingCenter")]
        public bool IsSettingCenter { get; set; }

        [XmlElement("serverAddress")]
        public string ServerAddress { get; set; }

        [XmlElement("placementPoint")]
        public string PlacementPoint { get; set; }

        [XmlElement("settingCenterAddress")]
        public string SettingCenterAddress { get; set; }

        [XmlArray("products")]
        [XmlArrayItem("product", typeof(CurrentProduct))]
        public Collection<CurrentProduct> CurrentProducts { get; set; }

        /// <summary>
        /// Left null when nothing has been fetched yet, which IsEqualAuthProduct treats as
        /// different from an empty list.
        /// </summary>
        [XmlArray("authProducts")]
        [XmlArrayItem("productCode", typeof(string))]
        public Collection<string> AuthProducts { get; set; }

        [XmlElement("deviceId")]
        public string DeviceId { get; set; }

        [XmlElement("deviceName")]
        public string DeviceName { get; set; }

        [XmlElement("proxyAddress")]
        public string ProxyAddress { get; set; }

        [XmlElement("proxyType")]
        public string ProxyType { get; set; }

        [XmlElement("proxyPort")]
        public string ProxyPort { get; set; }

        [XmlElement("proxyUser")]
        public string ProxyUser { get; set; }

        [XmlElement("proxyPwd")]
        public string ProxyPwd { get; set; }

        [XmlElement("proxyDomain")]
        public string ProxyDomain { get; set; }

        [XmlElement("mqAddress")]
        public string MqAddress { get; set; }

        [XmlElement("customerAgreementState")]
        public CustomerAgreementState CustomerAgreementState { get; set; }
    }

    /// <summary>
    /// One installed product entry; ServerRoles starts out empty, never null.
    /// </summary>
    [XmlType("product")]
    public class CurrentProduct
    {
        public CurrentProduct()
        {
            this.ServerRoles = new Collection<string>();
        }

        [XmlElement("productCode")]
        public string ProductCode { get; set; }

        [XmlElement("productName")]
        public string ProductName { get; set; }

        [XmlElement("customerCode")]
        public string CustomerCode { get; set; }

        [XmlElement("erpInstallPath")]
        public string ErpInstallPath { get; set; }

        [XmlArray("serverRoles")]
        [XmlArrayItem("serverRole", typeof(string))]
        public Collection<string> ServerRoles { get; set; }
    }
}
