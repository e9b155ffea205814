using System.ServiceProcess;

namespace Zentelix.EsClient.Start
{
    internal sealed class EsClientService : ServiceBase
    {
        public const string Name = "Zentelix.EsCloud.EsClient";

        private readonly ClientHost _host = new ClientHost();

        public EsClientService()
        {
            ServiceName = Name;
        }

        protected override void OnStart(string[] args)
        {
            _host.Start();
        }

        protected override void OnStop()
        {
            _host.Stop();
        }
    }
}
