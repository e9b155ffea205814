/*
 * Holds a match count for an event target on a device, a list of IP address strings and a local
 * timestamp. Construction sets a fresh InfoID, Guid.Empty for DeviceId and an empty list.
 */
using System;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.EventLog
{
    public class WindowsEventClass
    {
        public Guid InfoID { get; set; }
        
        public Guid DeviceId { get; set; }

        public string EventTarget { get; set; }

        public Int32 EventMatches { get; set; }

        public List<string> IpAddress { get; set; }

        public DateTime EventDateTime { get; set; }
        
        public WindowsEventClass()
        {
            InfoID = Guid.NewGuid();
            DeviceId = Guid.Empty;
            EventMatches = 0;
            IpAddress = new List<string>();
            EventDateTime = DateTime.Now;
        }
    }
}
