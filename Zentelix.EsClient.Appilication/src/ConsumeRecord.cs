using System;

namespace Zentelix.EsClient.Appilication
{
    /// <summary>
    /// Records one consumed remote message by session and the time it was consumed.
    /// </summary>
    public class ConsumeRecord
    {
        public string SessionId { get; set; }
        public DateTime ConsumeTime { get; set; }
    }
}
