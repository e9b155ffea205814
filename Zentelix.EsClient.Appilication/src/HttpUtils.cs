using System;
using System.IO;
using System.Net;
using System.Text;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// HTTP calls to the cloud. The status code is always set; a status outside 2xx throws a
    /// WebException after it is set, so callers check it in their catch blocks.
    /// </summary>
    public static class HttpUtils
    {
        private const int DefaultTimeout = 30000;

        public static void HttpGet(string url, string proxyAddress, out HttpStatusCode statusCode, out string content)
        {
            Send("GET", url, null, null, proxyAddress, DefaultTimeout, out statusCode, out content);
        }

        public static void HttpPost(string url, string data, string proxyAddress, out HttpStatusCode statusCode, out string content)
        {
            HttpPost(url, data, proxyAddress, DefaultTimeout, out statusCode, out content);
        }

        public static void HttpPost(string url, string data, string proxyAddress, int timeout, out HttpStatusCode statusCode, out string content)
        {
            Send("POST", url, data, "application/json;charset=UTF-8", proxyAddress, timeout, out statusCode, out content);
        }

        public static void HttpJsonPost(string url, string data, string proxyAddress, out HttpStatusCode statusCode, out string content)
        {
            Send("POST", url, data, "application/json;charset=UTF-8", proxyAddress, DefaultTimeout, out statusCode, out content);
        }

        public static void HttpFormPost(string url, string data, string proxyAddress, out HttpStatusCode statusCode, out string content)
        {
            Send("POST", url, data, "application/x-www-form-urlencoded;charset=UTF-8", proxyAddress, DefaultTimeout, out statusCode, out content);
        }

        public static void HttpFormPut(string url, string data, string proxyAddress, out HttpStatusCode statusCode, out string content)
        {
            Send("PUT", url, data, "application/x-www-form-urlencoded;charset=UTF-8", proxyAddress, DefaultTimeout, out statusCode, out content);
        }

        private static void Send(string method, string url, string data, string contentType, string proxyAddress, int timeout,
            out HttpStatusCode statusCode, out string content)
        {
            statusCode = 0;
            content = string.Empty;
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            // A typed proxy (ESCAL-818) keeps only its host in the address, and its port and
            // credentials apart; SetGlobalProxy puts it on the default proxy, which the request
            // takes. Only the older untyped "host:port" form is set here.
            if (!string.IsNullOrWhiteSpace(proxyAddress) && proxyAddress.Replace("://", "").Contains(":"))
                request.Proxy = new WebProxy(proxyAddress.Contains("://") ? proxyAddress : "http://" + proxyAddress);
            if (data != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(data);
                request.ContentType = contentType;
                request.ContentLength = bytes.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                response = ex.Response as HttpWebResponse;
                if (response == null)
                    throw;
                statusCode = response.StatusCode;
                content = ReadContent(response);
                throw;
            }
            statusCode = response.StatusCode;
            content = ReadContent(response);
        }

        private static string ReadContent(HttpWebResponse response)
        {
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
