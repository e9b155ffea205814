/*
 * Reads server management data for three kinds of registered servers through RedfishHelper, with
 * one controller class per kind. Each GetInfo loads its devices, copies the connection data into a
 * new info object and decrypts the stored password. It skips devices without a usable IP, lets
 * RedfishHelper fill the object, and collects the result. The iDRAC and iLO controllers also pass
 * each result to DbActionControl.InsertData. An error on one device is logged and the remaining
 * devices continue.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.RMS;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.RMS
{
    public class iDRACInfoControl
    {
        /// <summary>
        /// 取得DB中已登錄的Dell Server相關資訊，並將其Power狀態、SystemBath記錄進資料庫
        /// </summary>
        public List<iDRACInfoClass> GetInfo()
        {
            List<iDRACInfoClass> infos = new List<iDRACInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                List<Row> dt = da.LoadDevices(Item.iDRAC);
                // Devices are queried in parallel, each with its own RedfishHelper; the same
                // DbActionControl instance is shared by all iterations.
                Parallel.ForEach(dt, device => {
                    try
                    {
                        iDRACInfoClass Partinfo = new iDRACInfoClass();
                        Partinfo.DeviceId = device.ID;
                        Partinfo.ServerIP = device.Ip;
                        Partinfo.ServerPort = device.Port;
                        Partinfo.UserAcc = device.Acc;
                        // The password is decrypted only when one is stored; otherwise UserPwd
                        // keeps whatever value iDRACInfoClass starts with.
                        if (device.Pwd != null && !string.IsNullOrEmpty(device.Pwd)) Partinfo.UserPwd = CommonActionControl.StringEncrypt.aesDecryptBase64(device.Pwd);       //解密
                        if (!string.IsNullOrEmpty(Partinfo.ServerIP) && Partinfo.ServerIP != "0.0.0.0")
                        {
                            // RedfishHelper fills Partinfo in place before it is stored; if it
                            // throws, the device is neither inserted nor listed.
                            new RedfishHelper().DellDevices(Partinfo);
                            da.InsertData(Partinfo);
                            // infos is filled under a lock from parallel iterations, so the order
                            // of results does not follow the device order.
                            lock (infos) infos.Add(Partinfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one device, in decryption, the Redfish query or the insert,
                        // is written through ExceptionLog and does not stop the other iterations.
                        da.ExceptionLog(ex);
                    }
                });
            }
            catch (Exception)
            {
                // Only errors outside the per-device catch, such as from LoadDevices, reach here
                // and are rethrown to the caller.
                throw;
            }
            return infos;
        }
    }


    /// <summary>
    /// Same flow as iDRACInfoControl, for devices of type iLO queried through
    /// RedfishHelper.HpDevices.
    /// </summary>
    public class iLOInfoControl
    {
        /// <summary>
        /// 取得DB中已登錄的HP Server相關資訊，並將其Power狀態、SystemBath記錄進資料庫 
        /// </summary>
        public List<iLOInfoClass> GetInfo()
        {
            List<iLOInfoClass> infos = new List<iLOInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                List<Row> dt = da.LoadDevices(Item.iLO);
                Parallel.ForEach(dt, device =>
                {
                    try
                    {
                        iLOInfoClass Partinfo = new iLOInfoClass();
                        Partinfo.DeviceId = device.ID;
                        Partinfo.ServerIP = device.Ip;
                        Partinfo.ServerPort = device.Port;
                        Partinfo.UserAcc = device.Acc;
                        if (device.Pwd != null && !string.IsNullOrEmpty(device.Pwd)) Partinfo.UserPwd = CommonActionControl.StringEncrypt.aesDecryptBase64(device.Pwd);        //解密
                        if (!string.IsNullOrEmpty(Partinfo.ServerIP) && Partinfo.ServerIP != "0.0.0.0")
                        {
                            new RedfishHelper().HpDevices(Partinfo);
                            da.InsertData(Partinfo);
                            // The insert and the list add happen only after HpDevices returned
                            // without an exception.
                            lock (infos) infos.Add(Partinfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        da.ExceptionLog(ex);
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
            return infos;
        }
    }

    /// <summary>
    /// Same flow for devices of type IMM queried through RedfishHelper.LenovoDevices; this method
    /// returns the results without calling InsertData.
    /// </summary>
    public class XCCInfoControl
    {
        /// <summary>
        /// 取得DB中已登錄的Thinkgance Lanovo Server相關資訊
        /// </summary>
        public List<XCCInfoClass> GetInfo()
        {
            List<XCCInfoClass> infos = new List<XCCInfoClass>();
            DbActionControl da = new DbActionControl();
            try
            {
                List<Row> dt = da.LoadDevices(Item.IMM);
                Parallel.ForEach(dt, device =>
                {
                    try
                    {
                        XCCInfoClass Partinfo = new XCCInfoClass();
                        Partinfo.DeviceId = device.ID;
                        Partinfo.ServerIP = device.Ip;
                        Partinfo.ServerPort = device.Port;
                        Partinfo.UserAcc = device.Acc;
                        if (device.Pwd != null && !string.IsNullOrEmpty(device.Pwd)) Partinfo.UserPwd = CommonActionControl.StringEncrypt.aesDecryptBase64(device.Pwd);       //解密                                          
                        if (!string.IsNullOrEmpty(Partinfo.ServerIP) && Partinfo.ServerIP != "0.0.0.0")
                        {
                            // A device whose query throws is logged by the catch below and left
                            // out of the returned list.
                            new RedfishHelper().LenovoDevices(Partinfo);
                            lock (infos) infos.Add(Partinfo);
                        }
                    }
                    catch (Exception ex)
                    {
                        da.ExceptionLog(ex);
                    }
                });
            }
            catch (Exception)
            {
                throw;
            }
            return infos;
        }
    }
}
