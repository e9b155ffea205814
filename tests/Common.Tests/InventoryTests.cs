using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Common;

namespace Common.Tests
{
    public class InventoryTests
    {
        [Fact]
        public void MachineInfo_ReportsRegistryWmiDrivesAndAdapters()
        {
            using (var bios = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
            {
                bios.SetValue("SystemManufacturer", "Dell Inc.");
                bios.SetValue("SystemProductName", "PowerEdge R740");
            }
            var result = Plugins.Run(new MachineInfoPlugin(), null);

            Assert.True(result.NeedUpload);
            var info = JObject.Parse(result.DataContent);
            Assert.Equal("Dell Inc.", (string)info["ModelInfo"]["SystemManufacturer"]);
            Assert.Equal("10.0.14393", (string)info["OperatingSystemInfo"]["Version"]);
            var cpus = info["ProcessorInfo"]["Processors"];
            Assert.Equal(new[] { 10, 0 }, cpus.Select(c => (int)c["NumberOfCores"])); // "n/a" keeps the default
            Assert.Equal(12.0, (double)info["PhysicalMemoryInfo"]["TotalGB"]);
            Assert.NotEmpty(info["DiskDriverInfo"]["DiskDrivers"]);
            Assert.DoesNotContain(info["NetworkAdapterInfo"]["NetworkAdapters"], a => (string)a["Name"] == "lo");
        }

        [Fact]
        public void PerformCounterSummary_SamplesTheEmbeddedList()
        {
            var result = Plugins.Run(new PerformCounterSummaryPlugin(), null);

            var counters = JObject.Parse(result.DataContent)["PerformCounters"];
            Assert.Contains(counters, c => (string)c["Source"] == "% Processor Time" && float.Parse((string)c["value"], CultureInfo.InvariantCulture) >= 0);
            Assert.Contains(counters, c => (string)c["Source"] == "Available MBytes"); // Mono has no Memory category: reads 0
            Assert.Contains(counters, c => (string)c["Source"] == "Bytes Total/sec" && (string)c["Name"] == "lo");
        }

        [Fact]
        public void PerformCounter_SummarisesRunsOneToFiveAndSixToTen()
        {
            var plugin = new PerformCounterPlugin();
            const string option = "CPU||Processor||% Processor Time\r\nMEM||Mono Memory||Available Physical Memory\n\nBAD||Processor\nDISK||PhysicalDisk||Avg. Disk sec/Transfer||_Total";

            for (int run = 1; run < 10; run++)
            {
                Assert.False(Plugins.Run(plugin, option).NeedUpload);
            }
            var result = Plugins.Run(plugin, option);

            Assert.True(result.NeedUpload);
            var data = SerializationUtils.JsonDeserialize<List<PerformCounterData>>(result.DataContent);
            Assert.Equal(new[] { "CPU", "MEM" }, data.Select(d => d.PerformCounterDetail.PerformanceCounterCode)); // BAD is too short, DISK is missing
            Assert.All(data, d =>
            {
                Assert.Equal(2, d.SummaryDatas.Count);
                Assert.All(d.SummaryDatas, s => Assert.InRange(s.AverageValue, s.MinValue, s.MaxValue));
            });
            Assert.False(Plugins.Run(plugin, option).NeedUpload); // a new cycle starts
        }
    }
}
