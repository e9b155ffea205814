/*
 * Describes one configured SQL Server connection for a product, serialized as XML, including the
 * databases to skip. The Password property holds the encrypted form: the constructor encrypts a
 * plain password it is given, and CurrentPassword decrypts the value whenever a connection string
 * is built.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Zentelix.EsClient.Encryption;

namespace Zentelix.EsClient.Appilication
{
    [XmlType("dbConnectSetting")]
    public sealed class DBConnectSetting
    {
        public DBConnectSetting()
        {
            // Starts empty, so a setting with no ExcludeDB elements excludes nothing. The
            // XmlElement attribute on the list writes each name as its own ExcludeDB element, with
            // no wrapper element.
            ExcludeDB = new List<string>();
        }

        /// <summary>
        /// Optional arguments passed as null leave their properties at their defaults, so
        /// CommonDBName and CommonTableName stay null unless they are given.
        /// </summary>
        public DBConnectSetting(string serverName, bool isIntegratedSecurity,
                                string productCode, string productName, string account = null, string password = null,
                                string commonDBName = null, string commonDBTable = null, DBType dbType = DBType.Mssql)
            : this()
        {
            ServerName = serverName;
            IsIntegratedSecurity = isIntegratedSecurity;
            Account = account;
            if (password != null)
            {
                Password = EncryptionPwd(password);
            }
            ProductCode = productCode;
            ProductName = productName;
            if (commonDBName != null)
            {
                CommonDBName = commonDBName;
            }
            if (commonDBTable != null)
            {
                CommonTableName = commonDBTable;
            }
            DBType = dbType;
        }

        [XmlIgnore]
        public string DisplayText
        {
            // Example: server "srv01" with product name "ERP" gives "srv01(ERP)".
            get { return ServerName + "(" + ProductName + ")"; }
        }
        [XmlElement("DBType")]
        public DBType DBType { get; set; }
        /// <summary>
        /// Has no XmlElement attribute, but still serializes, under its property name.
        /// </summary>
        public bool IsIntegratedSecurity { get; set; }
        [XmlElement("ServerName")]
        public string ServerName { get; set; }
        [XmlElement("Account")]
        public string Account { get; set; }
        [XmlElement("Password")]
        public string Password { get; set; }
        [XmlElement("ProductCode")]
        public string ProductCode { get; set; }
        [XmlElement("ProductName")]
        public string ProductName { get; set; }
        [XmlElement("CommonDBName")]
        public string CommonDBName { get; set; }
        [XmlElement("CommonTableName")]
        public string CommonTableName { get; set; }
        /// <summary>
        /// 排除DB
        /// </summary>
        [XmlElement("ExcludeDB")]
        public List<string> ExcludeDB { get; set; }
        /// <summary>
        /// Decrypts on every call and assumes Password holds a value produced by EncryptionPwd.
        /// </summary>
        public string CurrentPassword()
        {
            return DecryptionPwd(Password);
        }

        private string EncryptionPwd(string pwd)
        {
            return DESEncrypt.Encrypt(pwd);
        }
        private string DecryptionPwd(string pwd)
        {
            return DESEncrypt.Decrypt(pwd);
        }

    }
}
