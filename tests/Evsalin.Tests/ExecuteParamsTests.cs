using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Zentelix.Common;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Evsalin;

namespace Evsalin.Tests
{
    public class ExecuteParamsTests
    {
        private class Container : IPluginDispatchServiceContainer
        {
            public readonly List<string> Restarted = new List<string>();
            public Dictionary<string, object> ProductCustomData { get; set; }
            public bool IsStarted => true;
            public void Start() { }
            public void Stop() { }
            public void Restart() { }
            public void Restart(string typekey) => Restarted.Add(typekey);
            public void PrepareDataFiles() { }
        }

        [Fact]
        public void RecordIsResetToLastNightAndTheUploadRestarted()
        {
            var container = new Container();
            ResourceServiceProvider.Default.AddService(typeof(IPluginDispatchServiceContainer), container);
            string record = Path.Combine(PathUtils.PluginExecuteRecordPath, "OMPCloudUploadEvsalinData.record");
            File.Delete(record);
            var yesterday = DateTime.Now.AddDays(-1).Date.AddHours(23).AddMinutes(50);

            new OMPCloudExecuteParamsPlugin().Execute();                       // no record: written
            Assert.Equal(yesterday, SerializationUtils.XmlDeserializeFromFile<ExecuteRecord>(record).LastExecuteTime);
            new OMPCloudExecuteParamsPlugin().Execute();                       // 23:50 is valid: kept
            File.WriteAllText(record, SerializationUtils.XmlSerialize(new ExecuteRecord { TypeKey = "OMPCloudUploadEvsalinData", LastExecuteTime = DateTime.Today.AddHours(10) }));
            new OMPCloudExecuteParamsPlugin().Execute();                       // 10:00 is outside 23:30-23:59: reset

            Assert.Equal(yesterday, SerializationUtils.XmlDeserializeFromFile<ExecuteRecord>(record).LastExecuteTime);
            Assert.Equal(new[] { "OMPCloudUploadEvsalinData", "OMPCloudUploadEvsalinData" }, container.Restarted);
        }
    }
}
