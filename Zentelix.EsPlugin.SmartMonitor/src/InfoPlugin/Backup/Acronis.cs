/*
 * Collects Acronis backup information, but only when the folder C:/ProgramData/Acronis exists. It
 * publishes the result over MQTT on a separate thread and returns it serialized as JSON. Execute
 * gets the list from AcronisInfoControl.GetInfo and gives it to an MqttHelper along with the
 * channel path. It then starts PushToMQTT on a new thread without waiting for it, and logs the
 * elapsed time. Failures inside the collection block go to DbActionControl.ExceptionLog, and the
 * serialized list is still returned. Only failures outside that block reach ErrorLogger and
 * produce the literal "Error." result.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.SmartLibrary.ClassLibrary.Backup;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary;
using Zentelix.EsPlugin.SmartLibrary.ControlLibrary.Backup;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Zentelix.EsPlugin.SmartMonitor.InfoPlugin.Backup
{
    public class Acronis : IPlugin
    {
        private static Logger InfoLogger = LogManager.GetLogger("InfoFile");
        private static Logger ErrorLogger = LogManager.GetLogger("ErrorFile");


        public PluginExecuteContext PluginExecuteContext { get; set; }


        public PluginExecuteResult Execute()
        {
            try
            {
                List<AcronisInfoClass> response = new List<AcronisInfoClass>();

                try
                {
                    // On machines without this folder nothing is collected or published, and the
                    // initial empty list is what gets serialized and returned.
                    if (Directory.Exists(@"C:/ProgramData/Acronis"))
                    {
                        Stopwatch sw = new Stopwatch();
                        sw.Start();

                        response = new AcronisInfoControl().GetInfo();

                        MqttHelper mqttHelper = new MqttHelper();

                        mqttHelper.ChannelPath = "Data/Backup/AcronisInfo";
                        mqttHelper.infos = response;

                        Thread trd_MqttHelper = new Thread(new ThreadStart(mqttHelper.PushToMQTT));
                        trd_MqttHelper.Start();
                        Thread.Sleep(0);

                        sw.Stop();
                        TimeSpan ts = sw.Elapsed;
                        InfoLogger.Debug($"Backup.Info.Acronis 共花費{ts.TotalSeconds}秒");
                    }
                }
                catch (Exception ex)
                {
                    new DbActionControl().ExceptionLog(ex);
                }

                return new PluginExecuteResult(false, SerializationUtils.JsonSerialization(response));
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
                return new PluginExecuteResult(false, "Error.");
            }
        }
    }
}
