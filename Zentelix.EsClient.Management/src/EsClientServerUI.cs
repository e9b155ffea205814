/*
 * Turns a HeartBeat into a display row by copying the device id and name and splitting the server
 * address into IP and port.
 */
using System;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsClient.Management
{
    class EsClientServerUI
    {
        public EsClientServerUI(HeartBeat heartBeat)
        {
            DeviceId = heartBeat.DeviceId;
            DeviceName = heartBeat.DeviceName;
            if (!string.IsNullOrEmpty(heartBeat.ServerAddress))
            {
                string[] ipport = heartBeat.ServerAddress.Split(':');
                IP = ipport.Length > 0 ? ipport[0] : "";
                Port= ipport.Length > 1 ? ipport[1] : "";
            }
            else
            {
                IP = "";
                Port = "";
            }

        }

        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public string IP { get; set; }
        public string Port { get; set; }
        /// <summary>
        /// The constructor leaves these three status strings null.
        /// </summary>
        public string IsSuccessed_Proxy { get; set; }
        public string IsSuccessed_senttingcenter { get; set; }
        public string IsValid { get; set; }
    }
}
