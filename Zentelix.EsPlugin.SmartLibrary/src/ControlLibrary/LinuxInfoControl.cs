using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// Linux 工作資訊: CPU, RAM, disks (HOST-RESOURCES-MIB) and flow (IF-MIB) of every Linux device over SNMP;
    /// each reading is saved, and the saved readings are returned.
    /// </summary>
    public class LinuxInfoControl
    {
        public List<LinuxInfoClass> GetInfo()
        {
            return EsxiInfoControl.Collect<LinuxInfoClass>(DeviceInfoClass.Item.Linux, (da, info) => da.InsertData(info));
        }
    }
}
