/*
 * Defines a class holding nothing but an empty constructor, so creating it has no effect and it
 * exposes no alarm check.
 */
using Zentelix.EsClient.Appilication;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.AlarmInfoClass;
using static Zentelix.EsPlugin.SmartLibrary.ClassLibrary.DeviceInfoClass;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Newtonsoft.Json;

namespace Zentelix.EsPlugin.SmartMonitor.WarningPlugin.Windows
{
    public class AntivirusScanningState
    {
        public AntivirusScanningState()
        {
        }
    }
}
