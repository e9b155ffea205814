// Stand-in for the framework's System.ServiceProcess.ServiceController (the Windows service
// manager), which Mono leaves unimplemented. Services live in a state folder
// (SERVICE_STATE_DIR, default /var/lib/zentelix-services, or <tmp>/zentelix-services when that
// can't be made): <name>.service holds the registration, <name>.pid the running program's pid,
// <name>.stop asks ServiceBase.Run in that program to stop, <name>.log its console output.
// Start runs "mono <exe>" in the background; status comes from whether the pid lives.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("sc")]

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        public ServiceController(string name)
        {
            ServiceName = ServiceState.Find(name) ?? name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                if (!ServiceState.Exists(ServiceName))
                {
                    throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
                }
                return ServiceState.GetStatus(ServiceName);
            }
        }

        public static ServiceController[] GetServices()
        {
            return ServiceState.Names().Select(n => new ServiceController(n)).ToArray();
        }

        /// <summary>Status is read afresh on every access, so there is nothing cached to drop.</summary>
        public void Refresh()
        {
        }

        public void Start()
        {
            if (Status != ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException("Cannot start service " + ServiceName + ": an instance of the service is already running.");
            }
            ServiceState.Launch(ServiceName);
        }

        public void Stop()
        {
            if (Status == ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException("Cannot stop service " + ServiceName + ": the service has not been started.");
            }
            File.WriteAllText(ServiceState.FileOf(ServiceName, ".stop"), DateTime.UtcNow.ToString("o"));
        }

        /// <summary>The stand-in never pauses a service, so there is never one to continue.</summary>
        public void Continue()
        {
            throw new InvalidOperationException("Cannot continue service " + ServiceName + ": the service is not paused.");
        }
    }

    /// <summary>The state folder: registrations, pids and stop requests.</summary>
    internal static class ServiceState
    {
        /// <summary>How long a program asked to stop may take before its process is killed.</summary>
        private static readonly TimeSpan StopGrace = TimeSpan.FromSeconds(10);
        private const string RegistryKey = @"SYSTEM\CurrentControlSet\Services\";

        internal static string Dir
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("SERVICE_STATE_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = "/var/lib/zentelix-services";
                    try
                    {
                        Directory.CreateDirectory(dir);
                    }
                    catch (Exception)
                    {
                        dir = Path.Combine(Path.GetTempPath(), "zentelix-services");
                    }
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static string FileOf(string name, string extension) => Path.Combine(Dir, name + extension);

        internal static IEnumerable<string> Names()
        {
            return Directory.GetFiles(Dir, "*.service").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToList();
        }

        /// <summary>The registered spelling of a name (names ignore case, as on Windows), or null.</summary>
        internal static string Find(string name)
        {
            return Names().FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }

        internal static bool Exists(string name) => Find(name) != null;

        internal static Dictionary<string, string> Read(string name)
        {
            return File.ReadAllLines(FileOf(name, ".service"))
                .Select(l => l.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => p[1]);
        }

        /// <summary>Registers a service; like the service manager it also writes ImagePath and
        /// DisplayName under HKLM\SYSTEM\CurrentControlSet\Services\name.</summary>
        internal static void Register(string name, string displayName, string imagePath, string startType)
        {
            if (Exists(name))
            {
                throw new ComponentModel.Win32Exception(1073, "The specified service already exists.");
            }
            File.WriteAllLines(FileOf(name, ".service"), new[]
            {
                "DisplayName=" + (displayName ?? name),
                "ImagePath=" + imagePath,
                "StartType=" + startType
            });
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(RegistryKey + name))
                {
                    key.SetValue("ImagePath", imagePath.StartsWith("\"") ? imagePath : "\"" + imagePath + "\"");
                    key.SetValue("DisplayName", displayName ?? name);
                }
            }
            catch (Exception)
            {
            }
        }

        internal static void Delete(string name)
        {
            string registered = Find(name);
            if (registered == null)
            {
                throw new ComponentModel.Win32Exception(1060, "The specified service does not exist as an installed service.");
            }
            File.Delete(FileOf(registered, ".service"));
            try
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(RegistryKey + registered, false);
            }
            catch (Exception)
            {
            }
        }

        internal static ServiceControllerStatus GetStatus(string name)
        {
            int pid = ReadPid(name);
            string stopFile = FileOf(name, ".stop");
            if (pid == 0 || !IsAlive(pid))
            {
                File.Delete(FileOf(name, ".pid"));
                File.Delete(stopFile);
                return ServiceControllerStatus.Stopped;
            }
            if (!File.Exists(stopFile))
            {
                return ServiceControllerStatus.Running;
            }
            if (DateTime.UtcNow - File.GetLastWriteTimeUtc(stopFile) < StopGrace)
            {
                return ServiceControllerStatus.StopPending;
            }
            // The program did not stop by itself (it may not run ServiceBase.Run): kill it.
            try
            {
                Process.GetProcessById(pid).Kill();
            }
            catch (Exception)
            {
            }
            File.Delete(FileOf(name, ".pid"));
            File.Delete(stopFile);
            return ServiceControllerStatus.Stopped;
        }

        /// <summary>Runs "mono exe args" in the background with its output in name.log, and records its pid.</summary>
        internal static void Launch(string name)
        {
            string imagePath = Read(name)["ImagePath"].Trim();
            string exe = imagePath, args = "";
            if (imagePath.StartsWith("\""))
            {
                int end = imagePath.IndexOf('"', 1);
                exe = imagePath.Substring(1, end - 1);
                args = imagePath.Substring(end + 1).Trim();
            }
            if (!File.Exists(exe))
            {
                throw new InvalidOperationException("Cannot start service " + name + " on computer '.'.", new ComponentModel.Win32Exception(2, "The system cannot find the file specified."));
            }
            File.Delete(FileOf(name, ".stop"));
            var info = new ProcessStartInfo("/bin/sh")
            {
                // exec keeps the pid of sh for mono, so the pid recorded is the program's.
                Arguments = "-c 'exec mono \"$0\" " + args.Replace("'", "") + " >> \"$1\" 2>&1' \"" + exe + "\" \"" + FileOf(name, ".log") + "\"",
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(exe)) ?? "/"
            };
            info.EnvironmentVariables["SERVICE_STATE_DIR"] = Dir;
            info.EnvironmentVariables["SERVICE_NAME"] = name;
            using (var process = Process.Start(info))
            {
                File.WriteAllText(FileOf(name, ".pid"), process.Id.ToString());
            }
        }

        internal static int ReadPid(string name)
        {
            string file = FileOf(name, ".pid");
            int pid;
            return File.Exists(file) && int.TryParse(File.ReadAllText(file).Trim(), out pid) ? pid : 0;
        }

        /// <summary>A pid lives while /proc has it and it is no zombie.</summary>
        internal static bool IsAlive(int pid)
        {
            try
            {
                string stat = File.ReadAllText("/proc/" + pid + "/stat");
                return stat.Substring(stat.LastIndexOf(')') + 2, 1) != "Z";
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
