/*
 * Holds a type key and the time of its last execution.
 */
using System;

namespace Zentelix.EsClient.Appilication
{
    public class ExecuteRecord
    {
        public string TypeKey { get; set; }
        public DateTime LastExecuteTime { get; set; }
    }
}
