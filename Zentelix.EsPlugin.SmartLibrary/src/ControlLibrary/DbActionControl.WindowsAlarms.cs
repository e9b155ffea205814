/*
 * Counts, for one device, the distinct calendar days that have alarm records of four alarm kinds
 * within a date range, and writes the four counts into the given PcInfoClass.Row. A single SQLite
 * connection runs four SELECT statements as one batch through Dapper's QueryMultiple. The results
 * are read back in the same order as the statements. All of this runs inside a lock on the syncer
 * field, so calls that take that lock on the same instance run one at a time.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Report.Windows;
using Dapper;
using System;
using System.Data.SQLite;
using System.Linq;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Newtonsoft.Json;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Report;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        public void GetWindowsAlarms(ref PcInfoClass.Row pcInfo)
        {
            lock (syncer)
            {
                //建立Sqlite資料庫連線
                //依照起訖日期，查詢該設備被標示warning警示的日期數量（以不重複日期為主）
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();

                        #region 查詢被warning的設備
                        // A null startDate or endDate falls back to today's local date through
                        // IFNULL, so with both null only alarms that start and end today count.
                        // COUNT(DISTINCT Date(RecordTime)) counts days, not records: two records
                        // on one day and one on the next give 2.
                        var getAlarmSql = @"
                                    SELECT  COUNT(DISTINCT Date([RecordTime])) AS cpuWarningDays
                                    FROM [AlarmRecords]
                                    WHERE DeviceID=@deviceId AND DeviceNo = 10 AND AlarmNo = 2 AND Date(StartTime) >= IFNULL(@startDate,Date(datetime('now', 'localtime'))) AND Date(EndTime) <= IFNULL(@endDate,Date(datetime('now', 'localtime')));
                                    SELECT  COUNT(DISTINCT Date([RecordTime])) AS ramWarningDays
                                    FROM [AlarmRecords]
                                    WHERE DeviceID=@deviceId AND DeviceNo = 10 AND AlarmNo = 3 AND Date(StartTime) >= IFNULL(@startDate,Date(datetime('now', 'localtime'))) AND Date(EndTime) <= IFNULL(@endDate,Date(datetime('now', 'localtime')));
                                    SELECT  COUNT(DISTINCT Date([RecordTime])) AS sentWarningDays
                                    FROM [AlarmRecords]
                                    WHERE DeviceID=@deviceId AND DeviceNo = 10 AND AlarmNo = 11 AND Date(StartTime) >= IFNULL(@startDate,Date(datetime('now', 'localtime'))) AND Date(EndTime) <= IFNULL(@endDate,Date(datetime('now', 'localtime')));
                                    SELECT  COUNT(DISTINCT Date([RecordTime])) AS receivedWarningDays
                                    FROM [AlarmRecords]
                                    WHERE DeviceID=@deviceId AND DeviceNo = 10 AND AlarmNo = 12 AND Date(StartTime) >= IFNULL(@startDate,Date(datetime('now', 'localtime'))) AND Date(EndTime) <= IFNULL(@endDate,Date(datetime('now', 'localtime')));";

                        // Result sets must be read in statement order, so reordering these Read
                        // calls without reordering the SQL would swap the counts.
                        using (var multi = conn.QueryMultiple(getAlarmSql, pcInfo))
                        {
                            // COUNT always yields exactly one row, so Single succeeds and returns
                            // 0 when nothing matches.
                            pcInfo.cpuWarningDays = multi.Read<int>().Single();
                            pcInfo.ramWarningDays = multi.Read<int>().Single();
                            pcInfo.sentWarningDays = multi.Read<int>().Single();
                            pcInfo.receivedWarningDays = multi.Read<int>().Single();
                        }

                        #endregion

                        // If an exception skips this line, the using block still disposes the
                        // connection.
                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        //實作攔截並將Exception丟出
                        throw ex;
                    }
                    
                }
            }
        }
    }
}
