/*
 * Collects hardware information for this computer and fills in a missing placement from the cache.
 * When a computer name is present, it publishes the object on the "Data/Windows/HardwareInfo" MQTT
 * channel. The cached cloud server roles are read from CacheHelper and passed to
 * HardwareInfoControl.GetInfo. After the publish step, the exception log is cleared through
 * DbActionControl.ClearExLog. Execute returns a null payload on every path, so the collected data
 * leaves only through MQTT.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Windows;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Windows;
using NLog;
using System;
using System.Diagnostics;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin.Windows
{
    public class Antivirus : IPlugin
    {
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                HardwareInfoClass response = new HardwareInfoClass();

                try
                {
                    Stopwatch sw = new Stopwatch();
                    sw.Start();

                    CacheHelper cache = new CacheHelper();
                    var cloudServerRoles = cache.LoadCloudServerRoles();
                    response = new HardwareInfoControl().GetInfo(cloudServerRoles);
                    // The placement from the collected data takes precedence; the cached placement
                    // point from LocadCloudPlacementPoint is used only when that value is null or
                    // empty.
                    if (string.IsNullOrEmpty(response.ComputerPlacement))
                        response.ComputerPlacement = cache.LocadCloudPlacementPoint();

                    // A null or empty ComputerName means nothing is published, but the exception
                    // log is still cleared below.
                    if (!string.IsNullOrEmpty(response.ComputerName))
                    {
                        MqttHelper mqttHelper = new MqttHelper();

                        mqttHelper.ChannelPath = "Data/Windows/HardwareInfo";
                        mqttHelper.infos = response;

                        Thread trd_MqttHelper = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        trd_MqttHelper.Start();
                        Thread.Sleep(0);
                    }

                    DbActionControl dbActionControl = new DbActionControl();
                    // ClearExLog runs only when every step before it succeeded, because an
                    // exception jumps straight to the catch and ExceptionLog instead.
                    dbActionControl.ClearExLog();

                    sw.Stop();
                    TimeSpan ts = sw.Elapsed;
                    InfoLogger.Debug($"Windows.Info.AntiVirus 共花費{ts.TotalSeconds}秒");
                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }

                return new PluginExecuteResult(false, null);
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, null);
            }
        }
    }
}
