namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// MqttInfoClass類別
    /// </summary>
    public class MqttInfoClass
    {
        public class ClientInfo
        {
            public string ClientId { get; set; }
            public string ClientIp { get; set; }
        }//eoc
    }//eoc
}//eon
