/*
 * Contract for a service with Start, Stop and Restart that reports whether it is running.
 */
using System;
using System.ServiceModel.Activation;

namespace Zentelix.EsClient.Appilication
{
    interface IProgramUpdateService
    {
        Boolean IsRunning { get; }
        void Start();
        void Stop();
        void Restart();
    }
}
