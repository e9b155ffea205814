using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Zentelix.EsClient.Start
{
    /// <summary>
    /// Installs the client service (AssemblyInstaller on this exe, as Setup and the installer do).
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller
            {
                ServiceName = EsClientService.Name,
                DisplayName = "Zentelix EsCloud EsClient",
                StartType = ServiceStartMode.Automatic
            });
        }
    }
}
