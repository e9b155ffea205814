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
            if (!Environment.UserInteractive || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SERVICE_NAME")))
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
