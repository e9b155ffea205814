// Stand-in for Microsoft SQL Server: console entry.
// mono SqlServerStub.exe --port 14330 --data <dir>   (serves 127.0.0.1:<port> until killed)
using System;
using System.Threading;

namespace SqlServerStub
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = 14330;
            string data = "sqlserver-data";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--data") data = args[i + 1];
            }
            var server = new TdsServer();
            server.Start(port, data);
            Console.WriteLine($"SqlServerStub listening on 127.0.0.1:{server.Port}, data {server.DataDir}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
