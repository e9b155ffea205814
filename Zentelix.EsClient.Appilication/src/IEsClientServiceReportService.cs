/*
 * WCF contract for service report data. Each operation takes a service code, a product, and start
 * and end dates as strings, and returns its result as a string. The operations are grouped into
 * basic reports and service statistics reports.
 */
using System.ServiceModel;

namespace Zentelix.EsClient.Appilication
{
    [ServiceContract]
    public interface IEsClientServiceReportService
    {
        #region 基础报表
        /// <summary>
        /// The basic report group covers summary, problem type, user, ERP model and monthly
        /// statistics, all filtered by the same four parameters.
        /// </summary>
        [OperationContract]
        string GetServiceReportSumarryInfo(string serviceCode, string product, string startdate, string enddate);
        [OperationContract]
        string GetSystemProblemTypeStatisticalInfo(string serviceCode, string product, string startdate, string enddate);
        [OperationContract]
        string GetUserStatisticalInfo(string serviceCode, string product, string startdate, string enddate);
        [OperationContract]
        string GetErpModelStatisticalInfo(string serviceCode, string product, string startdate, string enddate);
        [OperationContract]
        string GetMonthlyStatisticalInfo(string serviceCode, string product, string startdate, string enddate);
        #endregion
        #region 服务统计报表
        [OperationContract]
        string GetNetworkLearningInfo(string serviceCode, string product, string startdate, string enddate);
        [OperationContract]
        string GetELearingInfoS(string serviceCode, string product, string startdate, string enddate);
        /// <summary>
        /// This operation takes a service report id ahead of the four common filters.
        /// </summary>
        [OperationContract]
        string GetIssueDetail(string serviceReportId, string serviceCode, string product, string startdate, string enddate);

        #endregion
    }
}
