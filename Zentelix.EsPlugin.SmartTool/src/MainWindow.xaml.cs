/*
 * Backs a WPF settings window. The constructor first reads a settings dictionary through
 * DbActionControl into the alarm limit, cycle, SMTP and webhook boxes. It then lays collection
 * intervals, alarm units and some Windows thresholds from a cloud plugin definition over those
 * values. Most LostKeyboardFocus handlers copy their box back into that dictionary, which is
 * written out only when the window closes. Disk, RAID-size and UPS-capacity limits are held as 100
 * minus the shown value on both the load and the store side. A device area sets default address
 * fields by type, contacts the device before saving a record marked I, U or D, and reloads the
 * grid after each save.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Remote;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;
using Zentelix.EsPlugin.SmartMonitor;
using Microsoft.Win32;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Xml.Serialization;

namespace Zentelix.EsPlugin.SmartTool
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These are two NLog loggers looked up by name. The file or target each one writes to
        /// comes from whatever NLog configuration rules match the names InfoFile and ErrorFile. The
        /// Info logger receives upload outcomes and the Error logger receives caught exceptions.
        /// </summary>
        private static readonly NLog.Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly NLog.Logger ErrorLogger = LogManager.GetLogger("ErrorFile");
        /// <summary>
        /// One DbActionControl serves the whole window. It loads and saves the settings dictionary,
        /// lists device records, and receives each device row through SaveInfo with its operator
        /// marker already set.
        /// </summary>
        DbActionControl dac = new DbActionControl();
        /// <summary>
        /// This map is shared by both loaders and by every limit, cycle and unit handler. Reading a
        /// missing key throws, while assigning one adds it. That lets handlers add keys such as
        /// RaidStatusAlarmLimit, which LoadDbSetting never reads. The field stays null if
        /// LoadSetting throws, because the assignment is never reached.
        /// </summary>
        Dictionary<string, string> dbSettings;
        /// <summary>
        /// This list is filled from dac.LoadDevices at the end of LoadDbSetting. The grid is bound
        /// to its own list, built in LoadDeviceInit, and not to this field.
        /// </summary>
        List<DeviceInfoClass.Row> DeviceRecords;
        /// <summary>
        /// The members are numbered 0, 1 and 3. Casting the int 2 to this enum therefore gives an
        /// unnamed value rather than Ver3.
        /// </summary>
        private enum SnmpVersion
        {
            Ver1 = 0,
            Ver2 = 1,
            Ver3 = 3,
        }

        #region [ Methods ]

        public MainWindow()
        {
            try
            {
                // This must run before either loader, because both write straight into the named
                // controls it creates, and those controls are null until it has run.
                InitializeComponent();

                // The order matters: LoadXmlSetting writes cloud values over the fields that
                // LoadDbSetting has just filled, and it writes into dbSettings, which must already
                // exist.
                LoadDbSetting();
                // LoadXmlSetting catches and logs its own exceptions. Only failures from
                // LoadDbSetting reach the catch below.
                LoadXmlSetting();
            }
            catch (Exception ex)
            {
                // Any load failure is only logged. The window still opens with whatever fields
                // were set before the exception.
                ErrorLogger.Error(ex);
            }
        }

        /// <summary>
        /// 系統啟動時自動載入所有系統參數設定
        /// </summary>
        private void LoadDbSetting()
        {
            try
            {
                // dbSettings is the one dictionary that every LostKeyboardFocus handler writes
                // into. It is only persisted when the window closes.
                dbSettings = dac.Settings = dac.LoadSetting();

                // Each indexer below throws KeyNotFoundException if the key is absent. That
                // exception is rethrown to the constructor, which logs it, so LoadXmlSetting is
                // then never run and the form stays partly filled.
                if (dbSettings.Any())
                {
                    #region [ Windows ]
                    // Plain limit and cycle entries are put into the boxes as stored text with no
                    // parsing. Whatever a focus handler saved, even non-numeric text, comes back
                    // exactly as typed.
                    WindowsCpuAlarmLimit.Text = dbSettings["WindowsCpuAlarmLimit"];
                    WindowsCpuAlarmCycle.Text = dbSettings["WindowsCpuAlarmCycle"];
                    WindowsRamAlarmLimit.Text = dbSettings["WindowsRamAlarmLimit"];
                    // The Windows RAM limit and cycle shown here can be replaced moments later by
                    // the cloud warning entry handled in LoadXmlSetting, which runs right after
                    // this method.
                    WindowsRamAlarmCycle.Text = dbSettings["WindowsRamAlarmCycle"];
                    // The stored value is the complement of the on-screen limit: a stored "15"
                    // displays as 85. The matching handler writes 100 minus the typed value back,
                    // so both sides must keep the same 100-based flip.
                    WindowsHddAlarmLimit.Text = (100 - int.Parse(dbSettings["WindowsHddAlarmLimit"])).ToString();
                    WindowsHddAlarmCycle.Text = dbSettings["WindowsHddAlarmCycle"];
                    // The Windows flow, upload and download values can likewise be overwritten by
                    // LoadXmlSetting before the window first appears. They keep these stored
                    // values only when the cloud entry has no threshold or duration.
                    WindowsFlowAlarmLimit.Text = dbSettings["WindowsFlowAlarmLimit"];
                    WindowsFlowAlarmCycle.Text = dbSettings["WindowsFlowAlarmCycle"];
                    WindowsUploadAlarmLimit.Text = dbSettings["WindowsUploadAlarmLimit"];
                    WindowsUploadAlarmCycle.Text = dbSettings["WindowsUploadAlarmCycle"];
                    WindowsDownloadAlarmLimit.Text = dbSettings["WindowsDownloadAlarmLimit"];
                    WindowsDownloadAlarmCycle.Text = dbSettings["WindowsDownloadAlarmCycle"];
                    #endregion
                    #region [ Esxi ]
                    // Each device group repeats the Windows key layout in the same order. Within a
                    // group, only the HDD limit goes through the 100-minus conversion, and the
                    // rest are copied as text.
                    EsxiCpuAlarmLimit.Text = dbSettings["EsxiCpuAlarmLimit"];
                    EsxiCpuAlarmCycle.Text = dbSettings["EsxiCpuAlarmCycle"];
                    EsxiRamAlarmLimit.Text = dbSettings["EsxiRamAlarmLimit"];
                    EsxiRamAlarmCycle.Text = dbSettings["EsxiRamAlarmCycle"];
                    // int.Parse throws on an empty or decimal stored value such as "12.5". The
                    // assignments run in sequence, so every later box in this method is then left
                    // unfilled, including the device grid and the mail fields.
                    EsxiHddAlarmLimit.Text = (100 - int.Parse(dbSettings["EsxiHddAlarmLimit"])).ToString();
                    EsxiHddAlarmCycle.Text = dbSettings["EsxiHddAlarmCycle"];
                    EsxiFlowAlarmLimit.Text = dbSettings["EsxiFlowAlarmLimit"];
                    EsxiFlowAlarmCycle.Text = dbSettings["EsxiFlowAlarmCycle"];
                    EsxiUploadAlarmLimit.Text = dbSettings["EsxiUploadAlarmLimit"];
                    EsxiUploadAlarmCycle.Text = dbSettings["EsxiUploadAlarmCycle"];
                    EsxiDownloadAlarmLimit.Text = dbSettings["EsxiDownloadAlarmLimit"];
                    EsxiDownloadAlarmCycle.Text = dbSettings["EsxiDownloadAlarmCycle"];
                    #endregion
                    #region [ Linux ]
                    LinuxCpuAlarmLimit.Text = dbSettings["LinuxCpuAlarmLimit"];
                    LinuxCpuAlarmCycle.Text = dbSettings["LinuxCpuAlarmCycle"];
                    LinuxRamAlarmLimit.Text = dbSettings["LinuxRamAlarmLimit"];
                    LinuxRamAlarmCycle.Text = dbSettings["LinuxRamAlarmCycle"];
                    LinuxHddAlarmLimit.Text = (100 - int.Parse(dbSettings["LinuxHddAlarmLimit"])).ToString();
                    LinuxHddAlarmCycle.Text = dbSettings["LinuxHddAlarmCycle"];
                    LinuxFlowAlarmLimit.Text = dbSettings["LinuxFlowAlarmLimit"];
                    LinuxFlowAlarmCycle.Text = dbSettings["LinuxFlowAlarmCycle"];
                    LinuxUploadAlarmLimit.Text = dbSettings["LinuxUploadAlarmLimit"];
                    LinuxUploadAlarmCycle.Text = dbSettings["LinuxUploadAlarmCycle"];
                    LinuxDownloadAlarmLimit.Text = dbSettings["LinuxDownloadAlarmLimit"];
                    LinuxDownloadAlarmCycle.Text = dbSettings["LinuxDownloadAlarmCycle"];
                    #endregion
                    #region [ Mac ]
                    MacCpuAlarmLimit.Text = dbSettings["MacCpuAlarmLimit"];
                    MacCpuAlarmCycle.Text = dbSettings["MacCpuAlarmCycle"];
                    MacRamAlarmLimit.Text = dbSettings["MacRamAlarmLimit"];
                    MacRamAlarmCycle.Text = dbSettings["MacRamAlarmCycle"];
                    MacHddAlarmLimit.Text = (100 - int.Parse(dbSettings["MacHddAlarmLimit"])).ToString();
                    MacHddAlarmCycle.Text = dbSettings["MacHddAlarmCycle"];
                    MacFlowAlarmLimit.Text = dbSettings["MacFlowAlarmLimit"];
                    MacFlowAlarmCycle.Text = dbSettings["MacFlowAlarmCycle"];
                    MacUploadAlarmLimit.Text = dbSettings["MacUploadAlarmLimit"];
                    MacUploadAlarmCycle.Text = dbSettings["MacUploadAlarmCycle"];
                    MacDownloadAlarmLimit.Text = dbSettings["MacDownloadAlarmLimit"];
                    MacDownloadAlarmCycle.Text = dbSettings["MacDownloadAlarmCycle"];
                    #endregion
                    #region [ Nas ]
                    NasCpuAlarmLimit.Text = dbSettings["NasCpuAlarmLimit"];
                    NasCpuAlarmCycle.Text = dbSettings["NasCpuAlarmCycle"];
                    NasRamAlarmLimit.Text = dbSettings["NasRamAlarmLimit"];
                    NasRamAlarmCycle.Text = dbSettings["NasRamAlarmCycle"];
                    NasHddAlarmLimit.Text = (100 - int.Parse(dbSettings["NasHddAlarmLimit"])).ToString();
                    NasHddAlarmCycle.Text = dbSettings["NasHddAlarmCycle"];
                    NasFlowAlarmLimit.Text = dbSettings["NasFlowAlarmLimit"];
                    NasFlowAlarmCycle.Text = dbSettings["NasFlowAlarmCycle"];
                    NasUploadAlarmLimit.Text = dbSettings["NasUploadAlarmLimit"];
                    NasUploadAlarmCycle.Text = dbSettings["NasUploadAlarmCycle"];
                    NasDownloadAlarmLimit.Text = dbSettings["NasDownloadAlarmLimit"];
                    NasDownloadAlarmCycle.Text = dbSettings["NasDownloadAlarmCycle"];
                    #endregion
                    #region [ Raid ]
                    // The RAID size limit is stored as the complement of the displayed value, for
                    // example stored "10" shows as 90.
                    RaidSizeAlarmLimit.Text = (100 - int.Parse(dbSettings["RaidSizeAlarmLimit"])).ToString();
                    // No RAID health or backup-failure entries are read back here, and neither are
                    // any collection-interval boxes. Those are filled only from the cloud
                    // definition in LoadXmlSetting.
                    RaidSizeAlarmCycle.Text = dbSettings["RaidSizeAlarmCycle"];
                    #endregion
                    #region [ Firewall ]
                    FirewallFlowAlarmCycle.Text = dbSettings["FirewallFlowAlarmCycle"];
                    FirewallUploadAlarmLimit.Text = dbSettings["FirewallUploadAlarmLimit"];
                    FirewallUploadAlarmCycle.Text = dbSettings["FirewallUploadAlarmCycle"];
                    FirewallDownloadAlarmLimit.Text = dbSettings["FirewallDownloadAlarmLimit"];
                    FirewallDownloadAlarmCycle.Text = dbSettings["FirewallDownloadAlarmCycle"];
                    #endregion
                    #region [ Switch ]
                    // The switch and firewall groups have no CPU, RAM or HDD entries. They carry
                    // only traffic limits and cycles, all copied as stored text.
                    SwitchFlowAlarmLimit.Text = dbSettings["SwitchFlowAlarmLimit"];
                    SwitchFlowAlarmCycle.Text = dbSettings["SwitchFlowAlarmCycle"];
                    SwitchUploadAlarmLimit.Text = dbSettings["SwitchUploadAlarmLimit"];
                    SwitchUploadAlarmCycle.Text = dbSettings["SwitchUploadAlarmCycle"];
                    SwitchDownloadAlarmLimit.Text = dbSettings["SwitchDownloadAlarmLimit"];
                    SwitchDownloadAlarmCycle.Text = dbSettings["SwitchDownloadAlarmCycle"];
                    #endregion
                    #region [ Ups ]
                    // The UPS output and temperature limits are loaded as stored text, the same as
                    // the plain limits of the other groups.
                    UpsOutputAlarmLimit.Text = dbSettings["UpsOutputAlarmLimit"];
                    UpsOutputAlarmCycle.Text = dbSettings["UpsOutputAlarmCycle"];
                    UpsTemperatureAlarmLimit.Text = dbSettings["UpsTemperatureAlarmLimit"];
                    UpsTemperatureAlarmCycle.Text = dbSettings["UpsTemperatureAlarmCycle"];
                    // UPS capacity uses decimal.Parse instead of int.Parse, so a stored "12.5"
                    // displays as 87.5. The flip is the same 100-minus rule as the HDD limits.
                    UpsCapacityAlarmLimit.Text = (100 - decimal.Parse(dbSettings["UpsCapacityAlarmLimit"])).ToString();
                    // The cycle is copied as stored. Only the capacity limit above uses decimal
                    // arithmetic.
                    UpsCapacityAlarmCycle.Text = dbSettings["UpsCapacityAlarmCycle"];
                    #endregion
                    #region [ Outlook ]
                    // The file-size limit and cycle are plain text. The matching unit comes only
                    // from the cloud entry in LoadXmlSetting.
                    OutlookSizeAlarmLimit.Text = dbSettings["OutlookSizeAlarmLimit"];
                    OutlookSizeAlarmCycle.Text = dbSettings["OutlookSizeAlarmCycle"];
                    #endregion

                    // The device grid is filled only when some settings exist. The list still goes
                    // into DeviceRecords at 462 either way.
                    LoadDeviceInit();

                    // These assignments run after LoadDeviceInit. An exception while loading
                    // devices or looking up a model therefore leaves the SMTP and webhook boxes at
                    // their XAML values.
                    SmtpHost.Text = dbSettings["SmtpHost"];
                    SmtpPort.Text = dbSettings["SmtpPort"];
                    SmtpAccount.Text = dbSettings["SmtpAccount"];
                    // A stored password is encrypted text. It is only decrypted when non-empty, so
                    // an empty entry leaves the PasswordBox blank.
                    if(!string.IsNullOrEmpty(dbSettings["SmtpPw"]))
                        SmtpPw.Password = CommonActionControl.StringEncrypt.aesDecryptBase64(dbSettings["SmtpPw"]);
                    // The recipient and sender are copied as stored text. Nothing here splits or
                    // checks the addresses.
                    SmtpMailTo.Text = dbSettings["SmtpMailTo"];
                    SmtpMailFrom.Text = dbSettings["SmtpMailFrom"];
                    // The webhook and the proxy host are copied even when empty, unlike the proxy
                    // port below.
                    SlackWebhook.Text = dbSettings["SlackWebhook"];
                    SlackProxyHost.Text = dbSettings["SlackProxyHost"];
                    // The port is only copied when present, so an empty setting leaves the control
                    // at its own default rather than assigning empty text.
                    if (!string.IsNullOrEmpty(dbSettings["SlackProxyPort"]))
                        SlackProxyPort.Text = dbSettings["SlackProxyPort"];
                }
                // This is loaded even when the settings dictionary is empty.
                DeviceRecords = dac.LoadDevices();
            }
            catch (Exception)
            {
                // The rethrow hands the failure to the constructor's handler, which logs it.
                throw;
            }
        }

        /// <summary>
        /// 紀錄系統參數至資料庫
        /// </summary>
        private void SaveDbSetting()
        {
            try
            {
                // The whole dictionary is handed to dac.SaveSetting, including unit keys added
                // during load and while editing. A failure is only logged, so MainForm_Closed
                // still goes on to shut the application down.
                dac.SaveSetting(dbSettings);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
            }
        }

        /// <summary>
        /// This uploads one device record to the service. It returns true only when the call
        /// returns a non-null result with Success status. Exceptions are logged and yield false.
        /// </summary>
        private bool SaveToClound(DeviceInfoClass.Row DeviceInfo)
        {
            // The result starts false, so an exception anywhere in the try returns false after it
            // is logged.
            bool result = false;
            try
            {
                // This local IPv4 address is passed as the target of the upload call.
                string ip = CommonActionControl.NetService.GetIP4Address();

                // The upload call takes an array of records, so the single row is wrapped as a
                // one-element array.
                DeviceInfo[] devices = new DeviceInfo[1];

                DeviceInfo device = new DeviceInfo();
                // The "N" format gives the GUID as 32 hex digits with no hyphens.
                device.DeviceId = DeviceInfo.ID.ToString("N");
                // The stored Ip is sent unchanged. For records saved from the host box it holds a
                // host name rather than a dotted address.
                device.Ip = DeviceInfo.Ip;
                device.Port = DeviceInfo.Port;
                device.ItemName = DeviceInfo.Item;
                // Model is whatever GetInfo or GetModel reported when the row was saved. It can be
                // empty if the model lookup in LoadDeviceInit returned nothing.
                device.Model = DeviceInfo.Model;
                device.PlacementPoint = DeviceInfo.Placement;
                // OperatorType carries the row's I, U or D marker, as set by the device-editing
                // handlers of this window.
                device.OperatorType = DeviceInfo.Operator;
                devices[0] = device;

                // The call result is an object. A result of any other type makes eResult null, and
                // the next check only guards launcher.
                var launcher = NetworkUtils.DoFunctionEsClientDeviceService(ip, null
                                                        , "UploadDeviceInfo", new object[] { devices });
                // The as-cast gives null instead of throwing when the call returns something other
                // than an EsResult.
                var eResult = launcher as EsResult;
                if (launcher != null)
                {
                    if (eResult.StatusCode == EsResultStatus.Success)
                    {
                        result = true;
                    }
                }

                // Both outcomes are logged at Info level, so the info log has one line for every
                // attempt that got past the remote call.
                if (result)
                {
                    InfoLogger.Info($"上傳_設備基本資訊_至服務雲--成功!!");
                }
                else
                {
                    InfoLogger.Info($"上傳_設備基本資訊_至服務雲--失敗!!");
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// This is the batch form of the upload: all rows go in a single call. An empty list sends
        /// an empty array.
        /// </summary>
        private bool SaveToClound(List<DeviceInfoClass.Row> DeviceInfos)
        {
            // This follows the same flow as the single-row overload. The difference is that all
            // rows share one remote call and one success flag.
            bool result = false;
            try
            {
                // The local address is the call target and, further down, also the replacement
                // address for mailbox-file rows.
                string ip = CommonActionControl.NetService.GetIP4Address();

                // The array is sized to the list's count and filled through the running index, so
                // each slot gets exactly one record, in list order.
                DeviceInfo[] devices = new DeviceInfo[DeviceInfos.Count];

                var index = 0;
                foreach (var DeviceInfo in DeviceInfos)
                {
                    // A fresh DeviceInfo is built for each row and filled field by field, as in
                    // the single-row overload.
                    DeviceInfo device = new DeviceInfo();
                    device.DeviceId = DeviceInfo.ID.ToString("N");
                    device.Ip = DeviceInfo.Ip;
                    if (DeviceInfo.No == (int)DeviceInfoClass.Item.Outlook)
                        device.Ip = ip;
                    device.Port = DeviceInfo.Port;
                    device.ItemName = DeviceInfo.Item;
                    device.Model = DeviceInfo.Model;
                    device.PlacementPoint = DeviceInfo.Placement;
                    device.OperatorType = DeviceInfo.Operator;
                    devices[index] = device;
                    index++;
                }

                var launcher = NetworkUtils.DoFunctionEsClientDeviceService(ip, null
                                                        , "UploadDeviceInfo", new object[] { devices });
                var eResult = launcher as EsResult;
                if (launcher != null)
                {
                    if (eResult.StatusCode == EsResultStatus.Success)
                    {
                        result = true;
                    }
                }

                if (result)
                {
                    InfoLogger.Info($"上傳_設備基本資訊_至服務雲--成功!!");
                }
                else
                {
                    InfoLogger.Info($"上傳_設備基本資訊_至服務雲--失敗!!");
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// 系統啟動時讀取所有監控項目靈敏度設定
        /// </summary>
        private void LoadXmlSetting()
        {
            try
            {
                // The cloud plugin definition is the source for intervals and for some cycles and
                // limits. Its values override the local ones shown by LoadDbSetting.
                var serializer = new XmlSerializer(typeof(PluginDefinition));
                // Deserialization runs before the cached CPU lookup. Malformed cloud XML therefore
                // throws here, and the catch then skips every cloud value, including the Windows
                // CPU boxes.
                var xmlPluginSetting = (PluginDefinition)serializer.Deserialize(new StringReader(CommonActionControl.LoadCloudSetting("")));
                // The Windows CPU values come from the cached cloud config and not from the loop
                // below. The loop's WINDOWSCPUUSAGEWARNING branch therefore does nothing.
                var pluginSetting = new CacheHelper().LoadCloudPluginConfig("WindowsCpuUsageWarning", "WindowsCpu");//取得CPU設定值
                // These three boxes are filled, but dbSettings is not. The saved CPU limit and
                // cycle stay at their local values until focus leaves one of these boxes, and that
                // handler then copies the cloud-supplied text in.
                WindowsCpuAlarmLimit.Text = pluginSetting.AlarmLimit.ToString();
                WindowsCpuAlarmCycle.Text = pluginSetting.AlarmCycle.ToString();
                WindowsCpuAlarmUnit.Text = pluginSetting.AlarmUnit.ToString();

                // TypeKey is compared after ToUpper, so the match is case-insensitive. A key that
                // matches no branch is ignored.
                foreach (var set in xmlPluginSetting.PluginConfigs)
                {
                    // The tests are independent ifs rather than else-ifs, so each entry is checked
                    // against every key. If two entries share a key, the later one sets the boxes
                    // last. A null TypeKey throws on ToUpper and ends the loop.
                    if (set.TypeKey.ToUpper() == "WINDOWSINFOCOLLECTING")
                    {
                        // CollectionInterval is held in seconds and shown in minutes, for example
                        // 300 gives 5.
                        WindowsCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "WINDOWSCPUUSAGEWARNING")
                    {
                    }
                    if (set.TypeKey.ToUpper() == "WINDOWSRAMUSAGEWARNING")
                    {
                        // The RAM alarm unit is derived from the same seconds-to-minutes
                        // conversion and is mirrored into dbSettings so it is saved on close.
                        WindowsRamAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["WindowsRamAlarmUnit"] = WindowsRamAlarmUnit.Text;
                        // Both strings start empty. Any output that LoadCloudWarningCondition
                        // leaves empty makes the matching override below skip.
                        string setValue = string.Empty;
                        string maxValue = string.Empty;
                        // The Option text is parsed into a duration and a threshold. EmptyIfNull
                        // makes a missing Option parse as empty, so both ifs below are skipped and
                        // the current values stay.
                        CommonActionControl.LoadCloudWarningCondition(set.Option.EmptyIfNull(), ref setValue, ref maxValue);
                        if (!string.IsNullOrEmpty(setValue))
                        {
                            // The duration arrives in seconds and is stored in minutes: "600"
                            // becomes "10". decimal.Parse throws on non-numeric text, which ends
                            // the whole loop via the outer catch.
                            dbSettings["WindowsRamAlarmCycle"] = (decimal.Parse(setValue) / 60).ToString();
                            // Decimal division keeps fractions, so "90" seconds becomes "1.5"
                            // minutes, formatted in the current culture.
                            WindowsRamAlarmCycle.Text = dbSettings["WindowsRamAlarmCycle"];
                        }
                        if (!string.IsNullOrEmpty(maxValue))
                        {
                            // The cloud threshold is stored as given, with no conversion.
                            dbSettings["WindowsRamAlarmLimit"] = maxValue;
                            WindowsRamAlarmLimit.Text = dbSettings["WindowsRamAlarmLimit"];
                        }
                    }
                    if (set.TypeKey.ToUpper() == "WINDOWSHDDUSAGEWARNING")
                    {
                        WindowsHddAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["WindowsHddAlarmUnit"] = WindowsHddAlarmUnit.Text;
                        string setValue = string.Empty;
                        string alarmValue = string.Empty;
                        // This follows the same Option parsing as RAM: the first output is the
                        // duration in seconds and the second is the threshold.
                        CommonActionControl.LoadCloudWarningCondition(set.Option.EmptyIfNull(), ref setValue, ref alarmValue);
                        if (!string.IsNullOrEmpty(setValue))
                        {
                            dbSettings["WindowsHddAlarmCycle"] = (decimal.Parse(setValue) / 60).ToString();
                            WindowsHddAlarmCycle.Text = dbSettings["WindowsHddAlarmCycle"];
                        }
                        if (!string.IsNullOrEmpty(alarmValue))
                        {
                            // The cloud HDD threshold is shown as received and stored with the
                            // 100-minus flip used by LoadDbSetting and the HDD limit handler.
                            dbSettings["WindowsHddAlarmLimit"] = (100 - int.Parse(alarmValue)).ToString();
                            // int.Parse on the line above runs first. A decimal threshold such as
                            // "80.5" therefore throws before this box is set, and the loop stops
                            // at this entry.
                            WindowsHddAlarmLimit.Text = alarmValue;
                        }
                    }
                    if (set.TypeKey.ToUpper() == "WINDOWSFLOWUSAGEWARNING")
                    {
                        // The flow, sent and received entries below repeat the RAM pattern. Their
                        // thresholds are stored as given, without the 100-minus flip used for HDD.
                        WindowsFlowAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["WindowsFlowAlarmUnit"] = WindowsFlowAlarmUnit.Text;
                        string setValue = string.Empty;
                        string valueString = string.Empty;
                        // This is the same Option-to-cycle/limit parsing as the RAM branch,
                        // applied to total flow.
                        CommonActionControl.LoadCloudWarningCondition(set.Option.EmptyIfNull(), ref setValue, ref valueString);
                        if (!string.IsNullOrEmpty(setValue))
                        {
                            dbSettings["WindowsFlowAlarmCycle"] = (decimal.Parse(setValue) / 60).ToString();
                            WindowsFlowAlarmCycle.Text = dbSettings["WindowsFlowAlarmCycle"];
                        }
                        if (!string.IsNullOrEmpty(valueString))
                        {
                            dbSettings["WindowsFlowAlarmLimit"] = valueString;
                            WindowsFlowAlarmLimit.Text = dbSettings["WindowsFlowAlarmLimit"];
                        }
                    }
                    if (set.TypeKey.ToUpper() == "WINDOWSFLOWSENTWARNING")
                    {
                        WindowsUploadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["WindowsUploadAlarmUnit"] = WindowsUploadAlarmUnit.Text;

                        string setValue = string.Empty;
                        string valueString = string.Empty;
                        // This is the same parsing, applied to upload (sent) traffic.
                        CommonActionControl.LoadCloudWarningCondition(set.Option.EmptyIfNull(), ref setValue, ref valueString);
                        if (!string.IsNullOrEmpty(setValue))
                        {
                            dbSettings["WindowsUploadAlarmCycle"] = (decimal.Parse(setValue) / 60).ToString();
                            WindowsUploadAlarmCycle.Text = dbSettings["WindowsUploadAlarmCycle"];
                        }
                        if (!string.IsNullOrEmpty(valueString))
                        {
                            dbSettings["WindowsUploadAlarmLimit"] = valueString;
                            WindowsUploadAlarmLimit.Text = dbSettings["WindowsUploadAlarmLimit"];
                        }
                    }
                    if (set.TypeKey.ToUpper() == "WINDOWSFLOWRECEIVEDWARNING")
                    {
                        WindowsDownloadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["WindowsDownloadAlarmUnit"] = WindowsDownloadAlarmUnit.Text;

                        string setValue = string.Empty;
                        string valueString = string.Empty;
                        // This is the same parsing, applied to download (received) traffic.
                        CommonActionControl.LoadCloudWarningCondition(set.Option.EmptyIfNull(), ref setValue, ref valueString);
                        if (!string.IsNullOrEmpty(setValue))
                        {
                            dbSettings["WindowsDownloadAlarmCycle"] = (decimal.Parse(setValue) / 60).ToString();
                            WindowsDownloadAlarmCycle.Text = dbSettings["WindowsDownloadAlarmCycle"];
                        }
                        if (!string.IsNullOrEmpty(valueString))
                        {
                            dbSettings["WindowsDownloadAlarmLimit"] = valueString;
                            WindowsDownloadAlarmLimit.Text = dbSettings["WindowsDownloadAlarmLimit"];
                        }
                    }
                    // Collection-interval entries for the other groups only fill their interval
                    // box. As with Windows, nothing for them is put into dbSettings.
                    if (set.TypeKey.ToUpper() == "ESXIINFOCOLLECTING")
                    {
                        EsxiCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "ESXICPUUSAGEWARNING")
                    {
                        // For ESXi and the other device groups, the cloud supplies only the alarm
                        // unit. Their cycles and limits stay as loaded from local settings.
                        EsxiCpuAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["EsxiCpuAlarmUnit"] = EsxiCpuAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "ESXIRAMUSAGEWARNING")
                    {
                        EsxiRamAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["EsxiRamAlarmUnit"] = EsxiRamAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "ESXIHDDUSAGEWARNING")
                    {
                        EsxiHddAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["EsxiHddAlarmUnit"] = EsxiHddAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "ESXIFLOWUSAGEWARNING")
                    {
                        EsxiFlowAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["EsxiFlowAlarmUnit"] = EsxiFlowAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "ESXIFLOWSENTWARNING")
                    {
                        EsxiUploadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["EsxiUploadAlarmUnit"] = EsxiUploadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "ESXIFLOWRECEIVEDWARNING")
                    {
                        EsxiDownloadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["EsxiDownloadAlarmUnit"] = EsxiDownloadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "LINUXINFOCOLLECTING")
                    {
                        LinuxCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "LINUXCPUUSAGEWARNING")
                    {
                        LinuxCpuAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["LinuxCpuAlarmUnit"] = LinuxCpuAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "LINUXRAMUSAGEWARNING")
                    {
                        LinuxRamAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["LinuxRamAlarmUnit"] = LinuxRamAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "LINUXHDDUSAGEWARNING")
                    {
                        LinuxHddAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["LinuxHddAlarmUnit"] = LinuxHddAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "LINUXFLOWUSAGEWARNING")
                    {
                        LinuxFlowAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["LinuxFlowAlarmUnit"] = LinuxFlowAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "LINUXFLOWSENTWARNING")
                    {
                        LinuxUploadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["LinuxUploadAlarmUnit"] = LinuxUploadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "LINUXFLOWRECEIVEDWARNING")
                    {
                        LinuxDownloadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["LinuxDownloadAlarmUnit"] = LinuxDownloadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "MACINFOCOLLECTING")
                    {
                        MacCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "MACCPUUSAGEWARNING")
                    {
                        MacCpuAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["MacCpuAlarmUnit"] = MacCpuAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "MACRAMUSAGEWARNING")
                    {
                        MacRamAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["MacRamAlarmUnit"] = MacRamAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "MACHDDUSAGEWARNING")
                    {
                        MacHddAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["MacHddAlarmUnit"] = MacHddAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "MACFLOWUSAGEWARNING")
                    {
                        MacFlowAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["MacFlowAlarmUnit"] = MacFlowAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "MACFLOWSENTWARNING")
                    {
                        MacUploadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["MacUploadAlarmUnit"] = MacUploadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "MACFLOWRECEIVEDWARNING")
                    {
                        MacDownloadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["MacDownloadAlarmUnit"] = MacDownloadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "NASINFOCOLLECTING")
                    {
                        NasCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "NASCPUUSAGEWARNING")
                    {
                        NasCpuAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["NasCpuAlarmUnit"] = NasCpuAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "NASRAMUSAGEWARNING")
                    {
                        NasRamAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["NasRamAlarmUnit"] = NasRamAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "NASHDDUSAGEWARNING")
                    {
                        NasHddAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["NasHddAlarmUnit"] = NasHddAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "NASFLOWUSAGEWARNING")
                    {
                        NasFlowAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["NasFlowAlarmUnit"] = NasFlowAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "NASFLOWSENTWARNING")
                    {
                        NasUploadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["NasUploadAlarmUnit"] = NasUploadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "NASFLOWRECEIVEDWARNING")
                    {
                        NasDownloadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["NasDownloadAlarmUnit"] = NasDownloadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "RAIDINFOCOLLECTING")
                    {
                        RaidCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    // Only the unit comes from this entry. The flipped RAID size limit and its
                    // cycle stay as LoadDbSetting left them.
                    if (set.TypeKey.ToUpper() == "RAIDHDDUSAGEWARNING")
                    {
                        RaidSizeAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["RaidSizeAlarmUnit"] = RaidSizeAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "RAIDHEALTHSTATUSWARNING")
                    {
                        // The RAID health unit is mirrored into dbSettings. When it is edited, the
                        // handler also fixes the limit and cycle.
                        RaidStatusAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["RaidStatusAlarmUnit"] = RaidStatusAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "FIREWALLINFOCOLLECTING")
                    {
                        FirewallCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "FIREWALLFLOWUSAGEWARNING")
                    {
                        FirewallFlowAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["FirewallFlowAlarmUnit"] = FirewallFlowAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "FIREWALLFLOWSENTWARNING")
                    {
                        FirewallUploadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["FirewallUploadAlarmUnit"] = FirewallUploadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "FIREWALLFLOWRECEIVEDWARNING")
                    {
                        FirewallDownloadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["FirewallDownloadAlarmUnit"] = FirewallDownloadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "SWITCHINFOCOLLECTING")
                    {
                        SwitchCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "SWITCHFLOWUSAGEWARNING")
                    {
                        SwitchFlowAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["SwitchFlowAlarmUnit"] = SwitchFlowAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "SWITCHFLOWSENTWARNING")
                    {
                        SwitchUploadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["SwitchUploadAlarmUnit"] = SwitchUploadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "SWITCHFLOWRECEIVEDWARNING")
                    {
                        SwitchDownloadAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["SwitchDownloadAlarmUnit"] = SwitchDownloadAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "UPSINFOCOLLECTING")
                    {
                        UpsCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "UPSOUTPUTLOADWARNING")
                    {
                        UpsOutputAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["UpsOutputAlarmUnit"] = UpsOutputAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "UPSTEMPERATUREWARNING")
                    {
                        UpsTemperatureAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["UpsTemperatureAlarmUnit"] = UpsTemperatureAlarmUnit.Text;
                    }
                    // Only the capacity unit is taken from the cloud. The decimal-flipped capacity
                    // limit loaded earlier is not affected.
                    if (set.TypeKey.ToUpper() == "UPSCAPACITYWARNING")
                    {
                        UpsCapacityAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["UpsCapacityAlarmUnit"] = UpsCapacityAlarmUnit.Text;
                    }
                    if (set.TypeKey.ToUpper() == "MSSQLINFOCOLLECTING")
                    {
                        MsSqlCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "MSSQLBACKUPFAILUREWARNING")
                    {
                        MsSQLBackupAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        // The MS SQL backup check has only a unit control. When it is edited, the
                        // handler copies the same value into the cycle.
                        dbSettings["MsSQLBackupAlarmUnit"] = MsSQLBackupAlarmUnit.Text;
                    }                    
                    if (set.TypeKey.ToUpper() == "OUTLOOKINFOCOLLECTING")
                    {
                        OutlookCollectionInterval.Text = (set.CollectionInterval / 60).ToString();
                    }
                    if (set.TypeKey.ToUpper() == "OUTLOOKFILESIZEWARNING")
                    {
                        // The file-size entry sets only the unit. Its limit and cycle remain the
                        // locally stored ones.
                        OutlookSizeAlarmUnit.Text = (set.CollectionInterval / 60).ToString();
                        dbSettings["OutlookSizeAlarmUnit"] = OutlookSizeAlarmUnit.Text;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure stops the loop at that entry. Later entries keep
                // their LoadDbSetting values.
                ErrorLogger.Error(ex);
            }
        }

        /// <param name="Key">System Key</param>
        /// <param name="Value">System Value</param>
        private void SaveXmlSetting(string Key, string Value)
        {
            try
            {
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
            }
        }

        /// <summary>
        /// This runs the Windows net command in two separate processes. WaitForExit blocks the
        /// calling thread until the stop finishes. No exit code is checked, so the start is
        /// attempted even when the stop fails, for example when the service is already stopped.
        /// </summary>
        public static void RestartService(string serviceName)
        {
            // Quotes are stripped so that the name cannot close the quoted argument passed to net.
            string name = (serviceName ?? string.Empty).Replace("\"", string.Empty);
            // The start command is launched only after the stop command has exited.
            System.Diagnostics.Process.Start("net", "stop \"" + name + "\"").WaitForExit();
            // This process is not waited on, so the method returns while the service may still be
            // starting.
            System.Diagnostics.Process.Start("net", "start \"" + name + "\"");
        }
        #endregion

        #region [ Events ]

        /// <summary>
        /// 關閉程式時儲存系統設定檔
        /// </summary>
        private void MainForm_Closed(object sender, EventArgs e)
        {
            try
            {
                // Settings edited through the focus handlers exist only in dbSettings until this
                // point, so closing the window is what persists them.
                SaveDbSetting();

                // Shutdown ends the application even if other windows are still open.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                // SaveDbSetting logs its own failures, so this catch sees only exceptions from
                // Shutdown.
                ErrorLogger.Error(ex);
            }
        }

        /// <summary>
        /// Windows監控值
        /// </summary>
        private void WindowsCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // This calls SaveXmlSetting, whose body is empty. Collection intervals are not written
            // into dbSettings, so they are not kept across closes.
            SaveXmlSetting("WINDOWSINFOCOLLECTING", WindowsCollectionInterval.Text);
        }
        /// <summary>
        /// 輸入完cpu警戒值後會跳到這進行事件(windows)
        /// </summary>
        private void WindowsCpuAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // SaveXmlSetting has an empty body, so only the dbSettings entry below has an effect.
            SaveXmlSetting("WINDOWSCPUUSAGEWARNING", WindowsCpuAlarmUnit.Text);
            // The cloud CPU unit is never written to dbSettings during load, unlike the RAM and
            // other units. The saved CPU unit changes only through this handler.
            dbSettings["WindowsCpuAlarmUnit"] = WindowsCpuAlarmUnit.Text;
        }
        /// <summary>
        /// 輸入完記憶體警戒值後會跳到這進行事件(windows)
        /// </summary>
        private void WindowsRamAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("WINDOWSRAMUSAGEWARNING", WindowsRamAlarmUnit.Text);
            // LostKeyboardFocus fires whenever keyboard focus leaves the box, edited or not.
            // Tabbing through therefore copies the current text again, which here may be a value
            // just set from the cloud.
            dbSettings["WindowsRamAlarmUnit"] = WindowsRamAlarmUnit.Text;
        }
        /// <summary>
        /// 磁碟空間監控值
        /// </summary>
        private void WindowsHddAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("WINDOWSHDDUSAGEWARNING", WindowsHddAlarmUnit.Text);
            dbSettings["WindowsHddAlarmUnit"] = WindowsHddAlarmUnit.Text;
        }
        /// <summary>
        /// 輸入完流量警戒值後會跳到這進行事件(windows)
        /// </summary>
        private void WindowsFlowAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("WINDOWSFLOWUSAGEWARNING", WindowsFlowAlarmUnit.Text);
            dbSettings["WindowsFlowAlarmUnit"] = WindowsFlowAlarmUnit.Text;
        }
        /// <summary>
        /// 輸出速率監控值
        /// </summary>
        private void WindowsUploadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("WINDOWSFLOWSENTWARNING", WindowsUploadAlarmUnit.Text);
            dbSettings["WindowsUploadAlarmUnit"] = WindowsUploadAlarmUnit.Text;
        }
        /// <summary>
        /// 輸入下載速率警戒值後會跳到這進行事件(windows)
        /// </summary>
        private void WindowsDownloadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("WINDOWSFLOWRECEIVEDWARNING", WindowsDownloadAlarmUnit.Text);
            dbSettings["WindowsDownloadAlarmUnit"] = WindowsDownloadAlarmUnit.Text;
        }

        private void WindowsCpuAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Limits and cycles are stored as raw control text. Empty text is stored as empty.
            dbSettings["WindowsCpuAlarmLimit"] = WindowsCpuAlarmLimit.Text;
        }

        private void WindowsCpuAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cycle text is stored as typed. No conversion to or from the seconds used by the
            // cloud entries happens here.
            dbSettings["WindowsCpuAlarmCycle"] = WindowsCpuAlarmCycle.Text;
        }

        private void WindowsRamAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A RAM limit typed here is replaced at the next start if the cloud warning entry
            // carries a threshold. That happens because LoadXmlSetting runs after LoadDbSetting
            // and writes into dbSettings.
            dbSettings["WindowsRamAlarmLimit"] = WindowsRamAlarmLimit.Text;
        }

        private void WindowsRamAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The same applies to the cycle. The cloud entry supplies it in seconds, and
            // LoadXmlSetting converts it to minutes before storing it.
            dbSettings["WindowsRamAlarmCycle"] = WindowsRamAlarmCycle.Text;
        }

        private void WindowsHddAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The stored HDD value is the complement of what is shown, so typing 85 stores "15".
            // The load step at 351 reverses it. Empty or decimal text such as "85.5" is not
            // stored, so the previous value stays.
            if (int.TryParse(WindowsHddAlarmLimit.Text, out var limit))
                dbSettings["WindowsHddAlarmLimit"] = (100 - limit).ToString();
        }

        /// <summary>
        /// HDD cycles are stored as typed. Only the HDD limit is flipped.
        /// </summary>
        private void WindowsHddAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["WindowsHddAlarmCycle"] = WindowsHddAlarmCycle.Text;
        }

        private void WindowsFlowAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Windows flow, upload and download limits and cycles can also be replaced by their
            // cloud entries at the next start.
            dbSettings["WindowsFlowAlarmLimit"] = WindowsFlowAlarmLimit.Text;
        }

        private void WindowsFlowAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["WindowsFlowAlarmCycle"] = WindowsFlowAlarmCycle.Text;
        }
        private void WindowsUploadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["WindowsUploadAlarmLimit"] = WindowsUploadAlarmLimit.Text;
        }

        private void WindowsUploadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["WindowsUploadAlarmCycle"] = WindowsUploadAlarmCycle.Text;
        }

        private void WindowsDownloadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Empty text is stored as an empty string. LoadDbSetting later shows it as an empty
            // box without error, because these keys are not parsed.
            dbSettings["WindowsDownloadAlarmLimit"] = WindowsDownloadAlarmLimit.Text;
        }

        private void WindowsDownloadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["WindowsDownloadAlarmCycle"] = WindowsDownloadAlarmCycle.Text;
        }

        /// <summary>
        /// Esxi監控時間
        /// </summary>
        private void EsxiCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The interval is passed only to SaveXmlSetting, and no dbSettings key holds
            // collection intervals. The cloud value read by LoadXmlSetting is what appears next
            // time.
            SaveXmlSetting("ESXIINFOCOLLECTING", EsxiCollectionInterval.Text);
        }

        private void EsxiCpuAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Limits and cycles outside the Windows group are not touched by LoadXmlSetting. Text
            // typed here is exactly what LoadDbSetting shows on the next start.
            dbSettings["EsxiCpuAlarmLimit"] = EsxiCpuAlarmLimit.Text;
        }

        private void EsxiCpuAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["EsxiCpuAlarmCycle"] = EsxiCpuAlarmCycle.Text;
        }
        /// <summary>
        /// 輸入完cpu警戒值後會跳到這進行事件(Esxi)
        /// </summary>
        private void EsxiCpuAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("ESXICPUUSAGEWARNING", EsxiCpuAlarmUnit.Text);
            // Each group's unit handler also copies the unit into dbSettings. This replaces the
            // cloud value that LoadXmlSetting wrote there earlier in the session.
            dbSettings["EsxiCpuAlarmUnit"] = EsxiCpuAlarmUnit.Text;
        }

        private void EsxiRamAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["EsxiRamAlarmLimit"] = EsxiRamAlarmLimit.Text;
        }

        private void EsxiRamAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["EsxiRamAlarmCycle"] = EsxiRamAlarmCycle.Text;
        }
        /// <summary>
        /// 輸入完記憶體警戒值後會跳到這進行事件(Esxi)
        /// </summary>
        private void EsxiRamAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("ESXIRAMUSAGEWARNING", EsxiRamAlarmUnit.Text);
            dbSettings["EsxiRamAlarmUnit"] = EsxiRamAlarmUnit.Text;
        }

        private void EsxiHddAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // This is the same flip as the Windows handler, with no range check. Typing 70 stores
            // "30", and typing "-5" stores "105".
            if (int.TryParse(EsxiHddAlarmLimit.Text, out var limit))
                dbSettings["EsxiHddAlarmLimit"] = (100 - limit).ToString();
        }

        private void EsxiHddAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["EsxiHddAlarmCycle"] = EsxiHddAlarmCycle.Text;
        }
        /// <summary>
        /// 磁碟空間監控值
        /// </summary>
        private void EsxiHddAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("ESXIHDDUSAGEWARNING", EsxiHddAlarmUnit.Text);
            dbSettings["EsxiHddAlarmUnit"] = EsxiHddAlarmUnit.Text;
        }

        private void EsxiFlowAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["EsxiFlowAlarmLimit"] = EsxiFlowAlarmLimit.Text;
        }

        private void EsxiFlowAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // This key is read back unchanged by LoadDbSetting, so the typed cycle returns on
            // screen after the next start.
            dbSettings["EsxiFlowAlarmCycle"] = EsxiFlowAlarmCycle.Text;
        }
        /// <summary>
        /// 輸入完流量警戒值後會跳到這進行事件(Esxi)
        /// </summary>
        private void EsxiFlowAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("ESXIFLOWUSAGEWARNING", EsxiFlowAlarmUnit.Text);
            dbSettings["EsxiFlowAlarmUnit"] = EsxiFlowAlarmUnit.Text;
        }

        private void EsxiUploadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["EsxiUploadAlarmLimit"] = EsxiUploadAlarmLimit.Text;
        }

        private void EsxiUploadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["EsxiUploadAlarmCycle"] = EsxiUploadAlarmCycle.Text;
        }
        /// <summary>
        /// 上傳速率監控值
        /// </summary>
        private void EsxiUploadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("ESXIFLOWSENTWARNING", EsxiUploadAlarmUnit.Text);
            dbSettings["EsxiUploadAlarmUnit"] = EsxiUploadAlarmUnit.Text;
        }

        private void EsxiDownloadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["EsxiDownloadAlarmLimit"] = EsxiDownloadAlarmLimit.Text;
        }

        private void EsxiDownloadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["EsxiDownloadAlarmCycle"] = EsxiDownloadAlarmCycle.Text;
        }
        /// <summary>
        /// 下載速率監控值
        /// </summary>
        private void EsxiDownloadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("ESXIFLOWRECEIVEDWARNING", EsxiDownloadAlarmUnit.Text);
            dbSettings["EsxiDownloadAlarmUnit"] = EsxiDownloadAlarmUnit.Text;
        }

        private void LinuxCpuAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxCpuAlarmLimit"] = LinuxCpuAlarmLimit.Text;
        }

        private void LinuxCpuAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxCpuAlarmCycle"] = LinuxCpuAlarmCycle.Text;
        }

        private void LinuxRamAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxRamAlarmLimit"] = LinuxRamAlarmLimit.Text;
        }

        private void LinuxRamAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxRamAlarmCycle"] = LinuxRamAlarmCycle.Text;
        }

        private void LinuxHddAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Text such as "70%" or "70.5" fails TryParse, so the stored value stays as it was.
            if (int.TryParse(LinuxHddAlarmLimit.Text, out var limit))
                dbSettings["LinuxHddAlarmLimit"] = (100 - limit).ToString();
        }

        private void LinuxHddAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxHddAlarmCycle"] = LinuxHddAlarmCycle.Text;
        }

        private void LinuxFlowAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxFlowAlarmLimit"] = LinuxFlowAlarmLimit.Text;
        }

        private void LinuxFlowAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The Linux flow limit and cycle have no cloud override, so only this handler changes
            // them.
            dbSettings["LinuxFlowAlarmCycle"] = LinuxFlowAlarmCycle.Text;
        }

        private void LinuxUploadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxUploadAlarmLimit"] = LinuxUploadAlarmLimit.Text;
        }

        private void LinuxUploadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxUploadAlarmCycle"] = LinuxUploadAlarmCycle.Text;
        }

        private void LinuxDownloadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxDownloadAlarmLimit"] = LinuxDownloadAlarmLimit.Text;
        }

        private void LinuxDownloadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["LinuxDownloadAlarmCycle"] = LinuxDownloadAlarmCycle.Text;
        }
        /// <summary>
        /// Linux監控時間
        /// </summary>
        private void LinuxCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("LINUXINFOCOLLECTING", LinuxCollectionInterval.Text);
        }
        /// <summary>
        /// 輸入完cpu警戒值後會跳到這進行事件(Linux)
        /// </summary>
        private void LinuxCpuAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("LINUXCPUUSAGEWARNING", LinuxCpuAlarmUnit.Text);
            dbSettings["LinuxCpuAlarmUnit"] = LinuxCpuAlarmUnit.Text;
        }
        /// <summary>
        /// 輸入完記憶體警戒值後會跳到這進行事件(Linux)
        /// </summary>
        private void LinuxRamAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("LINUXRAMUSAGEWARNING", LinuxRamAlarmUnit.Text);
            dbSettings["LinuxRamAlarmUnit"] = LinuxRamAlarmUnit.Text;
        }
        /// <summary>
        /// 磁碟空間監控值
        /// </summary>
        private void LinuxHddAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("LINUXHDDUSAGEWARNING", LinuxHddAlarmUnit.Text);
            dbSettings["LinuxHddAlarmUnit"] = LinuxHddAlarmUnit.Text;
        }
        /// <summary>
        /// 輸入完流量警戒值後會跳到這進行事件(Linux)
        /// </summary>
        private void LinuxFlowAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("LINUXFLOWUSAGEWARNING", LinuxFlowAlarmUnit.Text);
            dbSettings["LinuxFlowAlarmUnit"] = LinuxFlowAlarmUnit.Text;
        }
        /// <summary>
        /// 上傳速率監控值
        /// </summary>
        private void LinuxUploadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("LINUXFLOWSENTWARNING", LinuxUploadAlarmUnit.Text);
            dbSettings["LinuxUploadAlarmUnit"] = LinuxUploadAlarmUnit.Text;
        }
        /// <summary>
        /// 下載速率監控值
        /// </summary>
        private void LinuxDownloadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("LINUXFLOWRECEIVEDWARNING", LinuxDownloadAlarmUnit.Text);
            dbSettings["LinuxDownloadAlarmUnit"] = LinuxDownloadAlarmUnit.Text;
        }

        private void MacCpuAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacCpuAlarmLimit"] = MacCpuAlarmLimit.Text;
        }

        private void MacCpuAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacCpuAlarmCycle"] = MacCpuAlarmCycle.Text;
        }

        private void MacRamAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacRamAlarmLimit"] = MacRamAlarmLimit.Text;
        }

        private void MacRamAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacRamAlarmCycle"] = MacRamAlarmCycle.Text;
        }

        private void MacHddAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // int.TryParse accepts leading and trailing spaces, so " 80 " stores "20".
            if (int.TryParse(MacHddAlarmLimit.Text, out var limit))
                dbSettings["MacHddAlarmLimit"] = (100 - limit).ToString();
        }

        private void MacHddAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacHddAlarmCycle"] = MacHddAlarmCycle.Text;
        }

        private void MacFlowAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacFlowAlarmLimit"] = MacFlowAlarmLimit.Text;
        }

        private void MacFlowAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Mac flow values are stored as typed text and read back by LoadDbSetting without
            // parsing.
            dbSettings["MacFlowAlarmCycle"] = MacFlowAlarmCycle.Text;
        }

        private void MacUploadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacUploadAlarmLimit"] = MacUploadAlarmLimit.Text;
        }

        private void MacUploadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacUploadAlarmCycle"] = MacUploadAlarmCycle.Text;
        }

        private void MacDownloadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacDownloadAlarmLimit"] = MacDownloadAlarmLimit.Text;
        }

        private void MacDownloadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["MacDownloadAlarmCycle"] = MacDownloadAlarmCycle.Text;
        }
        /// <summary>
        /// Mac監控時間
        /// </summary>
        private void MacCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("MACINFOCOLLECTING", MacCollectionInterval.Text);
        }
        /// <summary>
        /// 輸入完cpu警戒值後會跳到這進行事件(Mac)
        /// </summary>
        private void MacCpuAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("MACCPUUSAGEWARNING", MacCpuAlarmUnit.Text);
            dbSettings["MacCpuAlarmUnit"] = MacCpuAlarmUnit.Text;
        }
        /// <summary>
        /// 輸入完記憶體警戒值後會跳到這進行事件(Mac)
        /// </summary>
        private void MacRamAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("MACRAMUSAGEWARNING", MacRamAlarmUnit.Text);
            dbSettings["MacRamAlarmUnit"] = MacRamAlarmUnit.Text;
        }
        /// <summary>
        /// 磁碟空間監控值
        /// </summary>
        private void MacHddAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("MACHDDUSAGEWARNING", MacHddAlarmUnit.Text);
            dbSettings["MacHddAlarmUnit"] = MacHddAlarmUnit.Text;
        }
        /// <summary>
        /// 輸入完流量警戒值後會跳到這進行事件(Mac)
        /// </summary>
        private void MacFlowAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("MACFLOWUSAGEWARNING", MacFlowAlarmUnit.Text);
            dbSettings["MacFlowAlarmUnit"] = MacFlowAlarmUnit.Text;
        }
        /// <summary>
        /// 上傳速率監控值
        /// </summary>
        private void MacUploadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("MACFLOWSENTWARNING", MacUploadAlarmUnit.Text);
            dbSettings["MacUploadAlarmUnit"] = MacUploadAlarmUnit.Text;
        }
        /// <summary>
        /// 下載速率監控值
        /// </summary>
        private void MacDownloadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("MACFLOWRECEIVEDWARNING", MacDownloadAlarmUnit.Text);
            dbSettings["MacDownloadAlarmUnit"] = MacDownloadAlarmUnit.Text;
        }

        private void NasCpuAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasCpuAlarmLimit"] = NasCpuAlarmLimit.Text;
        }

        private void NasCpuAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasCpuAlarmCycle"] = NasCpuAlarmCycle.Text;
        }

        private void NasRamAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasRamAlarmLimit"] = NasRamAlarmLimit.Text;
        }

        private void NasRamAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasRamAlarmCycle"] = NasRamAlarmCycle.Text;
        }

        private void NasHddAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // A value above 100 gives a negative stored number. For example, 120 stores "-20",
            // which LoadDbSetting turns back into 120.
            if (int.TryParse(NasHddAlarmLimit.Text, out var limit))
                dbSettings["NasHddAlarmLimit"] = (100 - limit).ToString();
        }

        private void NasHddAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasHddAlarmCycle"] = NasHddAlarmCycle.Text;
        }

        private void NasFlowAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasFlowAlarmLimit"] = NasFlowAlarmLimit.Text;
        }

        private void NasFlowAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // NAS cycles, like the other groups' cycles, are not converted between seconds and
            // minutes on this side.
            dbSettings["NasFlowAlarmCycle"] = NasFlowAlarmCycle.Text;
        }

        private void NasUploadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasUploadAlarmLimit"] = NasUploadAlarmLimit.Text;
        }

        private void NasUploadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasUploadAlarmCycle"] = NasUploadAlarmCycle.Text;
        }

        private void NasDownloadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasDownloadAlarmLimit"] = NasDownloadAlarmLimit.Text;
        }

        private void NasDownloadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["NasDownloadAlarmCycle"] = NasDownloadAlarmCycle.Text;
        }
        /// <summary>
        /// Nas監控時間
        /// </summary>
        private void NasCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("NASINFOCOLLECTING", NasCollectionInterval.Text);
        }
        /// <summary>
        /// 輸入完cpu警戒值後會跳到這進行事件(Nas)
        /// </summary>
        private void NasCpuAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("NASCPUUSAGEWARNING", NasCpuAlarmUnit.Text);
            dbSettings["NasCpuAlarmUnit"] = NasCpuAlarmUnit.Text;
        }
        /// <summary>
        /// 輸入完記憶體警戒值後會跳到這進行事件(Nas)
        /// </summary>
        private void NasRamAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("NASRAMUSAGEWARNING", NasRamAlarmUnit.Text);
            dbSettings["NasRamAlarmUnit"] = NasRamAlarmUnit.Text;
        }
        /// <summary>
        /// 磁碟空間監控值
        /// </summary>
        private void NasHddAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("NASHDDUSAGEWARNING", NasHddAlarmUnit.Text);
            dbSettings["NasHddAlarmUnit"] = NasHddAlarmUnit.Text;
        }
        /// <summary>
        /// 輸入完流量警戒值後會跳到這進行事件(Nas)
        /// </summary>
        private void NasFlowAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("NASFLOWUSAGEWARNING", NasFlowAlarmUnit.Text);
            dbSettings["NasFlowAlarmUnit"] = NasFlowAlarmUnit.Text;
        }
        /// <summary>
        /// 上傳速率監控值
        /// </summary>
        private void NasUploadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("NASFLOWSENTWARNING", NasUploadAlarmUnit.Text);
            dbSettings["NasUploadAlarmUnit"] = NasUploadAlarmUnit.Text;
        }
        /// <summary>
        /// 下載速率監控值
        /// </summary>
        private void NasDownloadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("NASFLOWRECEIVEDWARNING", NasDownloadAlarmUnit.Text);
            dbSettings["NasDownloadAlarmUnit"] = NasDownloadAlarmUnit.Text;
        }
        /// <summary>
        /// Raid監控時間
        /// </summary>
        private void RaidCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("RAIDINFOCOLLECTING", RaidCollectionInterval.Text);
        }

        private void RaidSizeAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The RAID size limit is stored as the complement: typing 90 stores "10". The input
            // must be whole-number text, or it is not stored.
            if (int.TryParse(RaidSizeAlarmLimit.Text, out var limit))
                dbSettings["RaidSizeAlarmLimit"] = (100 - limit).ToString();
        }

        private void RaidSizeAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The cycle is kept as typed. Only the RAID size limit uses the flipped form.
            dbSettings["RaidSizeAlarmCycle"] = RaidSizeAlarmCycle.Text;
        }
        /// <summary>
        /// 未使用空間監控值
        /// </summary>
        private void RaidSizeAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("RAIDHDDUSAGEWARNING", RaidSizeAlarmUnit.Text);
            dbSettings["RaidSizeAlarmUnit"] = RaidSizeAlarmUnit.Text;
        }
        /// <summary>
        /// Raid集線器健康狀態
        /// </summary>
        private void RaidStatusAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("RAIDHEALTHSTATUSWARNING", RaidStatusAlarmUnit.Text);
            // The RAID health alarm has no limit control. The limit is fixed at "0", and the cycle
            // always mirrors the unit value.
            dbSettings["RaidStatusAlarmLimit"] = "0";
            // These keys may be absent from the loaded dictionary. The indexer setter adds them,
            // whereas LoadDbSetting's getter would throw on a missing key.
            dbSettings["RaidStatusAlarmCycle"] = RaidStatusAlarmUnit.Text;
            dbSettings["RaidStatusAlarmUnit"] = RaidStatusAlarmUnit.Text;
        }

        private void FirewallFlowAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["FirewallFlowAlarmLimit"] = FirewallFlowAlarmLimit.Text;
        }

        private void FirewallFlowAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The firewall values are plain text. None of them is flipped or parsed.
            dbSettings["FirewallFlowAlarmCycle"] = FirewallFlowAlarmCycle.Text;
        }

        private void FirewallUploadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["FirewallUploadAlarmLimit"] = FirewallUploadAlarmLimit.Text;
        }

        private void FirewallUploadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["FirewallUploadAlarmCycle"] = FirewallUploadAlarmCycle.Text;
        }

        private void FirewallDownloadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["FirewallDownloadAlarmLimit"] = FirewallDownloadAlarmLimit.Text;
        }

        private void FirewallDownloadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["FirewallDownloadAlarmCycle"] = FirewallDownloadAlarmCycle.Text;
        }
        /// <summary>
        /// Fw監控時間
        /// </summary>
        private void FirewallCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("FIREWALLINFOCOLLECTING", FirewallCollectionInterval.Text);
        }
        /// <summary>
        /// 流量速率監控值
        /// </summary>
        private void FirewallFlowAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("FIREWALLFLOWUSAGEWARNING", FirewallFlowAlarmUnit.Text);
            dbSettings["FirewallFlowAlarmUnit"] = FirewallFlowAlarmUnit.Text;
        }
        /// <summary>
        /// 上傳速率監控值
        /// </summary>
        private void FirewallUploadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("FIREWALLFLOWSENTWARNING", FirewallUploadAlarmUnit.Text);
            dbSettings["FirewallUploadAlarmUnit"] = FirewallUploadAlarmUnit.Text;
        }
        /// <summary>
        /// 下載速率監控值
        /// </summary>
        private void FirewallDownloadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("FIREWALLFLOWRECEIVEDWARNING", FirewallDownloadAlarmUnit.Text);
            dbSettings["FirewallDownloadAlarmUnit"] = FirewallDownloadAlarmUnit.Text;
        }

        private void SwitchFlowAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["SwitchFlowAlarmLimit"] = SwitchFlowAlarmLimit.Text;
        }

        private void SwitchFlowAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The switch flow cycle is stored as typed, like every other traffic cycle.
            dbSettings["SwitchFlowAlarmCycle"] = SwitchFlowAlarmCycle.Text;
        }

        private void SwitchUploadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["SwitchUploadAlarmLimit"] = SwitchUploadAlarmLimit.Text;
        }

        private void SwitchUploadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["SwitchUploadAlarmCycle"] = SwitchUploadAlarmCycle.Text;
        }

        private void SwitchDownloadAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["SwitchDownloadAlarmLimit"] = SwitchDownloadAlarmLimit.Text;
        }

        private void SwitchDownloadAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["SwitchDownloadAlarmCycle"] = SwitchDownloadAlarmCycle.Text;
        }
        /// <summary>
        /// Switch監控時間
        /// </summary>
        private void SwitchCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("SWITCHINFOCOLLECTING", SwitchCollectionInterval.Text);
        }
        /// <summary>
        /// 流量速率監控值
        /// </summary>
        private void SwitchFlowAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("SWITCHFLOWUSAGEWARNING", SwitchFlowAlarmUnit.Text);
            dbSettings["SwitchFlowAlarmUnit"] = SwitchFlowAlarmUnit.Text;
        }
        /// <summary>
        /// 上傳速率監控值
        /// </summary>
        private void SwitchUploadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("SWITCHFLOWSENTWARNING", SwitchUploadAlarmUnit.Text);
            dbSettings["SwitchUploadAlarmUnit"] = SwitchUploadAlarmUnit.Text;
        }
        /// <summary>
        /// 下載速率監控值
        /// </summary>
        private void SwitchDownloadAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("SWITCHFLOWRECEIVEDWARNING", SwitchDownloadAlarmUnit.Text);
            dbSettings["SwitchDownloadAlarmUnit"] = SwitchDownloadAlarmUnit.Text;
        }

        private void UpsOutputAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // UPS output and temperature values are plain text with no conversion.
            dbSettings["UpsOutputAlarmLimit"] = UpsOutputAlarmLimit.Text;
        }

        private void UpsOutputAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["UpsOutputAlarmCycle"] = UpsOutputAlarmCycle.Text;
        }

        private void UpsTemperatureAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["UpsTemperatureAlarmLimit"] = UpsTemperatureAlarmLimit.Text;
        }

        private void UpsTemperatureAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["UpsTemperatureAlarmCycle"] = UpsTemperatureAlarmCycle.Text;
        }

        /// <summary>
        /// decimal.TryParse and ToString use the current culture, so the decimal separator in the
        /// stored text follows the machine's regional settings.
        /// </summary>
        private void UpsCapacityAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The value is stored as the complement on a decimal basis: typing 87.5 stores "12.5".
            // LoadDbSetting reverses this on the next start.
            if (decimal.TryParse(UpsCapacityAlarmLimit.Text, out var limit))
                dbSettings["UpsCapacityAlarmLimit"] = (100 - limit).ToString();
        }

        private void UpsCapacityAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["UpsCapacityAlarmCycle"] = UpsCapacityAlarmCycle.Text;
        }
        /// <summary>
        /// Ups監控時間
        /// </summary>
        private void UpsCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("UPSINFOCOLLECTING", UpsCollectionInterval.Text);
        }
        /// <summary>
        /// 連結設備出線負載
        /// </summary>
        private void UpsOutputAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("UPSOUTPUTLOADWARNING", UpsOutputAlarmUnit.Text);
            dbSettings["UpsOutputAlarmUnit"] = UpsOutputAlarmUnit.Text;
        }
        /// <summary>
        /// 電池溫度
        /// </summary>
        private void UpsTemperatureAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("UPSTEMPERATUREWARNING", UpsTemperatureAlarmUnit.Text);
            dbSettings["UpsTemperatureAlarmUnit"] = UpsTemperatureAlarmUnit.Text;
        }
        /// <summary>
        /// 電池電容量
        /// </summary>
        private void UpsCapacityAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("UPSCAPACITYWARNING", UpsCapacityAlarmUnit.Text);
            dbSettings["UpsCapacityAlarmUnit"] = UpsCapacityAlarmUnit.Text;
        }
        /// <summary>
        /// MsSql監控時間
        /// </summary>
        private void MsSqlCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("MSSQLINFOCOLLECTING", MsSqlCollectionInterval.Text);
        }

        /// <summary>
        /// MsSql備份失敗 小時
        /// </summary>
        private void MsSQLBackupAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("MSSQLBACKUPFAILUREWARNING", MsSQLBackupAlarmUnit.Text);
            // There is no separate cycle control, so the cycle is kept equal to the unit.
            dbSettings["MsSQLBackupAlarmCycle"] = MsSQLBackupAlarmUnit.Text;
            dbSettings["MsSQLBackupAlarmUnit"] = MsSQLBackupAlarmUnit.Text;
        }
        /// <summary>
        /// Outlook監控時間
        /// </summary>
        private void OutlookCollectionInterval_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("OUTLOOKINFOCOLLECTING", OutlookCollectionInterval.Text);
        }
        /// <summary>
        /// Outlook的檔案大小
        /// </summary>
        private void OutlookSizeAlarmUnit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SaveXmlSetting("OUTLOOKFILESIZEWARNING", OutlookSizeAlarmUnit.Text);
            // The unit is stored here. The file-size limit and cycle have their own handlers
            // below.
            dbSettings["OutlookSizeAlarmUnit"] = OutlookSizeAlarmUnit.Text;
        }
        
        private void OutlookSizeAlarmLimit_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["OutlookSizeAlarmLimit"] = OutlookSizeAlarmLimit.Text;
        }

        private void OutlookSizeAlarmCycle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Like the limit, the cycle is plain text that LoadDbSetting reads back unchanged.
            dbSettings["OutlookSizeAlarmCycle"] = OutlookSizeAlarmCycle.Text;
        }
        /// <summary>
        /// SMTP server : Host
        /// </summary>
        private void SmtpHost_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["SmtpHost"] = SmtpHost.Text;
        }
        /// <summary>
        /// SMTP server : Port
        /// </summary>
        private void SmtpPort_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The port is stored as text without a numeric check.
            dbSettings["SmtpPort"] = SmtpPort.Text;
        }
        /// <summary>
        /// SMTP server : Account
        /// </summary>
        private void SmtpAccount_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The account is stored in clear text, while the password handler below encrypts its
            // value.
            dbSettings["SmtpAccount"] = SmtpAccount.Text;
        }
        /// <summary>
        /// SMTP server : Password
        /// </summary>
        private void SmtpPw_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // PasswordBox.Password is a plain property rather than a bindable one, so the handler
            // reads it directly.
            var pw = SmtpPw.Password;
            // The password is always re-encrypted, including when empty. The loader decrypts only
            // non-empty values, so an empty password may not round-trip as empty.
            dbSettings["SmtpPw"] = CommonActionControl.StringEncrypt.aesEncryptBase64(pw);
        }
        /// <summary>
        /// SMTP server : Mail To
        /// </summary>
        private void SmtpMailTo_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["SmtpMailTo"] = SmtpMailTo.Text;
        }
        /// <summary>
        /// SMTP server : Mail From
        /// </summary>
        private void SmtpMailFrom_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            dbSettings["SmtpMailFrom"] = SmtpMailFrom.Text;
        }
        /// <summary>
        /// SLACK server : webhook
        /// </summary>
        private void SlackWebhook_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The webhook address is stored as typed. No format check happens here.
            dbSettings["SlackWebhook"] = SlackWebhook.Text;
        }
        /// <summary>
        /// 開啟源碼形連結
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI is opened in the system default handler. Setting Handled stops WPF from also
            // trying to navigate.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// 選擇PST/OST檔案路徑
        /// </summary>
        private void BtnSetPstPath_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // The filter allows only .pst and .ost files. The chosen path goes into the placement
            // box, which doubles as the file location for File devices.
            dlg.Filter = "郵箱檔 (*.pst;*.ost)|*.pst;*.ost;";
            // FilterIndex is 1-based, so 1 selects the only filter in the list.
            dlg.FilterIndex = 1;
            // Show open file dialog box
            var result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true)
            {
                string path = dlg.FileName;
                // Only a confirmed choice reaches here. Cancel returns false and leaves the
                // previous path in the box.
                TxtPlacement.Text = path;
            }
        }

        /// <summary>
        /// Defaults are applied when the list closes, based on the Text at that moment. Choosing
        /// the same type again therefore resets the port and account to that type's defaults.
        /// </summary>
        private void CbDeviceItem_DropDownClosed(object sender, EventArgs e)
        {
            // Text is empty when the list closes with nothing chosen, for example right after a
            // reset sets SelectedIndex to -1. Nothing changes in that case.
            if (!string.IsNullOrEmpty(CbDeviceItem.Text))
            {
                // The combo's items are the enum values, so the Text is an enum name and
                // Enum.Parse succeeds. Typed free text would throw here.
                var item = (DeviceInfoClass.Item)Enum.Parse(typeof(DeviceInfoClass.Item), CbDeviceItem.Text);
                // The mailbox-file type is configured through a file path picked with
                // BtnSetPstPath, so its address fields are fixed rather than typed.
                if (item == DeviceInfoClass.Item.Outlook)
                {
                    BtnSetPstPath.Visibility = Visibility.Visible;
                    // File devices are local, so the address is fixed to loopback and locked. The
                    // port is set to 0 and the account is cleared.
                    TxtIp.FirstByte = "127";
                    TxtIp.SecondByte = "0";
                    TxtIp.ThirdByte = "0";
                    TxtIp.FourthByte = "1";
                    TxtIp.IsEnabled = false;
                    // Port 0 still passes int.Parse in BtnSaveDevice_Click, so a mailbox-file
                    // record is saved with port 0.
                    TxtPort.Text = "0";
                    TxtPort.IsEnabled = false;
                    TxtAcc.Text = "";
                    TxtAcc.IsEnabled = false;
                    TxtPwd.IsEnabled = false;
                }
                else
                {
                    BtnSetPstPath.Visibility = Visibility.Hidden;
                    TxtIp.FirstByte = "0";
                    TxtIp.SecondByte = "0";
                    TxtIp.ThirdByte = "0";
                    TxtIp.FourthByte = "0";
                    TxtIp.IsEnabled = true;
                    TxtPort.IsEnabled = true;
                    TxtAcc.IsEnabled = true;
                    TxtPwd.IsEnabled = true;

                    TxtHost.Visibility = Visibility.Hidden;
                    TxtIp.Visibility = Visibility.Visible;
                    LblIp.Content = "IP";

                    // The host text is cleared so that a leftover host from a BLUE_SCREEN entry
                    // does not take precedence over the IP on save.
                    TxtHost.Text = "";

                    if (item == DeviceInfoClass.Item.MsSQL)
                    {
                        // The MS SQL defaults are port 1433 with account "sa".
                        TxtPort.Text = "1433";
                        TxtAcc.Text = "sa";
                        
                    }
                    else if (item == DeviceInfoClass.Item.Veeam)
                    {
                        // BLUE_SCREEN is addressed by host name, so the IP box is swapped for the
                        // host text box on port 9399.
                        TxtPort.Text = "9399";
                        TxtAcc.Text = "";
                        TxtIp.Visibility = Visibility.Hidden;
                        TxtHost.Visibility = Visibility.Visible;
                        LblIp.Content = "Host";
                    }
                    else
                    {
                        // Other types get port 161 with community "public", the same defaults as
                        // the XAML and reset.
                        TxtPort.Text = "161";
                        TxtAcc.Text = "public";
                    }
                }
            }
        }

        /// <summary>
        /// The form is validated and a row is built from it. The device is then contacted through
        /// TerminalInfoControl.GetInfo, and the row is saved only after a successful reply.
        /// </summary>
        private void BtnSaveDevice_Click(object sender, RoutedEventArgs e)
        {
            // Text is empty until a type is chosen, which includes the state after a reset or a
            // grid reload.
            if (string.IsNullOrEmpty(CbDeviceItem.Text))
            {
                MessageBox.Show("[類型]不得為空");
                return;
            }
            // This dotted form is used only for the empty-address check. With all four boxes at
            // "0" and an empty host box, the save is refused.
            string ip = $"{TxtIp.FirstByte}.{TxtIp.SecondByte}.{TxtIp.ThirdByte}.{TxtIp.FourthByte}";
            // The check passes if either a host name or a non-zero IP is present.
            if (string.IsNullOrEmpty(TxtHost.Text) && (string.IsNullOrEmpty(ip) || ip == "0.0.0.0"))
            {
                MessageBox.Show("[IP]/[Host]不得為空");
                return;
            }
            try
            {
                // A new row is built from the form on every save. Model and Operator are filled
                // only after the device replies successfully.
                var row = new DeviceInfoClass.Row();
                // The ID comes from the label. Empty or malformed label text makes Guid.Parse
                // throw, and the catch below reports it as a save failure.
                row.ID = Guid.Parse(LblDeviceID.Content.ToString());
                // A non-empty host name takes precedence over the IP boxes.
                if (!string.IsNullOrEmpty(TxtHost.Text))
                    row.Ip = TxtHost.Text;
                else
                    row.Ip = $"{TxtIp.FirstByte}.{TxtIp.SecondByte}.{TxtIp.ThirdByte}.{TxtIp.FourthByte}";
                // Non-numeric or empty port text throws here and is handled by the catch.
                row.Port = int.Parse(TxtPort.Text);
                row.Acc = TxtAcc.Text;
                // An empty password box leaves Pwd unset instead of storing an encrypted empty
                // string.
                if (!string.IsNullOrEmpty(TxtPwd.Password))
                    row.Pwd = CommonActionControl.StringEncrypt.aesEncryptBase64(TxtPwd.Password);
                // The type number comes from the same enum text checked above, so No matches the
                // type shown in the dropdown.
                row.No = (int)Enum.Parse(typeof(DeviceInfoClass.Item), CbDeviceItem.Text);
                row.Placement = TxtPlacement.Text;

                // GetInfo receives the row as built so far, with no Model or Operator set yet.
                var deviceInfoControl = new TerminalInfoControl();
                // The device is contacted before saving. Only a successful reply is stored, and
                // its Remark becomes the model.
                var resultObj = deviceInfoControl.GetInfo(row);
                // When IsSuccess is false, nothing is saved and the form keeps its values for
                // another try.
                if (resultObj.IsSuccess)
                {
                    row.Model = resultObj.Remark;
                    row.Placement = TxtPlacement.Text;
                    // Index 0 is add ("I") and index 1 is edit ("U"). Any other index leaves
                    // Operator unset.
                    if (CbDeviceType.SelectedIndex == 0)
                        row.Operator = "I";
                    if (CbDeviceType.SelectedIndex == 1)
                        row.Operator = "U";
                    // SaveDevice also reloads the grid and resets the form. After a successful
                    // save, the entry fields return to add mode with a new ID.
                    SaveDevice(row);
                }
                else
                    MessageBox.Show("設備資料驗證失敗，請重新確認輸入資料是否正常或與設備連線是否正常");
            }
            catch (Exception ex)
            {
                MessageBox.Show("設備資料儲存失敗，請重新確認輸入資料是否正常或與設備連線是否正常");
                // Guid, port and device errors all end here. The user sees one general message
                // while the log keeps the exception.
                ErrorLogger.Error(ex);
            }
            
        }

        /// <summary>
        /// The check uses SelectedIndex at the moment the list opens, before the user picks a new
        /// entry.
        /// </summary>
        private void CbDeviceType_DropDownOpened(object sender, EventArgs e)
        {
            // A fresh ID is issued whenever the dropdown opens in add mode, so each new entry gets
            // its own GUID.
            if (CbDeviceType.SelectedIndex == 0)
                LblDeviceID.Content = Guid.NewGuid().ToString();
        }

        private void BtnResetDevice_Click(object sender, RoutedEventArgs e)
        {
            // This restores the add-mode defaults used by LoadDeviceInit, with a new ID and the
            // type unlocked.
            CbDeviceItem.SelectedIndex = -1;
            // The type is re-enabled here because LoadDevice locks it while a record is being
            // edited.
            CbDeviceItem.IsEnabled = true;
            TxtIp.FirstByte = "0";
            TxtIp.SecondByte = "0";
            TxtIp.ThirdByte = "0";
            TxtIp.FourthByte = "0";
            TxtIp.IsEnabled = true;
            TxtPort.Text = "161";
            TxtAcc.Text = "public";
            TxtPwd.Password = string.Empty;
            TxtPlacement.Text = string.Empty;
            BtnSetPstPath.Visibility = Visibility.Hidden;
            // Setting the index in code does not open the dropdown, so the new ID is issued
            // explicitly on the next line.
            CbDeviceType.SelectedIndex = 0;
            LblDeviceID.Content = Guid.NewGuid().ToString();
        }
        /// <summary>
        /// init方式載入設備清單
        /// </summary>
        private void LoadDeviceInit()
        {
            // This reads the devices again instead of using DeviceRecords, so the grid reflects
            // the latest saves.
            var deviceInfoRecords = dac.LoadDevices();
            // Inside the loop, casting a No that has no matching enum member still works, and
            // ToString shows the number. For example, 42 becomes "42".
            foreach (var row in deviceInfoRecords)
            {
                // Item is filled from the numeric No so the grid's type column shows the enum
                // name.
                row.Item = ((DeviceInfoClass.Item)row.No).ToString();
                if (string.IsNullOrEmpty(row.Model))
                {
                    // A missing model is looked up from the device and saved as an update.
                    // SaveDeviceDirectly is used because SaveDevice would call this method again.
                    row.Model = new DeviceInfoControl().GetModel(row);
                    // The U marker makes this an update of the existing record, keeping its ID.
                    row.Operator = "U";
                    // If GetModel returns empty, the row is still saved. The lookup is then tried
                    // again on the next load, because the empty-model test runs each time.
                    SaveDeviceDirectly(row);
                }
            }
            // After binding, the entry fields are reset to add mode with a new ID.
            DeviceList.ItemsSource = deviceInfoRecords;
            // Clearing the type means the next save is refused until a type is chosen.
            CbDeviceItem.SelectedIndex = -1;
            CbDeviceType.SelectedIndex = 0;
            CbDeviceItem.IsEnabled = true;
            LblDeviceID.Content = Guid.NewGuid().ToString();
            TxtIp.FirstByte = "0";
            TxtIp.SecondByte = "0";
            TxtIp.ThirdByte = "0";
            TxtIp.FourthByte = "0";
            // The IP boxes are shown and the host box is hidden and cleared, undoing the layout
            // used for the host-addressed type.
            TxtIp.Visibility = Visibility.Visible;
            LblIp.Content = "IP";
            TxtHost.Visibility = Visibility.Hidden;
            TxtHost.Text = "";
            TxtPort.Text = "161";
            TxtAcc.Text = "public";
            TxtPwd.Password = string.Empty;
            TxtPlacement.Text = string.Empty;
            LblDeviceID.Content = Guid.NewGuid().ToString();
            BtnSetPstPath.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// 依照目錄下的清單載入設備
        /// </summary>
        /// <param name="row">設備資訊</param>
        private void LoadDevice(DeviceInfoClass.Row row)
        {
            try
            {
                // The type is locked while editing, so an existing record keeps its No.
                CbDeviceItem.Text = ((DeviceInfoClass.Item)row.No).ToString();
                // Locking the type stops the dropdown handler from resetting the address fields
                // while a record is being edited.
                CbDeviceItem.IsEnabled = false;
                var ip = row.Ip;
                // The four-part split plus IPAddress.TryParse keeps short forms such as "10.1",
                // which TryParse alone accepts, out of the octet boxes. Those values go to the
                // host box instead.
                var ips = ip.Split('.');
                if (ips.Length == 4 && System.Net.IPAddress.TryParse(ip, out _))
                {
                    TxtIp.FirstByte = ips[0];
                    TxtIp.SecondByte = ips[1];
                    TxtIp.ThirdByte = ips[2];
                    TxtIp.FourthByte = ips[3];
                    TxtIp.Visibility = Visibility.Visible;
                    LblIp.Content = "IP";
                    TxtHost.Visibility = Visibility.Hidden;
                    TxtHost.Text = "";
                }
                else
                    TxtHost.Text = ip;
                // The port is shown from the stored integer, so this box always gets a number when
                // a record loads.
                TxtPort.Text = row.Port.ToString();
                TxtAcc.Text = row.Acc;
                // The password is decrypted only when stored. Otherwise the box is cleared.
                if (!string.IsNullOrEmpty(row.Pwd))
                    TxtPwd.Password = CommonActionControl.StringEncrypt.aesDecryptBase64(row.Pwd);
                else
                    TxtPwd.Password = string.Empty;
                // For the mailbox-file type, the placement also holds the file path set by
                // BtnSetPstPath_Click.
                TxtPlacement.Text = row.Placement;
                // Editing switches to update mode and shows the record's own ID, so the save
                // updates that row.
                CbDeviceType.SelectedIndex = 1;
                // The label keeps the record's own ID. BtnSaveDevice_Click parses that label, so
                // the save is sent as an update for the same record.
                LblDeviceID.Content = row.ID.ToString();
                // This type-specific part mirrors the dropdown handler but leaves the port,
                // account and password as stored.
                if (row.No == (int)DeviceInfoClass.Item.Outlook)
                {
                    BtnSetPstPath.Visibility = Visibility.Visible;
                    TxtIp.IsEnabled = false;
                }
                else if (row.No == (int)DeviceInfoClass.Item.Veeam)
                {
                    TxtIp.Visibility = Visibility.Hidden;
                    TxtHost.Visibility = Visibility.Visible;
                    LblIp.Content = "Host";
                }
                else
                {
                    BtnSetPstPath.Visibility = Visibility.Hidden;
                    TxtIp.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // Failures, including a null row from a double-click with no selection, are shown
                // to the user instead of logged.
                MessageBox.Show(ex.Message.ToString());
            }
        }

        /// <summary>
        /// The casts assume the click came from a Button whose DataContext is a Row, as with the
        /// buttons inside each grid row.
        /// </summary>
        private void BtnDeviceEdit_Click(object sender, RoutedEventArgs e)
        {
            // Each row's buttons have the row's record as their DataContext.
            LoadDevice(((DeviceInfoClass.Row)((Button)e.Source).DataContext));
        }

        private void DeviceList_PreviewMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The preview, or tunnelling, event runs before the grid's own handling of the
            // double-click.
            LoadDevice((DeviceInfoClass.Row)DeviceList.SelectedItem);
        }

        /// <summary>
        /// The record is saved, then the grid is reloaded and the form reset to add mode.
        /// </summary>
        private void SaveDevice(DeviceInfoClass.Row row)
        {
            // The row's Operator marker, I, U or D, travels inside the row passed to SaveInfo.
            dac.SaveInfo(row);
            // This runs inside BtnSaveDevice_Click's try. An exception while reloading therefore
            // shows the save-failure message even though SaveInfo has already returned.
            LoadDeviceInit();
        }

        /// <summary>
        /// This saves without reloading, for use while LoadDeviceInit is already iterating the
        /// list.
        /// </summary>
        private void SaveDeviceDirectly(DeviceInfoClass.Row row)
        {
            dac.SaveInfo(row);
        }

        private void BtnDeviceDelete_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes continues. No, or closing the box, leaves the record untouched.
            MessageBoxResult messageBoxResult = MessageBox.Show("確定刪除此項設備記錄", "刪除設備記錄", MessageBoxButton.YesNo);
            if (messageBoxResult == MessageBoxResult.Yes)
            {
                var row = (DeviceInfoClass.Row)((Button)e.Source).DataContext;
                // "D" marks the record for deletion. The same SaveInfo path handles inserts,
                // updates and deletes.
                row.Operator = "D";
                // The marker is set on the grid's own row object, which is discarded when
                // SaveDevice reloads the list.
                SaveDevice((DeviceInfoClass.Row)((Button)e.Source).DataContext);
            }
        }
        /// <summary>
        /// SLACK server : Proxy Host
        /// </summary>
        private void ProxyHost_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The proxy settings sit under Slack keys, and only raw text is stored.
            dbSettings["SlackProxyHost"] = SlackProxyHost.Text;
        }
        /// <summary>
        /// SLACK server : Proxy Port
        /// </summary>
        private void ProxyPort_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Empty text is stored as well. On the next start, LoadDbSetting skips an empty port,
            // so the box keeps its XAML value.
            dbSettings["SlackProxyPort"] = SlackProxyPort.Text;
        }
        #endregion
    }
}
