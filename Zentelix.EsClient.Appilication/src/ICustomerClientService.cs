using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 客户端事务提供服务
    /// </summary>
    public interface ICustomerClientService
    {

        /// <summary>
        /// 上传账口信息
        /// </summary>
        EsResult UploadAccountSetList(Collection<AccountSet> accountSets);

        /// <summary>
        /// 上传授权使用状况消息
        /// </summary>
        EsResult UploadCompanyLicenseUsage(string deviceId, string optionalParameters);

        /// <summary>
        /// 检查授权更新消息
        /// </summary>
        EsResult CheckLicenseUpdateMsg(LicenseOperator licenseInfo);

        /// <summary>
        /// 上传授权定时任务更新消息
        /// </summary>
        EsResult UploadLicenseUpdatePlanResult(string deviceId, bool result, string operateMsg);

        /// <summary>
        /// 发送产品错误日誌
        /// </summary>
        EsResult SendProductLog(FileLog fileLog, string esId);
    }
}
