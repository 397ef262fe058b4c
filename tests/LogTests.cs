/*
 * Tests LogWriter and LogReader against Mono's file-kept event log. The constructor points
 * MONO_EVENTLOG_TYPE at a new temporary folder, and xUnit builds a new instance for each test.
 * Each message also carries a new GUID mark, so a test matches only its own entries. The tests
 * read entries back by type, time window and source filter, check that tracing off drops
 * information but keeps warnings, and check that an unknown app code writes nothing.
 */
using System;
using QUARORO.Sci.Log;
using Xunit;

namespace QUARORO.Tests
{
    /// <summary>
    /// The event log as the devices write it, kept by Mono as files in a folder of each test's
    /// own, so the service's entries are not read back.
    /// </summary>
    public class LogTests
    {
        const string LogName = "QuaroroCorp";

        public LogTests()
        {
            var folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "eventlog-" + Mark());
            // Mono's EventLog takes its storage from this variable, so it is set before any writer
            // or reader is made.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
        }

        static string Mark()
        {
            return Guid.NewGuid().ToString("N");
        }

        [Fact]
        public void WriterEntriesAreReadBackByTypeDateAndSource()
        {
            var mark = Mark();
            // The window opens a second early and closes a second late, so entries written within
            // the same second as start or end still fall inside it.
            var start = DateTime.Now.AddSeconds(-1);
            var writer = new LogWriter(true, "CalnoDor", LogName, "736SimUsbScanner");
            writer.LogInformation("info " + mark);
            writer.LogWarning("warning " + mark);
            writer.LogError("error " + mark);
            writer.Trace("traced " + mark);
            writer.LogTrace();
            // This entry is written under another source and app code. The unfiltered read below
            // still returns it, but the read filtered by "[SolteTec]" leaves it out.
            new LogWriter(true, "SolteTec", LogName, "736Tp2UsbScanner").LogError("hidden " + mark);
            var end = DateTime.Now.AddSeconds(1);
            var reader = new LogReader(LogName, "736SimUsbScanner");

            var all = reader.ReadEvents(start, end, true, true, true, "");
            Assert.Contains("Information - CalnoDor" + Environment.NewLine + "info " + mark, all);
            Assert.Contains("warning " + mark, all);
            Assert.Contains("error " + mark, all);
            Assert.Contains("traced " + mark, all);
            Assert.Contains("hidden " + mark, all);

            // Only the third flag is true, so only error entries come back: the warning and
            // information entries are left out.
            var errors = reader.ReadEvents(start, end, false, false, true, "[SolteTec]");
            Assert.Contains("error " + mark, errors);
            Assert.DoesNotContain("warning " + mark, errors);
            Assert.DoesNotContain("info " + mark, errors);
            Assert.DoesNotContain("hidden " + mark, errors);

            // The window ends a second before start, so none of this test's entries fall in it.
            Assert.DoesNotContain(mark, reader.ReadEvents(start.AddDays(-1), start.AddSeconds(-1), true, true, true, ""));
        }

        [Fact]
        public void TraceOffDropsInformationButKeepsWarnings()
        {
            var mark = Mark();
            // With the trace flag false, information entries are dropped when written, but
            // warnings are still written.
            var writer = new LogWriter(false, "CalnoDor", LogName, "736SimUsbScanner");
            writer.LogInformation("dropped " + mark);
            writer.LogWarning("kept " + mark);
            var text = new LogReader(LogName, "736SimUsbScanner").ReadEvents(DateTime.MinValue, DateTime.MaxValue, true, true, true, "");
            Assert.DoesNotContain("dropped " + mark, text);
            Assert.Contains("kept " + mark, text);
        }

        [Fact]
        public void OtherAppCodeWritesAndReadsNothing()
        {
            var mark = Mark();
            // The app code "123SimUsbScanner" is not one the writer accepts. Nothing is written,
            // and the last assert shows the log itself is never created.
            new LogWriter(true, "CalnoDor", LogName, "123SimUsbScanner").LogError("not written " + mark);
            Assert.Equal("", new LogReader(LogName, "123SimUsbScanner").ReadEvents(DateTime.MinValue, DateTime.MaxValue, true, true, true, ""));
            Assert.False(System.Diagnostics.EventLog.Exists(LogName));
        }
    }
}
