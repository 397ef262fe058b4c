/*
 * Tests the service's pause, continue and stop, using signals to mono-service through the class's
 * ServiceFixture. While the service is paused, a started swipe gives no response until USR2
 * continues it. After a stop while paused, the utility refuses a cleaning step with a single
 * message box, and a new claim answers "No Service".
 */
using System.Threading;
using System.Windows.Forms;
using QUARORO.Sci;
using Xunit;

namespace QUARORO.Tests
{
    /// <summary>
    /// The service's pause, continue and stop (Suspend, Resume, Shutdown on its devices).
    /// </summary>
    public class ServiceLifecycleTests : IClassFixture<ServiceFixture>
    {
        readonly ServiceFixture _service;

        public ServiceLifecycleTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void PausedServiceHoldsOperationsUntilContinuedAndStops()
        {
            using (var session = new Session(ScannerType.CalnoDor))
            {
                Assert.True(_service.Pause());
                Assert.Equal("Success", session.Start(StartType.SwipeMsrCard));
                // Two seconds, then two reads that do not wait, show that no response arrives
                // while the service is paused.
                Thread.Sleep(2000);
                Assert.DoesNotContain("SwipeMsrCard", session.Sci.GetResponseXml(session.User, false) + session.Sci.GetResponseXml(session.User, false));

                _service.Signal("USR2");
                Assert.Equal("SwipeMsrCard", session.Next().StartType);
            }

            // Stopped while paused, with the utility open: a step then marked complete is refused
            // with a message.
            using (var utility = UtilityTests.Started())
            {
                Assert.True(_service.Pause());
                // TERM stops the service while it is paused, so the fixture finds the process
                // already exited when it is disposed.
                _service.Signal("TERM");
                Assert.True(_service.WaitForExit());

                utility.Get<RadioButton>("radioButtonCleanAll").Checked = true;
                utility.Click("buttonStepNext_Click");
                utility.Click("buttonStepRecord_Click");
                Assert.Single(utility.Boxes);
            }
            // The service is gone, so the claim cannot connect.
            Assert.Equal("No Service", new CDralaBex().ClaimScanner("teller", ScannerType.CalnoDor));
        }
    }
}
