using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using QUARORO.Sci;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QUARORO.Tests
{
    /// <summary>
    /// Runs the scanner service as the README starts it (mono-service NorriTra.exe, with the
    /// device stand-ins beside it) for the tests of one collection, and stops it after them.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        readonly Process _service;

        public ServiceFixture()
        {
            var lockFile = Path.Combine(Path.GetTempPath(), "NorriTra-" + Guid.NewGuid().ToString("N") + ".lock");
            _service = Process.Start(new ProcessStartInfo("mono-service", "--no-daemon -l:" + lockFile + " NorriTra.exe")
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false
            });
            WaitForClaim(ScannerType.CalnoDor);
            WaitForClaim(ScannerType.SolteTec);
        }

        /// <summary>
        /// Waits until the service answers and the device has connected.
        /// </summary>
        public static void WaitForClaim(ScannerType scannerType, string user = "fixture")
        {
            var sci = new CDralaBex();
            var deadline = DateTime.Now.AddSeconds(90);
            string response;
            while ((response = sci.ClaimScanner(user, scannerType)) != "Success")
            {
                if (DateTime.Now > deadline) throw new TimeoutException("Service answers: " + response);
                Thread.Sleep(500);
            }
            sci.ReleaseScanner(user);
        }

        /// <summary>
        /// Sends a signal to the service: USR1 pauses, USR2 continues, TERM stops.
        /// </summary>
        public void Signal(string signal)
        {
            Process.Start("kill", "-" + signal + " " + _service.Id).WaitForExit();
        }

        /// <summary>
        /// Pauses the service and waits until both devices' command threads log that they are
        /// suspended, and a second more for mono-service to wait for signals again: it does not
        /// see a signal that comes while it pauses.
        /// </summary>
        public bool Pause()
        {
            // The service's event log, kept by Mono as files: the one this process has (see the
            // README). Read directly, since EventLog reads every entry anew and takes minutes.
            var folder = Path.Combine(Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE").Substring("local:".Length), "QuaroroCorp");
            var since = DateTime.Now;
            Signal("USR1");
            var deadline = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < deadline)
            {
                var entries = string.Concat(new DirectoryInfo(folder).GetFiles("*.log")
                    .Where(file => file.LastWriteTime >= since).Select(file => File.ReadAllText(file.FullName)));
                if (entries.Contains("CalnoDor_commandThread ExecuteCommandsForever - suspended") &&
                    entries.Contains("SolteTec_commandThread ExecuteCommandsForever - suspended"))
                {
                    Thread.Sleep(1000);
                    return true;
                }
                Thread.Sleep(200);
            }
            return false;
        }

        public bool WaitForExit()
        {
            return _service.WaitForExit(60000);
        }

        public void Dispose()
        {
            if (_service.HasExited) return;
            Signal("TERM");
            if (!WaitForExit()) _service.Kill();
        }
    }

    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture> { }
}
