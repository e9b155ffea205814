/*
 * Holds the address, port, account and password for reaching one device's remote API, plus a list
 * of host entries. Each entry carries identity fields and separate health strings for agentless
 * management, BIOS or hardware, fans, memory, network, power, processors, storage battery, storage
 * and temperatures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS
{
    public class iLOInfoClass
    {
        public Guid InfoId { get; set; }

        /// <summary>
        /// 設備主鍵
        /// </summary>
        [Description("設備主鍵")]
        public Guid DeviceId { get; set; }

        [Description("iLO Api IP")]
        public string ServerIP { get; set; }

        [Description("iLO Api Port")]
        public int ServerPort { get; set; }

        [Description("iLO Api Account")]
        public string UserAcc { get; set; }

        [Description("iLO Api Password")]
        public string UserPwd { get; set; }

        /// <summary>
        /// The constructor creates this list empty, so hosts can be added straight away.
        /// </summary>
        public List<HostDevice> HostDevices { get; set; }

        public DateTime RecordDateTime { get; set; }

        public iLOInfoClass()
        {
            InfoId = Guid.NewGuid();
            HostDevices = new List<HostDevice>();
            RecordDateTime = DateTime.Now;
        }

        /// <summary>
        /// No constructor is declared, so every property of a new HostDevice is null. The health
        /// values are free text with no fixed set of allowed values here.
        /// </summary>
        public class HostDevice
        {
            public string HostId { get; set; }

            public string HostName { get; set; }

            public string HostOs { get; set; }

            public string Model { get; set; }
            public string BiosVersion { get; set; }

            public string SerialNumber { get; set; }

            public string AgentlessManagementServiceHealth  { get; set; }

            public string BiosOrHardwareHealth  { get; set; }

            public string FansHealth  { get; set; }

            public string MemoryHealth  { get; set; }

            public string NetworkHealth  { get; set; }

            public string PowerSuppliesHealth  { get; set; }

            public string ProcessorsHealth  { get; set; }

            public string SmartStorageBatteryHealth { get; set; }

            public string StorageHealth  { get; set; }

            public string TemperaturesHealth  { get; set; }
        }
    }
}
