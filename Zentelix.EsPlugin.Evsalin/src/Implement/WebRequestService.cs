/*
 * Sends HTTP GET and POST requests and returns the response body as text, decoded as UTF-8. The
 * JToken variants parse that text as JSON. Each call builds its own request, so no state is shared
 * between calls. Errors from sending or reading are passed to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Zentelix.EsPlugin.Evsalin.Implement.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zentelix.EsPlugin.Evsalin.Implement
{
    public class WebRequestService : IWebRequestService
    {
        public JToken GetToJToken(string url)
        {
            // An empty response body deserializes to null, so the cast gives null rather than a
            // token.
            return (JToken)JsonConvert.DeserializeObject(Get(url));
        }

        public string Get(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = "GET";

                // The nested using blocks dispose the reader, stream and response in reverse
                // order, even if ReadToEnd throws.
                using (WebResponse webResponse = request.GetResponse())
                    using (Stream stream = webResponse.GetResponseStream())
                        using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                            return streamReader.ReadToEnd();
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }

        public JToken PostToJToken(string url, string content)
        {
            return (JToken)JsonConvert.DeserializeObject(Post(url, content));
        }

        public string Post(string url, string content)
        {
            try
            {
                // With empty content no body is written, so the POST goes out with no request
                // body.
                WebRequest request = WebRequest.Create(url);
                request.Method = "POST";

                if (!string.IsNullOrEmpty(content))
                {
                    // The length written is the UTF-8 byte count, not the character count, so "é"
                    // counts as two bytes.
                    byte[] byteArray = Encoding.UTF8.GetBytes(content);

                    // The body must be fully written before GetResponse, which sends the request.
                    using (Stream requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(byteArray, 0, byteArray.Length);
                        requestStream.Close();
                    }
                }
                else
                    request.ContentLength = 0;

                // The response is always decoded as UTF-8, whatever charset the server reports.
                using (WebResponse webResponse = request.GetResponse())
                    using (Stream stream = webResponse.GetResponseStream())
                        using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
                            return streamReader.ReadToEnd();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
