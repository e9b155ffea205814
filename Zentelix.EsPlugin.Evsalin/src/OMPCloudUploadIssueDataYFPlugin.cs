/*
 * Answers a remote request for indicator data: ExecuteByRemote parses the JSON message body into
 * IssueDataReqeustBody, builds an IssueData from it, and asks the indicator service for either the
 * real-time actual/target value (Period "0") or history data (Period "1"). The result is
 * serialized to JSON inside a PluginExecuteResult. Any exception is logged and turned into a
 * failure result, and every call is timed and logged.
 */
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Evsalin.Implement;
using Zentelix.EsPlugin.Evsalin.Implement.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Linq;

namespace Zentelix.EsPlugin.Evsalin
{
    /// <summary>
    /// 远程调用，取指标数据
    /// </summary>
    public class OMPCloudUploadIssueDataYFPlugin : LogServiceBase, IRemotePlugin
    {
        /// <summary>
        /// Created once in the constructor and shared by every call, which the lock in
        /// ExecuteByRemote serializes.
        /// </summary>
        private IGetIndicatorValueService _getIndicatorValueService = null;
        private object _lockobject = new object();

        public OMPCloudUploadIssueDataYFPlugin()
        {
            _getIndicatorValueService = new GetIndicatorValueService();
        }

        public override string LogFileName => "DataCollection_OMPCloudUploadIssueDataYF";

        public PluginExecuteContext PluginExecuteContext
        {
            get;
            set;
        }

        public PluginExecuteResult Execute()
        {
            // The local entry point always reports failure with empty content; work is done only
            // through ExecuteByRemote.
            return new PluginExecuteResult(false, string.Empty);
        }

        public PluginExecuteResult ExecuteByRemote(DispatchMessage message)
        {
            System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            RecordInformation($"{DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffffff")} Execute plugin");
            PluginExecuteResult result = null;
            // Only one request per plugin instance runs at a time, so the shared service is never
            // used concurrently from here.
            lock (_lockobject)
            {
                try
                {
                    var requestBody = JsonConvert.DeserializeObject<IssueDataReqeustBody>(message.body.content);
                    var issueData = new IssueData
                    {
                        IssueID = requestBody.IssueId,
                        KpiCycle = (KpiCycles)Convert.ToInt32(requestBody.KpiCycles, CultureInfo.CurrentCulture),
                    };
                    // Called before StartDate and EndDate are read in either branch below.
                    issueData.ValuesIssueDataStartDateSpecialHandler();
                    if (requestBody.Period == "0")
                    {
                        var target = _getIndicatorValueService.GetRealTimeActualTargetValue(issueData.IssueID, issueData.StartDate, requestBody.KpiCycles);
                        result = new PluginExecuteResult(true, JsonConvert.SerializeObject(target));
                    }
                    else if (requestBody.Period == "1")//近 12 期
                    {
                        RecordInformation("Period == 1, " + issueData.IssueID + " + " + issueData.StartDate + " + " + issueData.EndDate + " + " + requestBody.KpiCycles);
                        var data = (JArray)_getIndicatorValueService.GetHistoryDataToJToken(issueData.IssueID, issueData.StartDate, issueData.EndDate, requestBody.KpiCycles);
                        RecordInformation(JsonConvert.SerializeObject(data));
                        // Uses the first element's "result" array and drops its first two entries;
                        // each remaining entry is read as a [point, value] pair.
                        var result2 = ((JArray)data.First()["result"]).Skip(2); ;
                        var date = result2.Select(o => ((JArray)o)[0]);
                        var values = result2.Select(o => ((JArray)o)[1]);
                        // For entries ["d1",5] and ["d2",7] this serializes to
                        // [["d1","d2"],[5,7]].
                        var valuesAndPoint = new[] { date, values };
                        result = new PluginExecuteResult(true, JsonConvert.SerializeObject(valuesAndPoint));
                    }
                    // Any Period other than "0" or "1" leaves result null, so this line throws and
                    // the catch returns a failure result.
                    RecordInformation(result.DataContent);
                }
                catch (Exception ex)
                {
                    RecordException($"执行插件失败", ex);
                    result = new PluginExecuteResult(false, string.Empty);
                }

            }
            watch.Stop();

            RecordInformation($"OMPCloudUploadIssueDataYFPlugin execute time: {watch.Elapsed.TotalSeconds}");

            return result;

        }
    }

    public class IssueDataReqeustBody
    {
        public string AccountSetId
        {
            set;
            get;
        }

        public string IssueId
        {
            get;
            set;
        }

        public string Period
        {
            get;
            set;
        }

        public string KpiCycles
        {
            get;
            set;
        }
    }
}
