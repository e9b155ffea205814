// Stand-in for the HTTP services that can't be had here: the EsCloud cloud API, the Evsalin ERP
// web service, Redfish BMCs (iLO/iDRAC/XCC), Veeam Enterprise Manager and the Slack webhook.
// Listens on 127.0.0.1, answers each request from a file in a data folder and appends every
// request it receives, as one JSON line, to <data>/requests.log.
//
// Lookup for "METHOD /a/b?q" (query ignored):
//   <data>/METHOD/a/b, then <data>/ANY/a/b, then a file named _default in <data>/METHOD/a/b,
//   <data>/ANY/a/b, <data>/METHOD/a, <data>/ANY/a, ... up to <data>/METHOD and <data>/ANY.
//   Optional siblings: <file>.status (status code, default 200) and <file>.headers
//   ("Name: value" lines). No file: 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HttpStub
{
    public sealed class StubServer : IDisposable
    {
        private static readonly string[] SkippedHeaders = { "Host", "Connection", "Content-Length", "Expect", "Accept-Encoding" };
        private readonly HttpListener _listener = new HttpListener();
        private readonly object _logLock = new object();
        private Thread _thread;

        public string DataDir { get; }
        public string LogPath => Path.Combine(DataDir, "requests.log");
        /// <summary>The first plain HTTP port, e.g. for "http://127.0.0.1:" + Port + "/".</summary>
        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        private StubServer(string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
        }

        /// <summary>Starts on 127.0.0.1:port (port 0 picks a free one).</summary>
        public static StubServer Start(string dataDir, int port = 0)
        {
            return Start(dataDir, new[] { port == 0 ? FreePort() : port }, new int[0]);
        }

        /// <summary>Starts on several plain ports and optional HTTPS ports (HTTPS needs the port's
        /// certificate where Mono's HttpListener looks for it; see InstallCertificate).</summary>
        public static StubServer Start(string dataDir, IEnumerable<int> httpPorts, IEnumerable<int> httpsPorts)
        {
            var server = new StubServer(dataDir);
            foreach (var p in httpPorts)
            {
                if (server.Port == 0) server.Port = p;
                server._listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
            }
            foreach (var p in httpsPorts)
            {
                server._listener.Prefixes.Add("https://127.0.0.1:" + p + "/");
            }
            server._listener.Start();
            server._thread = new Thread(server.Loop) { IsBackground = true, Name = "HttpStub" };
            server._thread.Start();
            return server;
        }

        /// <summary>Puts a DER certificate and its PVK key where Mono's HttpListener looks for the
        /// certificate of an HTTPS port: ~/.config/.mono/httplistener/PORT.cer and PORT.pvk.</summary>
        public static void InstallCertificate(int port, string cerFile, string pvkFile)
        {
            string dir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono"), "httplistener");
            Directory.CreateDirectory(dir);
            File.Copy(cerFile, Path.Combine(dir, port + ".cer"), true);
            File.Copy(pvkFile, Path.Combine(dir, port + ".pvk"), true);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Stop()
        {
            if (!_listener.IsListening) return;
            _listener.Stop();
            _listener.Close();
            _thread?.Join(5000);
        }

        public void Dispose() => Stop();

        /// <summary>The lines of requests.log (one JSON object each), oldest first.</summary>
        public string[] ReadRequests()
        {
            lock (_logLock)
            {
                return File.Exists(LogPath) ? File.ReadAllLines(LogPath) : new string[0];
            }
        }

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // listener stopped
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var resp = ctx.Response;
            try
            {
                string body;
                using (var reader = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                string path = Uri.UnescapeDataString(req.Url.AbsolutePath);
                Record(req, path, body);

                string file = Find(req.HttpMethod.ToUpperInvariant(), path);
                if (file == null)
                {
                    resp.StatusCode = 404;
                    Write(resp, Encoding.UTF8.GetBytes("no stub file for " + req.HttpMethod + " " + path));
                    return;
                }
                resp.StatusCode = File.Exists(file + ".status") ? int.Parse(File.ReadAllText(file + ".status").Trim()) : 200;
                byte[] content = File.ReadAllBytes(file);
                resp.ContentType = GuessContentType(content);
                if (File.Exists(file + ".headers"))
                {
                    foreach (var line in File.ReadAllLines(file + ".headers"))
                    {
                        int colon = line.IndexOf(':');
                        if (colon <= 0) continue;
                        string name = line.Substring(0, colon).Trim();
                        string value = line.Substring(colon + 1).Trim();
                        if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) resp.ContentType = value;
                        else resp.AddHeader(name, value);
                    }
                }
                Write(resp, content);
            }
            catch (Exception ex)
            {
                try
                {
                    resp.StatusCode = 500;
                    Write(resp, Encoding.UTF8.GetBytes(ex.ToString()));
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Write(HttpListenerResponse resp, byte[] content)
        {
            resp.ContentLength64 = content.Length;
            resp.OutputStream.Write(content, 0, content.Length);
            resp.OutputStream.Close();
        }

        /// <summary>Finds the answer file for a request, or null.</summary>
        private string Find(string method, string path)
        {
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(s => s != "." && s != "..").ToArray();
            string rel = Path.Combine(segments);
            string[] roots = { Path.Combine(DataDir, method), Path.Combine(DataDir, "ANY") };
            foreach (var root in roots)
            {
                string exact = Path.Combine(root, rel);
                if (segments.Length > 0 && File.Exists(exact)) return exact;
            }
            for (int depth = segments.Length; depth >= 0; depth--)
            {
                string dir = Path.Combine(segments.Take(depth).ToArray());
                foreach (var root in roots)
                {
                    string candidate = Path.Combine(Path.Combine(root, dir), "_default");
                    if (File.Exists(candidate)) return candidate;
                }
            }
            return null;
        }

        private static string GuessContentType(byte[] content)
        {
            string start = Encoding.UTF8.GetString(content, 0, Math.Min(content.Length, 64)).TrimStart('\uFEFF', ' ', '\r', '\n', '\t');
            if (start.StartsWith("{") || start.StartsWith("[")) return "application/json; charset=utf-8";
            if (start.StartsWith("<")) return "text/xml; charset=utf-8";
            return "text/plain; charset=utf-8";
        }

        private void Record(HttpListenerRequest req, string path, string body)
        {
            var sb = new StringBuilder("{");
            sb.Append("\"time\":").Append(Json(DateTime.UtcNow.ToString("o")));
            sb.Append(",\"method\":").Append(Json(req.HttpMethod));
            sb.Append(",\"path\":").Append(Json(path));
            sb.Append(",\"query\":").Append(Json(req.Url.Query.TrimStart('?')));
            sb.Append(",\"headers\":{");
            bool first = true;
            foreach (string name in req.Headers.AllKeys)
            {
                if (SkippedHeaders.Contains(name, StringComparer.OrdinalIgnoreCase)) continue;
                if (!first) sb.Append(',');
                first = false;
                sb.Append(Json(name)).Append(':').Append(Json(req.Headers[name]));
            }
            sb.Append("},\"body\":").Append(Json(body)).Append('}');
            lock (_logLock)
            {
                File.AppendAllText(LogPath, sb + "\n", new UTF8Encoding(false));
            }
        }

        private static string Json(string s)
        {
            if (s == null) return "null";
            var sb = new StringBuilder("\"");
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
