/*
 * Fetches the body of an HTTP or HTTPS endpoint as a string, sending Basic credentials built from
 * the configured account and password. Any failure is logged with the request target attached and
 * then rethrown to the caller.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Security;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.IO.Ports;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;

namespace Zentelix.EsPlugin.SmartLibrary.HelperLibrary
{
    public partial class RedfishHelper
    {
        public AuthInfo AuthHeader { get; set; }
        public string ApiHost { get; set; }
        public int ApiPort { get; set; }
        public string ApiPath { get; set; }
        /// <summary>
        /// Callers must set AuthHeader, ApiHost, ApiPath and ApiPort first; the response is read to
        /// its end into one string.
        /// </summary>
        public string ApiContent()
        {
            string data = string.Empty;
            string auth;
            try
            {
                using (var client = new WebClient())
                {
                    // Credentials are joined as "account:password" and Base64-encoded; for
                    // example, "a" and "b" give "YTpi". A null AuthHeader throws here and goes
                    // through the logging path below.
                    auth = (Convert.ToBase64String(Encoding.Default.GetBytes(AuthHeader.Account + ":" + AuthHeader.Password)));
                    client.Headers["Authorization"] = "Basic " + auth;
                    client.Headers["Accept"] = "*/*";
                    ServicePointManager.ServerCertificateValidationCallback = ((sender, certificate, chain, sslPolicyErrors) =>
                    {
                        return true;
                    });
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12; client.Encoding = Encoding.UTF8;
                    var apiUri = string.Empty;
                    // ApiPort only chooses the scheme, http for 80 and https for any other value;
                    // it is not added to the URI.
                    if (ApiPort != 80)
                        apiUri = "https://" + ApiHost + ApiPath;
                    else apiUri = "http://" + ApiHost + ApiPath;
                    using (Stream stream = client.OpenRead(apiUri))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        data = reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // HelpLink carries the host, port and path so the logged exception shows which
                // request failed; the bare throw then rethrows it with its original stack trace.
                ex.HelpLink = string.Format($"host={ApiHost},port={this.ApiPort},path={ApiPath}");
                new DbActionControl().ExceptionLog(ex);
                throw;
            }
            return data;
        }
    }
}
