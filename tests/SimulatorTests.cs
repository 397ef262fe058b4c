/*
 * Tests the simulator device end to end. Each test claims CalnoDor through a Session, served by
 * the one service that the "Service" collection's fixture runs. It then drives one kind of job and
 * checks the response XML, the client state and the scanner's counters. All tests share that
 * service and device, and the assembly turns off parallel runs. Each test therefore uses a new
 * user and releases the device when it ends.
 */
using System;
using System.IO;
using System.Text;
using QUARORO.Sci;
using QUARORO.Sci.Xml;
using Xunit;

namespace QUARORO.Tests
{
    /// <summary>
    /// The simulator's jobs through CDralaBex, the NorriTra service, CalnoDor and the device
    /// stand-in.
    /// </summary>
    [Collection("Service")]
    public class SimulatorTests
    {
        const ScannerType Device = ScannerType.CalnoDor;

        [Fact]
        public void ClaimIsExclusiveUntilReleased()
        {
            var other = new CDralaBex();
            using (var session = new Session(Device))
            {
                // While the session holds the device, another user is refused.
                Assert.Equal("Already Claimed", other.ClaimScanner("other", Device));
                // An empty user id is refused on its own grounds, even while the device is
                // claimed.
                Assert.Equal("Invalid UserId", other.ClaimScanner("", Device));
                // A second claim by the holder succeeds, so a repeated claim by the same user is
                // not an error.
                Assert.Equal("Success", session.Sci.ClaimScanner(session.User, Device));
                Assert.Equal("Success", session.Sci.ReleaseScanner(session.User));
                // After release, the same user is back to "Not Claimed". Dispose then releases
                // once more, and that answer is not checked.
                Assert.Equal("Not Claimed", session.Sci.GetState(session.User));
            }
            // With the session gone, AnyScanner gets a free device, which starts Idle.
            Assert.Equal("Success", other.ClaimScanner("other", ScannerType.AnyScanner));
            Assert.Equal("Idle", other.GetState("other"));
            Assert.Equal("Success", other.ReleaseScanner("other"));
            Assert.Equal("1.0.3.0", other.GetSciVersion());
        }

        [Fact]
        public void ScannerXmlListsTheDevice()
        {
            using (var session = new Session(Device))
            {
                var scanner = session.Scanner();
                Assert.Equal("CalnoDor", scanner.Id);
                Assert.True(scanner.CapMicr.Available);
                Assert.True(scanner.CapMsr.Available);
                Assert.False(scanner.CapDisplay.Available);
                Assert.Equal("EC9000", scanner.MetaScannerType);
                // GetVersionByName takes NorriTra.exe's entry from the Versions list. It matches
                // the version GetSciVersion reports.
                Assert.Equal("1.0.3.0", SolveVik.GetVersionByName("NorriTra.exe", scanner.Versions));
            }
        }

        [Fact]
        public void BaselineOperationXmlIsKeptAndReset()
        {
            using (var session = new Session(Device))
            {
                // 9000 differs from the default of 12000 checked below, so both the change and the
                // reset can be seen.
                var changed = session.OperationXml(d => d.StartTimeout = "9000");
                Assert.Equal("Success", session.Sci.SetBaselineOperationXml(session.User, changed));
                Assert.Equal("9000", SolveVik.GetNodeValue(session.Sci.GetOperationXml(session.User), "StartTimeout"));
                // An empty baseline puts the device's default operation settings back.
                Assert.Equal("Success", session.Sci.SetBaselineOperationXml(session.User, ""));
                Assert.Equal("12000", SolveVik.GetNodeValue(session.Sci.GetOperationXml(session.User), "StartTimeout"));
            }
        }

