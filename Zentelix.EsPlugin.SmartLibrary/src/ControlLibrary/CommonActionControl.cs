/*
 * Checks monitored devices against alarm conditions and sends each alarm found as a webhook
 * message and an email. It also loads the XML settings and license files, picks notification text
 * templates, encrypts and decrypts strings with AES, finds the local IPv4 address, makes HTTP
 * calls, and reads SNMP CPU, traffic and storage figures. AlarmConfirm loads devices through
 * DbActionControl and asks it for each device's alarm statistics. For each device that meets the
 * threshold, it fills a template from GetResourceString and hands the text to
 * NetService.SendMessage and NetService.SendMail. Both senders reload their settings from
 * DbActionControl on every call. AlarmConfirm also writes the current device's ID and IP into the
 * caller's setting object before each query, so that object is shared state.
 */
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ResourceLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    public class CommonActionControl
    {
        /// <summary>
        /// 共用重試方法
        /// </summary>
        /// <param name="action">委派event</param>
        /// <param name="sleepPeriod">每次重試的間隔時間</param>
        /// <param name="tryCount">整個重試的次數</param>
        public void DoWithRetry(Action action, TimeSpan sleepPeriod, int tryCount = 3)
        {
            // tryCount must be at least 1. Zero or a negative count is rejected before the action
            // is ever run.
            if (tryCount <= 0)
                throw new ArgumentOutOfRangeException("tryCount");

            // The loop ends only through the break after a successful call or through the rethrow.
            // With tryCount 3 and an action that always fails, the action runs three times with
            // two sleeps between runs, and the third exception is rethrown with its original
            // stack.
            while (true)
            {
                try
                {
                    action();
                    break; // success!
                }
                catch
                {
                    // The pre-decrement counts the failed attempt before the check, so the last
                    // allowed failure reaches zero here and is rethrown instead of sleeping.
                    if (--tryCount == 0)
                        throw;

                    // This is a blocking sleep on the calling thread, so the caller waits the full
                    // interval between attempts.
                    Thread.Sleep(sleepPeriod);
                }
            }
        }

        /// <summary>
        /// Fills every slot with a new instance from the parameterless constructor, so
        /// reference-type elements are never left null. A length of 0 gives an empty array, and a
        /// negative length throws when the array is created.
        /// </summary>
        public static T[] InitializeArray<T>(int length) where T : new()
        {
            T[] array = new T[length];
            for (int i = 0; i < length; ++i)
            {
                array[i] = new T();
            }

            return array;
        }

        #region "事件提醒"
        /// <summary>
        /// 確認是否達到警示條件
        /// </summary>
        /// <param name="deviceItem">設備項目</param>
        /// <param name="alarmItem">警示項目</param>
        /// <param name="setting">警示條件</param>
        public List<AlarmInfoClass.Record> AlarmConfirm(DeviceInfoClass.Item deviceItem, AlarmInfoClass.Item alarmItem, AlarmInfoClass.Cloud.Setting setting)
        {
            // Collects one record per device that meets the condition. It is returned empty when
            // no device qualifies.
            List<AlarmInfoClass.Record> alarmInfo = new List<AlarmInfoClass.Record>();
            DbActionControl dc = new DbActionControl();
            try
            {
                var devices = dc.LoadDevices(deviceItem);
                // When no devices are registered under this item, the check falls back to the
                // Windows device list. The lines below do the same for several other items, so
                // they are evaluated against Windows hosts.
                if (deviceItem == DeviceInfoClass.Item.Acronis && devices.Count == 0) devices = dc.LoadDevices(DeviceInfoClass.Item.Windows);
                if (deviceItem == DeviceInfoClass.Item.Cobian && devices.Count == 0) devices = dc.LoadDevices(DeviceInfoClass.Item.Windows);
                if (deviceItem == DeviceInfoClass.Item.SyncBack && devices.Count == 0) devices = dc.LoadDevices(DeviceInfoClass.Item.Windows);
                if (deviceItem == DeviceInfoClass.Item.Veritas && devices.Count == 0) devices = dc.LoadDevices(DeviceInfoClass.Item.Windows);
                if (deviceItem == DeviceInfoClass.Item.Nakivo && devices.Count == 0) devices = dc.LoadDevices(DeviceInfoClass.Item.Windows);
                if ((deviceItem == DeviceInfoClass.Item.SynologyDataReplicator || deviceItem == DeviceInfoClass.Item.SynologyCloudDrive || deviceItem == DeviceInfoClass.Item.SynologyCloudBackup || deviceItem == DeviceInfoClass.Item.Duplicati) && devices.Count == 0) devices = dc.LoadDevices(DeviceInfoClass.Item.Windows);

                // This branch is reached only for the Windows item itself, since fallback items
                // never equal Windows. It reloads the Windows list and keeps only entries whose IP
                // is loopback or the address GetLocalIP reports.
                if (devices.Count == 0 && deviceItem == DeviceInfoClass.Item.Windows)
                {
                    /*--單機模式使用127.0.0.1或網卡IP--*/
                    string netIp = NetService.GetLocalIP();
                    devices = dc.LoadDevices(DeviceInfoClass.Item.Windows).Where(x => x.Ip == "127.0.0.1" || x.Ip == netIp).ToList();

                    // If nothing matched and the server roles do not include "SnmpProxy", a record
                    // describing the local machine is built so that a standalone install still
                    // gets checked.
                    if (devices.Count == 0 && !setting.ServerRoles.Contains("SnmpProxy"))
                    {
                        var localDevice = new Windows.WorkingInfoControl().LocalDevice();
                        devices.Add(localDevice);
                        // Requires the last ServerRoles entry to be a GUID string. An empty list
                        // or a non-GUID value throws here, outside the per-device catch, so the
                        // exception leaves AlarmConfirm through the outer rethrow.
                        devices[0].ID = Guid.Parse(setting.ServerRoles[setting.ServerRoles.Count - 1]);
                    }
                }

                // Each device is handled in its own try block. A failure is logged and the loop
                // moves on to the next device, so one bad device does not stop the others.
                foreach (var row in devices)
                {
                    try
                    {
                        // These writes go to the caller's setting object, which SelectData reads.
                        // After the method returns, setting still holds the last device's ID and
                        // IP.
                        setting.DeviceID = row.ID;
                        setting.DeviceIP = row.Ip;

                        /*--Outlook版本差異調整警示門檻--*/
                        if (!string.IsNullOrEmpty(row.isAuth) && row.isAuth == "1")
                        {
                            if (deviceItem == DeviceInfoClass.Item.Outlook && alarmItem == AlarmInfoClass.Item.FileSizeWarning)
                            {
                                // The limit on the shared setting is overwritten here, so it also
                                // applies to later devices and later calls. After the fixed prefix
                                // is removed and leading spaces are trimmed, the first two
                                // characters must parse as a number. A remainder of "16.0.4" gives
                                // 16 and a limit of 43. A remainder of "9.0" gives "9.", which
                                // throws FormatException, and a remainder shorter than two
                                // characters throws ArgumentOutOfRangeException; both are logged
                                // by the per-device catch.
                                setting.AlarmLimit = 18;
                                if (!string.IsNullOrEmpty(row.Model))
                                {
                                    var version = Convert.ToInt32(row.Model.Replace("Microsoft Outlook ", "").TrimStart().Substring(0, 2));
                                    if (version >= 14) /* Microsoft Outlook 2010 = 51GB */
                                        setting.AlarmLimit = 43;
                                }
                            }

                            // Returns the aggregated alarm statistics for this device over the
                            // window described by setting, including the sample count, level,
                            // detail entries and start and end times.
                            var alarm = dc.SelectData(deviceItem, alarmItem, setting);
                            // A zero value is replaced by the configured limit, so the
                            // notification shows the threshold rather than 0.
                            if (alarm.AlarmValue == 0) alarm.AlarmValue = setting.AlarmLimit;
                            // Fires when at least 80% of the expected samples in the cycle were
                            // over the limit. For example, AlarmCycle 60 and AlarmUnit 5 give 12
                            // samples; 12 × 0.8 = 9.6, floored to 9, so 9 or more hits trigger.
                            // The AlarmCount > 0 test stops a floor of 0 from firing with no hits
                            // at all.
                            if (alarm.AlarmCount > 0 && alarm.AlarmCount >= Math.Floor((setting.AlarmCycle / setting.AlarmUnit) * 0.8))
                            {
                                AlarmInfoClass.Record record = new AlarmInfoClass.Record();
                                record.AlarmNo = (int)alarmItem;
                                record.AlarmValue = alarm.AlarmValue;
                                record.warningLevel = (int)alarm.AlarmLevel;
                                /* 因device_syslog_info內的model都已經被重整過 無法取得原本的值 因此warningLevel無作用*/
                                if (alarmItem == AlarmInfoClass.Item.HealthStatusWarning && deviceItem != DeviceInfoClass.Item.Switch || alarmItem == AlarmInfoClass.Item.SmartWarning) record.AlarmValue = alarm.AlarmCount;
                                /* HealthStatusWarning 計算 Detail 數量 */
                                if ((alarmItem == AlarmInfoClass.Item.HealthStatusWarning || alarmItem == AlarmInfoClass.Item.HealthStorageWarning) && deviceItem == DeviceInfoClass.Item.iDRAC) record.AlarmValue = alarm.AlarmDetail.Length;
                                // AlarmValue may have been replaced just above. Because && binds
                                // tighter than ||, health-status alarms on devices other than
                                // Switch, and every SMART alarm, report the hit count.
                                // Health-status and health-storage alarms on the iDRAC item report
                                // the number of detail entries, which requires AlarmDetail to be
                                // non-null there.
                                record.AlarmDetail = alarm.AlarmDetail;
                                record.DeviceID = row.ID;
                                record.DeviceNo = (int)deviceItem;
                                record.DeviceItem = deviceItem.ToString();
                                record.DeviceIP = row.Ip;
                                record.StartTime = alarm.AlarmStartTime;
                                record.EndTime = alarm.AlarmEndTime;
                                // The record is added before any notification is sent. A mail
                                // failure later in this block still leaves the record in the
                                // result, and the exception is logged by the per-device catch.
                                alarmInfo.Add(record);

                                // The message's value slot carries the threshold (AlarmLimit),
                                // while the measured figure goes in as the rounded
                                // record.AlarmValue.
                                var value = alarm.AlarmLimit;
                                var ip = row.Ip;

                                /* 訊息內容增加Detail */
                                var detail = string.Empty;
                                // Joins non-empty detail names, each followed by ";". Names "C:"
                                // and "D:" give "C:;D:;", and a null or empty array leaves the
                                // string empty.
                                if (alarm.AlarmDetail != null && alarm.AlarmDetail.Length > 0) foreach (var item in alarm.AlarmDetail)
                                    {
                                        if (item != null && !string.IsNullOrEmpty(item.Name)) detail = detail + item.Name + ";";
                                    }

                                /* Windows硬碟使用率Slack與Mail顯示%上傳差異 */
                                if (alarmItem == AlarmInfoClass.Item.HddUsageWarning) value = 100 - value; /* 原本為使用率 */
                                // For HddUsageWarning the line above reports the free-space margin
                                // instead of the usage limit, so 90 becomes 10. For file-size
                                // alarms on this device item, the ip slot shows Placement instead,
                                // with each backslash replaced by the full-width "＼".
                                if (alarmItem == AlarmInfoClass.Item.FileSizeWarning && deviceItem == DeviceInfoClass.Item.Outlook) ip = row.Placement.Replace("\\", "＼");

                                // The format slots are {0} cycle, {1} threshold, {2} ip, {3}
                                // measured value, {4} device item, {5} name, {6} placement and {7}
                                // detail; each template uses whichever slots it needs. The device
                                // item name is passed as the target so that device-specific
                                // template variants are chosen. An item without a template yields
                                // an empty webhook text, while SendMail skips an empty subject or
                                // body.
                                NetService.SendMessage(string.Format(GetResourceString(alarmItem, ResourceContent.AppContent, deviceItem.ToString()), setting.AlarmCycle, value, ip, Math.Round(record.AlarmValue, 2), deviceItem, row.Name, row.Placement, detail));
                                NetService.SendMail(GetResourceString(alarmItem, ResourceContent.MailTitle, deviceItem.ToString()), string.Format(GetResourceString(alarmItem, ResourceContent.MailContent, deviceItem.ToString()), setting.AlarmCycle, value, ip, Math.Round(record.AlarmValue, 2), deviceItem, row.Name, row.Placement, detail));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the error and continues with the next device instead of failing the
                        // whole check.
                        dc.ExceptionLog(ex);
                    }
                }
            }
            catch (Exception)
            {
                // The rethrow keeps the original stack, so failures while loading devices reach
                // the caller unchanged.
                throw;
            }

            return alarmInfo;
        }

        /// <summary>
        /// 載入雲端警示條件設定
        /// </summary>
        /// <param name="xmlFile">設定檔路徑</param>
        public static string LoadCloudSetting(string xmlFile = "")
        {
            string xmlContent = string.Empty;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the document does not fetch external DTDs or entities while
                // loading.
                xmlDoc.XmlResolver = null;

                // The default path is the config folder beside the application's base directory,
                // found by going up one level.
                if (string.IsNullOrEmpty(xmlFile))
                    xmlFile = AppDomain.CurrentDomain.BaseDirectory + @"..\config\mergedPluginDefinition.list";
                // The fallback applies whether the path was passed in or defaulted. Any missing
                // file is replaced by the unmerged definition list.
                if (!File.Exists(xmlFile))
                    xmlFile = AppDomain.CurrentDomain.BaseDirectory + @"..\config\pluginDefinition.list";

                xmlDoc.Load(xmlFile);
                // Returns the whole document re-serialised as a string. Callers such as
                // LoadCloudWarningCondition parse it again.
                xmlContent = xmlDoc.InnerXml;
            }
            catch (Exception ex)
            {
                // Load failures, such as a missing fallback file or malformed XML, are passed on
                // to the caller.
                throw ex;
            }
            return xmlContent;
        }

        /// <summary>
        /// 巡檢授權檢核
        /// </summary>
        /// <param name="xmlFile">授權檔路徑</param>
        public static string LoadCloudLicense(string xmlFile = "")
        {
            string xmlContent = string.Empty;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;

                // Unlike LoadCloudSetting there is no fallback file. A missing license file makes
                // Load throw, and that exception is rethrown.
                if (string.IsNullOrEmpty(xmlFile))
                    xmlFile = AppDomain.CurrentDomain.BaseDirectory + @"..\config\eSLicense.xml";

                xmlDoc.Load(xmlFile);
                xmlContent = xmlDoc.InnerXml;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return xmlContent;
        }

        /// <summary>
        /// 讀取即時警示頻率 異常門檻
        /// </summary>
        /// <param name="xmlContent">設定檔</param>
        /// <param name="warningInterval">即時警示頻率</param>
        /// <param name="abnormalValue">異常門檻</param>
        public static void LoadCloudWarningCondition(string xmlContent, ref string warningInterval, ref string abnormalValue)
        {
            // Null or empty content leaves both ref arguments unchanged, so the caller's initial
            // values act as defaults.
            if (!string.IsNullOrEmpty(xmlContent))
            {
                // Turns escaped angle brackets back into markup so that XML stored as escaped text
                // can be parsed. TrimStart is needed because XDocument.Parse rejects whitespace
                // before an XML declaration.
                var xdoc = XDocument.Parse(xmlContent.TrimStart().Replace("&lt;", "<").Replace("&gt;", ">"));
                // The root element must be warningOption. Conditions are ordered by abnormalValue
                // as text, not as numbers, so "10" sorts before "9" and the first condition taken
                // is the smallest by string order. A condition missing either child element throws
                // NullReferenceException.
                var setting = (
                    from el in xdoc.Elements("warningOption").Elements("warningConditions").Elements("warningCondition")
                    orderby el.Element("abnormalValue").Value
                    select new
                    {
                        warningInterval = el.Element("warningInterval").Value,
                        abnormalValue = el.Element("abnormalValue").Value
                    }
                ).FirstOrDefault();

                // When no warningCondition element exists, FirstOrDefault yields null and this
                // line throws NullReferenceException.
                warningInterval = setting.warningInterval;
                abnormalValue = setting.abnormalValue;
            }
        }

        /// <summary>
        /// 取得警示描述
        /// </summary>
        /// <param name="item">警示類型</param>
        /// <param name="rc">資源類型</param>
        public static string GetResourceString(AlarmInfoClass.Item item, ResourceContent rc, string target = "")
        {
            // Each block below is an independent if, and the last matching assignment wins, so
            // target-specific variants override the generic text set just before them. An item
            // with no block returns an empty string.
            string resourceString = string.Empty;

            if (item == AlarmInfoClass.Item.CpuUsageWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Cpu;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Cpu;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Cpu;
            }

            if (item == AlarmInfoClass.Item.RamUsageWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Ram;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Ram;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Ram;
            }

            if (item == AlarmInfoClass.Item.HddUsageWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Hdd;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Hdd;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Hdd;

                /* 20-01-02 Windows通用HDD */
                if (target == "Windows")
                {
                    // Only the app and mail bodies have Windows variants. A MailTitle request with
                    // target "Windows" keeps the generic HDD title.
                    if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_WindowsHdd;
                    if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_WindowsHdd;
                }
            }

            if (item == AlarmInfoClass.Item.FlowUsageWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Flow;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Flow;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Flow;
            }

            if (item == AlarmInfoClass.Item.FlowSentWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Upload;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Upload;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Upload;
            }

            if (item == AlarmInfoClass.Item.FlowReceivedWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Download;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Download;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Download;
            }

            if (item == AlarmInfoClass.Item.BackupFailureWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Backup;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Backup;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Backup;
            }

            if (item == AlarmInfoClass.Item.FileSizeWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Outlook;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Outlook;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Outlook;
            }

            if (item == AlarmInfoClass.Item.OutputLoadWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Output;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Output;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Output;
            }

            if (item == AlarmInfoClass.Item.TemperatureWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Temperature;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Temperature;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Temperature;
            }

            if (item == AlarmInfoClass.Item.CapacityWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Capacity;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Capacity;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Capacity;
            }

            if (item == AlarmInfoClass.Item.HealthStatusWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Status;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Status;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Status;
                /* Switch狀態警示 */
                if (rc == ResourceContent.AppContent && target == "Switch") resourceString = WarnMessage.AppContent_Disconnected;
                // The Switch variants replace the generic status text for all three kinds. The
                // comparison is case-sensitive, so "switch" gets the generic text.
                if (rc == ResourceContent.MailContent && target == "Switch") resourceString = WarnMessage.MailContent_Disconnected;
                if (rc == ResourceContent.MailTitle && target == "Switch") resourceString = WarnMessage.MailTitle_Disconnected;
            }

            if (item == AlarmInfoClass.Item.SmartWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_HddSmart;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_HddSmart;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_HddSmart;
            }

            if (item == AlarmInfoClass.Item.RemovedWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_HddRemoved;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_HddRemoved;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_HddRemoved;
            }

            /* 增加安全性警示 */
            if (item == AlarmInfoClass.Item.SecurityWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_EventWindowsSecurity;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_EventWindowsSecurity;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_EventWindowsSecurity;
                // ToUpper makes the match case-insensitive, so "mssql" also selects the database
                // variants. A null target would throw here; the default is an empty string.
                if (rc == ResourceContent.AppContent && target.ToUpper() == "MSSQL") resourceString = WarnMessage.AppContent_EventMsSqlSecurity;
                if (rc == ResourceContent.MailContent && target.ToUpper() == "MSSQL") resourceString = WarnMessage.MailContent_EventMsSqlSecurity;
                if (rc == ResourceContent.MailTitle && target.ToUpper() == "MSSQL") resourceString = WarnMessage.MailTitle_EventMsSqlSecurity;
            }

            /* 服務授權期限警示 */
            if (item == AlarmInfoClass.Item.ContractExpiredWarning)
            {
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Expiration;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Expiration;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Expiration;
            }

            /* 增加健康狀態警示 */
            if (item >= AlarmInfoClass.Item.HealthAMSWarning && item <= AlarmInfoClass.Item.HealthTemperaturesWarning)
            {
                // The range test depends on the enum's numeric order: every item whose value lies
                // between the two bounds uses the health template. A value in that range that has
                // no Replace line below keeps the literal ##HealthItem## marker.
                if (rc == ResourceContent.AppContent) resourceString = WarnMessage.AppContent_Health;
                if (rc == ResourceContent.MailContent) resourceString = WarnMessage.MailContent_Health;
                if (rc == ResourceContent.MailTitle) resourceString = WarnMessage.MailTitle_Health;
                // The marker is replaced for whichever text was picked, title or body, since these
                // lines do not check rc.
                if (item == AlarmInfoClass.Item.HealthAMSWarning) resourceString = resourceString.Replace("##HealthItem##", "AMS");
                if (item == AlarmInfoClass.Item.HealthBiosHardwareWarning) resourceString = resourceString.Replace("##HealthItem##", "Bios or Hardware");
                if (item == AlarmInfoClass.Item.HealthMemoryWarning) resourceString = resourceString.Replace("##HealthItem##", "Memory");
                if (item == AlarmInfoClass.Item.HealthFansWarning) resourceString = resourceString.Replace("##HealthItem##", "Fans");
                if (item == AlarmInfoClass.Item.HealthNetworkWarning) resourceString = resourceString.Replace("##HealthItem##", "Network");
                if (item == AlarmInfoClass.Item.HealthPowerWarning) resourceString = resourceString.Replace("##HealthItem##", "Power");
                if (item == AlarmInfoClass.Item.HealthProcessorsWarning) resourceString = resourceString.Replace("##HealthItem##", "Processors");
                if (item == AlarmInfoClass.Item.HealthBatteryWarning) resourceString = resourceString.Replace("##HealthItem##", "Battery");
                if (item == AlarmInfoClass.Item.HealthStorageWarning) resourceString = resourceString.Replace("##HealthItem##", "Storage");
                if (item == AlarmInfoClass.Item.HealthTemperaturesWarning) resourceString = resourceString.Replace("##HealthItem##", "Temperatures");
            }

            return resourceString;
        }

        /// <summary>
        /// Chooses which of the three texts an item supplies: the webhook message, the mail body or
        /// the mail subject.
        /// </summary>
        public enum ResourceContent { AppContent = 0, MailContent = 1, MailTitle = 2 }
        #endregion

        #region "加解密"
        /// <summary>
        /// Key and IV are both derived only from CryptoKey. The key is its SHA-256 hash, 32 bytes
        /// for AES-256, and the IV is its MD5 hash, 16 bytes, one AES block. Changing CryptoKey
        /// makes every existing ciphertext undecryptable, and equal plaintexts always give equal
        /// ciphertexts.
        /// </summary>
        public static class StringEncrypt
        {
            /*--https://stackoverflow.com/questions/64939514/uwp-c-sharp-encrypt-string-to-xml-and-make-it-relatively-secure--*/
            private static string CryptoKey = "<CRYPTO_KEY_PLACEHOLDER>";
            /// <summary>
            /// Uses the provider's default CBC mode with PKCS7 padding. "abc" pads to one 16-byte
            /// block and becomes 24 Base64 characters; exactly 16 bytes pads to two blocks, 32
            /// bytes, and 44 characters.
            /// </summary>
            public static string aesEncryptBase64(string SourceStr)
            {
                string byKey = "";
                try
                {
                    AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
                    MD5CryptoServiceProvider md5s = new MD5CryptoServiceProvider();
                    SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                    byte[] keyVal = sha256.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey));
                    byte[] IV = md5s.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey));
                    aesProvider.Key = keyVal;
                    aesProvider.IV = IV;
                    byte[] sourceByte = Encoding.UTF8.GetBytes(SourceStr);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, aesProvider.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(sourceByte, 0, sourceByte.Length);
                            // FlushFinalBlock writes the last padded block into the MemoryStream.
                            // Reading ms before this call would miss the final block.
                            cs.FlushFinalBlock();
                            byKey = Convert.ToBase64String(ms.ToArray());
                        }
                    }
                }
                catch (Exception e) { throw e; }
                return byKey;
            }

            /// <summary>
            /// Accepts only Base64 text produced by aesEncryptBase64 with the same CryptoKey, and
            /// returns the UTF-8 string it was made from.
            /// </summary>
            public static string aesDecryptBase64(string SourceStr)
            {
                string byKey = "";
                try
                {
                    AesCryptoServiceProvider aesProvider = new AesCryptoServiceProvider();
                    MD5CryptoServiceProvider md5s = new MD5CryptoServiceProvider();
                    SHA256CryptoServiceProvider sha256 = new SHA256CryptoServiceProvider();
                    byte[] keyVal = sha256.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey));
                    byte[] IV = md5s.ComputeHash(Encoding.UTF8.GetBytes(CryptoKey));
                    aesProvider.Key = keyVal;
                    aesProvider.IV = IV;
                    // Input that is not Base64 throws FormatException here. Corrupt or foreign
                    // ciphertext typically fails the padding check in FlushFinalBlock with a
                    // CryptographicException, which is rethrown.
                    byte[] sourceByte = Convert.FromBase64String(SourceStr);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (CryptoStream cs = new CryptoStream(ms, aesProvider.CreateDecryptor(), CryptoStreamMode.Write))
                        {
                            cs.Write(sourceByte, 0, sourceByte.Length);
                            cs.FlushFinalBlock();
                            byKey = Encoding.UTF8.GetString(ms.ToArray());
                        }
                    }
                }
                catch (Exception e) { throw e; }
                return byKey;
            }
        }
        #endregion

        #region "網路服務"
        public class NetService
        {
            #region "Email"
            /// <summary>
            /// 發送Email通知
            /// </summary>
            /// <param name="MailSubject">郵件主旨</param>
            /// <param name="MailBody">郵件內容</param>
            public static void SendMail(string MailSubject, string MailBody)
            {
                // SMTP settings are read from the database on every call, so configuration changes
                // take effect on the next mail without a restart.
                NetServiceClass.Smtp _Smtp = SendMailInit();
                // If host, recipient or sender is missing, or the subject or body is empty, the
                // method returns without sending and without an error.
                if (!string.IsNullOrEmpty(_Smtp.Host) && !string.IsNullOrEmpty(_Smtp.MailTo) && !string.IsNullOrEmpty(_Smtp.MailFrom))
                {
                    if (!string.IsNullOrEmpty(MailSubject) && !string.IsNullOrEmpty(MailBody))
                    {
                        MailMessage mailMessage = new MailMessage();
                        mailMessage.From = new MailAddress(_Smtp.MailFrom); // 寄件者
                        mailMessage.To.Add(_Smtp.MailTo); // 收件者(也可以是多個郵件地址)

                        if (!string.IsNullOrEmpty(_Smtp.MailBcc)) mailMessage.Bcc.Add(_Smtp.MailBcc);

                        mailMessage.Subject = MailSubject; // 主旨
                        mailMessage.Body = MailBody; // 內文

                        // The body is sent as HTML, so templates may hold markup, and plain line
                        // breaks in the text are not shown as breaks.
                        mailMessage.IsBodyHtml = true;
                        mailMessage.Priority = MailPriority.Normal; // 優先等級為：一般

                        SmtpClient smtpClient = new SmtpClient(_Smtp.Host, _Smtp.Port); // 指定 SMTP 主機與 Port
                        smtpClient.EnableSsl = _Smtp.EnableSsl;
                        // Credentials are attached only when both account and password are set.
                        // Otherwise the client sends without any.
                        if (!string.IsNullOrEmpty(_Smtp.Account) && !string.IsNullOrEmpty(_Smtp.Pw)) smtpClient.Credentials = new NetworkCredential(_Smtp.Account, _Smtp.Pw); // 使用登入的 Email 帳戶與密碼

                        try
                        {
                            // The send is synchronous and blocks the caller. Any failure is
                            // rethrown, and AlarmConfirm logs it per device.
                            smtpClient.Send(mailMessage);
                            mailMessage.Dispose();
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
            }

            /// <summary>
            /// Builds the SMTP settings from the stored configuration. A non-numeric or empty
            /// SmtpPort makes Int32.Parse throw, and that exception reaches SendMail's caller. SSL
            /// is on only when SmtpSsl is exactly "1".
            /// </summary>
            private static NetServiceClass.Smtp SendMailInit()
            {
                var smtp = new NetServiceClass.Smtp();
                try
                {
                    var dc = new DbActionControl();
                    dc.Settings = dc.LoadSetting();
                    smtp.Host = dc.Settings["SmtpHost"];
                    smtp.Port = Int32.Parse(dc.Settings["SmtpPort"]);
                    smtp.MailFrom = dc.Settings["SmtpMailFrom"];
                    smtp.MailTo = dc.Settings["SmtpMailTo"];
                    smtp.MailBcc = dc.Settings["SmtpMailBcc"];
                    smtp.Account = dc.Settings["SmtpAccount"];
                    smtp.Pw = dc.Settings["SmtpPw"];
                    smtp.EnableSsl = dc.Settings["SmtpSsl"] == "1" ? true : false;
                }
                catch (System.Exception)
                {
                    throw;
                }

                return smtp;
            }
            #endregion

            #region "Slack"
            /// <summary>
            /// 發送slack通知
            /// </summary>
            /// <param name="Message">訊息內容</param>
            public static void SendMessage(string Message)
            {
                // Delivery is best effort: every failure is swallowed, and with no webhook
                // configured nothing is sent. The caller cannot tell whether the message arrived.
                NetServiceClass.Slack _Slack = SendMessageInit();
                try
                {
                    if (!string.IsNullOrEmpty(_Slack.Webhook))
                    {
                        using (var client = new WebClient())
                        {
                            // The proxy is used only when a host and a positive port are both
                            // configured.
                            if (!string.IsNullOrEmpty(_Slack.Host) && _Slack.Port > 0)
                            {
                                var proxy = new WebProxy(_Slack.Host, _Slack.Port);
                                client.Proxy = proxy;
                            }
                            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded; charset=utf-8";
                            // Posts a form field named payload whose value is the message text in
                            // single-quoted JSON-like form. URL-encoding the message keeps & and =
                            // in the text from splitting the form, and the form decoding restores
                            // the original characters. The response body is ignored.
                            var result1 = client.UploadString(_Slack.Webhook, "payload={'text': '" + HttpUtility.UrlEncode(Message) + "'}");
                        }
                    }
                }
                catch (Exception) { }
            }

            private static NetServiceClass.Slack SendMessageInit()
            {
                var slack = new NetServiceClass.Slack();
                try
                {
                    // This sets the allowed protocols for the whole process on every call, so it
                    // also applies to later ServicePointManager-based connections such as those
                    // made by GetResponse.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    var dc = new DbActionControl();
                    dc.Settings = dc.LoadSetting();
                    slack.Webhook = dc.Settings["SlackWebhook"];
                    slack.Host = dc.Settings["SlackProxyHost"];
                    // The port is parsed only when set. A bad value is swallowed by the catch
                    // below, and the webhook and host read before it are kept.
                    if (!string.IsNullOrEmpty(dc.Settings["SlackProxyPort"])) slack.Port = Int32.Parse(dc.Settings["SlackProxyPort"]);
                }
                catch (System.Exception) { }

                return slack;
            }
            #endregion

            #region "IP 取得"
            /// <summary>
            /// Returns the first IPv4 address that DNS gives for this host name, or an empty string
            /// if there is none. The string test matches AddressFamily.InterNetwork.
            /// </summary>
            [Obsolete]
            public static string GetIP4Address()
            {
                string IP4Address = String.Empty;

                foreach (IPAddress IPA in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (IPA.AddressFamily.ToString() == "InterNetwork")
                    {
                        IP4Address = IPA.ToString();
                        break;
                    }
                }

                return IP4Address;
            }

            /// <summary>
            /// Keeps only IPv4 unicast addresses on Ethernet-type adapters whose name lacks the
            /// excluded substring, and skips loopback addresses. Wireless and virtual adapter types
            /// are therefore left out.
            /// </summary>
            public static string GetLocalIP()
            {
                List<string> ipList = new List<string>();
                try
                { 
                    NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (NetworkInterface adapter in adapters)
                    {
                        IPInterfaceProperties properties = adapter.GetIPProperties();
                        foreach (IPAddressInformation ipInfo in properties.UnicastAddresses)
                        {
                            if (ipInfo.Address.AddressFamily != AddressFamily.InterNetwork || adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet || adapter.Name.Contains("VMware")) continue;
                            if (IPAddress.IsLoopback(ipInfo.Address)) continue;
                            ipList.Add(ipInfo.Address.ToString());
                        }
                    }

                    if (ipList.Count == 0) ipList.Add("127.0.0.1");
                    else if (ipList.Count > 1)
                    {
                        /*--物件複製--*/
                        var ipList2 = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(Newtonsoft.Json.JsonConvert.SerializeObject(ipList));
                        foreach (var item in ipList2)
                        {
                            if (item.StartsWith("169.254")) ipList.Remove(item); //若有多個IP且其中有169.254.X.X，移除拿掉
                        }
                    }
                }
                catch (System.Exception)
                {
                    // The fallback is appended after any addresses already collected, so an
                    // address found before the failure still wins at index 0.
                    ipList.Add("127.0.0.1");
                }

                // The first address in adapter enumeration order wins when several remain.
                return ipList[0];
            }
            #endregion

            #region "API 服務"
            public enum HttpMethod { Get = 0, Post = 1 }
            /// <summary>
            /// Never throws for request failures. It returns the body, or the named response header
            /// when response_hearder is set, and reports the status through httpcode. Errors give
            /// an empty result, with the server's status when one was received and 500 otherwise.
            /// </summary>
            public static string GetResponse(HttpMethod method, string url, string param, ref int httpcode, string accept = "", Dictionary<string, string> hearders = null, string response_hearder = "")
            {
                string result = string.Empty;
                try
                {
                    // ASCII encoding turns any non-ASCII character into "?", so param must already
                    // be URL-encoded. For GET the same text becomes the query string.
                    byte[] bytes = Encoding.ASCII.GetBytes(param);
                    if (method == HttpMethod.Get && !string.IsNullOrEmpty(param)) url = url + "?" + param;

                    var request = (HttpWebRequest)WebRequest.Create(url);
                    if (!string.IsNullOrEmpty(accept)) request.Accept = accept;
                    // Headers that HttpWebRequest reserves for its own properties throw
                    // ArgumentException on Set. That exception is caught below and reported as
                    // 500.
                    if (hearders != null)
                        foreach (var pair in hearders) request.Headers.Set(pair.Key, pair.Value);

                    if (method == HttpMethod.Get) request.Method = "GET";
                    if (method == HttpMethod.Post) {
                        request.Method = "POST";
                        request.ContentType = "application/x-www-form-urlencoded";
                        // ContentLength must be set before GetRequestStream, and the body is fully
                        // written before GetResponse is called.
                        request.ContentLength = bytes.Length;
                        using (var requestStream = request.GetRequestStream())
                        {
                            requestStream.Write(bytes, 0, bytes.Length);
                        }
                    }

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        if (string.IsNullOrEmpty(response_hearder))
                        {
                            using (var streamReader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("utf-8")))
                            {
                                result = streamReader.ReadToEnd();
                            }
                        }
                        else
                        {
                            // Returns the named header's value instead of the body. It is null
                            // when the server did not send that header.
                            result = response.Headers.Get(response_hearder);
                        }
                        httpcode = (int)response.StatusCode;
                    }
                }
                catch (WebException e)
                {
                    // HttpWebRequest raises non-success statuses as WebException, so a 404 comes
                    // back as an empty result with httpcode 404. Failures with no response, such
                    // as DNS errors or timeouts, report 500.
                    if (e.Response != null) httpcode = (int)(((HttpWebResponse)e.Response).StatusCode); else httpcode = 500;
                    result = string.Empty;
                }
                catch (System.Exception)
                {
                    // Any other failure, including a null param, is also reported as 500 with an
                    // empty result.
                    httpcode = 500;
                    result = string.Empty;
                }

                return result;
            }
            #endregion
        }
        #endregion

        #region "SNMP 服務"
        public class SnmpService
        {
            /// <summary>
            /// Makes up to three SNMP v2 attempts, one second apart, and rethrows the third
            /// failure. This is the same pattern as DoWithRetry with fixed values.
            /// </summary>
            public decimal CpuInfo(string snmpServiceIP, int snmpServicePort, string snmpCommunityName, NetServiceClass.MIB mib = NetServiceClass.MIB.HOST_RESOURCES)
            {
                decimal cpuUsage = 0;
                int cc = 3;
                while (true)
                {
                    try
                    {
                        var sc = new SnmpActionControl();
                        sc.GetCpuInfo(snmpServiceIP, snmpServicePort, snmpCommunityName, out cpuUsage, SnmpSharpNet.SnmpVersion.Ver2, mib);
                    }
                    catch
                    {
                        if (--cc == 0)
                            throw;

                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }
                    // The break is reached only after a call that did not throw. A failed attempt
                    // skips it through the continue above.
                    break;
                }
                return cpuUsage;
            }

            /// <summary>
            /// Makes up to three attempts, one second apart, like CpuInfo.
            /// </summary>
            public FlowInfoClass FlowInfo(string snmpServiceIP, int snmpServicePort, string snmpCommunityName, Guid sourceInfoID, int deviceNo)
            {
                int cc = 3;
                var flowInfo = new FlowInfoClass();
                while (true)
                {
                    try
                    {
                        var sc = new SnmpActionControl();
                        flowInfo.Records = sc.GetFlowInfo(snmpServiceIP, snmpServicePort, snmpCommunityName, sourceInfoID, deviceNo);
                        // Received, sent and average are summed over all records and stay as
                        // totals. Usage is summed here and turned into a mean below.
                        foreach (var record in flowInfo.Records)
                        {
                            flowInfo.FlowReceived += record.Received;
                            flowInfo.FlowSent += record.Sent;
                            flowInfo.FlowAverage += record.Average;
                            flowInfo.FlowUsage += record.Usage;
                        }
                        // With usages 30 and 45 the mean is 37.5, and Math.Round's default
                        // banker's rounding gives 38. With no records, usage stays 0 and no
                        // division occurs.
                        if (flowInfo.Records.Count > 0) flowInfo.FlowUsage = Math.Round(flowInfo.FlowUsage / flowInfo.Records.Count, 0);
                    }
                    catch
                    {
                        if (--cc == 0)
                            throw;

                        Thread.Sleep(1000);
                        continue;
                    }
                    break;
                }
                return flowInfo;
            }

            /// <summary>
            /// Unlike the other SNMP calls this one has no retry, and failures are rethrown
            /// directly.
            /// </summary>
            public StorageInfoClass StorageInfo(string snmpServiceIP, int snmpServicePort, string snmpCommunityName, Guid sourceInfoID, Guid deviceID, int deviceNo, NetServiceClass.MIB mib = NetServiceClass.MIB.HOST_RESOURCES)
            {
                var storageInfo = new StorageInfoClass();
                var sc = new SnmpActionControl();
                try
                {
                    decimal ramSize = 0;
                    decimal ramFreeSpace = 0;
                    decimal ramUsage = 0;
                    if (mib != NetServiceClass.MIB.HOST_RESOURCES)
                    {
                        // For a vendor MIB only volumes are read, so the RAM figures stay 0.
                        storageInfo.Disks = sc.GetVolumeInfo(snmpServiceIP, snmpServicePort, snmpCommunityName, sourceInfoID, deviceNo, mib);
                    }
                    else
                    {
                        storageInfo.Disks = sc.GetStorageInfo(snmpServiceIP, snmpServicePort, snmpCommunityName, sourceInfoID, deviceNo, out ramSize, out ramFreeSpace, out ramUsage);
                    }

                    foreach (var disk in storageInfo.Disks)
                    {
                        storageInfo.HddSize += disk.Size;
                        storageInfo.HddFreeSpace += disk.FreeSpace;
                    }
                    // Usage is used space over total space as a whole percentage: size 500 with
                    // 125 free gives 375 / 500 × 100 = 75. A total of zero leaves usage unset so
                    // there is no division by zero.
                    if (storageInfo.HddSize > 0) storageInfo.HddUsage = Math.Round((storageInfo.HddSize - storageInfo.HddFreeSpace) / storageInfo.HddSize * 100, 0);
                    storageInfo.RamSize = ramSize;
                    storageInfo.RamFreeSpace = ramFreeSpace;
                    storageInfo.RamUsage = ramUsage;

                    // Only deviceNo 6 goes through the MIB check below. Disks has already been
                    // filled with the MIB this call started with.
                    if (deviceNo == 6)
                    {
                        if (mib == NetServiceClass.MIB.HOST_RESOURCES)
                        {
                            // Probes the device for a more specific MIB. A match is stored with
                            // the device, so later calls pass it in and take the volume path
                            // above.
                            mib = sc.MatchMIB(snmpServiceIP, snmpServicePort, snmpCommunityName, deviceNo);
                            if (mib != NetServiceClass.MIB.HOST_RESOURCES) new DbActionControl().UpdateDeviceMIB(deviceID, (int)mib);
                        }
                        // For these three MIBs the per-drive details come from the GetStorageInfo
                        // overload that takes a MIB, and are kept in DiskDrives apart from Disks.
                        if (mib == NetServiceClass.MIB.QNAP_NAS || mib == NetServiceClass.MIB.SYNOLOGY_RAID || mib == NetServiceClass.MIB.ASUSTOR_DISK) storageInfo.DiskDrives = sc.GetStorageInfo(snmpServiceIP, snmpServicePort, snmpCommunityName, sourceInfoID, deviceNo, mib);
                    }
                }
                catch (Exception)
                {
                    throw;
                }

                return storageInfo;
            }
        }
        #endregion
    }
}
