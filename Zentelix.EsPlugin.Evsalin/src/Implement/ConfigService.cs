/*
 * Returns the ITM service address read from ompcloud.cfg in PathUtils.ConfigPath. If the file is
 * missing, a template with an empty address is written first. The XML is then loaded and the
 * EVSALIN/webserviceaddress text is returned. An empty address raises an exception, so on a first
 * run the call creates the template and then fails until the address is filled in.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Evsalin.Implement.Interface;

namespace Zentelix.EsPlugin.Evsalin.Implement
{
    public class ConfigService : IConfigService
    {
        public string GetITMServiceHost()
        {
            try
            {
                string fileName = PathUtils.ConfigPath + "\\ompcloud.cfg";
                // The template is written only when the file is absent; an existing file is never
                // overwritten, even if it lacks the EVSALIN section.
                if (!File.Exists(fileName))
                {
                    string content = @"<ompcloudConfig>
    <ArrayOfOmpE10AccountSet>
        <OmpE10AccountSet>
            <AccountSetId></AccountSetId>
	        <UserName></UserName>
	        <Password></Password>
	        <Language>CHS</Language>
        </OmpE10AccountSet>
    </ArrayOfOmpE10AccountSet>
	<EVSALIN>
		<webserviceaddress></webserviceaddress>
	</EVSALIN>
</ompcloudConfig>";
                    File.WriteAllText(fileName, content, Encoding.UTF8);
                }

                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities named in the
                // file.
                xmldoc.XmlResolver = null;
                xmldoc.Load(fileName);

                // Throws NullReferenceException if the EVSALIN/webserviceaddress element is missing.
                string webserviceaddress = xmldoc.SelectSingleNode("//EVSALIN/webserviceaddress").InnerText;

                // Both an empty element and a self-closing one give empty InnerText and lead to
                // this exception.
                if (string.IsNullOrEmpty(webserviceaddress))
                {
                    throw new Exception("系统配置ompcloud.cfg未设置ITM服务地址");
                }

                return webserviceaddress;
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }
    }
}
