namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// The common reply envelope from the cloud service; a Code of "0" marks success in the callers
    /// shown here.
    /// </summary>
    public class ResponseBase
    {
        /// <summary>
        /// 返回编码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 错误讯息
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// 返回讯务数据
        /// </summary>
        public string Data { get; set; }
    }
}