        [Fact]
        public void ScanSingleItemGivesCodelineAndTiffImages()
        {
            using (var session = new Session(Device))
            {
                var response = session.Run(StartType.ScanSingleItem);
                Assert.Equal("ScanSingleItem", response.StartType);
                Assert.Equal("", Session.Numbers(response));
                Assert.True(response.Item.Count > 0);
                // The MICR line carries the item count as six digits, for example a count of 42
                // gives "000042".
                Assert.Contains(response.Item.Count.ToString("D6"), response.Micr.MicrLine);
                // TIFF data in little-endian order begins with "II*", and BMP data begins with
                // "BM", as checked for the second scan.
                Assert.Equal("II*", Encoding.ASCII.GetString(Convert.FromBase64String(response.ImageFront.Base64Data), 0, 3));
                Assert.True(response.ImageBack.Size > 0);
                Assert.Equal("Idle", session.Sci.GetState(session.User));
                var bmp = session.Run(StartType.ScanSingleItem, d => d.Image.Format = "Bmp");
                Assert.Equal("BM", Encoding.ASCII.GetString(Convert.FromBase64String(bmp.ImageFront.Base64Data), 0, 2));
            }
        }

        [Fact]
        public void DecisionItemIsHeldThenAcceptedOrRejected()
        {
            using (var session = new Session(Device))
            {
                // With no item held, a decision is refused.
                Assert.Equal("Invalid State", session.Complete(CompleteType.DecisionAccept));
                // A hopper-empty notice may come with the hold, so it is removed before comparing.
                Assert.Equal("[Hold]", session.Run(StartType.ScanDecisionItem).Notifications.Replace("[HopperEmpty]", ""));
                // The held item keeps the state Busy until a decision is made.
                Assert.Equal("Busy", session.Sci.GetState(session.User));
                Assert.Equal("Success", session.Complete(CompleteType.DecisionAccept));
                Assert.Contains("[Accepted]", session.Next().Notifications);

                session.Run(StartType.ScanDecisionItem);
                Assert.Equal("Success", session.Complete(CompleteType.DecisionReject));
                Assert.Contains("[Rejected]", session.Next().Notifications);
                Assert.Equal("Idle", session.Sci.GetState(session.User));

                // A new IRN on accept gathers each image again under its own name.
                var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
                session.Run(StartType.ScanDecisionItem, d => { d.ImageDataPath = folder; d.AuxImage.Enabled = true; d.AuxImage.Surfaces = "Front"; });
                // The IRN goes in as CompleteOperationDetail XML in the completion details.
                Assert.Equal("Success", session.Complete(CompleteType.DecisionAccept, SolveVik.SerializeObject(new CompleteOperationDetail { MetaData = new MetaDataDetail { Irn = "X1234" } })));
                var accepted = session.Next();
                Assert.EndsWith("X1234_Front.bin", accepted.ImageFront.Filename);
                Assert.EndsWith("X1234_AuxFront.bin", accepted.AuxImageFront.Filename);
            }
        }

        [Fact]
        public void BatchNeedsABatchLicence()
        {
            using (var session = new Session(Device))
            {
                // Without a batch licence, the run's response carries exception 0x2030 and the
                // device goes to Error. There, new starts are refused until ErrorAck.
                Assert.Equal("0x2030", Session.Numbers(session.Run(StartType.ScanBatchItems)));
                Assert.Equal("Error", session.Sci.GetState(session.User));
                Assert.Equal("Invalid State", session.Start(StartType.ScanSingleItem));
                Assert.Equal("Success", session.Complete(CompleteType.ErrorAck));
                Assert.Contains("[ErrorAck]", session.Next().Notifications);
                Assert.Equal("Idle", session.Sci.GetState(session.User));
            }
        }

        [Fact]
        public void ErrorAckAfterAFailedCleanRecoversTheTrack()
        {
            using (var session = new Session(Device))
            {
                // The clean below runs while a decision item from this scan is still held, and
                // answers exception 0x2092.
                session.Run(StartType.ScanDecisionItem);
                Assert.Equal("0x2092", Session.Numbers(session.Run(StartType.CleanCycle, d => d.CleanCycle.CycleType = "PaperPath")));
                Assert.Equal("Error", session.Sci.GetState(session.User));
                Assert.Equal("Success", session.Complete(CompleteType.ErrorAck));
                // After ErrorAck, the next response reports the scan state in upper case, "IDLE".
                Assert.Equal("IDLE", session.Next().Scanner.ScanState);
            }
        }

