/*
 * Data holder for one operation log record. Every member, including OperateTime, is a string, so
 * formatting is left to whoever fills it in.
 */
namespace Zentelix.EsClient.Appilication
{
    public class OperateLog
    {
        public string OperateId { set; get; }
        public string LoginId { get; set; }
        public string UserId { get; set; }
        public string OperateType { set; get; }
        public string OperateContent { set; get; }
        public string OperateTime { get; set; }
        public string CurrentPage { get; set; }
        public string NextPage { get; set; }
        public string OperateResult { get; set; }
        public string ServiceRegion { get; set; }
        public string ConnectArea { get; set; }
    }
}
