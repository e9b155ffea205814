using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using HttpStub;
using Newtonsoft.Json.Linq;
using Xunit;
using Zentelix.EsClient.Appilication;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evsalin.Tests
{
    /// <summary>
    /// The Evsalin web service for one test: HttpStub on 127.0.0.1 answering from a temp folder,
    /// and ompcloud.cfg (in the test's config folder) pointing at it.
    /// </summary>
    public sealed class EvsalinService : IDisposable
    {
        public const string Value = "[{\"result\":[[\"指标实际值\",\"指标目标值\"],[\"total_count\",\"1\"],[\"12345.678\",\"20000\"]]}]";
        public const string History = "[{\"result\":[[\"时间轴\",\"指标实际值\"],[\"total_count\",\"3\"],[\"2024-05-01\",\"0.91\"],[\"2024-05-02\",\"0.875\"],[\"2024-05-03\",\"0.9\"]]}]";

        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evsalin-" + Guid.NewGuid().ToString("N"));
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        public StubServer Server { get; }

        public EvsalinService(string address = null)
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Server = StubServer.Start(_dir);
            File.WriteAllText(Path.Combine(PathUtils.ConfigPath, "ompcloud.cfg"),
                "<ompcloudConfig><EVSALIN><webserviceaddress>" + (address ?? Server.BaseUrl) + "</webserviceaddress></EVSALIN></ompcloudConfig>");
        }

        /// <summary>Sets the service's answer to POST /route.</summary>
        public EvsalinService Answer(string route, string json)
        {
            string file = Path.Combine(_dir, "POST", route);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, json);
            return this;
        }

        /// <summary>The requests that arrived, as { path, body }.</summary>
        public JObject[] Requests => Server.ReadRequests().Select(JObject.Parse).ToArray();

        public static DispatchMessage Message(string content) => new DispatchMessage { body = new DispatchMessageBody { content = content } };

        public void Dispose()
        {
            Server.Stop();
            Directory.Delete(_dir, true);
            Thread.CurrentThread.CurrentCulture = _culture;
        }
    }
}
