using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// Mac 工作資訊: CPU, RAM, disks (HOST-RESOURCES-MIB) and flow (IF-MIB) of every Mac device over SNMP;
    /// each reading is saved, and the saved readings are returned.
    /// </summary>
    public class MacInfoControl
    {
        public List<MacInfoClass> GetInfo()
        {
            return EsxiInfoControl.Collect<MacInfoClass>(DeviceInfoClass.Item.Mac, (da, info) => da.InsertData(info));
        }
    }
}
