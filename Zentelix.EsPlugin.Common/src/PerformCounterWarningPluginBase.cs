/*
 * Provides a threshold-warning plugin over a single performance counter: each Execute samples the
 * counter into a bounded history and checks that history against warning conditions read from the
 * plugin's XML Option. Initialization happens on the first Execute that finds a non-empty Option;
 * it sizes the history to the widest condition window and asks the subclass for the counter.
 * Conditions are checked in warning-level order, and the first one that is past its repeat
 * interval and has its abnormal count exceeded produces the result. When nothing has been sent for
 * an hour, a Normal result is sent instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsPlugin.Common
{
    public abstract class PerformCounterWarningPluginBase:IPlugin
    {
        private DataCircularList _collectedValue;
        private bool _initSuceccess = false;
        private bool _inited = false;
        private PerformanceCounter _performanceCounter;
        private List<WarningCondition> _warningConditions;
        protected int MaxDataSize;
        /// <summary>
        /// Keyed by level and field; records when each condition last fired so that WarningInterval
        /// can suppress repeats.
        /// </summary>
        private readonly Dictionary<string, DateTime> _lastWarningTimes = new Dictionary<string, DateTime>();
        /// <summary>
        /// Starts at construction time, so the first hourly Normal result can come one hour after
        /// the instance is created.
        /// </summary>
        private DateTime _lastSendTime = DateTime.Now;
        public PluginExecuteContext PluginExecuteContext { get; set; }
        public PluginExecuteResult Execute()
        {
            if (!InternalInitialize())
            {
                return new PluginExecuteResult(false, "");
            }
            var collectedTime = DateTime.Now;
            Collect(collectedTime);
            var warningData = Anaylize();
            // Success is true only when Anaylize produced data; otherwise a serialized null is
            // returned with a false result.
            return new PluginExecuteResult(warningData != null, SerializationUtils.JsonSerialization(warningData));
        }
        private bool InternalInitialize()
        {
            // Once an attempt has been made, its success or failure is remembered and
            // initialization is not retried. An empty Option leaves _inited false, so later calls
            // try again.
            if (_inited) //如果已经初始化过了
            {
                return _initSuceccess;
            }
            if (!string.IsNullOrEmpty(PluginExecuteContext.PluginConfig.Option)) //如果在Option中设置了信息
            {
                _inited = true;//进行初始化操作
                try
                {
                    var warningOption = SerializationUtils.XmlDeserialize<WarningOption>(PluginExecuteContext.PluginConfig.Option);
                    _warningConditions = OrderByWarningLevel(warningOption.WarningConditions);
                    // Example: conditions with Total 5 and Total 12 give MaxDataSize 12, so the
                    // history holds enough samples for the widest window.
                    MaxDataSize = 0;
                    foreach (var warningConddition in _warningConditions)
                    {
                        MaxDataSize = Math.Max(MaxDataSize, warningConddition.Total);
                    }
                    _collectedValue = new DataCircularList(MaxDataSize);

                    if (_performanceCounter == null)
                    {
                        _performanceCounter = CreatePerformanceCounter();
                    }
                    _initSuceccess = true;
                }
                catch
                {
                    // The exception reaches only this call; later calls see _inited set and return
                    // false.
                    _initSuceccess = false;
                    throw;
                }
            }
            return _initSuceccess;
        }
        protected virtual void Collect(DateTime collectedTime)
        {
            var performValue = _performanceCounter.NextValue();
            _collectedValue.Add(new Data
            {
                CollectedTime = collectedTime,
                Value = performValue
            });
        }
        private PerformCounterWarningData Anaylize()
        {
            foreach (var warningCondition in _warningConditions)
            {
                DateTime lastWarningTime;
                var key= warningCondition.WarningLevel + "_" + warningCondition.WarningField;
                if (_lastWarningTimes.TryGetValue(key, out lastWarningTime))
                {
                    // A condition that fired less than WarningInterval seconds ago is skipped,
                    // which lets a later condition in the order report instead.
                    if (lastWarningTime.AddSeconds(warningCondition.WarningInterval) > DateTime.Now)
                    {
                        continue;
                    }
                }
                var abnormalCount = _collectedValue.GetAbnormalCount(warningCondition.Total, warningCondition.AbnormalValue, warningCondition.CompareOperator);
                // The comparison is strictly greater: with Abnormal 3, four of the last Total
                // samples must match before a warning is raised.
                if (abnormalCount > warningCondition.Abnormal)
                {
                    _lastWarningTimes[key] = DateTime.Now;
                    _lastSendTime = DateTime.Now;
                    return new PerformCounterWarningData
                    {
                        WarningLevel = warningCondition.WarningLevel,
                        Datas = _collectedValue.GetLast(warningCondition.Total).ToList(),
                        DetailDatas = GetWarningDetailData(warningCondition)
                    };
                }
            }
            if (_lastSendTime.AddHours(1) < DateTime.Now)
            {
                _lastSendTime = DateTime.Now;
                return new PerformCounterWarningData
                {
                    WarningLevel = WarningLevel.Normal
                };
            }
            return null;
        }
        private static List<WarningCondition> OrderByWarningLevel(IEnumerable<WarningCondition> warningConditions)
        {
            // SortedList orders conditions by WarningLevel ascending and throws on a duplicate
            // key, so two conditions with the same level make initialization fail.
            var resultConditions = new SortedList<WarningLevel, WarningCondition>();
            foreach (var warningCondition in warningConditions)
            {
                resultConditions.Add(warningCondition.WarningLevel, warningCondition);
            }
            return new List<WarningCondition>(resultConditions.Values);
        }
        protected abstract PerformanceCounter CreatePerformanceCounter();
        protected abstract List<DetailData> GetWarningDetailData(WarningCondition hintCondition);
    }
    public class SummaryData
    {
        public DateTime CollectedTime { get; set; }
        public float AverageValue { get; set; }
        public float MaxValue { get; set; }
        public float MinValue { get; set; }
        public string InstanceName { get; set; }
    }
}
