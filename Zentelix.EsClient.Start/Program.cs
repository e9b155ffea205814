using System;
using System.ServiceProcess;
using System.Threading;

namespace Zentelix.EsClient.Start
{
    internal static class Program
    {
        /// <summary>
        /// Started by the service manager, it runs as the Windows service; otherwise (e.g.
        /// `mono Zentelix.EsClient.Start.exe`) as a console program until Ctrl+C.
        /// </summary>
        private static void Main(string[] args)
        {
            // Mono reports every process as not interactive; there the service-manager stand-in
            // marks the processes it starts with SERVICE_NAME.
            bool onMono = Type.GetType("Mono.Runtime") != null;
            if ((!onMono && !Environment.UserInteractive) || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SERVICE_NAME")))
            {
                ServiceBase.Run(new EsClientService());
                return;
            }
            var host = new ClientHost();
            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            host.Start();
            Console.WriteLine("Zentelix EsClient started. Press Ctrl+C to stop.");
            stopped.WaitOne();
            host.Stop();
        }
    }
}
