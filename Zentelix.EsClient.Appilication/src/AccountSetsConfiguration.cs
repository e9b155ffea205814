using System.Collections.ObjectModel;
using System.Collections.Generic;
using System;
using System.Xml;
using System.IO;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 账套配置,ERP读取以使用哪些账套
    /// </summary>
    public sealed class AccountSet
    {
        /// <summary>
        /// 账套Code
        /// </summary>
        public string AccountSetId { get; set; }
        /// <summary>
        /// 账套名称
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// 账套描述
        /// </summary>
        public string Description { get; set; }
        public bool IsInformalAccountSet { get; set; }
        /// <summary>
        /// 账套数据库实例设置
        /// </summary>
        public DBSetting DBSetting { get; set; }
        /// <summary>
        /// 账套连接设置
        /// </summary>
        public List<NetSetting> NetSettings { get; set; }
        public bool NoDatabase { get; set; }
    }

#if ACCOUNT_SETS_CONFIGURATION // needs MathUtils.DECode, another product's decoder; nothing calls it
    internal sealed class AccountSetsConfiguration
    {
        static AccountSetsConfiguration()
        {
            string configPath;
            if (PathUtils.TryGetAccountSetsConfigurationPath(out configPath))
            {
                try
                {
                    var content = File.ReadAllText(configPath);
                    Configuration = ReadAccountSetsConfiguration(content);
                }
                catch (Exception ex)
                {
                    FileLog.LogException("AccountSetsConfiguration", string.Format("Read AccountSetConfiguration Failed:{0}", configPath), ex);
                    Configuration = new AccountSetsConfiguration() { HasAccountSetsConfiguration = false };
                }
            }
            else
            {
                FileLog.LogOperation("AccountSetsConfiguration", "Read AccountSetConfiguration Failed:File Not Exists");
                Configuration = new AccountSetsConfiguration() { HasAccountSetsConfiguration = false };
            }

            if (PathUtils.TryGetReportServerConfigPath(out configPath))
            {
                try
                {
                    var content = File.ReadAllText(configPath);
                    ReportServerConfiguration = ReadAccountSetsConfiguration(content);
                }
                catch (Exception ex)
                {
                    FileLog.LogException("AccountSetsConfiguration", string.Format("Read AccountSetConfiguration Failed:{0}", configPath), ex);
                    ReportServerConfiguration = new AccountSetsConfiguration() { HasAccountSetsConfiguration = false };
                }
            }
            else
            {
                FileLog.LogOperation("AccountSetsConfiguration", "Read AccountSetConfiguration Failed:File Not Exists");
                ReportServerConfiguration = new AccountSetsConfiguration() { HasAccountSetsConfiguration = false };
            }
        }

        internal static AccountSetsConfiguration Configuration { get; private set; }

        internal static AccountSetsConfiguration ReportServerConfiguration { get; set; }

        internal bool HasAccountSetsConfiguration { get; private set; }
        internal Collection<AccountSet> AccountSets { get; private set; }
        internal MainDomain MainDomain { get; set; }

        internal LicenseCenter LicenseCenter { get; private set; }

        private static AccountSetsConfiguration ReadAccountSetsConfiguration(string configContent)
        {
            var accountSetsConfiguration = new AccountSetsConfiguration() { HasAccountSetsConfiguration = true };

            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(configContent);

            accountSetsConfiguration.MainDomain = ReadMainDomain(xmlDocument);

            accountSetsConfiguration.LicenseCenter = ReadLicenseCenter(xmlDocument);

            accountSetsConfiguration.AccountSets = ReadAccountSets(xmlDocument);
            accountSetsConfiguration.HasAccountSetsConfiguration = true;

            return accountSetsConfiguration;
        }

        private static MainDomain ReadMainDomain(XmlDocument xmlDocument)
        {
            var mainDomain = new MainDomain() { NetSettings = new System.Collections.Generic.List<NetSetting>() };
            try
            {
                var netSettingNodes = xmlDocument.SelectNodes("//MainDomain/MainDomain/NetSettings/NetSetting");
                foreach (XmlNode netSettingNode in netSettingNodes)
                {
                    try
                    {
                        var netSetting = new NetSetting()
                        {
                            BindToIP = netSettingNode.SelectSingleNode("BindToIP").InnerText,
                            BindToPort = netSettingNode.SelectSingleNode("BindToPort").InnerText,
                        };
                        mainDomain.NetSettings.Add(netSetting);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            { }

            return mainDomain;
        }

        private static LicenseCenter ReadLicenseCenter(XmlNode xmlDocument)
        {
            var licenseCenterNodes = xmlDocument.SelectNodes("//LicenseCenter/LicenseCenter");

            if (licenseCenterNodes.Count == 0)
            {
                return null;
            }
            var licenseCenterNode = licenseCenterNodes[0];

            var licenseCenter = new LicenseCenter();
            try
            {
                licenseCenter.IP = licenseCenterNode.SelectSingleNode("BindToIP").InnerText;
                licenseCenter.Port = licenseCenterNode.SelectSingleNode("BindToPort").InnerText;
                licenseCenter.ControlCenterPort = licenseCenterNode.SelectSingleNode("ControlCenterPort").InnerText;
            }
            catch
            {
                return licenseCenter;
            }
            return licenseCenter;
        }


        private static Collection<AccountSet> ReadAccountSets(XmlNode xmlDocument)
        {
            var accountSets = new Collection<AccountSet>();
            var accountSetNodes = xmlDocument.SelectNodes("//AccountSet");
            foreach (XmlNode accountSetNode in accountSetNodes)
            {
                try
                {
                    var accountSet = new AccountSet()
                    {
                        AccountSetId = accountSetNode.SelectSingleNode("AccountSetId").InnerText,
                        Caption = accountSetNode.SelectSingleNode("Caption").InnerText,
                        Description = accountSetNode.SelectSingleNode("Description").InnerText,
                    };
                    var no_database = accountSetNode.SelectSingleNode("IsInformalAccountSet");
                    accountSet.IsInformalAccountSet = (no_database != null && bool.Parse(no_database.InnerText));
                    accountSet.DBSetting = ReadDBSetting(accountSetNode);
                    accountSet.NetSettings = ReadNetSettings(accountSetNode);
                    accountSets.Add(accountSet);
                }
                catch
                {
                    continue;
                }
            }
            return accountSets;
        }

        private static List<NetSetting> ReadNetSettings(XmlNode accountSetNode)
        {
            List<NetSetting> result = new List<NetSetting>();
            try
            {
                var netSettingNodes = accountSetNode.SelectNodes("NetSettings/NetSetting");
                foreach (XmlNode netSettingNode in netSettingNodes)
                {
                    try
                    {
                        var netSetting = new NetSetting()
                        {
                            BindToIP = netSettingNode.SelectSingleNode("BindToIP").InnerText,
                            BindToPort = netSettingNode.SelectSingleNode("BindToPort").InnerText,
                        };
                        result.Add(netSetting);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }

            return result;
        }

        private static DBSetting ReadDBSetting(XmlNode xmlDocument)
        {
            var dbSettingsNodes = xmlDocument.SelectNodes("DBSetting/DBSetting");
            if (dbSettingsNodes.Count == 0)
            {
                return null;
            }
            var dbSettingNode = dbSettingsNodes[0];

            var dbSetting = new DBSetting();
            try
            {
                string connectionString = dbSettingNode.SelectSingleNode("ConnectionString").InnerText;
                dbSetting.ConnectionString = MathUtils.DECode(connectionString);
                dbSetting.DataBaseName =GetDataBaseName(dbSetting.ConnectionString);
                dbSetting.DatabaseType = dbSettingNode.SelectSingleNode("DatabaseType").InnerText;
            }
            catch
            {
                return dbSetting;
            }
            return dbSetting;
        }

        private static string GetDataBaseName(string connectString)
        {
            if(string.IsNullOrEmpty(connectString))
            { return string.Empty; }
            string[] pairs = connectString.Split(new char[]{';','(',')','='}, StringSplitOptions.RemoveEmptyEntries);
            for(int i =0;i<pairs.Length;i++)
            {
                if(string.Equals(pairs[i] , "SERVICE_NAME",StringComparison.OrdinalIgnoreCase))
                {
                    if(i< pairs.Length -1)
                    {
                        return pairs[i+1];
                    }
                }
                if(string.Equals(pairs[i] , "Initial Catalog",StringComparison.OrdinalIgnoreCase))
                {
                    if(i< pairs.Length -1)
                    {
                        return pairs[i+1];
                    }
                }
            }
            return string.Empty;
        }
    }
#endif

    public sealed class DBSetting
    {
        /// <summary>
        /// 数据库名称
        /// </summary>
        public string DataBaseName { get; set; }
        /// <summary>
        /// 数据库连接字符串
        /// </summary>
        public string ConnectionString { get; set; }
        /// <summary>
        /// 数据库类型
        /// </summary>
        public string DatabaseType { get; set; }
    }

    internal sealed class LicenseCenter
    {
        internal string IP { get; set; }

        internal string Port { get; set; }

        internal string ControlCenterPort { get; set; }
    }
}