        [Fact]
        public void IdCardIsCountedApart()
        {
            using (var session = new Session(Device))
            {
                // The id card count is read before the scan, and the scan must add exactly one to
                // it.
                var cards = session.Scanner().MetaIdCardScanCount;
                var response = session.Run(StartType.ScanIdCard);
                Assert.Equal("", Session.Numbers(response));
                Assert.True(response.ImageFront.Width < 400);
                Assert.Equal(cards + 1, session.Scanner().MetaIdCardScanCount);
            }
        }

        [Fact]
        public void SwipeGivesTrackData()
        {
            using (var session = new Session(Device))
            {
                var response = session.Run(StartType.SwipeMsrCard);
                Assert.Equal("", Session.Numbers(response));
                // Track 1 data holds "^" field separators and track 2 holds "=", as in the usual
                // magnetic card track formats.
                Assert.Contains("^", response.Msr.Track1.Data);
                Assert.Contains("=", response.Msr.Track2.Data);
            }
        }

        [Fact]
        public void PrintThenWaitForIt()
        {
            using (var session = new Session(Device))
            {
                // Print data is sent as Base64 of the plain text.
                var text = Convert.ToBase64String(Encoding.ASCII.GetBytes("Total 10.00\n"));
                // Run returns the first response, "[Printing]". PrintWait then makes
                // "[PrintComplete]" the next response.
                Assert.Equal("[Printing]", session.Run(StartType.Print, d => d.Print.Base64Data = text).Notifications);
                Assert.Equal("Success", session.Complete(CompleteType.PrintWait));
                Assert.Equal("[PrintComplete]", session.Next().Notifications);
            }
        }

        [Fact]
        public void SignalButtonPress()
        {
            using (var session = new Session(Device))
            {
                var response = session.Run(StartType.PressSignalButton);
                Assert.Equal("[SignalButton]", response.Notifications);
                // Besides the notification, the response reports the button as SET.
                Assert.Equal("SET", response.Scanner.ButtonState);
            }
        }

        [Fact]
        public void DisplayIsRefusedByTheCapabilities()
        {
            using (var session = new Session(Device))
            {
                // Display is asked for although the device lacks it (CapDisplay is false). Two
                // exceptions come back, and Numbers joins them in the order the response lists
                // them.
                Assert.Equal("0x0190,0x2080", Session.Numbers(session.Run(StartType.Display, d => d.Display.Enabled = true)));
                Assert.Equal("Error", session.Sci.GetState(session.User));
            }
        }

        [Fact]
        public void EveryCleanCycleRunsAndUpdatesItsCounters()
        {
            using (var session = new Session(Device))
            {
                foreach (CleanCycleType type in Enum.GetValues(typeof(CleanCycleType)))
                {
                    // Each CleanCycleType value has its counters in the ScannerDetail property
                    // named "Clean" plus the type, for example CleanMainRoller, read here by
                    // reflection.
                    var counters = typeof(ScannerDetail).GetProperty("Clean" + type);
                    var before = (CleanCycleData)counters.GetValue(session.Scanner());
                    var clean = System.Diagnostics.Stopwatch.StartNew();
                    // This first clean keeps the baseline's update flags. CycleCount rises by one
                    // over both runs, so only the second run, which sets UpdateCycleCount, adds to
                    // it.
                    Assert.Equal("[CleanCycleComplete]", session.Run(StartType.CleanCycle, d => d.CleanCycle.CycleType = type.ToString()).Notifications);
                    // The rollers get a timed clean of 5 s.
                    Assert.Equal(type == CleanCycleType.MainRoller || type == CleanCycleType.FeedRoller, clean.ElapsedMilliseconds >= 5000);
                    Assert.Equal("[CleanCycleComplete]", session.Run(StartType.CleanCycle, d =>
                    {
                        // A new CleanCycleDetail replaces the baseline's and asks for the date,
                        // document and cycle counters to be updated.
                        d.CleanCycle = new CleanCycleDetail { CycleType = type.ToString(), UpdateDate = true, UpdateDocCount = true, UpdateCycleCount = true };
                    }).Notifications);
                    var after = (CleanCycleData)counters.GetValue(session.Scanner());
                    Assert.Equal(before.CycleCount + 1, after.CycleCount);
                    // The clean date is kept as the local day in yyyy/MM/dd form.
                    Assert.Equal(DateTime.Now.ToString("yyyy/MM/dd"), after.Date);
                }
            }
        }

