using System.ServiceProcess;

namespace Zentelix.EsClient.Management
{
    /// <summary>
    /// Start, stop and state of the EsClient Windows service.
    /// </summary>
    static class WindowService
    {
        public const string EsClientServiceName = "Zentelix.EsCloud.EsClient";

        /// <summary>
        /// Throws when the service is not installed.
        /// </summary>
        public static ServiceControllerStatus GetWinServiceState()
        {
            return new ServiceController(EsClientServiceName).Status;
        }

        public static void StartWinService()
        {
            ServiceController sc = new ServiceController(EsClientServiceName);
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                sc.Start();
            }
        }

        public static void StopWinService()
        {
            ServiceController sc = new ServiceController(EsClientServiceName);
            if (sc.Status != ServiceControllerStatus.Stopped)
            {
                sc.Stop();
            }
        }
    }
}
