using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using HttpStub;
using Xunit;
using Zentelix.Mars.AutoUpdate;

namespace Update.Tests
{
    /// <summary>
    /// The auto-update library's updater against an update source served by the HTTP stand-in. The downloader's
    /// folder hooks (protected virtual) point at a temp version tree instead of the test's bin.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "Update.Tests-" + Guid.NewGuid().ToString("N"));
        private readonly StubServer _server;

        public UpdaterTests()
        {
            _server = StubServer.Start(Path.Combine(_dir, "site"));
            Write("root/1.0.0.0001/same.dll", "unchanged");
            Write("root/1.0.0.0001/changed.dll", "old");
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_dir, true);
        }

        private string Running => Path.Combine(_dir, "root", "1.0.0.0001") + Path.DirectorySeparatorChar;

        private string Target => Path.Combine(_dir, "root", "1.0.0.0002");

        private string SourceUrl => _server.BaseUrl + "EsClient_V2";

        private void Write(string path, string content)
        {
            string file = Path.Combine(_dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, content);
        }

        private static string Md5(string content)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(content)).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>Publishes version 1.0.0.0002 with the given MD5 for changed.dll.</summary>
        private void Publish(string lastVersion, string changedMd5)
        {
            Write("site/GET/EsClient_V2/VersionManifest.xml", "<versionManifest><lastVersion>" + lastVersion + "</lastVersion></versionManifest>");
            Write("site/GET/EsClient_V2/1.0.0.0002/same.dll", "unchanged");
            Write("site/GET/EsClient_V2/1.0.0.0002/changed.dll", "new");
            Write("site/GET/EsClient_V2/1.0.0.0002/FileManifest.xml", "<fileManifest><files>"
                + "<file path=\"same.dll\" md5=\"" + Md5("unchanged") + "\" />"
                + "<file path=\"changed.dll\" md5=\"" + changedMd5 + "\" /></files></fileManifest>");
        }

        private string[] Requested() => _server.ReadRequests().Select(l => l.Contains("changed.dll") ? "changed.dll" : l.Contains("same.dll") ? "same.dll" : l.Contains("FileManifest") ? "FileManifest" : "VersionManifest").ToArray();

        [Fact]
        public void NewerVersionIsDownloadedBesideTheRunningOneAndSetupIsLaunched()
        {
            Publish("1.0.0.0002", Md5("new"));
            var updater = new TestUpdater(SourceUrl, this);
            UpdateEventArgs completed = null;
            updater.UpdateCompleted += (s, e) => completed = e;

            updater.Update();

            Assert.True(updater.SetupCalled.Wait(20000));
            Assert.False(completed.HasError);
            Assert.Equal("new", File.ReadAllText(Path.Combine(Target, "changed.dll")));
            Assert.Equal("unchanged", File.ReadAllText(Path.Combine(Target, "same.dll")));
            // The unchanged file is copied from the running folder; only the changed one is fetched.
            Assert.Equal(new[] { "VersionManifest", "FileManifest", "changed.dll" }, Requested());
            Assert.Equal(new[] { Path.Combine(Target, "Setup.exe"), Running, Target }, updater.SetupArgs);
        }

        [Fact]
        public void FileWhoseMd5DoesNotMatchFailsTheUpdateAndDropsTheNewFolder()
        {
            Publish("1.0.0.0002", Md5("something else"));

            var ex = Assert.Throws<UpdateException>(() => new TestDownloader(SourceUrl, this).Start(new AsyncTaskContext()));

            Assert.Contains("MD5 Not Match", ex.ToString());
            Assert.False(Directory.Exists(Target));
        }

        [Fact]
        public void NoNewerVersionDownloadsNothing()
        {
            Publish("1.0.0.0001", Md5("new"));

            DownloadResult result = new TestDownloader(SourceUrl, this).Start(new AsyncTaskContext());

            Assert.False(result.HasLastVersionAndDownloaded);
            Assert.False(Directory.Exists(Target));
            Assert.Equal(new[] { "VersionManifest" }, Requested());
        }

        /// <summary>The running version is root/1.0.0.0001 instead of the test's bin folder.</summary>
        private sealed class TestDownloader : ProgramDownloader
        {
            private readonly UpdaterTests _t;

            public TestDownloader(string sourceUrl, UpdaterTests t) : base(sourceUrl, null)
            {
                _t = t;
            }

            protected override string GetLocalVersion() => "1.0.0.0001";

            protected override string GetLocalConslutPath() => _t.Running;

            protected override string GetTargetPath(string version) => Path.Combine(_t._dir, "root", version);
        }

        /// <summary>Records the Setup.exe launch instead of running it.</summary>
        private sealed class TestUpdater : ProgramUpdater
        {
            private readonly UpdaterTests _t;

            public TestUpdater(string sourceUrl, UpdaterTests t) : base(sourceUrl)
            {
                _t = t;
            }

            public ManualResetEventSlim SetupCalled { get; } = new ManualResetEventSlim();

            public string[] SetupArgs { get; private set; }

            protected override ProgramDownloader CreateProgramDownloader(string sourceUrl, string proxyAddress) => new TestDownloader(sourceUrl, _t);

            protected override void Setup(string exeFileName, string runningPath, string downloadedPath)
            {
                SetupArgs = new[] { exeFileName, runningPath, downloadedPath };
                SetupCalled.Set();
            }
        }
    }
}