        [Fact]
        public void MaintenanceRefusesLicencesAndRunsDiagnostics()
        {
            using (var session = new Session(Device))
            {
                var scanner = session.Scanner();
                // The request names this device's serial number, a licence code for OcrANumeric,
                // and a DevCaps diagnostic with the Read action.
                var maintenance = SolveVik.SerializeObject(new MaintenanceDetail
                {
                    ScannerSerialNumber = scanner.MetaSerialNumber,
                    Licenses = new[] { new LicenseDetail { Id = "OcrANumeric", Code = "1234ABCD" } },
                    Diagnostics = new[] { new DiagnosticDetail { Id = "DevCaps", Trace = "t", Action = "Read" } }
                });
                Assert.Equal("Success", session.Sci.StartOperation(session.User, StartType.Maintenance, maintenance));
                var response = session.Next();
                // The licence is refused with 0x0201 while the diagnostic still runs. Its
                // Base64Data lists capabilities with status numbers, where 3 is Available in
                // DevCapStatus.
                Assert.Equal("0x0201", Session.Numbers(response));
                Assert.Contains("Name=\"Micr\" Status=\"3\"", response.Diagnostics[0].Base64Data);
                // The refused licence leaves MetaLicenses as they were.
                Assert.Equal(scanner.MetaLicenses, session.Scanner().MetaLicenses);

                // With a serial number that is not the device's, the answer is 0x0200 instead.
                var otherScanner = maintenance.Replace(scanner.MetaSerialNumber, "0000000000000");
                Assert.Equal("Success", session.Sci.StartOperation(session.User, StartType.Maintenance, otherScanner));
                Assert.Equal("0x0200", Session.Numbers(session.Next()));
                Assert.Equal("Idle", session.Sci.GetState(session.User));
            }
        }

        [Fact]
        public void StopRejectsAHeldItemAndAbortEndsTheOperation()
        {
            using (var session = new Session(Device))
            {
                session.Run(StartType.ScanDecisionItem);
                // Stopping while an item is held rejects that item before the operation ends.
                Assert.Equal("Success", session.Complete(CompleteType.OperationStop));
                Assert.Contains("[Rejected]", session.Next().Notifications);
                Assert.Equal("Idle", session.Sci.GetState(session.User));

                session.Run(StartType.ScanDecisionItem);
                // Abort ends the held operation. No response is read here, and the state is Idle
                // at once.
                Assert.Equal("Success", session.Complete(CompleteType.OperationAbort));
                Assert.Equal("Idle", session.Sci.GetState(session.User));
            }
        }

        [Fact]
        public void ResponsesWaitOnlyWhenAsked()
        {
            using (var session = new Session(Device))
            {
                // With nothing started, a read that does not wait returns an empty string at once.
                Assert.Equal("", session.Sci.GetResponseXml(session.User, false));
                Assert.Equal("Success", session.Start(StartType.SwipeMsrCard));
                Assert.Equal("SwipeMsrCard", session.Next().StartType);

                // A client made while a call waits (a 5 s clean) leaves that call's lock alone.
                Assert.Equal("Success", session.Start(StartType.CleanCycle, d => d.CleanCycle.CycleType = "MainRoller"));
                // This read waits, since the 5 s MainRoller clean has not finished yet.
                var waiting = System.Threading.Tasks.Task.Run(() => session.Sci.GetResponseXml(session.User, true));
                System.Threading.Thread.Sleep(1000);
                // A new client is made while the read waits, and the waiting read must still
                // return the response XML.
                new CDralaBex();
                Assert.StartsWith("<?xml", waiting.Result);
            }
        }
    }
}
