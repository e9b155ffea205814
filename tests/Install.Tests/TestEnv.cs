using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Win32;
using Xunit;
using Zentelix.Mars.AutoUpdate;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Install.Tests
{
    internal static class TestEnv
    {
        public const string EsClientService = "Zentelix.EsCloud.EsClient";
        public const string NginxService = "Zentelix.E10.EsCloudNginx";
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Mono keeps HKLM in one folder for the whole machine; the tests (and the services they
        /// start) use a private one, read by Mono at the first registry access.
        /// </summary>
        static TestEnv()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewDir("registry"));
        }

        public static string NewDir(string name)
        {
            var dir = Path.Combine(Path.GetTempPath(), "install-tests", name + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A fresh service-manager state folder, and no service keys left in the registry.</summary>
        public static void FreshServices()
        {
            Environment.SetEnvironmentVariable("SERVICE_STATE_DIR", NewDir("services"));
            foreach (var name in new[] { EsClientService, NginxService })
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SYSTEM\CurrentControlSet\Services\" + name, false);
            }
        }

        public static void Register(string name, string exe)
        {
            new ServiceInstaller { ServiceName = name, Context = new InstallContext(null, new[] { "/assemblypath=" + exe }) }.Install(new Hashtable());
        }

        public static void StopAll()
        {
            // A stop asked for while a just-started program is still starting up is dropped by it,
            // so it is asked again while the service still reports Running.
            foreach (var sc in ServiceController.GetServices())
            {
                WaitFor(() =>
                {
                    try
                    {
                        if (sc.Status == ServiceControllerStatus.Running) sc.Stop();
                    }
                    // It may have stopped between the check and the stop.
                    catch (InvalidOperationException)
                    {
                    }
                    return sc.Status == ServiceControllerStatus.Stopped;
                }, 30);
            }
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
            {
                if (condition()) return true;
            }
            return condition();
        }

        /// <summary>
        /// A package folder as the wizard's own folder holds it: EsClient/0.0.0.0 (service program,
        /// management tool, FileManifest.xml) and EsCloudProxy/nginx (toservice.exe and toservice.xml).
        /// </summary>
        public static string MakePackage()
        {
            var package = NewDir("package");
            var version = Directory.CreateDirectory(Path.Combine(package, "EsClient", "0.0.0.0")).FullName;
            File.Copy(Path.Combine(Bin, "Install.Tests.ClientService.exe"), Path.Combine(version, "Zentelix.EsClient.Start.exe"));
            File.WriteAllText(Path.Combine(version, "Zentelix.EsClient.Management.exe"), "management tool");
            var nginx = Directory.CreateDirectory(Path.Combine(package, "EsCloudProxy", "nginx")).FullName;
            File.Copy(Path.Combine(Bin, "toservice.exe"), Path.Combine(nginx, "toservice.exe"));
            File.WriteAllText(Path.Combine(nginx, "toservice.xml"), "<service><id>" + NginxService + "</id></service>");
            foreach (var dll in new[] { "System.ServiceProcess.dll", "System.Configuration.Install.dll" })
            {
                File.Copy(Path.Combine(Bin, dll), Path.Combine(version, dll));
                File.Copy(Path.Combine(Bin, dll), Path.Combine(nginx, dll));
            }
            var manifest = new FileManifest();
            foreach (var file in Directory.GetFiles(version))
            {
                manifest.Files.Add(new FileEntry { Path = Path.GetFileName(file), MD5 = AutoUpdateUtils.ComputeMD5IgnoreError(file) });
            }
            using (var writer = new StreamWriter(Path.Combine(version, "FileManifest.xml")))
            {
                new XmlSerializer(typeof(FileManifest)).Serialize(writer, manifest);
            }
            return package;
        }
    }

    /// <summary>
    /// Answers the message boxes the wizard shows (from any thread): records each title and
    /// presses the button named by Answer, or closes the box (a "Cancel").
    /// </summary>
    internal static class Dialogs
    {
        public static readonly ConcurrentQueue<string> Titles = new ConcurrentQueue<string>();
        public static string Answer;

        static Dialogs()
        {
            new Thread(Watch) { IsBackground = true }.Start();
        }

        public static void Clear()
        {
            string ignored;
            while (Titles.TryDequeue(out ignored)) { }
            Answer = null;
        }

        private static void Watch()
        {
            var seen = new HashSet<Form>();
            while (true)
            {
                Thread.Sleep(200);
                foreach (var box in Application.OpenForms.Cast<Form>().ToList().Where(f => f.GetType().Name == "MessageBoxForm" && seen.Add(f)))
                {
                    Titles.Enqueue(box.Text);
                    var button = box.Controls.OfType<Button>().FirstOrDefault(b => b.Text == Answer);
                    box.BeginInvoke(new Action(() => { if (button != null) button.PerformClick(); else box.Close(); }));
                }
            }
        }
    }
}
