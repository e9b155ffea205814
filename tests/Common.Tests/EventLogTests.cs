using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using Zentelix.EsClient.Appilication;
using Zentelix.EsPlugin.Common;

namespace Common.Tests
{
    /// <summary>Mono's file-backed EventLog (MONO_EVENTLOG_TYPE=local:folder) holds the entries.</summary>
    public class EventLogTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "eventlog-" + Guid.NewGuid().ToString("N"));
        private static readonly DateTime Yesterday = DateTime.Today.AddDays(-1).AddHours(9);

        public EventLogTests()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + _dir);
        }

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary>Writes an entry; when a time is given, dates it there (the local store keeps
        /// TimeGenerated in the entry's file).</summary>
        private void Write(string log, string source, int eventId, string message, DateTime? generated = null)
        {
            if (!EventLog.SourceExists(source))
            {
                EventLog.CreateEventSource(source, log);
            }
            EventLog.WriteEntry(source, message, EventLogEntryType.Error, eventId);
            if (generated != null)
            {
                var file = Directory.GetFiles(Path.Combine(_dir, log), "*.log").OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f))).Last();
                var lines = File.ReadAllLines(file).Select(l => l.StartsWith("TimeGenerated: ") ? "TimeGenerated: " + generated.Value.ToString("yyyyMMddHHmmssfff") : l);
                File.WriteAllLines(file, lines);
            }
        }

        [Fact]
        public void Base_CollectsYesterdaysEntriesOfTheConfiguredIds()
        {
            Write("System", "Service Control Manager", 7031, "The SQL Server service terminated unexpectedly.", Yesterday);
            Write("System", "Service Control Manager", 7031, "The W3SVC service terminated unexpectedly.", Yesterday.AddHours(1));
            Write("System", "Service Control Manager", 7031, "Today's entry is collected tomorrow.");
            Write("System", "Service Control Manager", 7036, "Another event ID.", Yesterday);
            Write("Application", "Application Error", 1000, "Faulting application w3wp.exe", Yesterday);

            var result = Plugins.Run(new WindowsEventLogBasePlugin(), "System||7031\r\nApplication||1000\r\n");

            var entries = SerializationUtils.JsonDeserialize<List<EventLogBase>>(result.DataContent);
            Assert.Equal(new[] { 7031, 7031, 1000 }, entries.Select(e => e.EventID));
            Assert.All(entries, e => Assert.Equal(Yesterday.Date, e.TimeGenerated.Date));
        }

        [Fact]
        public void Base_RejectsALineWithoutSeparator()
        {
            var result = Plugins.Run(new WindowsEventLogBasePlugin(), "System||7031\nSystem7036");

            Assert.False(result.NeedUpload);
            Assert.Equal("", result.DataContent);
        }

        [Fact]
        public void SqlMajorError_TagsEntriesAsSqlServer()
        {
            Write("Application", "MSSQLSERVER", 17053, "LogWriter: Operating system error 112 (disk full).", Yesterday);
            Write("Application", "MSSQLSERVER", 823, "I/O error detected during read.", Yesterday);

            var result = Plugins.Run(new SQLMajorErrorPlugin(), "Application||17053\nApplication||823");

            var entries = SerializationUtils.JsonDeserialize<List<DBEventLog>>(result.DataContent);
            Assert.Equal(new[] { 17053, 823 }, entries.Select(e => e.EventID));
            Assert.All(entries, e => Assert.Equal("SQLServer", e.DBCategory));
        }

        [Fact]
        public void OutSideIp_TakesTheIpFromTheMessageAndCountsRepeats()
        {
            Write("Application", "MSSQLSERVER", 18456, "Login failed for user 'sa'. Reason: Password did not match. [CLIENT: 203.0.113.5]", Yesterday);
            Write("Application", "MSSQLSERVER", 18456, "Login failed for user 'sa'. Reason: Password did not match. [CLIENT: 203.0.113.5]", Yesterday);
            Write("Application", "MSSQLSERVER", 18456, "Login failed for user 'erp'. [CLIENT: <198.51.100.7>]", Yesterday);
            Write("Application", "MSSQLSERVER", 18456, "Login failed for user 'erp'. No client address.", Yesterday);

            var result = Plugins.Run(new OutSideIPConnectPlugin(), "Application||18456");

            var entries = SerializationUtils.JsonDeserialize<List<OutSideIPConnectEventLog>>(result.DataContent);
            Assert.Equal(new[] { "203.0.113.5:2", "198.51.100.7:1" }, entries.Select(e => e.OutSideIP + ":" + e.OccurTimes));
        }
    }
}
