/*
 * Drives a document scanner that reads MICR lines, images, OCR zones and magnetic stripes. It
 * sends numbered commands with byte payloads through a ScannerApi and turns the replies into the
 * program's configuration, detail and data types. Public operations dispatch on StartType to
 * private begin, wait, complete, end and recover steps, and wrap foreign exceptions in
 * ScannerException. Status checks test a snapshot that GetStatus refreshes, so each step polls
 * before it tests bits. Activate must run before anything that reads ScannerDetail; a scan then
 * runs setup, begin, wait, data reads, completion for decision items, and end or recover.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using QUARORO.Sci;
using QUARORO.Sci.Log;
using QUARORO.Sci.Xml;
using Microsoft.Win32;

namespace QUARORO.Scanner
{
    /// <summary>
    /// Holds all device state for one scanner in instance fields, so every call works on what
    /// earlier calls left behind. That state is the status snapshot from the last GetStatus, the
    /// capability list and configuration read at activation, the capture mode the device last
    /// accepted, the OCR slots and the MSR hash history.
    /// </summary>
    internal class Tp2Device : IScannerDevice
    {
        /// <summary>
        /// Returned by ScannerType and stored as ScannerDetail.Id when details are built at
        /// activation.
        /// </summary>
        private const string SCANNERTYPE              = "SolteTec";
        private const string TRACENAME                = "WORKER - Tp2Device - ";

        /// <summary>
        /// Ten OCR result slots, created once by the constructor and indexed by the OCR index a
        /// caller passes to GetData. GetOcrZoneData fills one slot and GetImageData hands the whole
        /// array to the image request, so OCR reads made before an image request travel with that
        /// image. Only the constructor clears them, so a slot keeps its last values until it is
        /// overwritten.
        /// </summary>
        private OcrZoneResults[]                        _ocrZoneResults;
        private DeviceConfiguration                     _deviceConfiguration                = null;
        private ScannerDetail                           _scannerDetail                      = null;
        /// <summary>
        /// Set only by WaitForDocDetect from a single status poll, and cleared at the start of each
        /// ScannerSetup for a start operation.
        /// </summary>
        private bool                                    _detectedFeederSensor               = false;
        /// <summary>
        /// Copied from the AuxDocSensor bit on every full status reply; Reset and RecoverScan use
        /// it to decide whether a forced eject is needed before going to standby.
        /// </summary>
        private bool                                    _detectedMidTrackSensor             = false;
        private bool                                    _detectedDoubleFeed                 = false;
        private bool                                    _detectedDataLoss                   = false;
        private bool                                    _detectedSignalButton               = false;
        /// <summary>
        /// The device's own item counter, read from bytes 17 to 20 of each full status reply rather
        /// than counted here.
        /// </summary>
        private int                                     _itemScanCount                      = 0;
        private System.Text.UTF8Encoding                _encoding                           = null;
        private System.Text.ASCIIEncoding               _decoding                           = null;
        private LogWriter                               _loggerWorker                       = null;
        /// <summary>
        /// Firmware version built from the first three status bytes as a 24-bit value; ValidateHash
        /// skips its duplicate check when this is 0x00050500 or higher.
        /// </summary>
        private UInt32                                  _rcpVersion                         = 0;
        /// <summary>
        /// Dotted form of the same three bytes. It stays "na" until a status reply of at least 21
        /// bytes arrives, and is copied into the version list at activation.
        /// </summary>
        private string                                  _rcpVersionString                   = "na";
        private string                                  _virtualEndorseFolder               = string.Empty;
        private DevCapCollection                        _deviceCaps                         = null;
        private ScanErrorCodeType                       _scannerError                       = ScanErrorCodeType.NoError;
        private ScannerApi                              _scannerApi                         = null;
        /// <summary>
        /// Interval value that makes OperationWait poll once for the document sensor instead of
        /// waiting for an item to finish.
        /// </summary>
        private const int                               _WaitDocDetect                      = -1;
        /// <summary>
        /// Error bit from the last full status reply; ThrowScanErrorDetails looks at the error
        /// flags only when this is set.
        /// </summary>
        private bool                                    _detectedError                      = false;
        /// <summary>
        /// Status bit snapshot from bytes 3 to 6 of the last full status reply. IsStatusBitSet
        /// tests this field, not the live device, so a check is only as fresh as the last
        /// GetStatus.
        /// </summary>
        private UInt32                                  _scannerScanStatus                  = 0;
        /// <summary>
        /// Error flags from bytes 9 and 10 of the last full status reply, tested against
        /// DeviceErrorStatusType to pick the exception ThrowScanErrorDetails raises.
        /// </summary>
        private UInt32                                  _scanStatusErrorFlags               = 0;
        /// <summary>
        /// Ids of the OCR zones enabled in the last generated capture mode. GenerateNewCaptureMode
        /// refills the list even when the mode is not resent, and WaitForItemComplete reads it to
        /// load each zone after a scan.
        /// </summary>
        private List<string>                            _omniZones                          = null;
        /// <summary>
        /// Mirror of the capture mode the device holds. It is read back at activation and replaced
        /// only after SetCaptureMode reports success, so IsNewCaptureMode compares against what the
        /// device accepted.
        /// </summary>
        private CfgCaptureMode                          _currentCaptureMode                 = null;
        /// <summary>
        /// Count of successful MSR waits since construction. Every successful WaitForMsrComplete
        /// adds one, whichever caller makes it, and UpdateScannerDetails reports the count.
        /// </summary>
        private int                                     _scannerMsrCardSwipeCount           = 0;
        private UInt32                                  _scannerMsrStatus                   = 0;
        /// <summary>
        /// Per-track hash history for ValidateHash. Because these start empty, on firmware below
        /// the threshold the first non-empty read of each track after construction comes back
        /// empty.
        /// </summary>
        private string                                  _lastTrack1Hash                     = string.Empty;
        private string                                  _lastTrack2Hash                     = string.Empty;
        private string                                  _lastTrack3Hash                     = string.Empty;
        /// <summary>
        /// Path of the clean-cycle XML file; LoadCleanCyclesFromStorage sets it and
        /// WriteCleanCycleDataToStorage rewrites the file there.
        /// </summary>
        private string                                  _deviceStorage                      = string.Empty;
        private CleanCyclesData                         _cleanCycles                        = null;

        /// <summary>
        /// Builds the helper objects without this class sending any device command; the API is
        /// started and the device first queried in Activate. The OCR slots must be allocated before
        /// they are cleared, because clearing writes into each of the ten entries.
        /// </summary>
        internal Tp2Device(ref LogWriter loggerworker)
        {
            _loggerWorker = loggerworker;
            _loggerWorker.Trace(TRACENAME + "Constructor");
            _scannerApi                                 = new ScannerApi(ref loggerworker);
            _deviceCaps                                 = new DevCapCollection();
            _deviceConfiguration                        = new DeviceConfiguration();
            _omniZones                                  = new List<string>(10);
            _currentCaptureMode                         = new CfgCaptureMode();
            InitializeOcrZoneResults();
            ClearOcrZoneResults();
            // UTF-8 encodes outgoing text such as capability names and zone ids. ASCII decodes the
            // text in replies, turning each byte above 127 into '?', which ValidateSerialNumber
            // would then reject in a serial.
            _encoding                                   = new System.Text.UTF8Encoding();
            _decoding                                   = new System.Text.ASCIIEncoding();
        }

        #region **** public IScannerDevice Methods ****

        public DeviceConfiguration Configuration
        {
            get { return _deviceConfiguration; }
            set { _deviceConfiguration = value; }
        }

        /// <summary>
        /// Refreshes merchant, owner code, counters and licenses from the live fields on every
        /// read. Before Activate has built the details object, this read throws
        /// NullReferenceException.
        /// </summary>
        public ScannerDetail ScannerDetail
        {
            get
            {
                UpdateScannerDetails();
                return _scannerDetail;
            }
        }

        public string ScannerType
        {
            get { return SCANNERTYPE; }
        }

        /// <summary>
        /// Always false; no hopper state is read, and the feeder is reported as single-item in the
        /// details.
        /// </summary>
        public bool DetectedHopperEmpty
        {
            get { return false; }
        }

        public bool DetectedFeederSensor
        {
            get { return _detectedFeederSensor; }
        }

        /// <summary>
        /// Answers from the Windows registry, not from the device, so it can be true while the
        /// device has not been started.
        /// </summary>
        public bool DetectedScannerPresent
        {
            get { return IsDetectedScanner(); }
        }

        /// <summary>
        /// Delegates to the API's liveness check without refreshing the status snapshot.
        /// </summary>
        public bool DetectedScannerActive
        {
            get { return _scannerApi.IsAlive(); }
        }

        public bool DetectedDoubleFeed
        {
            get { return _detectedDoubleFeed; }
        }

        public bool DetectedDataLoss
        {
            get { return _detectedDataLoss; }
        }

        public bool DetectedSignalButton
        {
            get { return _detectedSignalButton; }
        }

        /// <summary>
        /// Value from the last full status reply; it changes only when status is polled again.
        /// </summary>
        public int ItemScanCount
        {
            get { return _itemScanCount; }
        }
        #endregion

        #region **** IScannerDevice Methods ****
        /// <summary>
        /// Every public operation uses the same wrapper. A ScannerException passes through
        /// unchanged, and any other exception becomes a ScannerException whose message embeds the
        /// original, so an exception with message boom surfaces as Exception detected (boom) with
        /// the hint Operation cancelled.
        /// </summary>
        public void Activate()
        {
            _loggerWorker.Trace(TRACENAME + "Method: Activate");
            try
            {
                ScannerActivate();
                return;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        public void Deactivate()
        {
            _loggerWorker.Trace(TRACENAME + "Method: Deactivate()");
            try
            {
                ScannerDeactivate();
                return;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// The log line masks the code but not the id. An id that is not a LicenseType name, or a
        /// code that is not hex or whose value needs more than 32 bits, fails inside ScannerLicense
        /// and reaches the caller as the wrapped exception.
        /// </summary>
        public void License( string licenseid, string hexlicensecode )
        {
            _loggerWorker.Trace(TRACENAME + "Method: License - " + licenseid + " with ********");
            try
            {
                ScannerLicense(licenseid, hexlicensecode);
                return;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Runs before an item: the detection flags are cleared, changed configuration is pushed,
        /// and for the scan start types a capture mode may be sent.
        /// </summary>
        public void OperationSetup(StartOperationDetail startoperationdetail)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationSetup - Start");
            try
            {
                ScannerSetup(startoperationdetail);
                return;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Only the franking region can change at this point; everything else in the complete
        /// detail is ignored.
        /// </summary>
        public void OperationSetup(CompleteOperationDetail completeoperationdetail)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationSetup - Complete");
            try
            {
                ScannerSetup(completeoperationdetail);
                return;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// details is read only for CleanCycle, where element 0 must be the clean-cycle type
        /// string. The four scan types all share BeginItemScan, and unlisted types are traced and
        /// otherwise ignored, so no exception signals an unsupported start.
        /// </summary>
        public void OperationBegin(StartType starttype, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationBegin - " + starttype.ToString());
            try
            {
                switch (starttype)
                {
                    case StartType.CleanCycle:
                        BeginCleanCycle((string)details[0]);
                        break;
                    case StartType.ScanSingleItem:
                    case StartType.ScanIdCard:
                        BeginItemScan();
                        break;
                    case StartType.ScanDecisionItem:
                        BeginItemScan();
                        break;
                    case StartType.ScanBatchItems:
                        BeginItemScan();
                        break;
                    case StartType.SwipeMsrCard:
                        BeginMsrSwipe();
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }
                return;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// details carries a boxed int interval in milliseconds, a boxed int and a boxed byte.
        /// Unboxing needs the exact type, so passing an int where the byte is expected throws
        /// InvalidCastException.
        /// </summary>
        public void OperationWait(StartType starttype, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationWait - " + starttype.ToString());
            int interval    = (int)details[0];
            int attempts    = (int)details[1];
            byte printed    = (byte)details[2];
            try
            {
                switch (starttype)
                {
                    // Batch scans always wait for the item to complete, even with the
                    // document-detect value. With -1 that means a single poll for Inprogress, as
                    // traced in WaitForStatusBit.
                    case StartType.ScanBatchItems:
                        WaitForItemComplete(interval);
                        break;
                    case StartType.ScanSingleItem:
                    case StartType.ScanDecisionItem:
                    case StartType.ScanIdCard:
                    case StartType.CleanCycle:
                        // An interval of -1 means one poll of the document sensor. Any other value
                        // waits for Inprogress within that interval and then for Done within 15
                        // seconds.
                        if (interval == _WaitDocDetect)
                        {
                            WaitForDocDetect();
                        }
                        else
                        {
                            WaitForItemComplete(interval);
                        }
                        break;
                    case StartType.SwipeMsrCard:
                        WaitForMsrComplete(interval);
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }
                return;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Only decision items have a complete step. details must hold, in order, a bool accept
        /// flag, an int, a byte buffer count, a PhysicalEndorsementDetail and a FrankDetail, each
        /// boxed as exactly that type.
        /// </summary>
        public void OperationComplete(StartType starttype, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationComplete - " + starttype.ToString());
            try
            {
                switch (starttype)
                {
                    case StartType.ScanDecisionItem:
                        CompleteDecisionItemScan((bool)details[0], (int)details[1], (byte)details[2], (PhysicalEndorsementDetail)details[3], (FrankDetail)details[4]);
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }
                return;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Returns true whenever no exception is thrown, including for start types that are only
        /// traced.
        /// </summary>
        public bool OperationEnd(StartType starttype, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationEnd - " + starttype.ToString());
            try
            {
                switch (starttype)
                {
                    case StartType.CleanCycle:
                        // For clean cycles, details holds the type string and three bools that
                        // choose whether the date, the document count and the cycle count are
                        // updated. Only PaperPath began an item scan, so only it returns the
                        // device to standby. Every type still goes through the storage update,
                        // which does nothing when all three bools are false.
                        string type = (string)details[0];
                        if (type == "PaperPath")
                        {
                            EndItemScan();
                        }
                        WriteCleanCycleDataToStorage( type, (bool)details[1], (bool)details[2], (bool)details[3]);
                        break;
                    case StartType.ScanSingleItem:
                    case StartType.ScanIdCard:
                        EndItemScan();
                        break;
                    case StartType.ScanDecisionItem:
                        EndItemScan();
                        break;
                    case StartType.ScanBatchItems:
                        EndItemScan();
                        break;
                    case StartType.SwipeMsrCard:
                        EndMsrSwipe();
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }
                return true;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Scan types recover by ejecting any item the last status showed at mid-track and then
        /// returning to standby. MSR recovery does nothing when the capability list shows no
        /// available MSR.
        /// </summary>
        public void OperationRecover(StartType starttype)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationRecover - " + starttype.ToString());
            try
            {
                switch (starttype)
                {
                    case StartType.CleanCycle:
                    case StartType.ScanSingleItem:
                    case StartType.ScanIdCard:
                    case StartType.ScanDecisionItem:
                        RecoverScan();
                        break;
                    case StartType.ScanBatchItems:
                        RecoverScan();
                        break;
                    case StartType.SwipeMsrCard:
                        RecoverMsr();
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }
                return;
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Logs the request and returns null for every input; no command is sent.
        /// </summary>
        public string[] IssueDiagnostic(string trace, string id, string action, UInt32 address, string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "Method: IssueDiagnostic - trace[" + trace + "]  id[" + id + "] action[" + action + "] address[" + address.ToString() + "] - Not Implemented");
            return null;
        }

        /// <summary>
        /// Returns the data object for the requested kind, or null when the device call fails, the
        /// surface is auxiliary or the kind is not handled. The details layouts are: MICR takes a
        /// file name string; images take the surface name, a MetaDataDetail and a file name; OCR
        /// takes an int slot index.
        /// </summary>
        public object GetData(DeviceDataType devicedatatype, object devicedatadetail, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: GetData - " + devicedatatype.ToString());
            try
            {
                switch (devicedatatype)
                {
                    case DeviceDataType.Micr:
                        string micrfilename = (string)details[0];
                        return GetMicrData((MicrDetail)devicedatadetail, micrfilename);
                    case DeviceDataType.Image:
                        string imagesurface             = (string)details[0];
                        MetaDataDetail metadatadetail   = (MetaDataDetail)details[1];
                        string imagefilename            = (string)details[2];
                        // Any surface whose name starts with Aux leaves the switch and reaches the
                        // final return null without querying the device.
                        if (imagesurface.StartsWith("Aux"))
                        {
                            break;
                        }
                        return GetImageData((ImageDetail)devicedatadetail, imagesurface, metadatadetail, imagefilename);
                    case DeviceDataType.Ocr:
                        // The index selects one of the ten OCR slots; a value outside 0 to 9
                        // throws and is wrapped.
                        int ocridx = (int)details[0];
                        return GetOcrZoneData((ZoneDetail)devicedatadetail, ocridx);
                    case DeviceDataType.Msr:
                        return GetMsrData((MsrDetail)devicedatadetail);
                    default:
                        _loggerWorker.Trace(TRACENAME + devicedatatype.ToString() + " - Not Implemented");
                        break;
                }
            }
            catch (ScannerException sex)
            {
                throw sex;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
            return null;
        }
        #endregion

        #region **** Scanner Activate - ScannerDeactivate - Scanner License ****
        /// <summary>
        /// Activation order matters. The API must start before any command, Reset puts the device
        /// in standby, and WarmedUp must appear within about five seconds. Capabilities load before
        /// the status state because that step checks the MSR capability. Configuration loads before
        /// details because details copy merchant, owner code and licenses. The serial number is
        /// validated last because it reads the details object.
        /// </summary>
        private void ScannerActivate()
        {
            StartupScannerApi();
            // On the first activation the snapshot is still zero, so Reset skips ClearTrack and
            // GoStandby issues SetDone before clearing it. GoStandby throws when Standby is not
            // set, so such a device fails here, before the warm-up wait.
            Reset();
            // With 5000 ms, WaitForStatusBit polls up to 26 times, sleeping 200 ms before each of
            // the first 24 polls, and fails once the budget drops below zero. A failed status
            // command also ends the wait early with false.
            if (!WaitForStatusBit(DeviceStatusType.WarmedUp, 5000, "Activate"))
            {
                throw new ScannerException("RDMPOS_CMD_GETSTATUS: WarmedUp not set", "Check scanner power and connection");
            }
            AcknowledgePowerUp();
            LoadDeviceCapabilities();
            // Errors found while draining a pending item or swipe are held rather than thrown, so
            // the rest of activation still runs.
            var statusstate = LoadScannerStatusState();
            LoadDeviceConfiguration();
            SetMicrAssist();
            LoadScannerDetails();
            ValidateSerialNumber(13);
            // Throwing only at the end leaves capabilities, configuration and ScannerDetail loaded
            // even when activation reports a pending scan or MSR error.
            if (statusstate != null) throw statusstate;
        }

        private void ScannerDeactivate()
        {
            _scannerApi.ShutDown();
        }

        /// <summary>
        /// ClearTrack runs only when the last status snapshot showed the mid-track sensor.
        /// GoStandby then finishes the Done handshake, purges results, re-reads status and throws
        /// unless Standby is set.
        /// </summary>
        private void Reset()
        {
            _loggerWorker.Trace(TRACENAME + "Method: Reset");
            if (_detectedMidTrackSensor)
            {
                ClearTrack();
            }
            GoStandby();
        }

        /// <summary>
        /// Sends the license as one 8-byte configuration command and then re-reads every license
        /// code from the device. _deviceConfiguration.Licenses and ScannerDetail therefore reflect
        /// what the device reports, not what was sent.
        /// </summary>
        private void ScannerLicense(string licenseid, string hexlicensecode)
        {
            _loggerWorker.Trace(TRACENAME + "ScannerLicense - " + licenseid + " with ********");

            LicenseType licensetype = (LicenseType)Enum.Parse(typeof(LicenseType), licenseid);
            byte subid              = 0;
            byte pprop              = 0;
            // The pprop byte for each license type is the same value LoadLicenses later expects
            // back from the device for that license: 49 and 51 for the OcrA kinds, 83 for OcrB.
            switch (licensetype)
            {
                case LicenseType.OcrANumeric:
                    subid = 34;
                    pprop = 49;
                    break;
                case LicenseType.OcrAAlphaNumeric:
                    subid = 34;
                    pprop = 51;
                    break;
                case LicenseType.OcrBAlphaNumeric:
                    subid = 37;
                    pprop = 83;
                    break;
                default:
                    throw new ScannerException("Not implemented", "Check input data");
            }
            // Parsed as a signed 32-bit hex value, so FFFFFFFF gives -1; nine or more significant
            // digits overflow and throw OverflowException.
            Int32 licensecode = Int32.Parse(hexlicensecode, NumberStyles.AllowHexSpecifier);
            byte[] indata_8 = new byte[8];
            indata_8[0] = 38;
            indata_8[1] = 157;
            indata_8[2] = subid;
            indata_8[3] = pprop;
            // The code goes out low byte first: for 0A0B0C0D, bytes 4 to 7 become 0x0D, 0x0C, 0x0B
            // and 0x0A. The shift is arithmetic on a signed value, but each step masks to the low
            // eight bits, so a negative code still splits into its four original bytes.
            indata_8[4] = (byte)((UInt32)licensecode & 0x000000ff);
            licensecode >>= 8;
            indata_8[5] = (byte)((UInt32)licensecode & 0x000000ff);
            licensecode >>= 8;
            indata_8[6] = (byte)((UInt32)licensecode & 0x000000ff);
            licensecode >>= 8;
            indata_8[7] = (byte)((UInt32)licensecode & 0x000000ff);
            RdmposReplyType scanreply = _scannerApi.ExecuteCommand((byte)65, indata_8);     // RDMPOS_CMD_SETCONFIGURATION
            if (scanreply != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException("RDMPOS_CMD_SETCONFIGURATION: " + scanreply.ToString(), "Check scanner power and connection");
            }
            // The device's reply to these reads decides the licenses string. _scannerDetail must
            // already exist, which holds once activation has run.
            LoadLicenses();
            _scannerDetail.MetaLicenses = _deviceConfiguration.Licenses;
        }

        /// <summary>
        /// A serial that parses as a 64-bit integer is kept as it is, whatever its length.
        /// Otherwise each non-digit becomes '?' and its byte goes into a hex dump; the result is
        /// padded with '?' to len characters, stored, and rejected because it holds '?'. For 12AB
        /// the stored serial becomes 12 followed by eleven '?', and the dump reads 120x410x42; an
        /// empty serial becomes thirteen '?'.
        /// </summary>
        private void ValidateSerialNumber(int len)
        {
            Int64 checkSerialNumber = 0;
            string hex = string.Empty;
            if (!Int64.TryParse(_scannerDetail.MetaSerialNumber, out checkSerialNumber))
            {
                string sn = string.Empty;
                foreach ( char c in _scannerDetail.MetaSerialNumber.ToCharArray() )
                {
                    if (Char.IsNumber(c))
                    {
                        sn += c.ToString();
                        hex += c.ToString();
                    }
                    else
                    {
                        sn += "?";
                        byte b = Convert.ToByte(c);
                        hex += "0x" + b.ToString("X2");
                    }
                }
                sn = sn.PadRight(len,'?');
                _scannerDetail.MetaSerialNumber = sn;
            }
            if (_scannerDetail.MetaSerialNumber.Contains("?"))
            {
                throw new ScannerException("SerialNumber: " + _scannerDetail.MetaSerialNumber + ": NOT VALID [" + hex + "]", "Cannot continue");
            }
            _loggerWorker.Trace(TRACENAME + "ValidateSerialNumber " + _scannerDetail.MetaSerialNumber + " is VALID");
        }

        /// <summary>
        /// Throws when the API does not start, which stops activation before any command is sent.
        /// </summary>
        private void StartupScannerApi()
        {
            _loggerWorker.Trace(TRACENAME + "StartupScannerApi");
            if (!_scannerApi.StartUp())
            {
                throw new ScannerException("StartupScannerApi", "Check scanner power and connection");
            }
        }

        /// <summary>
        /// Relies on the snapshot left by the WarmedUp wait in ScannerActivate. A self-test bit
        /// aborts activation. When the PowerUp bit is absent nothing is sent; otherwise that bit is
        /// cleared with a clear-status command, and any reply other than OK throws.
        /// </summary>
        private void AcknowledgePowerUp()
        {
            _loggerWorker.Trace(TRACENAME + "AcknowledgePowerUp");
            if (IsStatusBitSet(DeviceStatusType.PowerUpSelfTest))
            {
                throw new ScannerException("PowerUpSelfTest", "Check scanner power and connection");
            }
            if (!IsStatusBitSet(DeviceStatusType.PowerUp))
            {
                return;
            }
            byte[] outdata = new byte[1];
            outdata[0] = (byte)RdmposStat.RDMPOS_CHSTAT_POWERUP;
            RdmposReplyType scanreply = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_CLEARSTATUS, outdata);
            if (scanreply != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException("RDMPOS_CHSTAT_POWERUP: " + scanreply.ToString(), "Check scanner power and connection");
            }
        }
        
        /// <summary>
        /// Drains whatever the device was doing before activation. WaitForItemComplete(0) polls
        /// once for Inprogress; if the bit is absent it throws [Timeout], which is swallowed here,
        /// and the Reset and MSR wait after it are skipped. Any other ScannerException, or any
        /// other exception converted to one, is returned for ScannerActivate to throw at the end.
        /// Null means nothing was pending or only a timeout occurred.
        /// </summary>
        private ScannerException LoadScannerStatusState()
        {
            _loggerWorker.Trace(TRACENAME + "LoadScannerStatusState");
            try
            {
                WaitForItemComplete(0);
                Reset();
                if (_deviceCaps[DevCapType.Msr].Available)
                {
                    WaitForMsrComplete(0);
                }
            }
            catch (ScannerException sex)
            {
                if (sex.Message != "[Timeout]")
                {
                    return sex;
                }
            }
            catch (Exception ex)
            {
                return new ScannerException(ex.Message, "Reset scanner and try again");
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the list from scratch in DevCapType order. Each supported capability costs one
        /// device command; unsupported ones are filled locally without a query.
        /// </summary>
        private void LoadDeviceCapabilities()
        {
            _loggerWorker.Trace(TRACENAME + "LoadDeviceCapabilities()");
            _deviceCaps.Clear();
            _deviceCaps.Add(LoadDevCap(DevCapType.Board));              // 0
            _deviceCaps.Add(LoadDevCap(DevCapType.Camera));             // 1
            _deviceCaps.Add(LoadDevCap(DevCapType.ColorCap));           // 2
            _deviceCaps.Add(LoadDevCap(DevCapType.Duplex));             // 3
            _deviceCaps.Add(LoadDevCap(DevCapType.Hardware));           // 4
            _deviceCaps.Add(LoadDevCap(DevCapType.Endorser));           // 5
            _deviceCaps.Add(LoadDevCap(DevCapType.FinalDestination));   // 6
            _deviceCaps.Add(LoadDevCap(DevCapType.Franker));            // 7
            _deviceCaps.Add(LoadDevCap(DevCapType.GrayDepth));          // 8
            _deviceCaps.Add(LoadDevCap(DevCapType.Indicator));          // 9
            _deviceCaps.Add(LoadDevCap(DevCapType.Micr));               // 10
            _deviceCaps.Add(LoadDevCap(DevCapType.ModelName));          // 11
            _deviceCaps.Add(LoadDevCap(DevCapType.Motor));              // 12
            _deviceCaps.Add(LoadDevCap(DevCapType.Msr));                // 13
            _deviceCaps.Add(LoadDevCap(DevCapType.Normalizer));         // 14
            _deviceCaps.Add(LoadDevCap(DevCapType.Printer));            // 15
            _deviceCaps.Add(LoadDevCap(DevCapType.Serial));             // 16
            _deviceCaps.Add(LoadDevCap(DevCapType.SerialNumber));       // 17
            _deviceCaps.Add(LoadDevCap(DevCapType.Service));            // 18
            _deviceCaps.Add(LoadDevCap(DevCapType.SheetDetect));        // 19
            _deviceCaps.Add(LoadDevCap(DevCapType.Usb));                // 20
            _deviceCaps.Add(LoadDevCap(DevCapType.Wiper));              // 21
        }

        /// <summary>
        /// Builds one capability entry, sending the name as a zero-terminated string. In an OK
        /// reply, byte 0 carries flags and the rest is text whose final byte is dropped, so a
        /// 5-byte reply yields a 3-character detail and a 2-byte reply an empty one. A failed
        /// command, an unsupported type or blank text gives the detail None.
        /// </summary>
        private DevCap LoadDevCap(DevCapType capid)
        {
            DevCap cap = new DevCap();
            cap.Id = capid;
            if (IsCapSupported(capid))
            {
                byte[] outdata = _encoding.GetBytes(capid.ToString());
                byte[] cmddata = new byte[outdata.Length + 1];
                byte[] indata = null;
                outdata.CopyTo(cmddata, 0);
                cmddata[cmddata.Length - 1] = 0;

                RdmposReplyType scanreply = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_GETCOMPCAPS, cmddata, ref indata);
                if (scanreply == RdmposReplyType.RDMPOS_OK)
                {
                    if (indata != null)
                    {
                        if (indata.Length > 0)
                        {
                            // Bit 1 of the flag byte sets Exists and bit 0 sets Available; a flag
                            // byte of 3 sets both.
                            cap.Exists = ((indata[0] & 2) == 2);
                            cap.Available = ((indata[0] & 1) == 1);
                            if (indata.Length > 1)
                            {
                                cap.Detail = _decoding.GetString(indata, 1, indata.Length - 2);
                            }
                        }
                    }
                }
                else
                {
                    cap.Detail = "None";
                }
            }
            if (String.IsNullOrWhiteSpace(cap.Detail))
            {
                cap.Detail = "None";
            }
            // Available is recomputed from the detail and overrides the flag bit. Any detail other
            // than None counts as available, so a reply with flag byte 0 but some text still
            // reports the capability as available.
            cap.Available = !(cap.Detail.Equals("None"));
            _loggerWorker.Trace(TRACENAME + "LoadDevCap(capid: " + cap.Id.ToString() + ") - [Exists: " + cap.Exists.ToString() + "] [Available: " + cap.Available.ToString() + "] [Detail: " + cap.Detail + "]" + Environment.NewLine);
            return cap;
        }

        /// <summary>
        /// Seven capability types are never queried and always end as Exists false, Available
        /// false, detail None. These include Camera, Endorser, Printer and Indicator, which feed
        /// the ID card imaging, endorser, printer and signal button entries in ScannerDetail.
        /// </summary>
        private bool IsCapSupported(DevCapType capid)
        {
            if ((capid == DevCapType.Camera) ||
                (capid == DevCapType.Endorser) ||
                (capid == DevCapType.Indicator) ||
                (capid == DevCapType.FinalDestination) ||
                (capid == DevCapType.Printer) ||
                (capid == DevCapType.SheetDetect) ||
                (capid == DevCapType.Wiper))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Most loaders keep a field's previous value when the reply is missing or too short.
        /// Capture mode instead resets to Default, and the double-feed settings are fixed without a
        /// query. LoadLicenses must follow LoadDeviceCapabilities because it reads the
        /// serial-number capability for its trace.
        /// </summary>
        private void LoadDeviceConfiguration()
        {
            _loggerWorker.Trace(TRACENAME + "LoadDeviceConfiguration");
            LoadDoubleFeed();
            LoadFrankRegion();
            LoadMerchant();
            LoadOwnerCode();
            LoadImageEndian();
            LoadMicrFont();
            LoadLicenses();
            LoadCaptureMode();
        }

        /// <summary>
        /// Sets fixed values without a device query, so double-feed detection is always reported
        /// off.
        /// </summary>
        private void LoadDoubleFeed()
        {
            _deviceConfiguration.DoubleFeedEnabled  = false;
            _deviceConfiguration.DoubleFeedFactory  = 0;
            _deviceConfiguration.DoubleFeedLevel    = 0;
            _loggerWorker.Trace(TRACENAME + "LoadDoubleFeed - [DoubleFeedEnabled: " + _deviceConfiguration.DoubleFeedEnabled.ToString() + "] [DoubleFeedFactory: " + _deviceConfiguration.DoubleFeedFactory.ToString() + "] [DoubleFeedLevel: " + _deviceConfiguration.DoubleFeedLevel.ToString() + "]");
        }

        /// <summary>
        /// Needs at least two reply bytes: byte 0 is the offset and byte 1 the length. 0xff in
        /// either stands for unset and is replaced by 10 or 30, so a reply of [0xff, 20] gives
        /// offset 10 and length 20.
        /// </summary>
        private void LoadFrankRegion()
        {
            byte[] indata = GetConfig(RdmposCfgType.FrankRegion);
            if (indata != null)
            {
                if (indata.Length > 1)
                {
                    _deviceConfiguration.FrankRegionOffset      = (indata[0]!=0xff)?indata[0]:10;
                    _deviceConfiguration.FrankRegionLength      = (indata[1]!=0xff)?indata[1]:30;
                }
            }
            _loggerWorker.Trace(TRACENAME + "LoadFrankRegion - [FrankRegionOffset: " + _deviceConfiguration.FrankRegionOffset.ToString() + "] [FrankRegionLength: " + _deviceConfiguration.FrankRegionLength.ToString() + "]");
        }

        /// <summary>
        /// The final reply byte is dropped as a terminator, so a 6-byte reply yields a 5-character
        /// merchant; a reply of one byte or none leaves the previous value.
        /// </summary>
        private void LoadMerchant()
        {
            byte[] indata = GetConfig(RdmposCfgType.MerchantId);
            if (indata != null)
            {
                if (indata.Length > 1)
                {
                    _deviceConfiguration.Merchant = _decoding.GetString(indata, 0, indata.Length - 1);
                }
            }
            _loggerWorker.Trace(TRACENAME + "LoadMerchantId - [MerchantId: " + _deviceConfiguration.Merchant + "]");
        }

        /// <summary>
        /// Same layout and fallback as the merchant reply.
        /// </summary>
        private void LoadOwnerCode()
        {
            byte[] indata = GetConfig(RdmposCfgType.Ownercode);
            if (indata != null)
            {
                if (indata.Length > 1)
                {
                    _deviceConfiguration.OwnerCode = _decoding.GetString(indata, 0, indata.Length - 1);
                }
            }
            _loggerWorker.Trace(TRACENAME + "LoadOwnerCode - [OwnerCode: " + _deviceConfiguration.OwnerCode + "]");
        }

        /// <summary>
        /// Reads the first two reply bytes as a 16-bit value in the host's byte order and stores
        /// the enum's name. A value with no CfgTiffEndianType member is stored as its decimal
        /// digits, because enum ToString falls back to the number.
        /// </summary>
        private void LoadImageEndian()
        {
            byte[] indata = GetConfig(RdmposCfgType.TiffEndian);
            if (indata != null)
            {
                if (indata.Length > 1)
                {
                    UInt32 endian = BitConverter.ToUInt16(indata, 0);
                    _deviceConfiguration.ImageEndian = ((CfgTiffEndianType)endian).ToString();
                }
            }
            _loggerWorker.Trace(TRACENAME + "LoadImageEndian - [ImageEndian: " + _deviceConfiguration.ImageEndian.ToString() + "]");
        }

        /// <summary>
        /// Uses only byte 0, as a CfgMicrFontType. Any non-empty reply replaces the stored font
        /// name, and unknown values are stored as digits.
        /// </summary>
        private void LoadMicrFont()
        {
            byte[] indata = GetConfig(RdmposCfgType.MicrFont);
            if (indata != null)
            {
                if (indata.Length > 0)
                {
                    _deviceConfiguration.MicrFont = ((CfgMicrFontType)indata[0]).ToString();
                }
            }
            _loggerWorker.Trace(TRACENAME + "LoadMicrFont - [MicrFontType: " + _deviceConfiguration.MicrFont.ToString() + "]");
        }

        /// <summary>
        /// Builds a comma-separated list from two device reads. The OcrA code is tested against 49
        /// for numeric and 51 for alphanumeric, the OcrB code against 83. With OcrA returning 51
        /// and OcrB 83 the result is OcrAAlphaNumeric, OcrBAlphaNumeric; with neither it is empty.
        /// </summary>
        private void LoadLicenses()
        {
            string serial   = _deviceCaps[DevCapType.SerialNumber].Detail;
            string licenses = string.Empty;
            byte code       = 0;
            bool license    = false;

            code    = LoadLicenseCode(CfgOmniId.OcrA);
            license = (code == 49);
            if (license)
            {
                if (licenses.Length > 0) licenses += ", ";
                licenses += "OcrANumeric";
            }
            _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: OcrANumeric] [serialnumber: " + serial + "] [" + ((license)?"LICENSED":"NOT LICENSED") + "]");

            // One code cannot equal both 49 and 51, so at most one OcrA name is added and the
            // plain assignment below never discards an earlier entry.
            license = (code == 51);
            if (license)
            {
                if (licenses.Length > 0) licenses += ", ";
                licenses = "OcrAAlphaNumeric";
            }
            _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: OcrAAlphanumeric] [serialnumber: " + serial + "] [" + ((license) ? "LICENSED" : "NOT LICENSED") + "]");

            code    = LoadLicenseCode(CfgOmniId.OcrB);
            license = (code == 83);
            if (license)
            {
                if (licenses.Length > 0) licenses += ", ";
                licenses += "OcrBAlphaNumeric";
            }
            _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: OcrBAlphaNumeric] [serialnumber: " + serial + "] [" + ((license) ? "LICENSED" : "NOT LICENSED") + "]");

            _deviceConfiguration.Licenses = licenses;

            _loggerWorker.Trace(TRACENAME + "LoadLicenses - [Licenses: " + _deviceConfiguration.Licenses + "]");
        }

        /// <summary>
        /// Sends the extended configuration read with the zone font id as its third byte and
        /// returns reply byte 2 as the license code. The command status is not checked; no reply
        /// gives 0, which matches no license.
        /// </summary>
        private byte LoadLicenseCode(CfgOmniId omniid)
        {
            byte[] indata = GetConfigEx(RdmposCfgType.OmniRecog, (byte)omniid);
            byte result = 0;
            if (indata != null)
            {
                if (indata.Length > 0)
                {
                    result = indata[2];
                }
            }
            _loggerWorker.Trace(TRACENAME + "LoadLicenseCode - [omniid: " + omniid.ToString() + "] [response: 0x" + result.ToString("X2"));
            return result;
        }

        /// <summary>
        /// Resets the mirror to Default with every sub-command absent before reading, so a failed
        /// read leaves a plain Default mode. Byte 0 of the reply is the mode, and only SubCmd
        /// replies carry sub-commands after it, which are decoded into the mirror. The result is
        /// traced and stored, not returned.
        /// </summary>
        private void LoadCaptureMode()
        {
            bool available                                          = _deviceCaps[DevCapType.Duplex].Available;
            _currentCaptureMode.CaptureMode                         = CfgCaptureMode.CfgCaptureModeType.Default;
            _currentCaptureMode.DecisionPoint.Exists                = false;
            _currentCaptureMode.MicrOff.Exists                      = false;
            _currentCaptureMode.SideSelect.Exists                   = false;
            _currentCaptureMode.Omni.Exists                         = false;
            _currentCaptureMode.Omni.OmniZone.Clear();
            string capturemode                                      = string.Empty;
            byte[] indata                                           = GetConfig(RdmposCfgType.CaptureMode);
            if (indata == null)
            {
                capturemode = "None";
            }
            else
            {
                _currentCaptureMode.CaptureMode = (CfgCaptureMode.CfgCaptureModeType)indata[0];
                switch (_currentCaptureMode.CaptureMode)
                {
                    case CfgCaptureMode.CfgCaptureModeType.MicrOnly:
                        capturemode = "[MicrOnly]";
                        break;
                    case CfgCaptureMode.CfgCaptureModeType.ImageOnly:
                        capturemode = "[ImageOnly]";
                        break;
                    case CfgCaptureMode.CfgCaptureModeType.Default:
                        capturemode = "[Default]";
                        break;
                    case CfgCaptureMode.CfgCaptureModeType.SubCmd:
                        // Sub-command ids are two bytes, low byte first; with index at 2, the
                        // first id is built from bytes 1 and 2.
                        byte index              = 2;
                        capturemode             = "SubCmd - ";
                        while (index < indata.Length)
                        {
                            // The id is the high byte at index plus the low byte at index-1. Bytes
                            // 0x00 then 0x20 give 0x2000, MicrOff, the same pair SetCaptureMode
                            // writes for that sub-command.
                            CfgCaptureMode.CfgSubCmdType cmdid  = (CfgCaptureMode.CfgSubCmdType)((indata[index] << 8) + indata[index - 1]);
                            switch (cmdid)
                            {
                                // A MicrOff sub-command is recorded by switching the stored mode
                                // to ImageOnly rather than by setting MicrOff.Exists.
                                case CfgCaptureMode.CfgSubCmdType.MicrOff:
                                    _currentCaptureMode.CaptureMode = CfgCaptureMode.CfgCaptureModeType.ImageOnly;
                                    capturemode += "[MicrOff]";
                                    break;
                                // Side select and decision point each carry one value byte after
                                // the id, read by stepping index once more.
                                case CfgCaptureMode.CfgSubCmdType.SideSelect:
                                    index++;
                                    _currentCaptureMode.SideSelect.Cmd      = (CfgCaptureMode.CfgSubCmdSideSelectType)indata[index];
                                    _currentCaptureMode.SideSelect.Exists   = true;
                                    capturemode += "[SideSelect-" + _currentCaptureMode.SideSelect.ToString() + "]";
                                    break;
                                case CfgCaptureMode.CfgSubCmdType.DecisionPoint:
                                    index++;
                                    _currentCaptureMode.DecisionPoint.Cmd       = (CfgCaptureMode.CfgSubCmdDecisionPointType)indata[index];
                                    _currentCaptureMode.DecisionPoint.Exists    = true;
                                    capturemode += "[DecisionPoint-" + _currentCaptureMode.SideSelect.ToString() + "]";
                                    break;
                                // Each omni sub-command is followed by a zone record that
                                // LoadCaptureModeOmniZone parses, moving index past the record.
                                case CfgCaptureMode.CfgSubCmdType.OmniOcrA_AlphaNumeric:
                                    index++;
                                    _currentCaptureMode.Omni.Exists            = true;
                                    CfgCaptureMode.CfgOmniZone zoneA1          = LoadCaptureModeOmniZone(cmdid, ref indata, ref index);
                                    _currentCaptureMode.Omni.OmniZone.Add(zoneA1);
                                    capturemode += "[OmniOcrA_AlphaNumeric]";
                                    break;
                                case CfgCaptureMode.CfgSubCmdType.OmniOcrA_Numeric:
                                    index++;
                                    _currentCaptureMode.Omni.Exists            = true;
                                    CfgCaptureMode.CfgOmniZone zoneA2          = LoadCaptureModeOmniZone(cmdid, ref indata, ref index);
                                    _currentCaptureMode.Omni.OmniZone.Add(zoneA2);
                                    capturemode += "[OmniOcrA_Numeric]";
                                    break;
                                case CfgCaptureMode.CfgSubCmdType.OmniOcrB_AlphaNumeric:
                                    index++;
                                    _currentCaptureMode.Omni.Exists            = true;
                                    CfgCaptureMode.CfgOmniZone zoneB1          = LoadCaptureModeOmniZone(cmdid, ref indata, ref index);
                                    _currentCaptureMode.Omni.OmniZone.Add(zoneB1);
                                    capturemode += "[OmniOcrB_AlphaNumeric]";
                                    break;
                                case CfgCaptureMode.CfgSubCmdType.OmniOcrB_Numeric:
                                    index++;
                                    _currentCaptureMode.Omni.Exists            = true;
                                    CfgCaptureMode.CfgOmniZone zoneB2          = LoadCaptureModeOmniZone(cmdid, ref indata, ref index);
                                    _currentCaptureMode.Omni.OmniZone.Add(zoneB2);
                                    capturemode += "[OmniOcrB_Numeric]";
                                    break;
                                // An unrecognized id adds nothing, and the loop moves on by one
                                // byte.
                                default:
                                    break;
                            }
                            index++;
                        }
                        break;
                    default:
                        break;
                }
            }
            _loggerWorker.Trace(TRACENAME + "LoadCaptureMode - modes - " + capturemode);
        }

        /// <summary>
        /// Reads one zone record starting at index. First comes a byte whose top two bits hold the
        /// orientation and whose bit 0 holds the store-in-TIFF flag, then X, Y, W and H as 16-bit
        /// values in host byte order, then a zero-terminated id. index is passed by ref so the
        /// caller continues after the record.
        /// </summary>
        private CfgCaptureMode.CfgOmniZone LoadCaptureModeOmniZone(CfgCaptureMode.CfgSubCmdType subcmd, ref byte[] reply, ref byte index)
        {
            CfgCaptureMode.CfgOmniZone omnizone = new CfgCaptureMode.CfgOmniZone();
            omnizone.Cmd = subcmd;
            byte orientation_storeintiff = reply[index];
            // Masking with 0xc0 keeps only the orientation bits, which ConvertOrientationToByte
            // produces as 0x40, 0x80 or 0xc0 for 90, 180 and 270 degrees. A byte of 0xc1 gives
            // orientation 0xc0 with StoreInTiff true.
            omnizone.Orientation = (byte)(orientation_storeintiff & 0xc0);
            omnizone.StoreInTiff = ((orientation_storeintiff & 0x01)>0);
            index++;
            omnizone.X           = BitConverter.ToInt16(reply, index);
            index += 2;
            omnizone.Y           = BitConverter.ToInt16(reply, index);
            index += 2;
            omnizone.W           = BitConverter.ToInt16(reply, index);
            index += 2;
            omnizone.H           = BitConverter.ToInt16(reply, index);
            index += 2;
            // When no zero byte follows, ReplyFindNull returns index itself, the length is 0 and
            // Id stays empty. Otherwise adding one makes both the decoded Id and the index step
            // cover the zero byte.
            int length           = ReplyFindNull(reply,index)-index;
            if(length>0)
            {
                length++;
                omnizone.Id      = _decoding.GetString(reply, index, length);
                index            += (byte)length;
            }
            return omnizone;
        }

        /// <summary>
        /// Returns the position of the first zero byte at or after start, scanning no further than
        /// position 254 because the counter is a byte. When none is found it returns start.
        /// </summary>
        private byte ReplyFindNull(byte[] bytearray, byte start)
        {
            byte result = 0;
            result = start;
            for (; result<255; result++)
            {
                if (bytearray[result] == 0)
                {
                    return result;
                }
            }
            return start;
        }

        /// <summary>
        /// Sends the 16-bit configuration id low byte first, so id 0x1234 becomes [0x34, 0x12]. The
        /// command status is ignored and outdata starts null, so callers must decide from the reply
        /// alone and handle null.
        /// </summary>
        private byte[] GetConfig(RdmposCfgType cfgid)
        {
            byte[] indata  = new byte[2];
            indata[0]           = (byte)(((UInt16)cfgid) & 0x00ff);
            indata[1]           = (byte)((((UInt16)cfgid) & 0xff00)>>8);
            byte[] outdata      = null;
            RdmposReplyType sr = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_GETCONFIGURATION, indata, ref outdata);
            return outdata;
        }

        /// <summary>
        /// Same as GetConfig with one extra selector byte, sent with command code 0x40 instead of
        /// the named configuration read.
        /// </summary>
        private byte[] GetConfigEx(RdmposCfgType cfgid, byte ex)
        {
            byte[] indata = new byte[3];
            indata[0]           = (byte)(((UInt16)cfgid) & 0x00ff);
            indata[1]           = (byte)((((UInt16)cfgid) & 0xff00) >> 8);
            indata[2]           = ex;
            byte[] outdata      = null;
            RdmposReplyType sr = _scannerApi.ExecuteCommand(0x40, indata, ref outdata);
            return outdata;
        }

        /// <summary>
        /// Applies the start detail in a fixed order. It clears the per-item detection flags,
        /// pushes franking, MICR font and TIFF byte order, then decides on a capture mode. Each
        /// device setting is copied into the configuration only after the device reports OK, so a
        /// failed set keeps the old value; for font and byte order the same difference then
        /// triggers another attempt at the next setup.
        /// </summary>
        private void ScannerSetup(StartOperationDetail startoperationdetail)
        {
            _loggerWorker.Trace(TRACENAME + "ScannerSetup");
            _detectedFeederSensor       = false;
            _detectedMidTrackSensor     = false;
            _detectedDoubleFeed         = false;
            _detectedDataLoss           = false;
            _detectedSignalButton       = false;
            if (startoperationdetail.Frank != null)
            {
                if (startoperationdetail.Frank.Enabled)
                {
                    if (startoperationdetail.Frank.Update)
                    {
                        // Offset and length are cast to byte, so values above 255 wrap: 300 is
                        // sent as 44.
                        if (SetFrankRegion((byte)startoperationdetail.Frank.RegionOffset, (byte)startoperationdetail.Frank.RegionLength))
                        {
                            _deviceConfiguration.FrankRegionLength      = startoperationdetail.Frank.RegionLength;
                            _deviceConfiguration.FrankRegionOffset      = startoperationdetail.Frank.RegionOffset;
                        }
                    }
                }
            }
            if (startoperationdetail.Micr != null)
            {
                if (startoperationdetail.Micr.Enabled)
                {
                    if (_deviceConfiguration.MicrFont != startoperationdetail.Micr.Font)
                    {
                        // Any font name other than E13b, unknown names included, selects Cmc7,
                        // while the stored name is the caller's string as given.
                        CfgMicrFontType font = (startoperationdetail.Micr.Font.Equals("E13b")) ? CfgMicrFontType.E13b : CfgMicrFontType.Cmc7;
                        if (SetMicrFont(font))
                        {
                            _deviceConfiguration.MicrFont           = startoperationdetail.Micr.Font;
                        }
                    }
                }
            }
            if (startoperationdetail.Image != null)
            {
                if (startoperationdetail.Image.Enabled)
                {
                    // The image format is kept locally only; no command is sent, and GetImageData
                    // later uses the format from its own ImageDetail.
                    if (_deviceConfiguration.ImageFormat != startoperationdetail.Image.Format)
                    {
                        _deviceConfiguration.ImageFormat    = startoperationdetail.Image.Format;
                        _loggerWorker.Trace(TRACENAME + "OperationSetup ImageFormat[" + _deviceConfiguration.ImageFormat + "]");
                    }
                    if (_deviceConfiguration.ImageEndian != startoperationdetail.Image.Endian)
                    {
                        // Little selects little-endian and every other value big-endian.
                        CfgTiffEndianType endian    = (startoperationdetail.Image.Endian.Equals("Little")) ? CfgTiffEndianType.Little : CfgTiffEndianType.Big;
                        if (SetTiffEndian(endian))
                        {
                            _deviceConfiguration.ImageEndian    = startoperationdetail.Image.Endian;
                        }
                    }
                    if (_deviceConfiguration.ImageCapture != startoperationdetail.Image.Surfaces)
                    {
                        _deviceConfiguration.ImageCapture       = startoperationdetail.Image.Surfaces;
                    }
                }
            }
            // Only these three start types carry a capture mode. ScanIdCard and the other types
            // keep whatever mode is already set.
            if (startoperationdetail.StartType.Equals("ScanSingleItem") || startoperationdetail.StartType.Equals("ScanBatchItems") || startoperationdetail.StartType.Equals("ScanDecisionItem"))
            {
                // The full mode is regenerated on every scan setup, which also refreshes the OCR
                // zone list. It is sent only when it differs field by field from the mirror of the
                // device's mode.
                CfgCaptureMode capturemode = GenerateNewCaptureMode(startoperationdetail);
                if (IsNewCaptureMode(capturemode))
                {
                    if (SetCaptureMode(capturemode))
                    {
                        _currentCaptureMode                     = capturemode;
                    }
                }
                else
                {
                    _loggerWorker.Trace(TRACENAME + "Capture Mode did not change");
                }
            }
            else
            {
                _loggerWorker.Trace(TRACENAME + "No Capture Mode for " + startoperationdetail.StartType.ToString());
            }
        }

        private void ScannerSetup(CompleteOperationDetail completeoperationdetail)
        {
            _loggerWorker.Trace(TRACENAME + "Method: ScannerSetup - Complete");
            if (completeoperationdetail.Frank != null)
            {
                if (completeoperationdetail.Frank.Enabled)
                {
                    if (completeoperationdetail.Frank.Update)
                    {
                        if (SetFrankRegion((byte)completeoperationdetail.Frank.RegionOffset, (byte)completeoperationdetail.Frank.RegionLength))
                        {
                            _deviceConfiguration.FrankRegionLength      = completeoperationdetail.Frank.RegionLength;
                            _deviceConfiguration.FrankRegionOffset      = completeoperationdetail.Frank.RegionOffset;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a fresh details object from the capabilities and configuration loaded just
        /// before, so it reflects the device at activation. Several capabilities are fixed here
        /// rather than read: display and K2 detection absent, endpoint available with Exit and
        /// Hold, feeder single, double feed absent. Clean-cycle data is loaded from disk and
        /// versions are gathered last.
        /// </summary>
        private void LoadScannerDetails()
        {
            _loggerWorker.Trace(TRACENAME + "LoadScannerDetails");
            _scannerDetail                              = new ScannerDetail();
            _scannerDetail.Id                           = SCANNERTYPE;
            _scannerDetail.MetaScannerType              = _deviceCaps[DevCapType.ModelName].Detail;
            _scannerDetail.MetaSerialNumber             = _deviceCaps[DevCapType.SerialNumber].Detail;
            _scannerDetail.MetaMerchant                 = _deviceConfiguration.Merchant;
            _scannerDetail.MetaOwnerCode                = _deviceConfiguration.OwnerCode;
            _scannerDetail.MetaItemScanCount            = _itemScanCount;
            _scannerDetail.MetaEndorserDotCount         = 0;
            _scannerDetail.MetaMsrSwipeCount            = 0;
            _scannerDetail.MetaIdCardScanCount          = 0;
            _scannerDetail.MetaLicenses                 = _deviceConfiguration.Licenses;
            CapDetail feeder                            = LoadCapFeeder();
            _scannerDetail.CapBoardId                   = LoadCapDefault(_deviceCaps[DevCapType.Board]);
            _scannerDetail.CapCommChannels              = LoadCapCommChannels();
            _scannerDetail.CapDisplay                   = LoadCapDefault(false, "None");
            _scannerDetail.CapDoubleFeedDetection       = LoadCapDoubleFeedDetection(feeder.Detail, _scannerDetail.MetaScannerType);
            _scannerDetail.CapDuplexImaging             = LoadCapDefault(_deviceCaps[DevCapType.Duplex]);
            _scannerDetail.CapEndorser                  = LoadCapDefault(_deviceCaps[DevCapType.Endorser]);
            _scannerDetail.CapEndpoint                  = LoadCapDefault(true, "(Exit, Hold)");
            _scannerDetail.CapFeeder                    = feeder;
            _scannerDetail.CapFranker                   = LoadCapDefault(_deviceCaps[DevCapType.Franker]);
            _scannerDetail.CapIdCardImaging             = LoadCapDefault(_deviceCaps[DevCapType.Camera]);
            _scannerDetail.CapK2Detection               = LoadCapDefault(false, "None");
            _scannerDetail.CapMicr                      = LoadCapMicr();
            _scannerDetail.CapMsr                       = LoadCapDefault(_deviceCaps[DevCapType.Msr]);
            _scannerDetail.CapNativeImaging             = LoadCapNativeImaging();
            _scannerDetail.CapPrinter                   = LoadCapDefault(_deviceCaps[DevCapType.Printer]);
            _scannerDetail.CapSignalButton              = LoadCapDefault(_deviceCaps[DevCapType.Indicator]);
            // The storage file name comes from MetaSerialNumber as the capability reported it,
            // because ValidateSerialNumber runs after this method.
            LoadCleanCyclesFromStorage();
            _scannerDetail.CleanPaperPath               = _cleanCycles.PaperPath;
            _scannerDetail.CleanGeneral                 = _cleanCycles.General;
            _scannerDetail.CleanMsr                     = _cleanCycles.Msr;
            _scannerDetail.CleanPrinter                 = _cleanCycles.Printer;
            _scannerDetail.CleanFeedRoller              = _cleanCycles.FeedRoller;
            _scannerDetail.CleanMainRoller              = _cleanCycles.MainRoller;

            LoadCapVersions();
        }

        /// <summary>
        /// Fills eight fixed slots in order: the entry executable, this library, three companion
        /// libraries read from this library's folder, the USB capability detail, the firmware
        /// string and the operating system. Any exception, such as a missing library file or an
        /// assembly without a description attribute, is logged as a warning and leaves the
        /// remaining slots null.
        /// </summary>
        private void LoadCapVersions()
        {
            _loggerWorker.Trace(TRACENAME + "LoadCapVersions");
            try
            {  
                _scannerDetail.Versions                    = new VersionData[8];
                int index                                   = 0;
                string activepath                           = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                _scannerDetail.Versions[index]              = new VersionData();
                _scannerDetail.Versions[index].Name         = System.Reflection.Assembly.GetEntryAssembly().GetName().Name + ".exe";
                _scannerDetail.Versions[index].Version      = System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
                _scannerDetail.Versions[index].Description  = ((System.Reflection.AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetEntryAssembly(), typeof(System.Reflection.AssemblyDescriptionAttribute))).Description;

                index++;
                _scannerDetail.Versions[index]              = new VersionData();
                _scannerDetail.Versions[index].Name         = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + ".dll";
                _scannerDetail.Versions[index].Version      = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                _scannerDetail.Versions[index].Description  = ((System.Reflection.AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyDescriptionAttribute))).Description;

                index++;
                _scannerDetail.Versions[index]              = new VersionData();
                _scannerDetail.Versions[index].Name         = "WelleNex.dll";
                _scannerDetail.Versions[index].Version      = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(activepath, "WelleNex.dll")).FileVersion;
                _scannerDetail.Versions[index].Description  = "QUARORO SCI - Workflow Manager";

                index++;
                _scannerDetail.Versions[index]              = new VersionData();
                _scannerDetail.Versions[index].Name         = "QuaroroTp2Api.dll";
                _scannerDetail.Versions[index].Version      = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(activepath, "QuaroroTp2Api.dll")).FileVersion;
                _scannerDetail.Versions[index].Description  = "QUARORO SCI - Tp2 Scanner Api";

                index++;
                _scannerDetail.Versions[index]              = new VersionData();
                _scannerDetail.Versions[index].Name         = "Usb";
                _scannerDetail.Versions[index].Version      = _deviceCaps[DevCapType.Usb].Detail;
                _scannerDetail.Versions[index].Description  = "Scanner USB";

                index++;
                _scannerDetail.Versions[index]              = new VersionData();
                _scannerDetail.Versions[index].Name         = "Rcp";
                // GetImageData later looks this Rcp entry up by name. The string is the one from
                // the last full status reply before details were built.
                _scannerDetail.Versions[index].Version      = _rcpVersionString;
                _scannerDetail.Versions[index].Description  = "Scanner Resident Control Program";

                index++;
                _scannerDetail.Versions[index]              = new VersionData();
                _scannerDetail.Versions[index].Name         = "QuaroroScanUtil.dll";
                _scannerDetail.Versions[index].Version      = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(activepath, "QuaroroScanUtil.dll")).FileVersion;
                _scannerDetail.Versions[index].Description  = "Quaroro Scanner Data Utillity";

                OSVersion osV = new OSVersion();
                index++;
                _scannerDetail.Versions[index]              = new VersionData();
                _scannerDetail.Versions[index].Name         = "OS";
                _scannerDetail.Versions[index].Version      = osV.GetOSInfo();
                _scannerDetail.Versions[index].Description  = "Operation System";
            }
            catch(Exception e)
            {
                _loggerWorker.LogWarning(TRACENAME + "LoadCapVersions" + e.Message);
            }
        }

        /// <summary>
        /// Serial is listed before Usb: both available gives Serial, Usb; only USB gives Usb;
        /// neither gives None with Available false.
        /// </summary>
        private CapDetail LoadCapCommChannels()
        {
            CapDetail cap           = new CapDetail();
            cap.Detail              = "None";
            cap.Available           = (_deviceCaps[DevCapType.Usb].Available || _deviceCaps[DevCapType.Serial].Available);
            if(_deviceCaps[DevCapType.Serial].Available)
            {
                cap.Detail          = "Serial";
            }
            if(_deviceCaps[DevCapType.Usb].Available)
            {
                if(cap.Detail.Equals("None"))
                {
                    cap.Detail  = "Usb";
                }
                else
                {
                    cap.Detail  += ", Usb";
                }
            }
            return cap;
        }

        /// <summary>
        /// Always reports detail None and unavailable.
        /// </summary>
        private CapDetail LoadCapDoubleFeedDetection(string feeder, string model)
        {
            CapDetail cap       = new CapDetail();
            cap.Detail          = "None";
            cap.Available       = false;
            return cap;
        }

        private CapDetail LoadCapFeeder()
        {
            CapDetail cap       = new CapDetail();
            cap.Available       = true;
            cap.Detail          = "Single";
            return cap;
        }

        /// <summary>
        /// Normalizes the device's MICR font text. E13B or E-13B becomes E13b, the two-font forms
        /// become E13b, Cmc7, and any other text, None included, becomes None while Available still
        /// follows the capability list.
        /// </summary>
        private CapDetail LoadCapMicr()
        {
            CapDetail cap       = new CapDetail();
            cap.Available       = _deviceCaps[DevCapType.Micr].Available;
            switch(_deviceCaps[DevCapType.Micr].Detail)
            {
                case "E13B":
                case "E-13B":
                    cap.Detail = "E13b";
                    break;
                case "E13B,CMC7":
                case "E-13B,CMC-7":
                    cap.Detail = "E13b, Cmc7";
                    break;
                default:
                    cap.Detail = "None";
                    break;
            }
            return cap;
        }

        /// <summary>
        /// Availability follows the gray-depth capability; the detail is always Bilevel200.
        /// </summary>
        private CapDetail LoadCapNativeImaging()
        {
            CapDetail cap       = new CapDetail();
            cap.Available       = _deviceCaps[DevCapType.GrayDepth].Available;
            cap.Detail          = "Bilevel200";
            return cap;
        }

        private CapDetail LoadCapDefault(DevCap cap)
        {
            CapDetail cd        = new CapDetail();
            cd.Available        = cap.Available;
            cd.Detail           = cap.Detail;
            return cd;
        }

        private CapDetail LoadCapDefault(bool available, string detail)
        {
            CapDetail cd        = new CapDetail();
            cd.Available        = available;
            cd.Detail           = detail;
            return cd;
        }

        /// <summary>
        /// Called on every read of ScannerDetail so counters and configuration strings stay
        /// current; capabilities, versions and clean-cycle data are not refreshed here.
        /// </summary>
        private void UpdateScannerDetails()
        {
            _scannerDetail.MetaMerchant             = _deviceConfiguration.Merchant;
            _scannerDetail.MetaOwnerCode            = _deviceConfiguration.OwnerCode;
            _scannerDetail.MetaItemScanCount        = _itemScanCount;
            _scannerDetail.MetaMsrSwipeCount        = _scannerMsrCardSwipeCount;
            _scannerDetail.MetaLicenses             = _deviceConfiguration.Licenses;
        }

        /// <summary>
        /// Checks two driver service Enum keys under the local machine hive and returns true when
        /// either has a Count value above zero. A missing key or value gives false. Any exception,
        /// including a Count that is not a 32-bit integer, is logged and also gives false.
        /// </summary>
        private bool IsDetectedScanner()
        {
            try
            {
                _loggerWorker.Trace(TRACENAME + "Check registry entry for ustp2");
                using (RegistryKey ks = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\ustp2\Enum", false))
                if (ks != null)
                {
                    object rv = ks.GetValue("Count");
                    if (rv != null)
                    {
                        if (((int)rv) > 0)
                        {
                            _loggerWorker.Trace(TRACENAME + "Detected registry entry for ustp2");
                            return true;
                        }
                    }
                }
                _loggerWorker.Trace(TRACENAME + "No registry entry for ustp2 - no connection");
                _loggerWorker.Trace(TRACENAME + "Check registry entry for ustp2x64");
                using (RegistryKey ks = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\ustp2x64\Enum", false))
                if (ks != null)
                {
                    object rv = ks.GetValue("Count");
                    if (rv != null)
                    {
                        if (((int)rv) > 0)
                        {
                            _loggerWorker.Trace(TRACENAME + "Detected registry entry for ustp2x64");
                            return true;
                        }
                    }
                }
                _loggerWorker.Trace(TRACENAME + "No registry entry for ustp2x64 - no connection");
            }
            catch (System.Exception ex)
            {
                _loggerWorker.LogError("IsDetectedScanner", TRACENAME + "IsDetectedScanner EXCEPTION: " + ex.Message);
            }
            return false;
        }
        #endregion

        #region **** OCR Zone Results - Capture Mode ****
        /// <summary>
        /// Resets only Enabled and Data; the confidence bytes, id and font stay as they were.
        /// </summary>
        private void ClearOcrZoneResults()
        {
            for (int index = 0; index < 10; index++)
            {
                _ocrZoneResults[index].Enabled  = false;
                _ocrZoneResults[index].Data     = string.Empty;
            }
        }

        /// <summary>
        /// Ten is the fixed slot count, matching the ten zone fields GenerateNewCaptureMode reads.
        /// </summary>
        private void InitializeOcrZoneResults()
        {
            _ocrZoneResults = new OcrZoneResults[10];
            for (int index = 0; index < 10; index++)
            {
                _ocrZoneResults[index] = new OcrZoneResults();
            }
        }

        /// <summary>
        /// Compares field by field and returns true at the first difference. For decision point and
        /// side select only the Cmd values are compared, not Exists. Zones are compared by
        /// position, so the same zones in a different order count as a new mode, and zone details
        /// are checked only when the new mode has omni zones.
        /// </summary>
        private bool IsNewCaptureMode(CfgCaptureMode newcapturemode)
        {
            if (newcapturemode.CaptureMode != _currentCaptureMode.CaptureMode)
            {
                return true;
            }
            if (newcapturemode.SideSelect.Cmd != _currentCaptureMode.SideSelect.Cmd)
            {
                return true;
            }
            if (newcapturemode.DecisionPoint.Cmd != _currentCaptureMode.DecisionPoint.Cmd)
            {
                return true;
            }
            if (newcapturemode.MicrOff.Exists != _currentCaptureMode.MicrOff.Exists)
            {
                return true;
            }
            if (newcapturemode.Omni.Exists != _currentCaptureMode.Omni.Exists)
            {
                return true;
            }
            if (newcapturemode.Omni.Exists)
            {
                if (newcapturemode.Omni.OmniZone.Count != _currentCaptureMode.Omni.OmniZone.Count)
                {
                    return true;
                }
                for (int index = 0; index < newcapturemode.Omni.OmniZone.Count; index++)
                {
                    if (newcapturemode.Omni.OmniZone[index].Cmd != _currentCaptureMode.Omni.OmniZone[index].Cmd)
                    {
                        return true;
                    }
                    if (newcapturemode.Omni.OmniZone[index].H != _currentCaptureMode.Omni.OmniZone[index].H)
                    {
                        return true;
                    }
                    if (newcapturemode.Omni.OmniZone[index].Id != _currentCaptureMode.Omni.OmniZone[index].Id)
                    {
                        return true;
                    }
                    if (newcapturemode.Omni.OmniZone[index].Orientation != _currentCaptureMode.Omni.OmniZone[index].Orientation)
                    {
                        return true;
                    }
                    if (newcapturemode.Omni.OmniZone[index].StoreInTiff != _currentCaptureMode.Omni.OmniZone[index].StoreInTiff)
                    {
                        return true;
                    }
                    if (newcapturemode.Omni.OmniZone[index].W != _currentCaptureMode.Omni.OmniZone[index].W)
                    {
                        return true;
                    }
                    if (newcapturemode.Omni.OmniZone[index].X != _currentCaptureMode.Omni.OmniZone[index].X)
                    {
                        return true;
                    }
                    if (newcapturemode.Omni.OmniZone[index].Y != _currentCaptureMode.Omni.OmniZone[index].Y)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the franking region as a four-byte configuration record and returns whether the
        /// device answered OK; callers record the region only on true.
        /// </summary>
        private bool SetFrankRegion(byte offset, byte length)
        {
            byte[] indata   = new byte[4];
            indata[0]               = 40;
            indata[1]               = 125;
            indata[2]               = offset;
            indata[3]               = length;
            RdmposReplyType result  = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_SETCONFIGURATION, indata);
            _loggerWorker.Trace(TRACENAME + "SetFrankRegion(Offset:" + offset.ToString() + ", Length(" + length.ToString() + ") " + ((result == RdmposReplyType.RDMPOS_OK) ? "SUCCESS" : "FAILED"));
            return result == RdmposReplyType.RDMPOS_OK;
        }

        /// <summary>
        /// Sends the font as a single value byte after the two-byte header.
        /// </summary>
        private bool SetMicrFont(CfgMicrFontType micrfont)
        {
            byte[] indata   = new byte[3];
            indata[0]               = 42;
            indata[1]               = 93;
            indata[2]               = (byte)micrfont;
            RdmposReplyType result  = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_SETCONFIGURATION, indata);
            _loggerWorker.Trace(TRACENAME + "SetMicrFont(MicrFontType: " + micrfont.ToString() + ") " + ((result == RdmposReplyType.RDMPOS_OK) ? "SUCCESS" : "FAILED"));
            return result == RdmposReplyType.RDMPOS_OK;
        }

        /// <summary>
        /// Sends the 16-bit endian value low byte first, after the two-byte header.
        /// </summary>
        private bool SetTiffEndian(CfgTiffEndianType tiffendian)
        {
            byte[] indata   = new byte[4];
            indata[0]               = 41;
            indata[1]               = 109;
            UInt16 temp             = (UInt16)tiffendian;
            indata[2]               = (byte)(temp & 0x00ff);
            temp >>= 8;
            indata[3]               = (byte)(temp & 0x00ff);
            RdmposReplyType result  = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_SETCONFIGURATION, indata);
            _loggerWorker.Trace(TRACENAME + "SetTiffEndian(Endian: " + tiffendian.ToString() + ") " + ((result == RdmposReplyType.RDMPOS_OK) ? "SUCCESS" : "FAILED"));
            return result == RdmposReplyType.RDMPOS_OK;
        }

        /// <summary>
        /// Sends a fixed four-byte configuration record at activation. ScannerActivate does not
        /// check the returned result, so a failure shows only in the trace.
        /// </summary>
        private bool SetMicrAssist()
        {
            byte[] indata = new byte[4];
            indata[0] = 3;
            indata[1] = 207;
            indata[2] = 4;
            indata[3] = 1;
            RdmposReplyType result = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_SETCONFIGURATION, indata);
            _loggerWorker.Trace(TRACENAME + "SetMicrAssist(assist: OCRSOURCE_UNRECOG + UNRECOG_USEOCR) " + ((result == RdmposReplyType.RDMPOS_OK) ? "SUCCESS" : "FAILED"));
            return result == RdmposReplyType.RDMPOS_OK;
        }

        /// <summary>
        /// Serializes the mode into one configuration record: a two-byte header, the mode byte,
        /// then, for SubCmd, the MicrOff, decision point and side select sub-commands and each
        /// named omni zone. Sub-command ids go low byte first. The record is built in an oversized
        /// buffer, and only the bytes written are sent.
        /// </summary>
        private bool SetCaptureMode(CfgCaptureMode capturemode)
        {
            string modemessage          = string.Empty;
            int size                    = 3;
            if (capturemode.CaptureMode == CfgCaptureMode.CfgCaptureModeType.SubCmd)
            {
                size += ((capturemode.MicrOff.Exists) ? 2 : 0);
                size += ((capturemode.DecisionPoint.Exists) ? 3 : 0);
                size += ((capturemode.SideSelect.Exists) ? 3 : 0);
                // Zone records vary with id length, so any omni zone switches to a fixed 256-byte
                // work buffer instead of an exact size.
                size = (capturemode.Omni.Exists) ? 256 : size;
            }
            else
            {
                modemessage = capturemode.CaptureMode.ToString();
            }
            // With MicrOff, decision point and side select but no zones, size is 3+2+3+3 = 11
            // bytes: header, mode, 0x00 0x20, 0x00 0x61 plus value, 0x00 0x71 plus value.
            byte[] indata               = new byte[size];
            int index                   = 0;

            indata[index++]             = 9;
            indata[index++]             = 111;
            indata[index++]             = (byte)capturemode.CaptureMode;
            if (capturemode.CaptureMode == CfgCaptureMode.CfgCaptureModeType.SubCmd)
            {
                if (capturemode.MicrOff.Exists)
                {
                    modemessage         += "[SubCmd:MicrOff]";
                    indata[index++]     = 0x00;
                    indata[index++]     = 0x20;
                }
                if (capturemode.DecisionPoint.Exists)
                {
                    modemessage         += "[SubCmd:DecisionPoint:" + capturemode.DecisionPoint.Cmd.ToString() + "]";
                    indata[index++]     = 0x00;
                    indata[index++]     = 0x61;
                    indata[index++]     = (byte)capturemode.DecisionPoint.Cmd;
                }
                if (capturemode.SideSelect.Exists)
                {
                    modemessage         += "[SubCmd:SideSelect:" + capturemode.SideSelect.Cmd.ToString() + "]";
                    indata[index++]     = 0x00;
                    indata[index++]     = 0x71;
                    indata[index++]     = (byte)capturemode.SideSelect.Cmd;
                }
                if (capturemode.Omni.Exists)
                {
                    foreach (CfgCaptureMode.CfgOmniZone zone in capturemode.Omni.OmniZone)
                    {
                        // Zones with an empty id are left out. Zones from
                        // GenerateNewCaptureModeOmniZone always have one, because it substitutes
                        // ZONE plus the slot number.
                        if (!(zone.Id.Equals(string.Empty)))
                        {
                            modemessage     += "[SubCmd:Omni:" + zone.Cmd.ToString() + "]";
                            // Each zone record is 12 bytes followed by the id and a zero byte: cmd
                            // low and high, orientation with the store flag in bit 0, a zero byte,
                            // then X, Y, W and H low byte first. A zone named ZONE0 takes 18
                            // bytes.
                            indata[index++] = (byte)(((int)zone.Cmd) & 0xff);
                            indata[index++] = (byte)((((int)zone.Cmd) >> 8) & 0xff);
                            indata[index++] = (byte)(zone.Orientation | (zone.StoreInTiff ? 0x01 : 0x00));
                            indata[index++] = 0x00;
                            indata[index++] = (byte)(zone.X & 0xff);
                            indata[index++] = (byte)((zone.X >> 8) & 0xff);
                            indata[index++] = (byte)(zone.Y & 0xff);
                            indata[index++] = (byte)((zone.Y >> 8) & 0xff);
                            indata[index++] = (byte)(zone.W & 0xff);
                            indata[index++] = (byte)((zone.W >> 8) & 0xff);
                            indata[index++] = (byte)(zone.H & 0xff);
                            indata[index++] = (byte)((zone.H >> 8) & 0xff);
                            // The index moves by the id's character count, so this layout holds
                            // for ids whose characters each encode to one UTF-8 byte.
                            _encoding.GetBytes(zone.Id, 0, zone.Id.Length, indata, index);
                            index           = index + zone.Id.Length;
                            indata[index++] = 0x00;
                        }
                    }
                }
            }
            else
            {
                modemessage += "[" + capturemode.CaptureMode.ToString() + "]";
            }
            // Only the bytes written are copied out, so the 256-byte work buffer never pads the
            // record that is sent.
            byte[] outdata                          = new byte[index];
            System.Buffer.BlockCopy(indata, 0, outdata, 0, outdata.Length);
            RdmposReplyType result                  = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_SETCONFIGURATION, outdata);
            _loggerWorker.Trace(TRACENAME + "SetCaptureMode(" + modemessage + ") " + ((result == RdmposReplyType.RDMPOS_OK) ? "SUCCESS" : "FAILED"));
            return result == RdmposReplyType.RDMPOS_OK;
        }

        /// <summary>
        /// Always builds a SubCmd mode. Side select is two-sided when surfaces is Both and
        /// one-sided otherwise, MicrOff is set when MICR is disabled, a decision point is added,
        /// and there is one omni zone per enabled OCR zone. Image and Micr must be non-null, and
        /// Frank too unless the start type is ScanDecisionItem; otherwise a NullReferenceException
        /// is wrapped and thrown.
        /// </summary>
        private CfgCaptureMode GenerateNewCaptureMode(StartOperationDetail startoperationdetail)
        {
            CfgCaptureMode captureMode              = new CfgCaptureMode();
            captureMode.CaptureMode                 = CfgCaptureMode.CfgCaptureModeType.SubCmd;
            captureMode.SideSelect.Exists           = true;
            captureMode.SideSelect.Cmd              = (startoperationdetail.Image.Surfaces.Equals("Both")) ? CfgCaptureMode.CfgSubCmdSideSelectType.TwoSided : CfgCaptureMode.CfgSubCmdSideSelectType.OneSided;
            captureMode.MicrOff.Exists              = !(startoperationdetail.Micr.Enabled);
            // The shared zone id list is rebuilt here, so the ids WaitForItemComplete loads always
            // come from the latest setup.
            _omniZones.Clear();
            if (startoperationdetail.Image.Ocr != null)
            {
                if (startoperationdetail.Image.Ocr.Enabled)
                {
                    int idx             = 0;
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone0, captureMode.Omni);
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone1, captureMode.Omni);
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone2, captureMode.Omni);
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone3, captureMode.Omni);
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone4, captureMode.Omni);
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone5, captureMode.Omni);
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone6, captureMode.Omni);
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone7, captureMode.Omni);
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone8, captureMode.Omni);
                    GenerateNewCaptureModeOmniZone(idx++, startoperationdetail.Image.Ocr.Zone9, captureMode.Omni);
                }
            }
            // The decision point is always present: Hold for decision items, AutoFrank when
            // franking is enabled, otherwise None.
            captureMode.DecisionPoint.Exists        = true;
            if (startoperationdetail.StartType.Equals("ScanDecisionItem"))
            {
                captureMode.DecisionPoint.Cmd       = CfgCaptureMode.CfgSubCmdDecisionPointType.Hold;
            }
            else
            {
                if (startoperationdetail.Frank.Enabled)
                {
                    captureMode.DecisionPoint.Cmd   = CfgCaptureMode.CfgSubCmdDecisionPointType.AutoFrank;
                }
                else
                {
                    captureMode.DecisionPoint.Cmd   = CfgCaptureMode.CfgSubCmdDecisionPointType.None;
                }
            }

            return captureMode;
        }

        /// <summary>
        /// Adds nothing for a disabled zone. For an enabled one it records the caller's id in the
        /// shared list and builds the device zone, narrowing the coordinates to 16 bits and
        /// converting font and orientation.
        /// </summary>
        private void GenerateNewCaptureModeOmniZone(int zoneid, ZoneDetail zonedetail, CfgCaptureMode.CfgSubCmdOmni omni)
        {
            if (zonedetail.Enabled)
            {
                _omniZones.Add(zonedetail.Id);
                CfgCaptureMode.CfgOmniZone omniZone = new CfgCaptureMode.CfgOmniZone();
                omniZone.Cmd                    = ConvertOmniFontToSubCmd(zonedetail.Font);
                // An empty id is replaced by ZONE plus the slot number, so slot 3 becomes ZONE3;
                // the shared list still gets the caller's empty id.
                omniZone.Id                     = (zonedetail.Id.Equals(string.Empty))?"ZONE"+zoneid.ToString():zonedetail.Id;
                // The casts to short keep the low 16 bits, so 40000 becomes -25536.
                omniZone.X                      = (short)zonedetail.X;
                omniZone.Y                      = (short)zonedetail.Y;
                omniZone.W                      = (short)zonedetail.W;
                omniZone.H                      = (short)zonedetail.H;
                omniZone.StoreInTiff            = zonedetail.SaveToTiff;
                omniZone.Orientation            = ConvertOrientationToByte(zonedetail.Orientation);
                omni.OmniZone.Add(omniZone);
                omni.Exists                     = true;            
            }
        }

        /// <summary>
        /// Any other name falls back to the OcrA numeric sub-command.
        /// </summary>
        private CfgCaptureMode.CfgSubCmdType ConvertOmniFontToSubCmd(string omnifont)
        {
            switch (omnifont)
            {
                case "OcrANumeric":
                    {
                        return CfgCaptureMode.CfgSubCmdType.OmniOcrA_Numeric;
                    }
                case "OcrAAlphaNumeric":
                    {
                        return CfgCaptureMode.CfgSubCmdType.OmniOcrA_AlphaNumeric;
                    }
                case "OcrBAlphaNumeric":
                    {
                        return CfgCaptureMode.CfgSubCmdType.OmniOcrB_AlphaNumeric;
                    }
            }
            return CfgCaptureMode.CfgSubCmdType.OmniOcrA_Numeric;
        }

        /// <summary>
        /// Maps right-angle rotations onto the top two bits of the zone byte; any other value, such
        /// as 45 or -90, means no rotation.
        /// </summary>
        private byte ConvertOrientationToByte(int orientation)
        {
            switch (orientation)
            {
                case 90:
                    return 0x40;
                case 180:
                    return 0x80;
                case 270:
                    return 0xc0;
                default:
                    return 0x00;
            }
        }
        #endregion

        #region **** Scan ****
        /// <summary>
        /// Only a PaperPath cycle touches the device, readying it as for an item scan; MainRoller,
        /// FeedRoller and any other type begin without a command.
        /// </summary>
        private void BeginCleanCycle(string cleancycletype)
        {
            _loggerWorker.Trace(TRACENAME + "BeginCleanCycle - cleancycletype " + cleancycletype);
            switch (cleancycletype)
            {
                case "PaperPath":
                    {
                        BeginItemScan();
                        break;
                    }
                case "MainRoller":
                    {
                        break;
                    }
                case "FeedRoller":
                    {
                        break;
                    }
            }
            return;
        }

        /// <summary>
        /// Reads fresh status first. When the device is idle in standby, meaning Standby is set and
        /// Inprogress is clear, the Standby bit is cleared on the device. When a scan is already in
        /// progress or Standby is not set, nothing is sent.
        /// </summary>
        private void BeginItemScan()
        {
            _loggerWorker.Trace(TRACENAME + "BeginItemScan");
            RdmposReplyType scanreply = GetStatus();
            if (scanreply != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException("RDMPOS_CMD_GETSTATUS: " + scanreply.ToString(), "Check scanner power and connection");
            }
            if (IsStatusBitSet(DeviceStatusType.Standby))
            {
                if (!IsStatusBitSet(DeviceStatusType.Inprogress))
                {
                    byte[] outdata = new byte[1];
                    outdata[0] = (byte)RdmposStat.RDMPOS_CHSTAT_STANDBY;
                    scanreply = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_CLEARSTATUS, outdata);
                    if (scanreply != RdmposReplyType.RDMPOS_OK)
                    {
                        throw new ScannerException("RDMPOS_CMD_CLEARSTATUS: " + scanreply.ToString(), "Check scanner power and connection");
                    }
                }
            }
        }

        /// <summary>
        /// Waits in two stages: Inprogress within the caller's interval, then Done within 15
        /// seconds. A failure at either stage, including a failed status command, becomes a
        /// [Timeout] exception; after that the error flags are checked. For a positive interval the
        /// item buffers are loaded, then each OCR zone from the last setup; activation passes 0, so
        /// nothing is fetched.
        /// </summary>
        private void WaitForItemComplete(int waitinterval)
        {
            _loggerWorker.Trace(TRACENAME + "WaitForItemComplete [waitinterval: " + waitinterval.ToString() + " ms]");
            bool waited = true;
            if (WaitForStatusBit(DeviceStatusType.Inprogress, waitinterval, "Scan"))
            {
                // 15000 ms gives up to 76 polls with 74 sleeps of 200 ms, about 14.8 seconds.
                if (WaitForStatusBit(DeviceStatusType.Done, 15000, "Scan"))
                {
                    waited = false;
                }
            }
            ThrowScanErrorDetails(waited);
            // The logger's trace flag is switched on after any item that completed without error.
            _loggerWorker.TraceLevelLogging = true;
            if (waitinterval > 0)
            {
                LoadDataBuffers(true, false);
                foreach( string zoneid in _omniZones)
                {
                    _scannerApi.LoadOmniZone(zoneid);
                }
            }
        }

        /// <summary>
        /// Polls the document sensor once with no sleep and throws [Timeout] at once if the sensor
        /// is not set, so a caller that wants to wait longer has to call again.
        /// </summary>
        private void WaitForDocDetect()
        {
            _loggerWorker.Trace(TRACENAME + "WaitForDocDetect");
            _detectedFeederSensor       = WaitForStatusBit(DeviceStatusType.DocSensor, 0, "Scan");
            ThrowScanErrorDetails(!_detectedFeederSensor);
            if (_detectedFeederSensor)
            {
                _loggerWorker.TraceLevelLogging = true;
            }
        }

        /// <summary>
        /// A timeout wins over everything, and without the error bit the method returns quietly.
        /// With the error bit set, the flags are checked in priority order (scanner, track, MICR,
        /// image capture) and the first match throws with a matching hint. The first three fetch a
        /// 16-bit detail code from the device for the message, and any other error flag falls
        /// through to the last throw.
        /// </summary>
        private void ThrowScanErrorDetails(bool timeout)
        {
            if (timeout)
            {
                throw new ScannerException("[Timeout]", "Try again");
            }
            if (!_detectedError)
            {
                return;
            }
            int errordetails = 0;
            if ((_scanStatusErrorFlags & (UInt32)DeviceErrorStatusType.ScannerFault) != 0)
            {
                errordetails = GetErrorDetails((byte)ErrorModuleType.Scanner);
                throw new ScannerException("ScannerFault: 0x" + errordetails.ToString("X4"), "Check scanner power and connection");
            }
            if ((_scanStatusErrorFlags & (UInt32)DeviceErrorStatusType.TrackFault) != 0)
            {
                errordetails = GetErrorDetails((byte)ErrorModuleType.Track);
                throw new ScannerException("TrackFault: 0x" + errordetails.ToString("X4"), "Remove any paper from the track");
            }
            if ((_scanStatusErrorFlags & (UInt32)DeviceErrorStatusType.MicrProcessing) != 0)
            {
                errordetails = GetErrorDetails((byte)ErrorModuleType.Micr);
                throw new ScannerException("MicrFault: 0x" + errordetails.ToString("X4"), "Reorient paper and scan again");
            }
            if ((_scanStatusErrorFlags & (UInt32)DeviceErrorStatusType.ImageCapture) != 0)
            {
                throw new ScannerException("ImageCapture: 0x" + errordetails.ToString("X4"), "Remove paper and scan again");
            }
            throw new ScannerException(_scannerError.ToString(), "Check scanner power and connection");
        }

        /// <summary>
        /// Returns reply bytes 0 and 1 as a 16-bit value with byte 1 high, so [0x05, 0x02] gives
        /// 0x0205, which the X4 format prints as 0205. A failed command or a reply shorter than two
        /// bytes gives 0.
        /// </summary>
        private int GetErrorDetails(byte module)
        {
            int details         = 0;
            byte[] outdata      = new byte[1];
            byte[] indata       = null;
            outdata[0]          = module;
            RdmposReplyType sr  = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_GETERRORDETAILS, outdata, ref indata);
            if (sr == RdmposReplyType.RDMPOS_OK)
            {
                if (indata != null)
                {
                    if (indata.Length > 1)
                    {
                        details = indata[1] << 8;
                        details += indata[0];
                    }
                }
            }
            return details;
        }

        /// <summary>
        /// Finishes a held decision item: buffers are fetched first when the caller asks for any,
        /// then the item is ejected. A rejected item is force-ejected and the thread sleeps two
        /// seconds. An accepted item exits, or is franked when franking is enabled. A failed eject
        /// throws.
        /// </summary>
        private void CompleteDecisionItemScan(bool accept, int resolution, byte databufferids, PhysicalEndorsementDetail endorsementdetail, FrankDetail frankdetail)
        {
            _loggerWorker.Trace(TRACENAME + "CompleteDecisionItemScan()");
            if (databufferids > 0)
            {
                LoadDataBuffers(true, false);
            }
            byte[] outdata          = null;
            RdmposReplyType scanreply       = RdmposReplyType.RDMPOS_OK;
            if (!accept)
            {
                outdata                     = new byte[1];
                outdata[0]                      = (byte)RdmposEjectType.RDMPOS_EJECT_FORCE;
                scanreply                       = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_EJECT, outdata);
                if (scanreply != RdmposReplyType.RDMPOS_OK)
                {
                    throw new ScannerException("RDMPOS_CMD_EJECT:" + scanreply.ToString(), "Check scanner power and connection");
                }
                System.Threading.Thread.Sleep(2000);
            }
            else
            {
                bool frankenabled   = ((frankdetail != null) && frankdetail.Enabled);
                bool frankupdate    = ((frankdetail != null) && frankdetail.Update);
                // With franking enabled and a region update requested, the eject carries five
                // bytes: eject type, a zero, a fixed value, offset and length. The byte casts wrap
                // values above 255.
                if (frankenabled && frankupdate)
                {
                    outdata                 = new byte[5];
                    outdata[1]                  = 0;
                    outdata[2]                  = 161;
                    outdata[3]                  = (byte)frankdetail.RegionOffset;
                    outdata[4]                  = (byte)frankdetail.RegionLength;
                }
                else
                {
                    outdata                 = new byte[1];
                }
                if (frankenabled)
                {
                    outdata[0]                  = (byte)RdmposEjectType.RDMPOS_EJECT_FRANK;
                }
                else
                {
                    outdata[0]                  = (byte)RdmposEjectType.RDMPOS_EJECT_EXIT;
                }
                scanreply               = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_EJECT, outdata);
                if (scanreply != RdmposReplyType.RDMPOS_OK)
                {
                    throw new ScannerException("RDMPOS_CMD_EJECT:" + scanreply.ToString(), "Check scanner power and connection");
                }
            }
        }

        private void EndItemScan()
        {
            _loggerWorker.Trace(TRACENAME + "EndItemScan");
            GoStandby();
        }

        /// <summary>
        /// Same steps as Reset: a forced eject only if the last snapshot showed the mid-track
        /// sensor, then GoStandby.
        /// </summary>
        private void RecoverScan()
        {
            _loggerWorker.Trace(TRACENAME + "RecoverScan");
            if (_detectedMidTrackSensor)
            {
                ClearTrack();
            }
            GoStandby();
        }

        /// <summary>
        /// Asks the API for the front, back and MICR buffers of the current item. A partial fetch
        /// is only traced and never thrown, so the scan carries on.
        /// </summary>
        private void LoadDataBuffers(bool loadbothimages, bool loadmicr)
        {
            bool fetchedfront = false;
            bool fetchedback = false;
            bool fetchedmicr = false;
            if (!_scannerApi.LoadItemBuffers(ref fetchedfront, ref fetchedback, ref fetchedmicr))
            {
                string msg = "Failed to gather all data. ";
                if(!fetchedfront)
                {
                    msg += "[Front Image Buffer missing]";
                }
                if (!fetchedback)
                {
                    msg += "[Back Image Buffer missing]";
                }
                if (!fetchedmicr)
                {
                    msg += "[Micr Buffer missing]";
                }
                _loggerWorker.Trace(TRACENAME + msg);
            }
            _loggerWorker.Trace(TRACENAME + "LoadDataBuffers complete");
        }
        #endregion

        #region **** Msr ****
        /// <summary>
        /// Purges any earlier MSR result on the device, then refreshes the status snapshot; either
        /// command failing throws.
        /// </summary>
        private void BeginMsrSwipe()
        {
            _loggerWorker.Trace(TRACENAME + "BeginMsrSwipe");
            byte[] outdata          = new byte[1];
            outdata[0]              = (byte)RdmposStat.RDMPOS_CHSTAT_PURGEMSR;
            RdmposReplyType scanreply       = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_CLEARSTATUS, outdata);
            if (scanreply != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException("RDMPOS_CMD_CLEARSTATUS: " + scanreply.ToString(), "Check scanner power and connection");
            }
            scanreply               = GetStatus();
            if (scanreply != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException("RDMPOS_CMD_GETSTATUS: " + scanreply.ToString(), "Check scanner power and connection");
            }
        }

        /// <summary>
        /// Waits for the MSR completion bit; with 0 this is a single poll. A timeout throws
        /// [Timeout], which LoadScannerStatusState tolerates during activation.
        /// </summary>
        private void WaitForMsrComplete(int waitinterval)
        {
            _loggerWorker.Trace(TRACENAME + "WaitForMsrComplete [waitinterval: " + waitinterval.ToString() + " ms]");
            if (!WaitForStatusBit(DeviceStatusType.MsrProcessingComplete, waitinterval, "MSR"))
            {
                throw new ScannerException("[Timeout]", "Operation cancelled");
            }
            _scannerMsrCardSwipeCount++;
        }

        /// <summary>
        /// A single poll: ending a swipe throws [Timeout] unless the completion bit is set at that
        /// moment.
        /// </summary>
        private void EndMsrSwipe()
        {
            _loggerWorker.Trace(TRACENAME + "EndMsrSwipe");
            WaitForMsrComplete(0);
        }

        /// <summary>
        /// MSR recovery is skipped on devices whose capability list shows no available MSR.
        /// </summary>
        private void RecoverMsr()
        {
            if (!_deviceCaps[DevCapType.Msr].Available)
            {
                return;
            }            
            _loggerWorker.Trace(TRACENAME + "RecoverMsr");
            GoStandby();
        }
        #endregion

        #region **** Private Methods ****
        /// <summary>
        /// Polls GetStatus, sleeping 200 ms before each poll while more than 200 ms of budget
        /// remain, and deducts 200 ms after each unmet poll. A budget of 0 gives one poll, 200
        /// gives two back-to-back polls, 1000 gives six polls with four sleeps, and -1 gives one
        /// poll.
        /// </summary>
        private bool WaitForStatusBit(DeviceStatusType statusbit, int waitinterval, string operation)
        {
            while (true)
            {
                if (waitinterval > 200)
                {
                    System.Threading.Thread.Sleep(200);
                }
                RdmposReplyType scanreply;
                scanreply               = GetStatus();
                // A failed status command ends the wait with false, which callers cannot tell
                // apart from a timeout.
                if (scanreply != RdmposReplyType.RDMPOS_OK)
                {
                    return false;
                }
                if (IsStatusBitSet(statusbit))
                {
                    break;
                }
                waitinterval -= 200;
                if (waitinterval < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Tests the cached snapshot only, so callers that need the current state poll first.
        /// Aliased values such as AuxDocSensor and MidTrackSensor test the same bit.
        /// </summary>
        private bool IsStatusBitSet(DeviceStatusType status)
        {
            return ((_scannerScanStatus & ((UInt32)status)) > 0);
        }

        /// <summary>
        /// Completes the Done handshake and clears results before checking standby. Done is set if
        /// the snapshot lacks it, then cleared, results are purged and status is re-read; if
        /// Standby is missing afterwards, the method throws. The set and clear commands only log
        /// their results, so the final Standby check decides success.
        /// </summary>
        private void GoStandby()
        {
            _loggerWorker.Trace(TRACENAME + "GoStandby()");
            if (!IsStatusBitSet(DeviceStatusType.Done))
            {
                SetDone();
            }
            ClearDone();
            Purge();
            RdmposReplyType scanreply;
            scanreply                   = GetStatus();
            if (scanreply != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException("RDMPOS_CMD_GETSTATUS: " + scanreply.ToString(), "Check scanner power and connection");
            }
            if (!IsStatusBitSet(DeviceStatusType.Standby))
            {
                throw new ScannerException("RDMPOS_CMD_GETSTATUS: Standby not set", "Operation cancelled");
            }
        }

        private void SetDone()
        {
            byte[] outdata       = new byte[1];
            outdata[0] = (byte)RdmposStat.RDMPOS_CHSTAT_DONE;
            RdmposReplyType result      = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_SETSTATUS, outdata);
            _loggerWorker.Trace(TRACENAME + "SetDone() " + result.ToString());
        }

        private void ClearDone()
        {
            byte[] outdata      = new byte[1];
            outdata[0]          = (byte)RdmposStat.RDMPOS_CHSTAT_DONE;
            RdmposReplyType result      = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_CLEARSTATUS, outdata);
            _loggerWorker.Trace(TRACENAME + "ClearDone() " + result.ToString());
        }

        /// <summary>
        /// Clears image, MICR and OCR results if any of their completion bits is set, then clears
        /// MSR results separately.
        /// </summary>
        private void Purge()
        {
            // The purge checks use the snapshot taken before GoStandby's SetDone and ClearDone,
            // since nothing re-reads status in between.
            byte[] outdata      = new byte[1];
            if (IsStatusBitSet(DeviceStatusType.MicrProcessingComplete) || IsStatusBitSet(DeviceStatusType.ImageCaptureComplete) || IsStatusBitSet(DeviceStatusType.OcrProcessingComplete) || IsStatusBitSet(DeviceStatusType.ImageProcessingComplete))
            {
                outdata[0]      = (byte)RdmposStat.RDMPOS_CHSTAT_PURGE;
                RdmposReplyType result      = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_CLEARSTATUS, outdata);
                _loggerWorker.Trace(TRACENAME + "Purge() " + result.ToString());
            }
            if (IsStatusBitSet(DeviceStatusType.MsrProcessingComplete))
            {
                outdata[0]      = (byte)RdmposStat.RDMPOS_CHSTAT_PURGEMSR;
                RdmposReplyType result      = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_CLEARSTATUS, outdata);
                _loggerWorker.Trace(TRACENAME + "PurgeMsr() " + result.ToString());
            }
        }

        /// <summary>
        /// Force-ejects (ForceEject itself waits 2.5 seconds), re-reads status, and throws if the
        /// mid-track sensor bit is still set.
        /// </summary>
        private void ClearTrack()
        {
            ForceEject();
            RdmposReplyType scanreply           = GetStatus();
            if (scanreply != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException("RDMPOS_CMD_GETSTATUS: " + scanreply.ToString(), "Check scanner power and connection");
            }
            if (IsStatusBitSet(DeviceStatusType.AuxDocSensor))
            {
                throw new ScannerException("RDMPOS_CMD_GETSTATUS: MidTrackSensor is set)", "Remove any paper from the track");
            }
            _loggerWorker.Trace(TRACENAME + "ClearTrack - CLEARED");
        }

        /// <summary>
        /// Returns the command status and, when the reply has at least 21 bytes, refreshes the
        /// cached state: firmware version from bytes 0 to 2, status bits from 3 to 6, error flags
        /// from 9 and 10, item count from 17 to 20, multi-byte values in host byte order. A shorter
        /// or missing reply leaves the previous snapshot as it was while still returning OK.
        /// </summary>
        private RdmposReplyType GetStatus()
        {
            byte[] indata               = null;
            RdmposReplyType result      = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_GETSTATUS, null, ref indata);
            if (result != RdmposReplyType.RDMPOS_OK)
            {
                return result;
            }
            if (indata != null)
            {
                if (indata.Length > 20)
                {
                    _scanStatusErrorFlags       = BitConverter.ToUInt16(indata, 9);
                    // rcp version (int24)      = indata[0], indata[1], indata[2]
                    _rcpVersionString           = indata[2].ToString("X02") + "." + indata[1].ToString("X02") + "." + indata[0].ToString("X02");
                    _rcpVersion                 = 0;
                    // Builds the 24-bit version high byte first, starting from byte 2: bytes
                    // [0x00, 0x05, 0x05] give 0x05, then 0x0505, then 0x050500, and the string
                    // 05.05.00.
                    for (int index = 2; index >= 0; index--)
                    {
                        _rcpVersion <<= 8;
                        _rcpVersion += indata[index];
                    }
                    _scannerScanStatus          = BitConverter.ToUInt32(indata, 3);
                    // The derived flags are computed after the new status bits are stored, because
                    // IsStatusBitSet reads that field.
                    _scannerMsrStatus           = (UInt32)((IsStatusBitSet(DeviceStatusType.MsrProcessingComplete)) ? 1 : 0);
                    _detectedError              = IsStatusBitSet(DeviceStatusType.Error);
                    _detectedMidTrackSensor     = IsStatusBitSet(DeviceStatusType.AuxDocSensor);
                    _itemScanCount              = BitConverter.ToInt32(indata, 17);
                }
            }
            return result;
        }

        /// <summary>
        /// A failed eject throws; on success the thread sleeps 2.5 seconds before returning.
        /// </summary>
        private void ForceEject()
        {
            _loggerWorker.Trace(TRACENAME + "ForceEject");
            byte[] outdata      = new byte[1];
            outdata[0]          = (byte)RdmposEjectType.RDMPOS_EJECT_FORCE;
            RdmposReplyType result      = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_EJECT, outdata);
            if (result != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException("ForceEject: " + result.ToString(), "Clear the track of paper");
            }
            System.Threading.Thread.Sleep(2500);
        }

        /// <summary>
        /// Returns null when MICR is disabled or the API has no codeline, and a MicrData with only
        /// the line set when the line is empty. micrdetail.Font must name a MicrFontType member,
        /// E13b or Cmc7, or Enum.Parse throws. The parsed fields are trimmed copies, taken only
        /// when Parse is requested.
        /// </summary>
        private MicrData GetMicrData(MicrDetail micrdetail, string imagefilename)
        {
            _loggerWorker.Trace(TRACENAME + "GetMicrData");
            MicrData myMicrData         = null;
            if (!micrdetail.Enabled)
            {
                return myMicrData;
            }
            MicrFontType font                       = (MicrFontType)Enum.Parse(typeof(MicrFontType), micrdetail.Font);
            EC_MICRDATA micrdata;
            if (!_scannerApi.GetCodeline((int)font, out micrdata))
            {
                return myMicrData;
            }
            myMicrData                              = new MicrData();
            myMicrData.MicrLine                     = (font==MicrFontType.Cmc7)?micrdata.RawCodeline.Replace('<','#'):micrdata.RawCodeline;       // cmc7 stop char is '<'; change to '#'
            if (myMicrData.MicrLine.Equals(string.Empty))
            {
                return myMicrData;
            }

            if (micrdetail.Parse)
            {
                myMicrData.ParsedMicr               = new ParsedMicrData();
                myMicrData.ParsedMicr.AccountNumber     = micrdata.AccountNumber.Trim();
                myMicrData.ParsedMicr.Amount            = micrdata.Amount.Trim();
                myMicrData.ParsedMicr.BankNumber        = micrdata.BankNumber.Trim();
                myMicrData.ParsedMicr.CheckNumber       = micrdata.CheckNumber.Trim();
                myMicrData.ParsedMicr.EPC               = micrdata.EPC.Trim();
                myMicrData.ParsedMicr.OnUs              = micrdata.OnUs.Trim();
                myMicrData.ParsedMicr.SerialNumber      = micrdata.SerialNumber.Trim();
                myMicrData.ParsedMicr.TranCode          = micrdata.TranCode.Trim();
                myMicrData.ParsedMicr.TransitNumber     = micrdata.TransitNumber.Trim();
            }
            return myMicrData;
        }

        /// <summary>
        /// Builds the API request from the image detail, the metadata and the device state, fetches
        /// the image, optionally converts it to BMP, and returns it inline as Base64 or written to
        /// the given file. Surface and color, and for virtual endorsements the edge and type, are
        /// parsed as enum names and throw on anything else.
        /// </summary>
        private ImageData GetImageData(ImageDetail imagedetail, string surface, MetaDataDetail metadatadetail, string imagefilename)
        {
            _loggerWorker.Trace(TRACENAME + "GetImageData(" + surface + ", " + imagedetail.Format + ")");
            ImageDataParams imagedataparams     = new ImageDataParams();
            ImageSurfaceType surfaceid          = (ImageSurfaceType)Enum.Parse(typeof(ImageSurfaceType), surface);
            imagedataparams.Surface                 = (UInt32)surfaceid;
            imagedataparams.IsCardScan              = false;
            ImageColorType color                    = (ImageColorType)Enum.Parse(typeof(ImageColorType), imagedetail.Color);
            imagedataparams.Color                   = (UInt32)color;
            imagedataparams.IsCompressed            = imagedetail.Compressed;
            // Reads the Rcp entry from the version list built at activation, so this call needs
            // ScannerDetail to exist.
            imagedataparams.Firmware                = SolveVik.GetVersionByName("Rcp", _scannerDetail.Versions);
            imagedataparams.IsIntel                 = imagedetail.Endian.Equals("Little");
            imagedataparams.IsIqa                   = imagedetail.IqaEnabled;
            imagedataparams.Resolution              = (UInt32)imagedetail.Resolution;
            imagedataparams.ThresholdId             = 0;
            imagedataparams.JpegConstraints         = new JpegConstraints();
            // Front uses the front constraints; every other surface name uses the back ones.
            JpegDetail jpegdetail                   = (surface.Equals("Front")) ? imagedetail.JpegConstraintsFront : imagedetail.JpegConstraintsBack;
            if (jpegdetail != null)
            {
                imagedataparams.JpegConstraints.Enabled         = jpegdetail.Enabled;
                if (jpegdetail.Enabled)
                {
                    imagedataparams.JpegConstraints.Quality         = (UInt32)jpegdetail.Quality;
                    imagedataparams.JpegConstraints.QualityMax      = (UInt32)jpegdetail.QualityMax;
                    imagedataparams.JpegConstraints.QualityMin      = (UInt32)jpegdetail.QualityMin;
                    imagedataparams.JpegConstraints.SizeMax         = (UInt32)jpegdetail.SizeMax;
                    imagedataparams.JpegConstraints.SizeMin         = (UInt32)jpegdetail.SizeMin;
                }
            }
            else
            {
                imagedataparams.JpegConstraints.Enabled         = false;
            }
            imagedataparams.Irn                     = metadatadetail.Irn;
            imagedataparams.KeyedAmount             = metadatadetail.Amount;
            imagedataparams.Merchant                = metadatadetail.Merchant;
            imagedataparams.MicrLine                = metadatadetail.Micrline;
            imagedataparams.OwnerCode               = metadatadetail.Ownercode;
            imagedataparams.VirtualEndorsement      = new VirtualEndorsement();
            imagedataparams.VirtualEndorsement.Enabled = false;
            if (metadatadetail.VirtualEndorsement != null)
            {
                if (String.IsNullOrWhiteSpace(metadatadetail.VirtualEndorsement.Base64Data))
                {
                    imagedataparams.VirtualEndorsement.Enabled  = false;
                }
                // The endorsement is enabled exactly when the metadata's Enabled flag is set, and
                // in that case all its fields are copied.
                if (metadatadetail.VirtualEndorsement.Enabled)
                {
                    imagedataparams.VirtualEndorsement.Enabled       = true;
                    imagedataparams.VirtualEndorsement.Orientation   = metadatadetail.VirtualEndorsement.Orientation;
                    EndorsementEdgeType edgetype                = (EndorsementEdgeType)Enum.Parse(typeof(EndorsementEdgeType), metadatadetail.VirtualEndorsement.ReferenceEdge);
                    imagedataparams.VirtualEndorsement.ReferenceEdge = (int)edgetype;
                    EndorsementType endorsementtype             = (EndorsementType)Enum.Parse(typeof(EndorsementType), metadatadetail.VirtualEndorsement.Type);
                    imagedataparams.VirtualEndorsement.Type          = (int)endorsementtype;
                    imagedataparams.VirtualEndorsement.XLength       = metadatadetail.VirtualEndorsement.XLength;
                    imagedataparams.VirtualEndorsement.XOffset       = metadatadetail.VirtualEndorsement.XOffset;
                    imagedataparams.VirtualEndorsement.YLength       = metadatadetail.VirtualEndorsement.YLength;
                    imagedataparams.VirtualEndorsement.YOffset       = metadatadetail.VirtualEndorsement.YOffset;
                    imagedataparams.VirtualEndorsement.Base64Data    = metadatadetail.VirtualEndorsement.Base64Data;
                }
            }
            imagedataparams.ScannerSerialNumber     = _deviceCaps[DevCapType.SerialNumber].Detail;
            // The whole OCR slot array goes with the request, so zones read through GetData before
            // this call are included along with their Enabled flags.
            imagedataparams.OcrResults              = _ocrZoneResults;

            // ** collect data from scanner api
            EC_IMAGEDATA imagedata;
            bool iscompressed                       = false;
            // A failed fetch returns null without a message.
            if (!_scannerApi.GetImage(imagedataparams, out imagedata, ref iscompressed))
            {
                return null;
            }
            byte[] image                            = new byte[imagedata.ImageSize];
            // Copies ImageSize bytes from the unmanaged buffer the API returned into a managed
            // array.
            System.Runtime.InteropServices.Marshal.Copy(imagedata.Image, image, 0, (int)imagedata.ImageSize);
            // Only the format name Bmp triggers conversion; other formats return the bytes as the
            // API produced them.
            if (imagedetail.Format.Equals("Bmp"))
            {
                // transform tiff to bmp using the .net classes
                using (System.Drawing.Bitmap bmp = TiffByteArrayToBmp(image))
                    image                   = BmpToByteArray(bmp);
            }

            // ** setup response to workflow
            ImageData result            = new ImageData();
            result.Base64Data           = string.Empty;
            result.Filename             = string.Empty;

            // When the API reports the image as compressed, neither Base64 data nor a file is
            // produced and both stay empty, while size and dimensions are still filled in. An
            // empty or null file name selects inline Base64.
            if (!iscompressed)
            {
                if (string.IsNullOrEmpty(imagefilename))
                {
                    result.Base64Data           = Convert.ToBase64String(image);
                }
                else
                {
                    System.IO.File.WriteAllBytes(imagefilename, image);
                    result.Filename             = imagefilename;
                }
            }
            result.Size                 = (int)imagedata.ImageSize;
            result.Height               = (int)imagedata.ImageHeight;
            result.Width                = (int)imagedata.ImageWidth;
            result.JpegConstraint       = "Disabled";
            result.BilevelIqa = GetBilevelIqa(imagedetail.IqaEnabled, (int)imagedata.IqaResults, imagedetail.BeepOnError);
            return result;
        }

        /// <summary>
        /// Maps the IQA code: 0 is Passed, 1 TooDark, 2 TooLight and anything else Unknown; when
        /// IQA is off the result is Disabled whatever the code.
        /// </summary>
        private string GetBilevelIqa(bool enabled, int result, bool beep )
        {
            if (!enabled)
            {
                return "Disabled";
            }
            if (result == 0)
            {
                return "Passed";
            }
            return ( ( result == 1) ? "TooDark" : ( result == 2 ) ? "TooLight" : "Unknown" );
        }

        /// <summary>
        /// Forces palette entry 0 to black and entry 1 to white where the image has a palette of at
        /// least two entries; an image loaded without one (libgdiplus's 24 bpp) is kept as it is.
        /// </summary>
        private System.Drawing.Bitmap TiffByteArrayToBmp(byte[] tiff)
        {
            _loggerWorker.Trace(TRACENAME + "TiffByteArrayToBmp()");
            System.Drawing.Bitmap image         = null;
            // The stream is left open: a bitmap reads from its stream for as long as it lives.
            var ms                              = new System.IO.MemoryStream(tiff);
            image                               = new System.Drawing.Bitmap(ms);
            System.Drawing.Imaging.ColorPalette colorpal = image.Palette;
            if (colorpal.Entries.Length > 1)
            {
                colorpal.Entries[0]             = System.Drawing.Color.Black;
                colorpal.Entries[1]             = System.Drawing.Color.White;
                image.Palette                   = colorpal;
            }
            return image;
        }

        /// <summary>
        /// MemoryStream.ToArray still returns the contents after Close, so reading after the close
        /// still yields the saved BMP bytes.
        /// </summary>
        private byte[] BmpToByteArray(System.Drawing.Bitmap bmp)
        {
            _loggerWorker.Trace(TRACENAME + "BmpToByteArray()");
            byte[] bytebmp                      = new byte[0];
            using (var ms = new System.IO.MemoryStream())
            {
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                ms.Close();
                bytebmp                         = ms.ToArray();
            }
            return bytebmp;
        }

        /// <summary>
        /// Fetches one zone's recognition result, stores its text and per-character confidences in
        /// the caller's slot, and returns a copy with an overall confidence. zonedetail.Font must
        /// name an OmniFontType member. A failed fetch returns null and leaves the slot unchanged.
        /// </summary>
        private OcrZoneData GetOcrZoneData(ZoneDetail zonedetail, int index)
        {
            _loggerWorker.Trace(TRACENAME + "GetOcrZoneData");
            OcrZoneData myOcrData       = null;
            OmniFontType omnifont       = (OmniFontType)Enum.Parse(typeof(OmniFontType), zonedetail.Font);
            EC_OCR_ZONE_RESULTS ocrresults;
            if (!_scannerApi.GetOcr((int)omnifont, zonedetail, out ocrresults))
            {
                return myOcrData;
            }
            _ocrZoneResults[index].Confidence       = new byte[ocrresults.ConfidenceResults.Length];
            ocrresults.ConfidenceResults.CopyTo(_ocrZoneResults[index].Confidence, 0);
            // The slot id is first taken from the result, so the returned ZoneId is the device's;
            // it is then overwritten with the caller's id for the image request.
            _ocrZoneResults[index].Id               = ocrresults.ZoneId;
            _ocrZoneResults[index].Data             = ocrresults.RecognitionResult;
            myOcrData                               = new OcrZoneData();
            myOcrData.OcrLine                       = _ocrZoneResults[index].Data;
            myOcrData.Confidence                    = CalculateOcrConfidence(_ocrZoneResults[index].Confidence, _ocrZoneResults[index].Confidence.Length);
            myOcrData.ZoneId                        = _ocrZoneResults[index].Id;
            // A slot is marked for the image only when the zone is enabled and set to be saved to
            // TIFF.
            _ocrZoneResults[index].Enabled          = (zonedetail.Enabled)&&(zonedetail.SaveToTiff);
            _ocrZoneResults[index].Id               = zonedetail.Id;
            _ocrZoneResults[index].OmniFont         = (int)omnifont;
            return myOcrData;
        }

        /// <summary>
        /// Reads the raw bytes of all three tracks first, then lets the API decode each one; a
        /// track the API cannot decode keeps its empty object. With Decode set to CreditCard the
        /// card fields are also filled, but only when the hash check left the track data non-empty.
        /// </summary>
        private MsrData GetMsrData(MsrDetail msrdetail)
        {
            _loggerWorker.Trace(TRACENAME + "GetMsrData");

            MsrData data                = new MsrData();
            bool creditcard             = (msrdetail.Decode.Equals("CreditCard"));
            data.Track1                                         = new MsrTrack1();
            data.Track2                                         = new MsrTrack2();
            data.Track3                                         = new MsrTrack3();
            byte[]  track1data                                  = GetRawMsrData(1);
            byte[]  track2data                                  = GetRawMsrData(2);
            byte[]  track3data                                  = GetRawMsrData(3);

            // -- track 1
            EC_MSR_TRACK track1;
            if (_scannerApi.GetMsr(1, creditcard, track1data, out track1))
            {
                // Percent signs, question marks and semicolons become spaces, so field lengths
                // stay the same.
                data.Track1.Data                                = ValidateHash(track1.Data, track1.HashData, ref _lastTrack1Hash).Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                if ((creditcard) && ( !string.IsNullOrEmpty(data.Track1.Data)) )
                {
                    data.Track1.AdditionalData                  = track1.AdditionalData.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track1.DiscretionaryData               = track1.DiscretionaryData.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track1.ExpirationDate                  = track1.ExpirationDate.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track1.FirstName                       = track1.FirstName.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track1.MiddleInitial                   = track1.MiddleInitial.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track1.Name                            = track1.Name.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track1.PrimaryAccountNumber            = track1.PrimaryAccountNumber.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track1.ServiceCode                     = track1.ServiceCode.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track1.Surname                         = track1.Surname.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                }
            }

            // -- track 2
            EC_MSR_TRACK track2;
            if (_scannerApi.GetMsr(2, creditcard, track2data, out track2))
            {
                data.Track2.Data                                = ValidateHash(track2.Data, track2.HashData, ref _lastTrack2Hash).Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                if ((creditcard) && (!string.IsNullOrEmpty(data.Track2.Data)))
                {
                    data.Track2.AdditionalData                  = track2.AdditionalData.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track2.DiscretionaryData               = track2.DiscretionaryData.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track2.ExpirationDate                  = track2.ExpirationDate.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track2.PrimaryAccountNumber            = track2.PrimaryAccountNumber.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track2.ServiceCode                     = track2.ServiceCode.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                }
            }

            // -- track 3
            EC_MSR_TRACK track3;
            if (_scannerApi.GetMsr(3, creditcard, track3data, out track3))
            {
                data.Track3.Data                                = ValidateHash(track3.Data, track3.HashData, ref _lastTrack3Hash).Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                if ((creditcard) && (!string.IsNullOrEmpty(data.Track3.Data)) )
                {
                    data.Track3.AdditionalData                  = track3.AdditionalData.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                    data.Track3.PrimaryAccountNumber            = track3.PrimaryAccountNumber.Replace('%', ' ').Replace('?', ' ').Replace(';', ' ');
                }
            }

            return data;
        }

        /// <summary>
        /// Creates the DeviceStorage folder beside the entry executable if needed and names the
        /// file after the serial number. An existing file is deserialized as it is. Otherwise every
        /// counter starts at zero with date n/a, and that default is written straight away, so the
        /// file exists after the first activation.
        /// </summary>
        private void LoadCleanCyclesFromStorage()
        {
            _loggerWorker.Trace(TRACENAME + "LoadCleanCyclesFromStorage");
            string storageloc                       = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\DeviceStorage";
            if (!(System.IO.Directory.Exists(storageloc)))
            {
                System.IO.Directory.CreateDirectory(storageloc);
            }
            _deviceStorage                          = storageloc + "\\" + _scannerDetail.MetaSerialNumber + ".xml";
            string cleancyclesxmldata               = string.Empty;
            if (System.IO.File.Exists(_deviceStorage))
            {
                cleancyclesxmldata                  = System.IO.File.ReadAllText(_deviceStorage);
                _cleanCycles                        = (CleanCyclesData)SolveVik.DeserializeObject(cleancyclesxmldata, typeof(CleanCyclesData));
            }
            else
            {
                _cleanCycles                        = new CleanCyclesData();
                _cleanCycles.PaperPath              = new CleanCycleData();
                _cleanCycles.PaperPath.Date         = "n/a";
                _cleanCycles.PaperPath.DocCount     = 0;
                _cleanCycles.PaperPath.CycleCount   = 0;
                _cleanCycles.General                = new CleanCycleData();
                _cleanCycles.General.Date           = "n/a";
                _cleanCycles.General.DocCount       = 0;
                _cleanCycles.General.CycleCount     = 0;
                _cleanCycles.Msr                    = new CleanCycleData();
                _cleanCycles.Msr.Date               = "n/a";
                _cleanCycles.Msr.DocCount           = 0;
                _cleanCycles.Msr.CycleCount         = 0;
                _cleanCycles.Printer                = new CleanCycleData();
                _cleanCycles.Printer.Date           = "n/a";
                _cleanCycles.Printer.DocCount       = 0;
                _cleanCycles.Printer.CycleCount     = 0;
                _cleanCycles.MainRoller             = new CleanCycleData();
                _cleanCycles.MainRoller.Date        = "n/a";
                _cleanCycles.MainRoller.DocCount    = 0;
                _cleanCycles.MainRoller.CycleCount  = 0;
                _cleanCycles.FeedRoller             = new CleanCycleData();
                _cleanCycles.FeedRoller.Date        = "n/a";
                _cleanCycles.FeedRoller.DocCount    = 0;
                _cleanCycles.FeedRoller.CycleCount  = 0;
                cleancyclesxmldata                  = SolveVik.SerializeObject(_cleanCycles);
                System.IO.File.WriteAllText(_deviceStorage, cleancyclesxmldata);
            }
        }

        /// <summary>
        /// Returns null for any type name not listed.
        /// </summary>
        private CleanCycleData GetCleanCycleStorageData(string cleancycletype)
        {
            switch (cleancycletype)
            {
                case "PaperPath":
                    return _cleanCycles.PaperPath;
                case "General":
                    return _cleanCycles.General;
                case "Msr":
                    return _cleanCycles.Msr;
                case "Printer":
                    return _cleanCycles.Printer;
                case "MainRoller":
                    return _cleanCycles.MainRoller;
                case "FeedRoller":
                    return _cleanCycles.FeedRoller;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Updates the chosen counters in memory, rewrites the whole XML file, and points
        /// ScannerDetail at the same objects. With all three flags false nothing is written. An
        /// unknown type yields no record, so the first requested update throws
        /// NullReferenceException, which OperationEnd wraps.
        /// </summary>
        private void WriteCleanCycleDataToStorage( string cleancycletype, bool updatedate, bool updatedoccount, bool updatecyclecount)
        {
            _loggerWorker.Trace(TRACENAME + "WriteCleanCycleDataToStorage cleancycletype [" + cleancycletype + "]");
            if ((!updatedate) && (!updatedoccount) && (!updatecyclecount))
            {
                _loggerWorker.Trace(TRACENAME + "WriteCleanCycleDataToStorage nothing to update");
                return;
            }
            CleanCycleData cleandata        = GetCleanCycleStorageData(cleancycletype);
            if (updatedate)
            {
                // In a custom date format the slash is replaced by the current culture's date
                // separator, so the stored text follows the machine's culture.
                cleandata.Date              = DateTime.Now.ToString("yyyy/MM/dd");
            }
            if (updatedoccount)
            {
                // The document count is copied from ScannerDetail's item count, which is refreshed
                // at activation and on each read of the ScannerDetail property, not from the live
                // field.
                cleandata.DocCount          = _scannerDetail.MetaItemScanCount;
            }
            if (updatecyclecount)
            {
                cleandata.CycleCount        = NewCycleCount(cleandata.CycleCount);
            }
            _loggerWorker.Trace(TRACENAME + "WriteCleanCycleDataToStorage flush to disk");
            string xmlcleancyclesdata           = SolveVik.SerializeObject(_cleanCycles);
            System.IO.File.WriteAllText(_deviceStorage, xmlcleancyclesdata);
            _loggerWorker.Trace(TRACENAME + "WriteCleanCycleDataToStorage refresh scanner details");
            _scannerDetail.CleanPaperPath       = _cleanCycles.PaperPath;
            _scannerDetail.CleanGeneral         = _cleanCycles.General;
            _scannerDetail.CleanMsr             = _cleanCycles.Msr;
            _scannerDetail.CleanPrinter         = _cleanCycles.Printer;
            _scannerDetail.CleanFeedRoller      = _cleanCycles.FeedRoller;
            _scannerDetail.CleanMainRoller      = _cleanCycles.MainRoller;
        }

        /// <summary>
        /// Wraps at 16 bits: 65534 becomes 65535, and 65535 becomes 0.
        /// </summary>
        private int NewCycleCount(int cyclecount)
        {
            cyclecount++;
            if (cyclecount > 65535)
            {
                cyclecount = 0;
            }
            return cyclecount;
        }

        /// <summary>
        /// Track 1 is requested as 1, track 2 as 2 and any other number as 4, together with a fixed
        /// second byte. In an OK reply, byte 2 holds the data length and the data starts at byte 3,
        /// so a reply [a, b, 3, x, y, z] yields [x, y, z]. A failed command or a reply of two bytes
        /// or fewer gives null.
        /// </summary>
        private byte[] GetRawMsrData(int track)
        {
            byte[] rawdata              = null;
            byte[] outdata              = new byte[2];
            byte[] indata               = null;
            outdata[0]                  = (byte)((track == 1) ? 1 : ((track == 2) ? 2 : 4));
            outdata[1]                  = 17;
            RdmposReplyType result      = _scannerApi.ExecuteCommand((byte)RdmposCmdType.RDMPOS_CMD_GETMSRDATA, outdata, ref indata);
            if (result == RdmposReplyType.RDMPOS_OK)
            {
                if (indata != null)
                {
                    if (indata.Length > 2)
                    {
                        rawdata             = new byte[indata[2]];
                        for (int index = 0; index < rawdata.Length; index++)
                        {
                            rawdata[index]  = indata[index + 3];
                        }
                    }
                }
            }
            return rawdata;
        }

        /// <summary>
        /// On firmware 0x00050500 and later the track data passes through unchanged. On older
        /// firmware, the first non-empty read after construction only sets the history to DummyHash
        /// and returns empty. An empty read, or a read repeating the previous hash, also returns
        /// empty and sets DummyHash, after which the next new read passes. So three reads of A give
        /// empty, A, empty.
        /// </summary>
        private string ValidateHash(string trackdata, string trackdatahash, ref string lasthash)
        {
            if (_rcpVersion >= 0x00050500)
            {
                return trackdata;
            }
            _loggerWorker.Trace(TRACENAME + "ValidateHash");
            if (String.IsNullOrEmpty(trackdata))
            {
                lasthash            = "DummyHash";
                return string.Empty;
            }
            if (String.IsNullOrEmpty(lasthash))
            {
                lasthash            = "DummyHash";
                return string.Empty;
            }
            if (trackdatahash.Equals(lasthash))
            {
                lasthash            = "DummyHash";
                return string.Empty;
            }
            lasthash                = trackdatahash;
            return trackdata;
        }

        /// <summary>
        /// Multiplies the per-character percentages, dividing by 100 after each step with integer
        /// division and skipping zeros. [90, 80, 0, 95] gives 90, then 72, then 68, and an empty
        /// array gives 100.
        /// </summary>
        private int CalculateOcrConfidence(byte[] confidences, int count)
        {
            int result          = 100;
            for (int index = 0; index < count; index++)
            {
                if (confidences[index] > 0)
                {
                    result      *= confidences[index];
                    result      /= 100;
                }
            }
            return result;
        }
        #endregion

        #region **** External Classes, Structures, Enumerations ****
        /// <summary>
        /// Error flags from the status reply; Mask is the OR of every flag below, 0x001 through
        /// 0x400 together giving 0x7f1.
        /// </summary>
        private enum DeviceErrorStatusType      // scanner: status get error details
        {
            Mask                = 0x7f1,
            ScannerFault        = 0x001,
            MicrProcessing      = 0x010,
            ImageCapture        = 0x020,
            ImageProcessing     = 0x040,
            ImageStorage        = 0x080,
            OcrProcessing       = 0x100,
            FtpProcessing       = 0x200,
            TrackFault          = 0x400
        }
        /// <summary>
        /// Single-bit flags in the 32-bit status word. AuxDocSensor and MidTrackSensor share 0x200,
        /// and Aux2DocSensor and CardSensor share 0x400, so either name tests the same bit.
        /// </summary>
        private enum DeviceStatusType           // scanner: status get (set and clear states)
        {
            Lock                = 0x00000002,
            LockedOut           = 0x00000004,
            DocSensor           = 0x00000008,
            PowerUp             = 0x00000010,
            PowerUpSelfTest     = 0x00000020,
            Error               = 0x00000040,
            WarmedUp            = 0x00000080,
            Standby             = 0x00000100,
            AuxDocSensor        = 0x00000200,
            MidTrackSensor      = 0x00000200,
            Aux2DocSensor       = 0x00000400,
            CardSensor          = 0x00000400,
            HoldForEject        = 0x00000800,
            MicrProcessingComplete              = 0x00001000,
            ImageCaptureComplete                = 0x00002000,
            OcrProcessingComplete               = 0x00004000,                                      
            ImageProcessingComplete             = 0x00008000,
            ImageStorageComplete                = 0x00010000,
            OmniRecognitionComplete             = 0x00020000,
            MsrProcessingComplete               = 0x00040000,
            Inprogress          = 0x01000000,
            Done                = 0x02000000
        }
        private enum DeviceStatusExType         // extended scanner: status get (set and clear states)
        {
            EntrySensor         = 0x0001,
            MidTrackSensor      = 0x0004,
            BaffleSensor        = 0x0008
        }
        /// <summary>
        /// Module numbers sent to GetErrorDetails; ThrowScanErrorDetails uses only Scanner, Micr
        /// and Track.
        /// </summary>
        private enum ErrorModuleType            // scanner: get error details
        {
            Scanner             = 0x31,
            Micr                = 0x38,
            Track               = 0x3a,
            Ftp                 = 0x3c,
            SelfTest            = 0x3e
        }
        private enum ScanErrorCodeType          // scanner: end decision scan
        {
            NoError             = 0x00,
            CoverSwitchOpen     = 0x01,
            Reserved2           = 0x02,
            ItemMissingAtMidTrack = 0x03,
            ItemMissingAtExit   = 0x04,
            ItemFailedToArrive  = 0x05,
            Reserved6           = 0x06,
            ItemTooLong         = 0x07,
            ItemTooShort        = 0x08,
            ItemRemovedFromHold = 0x09,
            ItemUnexpected      = 0x0a,
            Reserved11          = 0x0b,
            ItemUnexpectedOnReverse     = 0x0c,
            Reserved13          = 0x0d,
            Reserved14          = 0x0e,
            Reserved15          = 0x0f,
            IdCardFailedToArrive = 0x10,
            ItemTooShortPass2   = 0x11,
            EjectFromHoldFailed = 0x12,
            ClearTrackFailed_19 = 0x13,
            SerialNumberFormat_20 = 0x14
        }
        private enum ScannerModelType
        {
            EC5000i = 0x00,
            EC6000i = 0x01,
            EC7000i = 0x02
        }
        /// <summary>
        /// Values sent as the first eject byte: force for rejected items and track clearing, exit
        /// and frank for accepted decision items.
        /// </summary>
        private enum RdmposEjectType
        {
            RDMPOS_EJECT_ENTRY      = 1,
            RDMPOS_EJECT_EXIT       = 2,
            RDMPOS_EJECT_FRANK      = 3,
            RDMPOS_EJECT_FORCE      = 4
        }
        /// <summary>
        /// The values match the omni sub-command ids in CfgCaptureMode, and GetOcrZoneData passes
        /// them to the API as ints.
        /// </summary>
        private enum OmniFontType
        {
            OcrANumeric             = 0x4100,   // 16640
            OcrAAlphaNumeric        = 0x4105,
            OcrBNumeric             = 0x5104,   // 20740
            OcrBAlphaNumeric        = 0x5105
        }
        /// <summary>
        /// Member names must match the MicrDetail.Font text, because GetMicrData parses this enum
        /// by name and passes the value to the codeline call.
        /// </summary>
        private enum MicrFontType
        {
            E13b = 1,
            Cmc7 = 2
        }
        /// <summary>
        /// In-memory form of the device capture mode: a mode byte plus optional MicrOff, decision
        /// point, side select and omni zone sub-commands, each with its own Exists flag.
        /// LoadCaptureMode builds one from a reply and GenerateNewCaptureMode from a start detail;
        /// SetCaptureMode writes it and IsNewCaptureMode compares two.
        /// </summary>
        internal class CfgCaptureMode
        {
            private CfgCaptureModeType          _captureMode;
            private CfgSubCmdMicrOff            _micrOff                = null;
            private CfgSubCmdDecisionPoint      _decisionPoint          = null;
            private CfgSubCmdSideSelect         _sideSelect             = null;
            private CfgSubCmdOmni               _omni                   = null;

            /// <summary>
            /// All four sub-command objects are created here, so callers can set their flags
            /// without null checks.
            /// </summary>
            internal CfgCaptureMode()
            {
                _micrOff                    = new CfgSubCmdMicrOff();
                _decisionPoint              = new CfgSubCmdDecisionPoint();
                _sideSelect                 = new CfgSubCmdSideSelect();
                _omni                       = new CfgSubCmdOmni();
            }

            internal CfgCaptureModeType CaptureMode
            {
                get { return _captureMode; }
                set { _captureMode = value; }
            }

            internal CfgSubCmdDecisionPoint DecisionPoint
            {
                get { return _decisionPoint; }
                set { _decisionPoint = value; }
            }

            internal CfgSubCmdSideSelect SideSelect
            {
                get { return _sideSelect; }
                set { _sideSelect = value; }
            }

            internal CfgSubCmdMicrOff MicrOff
            {
                get { return _micrOff; }
                set { _micrOff = value; }
            }

            internal CfgSubCmdOmni Omni
            {
                get { return _omni; }
                set { _omni = value; }
            }

            /// <summary>
            /// Written as the single mode byte after the record header, and read back from byte 0
            /// of the configuration reply.
            /// </summary>
            internal enum CfgCaptureModeType
            {
                Default             = 0x71,
                ImageOnly           = 0x72,
                SubCmd              = 0x73,
                MicrOnly            = 0x75
            }

            /// <summary>
            /// 16-bit sub-command ids, sent and parsed low byte first; the omni values equal the
            /// OmniFontType values.
            /// </summary>
            internal enum CfgSubCmdType
            {
                MicrOff             = 0x2000,   // 8192
                ImageResolution     = 0x3000,   // 12288
                DecisionPoint       = 0x6100,   // 24832
                SideSelect          = 0x7100,
                OmniOcrA_Numeric    = 0x4100,   // 16640
                OmniOcrA_AlphaNumeric = 0x4105,
                OmniOcrB_Numeric    = 0x5104,   // 20740
                OmniOcrB_AlphaNumeric = 0x5105
            }

            internal enum CfgSubCmdDecisionPointType
            {
                None            = 0x01,
                AutoFrank       = 0x02,
                Hold            = 0x03,
                HoldAutoRelease = 0x08
            }

            /// <summary>
            /// Value byte after the side select id; GenerateNewCaptureMode picks TwoSided only for
            /// the surfaces value Both.
            /// </summary>
            internal enum CfgSubCmdSideSelectType
            {
                OneSided        = 0xaa,
                TwoSided        = 0xab
            }

            internal class CfgSubCmdMicrOff
            {
                internal bool Exists
                {
                    get { return _exists; }
                    set { _exists = value; }
                }
                private bool _exists = false;
            }

            internal class CfgSubCmdDecisionPoint
            {
                internal bool Exists
                {
                    get { return _exists; }
                    set { _exists = value; }
                }
                internal CfgSubCmdDecisionPointType Cmd
                {
                    get { return _cmd; }
                    set { _cmd = value; }
                }
                private bool _exists = false;
                private CfgSubCmdDecisionPointType _cmd;
            }

            internal class CfgSubCmdSideSelect
            {
                internal bool Exists
                {
                    get { return _exists; }
                    set { _exists = value; }
                }
                internal CfgSubCmdSideSelectType Cmd
                {
                    get { return _cmd; }
                    set { _cmd = value; }
                }
                private bool _exists = false;
                private CfgSubCmdSideSelectType _cmd;
            }

            /// <summary>
            /// Exists and the zone list are kept separately. GenerateNewCaptureModeOmniZone sets
            /// Exists whenever it adds an enabled zone, and SetCaptureMode uses Exists to choose
            /// the 256-byte buffer.
            /// </summary>
            internal class CfgSubCmdOmni
            {
                private bool _exists                = false;
                internal CfgSubCmdOmni()
                {
                    _omniZone                       = new CfgOmniZoneCollection();
                }
                internal bool Exists
                {
                    get { return _exists; }
                    set { _exists = value; }
                }
                internal CfgOmniZoneCollection OmniZone
                {
                    get { return _omniZone; }
                    set { _omniZone = value; }
                }
                private CfgOmniZoneCollection _omniZone;
            }

            /// <summary>
            /// Typed wrapper over CollectionBase; the indexer casts each stored object back to
            /// CfgOmniZone.
            /// </summary>
            internal class CfgOmniZoneCollection : System.Collections.CollectionBase
            {
                internal CfgOmniZoneCollection()
                {
                }
                internal CfgOmniZone this[int index]
                {
                    get { return ((CfgOmniZone)(List[index])); }
                }
                internal int Add(CfgOmniZone item)
                {
                    return List.Add(item);
                }
                internal void Insert(int index, CfgOmniZone value)
                {
                    List.Insert(index, value);
                }
                /// <summary>
                /// An index at or past the end is ignored instead of throwing.
                /// </summary>
                internal void Remove(int index)
                {
                    if (List.Count > index)
                    {
                        List.RemoveAt(index);
                    }
                }
                internal void RemoveAllParams()
                {
                    List.Clear();
                }
            }

            /// <summary>
            /// One OCR zone as the device stores it. The coordinates are signed 16-bit values, and
            /// Orientation uses only its top two bits; StoreInTiff is kept separately and merged
            /// into bit 0 when the zone is written.
            /// </summary>
            internal class CfgOmniZone
            {
                internal CfgSubCmdType Cmd
                {
                    get { return _cmd; }
                    set { _cmd = value; }
                }
                internal Int16 X
                {
                    get { return _x; }
                    set { _x = value; }
                }
                internal Int16 Y
                {
                    get { return _y; }
                    set { _y = value; }
                }
                internal Int16 W
                {
                    get { return _w; }
                    set { _w = value; }
                }
                internal Int16 H
                {
                    get { return _h; }
                    set { _h = value; }
                }
                internal string Id
                {
                    get { return _id; }
                    set { _id = value; }
                }
                internal byte Orientation
                {
                    get { return _orientation; }
                    set { _orientation = value; }
                }
                internal bool StoreInTiff
                {
                    get { return _storeInTiff; }
                    set { _storeInTiff = value; }
                }
                private bool _storeInTiff           = false;
                private CfgSubCmdType _cmd;
                private byte _orientation;
                private Int16 _x                    = 0;
                private Int16 _y                    = 0;
                private Int16 _w                    = 0;
                private Int16 _h                    = 0;
                private string _id                  = string.Empty;
            }
        }
        #endregion
    }
}
