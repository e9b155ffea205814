/*
 * Answers a remote request to check one monitored device. ExecuteByRemote turns the JSON
 * SnmpConfig in the message body into a device Row, fills in defaults, chooses a MIB, and passes
 * the Row to TerminalInfoControl.GetInfo. It returns the resulting ConnectedResponse as JSON. The
 * plain Execute entry point does no work and returns a false flag with no content. Every path of
 * ExecuteByRemote returns a true flag; an empty body or any failure yields a serialized default
 * ConnectedResponse instead of the device result.
 */
using System;
using System.Diagnostics;
using Zentelix.EsClient.Appilication;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.NetServiceClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Remote.TerminalInfoClass;
using NLog;
using DeviceInfoClass = Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;

namespace Zentelix.EsPlugin.SmartMonitor.RemotePlugin.Terminal
{
    /// <summary>
    /// 基本資訊-檢查Host主機資訊
    /// </summary>
    [Serializable]
    public class ConfigCheck : IRemotePlugin
    {
        /// <summary>
        /// Logger+
        /// </summary>
        private static readonly Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static readonly Logger ErrorLogger = LogManager.GetLogger("ErrorFile");
        public PluginExecuteContext PluginExecuteContext { get; set; }
        public PluginExecuteResult Execute()
        {
            try
            {
                // Nothing runs on the local schedule; checking is done only through
                // ExecuteByRemote.
                return new PluginExecuteResult(false, null);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }

        public PluginExecuteResult ExecuteByRemote(DispatchMessage message)
        {
            // A null or empty content string skips parsing and goes straight to the default
            // response.
            if (!string.IsNullOrEmpty(message.body.content))
            {
                try
                {
                    // Created before the work so that a failure anywhere in the inner try still
                    // leaves a default response to serialize and return.
                    var response = new ConnectedResponse();
                    try
                    {
                        Stopwatch sw = new Stopwatch();
                        sw.Start();

                        // 取得Host主機資訊
                        var snmpConfig = SerializationUtils.JsonDeserialize<SnmpConfig>(message.body.content);
                        //給予預設值
                        var device = new Row();
                        // Guid.Parse throws on a malformed DeviceId; the inner catch records it
                        // and the default response is returned with a true flag.
                        device.ID = Guid.Parse(snmpConfig.DeviceId);
                        device.isAuth = snmpConfig.IsAuth;
                        device.Name = snmpConfig.DeviceName;
                        device.Ip = snmpConfig.Ip;
                        device.Port = snmpConfig.Port;
                        // A port of 0 is treated as unset and becomes 161, the standard SNMP port.
                        // This must run before the community check below, which tests for 161.
                        // Example: Port 0 with an empty Account gives Port 161 and Acc "public",
                        // while Port 1161 with an empty Account leaves Acc empty.
                        if (device.Port == 0)
                            device.Port = 161;
                        device.Acc = snmpConfig.Account;
                        if (string.IsNullOrEmpty(device.Acc) && device.Port == 161)
                            device.Acc = "public";
                        // A blank Password leaves Pwd at whatever value the new Row starts with.
                        if (!string.IsNullOrEmpty(snmpConfig.Password)) device.Pwd = snmpConfig.Password;
                        device.No = snmpConfig.SnmpType;
                        device.Placement = snmpConfig.PlacePoint;
                        // For Outlook devices, the placement field carries the mail file name
                        // instead of PlacePoint.
                        if (snmpConfig.SnmpType == (int) DeviceInfoClass.Item.Outlook)
                            device.Placement = snmpConfig.MailFileName;
                        // UPS_RFC1628 stays the MIB for every device type except Linux and SSLVPN,
                        // which ask SnmpActionControl.MatchMIB using the address, port, community
                        // and type.
                        var mib = MIB.UPS_RFC1628;
                        if (device.No == (int) DeviceInfoClass.Item.Linux)
                            mib = new SnmpActionControl().MatchMIB(device.Ip, device.Port, device.Acc, device.No);
                        if (device.No == (int) DeviceInfoClass.Item.SSLVPN)
                            mib = new SnmpActionControl().MatchMIB(device.Ip, device.Port, device.Acc, device.No);
                        // Stored on the Row as the enum's integer value.
                        device.MIB = (int) mib;

                        //檢查連線並取得最新資訊
                        response = new TerminalInfoControl().GetInfo(device);

                        sw.Stop();
                        TimeSpan ts = sw.Elapsed;
                        InfoLogger.Debug($"Remote.Terminal.ConfigCheck 共花費{ts.TotalSeconds}秒");
                    }
                    catch (Exception ex)
                    {
                        // The stopwatch log is skipped on failure, and the response still holds
                        // its default or its last assigned value.
                        new DbActionControl().ExceptionLog(ex);
                    }

                    //OK
                    return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(response));
                }
                catch (Exception ex)
                {
                    // Reached only when something outside the inner try fails, such as serializing
                    // the response; the caller still gets a true flag with a default response.
                    ErrorLogger.Error(ex);
                    return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(new ConnectedResponse()));
                }

            }
            else
            {
                return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(new ConnectedResponse()));
            }
        }
    }
}
