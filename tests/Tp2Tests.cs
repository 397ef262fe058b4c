/*
 * Runs scanner operations against a Session opened on the SolteTec device, each test disposing its
 * session at the end of a using block. Most tests start an operation with Run, answer a held item
 * or an error with Complete, then read the response with Next and check its notifications and
 * codes. The Service collection keeps these tests from running in parallel with the other tests in
 * that collection.
 */
using System;
using System.Text;
using QUARORO.Sci;
using QUARORO.Sci.Xml;
using Xunit;

namespace QUARORO.Tests
{
    /// <summary>
    /// The TP-2's jobs through CDralaBex, the NorriTra service, SolteTec and the device stand-in.
    /// </summary>
    [Collection("Service")]
    public class Tp2Tests
    {
        const ScannerType Device = ScannerType.SolteTec;

        [Fact]
        public void AnyScannerFallsThroughToTheTp2WhenTheSimulatorIsHeld()
        {
            // The outer session must be opened first, so that CalnoDor is already held when the
            // AnyScanner session asks for a device and is expected to get SolteTec in the Idle
            // state.
            using (new Session(ScannerType.CalnoDor))
            using (var session = new Session(ScannerType.AnyScanner))
            {
                Assert.Equal("SolteTec", session.Scanner().Id);
                Assert.Equal("Idle", session.Sci.GetState(session.User));
            }
        }

        [Fact]
        public void ScannerXmlListsTheDevice()
        {
            using (var session = new Session(Device))
            {
                var scanner = session.Scanner();
                Assert.Equal("SolteTec", scanner.Id);
                Assert.Equal("E13b", scanner.CapMicr.Detail);
                Assert.False(scanner.CapPrinter.Available);
                // GetVersionByName looks up the driver file in the scanner's version list.
                Assert.Equal("1.0.3.0", SolveVik.GetVersionByName("QUAROROScannerTp2.dll", scanner.Versions));
            }
        }

        [Fact]
        public void ScanSingleItemGivesCodelineAndBothImages()
        {
            using (var session = new Session(Device))
            {
                var response = session.Run(StartType.ScanSingleItem);
                Assert.Equal("", Session.Numbers(response));
                Assert.False(string.IsNullOrEmpty(response.Micr.MicrLine));
                // The codeline must hold no '?' characters, and the front and back images must not
                // be the same data.
                Assert.DoesNotContain("?", response.Micr.MicrLine);
                Assert.NotEqual(response.ImageFront.Base64Data, response.ImageBack.Base64Data);
                // A second scan on the same session asks for Bmp images, and the decoded front
                // image must start with the ASCII bytes "BM", the BMP file signature.
                var bmp = session.Run(StartType.ScanSingleItem, d => d.Image.Format = "Bmp");
                Assert.Equal("BM", Encoding.ASCII.GetString(Convert.FromBase64String(bmp.ImageFront.Base64Data), 0, 2));
            }
        }

        [Fact]
        public void DecisionItemIsAcceptedOrRejected()
        {
            using (var session = new Session(Device))
            {
                // A decision item is held until Complete answers it, and the outcome arrives only
                // in the response read by Next. The second item shows that the same session takes
                // a new item once the first is decided.
                Assert.Equal("[Hold]", session.Run(StartType.ScanDecisionItem).Notifications);
                Assert.Equal("Success", session.Complete(CompleteType.DecisionAccept));
                Assert.Equal("[Accepted]", session.Next().Notifications);
                session.Run(StartType.ScanDecisionItem);
                Assert.Equal("Success", session.Complete(CompleteType.DecisionReject));
                Assert.Equal("[Rejected]", session.Next().Notifications);
            }
        }

        [Fact]
        public void SwipeGivesTrackData()
        {
            using (var session = new Session(Device))
            {
                var response = session.Run(StartType.SwipeMsrCard);
                Assert.Equal("", Session.Numbers(response));
                // Track 2 uses '=' as its field separator, so its presence shows that track data
                // was read.
                Assert.Contains("=", response.Msr.Track2.Data);
            }
        }

