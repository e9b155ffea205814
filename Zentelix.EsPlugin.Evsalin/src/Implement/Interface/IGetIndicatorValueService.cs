/*
 * Reads indicator values from the ITM service: one current actual value, or a history series as a
 * raw token or a JSON string.
 */
using Newtonsoft.Json.Linq;

namespace Zentelix.EsPlugin.Evsalin.Implement.Interface
{
    public interface IGetIndicatorValueService
    {
        decimal GetRealTimeActualTargetValue(string issueTreeDid, string date, string kpiCycle);

        JToken GetHistoryDataToJToken(string issueTreeDid, string startDate, string endDate, string kpiCycle);

        string GetHistoryData(string issueTreeDid, string startDate, string endDate, string kpiCycle);
    }
}
