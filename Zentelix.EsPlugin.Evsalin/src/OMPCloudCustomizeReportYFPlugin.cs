/*
 * Answers remote dispatch requests for indicator values by filling in the request's own items and
 * returning them serialized as JSON. ExecuteByRemote parses the message body in two layers,
 * removes duplicate items, and, if any item is a history item, first posts a batch task that
 * CallBatchTask builds from the tree titles GetIssueTreeName collects. Values are fetched from the
 * indicator value service only when that batch succeeds or is not needed. Each run holds a
 * per-instance lock because _pluginData is shared instance state that the two helper methods read.
 * The services are created in the constructor, and the host address is cached after its first
 * read.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Evsalin.Implement;
using Zentelix.EsPlugin.Evsalin.Implement.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    /// Remote-only plugin. Execute does nothing. ExecuteByRemote builds indicator values and
    /// returns them as JSON.
    /// </summary>
    public class OMPCloudCustomizeReportYFPlugin : LogServiceBase,IRemotePlugin,IPlugin
    {
        /// <summary>
        /// 获取云服务主机地址
        /// </summary>
        private string ITMServiceHost
        {
            // Read from config once per instance and cached. A trailing "/" is ensured so endpoint
            // names can be appended directly.
            get
            {
                if (string.IsNullOrEmpty(_host))
                {
                    string host = _configService.GetITMServiceHost();
                    _host = host.EndsWith("/") ? host : host + "/";
                }
                return _host;
            }
        }
        /// <summary>
        /// Replaced at the start of every ExecuteByRemote run; CallBatchTask and GetIssueTreeName
        /// read its IssueDatas, so they only work after that method has filled it.
        /// </summary>
        private CustomizeReportData _pluginData = null;
        private IConfigService _configService = null;
        private IWebRequestService _webReqeustService = null;
        private IGetIndicatorValueService _getIndicatorValueService = null;
        /// <summary>
        /// Stays empty until ITMServiceHost is first read, then holds the configured host with a
        /// trailing slash.
        /// </summary>
        private string _host = string.Empty;
        /// <summary>
        /// Serializes ExecuteByRemote calls on one instance, so one call cannot replace _pluginData
        /// while another is still reading it.
        /// </summary>
        private readonly object _executeLock = new object();

        /// <summary>
        /// Each plugin instance creates and owns its own config, web request and indicator value
        /// services.
        /// </summary>
        public OMPCloudCustomizeReportYFPlugin()
        {
            _configService = new ConfigService();
            _webReqeustService = new WebRequestService();
            _getIndicatorValueService = new GetIndicatorValueService();
        }

        public override string LogFileName
        {
            get { return "DataCollection_OMPCloudCustomizeReportYF"; }
        }

        public PluginExecuteContext PluginExecuteContext { get; set; }

        public PluginExecuteResult Execute()
        {
            // Local execution is not supported: it always reports failure with an empty result
            // string.
            return new PluginExecuteResult(false, string.Empty);
        }

        public PluginExecuteResult ExecuteByRemote(DispatchMessage message)
        {
            //记录时间
            var stopWatch = new Stopwatch();
            stopWatch.Start();

            // Every path below assigns this, so the caller always gets a result object, never
            // null.
            PluginExecuteResult result = null;
            try
            {
                lock (_executeLock)
                {
                    // A fresh instance per call keeps items from an earlier request out of this
                    // response.
                    _pluginData = new CustomizeReportData();
                    // The message content is JSON whose Configure member is itself a JSON string,
                    // so that member is parsed a second time on the next line.
                    var customizeRequestBody = JsonConvert.DeserializeObject<CustomizeRequestBody>(message.body.content);

                    var requestBody = JsonConvert.DeserializeObject<ConfigureRequestBody>(customizeRequestBody.Configure);

                    // Notification is copied through unchanged so that it comes back in the
                    // serialized response.
                    _pluginData.Notification = customizeRequestBody.Notification;

                    // Duplicates are removed according to CustomizeIssueData's own equality.
                    _pluginData.IssueDatas = requestBody.Data.Distinct();

                    // Stays true when no item has Period "1", so requests without history items
                    // skip the batch task entirely.
                    bool canExcute = true;
                    //历史数据，指标每次更新时间存在振荡，批次任务的时间要比功能分析的时间长，统一更新完成后再取值
                    if (_pluginData.IssueDatas.Any(d => d.Period == "1"))/*历史数据都需要执行*/
                    {
                        var batchTaskResponseMessage = CallBatchTask();
                        // A null response, from an empty array, counts as failure. In that case no
                        // values are fetched and the result is false.
                        if (batchTaskResponseMessage == null || batchTaskResponseMessage.Successfully == false)
                        {
                            RecordException("批次任务执行失败：" + batchTaskResponseMessage?.ErrMsg, null);
                            result = new PluginExecuteResult(false, string.Empty);
                            canExcute = false;
                        }
                    }

                    if (canExcute)//批次任务执行失败后，就不执行后续任务
                    {
                        // Period "0" is fetched as real time and "1" as history. Any other period
                        // only gets its start date set.
                        foreach (var issueData in _pluginData.IssueDatas)
                        {
                            try
                            {
                                // Runs before the service calls because they pass StartDate, and
                                // the history call also passes EndDate.
                                issueData.CalcStartDateValueHandler();//开始日期赋值
                                if (issueData.Period == "0")
                                {
                                    //实时数据
                                    issueData.ActualTargetValue = _getIndicatorValueService.GetRealTimeActualTargetValue(issueData.IssueId, issueData.StartDate, ((int)issueData.KpiCycles).ToString());
                                }
                                else if (issueData.Period == "1")
                                {
                                    // The cycle is sent as the decimal text of its enum value, the
                                    // same way as in the real-time call above.
                                    issueData.HistoryData = _getIndicatorValueService.GetHistoryData(issueData.IssueId, issueData.StartDate, issueData.EndDate, ((int)issueData.KpiCycles).ToString());
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure for one item is logged and the loop moves on, so that
                                // item keeps whatever value it had and the remaining items are
                                // still filled.
                                RecordException(string.Format("获取指标数据失败：{0}|{1}|{2}|{3}|{4}", issueData.IssueId, issueData.StartDate, issueData.EndDate, issueData.Period, issueData.KpiCycles), e);
                            }
                        }
                        // Every item is serialized, including those whose fetch failed, together
                        // with the copied Notification.
                        var resultString = JsonConvert.SerializeObject(_pluginData);

                        RecordInformation(resultString);

                        result = new PluginExecuteResult(true, resultString);
                    }
                }
            }
            catch (Exception exception)
            {
                // Parse errors, batch task errors and network errors outside the per-item loop all
                // end up here and turn the whole result into failure with an empty string.
                RecordException("执行插件失败", exception);
                result = new PluginExecuteResult(false, string.Empty);
            }

            // Elapsed time is logged on success and on failure alike.
            stopWatch.Stop();
            // The stopwatch started before the lock was taken, so this time includes any wait for
            // another call to finish.
            RecordInformation($"{nameof(OMPCloudCustomizeReportYFPlugin)} execute time: {stopWatch.Elapsed.TotalSeconds}");

            return result;
        }

        /// <summary>
        /// 执行批次任务
        /// </summary>
        private BatchTaskResponseMessage CallBatchTask()
        {
            RecordInformation("执行批次任务");

            //获取指标树名称
            IDictionary<string, KpiCycles> issueTreeNames = GetIssueTreeName();

            var batchTaskParameterContext = new BatchTaskParameterContext();

            // Each cycle receives only the tree titles whose cycle matches. Cycles with none get
            // an empty list.
            batchTaskParameterContext.Year.Issue = issueTreeNames.Where(m => m.Value == KpiCycles.Year).Select(m => m.Key);
            batchTaskParameterContext.Quarter.Issue = issueTreeNames.Where(m => m.Value == KpiCycles.Quarter).Select(m => m.Key);
            batchTaskParameterContext.Month.Issue = issueTreeNames.Where(m => m.Value == KpiCycles.Month).Select(m => m.Key);
            batchTaskParameterContext.Day.Issue = issueTreeNames.Where(m => m.Value == KpiCycles.Day).Select(m => m.Key);
            batchTaskParameterContext.Week.Issue = issueTreeNames.Where(m => m.Value == KpiCycles.Week).Select(m => m.Key);
            batchTaskParameterContext.Ten.Issue = issueTreeNames.Where(m => m.Value == KpiCycles.Ten).Select(m => m.Key);

            //执行批次任务
            string url = ITMServiceHost + "ExecuteHistory";
            // The context becomes the POST body for the ExecuteHistory endpoint; the URL and the
            // body are both logged before sending.
            string contentJson = JsonConvert.SerializeObject(batchTaskParameterContext);
            RecordInformation(url);
            RecordInformation(contentJson);
            string batchTaskResult = _webReqeustService.Post(url, contentJson);
            RecordInformation("批次返回结果：" + batchTaskResult);

            // Only the first element of the returned array is used.
            return JsonConvert.DeserializeObject<IEnumerable<BatchTaskResponseMessage>>(batchTaskResult).FirstOrDefault();
        }

        /// <summary>
        /// Maps each tree node title to the KpiCycles parsed from that node. For example, history
        /// items A and B whose nodes share title T with cycles Month and Day give {T: Month} when A
        /// is processed first.
        /// </summary>
        private IDictionary<string, KpiCycles> GetIssueTreeName()
        {
            //issueName KpiCycles
            IDictionary<string, KpiCycles> data = new Dictionary<string, KpiCycles>();

            //获取历史指标Id（历史指标GetCurrentEvnValue只会返回为空）
            IEnumerable<string> issueIds = _pluginData.IssueDatas.Where(m => m.Period == "1").Select(m => m.IssueId).Distinct();
            // Makes one POST per distinct history issue ID, so the number of remote calls grows
            // with the number of distinct history items.
            foreach (var issueId in issueIds)
            {
                //获取指标树节点名称
                JToken resultJson = _webReqeustService.PostToJToken(ITMServiceHost + "GetIssueTreeByIssueId/" + issueId, string.Empty);
                // The response is an array; its first element is serialized again and parsed as a
                // list of IssueTreeInformation, of which only the first entry is used.
                string issueTreeResult = JsonConvert.SerializeObject(resultJson[0]);
                var issueTreeInformation = JsonConvert.DeserializeObject<IEnumerable<IssueTreeInformation>>(issueTreeResult).FirstOrDefault();

                // When several issues share a title, the first cycle seen is kept. Enum.Parse
                // requires a matching KpiCycles name and throws otherwise, which fails the whole
                // request.
                if (!data.Keys.Contains(issueTreeInformation?.Title))
                {
                    data.Add(issueTreeInformation.Title, (KpiCycles)Enum.Parse(typeof(KpiCycles), issueTreeInformation.KpiCycles));
                }
            }

            return data;
        }
    }
}
