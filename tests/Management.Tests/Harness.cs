using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using HttpStub;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsClient.Management;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Management.Tests
{
    /// <summary>
    /// The run's surroundings: config folder (bin/config), the cloud stand-in (HttpStub) and a
    /// client-service double answering WCF on 127.0.0.1:7512.
    /// </summary>
    static class Env
    {
        public static readonly string Config = PathUtils.ConfigPath;
        public static readonly Stub Cloud = new Stub(Dir("cloud"));
        static readonly string CallsFile = Path.Combine(Dir("wcf"), "calls");
        static readonly List<Process> Processes = new List<Process>();

        /// <summary>The WCF calls the client-service double received, oldest first.</summary>
        public static string[] Calls => File.Exists(CallsFile) ? File.ReadAllLines(CallsFile) : new string[0];

        static Env()
        {
            // HttpStub runs until killed: a shell kills it when this run ends and closes the input.
            Start("/bin/sh", "-c 'mono \"$0\" --port " + Cloud.Port + " --data \"$1\" & cat >/dev/null; kill $!' \"" +
                Bin("HttpStub.exe") + "\" \"" + Cloud.DataDir + "\"", "HttpStub listening");
            // The double of the client service; the client calls go to its first port, 7512, which
            // other runs may hold a while.
            for (int i = 0; !Start("mono", "\"" + Bin("ServiceDouble.exe") + "\" \"" + CallsFile + "\"", "ready"); i++)
            {
                Assert.True(i < 300, "port 7512 stays taken");
                System.Threading.Thread.Sleep(1000);
            }
        }

        public static string Bin(string file) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);

        /// <summary>An empty folder of this run under bin/Debug/run.</summary>
        public static string Dir(string name)
        {
            string dir = Bin(Path.Combine("run", name));
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs a stand-in as its own process until this run ends (its input closes then).</summary>
        static bool Start(string file, string args, string ready)
        {
            var process = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            Processes.Add(process);
            string line = process.StandardOutput.ReadLine();
            return line != null && line.StartsWith(ready);
        }

        /// <summary>Fresh config files and cloud answers; answers are "METHOD path" => body.</summary>
        public static void Reset(params string[] answers)
        {
            foreach (var f in new[] { "eSClient.cfg", "eSLicense.xml", "db.cfg" })
                File.Delete(Path.Combine(Config, f));
            File.WriteAllText(Path.Combine(Config, "esCloudUrl.cfg"), "<appSettings><add key=\"EsCloudApi\" value=\"" + Cloud.BaseUrl + "api\"/>" +
                "<add key=\"EsCloudApi_ZenteLix\" value=\"" + Cloud.BaseUrl + "zentelix\"/></appSettings>");
            foreach (var d in Directory.GetDirectories(Cloud.DataDir)) Directory.Delete(d, true);
            File.Delete(Cloud.LogPath);
            Answer("POST /api/accesstoken", "{\"Code\":\"0\",\"Data\":\"tok\"}");
            for (int i = 0; i + 1 < answers.Length; i += 2) Answer(answers[i], answers[i + 1]);
            File.Delete(CallsFile);
        }

        public static void Answer(string route, string body)
        {
            var parts = route.Split(' ');
            string file = Path.Combine(Cloud.DataDir, parts[0] + parts[1].Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, body);
        }

        /// <summary>Logged requests as "METHOD path?query body".</summary>
        public static List<string> Requests()
        {
            return (File.Exists(Cloud.LogPath) ? File.ReadAllLines(Cloud.LogPath) : new string[0]).Select(l => Newtonsoft.Json.Linq.JObject.Parse(l))
                .Select(j => j["method"] + " " + j["path"] + "?" + j["query"] + " " + j["body"]).ToList();
        }

        public static void License(string customerId = "C1", string serviceCode = "ABCD1234")
        {
            LicenseUtils.SaveEsLicense(new EsLicense { CustomerID = customerId, ServiceCode = serviceCode, RegisterCode = "R1", EsAccount = "acc" });
        }

        public static void Products(params string[] roles)
        {
            var config = new EsClientConfig();
            var product = new CurrentProduct { ProductCode = "10", ProductName = "SmartERP", ErpInstallPath = Path.GetTempPath() };
            foreach (var r in roles) product.ServerRoles.Add(r);
            if (roles.Length > 0) config.CurrentProducts.Add(product);
            EsClientConfigUtils.SaveEsClientConfig(config);
        }

        public const string EnableProducts = "{\"code\":\"0\",\"enabelProducts\":[{\"ProductCode\":\"10\",\"ProductCategory\":\"SmartERP\"," +
            "\"ServerRoles\":[{\"ServerRole\":\"DBServer\",\"ServerRoleName\":\"DB\"},{\"ServerRole\":\"AP\",\"ServerRoleName\":\"AP\"}]}]}";
    }

    /// <summary>The cloud stand-in (HttpStub) on a free port, answering from DataDir.</summary>
    class Stub
    {
        public Stub(string dataDir) { DataDir = dataDir; }
        public readonly int Port = StubServer.FreePort();
        public readonly string DataDir;
        public string LogPath => Path.Combine(DataDir, "requests.log");
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";
    }

    /// <summary>
    /// Runs a handler of the form on this thread; every modal window that opens meanwhile is
    /// recorded ("text" of a message box, "Type:Title" of a form) and answered: message boxes with
    /// Yes or OK, other forms by the given callback or by closing.
    /// </summary>
    static class Ui
    {
        public static List<string> Run(Action action, Action<Form> fill = null)
        {
            var seen = new List<string>();
            var done = new HashSet<Form>();
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!f.Modal || !f.Visible || !done.Add(f)) continue;
                    var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        seen.Add((string)text.GetValue(f));
                        var buttons = (Button[])f.GetType().GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                        buttons.First(b => b != null && (b.Text == "Yes" || b.Text == "OK")).PerformClick();
                    }
                    else
                    {
                        seen.Add(f.GetType().Name + ":" + f.Text);
                        // Later, from the dialog's own loop, so this tick can answer what the callback opens.
                        f.BeginInvoke(new Action(() =>
                        {
                            if (fill != null) fill(f);
                            if (f.Visible) f.Close();
                        }));
                    }
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return seen;
        }

        public static frmManagementNew Open(bool install = false)
        {
            var form = install ? new frmManagementNew(new[] { "install" }) : new frmManagementNew();
            form.Show();
            Application.DoEvents();
            return form;
        }

        public static T Get<T>(object o, string field) =>
            (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);

        public static object Call(object o, string method, params object[] args) =>
            o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);

        /// <summary>Calls an event handler (sender, e) of the form.</summary>
        public static void Click(object o, string handler, EventArgs e = null) => Call(o, handler, o, e ?? EventArgs.Empty);

        public static void Select(frmManagementNew form, string page)
        {
            var tabs = Get<TabControl>(form, "tabControl1");
            tabs.SelectedTab = tabs.TabPages[page];
        }
    }
}
