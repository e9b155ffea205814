// Stand-in for Windows' sc.exe, which doesn't exist here: "sc create NAME binPath= PATH" and
// "sc delete NAME" register and remove a service in the state folder of the System.ServiceProcess
// stand-in (SERVICE_STATE_DIR), the only sc commands the code runs.
using System;
using System.ComponentModel;
using System.ServiceProcess;

namespace Sc
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                if (args.Length >= 4 && args[0] == "create" && args[2].Equals("binPath=", StringComparison.OrdinalIgnoreCase))
                {
                    ServiceState.Register(args[1], args[1], args[3], "Manual");
                    Console.WriteLine("[SC] CreateService SUCCESS");
                    return 0;
                }
                if (args.Length == 2 && args[0] == "delete")
                {
                    ServiceState.Delete(args[1]);
                    Console.WriteLine("[SC] DeleteService SUCCESS");
                    return 0;
                }
                Console.WriteLine("usage: sc create <name> binPath= <path> | sc delete <name>");
                return 87;
            }
            catch (Win32Exception ex)
            {
                Console.WriteLine("[SC] " + (args[0] == "create" ? "CreateService" : "OpenService") + " FAILED " + ex.NativeErrorCode + ":");
                Console.WriteLine();
                Console.WriteLine(ex.Message);
                return ex.NativeErrorCode;
            }
        }
    }
}
