/*
 * Runs an executable as a child process and blocks until it exits.
 */
using System.Linq;
using System.Diagnostics;

namespace Zentelix.EsCloud.Install
{
    public class ProcessUtils
    {
        public static void ForceCloseProcess()
        {
        }
        /// <summary>
        /// 新建一个进程来执行可执行档
        /// </summary>
        /// <param name="executableFile"></param>
        /// <param name="args"></param>
        public static void Execute(string executableFile, string[] args)
        {
            // Arguments are joined by single spaces without quoting, so an argument containing a
            // space reaches the process split in two; a null args array throws.
            var info = new ProcessStartInfo(executableFile)
            {
                Arguments = string.Join(" ", args),
                CreateNoWindow = true,
                RedirectStandardError = false,
                RedirectStandardInput = false,
                RedirectStandardOutput = false
            };
            Process.Start(info).WaitForExit();
        }
    }
}
