using System;
using System.Linq;
using System.Reflection;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Common;

namespace Common.Tests
{
    public class WarningTests
    {
        private static string Option(params string[] conditions)
        {
            return "<WarningOption><WarningConditions>" + string.Concat(conditions) + "</WarningConditions></WarningOption>";
        }

        private static string Condition(string level, string compare, double value, int total = 1, int abnormal = 0, int interval = 3600)
        {
            return "<WarningCondition><WarningLevel>" + level + "</WarningLevel><WarningField>Value</WarningField><WarningInterval>" + interval +
                "</WarningInterval><Total>" + total + "</Total><Abnormal>" + abnormal + "</Abnormal><AbnormalValue>" + value +
                "</AbnormalValue><CompareOperator>" + compare + "</CompareOperator></WarningCondition>";
        }

        private static PerformCounterWarningData Data(PluginExecuteResult result)
        {
            return SerializationUtils.JsonDeserialize<PerformCounterWarningData>(result.DataContent);
        }

        [Fact]
        public void Fires_WhenMoreThanAbnormalOfTheLastTotalPass_ThenTheRepeatIsHeldBack()
        {
            var plugin = new ProcessorTimeWarningPlugin();
            // Warning (checked first) never passes; Error passes on every sample, 3 of 3 needed.
            // Mono's processor counter stays at or below 100 but can read far below 0 between close samples.
            var option = Option(Condition("Error", "Lt", 1000, total: 3, abnormal: 2), Condition("Warning", "Gt", 1000, total: 3, abnormal: 2));

            Assert.False(Plugins.Run(plugin, option).NeedUpload);
            Assert.False(Plugins.Run(plugin, option).NeedUpload);
            var fired = Plugins.Run(plugin, option);
            var repeat = Plugins.Run(plugin, option);

            Assert.True(fired.NeedUpload);
            var data = Data(fired);
            Assert.Equal(WarningLevel.Error, data.WarningLevel);
            Assert.Equal(3, data.Datas.Count);
            // top 5 processes by summed CPU, then the client's own process
            Assert.Equal(new[] { "sqlservr", "w3wp", "Erp.Server", "MsMpEng", "svchost", "ZentelixEsClient" }, data.DetailDatas.Select(d => d.Name));
            Assert.False(repeat.NeedUpload);
        }

        [Fact]
        public void DoesNotFire_WhileSamplesStayInside()
        {
            var plugin = new ProcessorTimeWarningPlugin();
            var option = Option(Condition("Warning", "Gt", 1000));

            for (int run = 0; run < 3; run++)
            {
                Assert.False(Plugins.Run(plugin, option).NeedUpload);
            }
        }

        [Fact]
        public void SendsNormal_AfterAnHourWithoutWarnings()
        {
            var plugin = new LockWaitTimeWarningPlugin();
            var option = Option(Condition("Warning", "Gt", 1000));
            Assert.False(Plugins.Run(plugin, option).NeedUpload);

            typeof(PerformCounterWarningPluginBase).GetField("_lastSendTime", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(plugin, DateTime.Now.AddMinutes(-61));
            var result = Plugins.Run(plugin, option);

            Assert.True(result.NeedUpload);
            Assert.Equal(WarningLevel.Normal, Data(result).WarningLevel);
        }

        [Fact]
        public void EachWarningPlugin_ReadsItsCounterAndDetails()
        {
            var memory = Data(Plugins.Run(new AvailableMemoryWarningPlugin(), Option(Condition("Warning", "Lt", 1e12))));
            var disk = Data(Plugins.Run(new PhysicalDiskIOWarningPlugin(), Option(Condition("Info", "Gt", -1))));
            var buffer = Plugins.Run(new BufferCacheHitRatioWarningPlugin(), Option(Condition("Error", "Lt", 90)));
            var locks = Plugins.Run(new LockWaitTimeWarningPlugin(), Option(Condition("Warning", "Gt", -1)));

            Assert.Equal(4096, memory.DetailDatas.Single(d => d.Name == "sqlservr").Datas[0].Value); // private bytes in MB
            Assert.Equal(420, disk.DetailDatas.First().Datas[0].Value);
            Assert.Equal(WarningLevel.Error, Data(buffer).WarningLevel);
            Assert.Null(Data(buffer).DetailDatas);
            Assert.True(locks.NeedUpload);
        }
    }
}
