using System.Collections.Generic;
using System.ComponentModel;

namespace Zentelix.EsPlugin.SmartLibrary.ClassLibrary
{
    /// <summary>
    /// NasInfoClass類別: SNMP readings of one device, shaped like EsxiInfoClass, with its disk drives
    /// </summary>
    public class NasInfoClass : EsxiInfoClass
    {
        [Description("磁碟機記錄")]
        public List<StorageInfoClass.DiskDrive> DiskDriveRecords { get; set; }

        public NasInfoClass()
        {
            DiskDriveRecords = new List<StorageInfoClass.DiskDrive>();
        }
    }
}
