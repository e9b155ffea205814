/*
 * GET and POST helpers that return either the raw response text or a parsed JToken.
 */
using Newtonsoft.Json.Linq;

namespace Zentelix.EsPlugin.Evsalin.Implement.Interface
{
    public interface IWebRequestService
    {
        JToken GetToJToken(string url);

        string Get(string url);

        JToken PostToJToken(string url, string content);

        string Post(string url, string content);
    }
}
