/*
 * Applies, tests, saves and reads the client's HTTP proxy settings. A ProxyConfig carries the type
 * as the text 0 to 3, an address, a port string, a user, an encrypted password and a domain;
 * SetGlobalProxy and CheckProxy parse and decrypt these the same way, then either set
 * WebRequest.DefaultWebProxy for the whole process or attach a proxy to a single probe request to
 * the cloud API's /info endpoint. SaveProxyConfig and ReadProxyConfig move the settings to and
 * from the client configuration, deriving an MQ address for the ByEsClient type and converting an
 * address stored without a type.
 */
using Zentelix.EsClient.Encryption;
using System;
using System.Globalization;
using System.Net;
using System.Text;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 代理设置帮组类
    /// </summary>
    static public class ProxySetHelper
    {
        const string LogFileName = "ProxySetHelper";

        /// <summary>
        /// The numeric values 0, 1, 2 and 3 are the strings stored in ProxyType and tested in the
        /// switch statements; for example ByEsClient formatted with "D" is 3.
        /// </summary>
        public enum ProxyType
        {
            None    ,
            ByBrowser,
            ByManual,
            ByEsClient
        }

        /// <summary>
        /// 设置代理
        /// </summary>
        /// <param name="currentConfig">代理配置</param>
        public static void SetGlobalProxy(ProxyConfig currentConfig)
        {
            // A blank type becomes 0, which turns proxying off.
            string proxyType = !string.IsNullOrWhiteSpace(currentConfig.ProxyType) ? currentConfig.ProxyType : "0";
            string ip = !string.IsNullOrWhiteSpace(currentConfig.ProxyAddress) ? currentConfig.ProxyAddress : string.Empty;
            string portStr = currentConfig.ProxyPort;
            // The port is 0 when the text is blank or not an integer; for example "8080" gives
            // 8080 and "80a" gives 0.
            int port = !string.IsNullOrWhiteSpace(portStr) && Int32.TryParse(portStr, out port) ? port : 0;
            string username = !string.IsNullOrEmpty(currentConfig.ProxyUser) ? currentConfig.ProxyUser : string.Empty;
            string pwdCipher = currentConfig.ProxyPwd;
            string pwd;
            try
            {
                // If decryption throws, the stored text itself is used as the password and setting
                // the proxy goes on.
                pwd = !string.IsNullOrWhiteSpace(pwdCipher) ? DESEncrypt.Decrypt(pwdCipher) : string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionLog("pwd dycrypt error.", ex);
                pwd = pwdCipher;
            }
            string domain = !string.IsNullOrEmpty(currentConfig.ProxyDomain) ? currentConfig.ProxyDomain : string.Empty;

            try
            {
                SetGlobalProxyCore(proxyType, ip, port, username, pwd, domain);
            }
            catch (Exception ex)
            {
                var contentBuilder = new StringBuilder();
                contentBuilder.AppendLine("Proxy setting fail!");
                contentBuilder.Append("Type:");
                contentBuilder.AppendLine(proxyType.ToString());
                contentBuilder.Append("Ip:");
                contentBuilder.AppendLine(ip);
                contentBuilder.Append("Port:");
                contentBuilder.AppendLine(port.ToString());
                contentBuilder.Append("Username:");
                contentBuilder.AppendLine(username);
                contentBuilder.Append("Password:");
                // The password appears only as ****** in the log, or as nothing when empty.
                contentBuilder.AppendLine(string.IsNullOrEmpty(pwd) ? string.Empty : "******");
                contentBuilder.Append("Domain:");
                contentBuilder.AppendLine(domain);
                // The log text is built from the parsed values, so it shows the port as parsed and
                // never the decrypted password.
                ExceptionLog(contentBuilder.ToString(), ex);

                //代理设置失败恢复原先设置
                WebRequest.DefaultWebProxy = null;
            }
        }

        private static void SetGlobalProxyCore(string proxyType, string ip, int port, string username, string pwd, string domain)
        {
            // Each case replaces WebRequest.DefaultWebProxy, which later WebRequest instances in
            // the process use unless they set their own Proxy; 0 and any unrecognized text leave
            // no proxy.
            switch (proxyType)
            {
                case "1"://使用浏览器默认代理配置
                    // The system proxy settings with the logged-on user's network credentials.
                    var systemProxy = WebRequest.GetSystemWebProxy();
                    systemProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = systemProxy;
                    break;
                case "2"://用户自定义
                    // The WebProxy(host, port) constructor forms an http URI from ip and port, so
                    // a port of 0 from a failed parse reaches it unchanged.
                    var customProxy = new WebProxy(ip, port);
                    // UseDefaultCredentials = true is set before the explicit credentials, so the
                    // stored user name and password are the ones sent.
                    customProxy.UseDefaultCredentials = true;
                    customProxy.Credentials = new NetworkCredential(username, pwd, domain);
                    WebRequest.DefaultWebProxy = customProxy;
                    break;
                case "3"://EsClient Proxy
                    // Type 3 puts no credentials on the proxy.
                    var esClientProxy = new WebProxy(ip, port);
                    WebRequest.DefaultWebProxy = esClientProxy;
                    break;
                case "0"://不使用代理
                default:
                    WebRequest.DefaultWebProxy = null;
                    break;
            }
        }

        /// <summary>
        /// 代理检查
        /// </summary>
        /// <param name="proxyConfig">代理配置</param>
        /// <returns></returns>
        public static bool CheckProxy(ProxyConfig proxyConfig)
        {
            // Parses and decrypts the config exactly as SetGlobalProxy does, including the
            // fallback to the raw password text.
            string proxyType = !string.IsNullOrWhiteSpace(proxyConfig.ProxyType) ? proxyConfig.ProxyType : "0";
            string ip = !string.IsNullOrWhiteSpace(proxyConfig.ProxyAddress) ? proxyConfig.ProxyAddress : string.Empty;
            string portStr = proxyConfig.ProxyPort;
            int port = !string.IsNullOrWhiteSpace (portStr) && Int32.TryParse(portStr,out port) ? port : 0;
            string username = !string.IsNullOrEmpty(proxyConfig.ProxyUser) ? proxyConfig.ProxyUser : string.Empty;
            string pwdCipher = proxyConfig.ProxyPwd;
            string pwd;
            try
            {
                pwd = !string.IsNullOrWhiteSpace(pwdCipher) ? DESEncrypt.Decrypt(pwdCipher) : string.Empty;
            }
            catch (Exception ex)
            {
                ExceptionLog("pwd dycrypt error.", ex);
                pwd = pwdCipher;
            }
            string domain = !string.IsNullOrEmpty(proxyConfig.ProxyDomain) ? proxyConfig.ProxyDomain : string.Empty;
            // The log text is assembled first so that any failure below, including a failed
            // connection, is logged with the settings that were tried.
            var contentBuilder = new StringBuilder();
            try
            {
                contentBuilder.AppendLine("Proxy check fail!");
                contentBuilder.Append("Ip:");
                contentBuilder.AppendLine(ip);
                contentBuilder.Append("Port:");
                contentBuilder.AppendLine(port.ToString());
                contentBuilder.Append("Username:");
                contentBuilder.AppendLine(username);
                contentBuilder.Append("Password:");
                contentBuilder.AppendLine(string.IsNullOrEmpty(pwd) ? string.Empty : "******");
                contentBuilder.Append("Domain:");
                contentBuilder.AppendLine(domain);
                contentBuilder.Append("Type:");
                contentBuilder.AppendLine(proxyType.ToString());


                //代理检查,HTTP/INFO 检查边界服务器健康状况

                var req = WebRequest.Create(EsCloudUrlUtils.EsCloudApi + "/info");
                // The proxy goes only on this request; type "1" uses a fresh copy of the system
                // proxy settings.
                switch (proxyType)
                {
                    case "1"://使用浏览器默认代理配置
                        contentBuilder.Append("ByBrowser");
                        var proxy1 = WebRequest.GetSystemWebProxy();
                        proxy1.Credentials = CredentialCache.DefaultNetworkCredentials;
                        req.Proxy = proxy1;
                        break;
                    case "2"://用户自定义
                        contentBuilder.Append("ByManual");
                        var customProxy = new WebProxy(ip, port);
                        customProxy.UseDefaultCredentials = true;
                        customProxy.Credentials = new NetworkCredential(username, pwd, domain);
                        req.Proxy = customProxy;
                        break;
                    case "3"://EsClient Proxy
                        contentBuilder.Append("ByEsClient");
                        var esClientProxy = new WebProxy(ip, port);
                        esClientProxy = new WebProxy(ip, port);
                        req.Proxy = esClientProxy;
                        break;
                    case "0"://不使用代理
                    default:
                        // Type 0 and unknown types set no Proxy on the request, so it uses
                        // WebRequest.DefaultWebProxy as currently set.
                        contentBuilder.Append("None");
                        break;
                }
            
                // The type label and the Url text are appended without line breaks, so they share
                // the Type line of the log.
                contentBuilder.Append("Url:" + EsCloudUrlUtils.EsCloudApi + "/info");
                // Any response counts as success; GetResponse throws WebException for error status
                // codes and unreachable hosts, which land in the catch and return false.
                var rsp = req.GetResponse();
                // Closing the response releases the connection; no body is read.
                rsp.Close();
                return true;
            }
            catch (Exception ex)
            {
                // On failure the process-wide default proxy is also set to null, even though this
                // check only set a proxy on its own request.
                ExceptionLog(contentBuilder.ToString(), ex);
                
                //代理检查失败，系统恢复成跟随浏览器设置
                WebRequest.DefaultWebProxy = null;


                return false;
            }
        }

        /// <summary>
        /// 保存代理配置
        /// </summary>
        /// <param name="proxyConfig">代理配置</param>
        public static void SaveProxyConfig(ProxyConfig proxyConfig)
        {
            try
            {
                // The whole client config is read, its proxy fields replaced and saved back;
                // ProxyPwd is stored exactly as passed in, with no encryption step here.
                var config = EsClientConfigUtils.ReadEsClientConfig();
                var proxyType = proxyConfig.ProxyType;
                config.ProxyType = proxyType;
                var address = proxyConfig.ProxyAddress;
                config.ProxyAddress = address;
                config.ProxyPort = proxyConfig.ProxyPort;
                config.ProxyUser = proxyConfig.ProxyUser;
                config.ProxyPwd = proxyConfig.ProxyPwd;
                config.ProxyDomain = proxyConfig.ProxyDomain;

                //ESCAL-1053 Add Mars MQ params when esClient proxy type is proxy
              
                if (ProxySetHelper.ProxyType.ByEsClient.ToString("D").Equals(proxyType))
                { 
                    // For ByEsClient the MQ address reuses the proxy host with
                    // EsCloudDefaultMqPort: "host:8080" becomes "host:" plus that port, an address
                    // starting with ":" becomes empty, and one without ":" is kept as is.
                    var end = address;
                    if (!string.IsNullOrWhiteSpace(end))
                    {
                        var separatorIndex = end.IndexOf(":");
                        if (separatorIndex > 0)
                            end = end.Substring(0, separatorIndex) + ":" + EsCloudUrlUtils.EsCloudDefaultMqPort.ToString(CultureInfo.InvariantCulture);
                        else if (separatorIndex == 0)
                            end = string.Empty;
                    }
                    config.MqAddress = end;
                }
                else
                {
                    // Any other type clears the MQ address.
                    config.MqAddress = String.Empty;
                }

                EsClientConfigUtils.SaveEsClientConfig(config);
            }
            catch (Exception ex)
            {
                // Any error, including one from reading or saving the config, is only logged and
                // the config may stay unsaved.
                ExceptionLog("SaveProxyConfig", ex);
            }
        }

        /// <summary>
        /// 读取代理配置
        /// </summary>
        /// <returns></returns>
        public static ProxyConfig ReadProxyConfig()
        {
            var result = new ProxyConfig();
            try
            {
                var config = EsClientConfigUtils.ReadEsClientConfig();
                var proxyType = config.ProxyType;

                //ESCAL-818 Adjust proxy config
                if (string.IsNullOrWhiteSpace(proxyType))
                {
                    // An address saved without a type is read as type 0 unless it contains ":", in
                    // which case it becomes ByEsClient (3) split into host and port; for example
                    // "host:8080" gives address host and port 8080, while "host" alone stays type
                    // 0 with that address.
                    result.ProxyType = "0";
                    var addressWithoutType = config.ProxyAddress;
                    if (!string.IsNullOrWhiteSpace(addressWithoutType))
                    {
                        var separatorIndex = addressWithoutType.IndexOf(":");
                        if (separatorIndex >= 0)
                        {
                            result.ProxyType = ((int)ProxySetHelper.ProxyType.ByEsClient).ToString(CultureInfo.InvariantCulture);
                            // Only the first two parts are used, so text after a second ":" is
                            // dropped.
                            var parts = addressWithoutType.Split(new char[] { ':' });
                            var length = parts.Length;
                            result.ProxyAddress = length > 0 ? parts[0] : String.Empty;
                            result.ProxyPort = length > 1 ? parts[1] : String.Empty;
                        }
                        else
                        {
                            result.ProxyAddress = addressWithoutType;
                        }
                    }
                }
                else
                {
                    result.ProxyType = proxyType;
                    result.ProxyPort = !string.IsNullOrWhiteSpace(config.ProxyPort) ? config.ProxyPort : String.Empty;
                    result.ProxyUser = !string.IsNullOrWhiteSpace(config.ProxyUser) ? config.ProxyUser : String.Empty;
                    // The returned ProxyPwd is decrypted; if decryption throws, the catch leaves
                    // domain and address unset while type, port and user are already filled.
                    result.ProxyPwd = !string.IsNullOrWhiteSpace(config.ProxyPwd) ? DESEncrypt.Decrypt(config.ProxyPwd) : String.Empty;
                    result.ProxyDomain = !string.IsNullOrWhiteSpace(config.ProxyDomain) ? config.ProxyDomain : String.Empty;
                    result.ProxyAddress = !string.IsNullOrWhiteSpace(config.ProxyAddress) ? config.ProxyAddress : String.Empty;
                }

            }
            catch (Exception ex)
            {
                ExceptionLog("ReadProxyConfig", ex);
            }
            // Never null; on failure it holds whatever was filled before the exception.
            return result;
        }

        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }
    }
}
