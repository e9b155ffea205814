// Stand-in for the framework's System.ServiceProcess.ServiceInstaller and ServiceProcessInstaller
// (service registration with the Windows service manager), which Mono leaves unimplemented.
// Install, as run by System.Configuration.Install.AssemblyInstaller, registers the service in
// the state folder of ServiceController (exe from Context.Parameters["assemblypath"]);
// Uninstall stops it if it runs and removes the registration.
using System.Collections;
using System.Configuration.Install;
using System.Threading;

namespace System.ServiceProcess
{
    public enum ServiceStartMode
    {
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }

    public enum ServiceAccount
    {
        LocalService = 0,
        NetworkService = 1,
        LocalSystem = 2,
        User = 3
    }

    public class ServiceInstaller : Installer
    {
        public string ServiceName { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public ServiceStartMode StartType { get; set; } = ServiceStartMode.Manual;

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            string path = Context?.Parameters["assemblypath"];
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("The installation context has no assemblypath.");
            }
            Context.LogMessage("Installing service " + ServiceName + "...");
            ServiceState.Register(ServiceName, DisplayName, path, StartType.ToString());
            Context.LogMessage("Service " + ServiceName + " has been successfully installed.");
        }

        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Context?.LogMessage("Removing service " + ServiceName + "...");
            if (ServiceState.Exists(ServiceName) && ServiceState.GetStatus(ServiceName) != ServiceControllerStatus.Stopped)
            {
                var controller = new ServiceController(ServiceName);
                controller.Stop();
                while (controller.Status != ServiceControllerStatus.Stopped)
                {
                    Thread.Sleep(250);
                }
            }
            ServiceState.Delete(ServiceName);
            Context?.LogMessage("Service " + ServiceName + " was successfully removed.");
        }
    }

    public class ServiceProcessInstaller : Installer
    {
        public ServiceAccount Account { get; set; } = ServiceAccount.User;

        public string Username { get; set; }

        public string Password { get; set; }
    }
}
