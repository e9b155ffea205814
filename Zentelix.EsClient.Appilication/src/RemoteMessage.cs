/*
 * JSON shapes of remote dispatch messages. A SignaturedMessage pairs a signature with a message
 * string, and that string deserializes to a DispatchMessage. Its header names the plugin type key,
 * the communication type and an optional callback API, and its body carries content.
 */
namespace Zentelix.EsClient.Appilication
{
    public class ProductParam
    {
        public string productCode;
        public string productVersion;
        public string dataBaseSettingId;
    }

    public class DispatchMessageHeader
    {
        public string serviceCode;
        public string deviceId;
        public string typeKey;
        public CommunicationType communicationType;
        public ProductParam productParam;
        public string callbakeApi;
    }

    public class DispatchMessage
    {
        public string sessionId { get; set; }
        public DispatchMessageHeader header { get; set; }
        public DispatchMessageBody body { get; set; }
    }

    public class DispatchMessageBody
    {
        public string content;
    }

    public class SignaturedMessage
    {
        public string signature { get; set; }
        public string message { get; set; }
    }
}
