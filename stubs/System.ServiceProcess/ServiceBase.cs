// Stand-in for the framework's System.ServiceProcess.ServiceBase (a Windows service program's
// side of the service manager), which Mono leaves unimplemented. Run calls OnStart, then waits
// until ServiceController.Stop drops <state folder>/<name>.stop (or Ctrl+C), then calls OnStop.
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.ServiceProcess
{
    public class ServiceBase : Component
    {
        public string ServiceName { get; set; }

        protected virtual void OnStart(string[] args)
        {
        }

        protected virtual void OnStop()
        {
        }

        public static void Run(ServiceBase service)
        {
            Run(new[] { service });
        }

        public static void Run(ServiceBase[] services)
        {
            // ServiceController.Start passes the registered name; a program started by hand uses
            // its first service's own name.
            string name = Environment.GetEnvironmentVariable("SERVICE_NAME");
            if (string.IsNullOrEmpty(name))
            {
                name = services[0].ServiceName;
            }
            string stopFile = ServiceState.FileOf(name, ".stop");
            File.Delete(stopFile);
            if (ServiceState.Exists(name))
            {
                File.WriteAllText(ServiceState.FileOf(name, ".pid"), Process.GetCurrentProcess().Id.ToString());
            }
            bool cancelled = false;
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; cancelled = true; };

            string[] args = Environment.GetCommandLineArgs().Skip(1).ToArray();
            foreach (var service in services)
            {
                service.OnStart(args);
            }
            while (!cancelled && !File.Exists(stopFile))
            {
                Thread.Sleep(250);
            }
            foreach (var service in services)
            {
                service.OnStop();
            }
            File.Delete(stopFile);
        }
    }
}
