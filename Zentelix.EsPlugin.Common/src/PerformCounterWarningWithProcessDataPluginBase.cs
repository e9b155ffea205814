using Zentelix.EsClient.Appilication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zentelix.EsPlugin.Common
{
    public abstract class PerformCounterWarningWithProcessDataPluginBase : PerformCounterWarningPluginBase
    {
        protected override void Collect(DateTime collectedTime)
        {
            base.Collect(collectedTime);
            CollectProcessValue(collectedTime);
        }

        private void CollectProcessValue(DateTime collectedTime)
        {
            var processValues = GetProcessValues().ToList();
            foreach (var processValue in processValues)
            {
                Append(processValue.Name, collectedTime, processValue.Value);
            }
            var currentNames = new HashSet<string>(processValues.Select(processValue => processValue.Name));
            foreach (var staleName in _processData.Keys.Where(key => !currentNames.Contains(key)).ToList())
            {
                _processData.Remove(staleName);
            }
        }

        protected abstract IEnumerable<NameValueTuple> GetProcessValues();

        private readonly Dictionary<string, DataCircularList> _processData = new Dictionary<string, DataCircularList>();

        private void Append(string processName, DateTime date, double value)
        {
            if (!_processData.ContainsKey(processName))
            {
                _processData[processName] = new DataCircularList(MaxDataSize);
            }
            _processData[processName].Add(new Data
            {
                CollectedTime = date,
                Value = value
            });
        }

        protected override List<DetailData> GetWarningDetailData(WarningCondition hintCondition)
        {
            var summaryTotal = hintCondition.Total;
            var detailDatas = _processData.Select(source => new DetailData
                                                            {
                                                                Name = source.Key,
                                                                Datas = source.Value.GetLast(summaryTotal).ToList()
                                                            }).ToList();
            detailDatas.Sort((t1, t2) => 
            {
                var v1 = t1.Datas.Sum(data => data == null ? 0 : data.Value);
                var v2 = t2.Datas.Sum(data => data == null ? 0 : data.Value);
                return v1.CompareTo(v2);
            });
            detailDatas.Reverse();

            var result = detailDatas.Take(5).ToList();
            if (!result.Exists(source => source.Name.ToLower().Contains("zentelix")))
            {
                foreach (var dataDetail in detailDatas)
                {
                    if (dataDetail.Name.ToLower().Contains("zentelix"))
                    {
                        result.Add(dataDetail);
                    }
                }
            }
            return result;

        }
    }
}
