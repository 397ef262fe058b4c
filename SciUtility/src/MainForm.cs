/*
 * Windows Forms front end that claims a scanner through SciScanner and offers two tabs: a guided
 * cleaning sequence and a license request page. A start-up timer claims the scanner, reads its
 * ScannerXml into _scannerDetail, and builds the list of cleaning steps from ScannerCare.xml,
 * keeping only the steps the scanner supports. The operator picks a step, may run it, and then
 * marks it complete. A run is polled by timerResponse; marking a step complete sends a blocking
 * update request and then re-reads the stored counters. The fields _cleaningIndex,
 * _cleaningIndexMax, _cleanCycleType, _stop, _docDetect and _runMulti carry state between the
 * click handlers and the response timer, so they must stay in step with each other.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.IO;

using QUARORO.Sci;
using QUARORO.Sci.Xml;
using System.Threading;

namespace Sci.Utility
{
    public partial class MainForm : Form
    {
        private const string DateFormat = "yyyy/MM/dd";

        /// <summary>
        /// Created in the constructor and used for every scanner call; MainForm_FormClosing
        /// releases its claim.
        /// </summary>
        private SciScanner _sciScanner = null;

        /// <summary>
        /// The last parsed response. LoadResponse, WaitResponse and HandleResponseExceptions each
        /// overwrite it, and IsResponseErrorOrTimeout reads it.
        /// </summary>
        private QUARORO.Sci.Xml.ResponseData _responseData = null;
        /// <summary>
        /// Parsed from ScannerXml in InitializeScanner and again in RefreshCleaningSteps.
        /// GetStepAvailable, GetCleanCycleData and DisplayCleaningSummary read it, so it must be
        /// set before LoadCleaning runs.
        /// </summary>
        private ScannerDetail _scannerDetail = null;
        /// <summary>
        /// Holds only the steps this scanner supports, in file order. It stays null when
        /// LoadCleaning fails before it is assigned, and the cleaning page is then removed.
        /// </summary>
        private CleanSteps _cleaningSteps = null;
        private TabPage _cleanTab = null;
        /// <summary>
        /// Number of step labels shown. It is 1 for the cleaning-card-only choice and the full step
        /// count for the full cycle. buttonStepNext wraps _cleaningIndex back to 0 when it reaches
        /// this value.
        /// </summary>
        private int _cleaningIndexMax = 2;
        private int _cleaningIndex = 0;
        /// <summary>
        /// Set by the End step click and cleared only after a new start is accepted.
        /// timerResponse_Tick and ThrowIfStopped read it to abandon a run without reporting an
        /// error.
        /// </summary>
        private bool _stop = false;
        /// <summary>
        /// When true, timerResponse_Tick reads an extra doc-detect response before the completion
        /// response.
        /// </summary>
        private bool _docDetect = false;
        /// <summary>
        /// When true, timerResponse_Tick starts the same cycle again after each completion.
        /// </summary>
        private bool _runMulti = false;
        /// <summary>
        /// Set from the selected step's Id by DisplayCleaningStep. Both the run path and the record
        /// path send this type.
        /// </summary>
        private CleanCycleType _cleanCycleType = CleanCycleType.PaperPath;

        public MainForm()
        {
            InitializeComponent();

            // Makes the selection colours match the normal cell colours, so a selected summary row
            // looks the same as the others.
            dataGridViewSteps.DefaultCellStyle.SelectionBackColor = dataGridViewSteps.DefaultCellStyle.BackColor;
            dataGridViewSteps.DefaultCellStyle.SelectionForeColor = dataGridViewSteps.DefaultCellStyle.ForeColor;

            dataGridViewSteps.Columns[0].Width = 200;
            // The first column gets a fixed 200 pixels and the other five share the remaining
            // width equally. With the designer width of 744, each gets (744 - 200) / 5 = 108
            // pixels, with the remainder dropped.
            int width = (dataGridViewSteps.Width - 200) / 5;
            for (int ii = 1; ii < dataGridViewSteps.Columns.Count; ii++)
            {
                dataGridViewSteps.Columns[ii].Width = width;
            }

            // Each tick label is lined up with its step label, so a "√" appears on the same row as
            // the step it marks.
            labelTick1.Top = labelStep1.Top;
            labelTick2.Top = labelStep2.Top;
            labelTick3.Top = labelStep3.Top;
            labelTick4.Top = labelStep4.Top;
            labelTick5.Top = labelStep5.Top;
            labelTick6.Top = labelStep6.Top;

            linkLabel1.Left = textBoxStepDescription.Left;
            // Places the link directly below the instruction text box.
            linkLabel1.Top = textBoxStepDescription.Top + textBoxStepDescription.Height;
            // Raised over the white frame behind them (textBoxStepDescriptionW) once their windows
            // exist; under Mono they are drawn behind it otherwise.
            Shown += (s, e) => { textBoxStepDescription.BringToFront(); linkLabel1.BringToFront(); };

            _cleanTab = tabPageCleaning;
            // Only the instance is created here. Claiming the scanner is left to TimerStart_Tick,
            // so the form can appear before any scanner work starts.
            _sciScanner = new SciScanner("SciUtility");

            // Starts the one-shot initialisation in TimerStart_Tick once the message loop is
            // running.
            timerStart.Enabled = true;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close, including the Cancel path during start-up.
            _sciScanner.ReleaseScanner();
        }

        private void TimerStart_Tick(object sender, EventArgs e)
        {
            // Turned off first so the timer cannot tick again while the claim and any message
            // boxes are still pending. Only the retry path turns it back on.
            timerStart.Enabled = false;

            Cursor = Cursors.WaitCursor;

            // Lets the wait cursor and the form paint before the claim call runs.
            Application.DoEvents();

            try
            {
                // initialize scanner
                bool success = InitializeScanner(ScannerType.AnyScanner);

                if (!success)
                {
                    // failed
                    string message = "Failed to find a scanner. \n\r" +
                                     "Please ensure cables are connected and the NorriTra is running.";
                    // Retry re-arms the timer so the whole claim runs again on its next tick.
                    // Cancel closes the form; the finally block still restores the cursor.
                    DialogResult result = MessageBox.Show(message, Text, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                    if (result == DialogResult.Cancel)
                    {
                        // cancel unit test
                        Close();
                        return;
                    }
                    timerStart.Enabled = true;

                    ShowState("Off Line");
                }
                else
                {
                    // This scanner type gets no cleaning page at all; only the Licensing tab
                    // remains.
                    if (_scannerDetail.MetaScannerType.Equals("EC9600"))
                    {
                        // currently, EC9600 cannot run the cleaning steps
                        tabUtil.TabPages.Remove(_cleanTab);
                    }
                    else
                    {
                        // These values match the designer default, where the cleaning-card-only
                        // radio button is checked, so only step 1 is shown.
                        _cleaningIndex = 0;
                        _cleaningIndexMax = 1;

                        // Load all supported steps
                        LoadCleaning();

                        if (_cleaningSteps == null)
                        {
                            // Without its steps (ScannerCare.xml not read) the page is removed as
                            // for EC9600.
                            tabUtil.TabPages.Remove(_cleanTab);
                        }
                        else
                        {
                            // Display track steps
                            DisplayCleaningSteps();
                        }
                    }

                    // tabUtil is disabled in the designer and is enabled only after a successful
                    // claim. The reset button follows the same rule.
                    tabUtil.Enabled = true;
                    toolStripReset.Enabled = true;
                }

                // Shows the scanner's own state after either path; on the retry path this replaces
                // the "Off Line" text just set.
                ShowState();
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        /// <summary>
        /// The order matters: claim first, then discard leftover responses, and only then read
        /// ScannerXml into _scannerDetail. A failed claim returns false and leaves _scannerDetail
        /// as it was.
        /// </summary>
        private bool InitializeScanner(QUARORO.Sci.ScannerType scannertype)
        {
            // CLAIM SCANNER
            bool success = _sciScanner.ClaimScanner(scannertype);

            if (!success)
            {
                return false;
            }

            // READ RESPONSES {... from possible previous use...}
            DrainMessageQueue();

            // SCANNER DETAILS
            string scanner = _sciScanner.ScannerXml;
            _scannerDetail = (ScannerDetail)SolveVik.DeserializeObject(scanner, typeof(ScannerDetail));

            return true;
        }

        /// <summary>
        /// Reads with GetResponse(false) and discards each response until it gets null or empty.
        /// The question box only decides whether to ask again for the next response. Answering Yes
        /// stops the asking, but the draining goes on either way.
        /// </summary>
        private void DrainMessageQueue()
        {
            string result = string.Empty;

            bool first = true;
            while (true)
            {
                result = _sciScanner.GetResponse(false);

                if (string.IsNullOrEmpty(result))
                {
                    break;
                }

                if (first)
                {
                    // clear output
                    DialogResult answer = MessageBox.Show(this, "Remove all messages?", "Messages detected in Queue", MessageBoxButtons.YesNo);
                    // stop asking for answer
                    first = (answer == DialogResult.No);
                }
            }
        }

        #region ScannerCare

        /// <summary>
        /// Works in two passes over the file's steps. The first pass marks each step Available and
        /// counts the available ones. The second copies only those into an array of exactly that
        /// size. For example, six file steps with the MSR and printer capabilities absent give
        /// countMax 4, and indices 0 to 3 keep the file order. Any failure, such as an Id that is
        /// not a CleanCycleType name, is shown in a message box.
        /// </summary>
        private void LoadCleaning()
        {
            try
            {
                // read the cleaning xml contents of xml and convert
                string xmlCleaning = File.ReadAllText(Environment.CurrentDirectory + @"\ScannerCare.xml");
                int countMax = 0;

                // The step Ids are parsed as CleanCycleType names, so each Id in the file must
                // match a member name exactly.
                CleanSteps filesteps = (CleanSteps)SolveVik.DeserializeObject(xmlCleaning, typeof(CleanSteps));

                // determine how many steps are supported
                for (int ii = 0; ii < filesteps.Steps.Length; ii++)
                {
                    CleanCycleType cleancycletype = (CleanCycleType)Enum.Parse(typeof(CleanCycleType), filesteps.Steps[ii].Id);
                    filesteps.Steps[ii].Available = GetStepAvailable(cleancycletype);
                    if (filesteps.Steps[ii].Available)
                    {
                        countMax++;
                    }
                }
                // create the list of supported steps
                _cleaningSteps = new CleanSteps();
                _cleaningSteps.Steps = new CleanStep[countMax];

                int count = 0;
                for (int ii = 0; ii < filesteps.Steps.Length; ii++)
                {
                    if (filesteps.Steps[ii].Available)
                    {
                        _cleaningSteps.Steps[count] = new CleanStep();
                        _cleaningSteps.Steps[count].Action = filesteps.Steps[ii].Action;
                        _cleaningSteps.Steps[count].Available = filesteps.Steps[ii].Available;
                        _cleaningSteps.Steps[count].Complete = filesteps.Steps[ii].Complete;
                        _cleaningSteps.Steps[count].Id = filesteps.Steps[ii].Id;
                        _cleaningSteps.Steps[count].Title = filesteps.Steps[ii].Title;
                        // The directions are copied element by element into a new array owned by
                        // the supported-step list.
                        _cleaningSteps.Steps[count].Directions = new string[filesteps.Steps[ii].Directions.Length];
                        for (int jj = 0; jj < filesteps.Steps[ii].Directions.Length; jj++)
                        {
                            _cleaningSteps.Steps[count].Directions[jj] = filesteps.Steps[ii].Directions[jj];
                        }
                        // get cleaning specifics
                        CleanCycleType cleancycletype = (CleanCycleType)Enum.Parse(typeof(CleanCycleType), _cleaningSteps.Steps[count].Id);
                        // GetStepAvailable and GetCleanCycleData list the same six types, so any
                        // step that got this far has cycle data and the value here is not null.
                        CleanCycleData cleancycledata = GetCleanCycleData(cleancycletype);
                        _cleaningSteps.Steps[count].LastCycleCount = cleancycledata.CycleCount;
                        _cleaningSteps.Steps[count].LastDate = cleancycledata.Date;
                        _cleaningSteps.Steps[count].LastDocCount = cleancycledata.DocCount;
                        // A step that has an action cannot be marked complete until it has been
                        // run. timerResponse_Tick sets CanSave to true once a run completes.
                        _cleaningSteps.Steps[count].CanSave = !filesteps.Steps[ii].Action;
                        count++;
                    }
                }
                // set up labels
                for (int ii = 0; ii < _cleaningSteps.Steps.Length; ii++)
                {
                    // There are labels for six steps only. Past index 5 GetLabelStep returns null
                    // and the label setup is skipped for that step.
                    Label labelStep = GetLabelStep(ii);
                    Label labelTick = GetLabelTick(ii);
                    if (labelStep != null)
                    {
                        labelStep.Text = "Step " + (ii + 1).ToString() + ": " + _cleaningSteps.Steps[ii].Title;
                        labelTick.ForeColor = Color.Green;
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

        /// <summary>
        /// Called after a step is recorded. It re-reads ScannerXml because the recording changes
        /// the stored cycle count, date and document count, and then copies the fresh values into
        /// each step.
        /// </summary>
        private void RefreshCleaningSteps()
        {
            // SCANNER DETAILS
            string scanner = _sciScanner.ScannerXml;
            _scannerDetail = (ScannerDetail)SolveVik.DeserializeObject(scanner, typeof(ScannerDetail));

            for (int ii = 0; ii < _cleaningSteps.Steps.Length; ii++)
            {
                // refresh the numbers in the array
                CleanCycleType cleancycletype = (CleanCycleType)Enum.Parse(typeof(CleanCycleType), _cleaningSteps.Steps[ii].Id);
                CleanCycleData cleancycledata = GetCleanCycleData(cleancycletype);
                _cleaningSteps.Steps[ii].LastCycleCount = cleancycledata.CycleCount;
                _cleaningSteps.Steps[ii].LastDate = cleancycledata.Date;
                _cleaningSteps.Steps[ii].LastDocCount = cleancycledata.DocCount;
            }
        }

        /// <summary>
        /// The stored cycle data of each step type the form can offer (see GetStepAvailable).
        /// </summary>
        private CleanCycleData GetCleanCycleData(CleanCycleType cleancycletype)
        {
            switch (cleancycletype)
            {
                case CleanCycleType.PaperPath: return _scannerDetail.CleanPaperPath;
                case CleanCycleType.General: return _scannerDetail.CleanGeneral;
                case CleanCycleType.Msr: return _scannerDetail.CleanMsr;
                case CleanCycleType.Printer: return _scannerDetail.CleanPrinter;
                case CleanCycleType.MainRoller: return _scannerDetail.CleanMainRoller;
                case CleanCycleType.FeedRoller: return _scannerDetail.CleanFeedRoller;
                default: return null;
            }
        }

        /// <summary>
        /// PaperPath, MainRoller and General are always offered, the rest depend on the scanner's
        /// capabilities, and unlisted types are never offered.
        /// </summary>
        private bool GetStepAvailable(CleanCycleType cleancycletype)
        {
            switch (cleancycletype)
            {
                case CleanCycleType.PaperPath: return true; // always
                case CleanCycleType.FeedRoller: return _scannerDetail.CapFeeder.Available;
                case CleanCycleType.MainRoller: return true; // always
                case CleanCycleType.General: return true; // always
                case CleanCycleType.Msr: return _scannerDetail.CapMsr.Available;
                case CleanCycleType.Printer: return _scannerDetail.CapPrinter.Available;
                default: return false;
            }
        }

        private Label GetLabelStep(int index)
        {
            switch (index)
            {
                case 0: return labelStep1;
                case 1: return labelStep2;
                case 2: return labelStep3;
                case 3: return labelStep4;
                case 4: return labelStep5;
                case 5: return labelStep6;
                default: return null;
            }
        }

        private Label GetLabelTick(int index)
        {
            switch (index)
            {
                case 0: return labelTick1;
                case 1: return labelTick2;
                case 2: return labelTick3;
                case 3: return labelTick4;
                case 4: return labelTick5;
                case 5: return labelTick6;
                default: return null;
            }
        }
        #endregion

        #region Exit
        /// <summary>
        /// Sends an error acknowledgement to the scanner through RESET.
        /// </summary>
        private void ToolStripReset_Click(object sender, EventArgs e)
        {
            RESET();
        }

        private void ToolStripExit_Click(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region Licensing
        private void ButtonShowLicence_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            buttonUpdateLicense.Enabled = false;
            buttonShowLicence.Enabled = false;
            toolStripReset.Enabled = false;

            try
            {
                ScannerDetail scannerDetail = null;

                // Parses a fresh copy of ScannerXml instead of reading the cached _scannerDetail,
                // so the licenses shown are the current ones.
                scannerDetail = (ScannerDetail)SolveVik.DeserializeObject(_sciScanner.ScannerXml, typeof(ScannerDetail));
                textBoxLicenseDisplay.Text = scannerDetail.MetaLicenses;
            }
            finally
            {
                buttonUpdateLicense.Enabled = true;
                buttonShowLicence.Enabled = true;
                toolStripReset.Enabled = true;

                Cursor = Cursors.Default;
            }
        }

        private void ButtonUpdateLicense_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;

            buttonUpdateLicense.Enabled = false;
            buttonShowLicence.Enabled = false;
            toolStripReset.Enabled = false;

            // Perform Request
            ClearState();

            // clear
            textBoxLicenseDisplay.Text = string.Empty;

            string result = string.Empty;
            // The text in the XML box, whether loaded from a file or typed, is sent unchanged as
            // the maintenance request.
            string request = textBoxLicenseXml.Text;
            try
            {
                result = _sciScanner.StartOperation(StartType.Maintenance, request);

                // Any result other than exactly "Success" is thrown. The catch below then shows it
                // together with the result text.
                if (!result.Equals("Success"))
                {
                    throw new Exception("StartOperation - " + StartType.Maintenance.ToString() + " failed. " + result);
                }

                ShowState("Busy");

                // LoadResponse throws for an empty response or one without a ResponseData element.
                // IsResponseErrorOrTimeout shows a box for errors or timeouts.
                result = _sciScanner.GetResponse(true);
                LoadResponse(result);
                IsResponseErrorOrTimeout();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message + Environment.NewLine + result, "Licensing");
            }
            finally
            {
                buttonUpdateLicense.Enabled = true;
                buttonShowLicence.Enabled = true;
                toolStripReset.Enabled = true;

                ShowState();

                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// If the dialog is cancelled it returns an empty string. That clears the path box, but
        /// File.Exists fails, so the XML text already loaded is kept. Read errors are ignored.
        /// </summary>
        private void ButtonBrowseXml_Click(object sender, EventArgs e)
        {
            try
            {
                // show select file dialog
                textBoxLicenseFile.Text = BrowseXmlFile(textBoxLicenseFile.Text);

                if (File.Exists(textBoxLicenseFile.Text))
                {
                    // read xml file
                    textBoxLicenseXml.Text = File.ReadAllText(textBoxLicenseFile.Text);
                }
            }
            catch { }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Disables the tabs and the reset button, sends CompleteOperation(ErrorAck), and reads and
        /// checks the response. Errors are shown with the raw result text. The controls come back
        /// in every case.
        /// </summary>
        private void RESET()
        {
            Cursor = Cursors.WaitCursor;

            tabUtil.Enabled = false;
            toolStripReset.Enabled = false;

            string result = string.Empty;

            // RESET OPERATION
            ClearState();
            try
            {
                result = _sciScanner.CompleteOperation(CompleteType.ErrorAck);
                ShowState();

                // show complete response
                result = _sciScanner.GetResponse(true);
                LoadResponse(result);
                IsResponseErrorOrTimeout();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message + Environment.NewLine + result, "Reset");
            }
            finally
            {
                tabUtil.Enabled = true;
                toolStripReset.Enabled = true;
                ShowState();
                Cursor = Cursors.Default;
            }
        }

        private void LoadResponse(string response)
        {
            // Cleared first, so a rejected response leaves it null instead of holding the previous
            // one.
            _responseData = null;

            if (string.IsNullOrEmpty(response))
            {
                throw new Exception("response - IsNullOrEmpty");
            }

            if (!response.Contains("<ResponseData"))
            {
                throw new Exception("response - No ResponseData element");
            }

            _responseData = (QUARORO.Sci.Xml.ResponseData)SolveVik.DeserializeObject(response, typeof(QUARORO.Sci.Xml.ResponseData));
        }

        /// <summary>
        /// Returns false when there is no parsed response or it has no exceptions. The loop stops
        /// at the first [Error] entry, or at the first [Warning] entry whose description contains
        /// "[Timeout]". So at most one of the two boxes is shown.
        /// </summary>
        private bool IsResponseErrorOrTimeout()
        {
            if (_responseData == null)
            {
                return false;
            }

            if (_responseData.Exception == null)
            {
                return false;
            }

            bool isAnyerrors = false;
            bool isTimeout = false;
            foreach (ExceptionData exception in _responseData.Exception)
            {
                // look for level
                if (exception.Level.Equals("[Error]"))
                {
                    isAnyerrors = true;
                    break;
                }
                if (exception.Level.Equals("[Warning]"))
                {
                    if (exception.Description.Contains("[Timeout]"))
                    {
                        isTimeout = true;
                        break;
                    }
                }
            }

            if (isAnyerrors)
            {
                MessageBox.Show("Exceptions Detected.", Text);
            }
            if (isTimeout)
            {
                MessageBox.Show("Timeout Detected.", Text);
            }

            return (isAnyerrors | isTimeout);
        }

        #endregion

        #region HelpersUI

        private void ClearState()
        {
            try
            {
                toolStripState.Text = string.Empty;
                toolStripState.ForeColor = Color.Black;
                // Lets the cleared label paint before the blocking scanner call that follows.
                Application.DoEvents();
            }
            catch { }
        }

        private void ShowState()
        {
            ShowState(_sciScanner.State);
        }

        private void ShowState(string state)
        {
            try
            {
                // This is a separate if, so "Off Line" also runs through the chain below, matches
                // nothing and stays in black. A state not listed leaves the label as it was.
                if (state == "Off Line")
                {
                    toolStripState.Text = state;
                    toolStripState.ForeColor = Color.Black;
                }
                if (state == "Idle")
                {
                    toolStripState.Text = "Ready";
                    toolStripState.ForeColor = Color.DarkGreen;
                }
                else if (state == "Error")
                {
                    toolStripState.Text = state;
                    toolStripState.ForeColor = Color.DarkRed;
                }
                else if (state == "Busy")
                {
                    toolStripState.Text = state;
                    toolStripState.ForeColor = Color.DarkOrange;
                }

                Application.DoEvents();
            }
            catch { }
        }

        /// <summary>
        /// The dialog opens in the folder of the current file if that file exists, otherwise in the
        /// executable's folder. The file name is cleared before showing. The method returns the
        /// chosen path, or an empty string when the dialog is not confirmed with OK.
        /// </summary>
        private string BrowseXmlFile(string xmlfile)
        {
            if (File.Exists(xmlfile))
            {
                openFileDialog1.InitialDirectory = Path.GetDirectoryName(xmlfile);
            }
            else
            {
                openFileDialog1.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            }

            openFileDialog1.Filter = "(*.xml)|*.xml|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.AddExtension = true;
            openFileDialog1.FileName = string.Empty;

            return (openFileDialog1.ShowDialog() == DialogResult.OK) ? openFileDialog1.FileName : string.Empty;
        }
        #endregion

        #region Cleaning

        private void SetInterface(bool enable, bool record)
        {
            buttonStepAction.Enabled = enable;
            // The record button needs both flags. For example, SetInterface(true, false) enables
            // everything except the record button.
            buttonStepRecord.Enabled = enable & record;

            buttonStepNext.Enabled = enable;
            radioButtonCleanTrack.Enabled = enable;
            radioButtonCleanAll.Enabled = enable;

            labelStep1.Enabled = enable;
            labelStep2.Enabled = enable;
            labelStep3.Enabled = enable;
            labelStep4.Enabled = enable;
            labelStep5.Enabled = enable;
            labelStep6.Enabled = enable;
        }

        #region Run Step

        /// <summary>
        /// Returns true when the scanner accepts the start; the caller then relabels the action
        /// button "End step". On failure the error is shown, an abort is sent, the controls are
        /// restored, and false is returned.
        /// </summary>
        private bool ExecuteStep()
        {
            SetInterface(false, false);

            try
            {
                // Only PaperPath runs repeatedly with a doc-detect response; every other type runs
                // once.
                _runMulti = (_cleanCycleType == CleanCycleType.PaperPath);
                _docDetect = (_cleanCycleType == CleanCycleType.PaperPath);
                // The flags execute on, no counter updates, and async polling through
                // timerResponse_Tick.
                StartOperationCleaning(_cleanCycleType, true, false, true);
                return true;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, _cleanCycleType.ToString());
                Scanner_Reset();
                SetInterface(true, _cleaningSteps.Steps[_cleaningIndex].CanSave);
                return false;
            }
            finally
            {
                // PaperPath keeps the action button usable so the operator can press End step to stop
                // the repeating run; other types keep it as set above (usable after a failed start).
                buttonStepAction.Enabled |= (_cleanCycleType == CleanCycleType.PaperPath);
                ShowState();
            }
        }

        /// <summary>
        /// This method is used two ways. Run step passes execute with no updates and async set, so
        /// the response timer reads the result. Mark step as complete passes no execute with all
        /// three counter updates and waits here synchronously. Images and MICR are turned off in
        /// both cases.
        /// </summary>
        internal void StartOperationCleaning(CleanCycleType cleancycletype, bool execute, bool update, bool async)
        {
            StartOperationDetail start = new StartOperationDetail();
            start.StartType = StartType.CleanCycle.ToString();
            start.StartTimeout = "Never";
            start.ImageDataPath = string.Empty;

            // Cleaning
            start.CleanCycle = new CleanCycleDetail();
            start.CleanCycle.CycleType = cleancycletype.ToString();
            start.CleanCycle.Execute = execute;
            start.CleanCycle.UpdateCycleCount = update;
            start.CleanCycle.UpdateDate = update;
            start.CleanCycle.UpdateDocCount = update;

            // disable
            start.Image = new ImageDetail();
            start.Image.Enabled = false;
            start.Micr = new MicrDetail();
            start.Micr.Enabled = false;

            // Only an executing PaperPath run asks for a doc-detect response. timerResponse_Tick
            // relies on _docDetect matching this to know how many responses to read.
            if (cleancycletype == CleanCycleType.PaperPath && execute) // auto-detect
            {
                start.Directives = new DirectivesDetail();
                start.Directives.ResponseData = new ResponseDataDetail();
                start.Directives.ResponseData.SendDocDetect = true; // Always for PaperPath
            }

            string xmlstart = SolveVik.SerializeObject(start);

            // A start result other than "Success" throws before _stop is cleared or the timer is
            // armed.
            string result = _sciScanner.StartOperation(StartType.CleanCycle, xmlstart);
            if (!result.Equals("Success"))
            {
                throw new Exception("CleanCycle failed - " + result);
            }
            _stop = false;
            if (async)
            {
                timerResponse.Enabled = true;
            }
            else
            {
                WaitResponse();
            }
        }
        /// <summary>
        /// Known status strings and an empty result throw. Anything else is parsed as ResponseData,
        /// and the first exception entry at [Error] or [Warning] level throws. Entries at other
        /// levels are ignored.
        /// </summary>
        private void WaitResponse()
        {
            string result = _sciScanner.GetResponse(true);
            switch (result)
            {
                case "No Service":
                case "Invalid UserId":
                case "Not Claimed":
                case "No Data":
                case "Exception":
                case "Reconnected":
                case "Cancelled":
                    throw new Exception("WaitResponse - " + StartType.Maintenance.ToString() + " failed. " + result);
                case "":
                    throw new Exception("WaitResponse - " + StartType.Maintenance.ToString() + " failed. " + result);
                default:
                    _responseData = (QUARORO.Sci.Xml.ResponseData)SolveVik.DeserializeObject(result, typeof(QUARORO.Sci.Xml.ResponseData));
                    if (_responseData.Exception != null)
                    {
                        foreach (ExceptionData exception in _responseData.Exception)
                        {
                            if (exception.Level.Equals("[Error]"))
                            {
                                throw new Exception("Exception - Error [" + exception.Code + "] - " + exception.Description);
                            }
                            if (exception.Level.Equals("[Warning]"))
                            {
                                throw new Exception("Exception - Warning [" + exception.Code + "] - " + exception.Description);
                            }
                        }
                    }
                    break;
            }
            ShowState();
        }
        #endregion

        /// <summary>
        /// Cleaning-card-only mode: shows only the first step and selects it.
        /// </summary>
        private void radioButtonCleanTrack_CheckedChanged(object sender, EventArgs e)
        {
            _cleaningIndex = 0;
            _cleaningIndexMax = 1;

            DisplayCleaningSteps();
        }

        /// <summary>
        /// Full-cycle mode: shows every supported step and selects the first one.
        /// </summary>
        private void radioButtonCleanAll_CheckedChanged(object sender, EventArgs e)
        {
            _cleaningIndex = 0;
            _cleaningIndexMax = _cleaningSteps.Steps.Length;

            DisplayCleaningSteps();
        }

        /// <summary>
        /// Shows or hides each step label according to _cleaningIndexMax, adds a "√" for completed
        /// steps, and moves labelStepHighlight behind the current step. It then fills the
        /// instruction pane through DisplayCleaningStep.
        /// </summary>
        private void DisplayCleaningSteps()
        {
            // set labels
            for (int ii = 0; ii < _cleaningSteps.Steps.Length; ii++)
            {
                CleanStep step = _cleaningSteps.Steps[ii];
                Label labelstep = GetLabelStep(ii);
                Label labeltick = GetLabelTick(ii);

                if (step.Complete)
                {
                    labeltick.Text = "√";
                }


                labelstep.Visible = (ii < _cleaningIndexMax);
                labelstep.Width = (ii == _cleaningIndex) ? 314 : 309;

                if (ii == _cleaningIndex)
                {
                    // highlight
                    labelstep.Width = textBoxStepDescriptionW.Left - labelstep.Left;
                    // The highlight band is 25 pixels tall against a 20-pixel label, so starting
                    // it 3 pixels higher puts the label inside it.
                    labelStepHighlight.Top = labelstep.Top - 3;
                }
                else
                {
                    // With the designer positions, the current step reaches
                    // textBoxStepDescriptionW at 329 - 56 = 273 pixels, while the others stop at
                    // textBoxHighlight at 327 - 56 = 271. The current step's label therefore runs
                    // into the highlighted frame.
                    labelstep.Width = textBoxHighlight.Left - labelstep.Left;
                }
            }
            // With one step there is nothing to move to, so the Next button is hidden.
            buttonStepNext.Visible = (_cleaningIndexMax > 1);

            // first step
            DisplayCleaningStep();
        }

        /// <summary>
        /// Sets _cleanCycleType from the current step and shows its directions. The controls follow
        /// the step: a completed or unavailable step turns the highlight gray and disables its
        /// buttons. Parsing errors are ignored.
        /// </summary>
        private void DisplayCleaningStep()
        {
            try
            {
                CleanStep step = _cleaningSteps.Steps[_cleaningIndex];
                _cleanCycleType = (CleanCycleType)Enum.Parse(typeof(CleanCycleType), step.Id);

                StringBuilder builder = new StringBuilder();
                builder.AppendLine("Instructions for the selected step:");
                builder.AppendLine("");
                foreach (string text in step.Directions)
                {
                    builder.AppendLine(text);
                }

                // show description
                buttonStepAction.Visible = step.Action & !step.Complete;
                buttonStepAction.Enabled = step.Available & !step.Complete;
                buttonStepRecord.Enabled = step.Available & !step.Complete & step.CanSave;
                labelStepHighlight.BackColor = (step.Available & !step.Complete) ? Color.CornflowerBlue : Color.DarkGray;
                textBoxHighlight.BackColor = (step.Available & !step.Complete) ? Color.CornflowerBlue : Color.DarkGray;

                textBoxStepDescription.Text = builder.ToString();
                textBoxStepDescription.Enabled = step.Available & !step.Complete;
            }
            catch { }
        }

        /// <summary>
        /// Each step label selects its own index. Labels past _cleaningIndexMax are hidden, so they
        /// cannot be clicked.
        /// </summary>
        private void labelStep1_Click(object sender, EventArgs e)
        {
            _cleaningIndex = 0;
            DisplayCleaningSteps();
        }

        private void labelStep2_Click(object sender, EventArgs e)
        {
            _cleaningIndex = 1;
            DisplayCleaningSteps();
        }

        private void labelStep3_Click(object sender, EventArgs e)
        {
            _cleaningIndex = 2;
            DisplayCleaningSteps();
        }

        private void labelStep4_Click(object sender, EventArgs e)
        {
            _cleaningIndex = 3;
            DisplayCleaningSteps();
        }

        private void labelStep5_Click(object sender, EventArgs e)
        {
            _cleaningIndex = 4;
            DisplayCleaningSteps();
        }

        private void labelStep6_Click(object sender, EventArgs e)
        {
            _cleaningIndex = 5;
            DisplayCleaningSteps();
        }

        private void buttonStepAction_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                // The button's own text tells which mode it is in. "End step" means a repeating
                // PaperPath run is in progress.
                if (buttonStepAction.Text.Equals("End step"))
                {
                    // The pending response tick sees this and ends the run.
                    _stop = true;
                    Scanner_Reset();

                    buttonStepAction.Text = "Run step";
                    SetInterface(true, _cleaningSteps.Steps[_cleaningIndex].CanSave);
                }
                else
                {
                    if (ExecuteStep())
                    {
                        buttonStepAction.Text = "End step";
                    }
                }
            }
            finally
            {
                // Focus moves to the record button when the step can be saved. Otherwise it stays
                // on the action button.
                if (_cleaningSteps.Steps[_cleaningIndex].CanSave)
                {
                    buttonStepRecord.Focus();
                }
                else
                {
                    buttonStepAction.Focus();
                }
                Cursor = Cursors.Default;
            }
        }

        private void buttonStepRecord_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;

                // Blocking update-only request. The step is marked complete only if it does not
                // throw, and the counters are then re-read from the scanner.
                StartOperationCleaning(_cleanCycleType, false, true, false);
                _cleaningSteps.Steps[_cleaningIndex].Complete = true;
                RefreshCleaningSteps();

                DisplayCleaningSteps();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, _cleanCycleType.ToString());
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void buttonStepNext_Click(object sender, EventArgs e)
        {
            // Wraps back to the first shown step. For example, with _cleaningIndexMax 4, index 3
            // becomes 4 and then resets to 0.
            _cleaningIndex++;
            if (_cleaningIndex == _cleaningIndexMax)
            {
                _cleaningIndex = 0;
            }

            DisplayCleaningSteps();
        }

        private void tabControl1_Selected(object sender, TabControlEventArgs e)
        {
            // Runs whenever either inner tab is selected, so the grid is rebuilt from the current
            // step data each time.
            DisplayCleaningSummary();
        }

        private void DisplayCleaningSummary()
        {
            dataGridViewSteps.Visible = false;
            dataGridViewSteps.Rows.Clear();

            Cursor = Cursors.WaitCursor;
            try
            {
                // fill
                foreach (CleanStep record in _cleaningSteps.Steps)
                {
                    // The row values come from the last LoadCleaning or RefreshCleaningSteps, not
                    // from a fresh read of the scanner.
                    string datelast = record.LastDate;
                    // Uses since the last cleaning are the current scan count minus the count
                    // stored at that cleaning. For example, 1500 - 1200 = 300.
                    int uses = _scannerDetail.MetaItemScanCount - record.LastDocCount;
                    int usesall = _scannerDetail.MetaItemScanCount;
                    int cleaned = record.LastCycleCount;
                    int days = 0;
                    // A date of "n/a" marks a step that has never been cleaned, and every number
                    // in its row is shown as 0.
                    if (!datelast.Equals("n/a"))
                    {
                        DateTime received = Convert.ToDateTime(datelast);
                        // The cast drops the fraction. A date 10 days and 6 hours back has
                        // TotalDays 10.25 and is shown as 10.
                        days = (int)(TimeSpan.FromTicks(DateTime.Now.Ticks - received.Ticks).TotalDays);
                    }
                    else
                    {
                        uses = 0;
                        days = 0;
                        usesall = 0;
                        cleaned = 0;
                    }
                    object[] row = { record.Title, datelast, days, uses, usesall, cleaned };
                    dataGridViewSteps.Rows.Add(row);
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
            finally
            {
                dataGridViewSteps.Visible = true;
                Cursor = Cursors.Arrow;
            }
        }

        #region Response

        /// <summary>
        /// Polls the scanner for response
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timerResponse_Tick(object sender, EventArgs e)
        {
            // Disabled first so the 50 ms timer cannot fire again while GetResponseWait blocks.
            // Only StartOperationCleaning with async set turns it back on, so a PaperPath run keeps
            // repeating and every other type is polled once.
            timerResponse.Enabled = false;

            string response = string.Empty;

            try
            {
                ThrowIfStopped();
                // A PaperPath start asks for SendDocDetect, so an extra response arrives before the
                // completion response and must be read first.
                if (_docDetect)
                {
                    // get update response 
                    response = _sciScanner.GetResponseWait();
                    ThrowIfStopped();
                    HandleResponseExceptions(response);
                }

                // get completion response
                response = _sciScanner.GetResponseWait();
                ThrowIfStopped();
                HandleResponseExceptions(response);

                // A completed run makes the step recordable, even for steps that start with
                // CanSave false.
                _cleaningSteps.Steps[_cleaningIndex].CanSave = true;

                // continue
                if (_runMulti)
                {
                    // Restarting turns the timer back on, so a PaperPath run keeps cycling until
                    // End step or a failure.
                    StartOperationCleaning(_cleanCycleType, true, false, true);
                }
            }
            catch (Exception x)
            {
                // Any failure lands here, including the "Stopped" from ThrowIfStopped. A failure is
                // shown, and an abort sent, only when the run was not stopped; the abort only when
                // the scanner reports something other than Idle.
                if (!_stop)
                {
                    MessageBox.Show(x.Message, _cleanCycleType.ToString());
                    if (!_sciScanner.State.Equals("Idle"))
                    {
                        Scanner_Reset();
                    }
                }
            }
            finally
            {
                // Unless the run goes on (the timer is on again), the step's controls come back.
                if (!timerResponse.Enabled)
                {
                    buttonStepAction.Text = "Run step";
                    SetInterface(true, _cleaningSteps.Steps[_cleaningIndex].CanSave);
                }
                Cursor = Cursors.Default;
            }
        }


        /// <summary>
        /// Leftover responses are drained before throwing, so the next start does not pick up
        /// replies from the abandoned run.
        /// </summary>
        private void ThrowIfStopped()
        {
            if (_stop)
            {
                DrainMessageQueue();
                throw new Exception("Stopped");
            }
        }

        /// <summary>
        /// Returns quietly once the run is stopped. An empty response, or one without a
        /// ResponseData element, throws "No response". An [Error] entry throws at once. A [Warning]
        /// numbered 0x0212 throws "Time out". Other warnings are collected and thrown together
        /// after the loop. Entries at any other level are skipped by continue and not collected.
        /// </summary>
        private void HandleResponseExceptions(string response)
        {
            if (_stop)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(response))
            {
                throw new Exception("No response");
            }

            // Handle exceptions
            if (!response.Contains("<ResponseData"))
            {
                throw new Exception("No response");
            }

            _responseData = (QUARORO.Sci.Xml.ResponseData)SolveVik.DeserializeObject(response, typeof(QUARORO.Sci.Xml.ResponseData));

            string stringExceptions = string.Empty;
            if (_responseData.Exception != null)
            {
                foreach (ExceptionData exception in _responseData.Exception)
                {
                    string exceptionText = exception.Level + " - " + exception.Code + " - " + exception.Description;
                    switch (exception.Level)
                    {
                        case "[Warning]":
                            if (exception.Number.Equals("0x0212"))
                            {
                                throw new Exception("Time out");
                            }
                            break;
                        case "[Error]":
                            throw new Exception("Error occrurred" + exception.Description + Environment.NewLine + Environment.NewLine + exception.Action);
                        default:
                            continue;
                    }
                    stringExceptions += exceptionText + Environment.NewLine;
                }
            }

            if (!string.IsNullOrWhiteSpace(stringExceptions))
            {
                throw new Exception(stringExceptions);
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Cleanup
        /// </summary>
        private void Scanner_Reset()
        {
            try
            {
                // Both the scanner's Stop flag and an OperationAbort are sent. The half-second
                // sleep blocks the UI thread, and any error is ignored.
                _sciScanner.Stop = true;
                _sciScanner.CompleteOperation(CompleteType.OperationAbort);
                Thread.Sleep(500);
            }
            catch { }
        }
        #endregion

        #endregion

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string link = string.Empty;
            try
            {
                int startIndex = linkLabel1.Text.LastIndexOf("www.");
                if (startIndex > -1)
                {
                    int endIndex = linkLabel1.Text.IndexOf(" ", startIndex);
                    if (endIndex == -1)
                    {
                        endIndex = linkLabel1.Text.Length;
                        if (linkLabel1.Text.EndsWith("."))
                        {
                            endIndex--;
                        }
                    }

                    link = linkLabel1.Text.Substring(startIndex, endIndex - startIndex);
                    System.Diagnostics.Process.Start(link);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to process link." + Environment.NewLine +
                                link + Environment.NewLine + Environment.NewLine +
                                ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
