/*
 * Plain data holder describing one collected device and the client that reported it.
 */
using System;

namespace Zentelix.EsClient.Appilication
{
    public class DeviceInfo
    {
        public string CustomerId { get; set; }
        public string RegisterCode { get; set; }
        public string ServerName { get; set; }
        public DateTime CollectedTime { get; set; }
        public string CustomerCode { get; set; }
        public string DeviceId { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string ItemName { get; set; }
        public string Model { get; set; }
        public string PlacementPoint { get; set; }
        public string EsClientVersion { get; set; }
        /// <summary>
        /// Every new instance reports OperatorType "I" until a caller assigns another value.
        /// </summary>
        private string _operatorType = "I";
        public string OperatorType
        {
            get { return _operatorType; }
            set { _operatorType = value; }
        }
    }
}