        [Fact]
        public void PaperPathAndFeedRollerCleansUpdateTheirCounters()
        {
            using (var session = new Session(Device))
            {
                foreach (var type in new[] { CleanCycleType.PaperPath, CleanCycleType.FeedRoller })
                {
                    // The counters are found by name, so PaperPath reads CleanPaperPath and
                    // FeedRoller reads CleanFeedRoller. A missing property would leave counters
                    // null and make the next line throw.
                    var counters = typeof(ScannerDetail).GetProperty("Clean" + type);
                    var before = (CleanCycleData)counters.GetValue(session.Scanner());
                    Assert.Equal("[CleanCycleComplete]", session.Run(StartType.CleanCycle, d => d.CleanCycle.CycleType = type.ToString()).Notifications);
                    session.Run(StartType.CleanCycle, d =>
                    {
                        d.CleanCycle = new CleanCycleDetail { CycleType = type.ToString(), UpdateDate = true, UpdateCycleCount = true };
                    });
                    // Two runs happen between the readings, but only one may count: a count of 5
                    // before must read 6 after. The first run, which has no update flags, must
                    // therefore leave the counter unchanged.
                    Assert.Equal(before.CycleCount + 1, ((CleanCycleData)counters.GetValue(session.Scanner())).CycleCount);
                }
            }
        }

        [Fact]
        public void LicenceIsRefused()
        {
            using (var session = new Session(Device))
            {
                var scanner = session.Scanner();
                // StartOperation is called directly with a serialized MaintenanceDetail that
                // carries the scanner's own serial number. Starting succeeds, and the refusal
                // shows up only in the next response.
                Assert.Equal("Success", session.Sci.StartOperation(session.User, StartType.Maintenance, SolveVik.SerializeObject(new MaintenanceDetail
                {
                    ScannerSerialNumber = scanner.MetaSerialNumber,
                    Licenses = new[] { new LicenseDetail { Id = "OcrANumeric", Code = "1234ABCD" } }
                })));
                var response = session.Next();
                // The refused licence is reported as 0x0201 at Warning level, and the licences
                // read afterwards must match those read before.
                Assert.Equal("0x0201", Session.Numbers(response));
                Assert.Equal("[Warning]", response.Exception[0].Level);
                Assert.Equal(scanner.MetaLicenses, session.Scanner().MetaLicenses);
            }
        }

        [Fact]
        public void CapabilitiesRefuseWhatTheDeviceLacks()
        {
            using (var session = new Session(Device))
            {
                // Each operation is paired with the codes its refusal must report, and Display
                // expects two.
                var refused = new[]
                {
                    Tuple.Create(StartType.ScanBatchItems, "0x2030"),
                    Tuple.Create(StartType.ScanIdCard, "0x2040"),
                    Tuple.Create(StartType.Print, "0x2060"),
                    Tuple.Create(StartType.PressSignalButton, "0x2070"),
                    Tuple.Create(StartType.Display, "0x0190,0x2080")
                };
                foreach (var operation in refused)
                {
                    // The display is enabled only for the Display operation and disabled for the
                    // rest.
                    Assert.Equal(operation.Item2, Session.Numbers(session.Run(operation.Item1, d => d.Display.Enabled = operation.Item1 == StartType.Display)));
                    // ErrorAck clears each refusal, and its notification must arrive before the
                    // loop moves on.
                    Assert.Equal("Success", session.Complete(CompleteType.ErrorAck));
                    Assert.Equal("[ErrorAck]", session.Next().Notifications);
                }
            }
        }

        [Fact]
        public void StopRejectsAHeldItemAndAbortEndsTheOperation()
        {
            using (var session = new Session(Device))
            {
                session.Run(StartType.ScanDecisionItem);
                // OperationStop rejects a held item and still yields a response. OperationAbort
                // leaves the session Idle with no response XML to read.
                Assert.Equal("Success", session.Complete(CompleteType.OperationStop));
                Assert.Equal("[Rejected]", session.Next().Notifications);
                session.Run(StartType.ScanDecisionItem);
                Assert.Equal("Success", session.Complete(CompleteType.OperationAbort));
                Assert.Equal("Idle", session.Sci.GetState(session.User));
                Assert.Equal("", session.Sci.GetResponseXml(session.User, false));
            }
        }
    }
}
