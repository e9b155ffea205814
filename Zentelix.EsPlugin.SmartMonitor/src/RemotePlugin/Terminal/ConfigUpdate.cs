/*
 * Syncs SNMP device configurations from a cloud service into the local device store, either as a
 * scheduled batch or for one device on request. Both entry points turn each SnmpConfig into a Row
 * through CompareDevice, which sets an Operator ("D" or "U") and copies the connection fields.
 * They then pick a MIB, test the device with TerminalInfoControl.GetInfo, and save through
 * DbActionControl.UpdateDevice only when the test succeeds and an Operator is set. After a save,
 * the "deviceRecords" memory cache is cleared and device data is published over MQTT on background
 * threads. The scheduled path runs its sync only when the newest cloud timestamp is later than the
 * stored local sync time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Zentelix.Common;
using NLog;
using Zentelix.EsClient.Appilication;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.NetServiceClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Remote.TerminalInfoClass;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.HelperLibrary;
using DeviceInfoClass = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;

namespace Zentelix.EsPlugin.SmartMonitor.RemotePlugin.Terminal
{
    /// <summary>
    /// 基本資訊-更新裝置資訊
    /// </summary>
    [Serializable]
    public class ConfigUpdate : ServiceComponent, IRemotePlugin
    {
        /// <summary>
        /// Logger+
        /// </summary>
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");
        public PluginExecuteContext PluginExecuteContext { get; set; }
        /// <summary>
        /// Holds the ISnmpConfigService once SnmpConfigSrv has resolved it, so the lookup runs only
        /// on first use.
        /// </summary>
        private ISnmpConfigService _snmpConfigSrv;

        #region 依賴服務

        /// <summary>
        /// 裝置服務
        /// </summary>
        private ISnmpConfigService SnmpConfigSrv
        {
            get
            {
                // The service is resolved through ServiceComponent.GetService on the first read,
                // and every later read reuses the stored field.
                if (this._snmpConfigSrv == null)
                {
                    this._snmpConfigSrv = this.GetService<ISnmpConfigService>();
                }
                return this._snmpConfigSrv;
            }
        }
        #endregion

        /// <summary>
        /// 比較差異裝置
        /// </summary>
        /// <param name="deviceList"></param>
        /// <param name="snmpConfig"></param>
        /// <param name="autoUpdate"></param>
        /// <returns></returns>
        private Row CompareDevice(List<Row> deviceList, SnmpConfig snmpConfig, bool autoUpdate = true)
        {
            // Matching compares the stored ID in "N" format, which is 32 hex digits with no
            // hyphens, against DeviceId as a plain string. A cloud id written with hyphens
            // therefore finds no match and is handled as a device that is not stored.
            var device = new Row();
            try
            {
                //比對裝置是否存在
                device = deviceList.Where(x => x.ID.ToString("N") == snmpConfig.DeviceId).FirstOrDefault();
                // With no stored match a fresh Row is used. Its Operator is cleared only when
                // deletion is requested, so deleting a device that was never stored does nothing.
                // Otherwise the Operator keeps Row's own default.
                if (device == null){
                    device = new Row();
                    //移除本來就沒有的裝置
                    if (snmpConfig.DelState == "1")
                        device.Operator = "";
                }else{
                    // For a stored device the checks below run in order and the last match wins.
                    // For example, DelState "1" sets "D", but a changed isAuth then turns it into
                    // "U", and autoUpdate false always ends at "U".
                    device.Operator = "";
                    //檢查是否刪除
                    if (!string.IsNullOrWhiteSpace(snmpConfig.DelState) && snmpConfig.DelState == "1"){
                        device.Operator = "D";
                    }
                    //檢查是否更新
                    if (!string.IsNullOrWhiteSpace(snmpConfig.DelState) && snmpConfig.UpdateState == "0" && snmpConfig.DelState != "1"){
                        // An update needs UpdateState "0" together with a DelState that is
                        // non-blank and not "1".
                        device.Operator = "U";
                    }
                    //檢查認證是否有變更
                    if (device.isAuth != snmpConfig.IsAuth)
                        device.Operator = "U";
                    //強制更新
                    if (autoUpdate == false)
                        device.Operator = "U";
                }
                //需要更新
                if (!string.IsNullOrEmpty(device.Operator))
                {
                    // Fields are copied only for "I" or "U". A "D" row keeps its stored values, so
                    // the delete acts on the existing record.
                    if ((device.Operator == "I") || (device.Operator == "U"))
                    {
                        // Guid.Parse throws on a malformed DeviceId, and the exception passes to
                        // the caller. The batch loop logs it and skips the item, and the manual
                        // path returns an empty response.
                        device.ID = Guid.Parse(snmpConfig.DeviceId);
                        device.isAuth = snmpConfig.IsAuth;
                        //名稱
                        device.Ip = snmpConfig.Ip;
                        device.Name = snmpConfig.DeviceName;
                        //連線參數
                        device.Port = snmpConfig.Port;
                        if (device.Port == 0)
                            device.Port = 161;
                        device.Acc = snmpConfig.Account;
                        // Unlike ConfigCheck, any blank account becomes "public", whatever the
                        // port.
                        if (string.IsNullOrWhiteSpace(device.Acc))
                            device.Acc = "public";
                        // The password is copied as it is, blank included, so an empty cloud
                        // password replaces the stored one.
                        device.Pwd = snmpConfig.Password;
                        //類別與其他
                        device.No = snmpConfig.SnmpType;
                        device.Model = snmpConfig.Remark;
                        device.Placement = snmpConfig.PlacePoint;
                        // For email servers, Placement holds the mail file name instead of the
                        // place point.
                        if (snmpConfig.SnmpType == (int) DeviceInfoClass.Item.Outlook)
                            device.Placement = snmpConfig.MailFileName;
                        //更新時間
                        device.ModifyDateTime = snmpConfig.Timestamp;
                    }
                }
            }catch (Exception ex){
                // Rethrows to the caller, which decides whether to skip the item or fail the whole
                // request.
                throw ex;
            }
            // A matched Row is the same instance held in deviceList, so the changes made here also
            // show up in that list.
            return device;
        }

        /// <summary>
        /// Scheduled sync. It runs only when the newest cloud timestamp is later than the stored
        /// local sync time. It applies each changed config, reports each successful save back to
        /// the cloud, records the new sync time, and then publishes the full device list. It always
        /// returns false with no payload unless it throws.
        /// </summary>
        public PluginExecuteResult Execute()
        {
            try
            {
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Stays false with no payload on every path that does not throw. The work is done
                // for its side effects.
                var result = new PluginExecuteResult(false, null);
                var res = SnmpConfigSrv;
                // Result carries the JSON body and StatusCode reports whether the service call
                // succeeded. Both are checked below.
                var data = res.GetSnmpConfigList();
                var jo = data.Result;

                //取得裝置本地版本
                var dbAction = new DbActionControl();
                // The local sync time serves both as the gate for the sync and as the lower bound
                // for the configs to apply.
                DateTime localTimestamp = dbAction.GetDevicesUpdateTime();
                // If the service call fails or the body is empty, nothing is synced or published.
                if ((data.StatusCode == EsResultStatus.Successful) && (!string.IsNullOrWhiteSpace(jo)))
                {
                    //解析雲端服務資料
                    var snmpConfigList = jo.DeserializeJsonToList<SnmpConfig>();
                    // A null from deserialization is treated as an empty list, so the Count check
                    // below skips all work.
                    if (snmpConfigList == null) snmpConfigList = new List<SnmpConfig>();

                    //轉換為Row類別
                    if (snmpConfigList.Count > 0)
                    {
                        //取得本地端裝置紀錄
                        var savedRecords = new List<Row>();
                        //取得雲端裝置最後更新時間
                        DateTime cloudTimestamp = snmpConfigList.Max(x => x.Timestamp);
                        // For example, with a local time of 10:00 and a newest cloud stamp of
                        // 10:05 the sync runs. With a newest stamp of 10:00 it is skipped, but the
                        // full list is still published below.
                        if (cloudTimestamp > localTimestamp)
                        {
                            //取出裝置資料
                            var dataList = snmpConfigList.Where(x => x.Timestamp >= localTimestamp).ToList();
                            // The >= comparison reprocesses configs stamped exactly at the local
                            // time. Stored rows modified after cloudTimestamp are left out of
                            // matching, so their configs are treated as devices that are not
                            // stored.
                            savedRecords = dbAction.LoadDevices(Item.ALL).Where(x => x.ModifyDateTime <= cloudTimestamp).ToList();
                            foreach (var dto in dataList)
                            {
                                try
                                {
                                    //轉換Row,比較裝置差異
                                    var device = CompareDevice(savedRecords, dto);

                                    // Only Linux and SSLVPN devices have their MIB probed over the
                                    // network. Every other type gets UPS_RFC1628.
                                    var mib = MIB.UPS_RFC1628;
                                    if (device.No == (int) DeviceInfoClass.Item.Linux)
                                        mib = new SnmpActionControl().MatchMIB(device.Ip, device.Port, device.Acc, device.No);
                                    if (device.No == (int) DeviceInfoClass.Item.SSLVPN)
                                        mib =  new SnmpActionControl().MatchMIB(device.Ip, device.Port, device.Acc, device.No);
                                    device.MIB = (int) mib;

                                    //檢查連線並取得最新資訊
                                    var response = new TerminalInfoControl().GetInfo(device);

                                    //測試未連線裝置是否可自動更新
                                    if (response.IsSuccess && !string.IsNullOrWhiteSpace(device.Operator))
                                    {
                                        // A save happens only when the connection test passed and
                                        // CompareDevice set a non-blank Operator.
                                        var isSaved = dbAction.UpdateDevice(device);
                                        //如修改成功,則回報狀態
                                        if (isSaved)
                                        {
                                            // Tells the cloud this device's change was applied, so
                                            // it stops being sent as pending.
                                            res.UploadSnmpDeviceUpdateState(dto.DeviceId);
                                            // Only deletions are published one by one here, on the
                                            // DEL channel. Updated devices reach subscribers
                                            // through the full list published after the loop.
                                            if (device.Operator == "D")
                                            {
                                                var mqtt = new MqttHelper
                                                {
                                                    ChannelPath = "Data/All/DeviceInfo/DEL",
                                                    infos = device
                                                };
                                                // Publishing runs on its own thread so the loop does
                                                // not wait for MQTT. Thread.Sleep(0) gives up the
                                                // rest of the current time slice so the new thread
                                                // can start.
                                                var operationThread = new Thread(mqtt.PushToMQTT);
                                                operationThread.Start();
                                                Thread.Sleep(0);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex){
                                    // One bad config is logged and skipped without stopping the
                                    // rest of the batch.
                                    ErrorLogger.Error(ex);
                                }
                            }
                            //紀錄更新時間(本地時間與雲端最資料時間)
                            dbAction.SetDevicesUpdateTime(cloudTimestamp.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                            //清空裝置快取
                            savedRecords = MemoryCache<List<Row>>.Remove("deviceRecords");
                        }

                        //PushToMQTT
                        savedRecords = dbAction.LoadDevices(Item.ALL);
                        // The full device list is published on every run that has a non-empty
                        // config list, even when the timestamp gate skipped the sync.
                        if (savedRecords.Count >= 1)
                        {
                            var mqtt = new MqttHelper
                            {
                                ChannelPath = "Data/All/DeviceInfo",
                                infos = savedRecords
                            };
                            var operationThread = new Thread(mqtt.PushToMQTT);
                            operationThread.Start();
                            Thread.Sleep(0);
                        }
                    }
                }
                // The elapsed time is logged at Debug level only. It has no effect on the result.
                sw.Stop();
                TimeSpan ts = sw.Elapsed;
                InfoLogger.Debug($"Remote.Terminal.ConfigUpdate(Auto) 共花費{ts.TotalSeconds}秒");

                return result;
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                // Any exception outside the per-item loop ends the run with a false result
                // carrying "Error.".
                return new PluginExecuteResult(false, "Error.");
            }
        }

        /// <summary>
        /// Manual update of one device. It forces "U" on a device that already exists, tests the
        /// connection, and saves only when the test succeeds. It publishes a NEW or UPD trail
        /// message, and returns true with the ConnectedResponse in every case.
        /// </summary>
        public PluginExecuteResult ExecuteByRemote(DispatchMessage message)
        {
            if (!string.IsNullOrEmpty(message.body.content))
            {
                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    var dbAction = new DbActionControl();
                    var result = new ConnectedResponse();

                    //取出裝置資料
                    var snmpConfig = SerializationUtils.JsonDeserialize<SnmpConfig>(message.body.content);
                    //載入快取裝置
                    var savedRecords = dbAction.LoadDevices(Item.ALL);
                    //比較差異裝置
                    var device = CompareDevice(savedRecords, snmpConfig, false);
                    // CompareDevice was called with autoUpdate false, so a stored device always
                    // gets "U". An unmatched device keeps Row's default Operator, so whether it is
                    // saved depends on that default being non-blank.
                    var mib = MIB.UPS_RFC1628;
                    if (device.No == (int) DeviceInfoClass.Item.Linux)
                        mib = new SnmpActionControl().MatchMIB(device.Ip, device.Port, device.Acc, device.No);
                    if (device.No == (int) DeviceInfoClass.Item.SSLVPN)
                        mib =  new SnmpActionControl().MatchMIB(device.Ip, device.Port, device.Acc, device.No);
                    device.MIB = (int) mib;

                    //檢查連線並取得最新資訊
                    result = new TerminalInfoControl().GetInfo(device);

                    //測試已連線裝置
                    if (result.IsSuccess && !string.IsNullOrWhiteSpace(device.Operator))
                    {
                        //更新裝置清單
                        result.IsSuccess = dbAction.UpdateDevice(device);
                        //檢查更新是否失敗
                        if (!result.IsSuccess){
                            // IsSuccess now reflects the save, so false with this Remark means the
                            // connection test passed but the database update did not.
                            result.Remark = "update failed";
                        }else{
                            //清空裝置快取
                            savedRecords = MemoryCache<List<Row>>.Remove("deviceRecords");
                            //更新成功推播訊息
                            savedRecords = dbAction.LoadDevices(Item.ALL);
                            //PushToMQTT
                            if (!string.IsNullOrWhiteSpace(device.Name))
                            {
                                //軌跡紀錄
                                var mqtt = new MqttHelper();
                                // For any Operator other than "I" or "U", ChannelPath stays at its
                                // default.
                                if (device.Operator == "I")
                                    mqtt.ChannelPath = "Data/All/DeviceInfo/NEW";
                                if (device.Operator == "U")
                                    mqtt.ChannelPath = "Data/All/DeviceInfo/UPD";
                                // Only the single changed device is sent on the trail channel. The
                                // reloaded full list is not published on this path.
                                mqtt.infos = device;
                                // Same fire-and-forget publishing as in Execute, so the reply does
                                // not wait for MQTT.
                                var operationThread = new Thread(mqtt.PushToMQTT);
                                operationThread.Start();
                                Thread.Sleep(0);
                            }
                        }
                    }
                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"Remote.Terminal.ConfigUpdate(Manual) 共花費{ts.TotalSeconds}秒");

                    // Always reports true. The caller must read IsSuccess and Remark in the
                    // payload to learn the outcome.
                    return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(result));
                }
                catch (Exception ex)
                {
                    ErrorLogger.Error(ex);
                    // Any exception, such as a bad DeviceId or a failed JSON parse, gives an empty
                    // ConnectedResponse that is still marked true.
                    return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(new ConnectedResponse()));
                }

            }
            else
            {
                //格式不合
                return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(new ConnectedResponse()));
            }
        }
    }
}
