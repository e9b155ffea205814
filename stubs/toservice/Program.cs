// Stand-in for nginx's toservice.exe, the Windows program that registers nginx as a Windows
// service (EsCloudNginx). The installer runs it as "toservice.exe install|uninstall|start|stop";
// each command acts on the service manager through the System.ServiceProcess stand-in
// (SERVICE_STATE_DIR). The service it handles is named in toservice.xml beside this exe:
//   <service><id>NAME</id><executable>PROGRAM</executable><arguments>ARGS</arguments></service>
// (executable optional, relative to this folder). Started by the service manager (no command),
// it is the service: it starts the executable, if any, and ends it when the service stops.
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Xml.Linq;

namespace ToService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            XElement config = XDocument.Load(Path.Combine(dir, "toservice.xml")).Root;
            string name = (string)config.Element("id");
            try
            {
                switch (args.Length == 0 ? "run" : args[0].ToLowerInvariant())
                {
                    case "install":
                        new ServiceInstaller
                        {
                            ServiceName = name,
                            DisplayName = name,
                            StartType = ServiceStartMode.Automatic,
                            Context = new InstallContext(null, new[] { "/assemblypath=" + Assembly.GetEntryAssembly().Location })
                        }.Install(new Hashtable());
                        break;
                    case "uninstall":
                        new ServiceInstaller { ServiceName = name, Context = new InstallContext() }.Uninstall(new Hashtable());
                        break;
                    case "start":
                        new ServiceController(name).Start();
                        break;
                    case "stop":
                        var controller = new ServiceController(name);
                        controller.Stop();
                        for (int i = 0; i < 120 && controller.Status != ServiceControllerStatus.Stopped; i++)
                        {
                            Thread.Sleep(250);
                        }
                        break;
                    case "run":
                        ServiceBase.Run(new WrappedService(name, Path.Combine(dir, (string)config.Element("executable") ?? ""), (string)config.Element("arguments")));
                        break;
                    default:
                        Console.Error.WriteLine("usage: toservice install|uninstall|start|stop");
                        return 1;
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        private sealed class WrappedService : ServiceBase
        {
            private readonly string _executable;
            private readonly string _arguments;
            private Process _process;

            public WrappedService(string name, string executable, string arguments)
            {
                ServiceName = name;
                _executable = executable;
                _arguments = arguments;
            }

            protected override void OnStart(string[] args)
            {
                if (File.Exists(_executable))
                {
                    _process = Process.Start(new ProcessStartInfo(_executable, _arguments ?? "") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(_executable) });
                }
            }

            protected override void OnStop()
            {
                if (_process != null && !_process.HasExited)
                {
                    _process.Kill();
                }
            }
        }
    }
}
