using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using WmiLight;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows
{
    /// <summary>
    /// 已安裝軟體: the installed programs of this machine (WMI Win32_Product), stored through DbActionControl
    /// as the latest snapshot.
    /// </summary>
    public class SoftwareInfoControl
    {
        /// <summary>
        /// The local Windows device (127.0.0.1 or this machine's address); with none stored, the local
        /// machine under the ID in the last serverRoles entry.
        /// </summary>
        public SoftwareInfoClass GetInfo(List<string> serverRoles)
        {
            SoftwareInfoClass info = new SoftwareInfoClass();
            DbActionControl da = new DbActionControl();
            string netIp = CommonActionControl.NetService.GetLocalIP();
            DeviceInfoClass.Row device = da.LoadDevices(DeviceInfoClass.Item.Windows).FirstOrDefault(x => x.Ip == "127.0.0.1" || x.Ip == netIp);
            if (device == null)
            {
                device = new WorkingInfoControl().LocalDevice();
                device.ID = Guid.Parse(serverRoles[serverRoles.Count - 1]);
            }

            info.ComputerInfo = new WorkingInfoControl().ComputerInfo(device);
            using (WmiConnection conn = new WmiConnection())
            {
                foreach (WmiObject mObject in conn.CreateQuery("SELECT IdentifyingNumber,Caption,Version,InstallDate FROM Win32_Product"))
                {
                    SoftwareInfoClass.Record record = new SoftwareInfoClass.Record();
                    Guid id;
                    if (Guid.TryParse(Convert.ToString(mObject["IdentifyingNumber"]), out id)) record.IdentifyingNumber = id;
                    record.Caption = Convert.ToString(mObject["Caption"]);
                    record.Version = Convert.ToString(mObject["Version"]);
                    DateTime installDate;
                    // InstallDate is yyyyMMdd; without one the record keeps its default
                    if (DateTime.TryParseExact(Convert.ToString(mObject["InstallDate"]), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out installDate)) record.InstallDate = installDate;
                    info.Records.Add(record);
                }
            }

            info.RecordDateTime = DateTime.Now;
            da.InsertData(info);
            return info;
        }
    }
}
