/*
 * Holds the connection settings for one device's remote API together with two result lists. Host
 * entries carry identity, memory, processor and health values; storage drives carry capacity, used
 * size and health. Each nested property's Description attribute holds a dotted field name, such as
 * ProcessorSummary.Count, alongside the property. The constructors set fresh keys, empty lists and
 * zeroed numeric values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS
{
    /// <summary>
    /// ServerIP, UserAcc and UserPwd start null and ServerPort starts at 0; the constructor sets
    /// only InfoId, the two lists and RecordDateTime.
    /// </summary>
    public class iDRACInfoClass
    {
        public Guid InfoId { get; set; }

        /// <summary>
        /// 設備主鍵
        /// </summary>
        [Description("設備主鍵")]
        public Guid DeviceId { get; set; }

        [Description("iDRAC Api IP")]
        public string ServerIP { get; set; }

        [Description("iDRAC Api Port")]
        public int ServerPort { get; set; }

        [Description("iDRAC Api Account")]
        public string UserAcc { get; set; }

        [Description("iDRAC Api Password")]
        public string UserPwd { get; set; }

        public List<HostDevice> HostDevices  { get; set; }

        public List<StorageDrive> StorageDrives { get; set; }

        public DateTime RecordDateTime { get; set; }


        public iDRACInfoClass()
        {
            InfoId = Guid.NewGuid();
            // Both lists start empty, not null, so they can be filled or enumerated without a null
            // check.
            HostDevices = new List<HostDevice>();
            StorageDrives = new List<StorageDrive>();
            RecordDateTime = DateTime.Now;
        }

        public class HostDevice
        {
            [Description("UUID")]
            public string HostId { get; set; }

            [Description("HostName")]
            public string HostName { get; set; }

            [Description("Model")]
            public string HostModel { get; set; }

            [Description("BiosVersion")]
            public string BiosVersion { get; set; }

            [Description("SerialNumber")]
            public string SerialNumber { get; set; }

            /// <summary>
            /// MemorySize is a decimal, so a fractional memory total is kept exactly rather than
            /// rounded to a whole number.
            /// </summary>
            [Description("MemorySummary.TotalSystemMemoryGiB")]
            public decimal MemorySize { get; set; }

            [Description("MemorySummary.Status.Health")]
            public string MemoryStatus { get; set; }
            
            /// <summary>
            /// ProcessorRealCount and ProcessorLogicalCount are kept apart, and both start at 0, so
            /// an unset count cannot be told from a reported zero.
            /// </summary>
            [Description("ProcessorSummary.Count")]
            public int ProcessorRealCount { get; set; }
            
            [Description("ProcessorSummary.LogicalProcessorCount")]
            public int ProcessorLogicalCount { get; set; }
            
            [Description("ProcessorSummary.Model")]
            public string ProcessorModel { get; set; }
            
            [Description("ProcessorSummary.Status.Health")]
            public string ProcessorStatus { get; set; }

            [Description("Status.Health")]
            public string SystemHealth { get; set; }

            public HostDevice()
            {
                MemorySize = decimal.Zero;
                ProcessorRealCount = 0;
                ProcessorLogicalCount = 0;
            }
        }

        public class StorageDrive
        {
            /// <summary>
            /// The StorageDrive constructor gives SourceInfoID its own fresh Guid, unrelated to the
            /// parent's InfoId. A caller that needs a drive tied to its record must assign this
            /// value.
            /// </summary>
            public Guid SourceInfoID { get; set; }

            [Description("ID")]
            public string DriveId { get; set; }

            [Description("Name")]
            public string DriveName { get; set; }
            
            [Description("Model")]
            public string DriveModel { get; set; }

            [Description("SerialNumber")]
            public string SerialNumber { get; set; }

            /// <summary>
            /// Capacity and used size are decimals, which hold whole byte counts exactly and far
            /// beyond the range of a long.
            /// </summary>
            [Description("CapacityBytes")]
            public decimal DriveCapacitySize { get; set; }

	        [Description("Oem.Dell.DellPhysicalDisk.UsedSizeInBytes")]
            public decimal DriveUsedSize { get; set; }

            [Description("Status.Health")]
            public string DriveHealth { get; set; }

            public StorageDrive()
            {
                SourceInfoID = Guid.NewGuid();
                DriveCapacitySize = decimal.Zero;
                DriveUsedSize = decimal.Zero;
            }
        }
    }
}
