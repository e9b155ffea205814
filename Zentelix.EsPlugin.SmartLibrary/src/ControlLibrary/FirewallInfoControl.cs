using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System.Collections.Generic;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// Firewall 工作資訊: CPU, RAM, disks (HOST-RESOURCES-MIB) and flow (IF-MIB) of every Firewall device over SNMP;
    /// each reading is saved, and the saved readings are returned.
    /// </summary>
    public class FirewallInfoControl
    {
        public List<FirewallInfoClass> GetInfo()
        {
            return EsxiInfoControl.Collect<FirewallInfoClass>(DeviceInfoClass.Item.Firewall, (da, info) => da.InsertData(info));
        }
    }
}
