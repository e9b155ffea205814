/*
 * Data holder for one heartbeat report. PlacementPoint is a public field, not a property, unlike
 * the other members.
 */
namespace Zentelix.EsClient.Appilication
{
    public class HeartBeat
    {
        public string CustomerID { get; set; }
        public string RegisterCode { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string ServerAddress { get; set; }
        public string PlacementPoint;
        public bool IsSettingCenter { get; set; }
        public string EsClientVersion { get; set; }
    }
}
