/*
 * Describes one SNMP device entry: its address and port, SNMP type, credentials, location, remark,
 * update and delete states, timestamp and auth flag. It also defines a response type that carries
 * a list of such entries.
 */
using System;
using System.Collections.Generic;

namespace Zentelix.EsClient.Appilication
{
    public class SnmpConfig
    {
        public string ProxyDeviceId { get; set; }
        public string DeviceId { get; set; }
        public string DeviceName { get; set; }
        public int SnmpType { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public string PlacePoint { get; set; }
        public string Remark { get; set; }
        public string UpdateState { get; set; }
        public string DelState { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
        public string MailFileName { get; set; }
        public DateTime Timestamp { get; set; }
        public string IsAuth { get; set; }
    }

    class SnmpConfigListRespone : ResponseBase
    {
        public SnmpConfigListRespone()
        {
            // The list starts empty, so a newly built response holds a non-null list with no
            // entries.
            SnmpConfigList = new List<SnmpConfig>();
        }
        public List<SnmpConfig> SnmpConfigList { get; set; }
    }
}
