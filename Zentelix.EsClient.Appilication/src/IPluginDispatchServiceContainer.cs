/*
 * Plugin dispatch container contract: start, stop, full or per-typekey restart, data file
 * preparation, a started flag and a string-keyed product data dictionary.
 */
using System;
using System.Collections.Generic;

namespace Zentelix.EsClient.Appilication
{
    public interface IPluginDispatchServiceContainer
    {
        Dictionary<string, Object> ProductCustomData { get; set; }
        Boolean IsStarted { get; }
        void Start();
        void Stop();
        void Restart();
        void Restart(string typekey);
        void PrepareDataFiles();
    }
}
