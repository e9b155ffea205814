// Test double of the client service (Zentelix.EsClient.Start): answers the EsClientConfig and
// DBConfigService WCF calls on 127.0.0.1:7512 and appends one line per call to the file given as
// its argument; it ends when its input closes. Usage: mono ServiceDouble.exe <calls-file>
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Zentelix.EsClient.Appilication;

namespace ServiceDouble
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    class ClientService : IEsClientConfigService, IDBConfigService
    {
        public static string CallsFile;

        static EsResult Ok(string call)
        {
            lock (CallsFile) File.AppendAllText(CallsFile, call + "\n");
            return new EsResult { StatusCode = EsResultStatus.OK };
        }

        public string Update(EsClientConfig config) { Ok("Update"); return "0"; }
        public EsResult UpdateProxyAddress(string proxyAddress) => Ok("UpdateProxyAddress " + proxyAddress);
        public EsResult UpdateProxyConfig(ProxyConfig c) => Ok("UpdateProxyConfig " + c.ProxyType + " " + c.ProxyAddress + ":" + c.ProxyPort + " " + c.ProxyPwd);
        public EsResult UpdateSettingCenter(bool isSettingCenter, string address) => Ok("UpdateSettingCenter " + isSettingCenter + " " + address);
        public EsResult UpdateCurrentProducts(Collection<CurrentProduct> products) =>
            Ok("UpdateCurrentProducts " + string.Join(",", products.Select(p => p.ProductCode + "/" + string.Join("+", p.ServerRoles))));
        public EsResult UpdateCustomerAgreementState(CustomerAgreementState s) => Ok("UpdateCustomerAgreementState " + s.Actived);
        public TestConnectionResult TestConnection() { Ok("TestConnection"); return new TestConnectionResult { StatusCode = EsResultStatus.OK }; }
        public Dictionary<string, List<DBConnectionInfo>> GetDBConnectionInfoDic() => null;
        public List<DBConnectionInfo> GetCurrentProductDBConnectionInfoList(string productCode) => null;
        public void Reload() { Ok("Reload"); }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            ClientService.CallsFile = args[0];
            var service = new ClientService();
            if (NetworkUtils.CreateDBConfigServiceHost(service, new[] { "7512" }) == null) return 1;
            var host = new ServiceHost(service, new Uri("http://127.0.0.1:7512/EsClientConfig"));
            host.AddServiceEndpoint(typeof(IEsClientConfigService), new BasicHttpBinding(BasicHttpSecurityMode.None), "");
            host.Open();
            Console.WriteLine("ready");
            // Ends with the test run, whose end closes this program's input.
            while (Console.In.ReadLine() != null) { }
            return 0;
        }
    }
}
