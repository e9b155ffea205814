using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using Zentelix.EsPlugin.Evsalin;

namespace Evsalin.Tests
{
    public class RemoteTests
    {
        private const string SalesOrders = "[[{\"Key\":\"t1\",\"Title\":\"Sales orders\",\"KpiCycles\":\"Month\"}]]";

        [Fact]
        public void IndicatorValueAndHistory()
        {
            using (var service = new EvsalinService().Answer("Execute", EvsalinService.Value).Answer("ExecuteWithHistory", EvsalinService.History))
            {
                var plugin = new OMPCloudUploadIssueDataYFPlugin();
                var now = plugin.ExecuteByRemote(EvsalinService.Message("{\"IssueId\":\"X1\",\"Period\":\"0\",\"KpiCycles\":\"2\"}"));
                var last = plugin.ExecuteByRemote(EvsalinService.Message("{\"IssueId\":\"X1\",\"Period\":\"1\",\"KpiCycles\":\"1\"}"));

                Assert.Equal("12345.678", now.DataContent);
                Assert.Equal("[[\"2024-05-01\",\"2024-05-02\",\"2024-05-03\"],[\"0.91\",\"0.875\",\"0.9\"]]", last.DataContent);
                var history = JObject.Parse((string)service.Requests.Last()["body"]);
                Assert.Equal(DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd"), (string)history["startDate"]);
            }
        }

        [Fact]
        public void CustomizeReportRunsTheBatchTaskFirst()
        {
            using (var service = new EvsalinService().Answer("Execute", EvsalinService.Value).Answer("ExecuteWithHistory", EvsalinService.History)
                .Answer("GetIssueTreeByIssueId/H1", SalesOrders).Answer("ExecuteHistory", "[{\"Code\":\"1\",\"ErrMsg\":\"\",\"Data\":\"\"}]"))
            {
                var configure = "{\"ScreenId\":\"s1\",\"Data\":[{\"issueId\":\"H1\",\"period\":\"1\",\"kpiCycles\":2},{\"issueId\":\"V1\",\"period\":\"0\",\"kpiCycles\":1}]}";
                var body = JsonConvert.SerializeObject(new { Notification = new { orgCode = "F01" }, Configure = configure });

                var result = new OMPCloudCustomizeReportYFPlugin().ExecuteByRemote(EvsalinService.Message(body));

                Assert.True(result.NeedUpload);
                var data = JObject.Parse(result.DataContent);
                Assert.Equal("F01", (string)data["notification"]["orgCode"]);
                Assert.Equal("[[\"2024-05-01\",\"2024-05-02\",\"2024-05-03\"],[\"0.91\",\"0.875\",\"0.9\"]]", (string)data["issueDatas"][0]["historyData"]);
                Assert.Equal(12345.678m, (decimal)data["issueDatas"][1]["actualTargetValue"]);
                var paths = service.Requests.Select(r => (string)r["path"]).ToArray();
                Assert.Equal(new[] { "/GetIssueTreeByIssueId/H1", "/ExecuteHistory", "/ExecuteWithHistory", "/Execute" }, paths);
                var batch = JObject.Parse((string)service.Requests[1]["body"]);
                Assert.Equal(new[] { "Sales orders" }, batch["month"]["issue"].Values<string>());
            }
        }

        [Fact]
        public void FailedBatchTaskFetchesNoValues()
        {
            using (var service = new EvsalinService().Answer("GetIssueTreeByIssueId/H1", SalesOrders)
                .Answer("ExecuteHistory", "[{\"Code\":\"0\",\"ErrMsg\":\"busy\"}]"))
            {
                var configure = "{\"Data\":[{\"issueId\":\"H1\",\"period\":\"1\",\"kpiCycles\":2}]}";
                var result = new OMPCloudCustomizeReportYFPlugin().ExecuteByRemote(EvsalinService.Message(JsonConvert.SerializeObject(new { Configure = configure })));

                Assert.False(result.NeedUpload);
                Assert.DoesNotContain(service.Requests, r => (string)r["path"] == "/ExecuteWithHistory");
            }
        }

        [Fact]
        public void IssueTreeAndTreeList()
        {
            const string tree = "[{\"Id\":\"\",\"Text\":\"Sales\",\"Type\":\"0\",\"Child\":[{\"Id\":\"A1\",\"Text\":\"Orders\",\"Type\":\"2\",\"Child\":[]}]}]";
            using (var service = new EvsalinService().Answer("GetIssueTree/t1", tree).Answer("GetIssueTreeByIssueId/A1", SalesOrders)
                .Answer("GetIssueTreeList", "[[{\"key\":\"t1\",\"title\":\"Sales\"},{\"key\":\"t0\",\"title\":\"Finance\"}]]"))
            {
                var one = new OMPCloudUploadIssueTreeYFPlugin().ExecuteByRemote(EvsalinService.Message("{\"IssueTreeId\":\"t1\"}"));
                var list = new OMPCloudUploadIssueTreeListYFPlugin().ExecuteByRemote(EvsalinService.Message("{\"IssueTreeDid\":\"A1\"}"));
                var unknown = new OMPCloudUploadIssueTreeYFPlugin().ExecuteByRemote(EvsalinService.Message("{\"IssueTreeId\":\"nope\"}"));

                var root = JObject.Parse(one.DataContent);
                Assert.Equal("Month", (string)root["kpiCycles"]);
                Assert.False((bool)root["isLeaf"]);
                Assert.Equal("A1", (string)root["children"][0]["key"]);
                Assert.True((bool)root["children"][0]["selectable"]);

                var roots = JObject.Parse(list.DataContent)["Data"][0]["IssueTreeList"];
                Assert.Equal(new[] { "t0", "t1" }, roots.Select(r => (string)r["key"]));      // by title
                Assert.Empty(roots[0]["children"]);
                Assert.Equal("a1", (string)roots[1]["children"][0]["key"]);                   // ids lowercased
                Assert.Equal("Month", (string)roots[1]["children"][0]["kpiCycles"]);

                Assert.False(unknown.NeedUpload);                                            // GetIssueTree/nope: 404
            }
        }
    }
}
