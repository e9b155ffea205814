namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// NetServiceClass類別: 通知服務設定 (SMTP, Slack) and the SNMP MIB a device answers to
    /// </summary>
    public class NetServiceClass
    {
        public class Smtp
        {
            public string Host { get; set; }
            public int Port { get; set; }
            public string MailFrom { get; set; }
            public string MailTo { get; set; }
            public string MailBcc { get; set; }
            public string Account { get; set; }
            public string Pw { get; set; }
            public bool EnableSsl { get; set; }
        }//eoc

        public class Slack
        {
            public string Webhook { get; set; }
            /// <summary>
            /// Proxy host and port; no proxy when empty or 0
            /// </summary>
            public string Host { get; set; }
            public int Port { get; set; }
        }//eoc

        /// <summary>
        /// MIB列舉: values above 0 are matched MIBs (DeviceRecords.MIB); 0 = no match, -1 = no RAID created
        /// </summary>
        public enum MIB
        {
            HOST_RESOURCES = 1,
            QNAP_NAS = 2,
            SYNOLOGY_RAID = 3,
            ASUSTOR_DISK = 4,
            UPS_RFC1628 = 5
        }//eoe
    }//eoc
}//eon
