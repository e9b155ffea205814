/*
 * Decides, for one device and one alarm item, whether a Windows-host alarm should be raised, by
 * reading the SQLite tables through Dapper and returning the result as an Output whose AlarmCount
 * is zero when nothing should fire. Calls are serialized on syncer, then throttled against the
 * newest AlarmRecords row for the item and against GetInitDateTime. After that a look-back window
 * is built from the device's newest data row, and an item-specific query is run with the caller's
 * Setting as its parameter object. A warning level is then chosen from setting.Conditions. Last,
 * the alarm is cleared when its end time is older than one cycle or no later rows follow its
 * start. setting.RecordTime and setting.AlarmTime are overwritten on the caller's object.
 */
using Dapper;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Cloud;
using System;
using System.Linq;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass.Record;
using System.Data.SQLite;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public partial class DbActionControl
    {
        /// <summary>
        /// Returns an Output that describes the alarm: a positive AlarmCount means raise it, and
        /// zero means do not. AlarmValue, the start and end times, AlarmLevel, AlarmLimit and, for
        /// some items, AlarmDetail are filled along the way.
        /// </summary>
        private Output CheckWindows(Item alarmItem, Setting setting)
        {
            // Starts empty, so every path that skips the queries returns an Output with default
            // values.
            var dataOutput = new Output();
            // Holding the lock over the whole check means that only one check at a time runs,
            // opens the database and writes into a Setting for callers sharing this instance.
            lock (syncer)
            {
                // The connection is opened per call from the _conn string, and the using block
                // disposes it on every exit path, including exceptions.
                using (SQLiteConnection conn = new SQLiteConnection(_conn))
                {
                    try
                    {
                        conn.Open();
                        // DeviceNo = 10 is fixed in this query and in every AlarmRecords lookup
                        // below, so only records with that device number throttle these alarms.
                        string sql = "SELECT RecordTime FROM AlarmRecords Where DeviceID = @DeviceID AND DeviceNo = 10 AND AlarmNo = @AlarmNo ORDER BY RecordTime Desc LIMIT 1;";
                        // AlarmNo is the enum's integer value. FirstOrDefault on a DateTime
                        // sequence yields DateTime.MinValue when the item has never alarmed for
                        // this device, which the next check relies on.
                        var alarmDateTime = conn.Query<DateTime>(sql, new { DeviceID = setting.DeviceID, AlarmNo = (int)alarmItem }).FirstOrDefault();
                        if (alarmDateTime == DateTime.MinValue)
                        {
                            // With no prior alarm, the last alarm is placed one cycle back, so
                            // that alarmTime below comes out equal to the current minute and the
                            // throttle check passes at once.
                            alarmDateTime = DateTime.Now.AddMinutes(0 - setting.AlarmCycle);
                        }

                        // 檢查兩次告警紀錄時間, 為了解決 EventViewer 重複告警的問題
                        var currentTime = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmm"));
                        // Both sides are formatted to whole minutes, so seconds are ignored. For
                        // example, with AlarmCycle 15 and a last alarm at 09:55:40, alarmTime is
                        // 10:10, so a check at 10:07 skips and one at 10:10:01 proceeds.
                        var alarmTime = decimal.Parse(alarmDateTime.AddMinutes(setting.AlarmCycle).ToString("yyyyMMddHHmm"));

                        // 精靈重新啟動後，要等到告警週期之後才可告警(防止一啟動就告警)
                        if (currentTime >= alarmTime && DateTime.Now >= GetInitDateTime(setting.AlarmCycle))
                        {
                            // 狀態值最後發生時間
                            if (alarmItem == Item.RemovedWarning || alarmItem == Item.AntivirusScanningStateWarning || alarmItem == Item.AntivirusOutofDateWarning)
                            {
                                // The removed-device and antivirus items are measured from
                                // HardwareInfo, so their window is anchored to the newest
                                // HardwareInfo row instead of WindowsInfo.
                                sql = "SELECT RecordDateTime FROM HardwareInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            }
                            else
                            {
                                // Security is anchored to WindowsEvent, and every other item to
                                // WindowsInfo. If alarmItem matches none of the branches below,
                                // sql still holds the selected latest-time query when it is run
                                // later.
                                if (alarmItem == Item.SecurityWarning)
                                    sql = "SELECT EventDateTime FROM WindowsEvent Where DeviceID = @DeviceID ORDER BY EventDateTime Desc LIMIT 1;";
                                else
                                    sql = "SELECT RecordDateTime FROM WindowsInfo Where DeviceID = @DeviceID ORDER BY RecordDateTime Desc LIMIT 1;";
                            }

                            // Dapper binds @DeviceID from the property of the same name on
                            // setting. A missing row again comes back as DateTime.MinValue.
                            var deviceRecordTime = conn.Query<DateTime>(sql, setting).FirstOrDefault();

                            // Data older than two cycles counts as stale. With AlarmCycle 10,
                            // anything before now minus 20 minutes is treated like no data.
                            var beforeNow = DateTime.Now.AddMinutes((0 - setting.AlarmCycle) * 2);

                            // For a missing or stale row, the window is anchored to now, so the
                            // queries look only at the last cycle.
                            if (deviceRecordTime == DateTime.MinValue || deviceRecordTime < beforeNow)
                                deviceRecordTime = DateTime.Now;

                            // Window start is one cycle plus five seconds before the newest row.
                            // With AlarmCycle 10 and a newest row at 10:00:00, RecordTime is
                            // 09:49:55, so a row logged exactly one cycle earlier is still
                            // included.
                            setting.RecordTime = deviceRecordTime.AddMinutes(0 - setting.AlarmCycle).AddSeconds(-5);
                            // These two assignments must come before the item queries, because
                            // they are passed setting and read @RecordTime and @AlarmTime from it.
                            setting.AlarmTime = alarmDateTime;

                            // Each metric query counts distinct WindowsInfo rows at or above the
                            // limit since RecordTime. The trailing IFNULL test passes when that
                            // alarm number has no AlarmRecords row, because it falls back to
                            // @AlarmTime itself. Otherwise it passes only when @AlarmTime is not
                            // earlier than that newest record. The same guard shape repeats in
                            // every branch below.
                            if (alarmItem == Item.CpuUsageWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(CpuUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [WindowsInfo] WHERE DeviceID = @DeviceID AND CpuUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=2 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Same shape as the CPU query, measuring RamUsage with its own alarm
                            // number in the guard.
                            if (alarmItem == Item.RamUsageWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT InfoID) AS AlarmCount,AVG(RamUsage) AS AlarmValue,MIN(RecordDateTime) AlarmStartTime,MAX(RecordDateTime) AlarmEndTime FROM [WindowsInfo] WHERE DeviceID = @DeviceID AND RamUsage >= @AlarmLimit AND RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=3 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Grouped by disk description, so one row comes back per disk over the
                            // limit. This is why this item is handled as a list further down.
                            if (alarmItem == Item.HddUsageWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT W.InfoID) AS AlarmCount,AVG(D.Usage) AS AlarmValue,MIN(W.RecordDateTime) AlarmStartTime,MAX(W.RecordDateTime) AlarmEndTime,D.Descr AlarmName FROM [WindowsInfo] W Left Join DiskInfo D ON W.InfoID = D.SourceInfoID 
                                            WHERE D.DeviceNo = 10 AND W.DeviceID = @DeviceID AND D.Usage > @AlarmLimit AND W.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=4 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime)) GROUP BY D.Descr;";
                            }

                            // Joins FlowInfo rows to their WindowsInfo snapshot. The limit test
                            // here is a strict greater-than, unlike the CPU and RAM queries.
                            if (alarmItem == Item.FlowUsageWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,AVG(SS.Usage) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [WindowsInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                            WHERE SS.DeviceNo = 10 AND TT.DeviceID = @DeviceID AND SS.Usage > @AlarmLimit AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=1 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Sent is divided by 1024.0 before averaging and comparing, so
                            // AlarmLimit is compared in units 1024 times larger than the stored
                            // column.
                            if (alarmItem == Item.FlowSentWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Sent)/1024.0) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [WindowsInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID 
                                          WHERE SS.DeviceNo = 10 AND TT.DeviceID = @DeviceID AND (SS.Sent/1024.0) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=11 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Mirrors the sent query for Received, again scaling by 1024 before
                            // the comparison.
                            if (alarmItem == Item.FlowReceivedWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT TT.InfoID) AS AlarmCount,(AVG(SS.Received)/1024) AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [WindowsInfo] TT Left Join FlowInfo SS ON TT.InfoID = SS.SourceInfoID  
                                            WHERE SS.DeviceNo = 10 AND TT.DeviceID = @DeviceID AND (SS.Received/1024) > cast(@AlarmLimit as decimal(15,2)) AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=12 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime))";
                            }

                            // Counts distinct drives, keyed by description plus model, whose
                            // status is not OK in any case. AlarmValue is fixed at 0.
                            if (alarmItem == Item.HealthStatusWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT D.Descr || D.Model) AS AlarmCount,0 AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [WindowsInfo] TT Left Join DiskDriveInfo D ON TT.InfoID = D.SourceInfoID 
                                         WHERE D.DeviceNo = 10 AND TT.DeviceID = @DeviceID AND UPPER(D.Status) != 'OK' AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=10 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Counts distinct SMART rows that are not OK, reached through the
                            // drive rows of each WindowsInfo snapshot.
                            if (alarmItem == Item.SmartWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT S.InfoID) AS AlarmCount,0 AS AlarmValue,MIN(TT.RecordDateTime) AlarmStartTime,MAX(TT.RecordDateTime) AlarmEndTime FROM [WindowsInfo] TT 
										 Left Join DiskDriveInfo D ON TT.InfoID = D.SourceInfoID Left Join DiskSmartInfo S ON D.InfoID = S.SourceInfoID 
                                         WHERE D.DeviceNo = 10 AND TT.DeviceID = @DeviceID AND UPPER(S.Status) != 'OK' AND TT.RecordDateTime>=@RecordTime
                                            AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=13 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Minute values are turned into fractional hours for SQLite's datetime
                            // modifier. For example, AlarmUnit 15 becomes '-0.25 hours'. The query
                            // takes the earliest login event within one unit before @AlarmTime
                            // whose match count reaches the limit, and reports
                            // AlarmCycle/AlarmUnit as its count.
                            if (alarmItem == Item.SecurityWarning)
                            {
                                sql = @"SELECT ((@AlarmCycle / @AlarmUnit)) AS AlarmCount,EventMatches AS AlarmValue,datetime(EventDateTime, cast((0 - (@AlarmUnit / 60.0)) as string)||' hours') AS AlarmStartTime,datetime(EventDateTime,'+0 hours') AS AlarmEndTime,IpAddress AS AlarmName
                                                FROM [WindowsEvent]
                                                WHERE DeviceID = @DeviceID AND EventTarget = 'Security_WindowsLogin' AND EventDateTime >= datetime(@AlarmTime, cast((0 - (@AlarmUnit / 60.0)) as string)||' hours') AND EventDateTime <= @AlarmTime AND EventMatches >= @AlarmLimit
	                                                AND datetime(@AlarmTime, cast((0 - (@AlarmCycle / 60.0)) as string)||' hours') >=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=15 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), datetime(@AlarmTime, cast((0 - (@AlarmCycle / 60.0)) as string)||' hours')))
                                                ORDER BY EventDateTime LIMIT 1;";
                            }

                            // This query has no DeviceID filter on WindowsServerInfo and looks
                            // back one day from SQLite's 'now'. Only the AlarmRecords guard uses
                            // the device. COUNT of a comparison counts every row where it is
                            // non-null, so here AlarmValue equals the row count.
                            if (alarmItem == Item.BackupFailureWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT IP) AS AlarmCount,Count(EntryType='Error') AS AlarmValue,MIN(Time) AlarmStartTime,MAX(Time) AlarmEndTime
                                     FROM [WindowsServerInfo]                            
                                      WHERE EntryType = 'Error'                      
                                      AND Time > DATETIME('now','-1 days')           
                                      AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=5 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime));";
                            }

                            // Counts distinct addresses reporting a stopped antivirus since
                            // RecordTime. As with backup failure, AlarmValue is the number of
                            // matching rows.
                            if (alarmItem == Item.AntivirusScanningStateWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT ComputerAddress) AS AlarmCount
	                                                ,Count(AntivirusRunStatus = 'False') AS AlarmValue
	                                                ,MIN(RecordDateTime) AlarmStartTime
	                                                ,MAX(RecordDateTime) AlarmEndTime
                                                FROM [HardwareInfo]
                                                WHERE AntivirusRunStatus = 'False'
	                                                AND DeviceID = @DeviceID
	                                                AND RecordDateTime >= @RecordTime
	                                                AND @AlarmTime >= (
		                                                SELECT IFNULL((
					                                                SELECT RecordTime
					                                                FROM AlarmRecords
					                                                WHERE AlarmNo = 27
						                                                AND DeviceNo = 10
						                                                AND DeviceID = @DeviceID
					                                                ORDER BY RecordTime Desc LIMIT 1
					                                                ), @AlarmTime)
		                                                );";
                            }
                            // Same as the scanning-state query but on AntivirusUpdateStatus,
                            // guarded by its own alarm number.
                            if (alarmItem == Item.AntivirusOutofDateWarning)
                            {
                                sql = @"SELECT COUNT(DISTINCT ComputerAddress) AS AlarmCount
	                                                ,Count(AntivirusUpdateStatus = 'False') AS AlarmValue
	                                                ,MIN(RecordDateTime) AlarmStartTime
	                                                ,MAX(RecordDateTime) AlarmEndTime
                                                FROM [HardwareInfo]
                                                WHERE AntivirusUpdateStatus = 'False'
	                                                AND DeviceID = @DeviceID
	                                                AND RecordDateTime >= @RecordTime
	                                                AND @AlarmTime >= (
		                                                SELECT IFNULL((
					                                                SELECT RecordTime
					                                                FROM AlarmRecords
					                                                WHERE AlarmNo = 28
						                                                AND DeviceNo = 10
						                                                AND DeviceID = @DeviceID
					                                                ORDER BY RecordTime Desc LIMIT 1
					                                                ), @AlarmTime)
		                                                );";
                            }

                            // Removal is detected by comparing the two newest HardwareInfo
                            // captions rather than by aggregating. Each caption is a '|'-separated
                            // list.
                            if (alarmItem == Item.RemovedWarning)
                            {
                                // The rows come back newest first, and the code below reads index
                                // 0 as the newer snapshot and index 1 as the older one.
                                sql = @"SELECT HddCaption as AlarmName,RecordDateTime FROM [HardwareInfo] TT
                                                WHERE TT.DeviceID = @DeviceID AND TT.RecordDateTime>=@RecordTime
                                                AND @AlarmTime>=(SELECT IFNULL((SELECT RecordTime FROM AlarmRecords WHERE AlarmNo=14 AND DeviceNo=10 AND DeviceID = @DeviceID ORDER BY RecordTime Desc LIMIT 1), @AlarmTime))
                                                ORDER BY RecordDateTime DESC
                                                LIMIT 2;";

                                // Read as dynamic so that AlarmName and RecordDateTime can be used
                                // directly.
                                var listData = conn.Query<dynamic>(sql, setting).ToList();

                                // Fewer than two snapshots in the window means there is nothing to
                                // compare, so AlarmCount stays 0.
                                if (listData.Count() == 2)
                                {
                                    listData.OrderByDescending(x => x.RecordDateTime);
                                    // The entry count of each snapshot is its number of '|'
                                    // pieces. For example, "A|B|C" gives 3.
                                    int firstCount = listData[0].AlarmName.Split('|').Length;
                                    int secondCount = listData[1].AlarmName.Split('|').Length;
                                    // A positive difference means entries have disappeared since
                                    // the older snapshot. For example, from "A|B|C" to "A" the
                                    // difference is 2, which alarms only when AlarmLimit is below
                                    // 2.
                                    int totalCountCompare = secondCount - firstCount;
                                    if (firstCount < secondCount && totalCountCompare > setting.AlarmLimit)
                                    {
                                        // The result is a single alarm whose value is the number
                                        // of missing entries and whose span runs from the older to
                                        // the newer snapshot.
                                        dataOutput.AlarmCount = 1;
                                        dataOutput.AlarmValue = totalCountCompare;
                                        dataOutput.AlarmEndTime = listData[0].RecordDateTime;
                                        dataOutput.AlarmStartTime = listData[1].RecordDateTime;
                                        // Runs the same query again, this time mapped to Output,
                                        // so the captions can be read as AlarmName strings.
                                        var listRemovedData = conn.Query<Output>(sql, setting).ToList();
                                        listRemovedData.OrderByDescending(x => x.AlarmName);

                                        if (listRemovedData != null && listRemovedData.Count > 0)
                                        {
                                            // Sized by AlarmCount, which is 1 here, so only slot 0
                                            // is filled, since i stays 0.
                                            dataOutput.AlarmDetail = new Detail[dataOutput.AlarmCount];
                                            Detail detail = new Detail();
                                            int i = 0;
                                            // Starts from the older caption and removes the
                                            // entries still present in the newer one, leaving the
                                            // names that vanished.
                                            string tmpStr = listRemovedData[1].AlarmName;
                                            if (listRemovedData[0].AlarmName.Contains("|"))
                                            {
                                                // When the newer caption has several entries, each
                                                // is erased from the older text in turn, and the
                                                // leftover separators become commas.
                                                string[] removedFirstName = listRemovedData[0].AlarmName.Split('|');
                                                foreach (string str in removedFirstName)
                                                {
                                                    string result = tmpStr.Replace(str, "");
                                                    tmpStr = result.Replace('|', ',');
                                                    char[] charsToTrim = { ',', ' ' };
                                                    tmpStr = tmpStr.Replace(", ,", ",");
                                                    string name = tmpStr.Trim(charsToTrim);
                                                    detail.Name = name;
                                                    dataOutput.AlarmDetail[i] = detail;
                                                }
                                            }
                                            else
                                            {
                                                // When the newer caption is a single entry, it is
                                                // removed once. For example, removing "A" from
                                                // "A|B|C" leaves "|B|C", which becomes ",B,C" and
                                                // trims to "B,C".
                                                string result = tmpStr.Replace(listRemovedData[0].AlarmName, "");
                                                tmpStr = result.Replace('|', ',');
                                                tmpStr = tmpStr.Replace(",  ,", ",");
                                                char[] charsToTrim = { ',', ' ' };
                                                string name = tmpStr.Trim(charsToTrim);
                                                detail.Name = name;
                                                dataOutput.AlarmDetail[i] = detail;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Disk usage and security are read as row lists rather than a
                                // single aggregate row, so that AlarmDetail can carry a name.
                                if (alarmItem == Item.HddUsageWarning || alarmItem == Item.SecurityWarning)
                                {
                                    // 磁碟清單  for Response.AlarmDetail
                                    if (alarmItem == Item.SecurityWarning)
                                    {
                                        // For security, the event window is moved to end at the
                                        // current time instead of at the last alarm time.
                                        setting.AlarmTime = DateTime.Now;
                                    }

                                    var responseValue = conn.Query<Output>(sql, setting).ToList();

                                    if (responseValue != null && responseValue.Count > 0)
                                    {
                                        // For disk usage, the count is the number of disks over
                                        // the limit. For example, two disks give AlarmCount 2, and
                                        // AlarmValue is the mean of their two averages.
                                        dataOutput.AlarmCount = responseValue.Count;
                                        // Security keeps the cycle-to-unit ratio computed by the
                                        // query, not the row count.
                                        if (alarmItem == Item.SecurityWarning) dataOutput.AlarmCount = responseValue[0].AlarmCount;
                                        dataOutput.AlarmValue = responseValue.Average(x => x.AlarmValue);
                                        dataOutput.AlarmEndTime = responseValue[0].AlarmEndTime;
                                        dataOutput.AlarmStartTime = responseValue[0].AlarmStartTime;
                                        // Only the first returned row becomes a detail, so with
                                        // several disks just one disk name is reported.
                                        dataOutput.AlarmDetail = new Detail[1];

                                        var detail = new Detail();
                                        detail.AlarmValue = responseValue[0].AlarmValue;
                                        detail.Name = responseValue[0].AlarmName;
                                        dataOutput.AlarmDetail[0] = detail;
                                    }
                                }
                                else
                                {
                                    // An aggregate without GROUP BY returns one row even when
                                    // nothing matches, with a count of 0, so this normally
                                    // replaces dataOutput with that row.
                                    dataOutput = conn.Query<Output>(sql, setting).FirstOrDefault();
                                }

                                // A second limit check for security, which clears the alarm when
                                // the event matches fall below AlarmLimit.
                                if (alarmItem == Item.SecurityWarning && dataOutput.AlarmValue < setting.AlarmLimit)
                                {
                                    dataOutput.AlarmCount = 0;
                                }
                            }

                            if (dataOutput.AlarmCount > 0)
                            {
                                // Picks the highest threshold that the value reaches. With
                                // thresholds 80 and 90, a value of 85 picks 80 and a value of 95
                                // picks 90.
                                var alarmCondition = setting.Conditions
                                                          .Where(x => (double)dataOutput.AlarmValue >= x.AbnormalValue)
                                                          .OrderByDescending(x => x.AbnormalValue)
                                                          .FirstOrDefault();

                                // When no threshold is reached, the lowest one is used. With the
                                // same thresholds, a value of 70 gets 80. Conditions must hold at
                                // least one entry here, since the chosen condition is read
                                // directly.
                                if (alarmCondition == null)
                                    alarmCondition = setting.Conditions
                                                          .OrderBy(x => x.AbnormalValue)
                                                          .FirstOrDefault();

                                // AlarmLimit on the output is replaced by the chosen threshold,
                                // not the setting's AlarmLimit.
                                dataOutput.AlarmLevel = alarmCondition.WarningLevel;
                                dataOutput.AlarmLimit = (decimal)alarmCondition.AbnormalValue;
                            }

                            // 檢查 件數是否異常, 為了解決斷線後恢復 Windows Info 會重覆告警的問題
                            TimeSpan alarmDiffSpan = new TimeSpan(DateTime.Now.Ticks - dataOutput.AlarmEndTime.Ticks);
                            // TotalMinutes covers the whole span. So an end time 1 hour 5 minutes
                            // old reads as 65 and fails this check for shorter cycles.
                            if (alarmDiffSpan.TotalMinutes <= setting.AlarmCycle && dataOutput.AlarmCount > 0)
                            {
                                //檢查 告警起迄是否在同一分鐘
                                var fromStartToEndDiffSpan = new TimeSpan(DateTime.Now.Ticks - dataOutput.AlarmStartTime.Ticks);
                                int timeSpanMinutes = setting.AlarmUnit;
                                if (fromStartToEndDiffSpan.Seconds < 59 && fromStartToEndDiffSpan.Minutes <= timeSpanMinutes) timeSpanMinutes = 0;

                                //Windows info 件數 > 0 時才告警
                                if (alarmItem != Item.RemovedWarning)
                                {
                                    // Confirms that the device kept reporting after the alarm
                                    // began, by counting rows between one and three units after
                                    // AlarmStartTime. With AlarmUnit 5 and a start at 10:00, that
                                    // is 10:05 through 10:15. The bounds are passed as formatted
                                    // strings, so the comparison follows the text stored in the
                                    // table.
                                    sql = "SELECT COUNT(*) FROM WindowsInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                    if (alarmItem == Item.SecurityWarning)
                                    {
                                        // Security checks continuity against login events instead
                                        // of WindowsInfo rows.
                                        sql = "SELECT COUNT(*) FROM WindowsEvent WHERE DeviceID = @DeviceID AND EventTarget = 'Security_WindowsLogin' AND EventDateTime >= @S1 AND EventDateTime <= @S2;";
                                    }
                                    if (alarmItem == Item.BackupFailureWarning)
                                    {
                                        // Backup failure counts the whole WindowsServerInfo table,
                                        // so any stored row lets the alarm stand.
                                        sql = @"SELECT COUNT(*) FROM WindowsServerInfo;";
                                    }
                                }
                                else
                                {
                                    // Removal checks continuity against HardwareInfo, the table
                                    // its snapshots come from.
                                    sql = "SELECT COUNT(*) FROM HardwareInfo WHERE DeviceID = @DeviceID AND RecordDateTime >= @S1 AND RecordDateTime <= @S2;";
                                }

                                var count = conn.Query<int>(sql, new
                                {
                                    DeviceID = setting.DeviceID,
                                    S1 = (dataOutput.AlarmStartTime.AddMinutes(setting.AlarmUnit)).ToString("yyyy-MM-dd HH:mm:ss"),
                                    S2 = (dataOutput.AlarmStartTime.AddMinutes(setting.AlarmUnit * 3)).ToString("yyyy-MM-dd HH:mm:ss"),
                                }).FirstOrDefault();

                                // 開始時間 != 最近時間
                                if (dataOutput.AlarmStartTime != dataOutput.AlarmEndTime)
                                {
                                    // A span with later rows is kept. A span with none is treated
                                    // as a gap in reporting, and the alarm is cleared.
                                    if (count > 0)
                                    {
                                        // Minutes below is the minutes component of this span, not
                                        // its total length.
                                        TimeSpan diffSpan = new TimeSpan(dataOutput.AlarmEndTime.Ticks - dataOutput.AlarmStartTime.Ticks);

                                        // 最近時間 - 開始時間 < 告警週期
                                        if (diffSpan.Minutes < setting.AlarmCycle && alarmItem != Item.SecurityWarning)
                                            dataOutput.AlarmStartTime = setting.RecordTime;
                                    }
                                    else
                                    {
                                        // No rows followed the start, so the alarm is dropped.
                                        // When start and end are equal, this test is skipped and
                                        // the alarm stands.
                                        dataOutput.AlarmCount = 0;
                                    }
                                }
                            }
                            else
                            {
                                // The end time is more than one cycle old, or no alarm was found,
                                // so nothing fires.
                                dataOutput.AlarmCount = 0;
                            }
                        }

                        conn.Close();
                    }
                    catch (Exception ex)
                    {
                        // The exception propagates to the caller after the using block has
                        // disposed the connection.
                        throw ex;
                    }
                }
            }

            // Returned as is, including the all-default Output produced when the throttle or
            // startup checks skip the queries.
            return dataOutput;
        }
    }
}
