// Stand-in for the HTTP services that can't be had here (EsCloud cloud API, Evsalin ERP web
// service, Redfish BMCs, Veeam Enterprise Manager, Slack webhook): command-line host of StubServer.
// Usage: mono HttpStub.exe --data <dir> --port <n> [--port <n> ...]
//                          [--https-port <n> --cert <file.cer> --key <file.pvk>]
using System;
using System.Collections.Generic;
using System.Threading;

namespace HttpStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = null, cert = null, key = null;
            var ports = new List<int>();
            var httpsPorts = new List<int>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--port": ports.Add(int.Parse(args[i + 1])); break;
                    case "--https-port": httpsPorts.Add(int.Parse(args[i + 1])); break;
                    case "--cert": cert = args[i + 1]; break;
                    case "--key": key = args[i + 1]; break;
                    default: return Usage();
                }
            }
            if (data == null || ports.Count + httpsPorts.Count == 0 || (httpsPorts.Count > 0 && (cert == null || key == null)))
            {
                return Usage();
            }
            foreach (var p in httpsPorts)
            {
                StubServer.InstallCertificate(p, cert, key);
            }
            var server = StubServer.Start(data, ports, httpsPorts);
            Console.WriteLine("HttpStub listening on 127.0.0.1 ports " + string.Join(",", ports) +
                (httpsPorts.Count > 0 ? " https " + string.Join(",", httpsPorts) : "") + ", data " + server.DataDir);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("usage: mono HttpStub.exe --data <dir> --port <n> [--port <n> ...] [--https-port <n> --cert <file.cer> --key <file.pvk>]");
            return 2;
        }
    }
}
