/*
 * Aggregates execution statistics for one type key: counts of runs, successes, failures,
 * cancellations and misses, total elapsed time, a load figure and the last successful run time.
 */
using System;

namespace Zentelix.EsClient.Appilication
{
    public class ExecuteSummary
    {
        public string TypeKey { get; set; }
        public int TotalExecute { get; set; }
        public double TotalElapsed { get; set; }
        public int TotalSuccess { get; set; }
        public int TotalFailed { get; set; }
        public int TotalCancled { get; set; }
        public int TotalMissed { get; set; }
        public int Load { get; set; }
        public DateTime LastSuccessExecute { get; set; }
    }
}
