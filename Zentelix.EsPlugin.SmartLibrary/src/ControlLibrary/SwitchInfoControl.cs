using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// Switch 工作資訊: per-port flow and port status (IF-MIB ifOperStatus) of every switch over SNMP;
    /// each reading is saved, and the saved readings are returned.
    /// </summary>
    public class SwitchInfoControl
    {
        public List<SwitchInfoClass> GetInfo()
        {
            List<SwitchInfoClass> infos = new List<SwitchInfoClass>();
            DbActionControl da = new DbActionControl();

            Parallel.ForEach(da.LoadDevices(DeviceInfoClass.Item.Switch), (device) =>
            {
                try
                {
                    SwitchInfoClass info = new SwitchInfoClass();
                    info.DeviceID = device.ID;
                    info.SnmpServiceIP = device.Ip;
                    info.SnmpServicePort = device.Port;
                    info.SnmpCommunityName = device.Acc;

                    if (!string.IsNullOrEmpty(info.SnmpServiceIP) && info.SnmpServiceIP != "0.0.0.0")
                    {
                        var flowInfo = new CommonActionControl.SnmpService().FlowInfo(info.SnmpServiceIP, info.SnmpServicePort, info.SnmpCommunityName, info.InfoID, (int)DeviceInfoClass.Item.Switch);
                        info.FlowRecords = flowInfo.Records;
                        info.FlowReceived = flowInfo.FlowReceived;
                        info.FlowSent = flowInfo.FlowSent;
                        info.FlowAverage = flowInfo.FlowAverage;
                        info.FlowUsage = flowInfo.FlowUsage;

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
