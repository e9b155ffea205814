/*
 * Holds the IP, port, account and password for one device's remote API, together with a list of
 * host entries. Each host entry carries identity fields and one health string per subsystem. The
 * constructor sets a fresh InfoId, an empty host list and the local time, and leaves the
 * connection fields unset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS
{
    /// <summary>
    /// ServerIP, UserAcc and UserPwd start null and ServerPort starts at 0, so none of the
    /// connection fields has a usable default.
    /// </summary>
    public class XCCInfoClass
    {
        public Guid InfoId { get; set; }

        /// <summary>
        /// 設備主鍵
        /// </summary>
        [DisplayName("設備主鍵")]
        public Guid DeviceId { get; set; }

        [DisplayName("Redfish Api IP")]
        public string ServerIP { get; set; }

        [DisplayName("Redfish Api Port")]
        public int ServerPort { get; set; }

        [DisplayName("Redfish Api Account")]
        public string UserAcc { get; set; }

        [DisplayName("Redfish Api Password")]
        public string UserPwd { get; set; }

        public List<HostDevice> HostDevices { get; set; }

        public DateTime RecordDateTime { get; set; }

        public XCCInfoClass()
        {
            InfoId = Guid.NewGuid();
            // HostDevices starts as an empty list rather than null, so callers can add to it or
            // enumerate it straight away.
            HostDevices = new List<HostDevice>();
            RecordDateTime = DateTime.Now;
        }

        /// <summary>
        /// HostDevice declares no constructor, so each of its strings, health values included, is
        /// null until assigned.
        /// </summary>
        public class HostDevice
        {
            public string HostId { get; set; }

            public string HostName { get; set; }

            public string HostOs { get; set; }

            public string Model { get; set; }
            public string BiosVersion { get; set; }

            public string SerialNumber { get; set; }

            public string AgentlessManagementServiceHealth { get; set; }

            public string BiosOrHardwareHealth { get; set; }

            public string FansHealth { get; set; }

            public string MemoryHealth { get; set; }

            public string NetworkHealth { get; set; }

            public string PowerSuppliesHealth { get; set; }

            public string ProcessorsHealth { get; set; }

            public string SmartStorageBatteryHealth { get; set; }

            public string StorageHealth { get; set; }

            public string TemperaturesHealth { get; set; }
        }
    }
}
