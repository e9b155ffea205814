/*
 * Data holder for proxy settings. The port is kept as a string, so any numeric check is left to
 * the code that uses it.
 */
namespace Zentelix.EsClient.Appilication
{
    // 代理服务器地址
    public class ProxyConfig
    {
        public string ProxyType{ get; set; }
        public string ProxyAddress { get; set; }
        public string ProxyPort { get; set; }
        public string ProxyUser { get; set; }
        public string ProxyPwd { get; set; }
        public string ProxyDomain { get; set; }
    }
}
