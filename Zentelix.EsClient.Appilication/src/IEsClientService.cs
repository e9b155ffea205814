using System;
using System.Xml.Serialization;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// 客户端事务提供服务
    /// </summary>
    public interface IEsClientService : System.IDisposable
    {
        /// <summary>
        /// 核验 eS Cloud ID
        /// </summary>
        /// <param name="esCloudId">eS Cloud Id</param>
        /// <param name="currentUserID">当前用户ID</param>
        /// <param name="currentUserName">当前用户名</param>
        EsResult VerifyEsCloudId(string esCloudId, string currentUserID, string currentUserName);

        /// <summary>
        /// 创建License密钥文件
        /// </summary>
        void GenerateCloudLicenseFile();

        /// <summary>
        /// 上传账套信息
        /// </summary>
        EsResult UploadAccountSetList();

        /// <summary>
        /// 重新加载指定账口的License License文件
        /// </summary>
        EsResult ReLoadCloudLicenseFile(string accountSetIDs, string esId);

        /// <summary>
        /// 获取授权数据TMsg
        /// </summary>
        string GetCloudLicenseString(bool needGenerate);

        /// <summary>
        /// 获取合法的授权数据MD5
        /// </summary>
        string GetMD5LicenseString();

        /// <summary>
        /// 取得产品ID
        /// </summary>
        /// <returns>产品ID字符串</returns>
        string GetProductIDs();

        /// <summary>
        /// 上传公司授权消耗信息
        /// </summary>
        EsResult UploadCompanyLicenseUsage(string optionalParameters);

        /// <summary>
        /// 检查授权更新消息
        /// </summary>
        EsResult CheckLicenseUpdateMsg();

        /// <summary>
        /// 发送产品错误日誌
        /// </summary>
        EsResult SendProductLog(FileLog fileLog);
    }

    /// <summary>
    /// Public fields, not properties. Result holds either the payload or error text, depending on
    /// StatusCode.
    /// </summary>
    [System.Serializable()]
    public class EsResult
    {
        public string Result;
        /// <summary>
        /// Defaults to OK (0), so a new EsResult reports success until a status is set.
        /// </summary>
        public EsResultStatus StatusCode;
    }

    /// <summary>Specifies the state of a completed message.</summary>
    [Serializable]
    public enum EsResultStatus
    {
        /// <summary>Client message processing is completed successfully.</summary>
        OK,
        /// <summary>Client message processing din't finished because of any client error.</summary>
        EsClientError,
        /// <summary>Cloud api not found error.</summary>
        EsCloudNotFound,
        /// <summary>Cloud api handle error.</summary>
        EsCloudError,
        /// <summary>Cloud api refused the access token.</summary>
        Unauthorize,
        /// <summary>The success value under the names other callers use.</summary>
        Success = OK,
        /// <summary>
        /// Success and Successful are aliases with the same value as OK. Parsing any of the three
        /// names yields that value, and ToString on it may return any of these names.
        /// </summary>
        Successful = OK,
    }
}
