using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using Zentelix.EsPlugin.Evsalin;

namespace Evsalin.Tests
{
    public class UploadTests
    {
        private static JObject Report(string dataContent, string name) => JObject.Parse((string)JObject.Parse(dataContent)["datas"][name]);

        [Fact]
        public void ScheduledUploadsBuildTheFourReports()
        {
            using (var service = new EvsalinService().Answer("Execute", EvsalinService.Value).Answer("ExecuteWithHistory", EvsalinService.History))
            {
                var evsalin = new OMPCloudUploadEvsalinDataPlugin().Execute();
                var yf = new OMPCloudUploadDataYFPlugin().Execute();

                Assert.True(evsalin.NeedUpload);
                var boss = Report(evsalin.DataContent, "bossData");
                Assert.Equal("12,346", (string)boss["DailyOutput"]);              // thousands, 0 places
                Assert.Equal("12345.678", (string)boss["MaterialConsumption"]);  // no format
                Assert.Equal("1.23", (string)boss["ReceiveTheMonthlyAmount"]);   // ten-thousands, 2 places
                Assert.Equal(new[] { "2024-05-01", "2024-05-02", "2024-05-03" }, boss["DailyOrderApprovalRate"]["PointData"].Values<string>());
                Assert.Equal(new[] { "91", "88", "90" }, boss["DailyOrderApprovalRate"]["ValueData"].Values<string>().Select(v => v.Trim()));
                Assert.Null(boss["DaliyOutputValue"]);                            // ReportType.None: in no report
                Assert.NotNull(Report(evsalin.DataContent, "financeData")["ReceivableAmountBeginPeriod"]);
                Assert.NotNull(Report(evsalin.DataContent, "salesData")["CumulativeOrderUndeliveredAmount"]);

                Assert.True(yf.NeedUpload);
                Assert.Equal("12,346", (string)Report(yf.DataContent, "producesData")["DailyOutput"]);
                Assert.NotNull(Report(yf.DataContent, "bossData")["DaliyOutputValue"]); // default(ReportType) is Boss

                var daily = service.Requests.Where(r => (string)r["path"] == "/Execute").Select(r => JObject.Parse((string)r["body"]))
                    .First(b => (string)b["issueTreeDid"] == "C78519B0-01F5-4368-9B9A-9FCB14418FD5");
                Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), (string)daily["currentDate"]);
                Assert.Equal("1", (string)daily["kpiCycle"]);
            }
        }

        [Fact]
        public void EmptyServiceAddressSendsNothing()
        {
            using (var service = new EvsalinService(""))
            {
                Assert.Throws<Exception>(() => new OMPCloudUploadDataYFPlugin());

                // every request fails and is logged; the report goes out with zeros
                var result = new OMPCloudUploadEvsalinDataPlugin().Execute();
                Assert.Equal("0", (string)Report(result.DataContent, "bossData")["DailyOutput"]);
                Assert.Empty(service.Requests);
                Assert.False(File.Exists("/Execute"));
            }
        }

        [Fact]
        public void RoundingUsesThePrecisionOfTheCallingIndicator()
        {
            var percent = new IssueData { PercentFormat = true, Precision = 2, ActualTargetValue = 0.1234m };
            Assert.Equal("12.34", percent.GetIndicatorText().Trim());

            var thousands = new IssueData { UnitFormat = true, Unit = Unit.Thousand, ThousandFormat = true, Precision = 2, ActualTargetValue = 1234567m };
            Assert.Equal("1,234.57", thousands.GetIndicatorText());

            // scale and digits come from the argument, the rounding from the caller (Precision 0)
            var caller = new IssueData { Precision = 0 };
            Assert.Equal("1,235.00", caller.GetIndicatorText(thousands, 1234567m));
            Assert.Equal("1234567", caller.GetIndicatorText(new IssueData { Unit = Unit.Thousand, Precision = 2 }, 1234567m)); // no UnitFormat: unscaled
        }
    }
}
