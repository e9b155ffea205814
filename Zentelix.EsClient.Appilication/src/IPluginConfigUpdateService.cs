/*
 * Contract with Start, Stop and Restart that raises PluginConfigUpdated to subscribers.
 */
using System;

namespace Zentelix.EsClient.Appilication
{
    interface IPluginConfigUpdateService
    {
        void Start();
        void Stop();
        void Restart();
        event EventHandler PluginConfigUpdated;
    }
}
