/*
 * Samples configured Windows performance counters once per Execute call and, after enough calls,
 * reports windowed statistics. Each run re-parses the plugin option into counter details, reads
 * one value per counter into _counterData, then AnaylizeData groups the samples by counter code.
 * At 5 samples the first window's min, max and average are stored; at 10 the second window's are
 * stored and the counter is emitted. Execute returns JSON only when the first emitted counter has
 * at least two summaries, then clears samples and summaries; otherwise state carries over to the
 * next run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Zentelix.EsClient.Appilication;

namespace Zentelix.EsPlugin.Common
{
    public class PerformCounterPlugin : IPlugin
    {
        public PluginExecuteContext PluginExecuteContext { get; set; }

        private List<PerformCounterDetail> _performCounterDetails = new List<PerformCounterDetail>();
        /// <summary>
        /// Keyed by PerformanceCounterCode; the summaries persist across Execute calls until an
        /// upload clears them.
        /// </summary>
        private Dictionary<string, List<SummaryData>> _summaryData = new Dictionary<string, List<SummaryData>>();
        private List<CounterData> _counterData = new List<CounterData>();

        private const string LogFileName = "PerformCounterPlugin";

        /// <summary>
        /// Window size: one summary is made for every 5 samples of a counter.
        /// </summary>
        private int _collectCount = 5;
        /// <summary>
        /// Samples per counter needed before upload, i.e. two windows of 5.
        /// </summary>
        private int _uploadCount = 10;
        /// <summary>
        /// Maximum number of extra reads when a counter keeps returning 0.
        /// </summary>
        private int _loopCount = 5;

        public PluginExecuteResult Execute()
        {
            if (!InternalInitialize())
                return new PluginExecuteResult(false, "");
            CollectData();      // 收集性能指标
            var counterDatas = AnaylizeData();      // 分析性能指标
            // Runs 1 to 9 end here: before the tenth sample the list is empty, so only the tenth
            // run passes, with two summaries on the first counter. Only element 0 is checked.
            if (counterDatas == null || counterDatas.Count <= 0 || (counterDatas[0].SummaryDatas == null || counterDatas[0].SummaryDatas.Count < 2))
                return new PluginExecuteResult(false, "");       // 不处理没有足够统计数据的远程请求
            // Clearing restarts counting at zero; if it were left out, sample counts would pass 10
            // and never equal 5 or 10 again.
            _counterData.Clear();      // 清除采集的计数器数据
            _summaryData.Clear();      // 清除统计的计数器数据

            return new PluginExecuteResult(true, SerializationUtils.JsonSerialization(counterDatas));        // 将分析的数据序列化给服务端
        }

        private bool InternalInitialize()
        {
            // 配置项转换
            if (string.IsNullOrEmpty(PluginExecuteContext.PluginConfig.Option))
                return false;

            try
            {
                // Details are rebuilt from the option on every run, so configuration edits take
                // effect on the next Execute.
                _performCounterDetails.Clear();

                List<string> configItems = Regex.Split(PluginExecuteContext.PluginConfig.Option, "\n", RegexOptions.IgnoreCase).ToList();
                // Blank lines are dropped before each line is split on "||".
                configItems.RemoveAll(o => string.IsNullOrWhiteSpace(o));
                configItems.ForEach(o =>
                {
                    string[] split = o.Split(new string[] { "||" }, StringSplitOptions.None);
                    _performCounterDetails.AddRange(PerformCounterProcessorEntry.GetCurrentPerformCounterDetail(split));
                });
            }
            catch (Exception)
            {
                // Any exception from any line aborts initialization, and Execute then returns
                // false without collecting.
                return false;
            }

            return true;
        }

        private void CollectData()
        {
            if (_performCounterDetails.Count <= 0)
                return;

            var sbLog = new StringBuilder();

            _performCounterDetails.ForEach(o =>
            {
                PerformanceCounter performCounter = null;
                string counterName = o.CounterName;
                string categoryName = o.CategoryName;
                string instanceName = o.InstanceName;

                bool categoryExist = true;
                bool counterExist = true;
                bool instanceExist = true;

                try
                {
                    if (string.IsNullOrWhiteSpace(instanceName))
                    {
                        // The && short-circuit stops at the first failed check, so later flags
                        // stay true and the log names only the first missing part.
                        if ((categoryExist = PerformanceCounterCategory.Exists(categoryName)) && (counterExist = PerformanceCounterCategory.CounterExists(counterName, categoryName)))     // 分类及计数器存在验证
                        {
                            performCounter = new PerformanceCounter(categoryName, counterName);
                        }
                    }
                    else
                    {
                        if ((categoryExist = PerformanceCounterCategory.Exists(categoryName)) && (counterExist = PerformanceCounterCategory.CounterExists(counterName, categoryName)) && (instanceExist = PerformanceCounterCategory.InstanceExists(instanceName, categoryName)))     // 分类及计数器存在验证
                        {
                            performCounter = new PerformanceCounter(categoryName, counterName, instanceName);
                        }
                    }

                    if (performCounter != null)
                    {
                        // A fresh counter often reads 0 on its first NextValue, because rate
                        // counters need two readings.
                        float counterValue = 0.0f;

                        counterValue = performCounter.NextValue();


                        int i = 1;

                        // Retries up to 5 times at 100 ms intervals, adding at most about half a
                        // second per counter; a value still 0 after that is recorded as 0.
                        while (i <= _loopCount && counterValue == 0.0f)
                        {
                            System.Threading.Thread.Sleep(100);
                            counterValue = performCounter.NextValue();
                            if (counterValue > 0.0f)
                            {
                                break;
                            }
                            i++;
                        }
                        

                        // One sample is appended per counter per run; the list grows across runs
                        // until Execute clears it.
                        _counterData.Add(new CounterData
                        {
                            PerformCounterCode = o.PerformanceCounterCode,
                            CollectedTime = System.DateTime.Now,
                            Value = counterValue
                        });
                    }
                    else
                    {
                        // 收集计数器 数据失败
                        sbLog.Append("收集计数器类别");
                        sbLog.Append(categoryName);
                        sbLog.Append(" 名称 ");
                        sbLog.Append(counterName);
                        sbLog.Append(" 数据失败，");
                        if (!categoryExist)
                        {
                            sbLog.Append("分类不存在 ");
                        }
                        if (!counterExist)
                        {
                            sbLog.Append("计数器不存在 ");
                        }
                        if (!instanceExist)
                        {
                            sbLog.Append("实例不存在");
                        }

                        DebugLog(sbLog.ToString());
                        // Resets the builder so the next counter's message starts empty.
                        sbLog.Length = 0;
                    }
                }
                catch (Exception ex)
                {
                    // 收集计数器 数据失败
                    sbLog.Append("收集计数器类别");
                    sbLog.Append(categoryName);
                    sbLog.Append(" 名称 ");
                    sbLog.Append(counterName);
                    sbLog.Append(" 数据失败");
                    // An exception for one counter is logged and does not stop the rest of the
                    // loop.
                    ExceptionLog(sbLog.ToString(), ex);
                    sbLog.Length = 0;
                }
            });
        }

        private List<PerformCounterData> AnaylizeData()
        {
            if (_performCounterDetails.Count <= 0)
                return null;
            // With no samples at all, null is returned and Execute leaves the stored state as it
            // is.
            if (_counterData.Count <= 0)
                return null;    // 没有采集到数据

            _performCounterDetails.ForEach(o =>
            {
                if (!_summaryData.ContainsKey(o.PerformanceCounterCode))
                    _summaryData.Add(o.PerformanceCounterCode, new List<SummaryData>());
            });

            var performCounterData = new List<PerformCounterData>();

            _performCounterDetails.ForEach(o =>
            {
                List<CounterData> datas = _counterData.FindAll(data => data.PerformCounterCode == o.PerformanceCounterCode);
                if (datas == null || datas.Count <= 0)
                    return;

                // Sorting by collection time keeps each window in chronological order.
                datas.Sort((a, b) =>
                {
                    return a.CollectedTime.CompareTo(b.CollectedTime);
                });

                // Fires once per cycle, on the run that adds the fifth sample, summarizing samples
                // 1 to 5.
                if (datas.Count == _collectCount)
                {
                    var maxValue = datas.Max(data => data.Value);
                    var minValue = datas.Min(data => data.Value);
                    var avgValue = datas.Average(data => data.Value);
                    // Index 4 is the newest sample in the first window, used as the summary time.
                    var collectTime = datas[_collectCount - 1].CollectedTime;     // 该统计时间点
                    _summaryData[o.PerformanceCounterCode].Add(new SummaryData { CollectedTime = collectTime, AverageValue = avgValue, MaxValue = maxValue, MinValue = minValue, InstanceName=o.InstanceName });      // 对统计的性能数据再次统计
                }

                if (datas.Count == _uploadCount)
                {
                    // Skip(5).Take(5) selects samples 6 to 10, the second window.
                    List<CounterData> newDatas = datas.Skip(_collectCount).Take(_uploadCount - _collectCount).ToList();
                    var maxValue = newDatas.Max(data => data.Value);
                    var minValue = newDatas.Min(data => data.Value);
                    var avgValue = newDatas.Average(data => data.Value);
                    // Index 4 of the second window is sample 10, the newest one.
                    var collectTime = newDatas[_uploadCount - _collectCount - 1].CollectedTime;     // 该统计时间点

                    _summaryData[o.PerformanceCounterCode].Add(new SummaryData { CollectedTime = collectTime, AverageValue = avgValue, MaxValue = maxValue, MinValue = minValue, InstanceName = o.InstanceName });      // 对统计的性能数据再次统计

                    // By this point the list for this code holds the summaries of both windows, 1
                    // to 5 and 6 to 10.
                    performCounterData.Add(new PerformCounterData
                    {
                        PerformCounterDetail = o,
                        SummaryDatas = _summaryData[o.PerformanceCounterCode]
                    });
                }
            });

            return performCounterData;
        }

        private static void ExceptionLog(string content, Exception ex)
        {
            FileLog.LogException(LogFileName, content, ex);
        }

        /// <summary>
        /// Unlike an ExceptionLog call, this has no Conditional attribute, so it writes in every
        /// build.
        /// </summary>
        private static void DebugLog(string content)
        {
            FileLog.LogOperation(LogFileName, content);
        }
    }
}
