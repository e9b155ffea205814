using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// UPS 工作資訊: estimated charge remaining (%), battery temperature and output load (UPS-MIB, RFC 1628)
    /// of every UPS over SNMP; each reading is saved, and the saved readings are returned.
    /// </summary>
    public class UpsInfoControl
    {
        public List<UpsInfoClass> GetInfo()
        {
            List<UpsInfoClass> infos = new List<UpsInfoClass>();
            DbActionControl da = new DbActionControl();

            Parallel.ForEach(da.LoadDevices(DeviceInfoClass.Item.Ups), (device) =>
            {
                try
                {
                    UpsInfoClass info = new UpsInfoClass();
                    info.DeviceID = device.ID;
                    info.SnmpServiceIP = device.Ip;
                    info.SnmpServicePort = device.Port;
                    info.SnmpCommunityName = device.Acc;

                    if (!string.IsNullOrEmpty(info.SnmpServiceIP) && info.SnmpServiceIP != "0.0.0.0")
                    {
                        decimal capacity, temperature, output;
                        new SnmpActionControl().GetUpsInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, out capacity, out temperature, out output);
                        info.BtteryCapacity = capacity;
                        info.BatteryTemperature = temperature;
                        info.BatteryOutput = output;

                        info.RecordDateTime = DateTime.Now;
                        da.InsertData(info);
                        lock (infos)
                        {
                            infos.Add(info);
                        }
                    }
                }
                catch (Exception ex)
                {
                    da.ExceptionLog(ex);
                }
            });

            return infos;
        }
    }
}
