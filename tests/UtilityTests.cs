/*
 * Drives SciUtility's MainForm through the Utility helper while the service runs, reading private
 * controls and fields by name and invoking handlers directly. Started opens the form and waits
 * until its tab control is enabled before a test touches it. Most tests assert that Boxes stayed
 * empty, which means no message box appeared. The last class sits outside the Service collection
 * and checks startup when no scanner can be found.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using QUARORO.Sci;
using QUARORO.Sci.Xml;
using Sci.Utility;
using Xunit;

namespace QUARORO.Tests
{
    /// <summary>
    /// SciUtility's jobs with the service and the simulator running.
    /// </summary>
    [Collection("Service")]
    public class UtilityTests
    {
        internal static Utility Started()
        {
            var utility = new Utility();
            Assert.True(utility.PumpUntil(() => utility.Get<TabControl>("tabUtil").Enabled));
            return utility;
        }

        [Fact]
        public void ClaimsAtStartAndShowsTheState()
        {
            using (var utility = Started())
            {
                Assert.Equal("Ready", utility.State);
                Assert.Empty(utility.Boxes);
                // A second claim on the same device is refused while the form is open, and
                // ResetAcknowledgesAndExitReleases checks the reverse after exit.
                Assert.Equal("Already Claimed", new CDralaBex().ClaimScanner("teller", ScannerType.CalnoDor));
            }
        }

        [Fact]
        public void StepsShowTrackOnlyOrAllAndNextCycles()
        {
            using (var utility = Started())
            {
                Assert.True(utility.Get<Label>("labelStep1").Visible);
                Assert.False(utility.Get<Label>("labelStep2").Visible);

                utility.Get<RadioButton>("radioButtonCleanAll").Checked = true;
                Assert.True(utility.Get<Label>("labelStep4").Visible);
                utility.Click("buttonStepNext_Click");
                Assert.Contains("wipe the image glass", utility.Get<TextBox>("textBoxStepDescription").Text, StringComparison.OrdinalIgnoreCase);
                // With four steps the index wraps: the first Next moves it from 0 to 1, and three
                // more presses take it to 2, 3 and back to 0.
                for (var step = 1; step < 4; step++) utility.Click("buttonStepNext_Click");
                Assert.Equal(0, utility.Get<int>("_cleaningIndex"));
            }
        }

        [Fact]
        public void RunStepRepeatsThePaperPathCleanUntilEndStep()
        {
            using (var utility = Started())
            {
                // Run step repeats the paper path clean, so the scan count read from the form's
                // own scanner must rise by at least two while the button reads End step.
                var items = utility.Scanner.MetaItemScanCount;
                utility.Click("buttonStepAction_Click");
                var action = utility.Get<Button>("buttonStepAction");
                Assert.Equal("End step", action.Text);
                Assert.True(utility.PumpUntil(() => utility.Scanner.MetaItemScanCount >= items + 2));

                // End step, pressed while the form waits for the scanner, ends the run for good.
                var end = new Timer { Interval = 300 };
                // The Forms timer ticks inside PumpUntil's DoEvents on the UI thread, so this
                // click reaches the handler while the run is still going. The timer stops itself
                // first, so it clicks only once.
                end.Tick += (s, e) => { end.Stop(); utility.Click("buttonStepAction_Click"); };
                end.Start();
                Assert.True(utility.PumpUntil(() => action.Text == "Run step" && utility.State == "Ready"));
                var ended = utility.Scanner.MetaItemScanCount;
                // A condition that is never met turns PumpUntil into a plain three-second pump,
                // long enough to see that no more items are scanned after the run ends.
                utility.PumpUntil(() => false, 3);
                Assert.Equal(ended, utility.Scanner.MetaItemScanCount);
                Assert.Equal("Run step", action.Text);
                Assert.True(utility.Get<Button>("buttonStepRecord").Enabled);
                Assert.Empty(utility.Boxes);
            }
        }

        [Fact]
        public void StepsComeFromScannerCareXmlInTheCurrentFolder()
        {
            var home = Environment.CurrentDirectory;
            // A new, empty temporary folder becomes the current directory, so no ScannerCare.xml
            // is found there. The current directory is process-wide, so finally restores it even
            // if an assert fails.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                // Without the file the cleaning page is left out.
                using (var utility = Started())
                {
                    Assert.DoesNotContain(utility.Get<TabPage>("_cleanTab"), utility.Get<TabControl>("tabUtil").TabPages.Cast<TabPage>());
                    // The one expected message box is answered with Cancel, because this Utility
                    // was given no answers.
                    Assert.Single(utility.Boxes);
                }
                // An action step that runs once gives the step's controls back when it completes.
                File.WriteAllText("ScannerCare.xml", SolveVik.SerializeObject(new CleanSteps
                {
                    Steps = new[] { new CleanStep { Id = "MainRoller", Title = "Clean the rollers", Action = true, Directions = new[] { "Press Run step." } } }
                }));
                // This start finds the file just written, so the cleaning page holds that single
                // action step, and the button returns to Run step once the step has run.
                using (var utility = Started())
                {
                    utility.Click("buttonStepAction_Click");
                    var action = utility.Get<Button>("buttonStepAction");
                    Assert.True(utility.PumpUntil(() => action.Text == "Run step"));
                    Assert.True(utility.Get<Button>("buttonStepRecord").Enabled);
                    Assert.Empty(utility.Boxes);
                }
            }
            finally
            {
                Environment.CurrentDirectory = home;
            }
        }

        [Fact]
        public void MarkedStepShowsItsCountersInTheSummary()
        {
            using (var utility = Started())
            {
                utility.Get<RadioButton>("radioButtonCleanAll").Checked = true;
                utility.Click("buttonStepNext_Click");
                utility.Click("buttonStepRecord_Click");
                // Recording the step reached by one Next marks the second step's tick label.
                Assert.Equal("√", utility.Get<Label>("labelTick2").Text);

                utility.Click("tabControl1_Selected");
                var grid = utility.Get<DataGridView>("dataGridViewSteps");
                Assert.Equal(4, grid.Rows.Count);
                // Row 1 is the step just recorded, so its second cell must hold today's date in
                // yyyy/MM/dd form.
                Assert.Equal(DateTime.Now.ToString("yyyy/MM/dd"), grid.Rows[1].Cells[1].Value);
                Assert.Empty(utility.Boxes);
            }
        }

        [Fact]
        public void BrowsedLicenceIsRefusedAndTheLicencesStayAsShown()
        {
            using (var utility = Started())
            {
                utility.Click("ButtonShowLicence_Click");
                var shown = utility.Get<TextBox>("textBoxLicenseDisplay").Text;
                Assert.Equal(utility.Scanner.MetaLicenses, shown);

                // Utility's timer fills the file dialog opened by Browse with this path and
                // confirms it, so the file must exist before the click.
                utility.FileToOpen = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllText(utility.FileToOpen, SolveVik.SerializeObject(new MaintenanceDetail
                {
                    ScannerSerialNumber = utility.Scanner.MetaSerialNumber,
                    Licenses = new[] { new LicenseDetail { Id = "OcrANumeric", Code = "1234ABCD" } }
                }));
                utility.Click("ButtonBrowseXml_Click");
                Assert.Equal(utility.FileToOpen, utility.Get<TextBox>("textBoxLicenseFile").Text);
                Assert.Contains("<MaintenanceDetail", utility.Get<TextBox>("textBoxLicenseXml").Text);
                utility.Click("ButtonUpdateLicense_Click");
                // The form reports the same 0x0201 that Tp2Tests gets for this licence from a
                // direct call, and the shown licences stay unchanged.
                Assert.Equal("0x0201", Session.Numbers(utility.Get<ResponseData>("_responseData")));
                utility.Click("ButtonShowLicence_Click");
                Assert.Equal(shown, utility.Get<TextBox>("textBoxLicenseDisplay").Text);
                Assert.Equal("Ready", utility.State);
            }
        }

        [Fact]
        public void ResetAcknowledgesAndExitReleases()
        {
            using (var utility = Started())
            {
                utility.Click("ToolStripReset_Click");
                Assert.Equal("[ErrorAck]", utility.Get<ResponseData>("_responseData").Notifications);
                Assert.Equal("Ready", utility.State);
                utility.Click("ToolStripExit_Click");
                Assert.True(utility.Form.IsDisposed);
            }
            // After exit a fresh claim on the same device succeeds, which shows the form gave up
            // its claim. Releasing it at once keeps the device free for later tests.
            var other = new CDralaBex();
            Assert.Equal("Success", other.ClaimScanner("teller", ScannerType.CalnoDor));
            other.ReleaseScanner("teller");
        }
    }
}

namespace QUARORO.Tests
{
    /// <summary>
    /// SciUtility with no service running.
    /// </summary>
    public class UtilityWithoutServiceTests
    {
        [Fact]
        public void NoScannerAsksRetryOrCancelAndCancelCloses()
        {
            // Nothing listens at this network scanner address either.
            Environment.SetEnvironmentVariable("QUARORO_NETWORK_SCANNER", "127.0.0.1:8449");
            // The first box is answered Retry, so the form tries again. The second box gets
            // Cancel, and the form must then close within 60 seconds.
            using (var utility = new Utility(DialogResult.Retry, DialogResult.Cancel))
            {
                Assert.True(utility.PumpUntil(() => utility.Form.IsDisposed, 60));
                Assert.Equal(2, utility.Boxes.Count);
                Assert.All(utility.Boxes, text => Assert.StartsWith("Failed to find a scanner.", text));
                // An extra second of pumping confirms that no third box appears after the form
                // closes.
                utility.PumpUntil(() => false, 1);
                Assert.Equal(2, utility.Boxes.Count);
            }
        }
    }
}
