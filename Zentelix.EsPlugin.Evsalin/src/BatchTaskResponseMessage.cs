using Newtonsoft.Json;

namespace Zentelix.EsPlugin.Evsalin
{
    public class BatchTaskResponseMessage
    {
        /// <summary>
        /// Only the code "1" counts as success. A null or any other code is a failure.
        /// </summary>
        public bool Successfully { get => this.Code == "1"; }
        /// <summary>
        /// response code
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// error message
        /// </summary>
        public string ErrMsg { get; set; }
        /// <summary>
        /// response data
        /// </summary>
        public string Data { get; set; }
    }
}
