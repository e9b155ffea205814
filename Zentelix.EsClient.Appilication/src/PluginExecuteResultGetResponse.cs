/*
 * Result of one plugin run; the dispatch service sets code to "0" on success and "1" on failure.
 */
namespace Zentelix.EsClient.Appilication
{
    public class PluginExecuteResultGetResponse
    {
        public string code;
        public string data;
        public string errMsg;
    }
}
