using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup
{
    public class MsSqlInfoControl
    {
        public List<MsSqlInfoClass> GetInfo()
        {
            var infos = new List<MsSqlInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                var devices = da.LoadDevices(DeviceInfoClass.Item.MsSQL);
                Parallel.ForEach(devices, (device) =>
                {
                    try
                    {
                        var info = new MsSqlInfoClass();
                        info.DeviceID = device.ID;
                        info.SqlServerIP = device.Ip;
                        info.SqlServerPort = device.Port;
                        info.SqlServerUser = device.Acc;
                        if ((device.Pwd != null) && (!String.IsNullOrEmpty(device.Pwd)))
                            info.SqlServerPw = CommonActionControl.StringEncrypt.aesDecryptBase64(device.Pwd);
                        if ((!String.IsNullOrEmpty(info.SqlServerIP)) && (info.SqlServerIP != "0.0.0.0") )
                        {
                            da.CheckData(ref info);
                            da.InsertData(info);
                            // Parallel.ForEach runs this body on several threads at once, and
                            // List<T> does not support concurrent Add, so every Add goes through
                            // this lock.
                            lock (infos)
                                infos.Add(info);
                        }
                    }
                    catch (Exception ex)
                    {
                        da.ExceptionLog(ex);
                    }
                });
            }
            catch (Exception ex)
            {
                throw;
            } 
            return infos;
        }
    }
}
