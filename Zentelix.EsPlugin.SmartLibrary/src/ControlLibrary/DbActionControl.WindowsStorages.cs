/*
 * Fills a device's info row with its RAM size and per-drive used and total space, read from a
 * SQLite database. It takes the newest WindowsInfo record for the row's deviceId, then uses that
 * record's InfoID to read its DiskInfo rows and map drives C: to F: onto the row's slot fields.
 * All of this runs while holding the syncer lock.
 */
using System;
using System.Linq;
using System.Data.SQLite;
using Dapper;


namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
	/// <summary>
    /// 資料庫控制類
    /// </summary>
    public partial class DbActionControl
    {
        /// <summary>
        /// 写入(获得)windows的内存,硬盘的内容
        /// </summary>
        /// <param name="pcInfo">设备资讯</param>
        public decimal GetWindowsStorages(ref SmartLibrary.ClassLibrary.Report.Windows.PcInfoClass.Row pcInfo)
        {
            // Nothing assigns result after this, so the method returns 0 on every path; callers
            // read the filled fields through the ref parameter.
            decimal result = 0;
            lock (syncer)
            {

                // Each call opens its own connection from the _conn string, and the using block
                // disposes it on every exit, including the early return.
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {

                        conn.Open();

                        //Windows基本资讯
                        string sqlWindowsInfo = @"
                                            SELECT InfoID, RamSize
                                            FROM [WindowsInfo]
                                            WHERE DeviceID=@deviceId
                                            ORDER BY RecordDateTime DESC
                                            LIMIT 1;";

                        // Sorting by RecordDateTime descending with LIMIT 1 keeps only the latest
                        // snapshot, and FirstOrDefault yields null when the device has none.
                        dynamic dynamicWindows = conn.Query(sqlWindowsInfo, new { deviceId = pcInfo.deviceId }).FirstOrDefault();

                        // A device with no WindowsInfo row yet has no storage data, and its row
                        // is left as it is.
                        if (dynamicWindows == null)
                            return result;
                        pcInfo.infoId = dynamicWindows.InfoID;
                        pcInfo.ramSize = dynamicWindows.RamSize;

                        //资料
                        string sqlDiskInfos = @"
                                            SELECT [Descr]
	                                        ,[FreeSpace]
	                                        ,[Size]
                                        FROM [DiskInfo]
                                        WHERE SourceInfoID=@infoId
                                        ORDER BY Descr;";

                        // The InfoID just copied into pcInfo ties these disk rows to that same
                        // snapshot.
                        var dynamicDiskInfos = conn.Query(sqlDiskInfos, new { infoId = pcInfo.infoId }).ToList();

                        // A drive whose Descr starts with none of C: to F: is skipped, leaving
                        // that slot's fields as they were.
                        foreach (dynamic diskInfo in dynamicDiskInfos)
                        {
                            //C:磁碟
                            if (diskInfo.Descr.StartsWith("C:"))
                            {
                                // Used space is Size minus FreeSpace: with Size 500 and FreeSpace
                                // 120, hddSlotCUsed is 380.
                                pcInfo.hddSlotCUsed = diskInfo.Size - diskInfo.FreeSpace;
                                pcInfo.hddSlotCSize = diskInfo.Size;
                            }

                            //D:磁碟
                            if (diskInfo.Descr.StartsWith("D:"))
                            {
                                pcInfo.hddSlotDUsed = diskInfo.Size - diskInfo.FreeSpace;
                                pcInfo.hddSlotDSize = diskInfo.Size;
                            }

                            //E:磁碟
                            if (diskInfo.Descr.StartsWith("E:"))
                            {
                                pcInfo.hddSlotEUsed = diskInfo.Size - diskInfo.FreeSpace;
                                pcInfo.hddSlotESize = diskInfo.Size;
                            }

                            //F:磁碟
                            if (diskInfo.Descr.StartsWith("F:"))
                            {
                                pcInfo.hddSlotFUsed = diskInfo.Size - diskInfo.FreeSpace;
                                pcInfo.hddSlotFSize = diskInfo.Size;
                            }
                        }

                        conn.Close();

                    }

                    catch (Exception err)
                    {
                        // An error from opening or querying reaches the caller, and the lock is
                        // still released.
                        throw err;
                    }
                }
            }
            return result;

        }
    }
}
