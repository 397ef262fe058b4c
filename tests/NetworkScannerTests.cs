/*
 * Tests CDralaBex against a network scanner served over HTTPS by NetworkScanner.exe in a child
 * process, with no local service. The fixture starts that process once for the class, waits until
 * a claim through it succeeds, and kills it after the class's tests. The tests run a claim, scan,
 * baseline, stop and release over the network. They check that a claim to a port with nothing
 * listening leaves no claim, and that AnyScanner reaches the host named in
 * QUARORO_NETWORK_SCANNER.
 */
using System;
using System.Diagnostics;
using System.IO;
using QUARORO.Sci;
using QUARORO.Sci.Xml;
using Xunit;

namespace QUARORO.Tests
{
    /// <summary>
    /// Runs the network scanner stand-in on 127.0.0.1:8443 with the certificate that
    /// stubs/make-certificate.sh made at setup ($XDG_CONFIG_HOME/quaroro/scanner.pfx).
    /// </summary>
    public sealed class NetworkScannerFixture : IDisposable
    {
        public const string Host = "127.0.0.1:8443";
        readonly Process _scanner;

        public NetworkScannerFixture()
        {
            // When XDG_CONFIG_HOME is unset, this falls back to $HOME/.config, the usual XDG
            // default.
            var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME") ?? Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".config");
            _scanner = Process.Start(new ProcessStartInfo("mono", "NetworkScanner.exe 8443 " + Path.Combine(config, "quaroro", "scanner.pfx"))
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false
            });
            // The part of the user after "@" names the host, so this claim goes to the child
            // process. Polling also covers the time the process takes to start listening.
            ServiceFixture.WaitForClaim(ScannerType.QuaroroNetworkScanner, "fixture@" + Host);
        }

        public void Dispose()
        {
            _scanner.Kill();
            _scanner.WaitForExit();
        }
    }

    /// <summary>
    /// CDralaBex's network scanner over HTTPS, with no local service running.
    /// </summary>
    public class NetworkScannerTests : IClassFixture<NetworkScannerFixture>
    {
        public NetworkScannerTests(NetworkScannerFixture scanner)
        {
        }

        [Fact]
        public void ClaimedNetworkScannerAnswersEveryCall()
        {
            // The folder name holds a space, "&", "=" and "+". These must pass through the
            // request's form encoding unchanged, as the ImageDataPath check below confirms.
            var folder = Path.Combine(Path.GetTempPath(), "images a&b=c+d " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var session = new Session(ScannerType.QuaroroNetworkScanner, "teller@" + NetworkScannerFixture.Host))
            {
                Assert.Equal("Idle", session.Sci.GetState(session.User));
                // The device behind the network endpoint reports itself as CalnoDor.
                Assert.Equal("CalnoDor", session.Scanner().Id);

                var response = session.Run(StartType.ScanSingleItem, d => d.ImageDataPath = folder);
                Assert.Equal("ScanSingleItem", response.StartType);
                Assert.True(response.Item.Count > 0);
                Assert.NotEmpty(Directory.GetFiles(folder));

                Assert.Equal("Success", session.Sci.SetBaselineOperationXml(session.User, session.OperationXml(d => d.ImageDataPath = folder)));
                Assert.Equal(folder, SolveVik.GetNodeValue(session.Sci.GetOperationXml(session.User), "ImageDataPath"));
                Assert.Equal("Success", session.Complete(CompleteType.OperationStop));
                Assert.Equal("Success", session.Sci.ReleaseScanner(session.User));
            }
        }

        [Fact]
        public void FailedNetworkClaimLeavesNothingClaimed()
        {
            var sci = new CDralaBex();
            // Nothing listens on 8449, so the claim fails, and GetState below shows that no claim
            // was kept for that user.
            Assert.Equal("No Service", sci.ClaimScanner("teller@127.0.0.1:8449", ScannerType.QuaroroNetworkScanner));
            Assert.Equal("Not Claimed", sci.GetState("teller@127.0.0.1:8449"));
        }

        [Fact]
        public void AnyScannerFallsThroughToTheNetworkScannerWithoutALocalService()
        {
            // This is set for the whole process and never reset. With no local service, AnyScanner
            // then goes to this host.
            Environment.SetEnvironmentVariable("QUARORO_NETWORK_SCANNER", NetworkScannerFixture.Host);
            using (var session = new Session(ScannerType.AnyScanner))
            {
                Assert.Equal("CalnoDor", session.Scanner().Id);
                Assert.Equal("Idle", session.Sci.GetState(session.User));
            }
        }
    }
}
