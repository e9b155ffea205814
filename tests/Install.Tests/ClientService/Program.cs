// Test fixture in place of Zentelix.EsClient.Start.exe (the client service program): a service
// named Zentelix.EsCloud.EsClient that runs until the service manager stops it, with the
// [RunInstaller] class AssemblyInstaller looks for.
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Install.Tests.ClientService
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = "Zentelix.EsCloud.EsClient", StartType = ServiceStartMode.Automatic });
        }
    }

    public static class Program
    {
        public static void Main()
        {
            ServiceBase.Run(new ServiceBase { ServiceName = "Zentelix.EsCloud.EsClient" });
        }
    }
}
