using Microsoft.Win32;
using SnmpSharpNet;
using System;
using System.Linq;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;

namespace Zentelix.EsPlugin.SmartLibrary.ControlLibrary
{
    /// <summary>
    /// 設備資訊: asks a device for its model text
    /// </summary>
    public class DeviceInfoControl
    {
        /// <summary>
        /// MS SQL: the server version; Outlook: "Microsoft Outlook {version}" of the installed Outlook;
        /// SNMP devices: sysDescr (throws when the agent does not answer); other kinds: empty.
        /// </summary>
        public string GetModel(DeviceInfoClass.Row row)
        {
            switch ((DeviceInfoClass.Item)row.No)
            {
                case DeviceInfoClass.Item.MsSQL:
                    var info = new MsSqlInfoClass();
                    info.SqlServerIP = row.Ip;
                    info.SqlServerPort = row.Port;
                    info.SqlServerUser = row.Acc;
                    if (!string.IsNullOrEmpty(row.Pwd)) info.SqlServerPw = CommonActionControl.StringEncrypt.aesDecryptBase64(row.Pwd);
                    return new DbActionControl().SqlVersion(info);
                case DeviceInfoClass.Item.Outlook:
                    using (var key = Registry.ClassesRoot.OpenSubKey(@"Outlook.Application\CurVer"))
                    {
                        // e.g. "Outlook.Application.16"
                        string curVer = key == null ? null : key.GetValue(null) as string;
                        return string.IsNullOrEmpty(curVer) ? string.Empty : "Microsoft Outlook " + curVer.Split('.').Last();
                    }
                case DeviceInfoClass.Item.Esxi:
                case DeviceInfoClass.Item.Firewall:
                case DeviceInfoClass.Item.Linux:
                case DeviceInfoClass.Item.Mac:
                case DeviceInfoClass.Item.Nas:
                case DeviceInfoClass.Item.Switch:
                case DeviceInfoClass.Item.Ups:
                case DeviceInfoClass.Item.Windows:
                case DeviceInfoClass.Item.Raid:
                case DeviceInfoClass.Item.SSLVPN:
                    var result = new SimpleSnmp(row.Ip, row.Port, row.Acc).Get(SnmpVersion.Ver2, new[] { "1.3.6.1.2.1.1.1.0" });
                    return result.Values.Select(x => x.ToString()).FirstOrDefault() ?? string.Empty;
                default:
                    return string.Empty;
            }
        }
    }
}
