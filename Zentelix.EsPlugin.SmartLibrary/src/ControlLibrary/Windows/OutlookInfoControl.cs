/*
 * Measures the Outlook mail files registered as devices and stores a record for each one that is
 * not empty. GetInfo loads the Outlook device rows and, in parallel, treats each row's Placement
 * as a file path, sizing it in gigabytes through GetSize. Only files larger than zero are inserted
 * and returned. Failures for a single device are logged and skipped.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows
{
    public class OutlookInfoControl
    {
        public List<OutlookInfoClass> GetInfo()
        {
            List<OutlookInfoClass> infos = new List<OutlookInfoClass>();
            DbActionControl da = new DbActionControl();
            List<DeviceInfoClass.Row> devices;
            try
            {
                devices = da.LoadDevices(DeviceInfoClass.Item.Outlook);
                Parallel.ForEach(devices, (device) =>
                {
                    try
                    {
                        OutlookInfoClass info = new OutlookInfoClass();
                        FileInfo mailFile = new FileInfo(device.Placement);
                        info.DeviceID = device.ID;
                        info.MailPath = device.Placement;
                        info.MailSpace = GetSize(info.MailPath);
                        if (info.MailSpace > 0)
                        {
                            da.InsertData(info);
                            // Devices are processed in parallel, so each Add to the shared list
                            // takes a lock on it.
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
            }
            catch (Exception)
            {
                throw;
            }
            return infos;
        }
        /// <summary>
        /// Converts the file length from bytes to gigabytes, rounded to three decimals; for
        /// example, 1610612736 bytes gives 1.5. An empty path returns 0, and a file under about 0.5
        /// MB also rounds to 0, so GetInfo does not store it.
        /// </summary>
        public decimal GetSize(string mailPath)
        {
            decimal result = 0;
            try
            {
                if (!string.IsNullOrEmpty(mailPath))
                {
                    FileInfo fileInfo = new FileInfo(mailPath);
                    result = Math.Round((decimal)fileInfo.Length / 1024 / 1024 / 1024, 3);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }
    }
}
