/*
 * Drives one check scanner through ScannerApi. It turns the IScannerDevice calls into byte
 * commands and parses the device's status replies into fields. Activate must run first: it starts
 * the API, resets the device, reads capability strings and stored configuration, and builds
 * _scannerDetail, which later methods read directly. Each operation type then goes through
 * OperationSetup, OperationBegin, OperationWait, OperationComplete or OperationEnd, and
 * OperationRecover. Each wait parses scan, card, printer, button or K2 state, and later calls such
 * as OperationEnd, GetData and the Detected properties report that state. Every command passes
 * through ExecuteCommand, which stops sending after a communication error.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using QUARORO.Sci.Log;
using QUARORO.Sci.Xml;

namespace QUARORO.Scanner
{
    /// <summary>
    /// Holds all device state in instance fields that the operation methods read and overwrite in
    /// turn, so each call sees what the previous setup or wait left behind.
    /// </summary>
    internal class SimplicityDevice : IScannerDevice
    {
        /// <summary>
        /// Passed by position to ScannerApi.LoadItemBuffers as an int, so the order fixes the
        /// numbers sent: Gray200Asymetric is 0 and Color300Symetric is 4. LoadDataBuffers chooses
        /// one from the Ccd capability text and the requested resolution.
        /// </summary>
        private enum ImagerType
        {
            Gray200Asymetric,
            Color300Asymetric,
            Color300600Asymetric,
            Gray200Symetric,
            Color300Symetric
        }

        /// <summary>
        /// Names must equal the Model capability text after LoadDevCap strips hyphens, because
        /// Enum.Parse converts that text. The resulting position (EC7500 0, EC9000 1, QCX 2) is the
        /// model number handed to GetCodeline, GetImage and GetOcr.
        /// </summary>
        private enum ScannerModelType
        {
            EC7500,
            EC9000,
            QCX
        }

        /// <summary>
        /// Parsed by name from MicrDetail.Font and passed by position to GetCodeline. Raw asks for
        /// the waveform rather than a decoded line, and LoadCapMicr lists these names as the
        /// supported fonts.
        /// </summary>
        private enum MicrFontType
        {
            Raw,
            E13b,
            Cmc7
        }

        /// <summary>
        /// Parsed by name from ZoneDetail.Font. The explicit values, not the positions, are what
        /// GetOcr receives and what GetOcrZoneData stores as the zone's OmniFont.
        /// </summary>
        private enum OmniFontType
        {
            OcrANumeric = 16640,
            OcrAAlphaNumeric = 16645,
            OcrBNumeric = 20740,
            OcrBAlphaNumeric = 20741
        }

        #region 016 types

        /// <summary>
        /// Printer state taken from byte 1 of printer replies in ParsePrintWaitResponse.
        /// </summary>
        private enum PrintStateType
        {
            RESET = 0,
            IDLE = 1,
            ACTIVE = 2
        }

        /// <summary>
        /// ParsePrintWaitResponse sets one of these at a time. A value other than NoError makes
        /// ThrowPrintErrorDetails throw, with the name as the message.
        /// </summary>
        private enum PrintErrorCodeType
        {
            NoError = 0x00,
            PrinterCommLost = 0x01,
            PrinterIncomplete = 0x02,
            PrinterOutOfPaper = 0x04,
            PrinterHeadError = 0x08,
            PrinterVoltageError = 0x10,
            PrinterRecoverableError = 0x20,
            PrinterUnrecoverableError = 0x40,
            PrinterPlatenOpen = 0x80,
        }

        #endregion

        /// <summary>
        /// Taken from the high nibble of the first byte of a button wait reply. NOTPRESENT is also
        /// the starting value until such a reply arrives.
        /// </summary>
        private enum ButtonState
        {
            RESET = 0,
            CLEARED = 1,
            SET = 2,
            NOTPRESENT = 3
        }

        #region 015 types

        /// <summary>
        /// Scan state from the high nibble of byte 3 of a scan wait reply. BeginItemScan refuses to
        /// start in FEED, OperationEnd reports true only in IDLE, and RecoverScan chooses its steps
        /// from FEED, COMPLETE, HOLD and ERROR.
        /// </summary>
        private enum ScanStateType
        {
            RESET = 0x00,
            IDLE = 0x01,
            FEED = 0x02,
            SCANNING = 0x03,
            HOLD = 0x04,
            EJECT = 0x05,
            COMPLETE = 0x06,
            /// <summary>
            /// 0x0F is the largest value the four-bit state field can carry.
            /// </summary>
            ERROR = 0x0F
        }

        /// <summary>
        /// Read from bytes 5 and 6 of the reset acknowledgement. Any value other than NoError_0
        /// becomes the message of the ScannerException returned by LoadScannerStatusState; a code
        /// not listed here prints as its number.
        /// </summary>
        private enum StartupErrorCodeType
        {
            NoError_0 = 0x00,
            Firmware_1 = 0x01,
            EEROMType_3 = 0x03,
            Reserved_4 = 0x04,
            MicrOffset_5 = 0x05,
            WarmUp_6 = 0x06,
            EEROMRead_9 = 0x09,
            EEROMWrite_10 = 0x0A,
            EEROMVersion_11 = 0x0B,
            EEROMCorrupt_12 = 0x0C,
            Motor_17 = 0x11,
            Encoder_18 = 0x12,
            DocSensor_19 = 0x13,
            Camera_20 = 0x14,
            DMA_22 = 0x16,
            CoverOpen_23 = 0x17,
            DocJam_24 = 0x18,
        }

        /// <summary>
        /// Read from byte 1 of a scan wait reply. Any value other than NoError_0 makes
        /// ThrowScanErrorDetails throw, even when the wait command itself succeeded.
        /// </summary>
        private enum ScanErrorCodeType
        {
            NoError_0 = 0x00,
            CoverSwitchOpen_1 = 0x01,
            ItemMissingAtMidTrack_3 = 0x03,
            ItemMissingAtExit_4 = 0x04,
            ItemFailedToArrive_5 = 0x05,
            ItemTooLong_7 = 0x07,
            ItemTooShort_8 = 0x08,
            ItemRemovedFromHold_9 = 0x09,
            ItemUnexpected_10 = 0x0A,
            ItemUnexpectedOnReverse_12 = 0x0C,
            IdCardFailedToArrive_16 = 0x10,
            ItemTooShortPass2_17 = 0x11,
            EjectFromHoldFailed_18 = 0x12,
            ClearTrackFailed_19 = 0x13,
            SerialNumberFormat_20 = 0x14
        }

        #endregion

        #region 019,021 types

        /// <summary>
        /// K2 state from byte 17 of a K2 wait reply. RecoverK2Capture sends abort and clear-error
        /// only when the state is not IDLE.
        /// </summary>
        private enum K2StateType
        {
            RESET = 0,
            IDLE = 1,
            CAPTURE = 2,
            PROCESS = 3,
            COMPLETE = 4,
            ERROR = 7
        }

        #endregion

        #region 020 types

        /// <summary>
        /// MSR state from the high nibble of the first byte of an MSR wait reply. Only
        /// DATAAVAILABLE makes ParseMsrWaitResponse keep the card data that follows.
        /// </summary>
        private enum MsrStateType
        {
            RESET = 0,
            IDLE = 1,
            ACTIVE = 2,
            DATAAVAILABLE = 3
        }

        /// <summary>
        /// Return value of the MsrParseCreditCardTrack methods. As a struct it starts with every
        /// field null, and any field a parse does not reach stays null.
        /// </summary>
        private struct MsrTrackResults
        {
            internal string Data;
            internal string PrimaryAccountNumber;
            internal string ExpirationDate;
            internal string ServiceCode;
            internal string AdditionalData;
            internal string DiscretionaryData;
            internal string Name;
            internal string FirstName;
            internal string MiddleInitial;
            internal string Surname;
        }

        #endregion

        /// <summary>
        /// Reported as ScannerType and as the Id of every ScannerDetail built by
        /// LoadScannerDetails.
        /// </summary>
        private const string SCANNERTYPE = "CalnoDor";

        private const string TRACENAME = "WORKER - SimplicityDevice - ";

        /// <summary>
        /// Sentinel wait interval. When OperationWait receives -1 in details[0] for a clean cycle
        /// or a check scan, it calls WaitForDocDetect instead of waiting for the item and loading
        /// its data.
        /// </summary>
        private const int _WaitDocDetect = -1;

        /// <summary>
        /// Ten OCR zone slots. They are allocated once in the constructor, cleared by every
        /// BeginItemScan and filled by GetOcrZoneData at the caller's index. The same array is
        /// handed to GetImage in the image parameters.
        /// </summary>
        private OcrZoneResults[] _ocrZoneResults;

        private ScannerApi _scannerApi = null;
        private DeviceConfiguration _deviceConfiguration = null;
        private DevCapCollection _deviceCaps = null;
        /// <summary>
        /// Built by LoadScannerDetails during Activate. ScannerDetail, DetectedHopperEmpty,
        /// ValidateSerialNumber, ScannerLicense and the clean-cycle code read it without a null
        /// check, so they depend on Activate having run.
        /// </summary>
        private QUARORO.Sci.Xml.ScannerDetail _scannerDetail = null;

        /// <summary>
        /// Set by StartupScannerApi and cleared by ExecuteCommand after a communication error.
        /// While it is false, every command returns RDMCMD_REPLYERR_COMMUNICATION without reaching
        /// the API, and only another Activate sets it true again.
        /// </summary>
        private bool _deviceconnected = false;

        /// <summary>
        /// Flags reported by the Detected properties. ScannerSetup for a start clears all five.
        /// ParseScanWaitResponse overwrites the feeder, mid-track, double-feed and data-loss flags.
        /// ParseMsrWaitResponse and a print request with no data also set data loss, and the button
        /// wait sets the signal flag.
        /// </summary>
        private bool _detectedFeederSensor = false;
        private bool _detectedMidTrackSensor = false;
        private bool _detectedDoubleFeed = false;
        private bool _detectedDataLoss = false;
        private bool _detectedSignalButton = false;

        /// <summary>
        /// Counters kept by the device. Each full scan wait reply overwrites the item count from
        /// bytes 4 to 7 and the endorser dot count from bytes 28 to 31, so they are only as fresh
        /// as the last parsed reply.
        /// </summary>
        private int _itemScanCount = 0;
        private int _endorseDotCount = 0;

        /// <summary>
        /// UTF-8 builds capability name requests and ASCII decodes replies, so a reply byte above
        /// 0x7F turns into '?'.
        /// </summary>
        private UTF8Encoding _encoding = null;
        private ASCIIEncoding _decoding = null;

        /// <summary>
        /// Startup code from the last Reset; LoadScannerStatusState turns a non-zero code into an
        /// exception.
        /// </summary>
        private StartupErrorCodeType _scannerStartupErrorCode = StartupErrorCodeType.NoError_0;
        /// <summary>
        /// Version bytes 1 to 4 of the reset acknowledgement, kept as a number and as dotted hex
        /// text. The text becomes the Rcp entry in LoadVersions, which image requests later look up
        /// as their Firmware value.
        /// </summary>
        private uint _scannerRcpVersion = 0;
        private string _scannerRcpVersionString = "na";

        /// <summary>
        /// First four bytes of the last scan wait reply, passed through unchanged in
        /// GetScannerData.
        /// </summary>
        private uint _scannerScanStatus = 0;

        private LogWriter _loggerWorker = null;

        /// <summary>
        /// Clean-cycle records read from EEPROM by LoadCleanCyclesFromStorage.
        /// WriteCleanCycleDataToStorage changes these objects and then points _scannerDetail at
        /// them.
        /// </summary>
        private CleanCyclesData _cleanCycles = null;

        /// <summary>
        /// True after ActivateFraud when every spectrometer firmware load succeeded. Each K2
        /// capture, wait, recover and data method returns at once while it is false.
        /// </summary>
        private bool _fraudActive = false;

        /// <summary>
        /// State parsed from the most recent K2 wait reply, whichever spectrometer it came from.
        /// </summary>
        private K2StateType _k2iqState = K2StateType.RESET;
        /// <summary>
        /// Per-spectrometer arrays indexed 0 to count-1: _k2iqReply holds the last result record
        /// fetched by LoadK2DataBuffers and _k2iqCalData the calibration record. ActivateFraud
        /// creates all three, and they stay null when the K2 capability is absent.
        /// </summary>
        private byte[][] _k2iqReply = null;
        private byte[][] _k2iqCalData = null;
        /// <summary>
        /// Device ids of the spectrometers: 0 for a single unit, or 1, 2 and 3 for three units at
        /// indices 0, 1 and 2.
        /// </summary>
        private byte[] _k2iqSpectId = null;
        /// <summary>
        /// LED temperature and its in-range flag. Both are refreshed from wait replies of the first
        /// spectrometer, and the temperature also from the first result record.
        /// IsFraudLedTemperatureInRange and GetK2iqData throw [SpecTemp] while the flag is false.
        /// </summary>
        private float _ledTemperature = 0.0F;
        private bool _ledTemperatureInRange = false;
        private int _spectrometerCount = 0;

        /// <summary>
        /// Starts as IDLE, so OperationEnd returns true before any wait has been parsed.
        /// </summary>
        private ScanStateType _scannerScanState = ScanStateType.IDLE;
        private ScanErrorCodeType _scannerScanErrorCode = ScanErrorCodeType.NoError_0;
        /// <summary>
        /// _scannerConfigEndorseText is the padded text wanted for the current item.
        /// _scannerCurrentEndorseText is the text whose bitmap the device was last given. When the
        /// two match, BeginItemScan leaves the bitmap out. Reset and a failed eject empty the
        /// current text so the bitmap is sent again.
        /// </summary>
        private String _scannerConfigEndorseText = string.Empty;
        private String _scannerCurrentEndorseText = string.Empty;

        /// <summary>
        /// Threshold id for image processing: 2 when the Imager capability reports more than one
        /// imager, otherwise 0.
        /// </summary>
        private int _noisecleanerid = 0;

        /// <summary>
        /// Card scan count from bytes 8 to 11 of a scan wait reply. The flag is set by each
        /// BeginItemScan and tells GetImageData whether the last feed was an ID card.
        /// </summary>
        private int _scannerIdCardScanCount = 0;
        private bool _scannerIdCardScan = false;

        /// <summary>
        /// Named shared-memory mappings for large images, created only for the QCX model.
        /// NewImageData writes images here instead of returning them inline.
        /// </summary>
        private MemoryMappedFile _frontImageMMF = null;
        private MemoryMappedFile _backImageMMF = null;
        private MemoryMappedFile _referenceImageMMF = null;

        /// <summary>
        /// MSR state, raw status byte and swipe count from the last MSR wait reply.
        /// _scannerMsrReply holds the card data that followed, or null when none was available.
        /// </summary>
        private MsrStateType _scannerMsrState = MsrStateType.IDLE;
        private int _scannerMsrCardSwipeCount = 0;
        private uint _scannerMsrStatus = 0;
        private byte[] _scannerMsrReply = null;

        /// <summary>
        /// Printer error and state from the last printer reply.
        /// </summary>
        private PrintErrorCodeType _scannerPrintErrorCode = PrintErrorCodeType.NoError;
        private PrintStateType _scannerPrinterState = PrintStateType.IDLE;

        private ButtonState _scannerButtonState = ButtonState.NOTPRESENT;

        #region Constructor/Destructor
        /// <summary>
        /// Only wires up the API, the containers and the encodings; no device I/O happens until
        /// Activate. The logger is shared with ScannerApi through the same reference.
        /// </summary>
        internal SimplicityDevice(ref LogWriter loggerworker)
        {
            _loggerWorker = loggerworker;
            _loggerWorker.Trace(TRACENAME + "Constructor");

            _scannerApi = new ScannerApi(ref loggerworker);
            _deviceCaps = new DevCapCollection();
            _deviceConfiguration = new DeviceConfiguration();

            // Allocation must come first, because ClearOcrZoneResults writes into each of the ten
            // slots.
            InitializeOcrZoneResults();
            ClearOcrZoneResults();

            _encoding = new UTF8Encoding();
            _decoding = new ASCIIEncoding();
        }

        /// <summary>
        /// Releases the three image mappings when the instance is finalized; until then other
        /// processes can still open them by name.
        /// </summary>
        ~SimplicityDevice()
        {
            if (_frontImageMMF != null)
            {
                _frontImageMMF.Dispose();
                _frontImageMMF = null;
            }

            if (_backImageMMF != null)
            {
                _backImageMMF.Dispose();
                _backImageMMF = null;
            }

            if (_referenceImageMMF != null)
            {
                _referenceImageMMF.Dispose();
                _referenceImageMMF = null;
            }
        }
        #endregion

        #region IScannerDevice Properties
        public DeviceConfiguration Configuration
        {
            get { return _deviceConfiguration; }
            set { _deviceConfiguration = value; }
        }

        /// <summary>
        /// Refreshes counters, merchant, owner code and licenses from the fields before returning.
        /// It reads _scannerDetail, so Activate must have run.
        /// </summary>
        public QUARORO.Sci.Xml.ScannerDetail ScannerDetail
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
        /// Last item count parsed from a scan wait reply, not a count kept by this class.
        /// </summary>
        public int ItemScanCount
        {
            get { return _itemScanCount; }
        }

        /// <summary>
        /// Reports an empty hopper only for the EC9000 with a feeder configuration other than
        /// Single, as the feeder sensor not being tripped in the last parsed scan reply. Every
        /// other model reports false.
        /// </summary>
        public bool DetectedHopperEmpty
        {
            get
            {
                if (!_deviceCaps[DevCapType.Model].Detail.Equals("EC9000"))
                    return false;

                if (_scannerDetail.CapFeeder.Detail.Equals("Single"))
                    return false;

                return !_detectedFeederSensor;
            }
        }

        public bool DetectedFeederSensor
        {
            get
            {
                return _detectedFeederSensor;
            }
        }

        /// <summary>
        /// Checks the driver's registry entry only; no command is sent to the device.
        /// </summary>
        public bool DetectedScannerPresent
        {
            get
            {
                return IsDetectedScanner();
            }
        }

        /// <summary>
        /// Asks ScannerApi whether its connection is alive; _deviceconnected is not consulted.
        /// </summary>
        public bool DetectedScannerActive
        {
            get
            {
                return _scannerApi.IsAlive();
            }
        }

        public bool DetectedDoubleFeed
        {
            get
            {
                return _detectedDoubleFeed;
            }
        }

        /// <summary>
        /// Overwritten by every full scan reply and every MSR reply, and cleared by ScannerSetup
        /// for a start.
        /// </summary>
        public bool DetectedDataLoss
        {
            get
            {
                return _detectedDataLoss;
            }
        }

        public bool DetectedSignalButton
        {
            get
            {
                return _detectedSignalButton;
            }
        }

        #endregion

        #region IScannerDevice Implementation

        /// <summary>
        /// Each public operation method has this shape. A ScannerException passes through to the
        /// caller, and any other exception is rewrapped as a ScannerException whose message starts
        /// with "Exception detected" and whose advice is "Operation cancelled".
        /// </summary>
        public void Activate()
        {
            _loggerWorker.Trace(TRACENAME + "Method: Activate");

            try
            {
                ScannerActivate();
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Shuts the API down. The capability cache and details stay as they are, and a later
        /// Activate rebuilds them.
        /// </summary>
        public void Deactivate()
        {
            _loggerWorker.Trace(TRACENAME + "Method: Deactivate()");

            try
            {
                ScannerDeactivate();
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// licenseid must name a LicenseType, and hexlicensecode must be plain hex without a 0x
        /// prefix, because int.Parse with AllowHexSpecifier rejects the prefix. Either failure is
        /// rewrapped.
        /// </summary>
        public void License(string licenseid, string hexlicensecode)
        {
            _loggerWorker.Trace(TRACENAME + "Method: License - " + licenseid);

            try
            {
                ScannerLicense(licenseid, hexlicensecode);
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Applies a start-of-operation configuration to _deviceConfiguration. Call it before
        /// OperationBegin, whose scan path reads that configuration, including K2Capture.
        /// </summary>
        public void OperationSetup(QUARORO.Sci.Xml.StartOperationDetail startoperationdetail)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationSetup - Start");

            try
            {
                ScannerSetup(startoperationdetail);
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Applies the franking and endorsement parts of a completion detail. Every exception,
        /// including a ScannerException, is rewrapped here.
        /// </summary>
        public void OperationSetup(CompleteOperationDetail completeoperationdetail)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationSetup - Complete");

            try
            {
                ScannerSetup(completeoperationdetail);
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// details is positional per start type. A clean cycle reads [type name, directive] and
        /// check scans read [endorsement or null, resolution, color]. An ID card scan reads only
        /// [1] and [2], and Print reads [0] as base64 print data. A cast fails, and is rewrapped,
        /// when the boxed type differs.
        /// </summary>
        public void OperationBegin(Sci.StartType starttype, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationBegin - " + starttype.ToString());

            try
            {
                switch (starttype)
                {
                    case Sci.StartType.CleanCycle:
                        BeginCleanCycle((string)details[0], (int)details[1]);
                        break;
                    case Sci.StartType.ScanSingleItem:
                    case Sci.StartType.ScanBatchItems:
                        // K2Capture holds a K2CaptureType name set by ScannerSetup, and "None"
                        // skips the spectrometers. The temperature check runs first, so an
                        // out-of-range LED throws before anything is fed. Each capture is armed
                        // before BeginItemScan feeds the item.
                        K2CaptureType k2capture = (K2CaptureType)Enum.Parse(typeof(K2CaptureType), _deviceConfiguration.K2Capture);
                        if (k2capture != K2CaptureType.None)
                        {
                            IsFraudLedTemperatureInRange();

                            foreach (byte spectid in _k2iqSpectId)
                                BeginK2Capture(spectid, k2capture, _deviceConfiguration.K2Data);
                        }
                        // A null endorsement is allowed here and leads BeginItemScan to send no
                        // bitmap.
                        PhysicalEndorsementDetail physicalendorsementdetail = ((details[0] != null) ? (PhysicalEndorsementDetail)details[0] : null);
                        BeginItemScan(false, false, physicalendorsementdetail, (int)details[1], (string)details[2]);
                        break;
                    // ID cards are never endorsed, so the endorsement argument is null.
                    case Sci.StartType.ScanIdCard:
                        BeginItemScan(true, false, null, (int)details[1], (string)details[2]);
                        break;
                    case Sci.StartType.ScanDecisionItem:
                        BeginItemScan(false, true, (PhysicalEndorsementDetail)details[0], (int)details[1], (string)details[2]);
                        break;
                    // Resetting first discards any earlier card data before the reader is enabled.
                    case Sci.StartType.SwipeMsrCard:
                        ResetMsr();
                        BeginMsrSwipe();
                        break;
                    case Sci.StartType.Print:
                        // Missing print data is reported through DetectedDataLoss rather than as
                        // an exception.
                        if (details[0] == null)
                            _detectedDataLoss = true;
                        else
                            BeginPrint((string)details[0]);
                        break;
                    case Sci.StartType.PressSignalButton:
                        BeginSignalButtonPress();
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// details is [wait interval in ms, resolution, data buffer ids] and is read for every
        /// start type before the switch; details[2] must be a boxed byte. A wait interval of -1
        /// (_WaitDocDetect) selects a document-detect wait for clean cycles and check scans.
        /// </summary>
        public void OperationWait(Sci.StartType starttype, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationWait - " + starttype.ToString());

            int waitinterval = (int)details[0];
            int resolution = (int)details[1];
            byte dataids = (byte)details[2];

            try
            {
                switch (starttype)
                {
                    case Sci.StartType.CleanCycle:
                        if (waitinterval == _WaitDocDetect)
                            WaitForDocDetect();
                        else
                            WaitForItemComplete(waitinterval, resolution, dataids);
                        break;
                    case Sci.StartType.ScanIdCard:
                        WaitForItemComplete(waitinterval, resolution, dataids);
                        break;
                    case Sci.StartType.ScanSingleItem:
                    case Sci.StartType.ScanDecisionItem:
                    case Sci.StartType.ScanBatchItems:
                        //Wait for Item action complete. 
                        if (waitinterval == _WaitDocDetect)
                            WaitForDocDetect();
                        else
                        {
                            // The item wait comes first. Each spectrometer is then waited on with
                            // the same interval, so K2 results are fetched after the item has
                            // passed.
                            WaitForItemComplete(waitinterval, resolution, dataids);

                            K2CaptureType k2capture = (K2CaptureType)Enum.Parse(typeof(K2CaptureType), _deviceConfiguration.K2Capture);
                            if (k2capture != K2CaptureType.None)
                            {
                                foreach (byte spectid in _k2iqSpectId)
                                    WaitForK2CaptureComplete(waitinterval, spectid);
                            }
                        }
                        break;
                    case Sci.StartType.SwipeMsrCard:
                        WaitForMsrComplete(waitinterval);
                        break;
                    case Sci.StartType.Print:
                        WaitForPrintComplete(waitinterval);
                        break;
                    case Sci.StartType.PressSignalButton:
                        WaitForSignalButtonComplete(waitinterval);
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Only decision items have a completion step. details is [accept, resolution, data buffer
        /// ids as byte, endorsement, franking detail].
        /// </summary>
        public void OperationComplete(Sci.StartType starttype, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationComplete - " + starttype.ToString());

            try
            {
                switch (starttype)
                {
                    case Sci.StartType.ScanDecisionItem:
                        CompleteDecisionItemScan((bool)details[0], (int)details[1], (byte)details[2],
                            (PhysicalEndorsementDetail)details[3], (FrankDetail)details[4]);
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// For a clean cycle, details is [type name, update date, update document count, update
        /// cycle count]. The return value is whether the last parsed scan state is IDLE. For card
        /// swipes that is still the state left by the last scan reply, since the MSR wait does not
        /// change it.
        /// </summary>
        public bool OperationEnd(Sci.StartType starttype, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationEnd - " + starttype.ToString());

            try
            {
                switch (starttype)
                {
                    case Sci.StartType.CleanCycle:
                        // A paper-path clean feeds an item like a scan, so the scan must be ended
                        // before the record is written.
                        if ((string)details[0] == "PaperPath")
                            EndItemScan();
                        WriteCleanCycleDataToStorage((string)details[0], (bool)details[1], (bool)details[2], (bool)details[3]);
                        break;
                    case Sci.StartType.ScanSingleItem:
                    case Sci.StartType.ScanIdCard:
                    case Sci.StartType.ScanDecisionItem:
                    case Sci.StartType.ScanBatchItems:
                        EndItemScan();
                        break;
                    case Sci.StartType.SwipeMsrCard:
                        WaitForMsrComplete(0);
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }

                return ( _scannerScanState == ScanStateType.IDLE );
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// Check scans are recovered from the last parsed scan state, then each spectrometer is
        /// aborted and cleared as needed when K2 capture is configured. ID cards and clean cycles
        /// recover only the scan unit. The MSR, printer and button recoveries reset and poll their
        /// own unit.
        /// </summary>
        public void OperationRecover(Sci.StartType starttype)
        {
            _loggerWorker.Trace(TRACENAME + "Method: OperationRecover - " + starttype.ToString());

            try
            {
                switch (starttype)
                {
                    case Sci.StartType.ScanSingleItem:
                    case Sci.StartType.ScanDecisionItem:
                    case Sci.StartType.ScanBatchItems:
                
                        //Recover Scan means fix it up based on _scannerScanState
                        RecoverScan();
                        K2CaptureType k2capture = (K2CaptureType)Enum.Parse(typeof(K2CaptureType), _deviceConfiguration.K2Capture);
                        if (k2capture != K2CaptureType.None)
                        {
                            foreach (byte spectid in _k2iqSpectId)
                                RecoverK2Capture(spectid);
                        }
                        break;
                    case Sci.StartType.ScanIdCard:
                    case Sci.StartType.CleanCycle:
                        RecoverScan();
                        break;
                    case Sci.StartType.SwipeMsrCard:
                        RecoverMsr();
                        break;
                    case Sci.StartType.Print:
                        RecoverPrint();
                        break;
                    case Sci.StartType.PressSignalButton:
                        RecoverSignalButton();
                        break;
                    default:
                        _loggerWorker.Trace(TRACENAME + starttype.ToString() + " - Not Implemented");
                        break;
                }
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }
        }

        /// <summary>
        /// devicedatadetail is cast to the detail type of the requested data. For Micr, an optional
        /// details[0] is passed on as the file name for the reference image. Image reads [surface,
        /// metadata, file name], and Ocr reads the zone slot index. Unhandled types return null.
        /// </summary>
        public object GetData(DeviceDataType devicedatatype, object devicedatadetail, object[] details)
        {
            _loggerWorker.Trace(TRACENAME + "Method: GetData - " + devicedatatype.ToString());

            try
            {
                switch (devicedatatype)
                {
                    case DeviceDataType.Micr:
                        string format = string.Empty;
                        if (details != null)
                            format = (string)details[0];
                        return GetMicrData((MicrDetail)devicedatadetail, format);
                    case DeviceDataType.Image:
                        string surface = (string)details[0];
                        MetaDataDetail metadatadetail = (MetaDataDetail)details[1];
                        string filename = (string)details[2];
                        return GetImageData((ImageDetail)devicedatadetail, surface, metadatadetail, filename);
                    case DeviceDataType.Ocr:
                        int index = (int)details[0];
                        return GetOcrZoneData((ZoneDetail)devicedatadetail, index);
                    case DeviceDataType.Msr:
                        return GetMsrData((MsrDetail)devicedatadetail);
                    case DeviceDataType.K2iq:
                        return GetK2iqData((K2iqDetail)devicedatadetail);
                    case DeviceDataType.Scanner:
                        return GetScannerData();
                    default:
                        _loggerWorker.Trace(TRACENAME + devicedatatype.ToString() + " - Not Implemented");
                        break;

                }
            }
            catch (ScannerException se)
            {
                throw se;
            }
            catch (Exception ex)
            {
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }

            return null;
        }

        /// <summary>
        /// Routes a diagnostic by id; address and base64data mean different things per id. An
        /// unknown id returns null without error. Failures are logged with the full request before
        /// being rethrown.
        /// </summary>
        public string[] IssueDiagnostic(string trace, string id, string action, uint address, string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "Method: IssueDiagnostic - trace[" + trace + "]  id[" + id + "] action[" + action + "] address[" + address.ToString() + "]");

            try
            {
                switch (id)
                {
                    case "Beeper":
                        return Beeper(action, ref base64data);
                    case "CalData":
                        return CalData(action, base64data);
                    case "DevCaps":
                        return DevCaps(action);
                    case "Document":
                        return Document(action, address);
                    case "Eeprom":
                        return Eeprom(action, address, base64data);
                    case "Fpga":
                        return Fpga(action, address, base64data);
                    case "ImageCcd":
                        return ImageCcd(action, address, base64data);
                    case "LedState":
                        return LedState(action, base64data);
                    case "Motor":
                        return Motor(action, address, base64data);
                    case "VideoCorrection":
                        return VideoCorrection(action, base64data);
                    case "Reinitialize":
                        return Reinitialize(action);
                }
            }
            catch (ScannerException se)
            {
                _loggerWorker.Trace(TRACENAME + "Method: IssueDiagnostic - trace[" + trace + "]  id[" + id + "] action[" + action + "] address[" + address.ToString() + "] FAILED " + se.Message);
                throw se;
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "Method: IssueDiagnostic - trace[" + trace + "]  id[" + id + "] action[" + action + "] address[" + address.ToString() + "] FAILED " + ex.Message);
                throw new ScannerException("Exception detected (" + ex.Message + ")", "Operation cancelled");
            }

            return null;
        }

        #endregion

        #region Scanner Private Methods

        /// <summary>
        /// The order matters. Reset fills the version and startup code. LoadDeviceCapabilities
        /// fills _deviceCaps, which the noise cleaner, mappings, K2 setup, configuration and
        /// details all read. LoadScannerDetails must precede ValidateSerialNumber.
        /// </summary>
        private void ScannerActivate()
        {
            _loggerWorker.Trace(TRACENAME + "ScannerActivate");

            StartupScannerApi();

            Reset();

            LoadDeviceCapabilities();

            _noisecleanerid = ImageNoiseCleaningAlgorithm();

            if (_deviceCaps[DevCapType.Model].Detail.Equals("QCX"))
                CreateMemoryMappedFiles();

            // A K2 detail containing "3x1" selects three spectrometers; any other available K2
            // detail selects one.
            if(_deviceCaps[DevCapType.K2].Available)
                ActivateFraud((_deviceCaps[DevCapType.K2].Detail.Contains("3x1")) ? 3 : 1);

            // The status problem is held rather than thrown so that configuration and details
            // still load; it is thrown only after LoadScannerDetails.
            ScannerException scannerexception = LoadScannerStatusState();

            LoadDeviceConfiguration();

            LoadScannerDetails();

            if (scannerexception != null)
                throw scannerexception;

            // 13 is the length the invalid serial is padded to in the error message.
            ValidateSerialNumber(13);
        }

        private void ScannerDeactivate()
        {
            _loggerWorker.Trace(TRACENAME + "ScannerDeactivate");

            _scannerApi.ShutDown();
        }

        /// <summary>
        /// Writes one license code to the device and then reloads every license. The payload is two
        /// fixed leading bytes, the license id, then the code least significant byte first, so
        /// "0A0B0C0D" is sent as 0D 0C 0B 0A.
        /// </summary>
        private void ScannerLicense(string licenseid, string hexlicensecode)
        {
            _loggerWorker.Trace(TRACENAME + "ScannerLicense - " + licenseid);

            LicenseType license = (LicenseType)Enum.Parse(typeof(LicenseType), licenseid);
            int licensecodenumber = int.Parse(hexlicensecode, System.Globalization.NumberStyles.AllowHexSpecifier);

            byte[] config = new byte[7];
            config[0] = 43;
            config[1] = 77;
            config[2] = (byte)license;
            config[3] = (byte)(licensecodenumber & 0x0FF);
            licensecodenumber = licensecodenumber >> 8;
            config[4] = (byte)(licensecodenumber & 0x0FF);
            licensecodenumber = licensecodenumber >> 8;
            config[5] = (byte)(licensecodenumber & 0x0FF);
            licensecodenumber = licensecodenumber >> 8;
            config[6] = (byte)(licensecodenumber & 0x0FF);

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_SETCONFIGURATION, config, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new Exception(RdmposCmdType.RDMCMD_SCAN_SETCONFIGURATION.ToString() + ": " + response.ToString());
            }

            // Reloading validates the stored codes again. The new list therefore includes the
            // license only if ScannerApi accepts the code for this serial number.
            LoadLicenses();

            _scannerDetail.MetaLicenses = _deviceConfiguration.Licenses;
        }

        /// <summary>
        /// Copies a start detail into _deviceConfiguration, tracing only values that change. The
        /// detection flags are cleared first so nothing from an earlier operation is reported for
        /// this one.
        /// </summary>
        private void ScannerSetup(StartOperationDetail startoperationdetail)
        {
            _loggerWorker.Trace(TRACENAME + "ScannerSetup - Start");

            _detectedFeederSensor = false;
            _detectedMidTrackSensor = false;
            _detectedDoubleFeed = false;
            _detectedDataLoss = false;
            _detectedSignalButton = false;

            //Double
            _deviceConfiguration.DoubleFeedEnabled = startoperationdetail.DoubleFeedDetection.Enabled;
            if (_deviceConfiguration.DoubleFeedEnabled)
            {
                if (startoperationdetail.DoubleFeedDetection.Update)
                {
                    float sensitivity = startoperationdetail.DoubleFeedDetection.Sensitivity;
                    // The cast applies to the rounded product, and the division is integer:
                    // factory 200 with sensitivity 63.4 gives 12680, then 126. The 254 cap keeps
                    // the level below 0xFF, the byte LoadDoubleFeed reads as unset.
                    int doublefeedlevel = (int)Math.Round(_deviceConfiguration.DoubleFeedFactory * sensitivity) / 100;
                    if (doublefeedlevel > 254)
                        doublefeedlevel = 254;
                    // Only a changed level is written, and the configuration takes it only when
                    // the device accepts it. A failed write keeps the old level, and the next
                    // setup tries again.
                    if (doublefeedlevel != _deviceConfiguration.DoubleFeedLevel)
                    {
                        bool success = SetDoubleFeedLevel((byte)doublefeedlevel);
                        if (success)
                            _deviceConfiguration.DoubleFeedLevel = doublefeedlevel;
                        _loggerWorker.Trace(TRACENAME + "OperationSetup SetDoubleFeedLevel returned " + success.ToString() + " DoubleFeedLevel[" + _deviceConfiguration.DoubleFeedLevel.ToString() + "]");
                    }
                }
            }

            //Frank
            _deviceConfiguration.FrankEnabled = startoperationdetail.Frank.Enabled;
            // Franking settings are only stored here. BeginItemScan and CompleteDecisionItemScan
            // put them into the feed and eject payloads.
            _deviceConfiguration.FrankUpdate = startoperationdetail.Frank.Update;
            if (startoperationdetail.Frank.Enabled)
            {
                if (startoperationdetail.Frank.Update)
                {
                    if (_deviceConfiguration.FrankRegionLength != startoperationdetail.Frank.RegionLength)
                    {
                        _deviceConfiguration.FrankRegionLength = startoperationdetail.Frank.RegionLength;
                        _loggerWorker.Trace(TRACENAME + "OperationSetup FrankRegionLength[" + _deviceConfiguration.FrankRegionLength.ToString() + "]");

                    }

                    if (_deviceConfiguration.FrankRegionOffset != startoperationdetail.Frank.RegionOffset)
                    {
                        _deviceConfiguration.FrankRegionOffset = startoperationdetail.Frank.RegionOffset;
                        _loggerWorker.Trace(TRACENAME + "OperationSetup FrankRegionOffset[" + _deviceConfiguration.FrankRegionOffset.ToString() + "]");
                    }
                }
            }

            //Image
            if (startoperationdetail.Image.Enabled)
            {
                if (_deviceConfiguration.ImageFormat != startoperationdetail.Image.Format)
                {
                    _deviceConfiguration.ImageFormat = startoperationdetail.Image.Format;
                    _loggerWorker.Trace(TRACENAME + "OperationSetup ImageFormat[" + _deviceConfiguration.ImageFormat + "]");
                }
                if (_deviceConfiguration.ImageEndian != startoperationdetail.Image.Endian)
                {
                    _deviceConfiguration.ImageEndian = startoperationdetail.Image.Endian;
                    _loggerWorker.Trace(TRACENAME + "OperationSetup ImageEndian[" + _deviceConfiguration.ImageEndian + "]");
                }
                if (_deviceConfiguration.ImageCapture != startoperationdetail.Image.Surfaces)
                {
                    _deviceConfiguration.ImageCapture = startoperationdetail.Image.Surfaces;
                    _loggerWorker.Trace(TRACENAME + "OperationSetup ImageCapture[" + _deviceConfiguration.ImageCapture + "]");
                }
            }
            else
            {
                // With imaging off, ImageCapture becomes "None", which the QCX branch of
                // BeginItemScan reads when choosing the imager mode.
                _deviceConfiguration.ImageCapture = "None";
            }

            //Special case - if data is empty string enabled becomes false
            if (String.IsNullOrWhiteSpace(startoperationdetail.PhysicalEndorsement.Data))
                startoperationdetail.PhysicalEndorsement.Enabled = false;

            //Endorse
            _deviceConfiguration.EndorseEnabled = startoperationdetail.PhysicalEndorsement.Enabled;
            // Edge and type feed the bitmap and edge byte that BeginItemScan builds.
            if (startoperationdetail.PhysicalEndorsement.Enabled)
            {
                if (_deviceConfiguration.EndorseEdge != startoperationdetail.PhysicalEndorsement.ReferenceEdge)
                {
                    _deviceConfiguration.EndorseEdge = startoperationdetail.PhysicalEndorsement.ReferenceEdge;
                    _loggerWorker.Trace(TRACENAME + "OperationSetup EndorseEdge[" + _deviceConfiguration.EndorseEdge + "]");
                }

                if (_deviceConfiguration.EndorseType != startoperationdetail.PhysicalEndorsement.Type)
                {
                    _deviceConfiguration.EndorseType = startoperationdetail.PhysicalEndorsement.Type;
                    _loggerWorker.Trace(TRACENAME + "OperationSetup EndorseType[" + _deviceConfiguration.EndorseType + "]");
                }
            }

            //Micr
            if (startoperationdetail.Micr.Enabled)
            {
                if (_deviceConfiguration.MicrFont != startoperationdetail.Micr.Font)
                {
                    _deviceConfiguration.MicrFont = startoperationdetail.Micr.Font;
                    _loggerWorker.Trace(TRACENAME + "OperationSetup MicrFontType[" + _deviceConfiguration.MicrFont + "]");
                }
            }
            else 
            {
                // "None" marks MICR as off for the QCX imager mode choice in BeginItemScan.
                _deviceConfiguration.MicrFont = "None";
            }

            //K2iq
            _deviceConfiguration.K2Capture = "None";
            // K2 capture is reset on every setup, so it runs only for operations whose start
            // detail enables it. The optional base64 payload becomes K2Data, used for point
            // updates.
            _deviceConfiguration.K2Data = null;
            if (startoperationdetail.K2iq.Enabled)
            {
                _deviceConfiguration.K2Capture = startoperationdetail.K2iq.Type;
                _loggerWorker.Trace(TRACENAME + "OperationSetup K2Capture[" + _deviceConfiguration.K2Capture + "]");
                if (!string.IsNullOrWhiteSpace(startoperationdetail.K2iq.Base64Data))
                {
                    _deviceConfiguration.K2Data = Convert.FromBase64String(startoperationdetail.K2iq.Base64Data);
                    _loggerWorker.Trace(TRACENAME + "OperationSetup K2Data["+ _deviceConfiguration.K2Data + "]");
                } else 
                {
                    _deviceConfiguration.K2Data = null;
                }

            }
        }

        /// <summary>
        /// Only the franking and endorsement sections are applied, each only when present. A null
        /// section leaves the current configuration unchanged.
        /// </summary>
        private void ScannerSetup(CompleteOperationDetail completeoperationdetail)
        {
            _loggerWorker.Trace(TRACENAME + "ScannerSetup - Complete");

            //Frank
            if (completeoperationdetail.Frank != null)
            {
                _deviceConfiguration.FrankEnabled = completeoperationdetail.Frank.Enabled;
                _deviceConfiguration.FrankUpdate = completeoperationdetail.Frank.Update;
                if (completeoperationdetail.Frank.Enabled)
                {
                    if (completeoperationdetail.Frank.Update)
                    {
                        if (_deviceConfiguration.FrankRegionLength != completeoperationdetail.Frank.RegionLength)
                        {
                            _deviceConfiguration.FrankRegionLength = completeoperationdetail.Frank.RegionLength;
                            _loggerWorker.Trace(TRACENAME + "OperationSetup FrankRegionLength[" + _deviceConfiguration.FrankRegionLength.ToString() + "]");

                        }

                        if (_deviceConfiguration.FrankRegionOffset != completeoperationdetail.Frank.RegionOffset)
                        {
                            _deviceConfiguration.FrankRegionOffset = completeoperationdetail.Frank.RegionOffset;
                            _loggerWorker.Trace(TRACENAME + "OperationSetup FrankRegionOffset[" + _deviceConfiguration.FrankRegionOffset.ToString() + "]");
                        }
                    }
                }
            }

            //Endorse
            if (completeoperationdetail.PhysicalEndorsement != null)
            {
                _deviceConfiguration.EndorseEnabled = completeoperationdetail.PhysicalEndorsement.Enabled;
                if (completeoperationdetail.PhysicalEndorsement.Enabled)
                {
                    if (_deviceConfiguration.EndorseEdge != completeoperationdetail.PhysicalEndorsement.ReferenceEdge)
                    {
                        _deviceConfiguration.EndorseEdge = completeoperationdetail.PhysicalEndorsement.ReferenceEdge;
                        _loggerWorker.Trace(TRACENAME + "OperationSetup EndorseEdge[" + _deviceConfiguration.EndorseEdge + "]");
                    }

                    if (_deviceConfiguration.EndorseType != completeoperationdetail.PhysicalEndorsement.Type)
                    {
                        _deviceConfiguration.EndorseType = completeoperationdetail.PhysicalEndorsement.Type;
                        _loggerWorker.Trace(TRACENAME + "OperationSetup EndorseType[" + _deviceConfiguration.EndorseType + "]");
                    }
                }
            }

        }

        /// <summary>
        /// A paper-path clean runs an ordinary feed with no endorsement and bilevel color, passing
        /// the directive as the resolution. Roller cleans run a motor for directive milliseconds.
        /// Unknown types do nothing.
        /// </summary>
        private void BeginCleanCycle(string cleancycletype, int directive)
        {
            _loggerWorker.Trace(TRACENAME + "BeginCleanCycle - cleancycletype " + cleancycletype);

            switch (cleancycletype)
            {
                case "PaperPath":
                    BeginItemScan(false, false, null, directive, "Bilevel");
                    break;
                case "MainRoller":
                    RunMotor(cleancycletype, directive);
                    break;
                case "FeedRoller":
                    RunMotor(cleancycletype, directive);
                    break;
            }
        }

        /// <summary>
        /// Resets the device, waits a second, and acknowledges the reset to read the firmware
        /// version and startup error code. The held endorsement text is forgotten so the next item
        /// sends its bitmap again.
        /// </summary>
        private void Reset()
        {
            _loggerWorker.Trace(TRACENAME + "Method: Reset");

            _scannerCurrentEndorseText = string.Empty;

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_GEN_RESET, null, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_GEN_RESET.ToString() + ':' + response.ToString(), "Check scanner power and connection");
            }

            Thread.Sleep(1000);

            byte[] ackreply = null;

            response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_GEN_ACK_RESET, null, ref ackreply, 256);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_GEN_ACK_RESET.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }

            _scannerRcpVersionString = ackreply[4].ToString("X02") + "." + ackreply[3].ToString("X02") + "." + ackreply[2].ToString("X02") + "." + ackreply[1].ToString("X02");
            _scannerRcpVersion = BitConverter.ToUInt32(ackreply, 1);

            // Bytes 5 and 6 hold the startup error code, so the acknowledgement must be at least
            // seven bytes.
            _scannerStartupErrorCode = (StartupErrorCodeType)BitConverter.ToUInt16(ackreply, 5);

            _loggerWorker.Trace(TRACENAME + "Reset - _scannerStartupErrorCode: " + _scannerStartupErrorCode.ToString());
        }

        /// <summary>
        /// A serial that parses as a long passes unchanged. Otherwise each non-digit is shown as
        /// '?' and logged as its hex code, the result is padded with '?' to len, and the method
        /// throws. "12A4" becomes "12?4?????????" with raw text "120x414". An empty or "None"
        /// serial fails the same way.
        /// </summary>
        private void ValidateSerialNumber(int len)
        {
            long x = 0;
            string rawserial = string.Empty;

            if (!long.TryParse(_scannerDetail.MetaSerialNumber, out x))
            {
                //serial number contains unexpected device
                string newserial = string.Empty;
                foreach (char z in _scannerDetail.MetaSerialNumber.ToCharArray())
                {
                    if (Char.IsNumber(z))
                    {
                        newserial += z.ToString();
                        rawserial += z.ToString();
                    }
                    else
                    {
                        newserial += "?";
                        byte b = Convert.ToByte(z);
                        rawserial +=  "0x" + b.ToString("X2");
                    }
                }
                newserial = newserial.PadRight(len, '?');
                _scannerDetail.MetaSerialNumber = newserial;
            }
            // After rewriting, a '?' can only stand for a character that was not a digit.
            if (_scannerDetail.MetaSerialNumber.Contains("?"))
            {
                throw new ScannerException("SerialNumber: " + _scannerDetail.MetaSerialNumber + ": NOT VALID [" + rawserial + "]", "Cannot continue");
            }

            _loggerWorker.Trace(TRACENAME + "ValidateSerialNumber " + _scannerDetail.MetaSerialNumber + " is VALID");
        }

        /// <summary>
        /// Parses the Imager capability as a count. Two or more imagers select cleaner 2, while one
        /// imager or a non-numeric detail such as "None" selects 0.
        /// </summary>
        private int ImageNoiseCleaningAlgorithm()
        {
            int cleanerid = 0;

            int imagers = 0;
            if (int.TryParse(_deviceCaps[DevCapType.Imager].Detail, out imagers))
            {
                cleanerid = (imagers > 1) ? 2 : 0;
            }

            return cleanerid;
        }

        /// <summary>
        /// Reads the Count value under the driver service's Enum key, where a positive count means
        /// a device instance is present. A missing key or value, or a value that is not a DWORD so
        /// the int cast throws, ends as false.
        /// </summary>
        private bool IsDetectedScanner()
        {
            try
            {
                _loggerWorker.Trace(TRACENAME + "Check registry entry for RDMSIMDRVS");
                using (RegistryKey RegKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\RDMSIMDRVS\\Enum", false))
                if (RegKey != null)
                {
                    object countobj = RegKey.GetValue("Count");
                    if (countobj != null)
                    {
                        if ((int)countobj > 0)
                        {
                            _loggerWorker.Trace(TRACENAME + "Detected registry entry for RDMSIMDRVS");
                            return true;
                        }
                    }
                }
                _loggerWorker.Trace(TRACENAME + "No registry entry for RDMSIMDRVS - no connection");
                return false;
            }
            catch (Exception ex)
            {
                _loggerWorker.LogError("IsDetectedScanner", TRACENAME + "IsDetectedScanner EXCEPTION: " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Starts the API. On failure it shuts the API down, waits two seconds and tries once more;
        /// a second failure shuts it down again and throws.
        /// </summary>
        private void StartupScannerApi()
        {
            _loggerWorker.Trace(TRACENAME + "StartupScannerApi");

            _deviceconnected = _scannerApi.StartUp();
            if (! _deviceconnected)
            {
                _scannerApi.ShutDown();
                Thread.Sleep(2000);
                _deviceconnected = _scannerApi.StartUp();
                if (!_deviceconnected)
                {
                    _scannerApi.ShutDown();
                    throw new ScannerException("StartupScannerApi", "Check scanner power and connection");
                }
            }
        }

        /// <summary>
        /// Rebuilds the capability cache from scratch with one device query per capability; later
        /// code indexes it by DevCapType.
        /// </summary>
        private void LoadDeviceCapabilities()
        {
            _loggerWorker.Trace(TRACENAME + "LoadDeviceCapabilities");

            _deviceCaps.Clear();
            _deviceCaps.Add(LoadDevCap(DevCapType.Board));
            _deviceCaps.Add(LoadDevCap(DevCapType.ImageType));
            _deviceCaps.Add(LoadDevCap(DevCapType.EndorseImagingType));
            _deviceCaps.Add(LoadDevCap(DevCapType.Duplex));
            _deviceCaps.Add(LoadDevCap(DevCapType.Micr));
            _deviceCaps.Add(LoadDevCap(DevCapType.EndorserType));
            _deviceCaps.Add(LoadDevCap(DevCapType.FeederConfig));
            _deviceCaps.Add(LoadDevCap(DevCapType.FrankType));
            _deviceCaps.Add(LoadDevCap(DevCapType.Ccd));
            _deviceCaps.Add(LoadDevCap(DevCapType.SignalButton));
            _deviceCaps.Add(LoadDevCap(DevCapType.CodeLine));
            _deviceCaps.Add(LoadDevCap(DevCapType.Model));
            _deviceCaps.Add(LoadDevCap(DevCapType.Speed));
            _deviceCaps.Add(LoadDevCap(DevCapType.Msr));
            _deviceCaps.Add(LoadDevCap(DevCapType.Firmware));
            _deviceCaps.Add(LoadDevCap(DevCapType.Printer));
            _deviceCaps.Add(LoadDevCap(DevCapType.ComPort));
            _deviceCaps.Add(LoadDevCap(DevCapType.SerialNumber));
            _deviceCaps.Add(LoadDevCap(DevCapType.NoiseCleaner));
            _deviceCaps.Add(LoadDevCap(DevCapType.Display));
            _deviceCaps.Add(LoadDevCap(DevCapType.Usb));
            _deviceCaps.Add(LoadDevCap(DevCapType.Imager));
            _deviceCaps.Add(LoadDevCap(DevCapType.K2));
        }

        /// <summary>
        /// Asks the device for one capability by name, sent as the enum name in UTF-8 followed by a
        /// zero byte. Exists is true for any non-empty OK reply. Detail is the reply text without
        /// its final byte, or "None" when the query fails or the text is blank. Available is false
        /// exactly when Detail is "None".
        /// </summary>
        private DevCap LoadDevCap(DevCapType capid)
        {
            DevCap cap = new DevCap();
            cap.Id = capid;

            byte[] capname = _encoding.GetBytes(capid.ToString());
            byte[] cmdmsg = new byte[capname.Length + 1];
            capname.CopyTo(cmdmsg, 0);
            cmdmsg[cmdmsg.Length - 1] = 0;

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_GEN_GET_CAPABILITIES, cmdmsg, ref reply, 256);
            if (response == RdmposReplyType.RDMPOS_OK)
            {
                if (reply != null)
                {
                    if (reply.Length != 0)
                    {
                        cap.Exists = true;
                        cap.Detail = _decoding.GetString(reply, 0, reply.Length - 1);
                        // Model text loses its hyphens so that, for example, "EC-9000" matches the
                        // ScannerModelType name EC9000.
                        if (capid.Equals(DevCapType.Model))
                            cap.Detail = cap.Detail.Replace("-", string.Empty);
                    }
                }
            }
            else
            {
                cap.Detail = "None";
            }

            if (string.IsNullOrWhiteSpace(cap.Detail))
                cap.Detail = "None";

            // A device that answers with a one-byte reply ends with Exists true but Available
            // false, which DevCaps reports as NotLicensed.
            cap.Available = (cap.Detail.Equals("None")) ? false : true;

            _loggerWorker.Trace(TRACENAME + "LoadDevCap(capid: " + cap.Id.ToString() +
                ") - [Exists: " + cap.Exists.ToString() + "] [Available: " + cap.Available.ToString() + "] [Detail: " + cap.Detail + "]" + Environment.NewLine);

            return cap;
        }

        /// <summary>
        /// Returns the first problem found instead of throwing, so Activate can finish loading. It
        /// rejects a non-zero startup code and polls the scan unit. It clears a scan error or a
        /// tripped mid-track sensor, then polls the MSR, printer and button units the device
        /// reports.
        /// </summary>
        private ScannerException LoadScannerStatusState()
        {
            _loggerWorker.Trace(TRACENAME + "LoadScannerStatusState");

            try
            {
                if (_scannerStartupErrorCode != StartupErrorCodeType.NoError_0)
                {
                    throw new ScannerException(_scannerStartupErrorCode.ToString(), "Reset scanner and try again");
                }

                // A zero-interval poll reads the current scan state and sensors without waiting
                // for an item.
                WaitForItemComplete();

                if (_detectedMidTrackSensor || _scannerScanState == ScanStateType.ERROR)
                    ClearScannerError( false );

                // The feeder flag from this startup poll is dropped so it is not reported for the
                // first operation.
                _detectedFeederSensor = false;

                if (_deviceCaps[DevCapType.Msr].Available)
                    WaitForMsrComplete(0);

                if (_deviceCaps[DevCapType.Printer].Available)
                    WaitForPrintComplete(0);

                if (_deviceCaps[DevCapType.SignalButton].Available)
                    WaitForSignalButtonComplete(0);
            }
            catch (ScannerException scannerex)
            {
                // A [Timeout] is ignored and null is returned, but the later steps in the try are
                // skipped. The MSR, printer and button waits throw [Timeout] even with a zero
                // interval.
                if (scannerex.Message != "[Timeout]") //timeout not important in LoadScannerStatus
                    return scannerex;
            }
            catch (Exception ex)
            {
                return new ScannerException(ex.Message, "Reset scanner and try again");
            }

            return null;
        }

        /// <summary>
        /// For the QCX model the stored-configuration queries are skipped and defaults are used.
        /// The MICR font is read for every model.
        /// </summary>
        private void LoadDeviceConfiguration()
        {
            _loggerWorker.Trace(TRACENAME + "LoadDeviceConfiguration");

            if (_deviceCaps[DevCapType.Model].Detail.Equals("QCX"))
            {
                //defaults
                _deviceConfiguration.DoubleFeedFactory = 0;
                _deviceConfiguration.DoubleFeedLevel = 0;
                _deviceConfiguration.FrankRegionOffset = 0;
                _deviceConfiguration.FrankRegionLength = 0;
                _deviceConfiguration.Merchant = string.Empty;
                _deviceConfiguration.OwnerCode = string.Empty;
                _deviceConfiguration.ImageEndian = string.Empty;
                _deviceConfiguration.Licenses = string.Empty;
            }
            else
            {
                LoadDoubleFeed();

                LoadFrankRegion();

                LoadMerchant();

                LoadOwnerCode();

                LoadImageEndian();

                LoadLicenses();
            }

            LoadMicrFont();
        }

        /// <summary>
        /// Reply byte 0 is the factory level and byte 1 the current level, where 0xFF means none
        /// set: [120, 0xFF] gives level 120 and [120, 90] gives 90. A reply shorter than two bytes
        /// leaves both values as they were.
        /// </summary>
        private void LoadDoubleFeed()
        {
            byte[] reply = GetConfig(RdmposCfgType.DoubleFeedLevel);
            if (reply != null)
            {
                if (reply.Length > 1)
                {
                    _deviceConfiguration.DoubleFeedFactory = reply[0];
                    _deviceConfiguration.DoubleFeedLevel = (reply[1] == 0xFF) ? reply[0] : reply[1];
                }
            }

            _loggerWorker.Trace(TRACENAME + "LoadDoubleFeed - " +
                "[DoubleFeedEnabled: " + _deviceConfiguration.DoubleFeedEnabled.ToString() + "] " +
                "[DoubleFeedFactory: " + _deviceConfiguration.DoubleFeedFactory.ToString() + "] " +
                "[DoubleFeedLevel: " + _deviceConfiguration.DoubleFeedLevel.ToString() + "]");
        }

        /// <summary>
        /// 0xFF in either byte selects the fixed default, 10 for the offset and 30 for the length.
        /// </summary>
        private void LoadFrankRegion()
        {
            byte[] reply = GetConfig(RdmposCfgType.FrankRegion);
            if (reply != null)
            {
                if (reply.Length > 1)
                {
                    _deviceConfiguration.FrankRegionOffset = (reply[0] == 0xFF) ? 10 : reply[0];
                    _deviceConfiguration.FrankRegionLength = (reply[1] == 0xFF) ? 30 : reply[1];
                }
            }

            _loggerWorker.Trace(TRACENAME + "LoadFrankRegion - " +
                "[FrankRegionOffset: " + _deviceConfiguration.FrankRegionOffset.ToString() + "] " +
                "[FrankRegionLength: " + _deviceConfiguration.FrankRegionLength.ToString() + "]");
        }

        /// <summary>
        /// The reply is ASCII text ending in one extra byte, which is dropped. A reply of one byte
        /// or none leaves the previous merchant.
        /// </summary>
        private void LoadMerchant()
        {
            byte[] reply = GetConfig(RdmposCfgType.MerchantId);
            if (reply != null)
            {
                if (reply.Length > 1)
                {
                    _deviceConfiguration.Merchant = _decoding.GetString(reply, 0, reply.Length - 1);
                }
            }

            _loggerWorker.Trace(TRACENAME + "LoadMerchant - " +
                "[Merchant: " + _deviceConfiguration.Merchant + "]");
        }

        /// <summary>
        /// Same layout as the merchant reply: text plus one trailing byte.
        /// </summary>
        private void LoadOwnerCode()
        {
            byte[] reply = GetConfig(RdmposCfgType.Ownercode);
            if (reply != null)
            {
                if (reply.Length > 1)
                {
                    _deviceConfiguration.OwnerCode = _decoding.GetString(reply, 0, reply.Length - 1);
                }
            }
            
            _loggerWorker.Trace(TRACENAME + "LoadOwnerCode - " +
                "[OwnerCode: " + _deviceConfiguration.OwnerCode + "]");
        }

        /// <summary>
        /// The first two reply bytes, read as a host-order ushort, select Big only when they equal
        /// CfgTiffEndianType.Big; any other value gives Little.
        /// </summary>
        private void LoadImageEndian()
        {
            byte[] reply = GetConfig(RdmposCfgType.TiffEndian);
            if (reply != null)
            {
                if (reply.Length > 1)
                {
                    uint tiffendian = BitConverter.ToUInt16(reply, 0);
                    _deviceConfiguration.ImageEndian = (tiffendian == (uint)CfgTiffEndianType.Big) ? CfgTiffEndianType.Big.ToString() : CfgTiffEndianType.Little.ToString();
                }
            }

            _loggerWorker.Trace(TRACENAME + "LoadImageEndian - " +
                "[ImageEndian: " + _deviceConfiguration.ImageEndian.ToString() + "]");
        }

        /// <summary>
        /// Unlike the other loaders, one byte is enough here. 0xFF defaults to E13b, and a byte
        /// that names no CfgMicrFontType member becomes its number as text.
        /// </summary>
        private void LoadMicrFont()
        {
            byte[] reply = GetConfig(RdmposCfgType.MicrFont);
            if (reply != null)
            {
                if (reply.Length > 0)
                {
                    if (reply[0] == 0xFF)
                    {
                        reply[0] = (byte)CfgMicrFontType.E13b;
                    }
                    _deviceConfiguration.MicrFont = ((CfgMicrFontType)reply[0]).ToString();
                }
            }

            _loggerWorker.Trace(TRACENAME + "LoadMicrFont - " +
                "[MicrFontType: " + _deviceConfiguration.MicrFont.ToString() + "]");
        }

        /// <summary>
        /// Builds a comma-separated license list such as "OcrANumeric, BatchFeedRate60". Each OCR
        /// code is validated on its own against the serial number.
        /// </summary>
        private void LoadLicenses()
        {
            string scannerserialnumber = _deviceCaps[DevCapType.SerialNumber].Detail;
            string model = _deviceCaps[DevCapType.Model].Detail;
            string feederconfig = _deviceCaps[DevCapType.FeederConfig].Detail;
            string licensestring = string.Empty;
            uint licensecode = 0;
            bool licensed = false;

            licensecode = LoadLicenseCode(LicenseType.OcrANumeric);
            licensed = _scannerApi.ValidateLicenseCode((byte)LicenseType.OcrANumeric, licensecode, scannerserialnumber);
            if (licensed)
            {
                licensestring += LicenseType.OcrANumeric.ToString();
            }
            _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: " + LicenseType.OcrANumeric.ToString() + "] [serialnumber: " + scannerserialnumber + "] [" + (licensed ? "LICENSED" : "NOT LICENSED") + "]");

            licensecode = LoadLicenseCode(LicenseType.OcrAAlphaNumeric);
            licensed = _scannerApi.ValidateLicenseCode((byte)LicenseType.OcrAAlphaNumeric, licensecode, scannerserialnumber);
            if (licensed)
            {
                if (licensestring.Length > 0)
                    licensestring += ", ";
                licensestring += LicenseType.OcrAAlphaNumeric.ToString();
            }
            _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: " + LicenseType.OcrAAlphaNumeric.ToString() + "] [serialnumber: " + scannerserialnumber + "] [" + (licensed ? "LICENSED" : "NOT LICENSED") + "]");

            licensecode = LoadLicenseCode(LicenseType.OcrBAlphaNumeric);
            licensed = _scannerApi.ValidateLicenseCode((byte)LicenseType.OcrBAlphaNumeric, licensecode, scannerserialnumber);
            if (licensed)
            {
                if (licensestring.Length > 0)
                    licensestring += ", ";
                licensestring += LicenseType.OcrBAlphaNumeric.ToString();
            }
            _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: " + LicenseType.OcrBAlphaNumeric.ToString() + "] [serialnumber: " + scannerserialnumber + "] [" + (licensed ? "LICENSED" : "NOT LICENSED") + "]");

            // One stored batch code is tried against three consecutive ids starting at
            // HighspeedBatch. The first id that validates gives rate 30, the second 60 and the
            // third 90. A stored code of 0 skips batch licensing entirely.
            licensecode = LoadLicenseCode(LicenseType.HighspeedBatch);
            if (licensecode != 0)
            {
                byte batchindex = (byte)LicenseType.HighspeedBatch;

                if (_scannerApi.ValidateLicenseCode( batchindex, licensecode, scannerserialnumber))
                {
                    if (licensestring.Length > 0)
                        licensestring += ", ";
                    licensestring += LicenseType.BatchFeedRate30.ToString();
                    _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: " + LicenseType.BatchFeedRate30.ToString() + "] [serialnumber: " + scannerserialnumber + "] [LICENSED]");
                }
                else
                {
                    batchindex++; 
                    if (_scannerApi.ValidateLicenseCode(batchindex, licensecode, scannerserialnumber))
                    {
                        if (licensestring.Length > 0)
                            licensestring += ", ";
                        licensestring += LicenseType.BatchFeedRate60.ToString();
                        _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: " + LicenseType.BatchFeedRate60.ToString() + "] [serialnumber: " + scannerserialnumber + "] [LICENSED]");
                    }
                    else 
                    {
                        batchindex++;
                        if (_scannerApi.ValidateLicenseCode(batchindex, licensecode, scannerserialnumber))
                        {
                            if (licensestring.Length > 0)
                                licensestring += ", ";
                            licensestring += LicenseType.BatchFeedRate90.ToString();
                            _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: " + LicenseType.BatchFeedRate90.ToString() + "] [serialnumber: " + scannerserialnumber + "] [LICENSED]");
                        }
                        else // None of licenses matched but HighSpeedBatch license was present
                        {
                            // When a code is present but no id matches, an EC9000 with an Auto
                            // feeder still gets rate 30.
                            if (model.Equals(ScannerModelType.EC9000.ToString()) && feederconfig.Equals(FeederConfigType.Auto.ToString()))
                            {

                                if (licensestring.Length > 0)
                                    licensestring += ", ";
                                licensestring += LicenseType.BatchFeedRate30.ToString();
                                _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: " + LicenseType.BatchFeedRate30.ToString() + "] [serialnumber: " + scannerserialnumber + "] [LICENSED by default]");
                             }
                             else
                             {
                                _loggerWorker.Trace(TRACENAME + "LoadLicenses [licenseid: " + LicenseType.HighspeedBatch + "] [serialnumber: " + scannerserialnumber + "] [NOT LICENSED]");
                             }
                        }

                    }

                }
            }

            _deviceConfiguration.Licenses = licensestring;

            _loggerWorker.Trace(TRACENAME + "LoadLicenses - [Licenses: " + _deviceConfiguration.Licenses + "]");
        }

        /// <summary>
        /// Reads the stored code for one license: reply byte 0 is skipped and bytes 1 to 4 form the
        /// code. A reply of four bytes or fewer, or none, gives 0.
        /// </summary>
        private uint LoadLicenseCode(LicenseType licenseid)
        {
            byte[] reply = GetConfigEx(RdmposCfgType.License, (byte)licenseid);
            uint licensecode = 0;
            if (reply != null)
            {
                if (reply.Length > 4)
                {
                    licensecode = BitConverter.ToUInt32(reply, 1);
                }
            }

            _loggerWorker.Trace(TRACENAME + "LoadLicenseCode - [licenseid: " + licenseid.ToString() + "]");

            return licensecode;
        }

        /// <summary>
        /// Sends the configuration id as two bytes, low byte first, and returns the raw reply
        /// whatever the response code. Callers treat a null or short reply as leaving the
        /// configuration unchanged.
        /// </summary>
        private byte[] GetConfig(RdmposCfgType cfgid)
        {
            byte[] config = new byte[2];
            config[0] = (byte)((ushort)cfgid & 0xFF);
            config[1] = (byte)(((ushort)cfgid & 0xFF00) >> 8);

            byte[] reply = null;

            RdmposReplyType response;
            response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_GETCONFIGURATION, config, ref reply, 256);

            return reply;
        }

        /// <summary>
        /// As GetConfig, with one extra selector byte used to pick a license slot.
        /// </summary>
        private byte[] GetConfigEx(RdmposCfgType cfgid, byte ex)
        {
            _loggerWorker.Trace(TRACENAME + "GetConfigEx(cfgid: " + cfgid.ToString() + ")");

            byte[] config = new byte[3];
            config[0] = (byte)((ushort)cfgid & 0xFF);
            config[1] = (byte)(((ushort)cfgid & 0xFF00) >> 8);
            config[2] = ex;

            byte[] reply = null;

            RdmposReplyType response;
            response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_GETCONFIGURATION, config, ref reply, 256);

            return reply;
        }

        /// <summary>
        /// Builds a fresh ScannerDetail from the capability cache, the configuration and the
        /// counters. The feeder capability is built first because the double-feed capability
        /// depends on its detail. Clean-cycle records are read from EEPROM here, and LoadVersions
        /// runs last.
        /// </summary>
        private void LoadScannerDetails()
        {
            _loggerWorker.Trace(TRACENAME + "LoadScannerDetails");

            _scannerDetail = new ScannerDetail();

            _scannerDetail.Id = SCANNERTYPE;

            _scannerDetail.MetaScannerType = _deviceCaps[DevCapType.Model].Detail;
            _scannerDetail.MetaSerialNumber = _deviceCaps[DevCapType.SerialNumber].Detail;
            _scannerDetail.MetaMerchant = _deviceConfiguration.Merchant;
            _scannerDetail.MetaOwnerCode = _deviceConfiguration.OwnerCode;
            _scannerDetail.MetaItemScanCount = _itemScanCount;
            _scannerDetail.MetaEndorserDotCount = _endorseDotCount;
            _scannerDetail.MetaMsrSwipeCount = _scannerMsrCardSwipeCount;
            _scannerDetail.MetaIdCardScanCount = _scannerIdCardScanCount;
            _scannerDetail.MetaLicenses = _deviceConfiguration.Licenses;

            CapDetail capfeeder = LoadCapDefault(_deviceCaps[DevCapType.FeederConfig]);

            _scannerDetail.CapBoardId = LoadCapDefault(_deviceCaps[DevCapType.Board]);
            _scannerDetail.CapCommChannels = LoadCapCommChannels();
            // No display is reported, and the Exit and Hold end points are always listed as
            // available.
            _scannerDetail.CapDisplay = LoadCapDefault(false, "None");
            _scannerDetail.CapDoubleFeedDetection = LoadCapDoubleFeedDetection(capfeeder.Detail, _scannerDetail.MetaScannerType);
            _scannerDetail.CapDuplexImaging = LoadCapDefault(_deviceCaps[DevCapType.Duplex]);
            _scannerDetail.CapEndorser = LoadCapDefault(_deviceCaps[DevCapType.EndorserType]);
            _scannerDetail.CapEndpoint = LoadCapDefault(true, "(" + Endpoint.Exit.ToString() + ", " + Endpoint.Hold.ToString() + ")");
            _scannerDetail.CapFeeder = capfeeder;
            _scannerDetail.CapFranker = LoadCapDefault(_deviceCaps[DevCapType.FrankType]);
            _scannerDetail.CapIdCardImaging = LoadCapDefault(_deviceCaps[DevCapType.ImageType]);
            _scannerDetail.CapK2Detection = LoadCapDefault(_deviceCaps[DevCapType.K2]);
            _scannerDetail.CapMicr = LoadCapMicr();
            _scannerDetail.CapMsr = LoadCapDefault(_deviceCaps[DevCapType.Msr]);
            _scannerDetail.CapNativeImaging = LoadCapNativeImaging();
            _scannerDetail.CapPrinter = LoadCapDefault(_deviceCaps[DevCapType.Printer]);
            _scannerDetail.CapSignalButton = LoadCapDefault(_deviceCaps[DevCapType.SignalButton]);

            LoadCleanCyclesFromStorage();

            _scannerDetail.CleanPaperPath = _cleanCycles.PaperPath;
            _scannerDetail.CleanGeneral = _cleanCycles.General;
            _scannerDetail.CleanMsr = _cleanCycles.Msr;
            _scannerDetail.CleanPrinter = _cleanCycles.Printer;
            _scannerDetail.CleanFeedRoller = _cleanCycles.FeedRoller;
            _scannerDetail.CleanMainRoller = _cleanCycles.MainRoller;

            LoadVersions();
        }

        /// <summary>
        /// Fills nine version entries in a fixed order, reading file versions from DLLs next to the
        /// entry executable. Any exception stops the filling with a warning and leaves that entry
        /// and every later one null. A failure before index 6 therefore also leaves empty the Rcp
        /// entry that image requests look up.
        /// </summary>
        private void LoadVersions()
        {
            _loggerWorker.Trace(TRACENAME + "LoadVersions");

            try
            {
                _scannerDetail.Versions = new VersionData[9];
                int x = 0;
                string thispath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);

                _scannerDetail.Versions[x] = new VersionData();
                _scannerDetail.Versions[x].Name = Assembly.GetEntryAssembly().GetName().Name + ".exe";
                _scannerDetail.Versions[x].Version = Assembly.GetEntryAssembly().GetName().Version.ToString();
                _scannerDetail.Versions[x].Description = ((AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(
                    Assembly.GetEntryAssembly(), typeof(AssemblyDescriptionAttribute))).Description;

                x++;
                _scannerDetail.Versions[x] = new VersionData();
                _scannerDetail.Versions[x].Name = Assembly.GetExecutingAssembly().GetName().Name + ".dll";
                _scannerDetail.Versions[x].Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                _scannerDetail.Versions[x].Description = ((AssemblyDescriptionAttribute)Attribute.GetCustomAttribute(
                    Assembly.GetExecutingAssembly(), typeof(AssemblyDescriptionAttribute))).Description;

                x++;
                _scannerDetail.Versions[x] = new VersionData();
                _scannerDetail.Versions[x].Name = "WelleNex.dll";
                _scannerDetail.Versions[x].Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(thispath, "WelleNex.dll")).FileVersion;
                _scannerDetail.Versions[x].Description = "QUARORO SCI - Workflow Manager";

                x++;
                _scannerDetail.Versions[x] = new VersionData();
                _scannerDetail.Versions[x].Name = "QuaroroSimApi.dll";
                _scannerDetail.Versions[x].Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(thispath, "QuaroroSimApi.dll")).FileVersion;
                _scannerDetail.Versions[x].Description = "QUARORO SCI - Simplicity Scanner Api";

                x++;
                _scannerDetail.Versions[x] = new VersionData();
                _scannerDetail.Versions[x].Name = "RDMSIM_AgentDll2.dll";
                _scannerDetail.Versions[x].Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(thispath, "RDMSIM_AgentDll2.dll")).FileVersion;
                _scannerDetail.Versions[x].Description = "RDMSIM_Agent-2 Dynamic Link Library";

                x++;
                _scannerDetail.Versions[x] = new VersionData();
                _scannerDetail.Versions[x].Name = "Usb";
                _scannerDetail.Versions[x].Version = _deviceCaps[DevCapType.Usb].Detail;
                _scannerDetail.Versions[x].Description = "Scanner USB";

                x++;
                _scannerDetail.Versions[x] = new VersionData();
                _scannerDetail.Versions[x].Name = "Rcp";
                _scannerDetail.Versions[x].Version = _scannerRcpVersionString;
                _scannerDetail.Versions[x].Description = "QUARORO Scanner Resident Control Program";

                x++;
                _scannerDetail.Versions[x] = new VersionData();
                _scannerDetail.Versions[x].Name = "QuaroroScanUtil.dll";
                _scannerDetail.Versions[x].Version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.IO.Path.Combine(thispath, "QuaroroScanUtil.dll")).FileVersion;
                _scannerDetail.Versions[x].Description = "Quaroro Scanner Data Utillity";
                OSVersion osver = new OSVersion();
                x++;
                _scannerDetail.Versions[x] = new VersionData();
                _scannerDetail.Versions[x].Name = "OS";
                _scannerDetail.Versions[x].Version = osver.GetOSInfo();
                _scannerDetail.Versions[x].Description = "Operation System";
            }
            catch (System.Exception ex)
            {
                _loggerWorker.LogWarning(TRACENAME + "LoadCapVersions" + ex.Message);
            }

        }
        /// <summary>
        /// Available when either USB or a COM port is reported. A COM port detail that parses as a
        /// positive count adds Serial, then USB is appended: "2" plus USB gives "Serial, Usb", and
        /// "None" plus USB gives "Usb".
        /// </summary>
        private CapDetail LoadCapCommChannels()
        {
            CapDetail cap = new CapDetail();

            cap.Detail = "None";
            cap.Available = _deviceCaps[DevCapType.Usb].Available || _deviceCaps[DevCapType.ComPort].Available;

            if (_deviceCaps[DevCapType.ComPort].Available)
            {
                int channels = 0;
                if (int.TryParse(_deviceCaps[DevCapType.ComPort].Detail, out channels))
                {
                    if (channels > 0)
                    {
                        cap.Detail = CommunicationChannel.Serial.ToString();
                    }
                }
            }

            if (_deviceCaps[DevCapType.Usb].Available)
            {
                if (cap.Detail.Length == 0 || cap.Detail.Equals("None"))
                {
                    cap.Detail = CommunicationChannel.Usb.ToString();
                }
                else
                {
                    cap.Detail += ", " + CommunicationChannel.Usb.ToString();
                }
            }

            return cap;
        }

        /// <summary>
        /// Double-feed detection is offered only on the EC9000 with an Auto or Licensed feeder, and
        /// its detail is the factory level as text.
        /// </summary>
        private CapDetail LoadCapDoubleFeedDetection(string feeder, string model)
        {
            CapDetail cap = new CapDetail();

            cap.Detail = "None";
            cap.Available = false;
            if (model.Equals("EC9000"))
            {
                if (feeder.Equals(FeederConfigType.Auto.ToString()) || feeder.Equals(FeederConfigType.Licensed.ToString()))
                {
                    cap.Available = true;
                    cap.Detail = _deviceConfiguration.DoubleFeedFactory.ToString();
                }
            }

            return cap;
        }

        /// <summary>
        /// Maps the code-line capability spellings to font lists. An unknown spelling gives an
        /// empty detail while Available still follows the capability.
        /// </summary>
        private CapDetail LoadCapMicr()
        {
            CapDetail cap = new CapDetail();

            cap.Available = _deviceCaps[DevCapType.CodeLine].Available;

            switch (_deviceCaps[DevCapType.CodeLine].Detail)
            {
                case "E13B":
                case "E-13B":
                    cap.Detail = MicrFontType.Raw.ToString() + ", "
                        + MicrFontType.E13b.ToString();
                    break;
                case "E13B,CMC7":
                case "E-13B,CMC-7":
                    cap.Detail = MicrFontType.Raw.ToString() + ", "
                        + MicrFontType.E13b.ToString() + ", "
                        + MicrFontType.Cmc7.ToString();
                    break;
                default:
                    cap.Detail = string.Empty;
                    break;
            }

            return cap;
        }

        /// <summary>
        /// Translates the Ccd capability text into the image formats offered. Text not listed here
        /// gives "None" while Available still follows the capability.
        /// </summary>
        private CapDetail LoadCapNativeImaging()
        {
            CapDetail cap = new CapDetail();

            cap.Available = _deviceCaps[DevCapType.Ccd].Available;

            switch (_deviceCaps[DevCapType.Ccd].Detail)
            {
                case "200dpi":
                    cap.Detail = "Raw, Bilevel200, Gray100, Gray200";
                    break;
                case "300 DPI Colour":
                    cap.Detail = "Raw, Bilevel200, Gray100, Gray200, Gray300, Rgb300";
                    break;
                case "600 DPI Colour":
                    cap.Detail = "Raw, Gray300, Gray600, Rgb300, Rgb600";
                    break;
                case "600/300 DPI Colour":
                    cap.Detail = "Raw, Gray300, Gray600, Rgb300, Rgb600";
                    break;
                case "200/300 DPI Dual":
                    cap.Detail = "Raw, Bilevel200, Gray100, Gray200, Gray300, Rgb300";
                    break;
                default:
                    cap.Detail = "None";
                    break;
            }

            return cap;
        }

        private CapDetail LoadCapDefault(DevCap devcap)
        {
            CapDetail cap = new CapDetail();

            cap.Available = devcap.Available;
            cap.Detail = devcap.Detail;

            return cap;
        }

        private CapDetail LoadCapDefault(bool available, string detail)
        {
            CapDetail cap = new CapDetail();

            cap.Available = available;
            cap.Detail = detail;

            return cap;
        }

        /// <summary>
        /// Copies the values that change during operation; capabilities, versions and clean-cycle
        /// entries are not refreshed here.
        /// </summary>
        private void UpdateScannerDetails()
        {
            _scannerDetail.MetaMerchant = _deviceConfiguration.Merchant;
            _scannerDetail.MetaOwnerCode = _deviceConfiguration.OwnerCode;
            _scannerDetail.MetaItemScanCount = _itemScanCount;
            _scannerDetail.MetaEndorserDotCount = _endorseDotCount;
            _scannerDetail.MetaMsrSwipeCount = _scannerMsrCardSwipeCount;
            _scannerDetail.MetaIdCardScanCount = _scannerIdCardScanCount;
            _scannerDetail.MetaLicenses = _deviceConfiguration.Licenses;
        }

        /// <summary>
        /// The payload is the DoubleFeedLevel configuration id, low byte first, followed by the
        /// level.
        /// </summary>
        private bool SetDoubleFeedLevel(byte level)
        {
            byte[] config = new byte[3];
            config[0] = (byte)((ushort)RdmposCfgType.DoubleFeedLevel & 0xFF);
            config[1] = (byte)(((ushort)RdmposCfgType.DoubleFeedLevel & 0xFF00) >> 8);
            config[2] = level;

            byte[] reply = null;

            RdmposReplyType response;
            response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_SETCONFIGURATION, config, ref reply, 0);

            return (response == RdmposReplyType.RDMPOS_OK);
        }

        /// <summary>
        /// Snapshot of the last parsed states and status words; nothing is sent to the device.
        /// </summary>
        private ScannerData GetScannerData()
        {
            _loggerWorker.Trace(TRACENAME + "GetScannerData");

            ScannerData sd = new ScannerData();
            sd.ScanState = _scannerScanState.ToString();
            sd.ScanStatus = _scannerScanStatus;
            sd.MsrState = _scannerMsrState.ToString();
            sd.MsrStatus = _scannerMsrStatus;
            sd.ButtonState = _scannerButtonState.ToString();
            sd.FraudState = _k2iqState.ToString();

            return sd;
        }

        #endregion

        #region Clean Cycle

        /// <summary>
        /// Loads the six clean-cycle categories, one EEPROM record each.
        /// </summary>
        private void LoadCleanCyclesFromStorage()
        {
            _loggerWorker.Trace(TRACENAME + "LoadCleanCyclesFromStorage");

            _cleanCycles = new CleanCyclesData();
            _cleanCycles.PaperPath = LoadCleanCycleDatFromStorage("PaperPath");
            _cleanCycles.General = LoadCleanCycleDatFromStorage("General");
            _cleanCycles.Msr = LoadCleanCycleDatFromStorage("Msr");
            _cleanCycles.Printer = LoadCleanCycleDatFromStorage("Printer");
            _cleanCycles.MainRoller = LoadCleanCycleDatFromStorage("MainRoller");
            _cleanCycles.FeedRoller = LoadCleanCycleDatFromStorage("FeedRoller");
        }

        /// <summary>
        /// Each record starts at its base address with eight ASCII date digits, then a four-byte
        /// document count at +8 and a two-byte cycle count at +12. That is fourteen bytes in all,
        /// matching the 0x0E spacing of the base addresses. An unknown type keeps date "n/a" and
        /// zero counts.
        /// </summary>
        private CleanCycleData LoadCleanCycleDatFromStorage(string cleancycletype)
        {
            _loggerWorker.Trace(TRACENAME + "LoadCleanCycleDatFromStorage cleancycletype [" + cleancycletype + "]");

            CleanCycleData ccd = new CleanCycleData();
            ccd.Date = "n/a";
            uint eepromaddress = GetCleanCycleEeromAddress(cleancycletype);
            if (eepromaddress != 0)
            {
                ccd.Date = GetEeromDate(eepromaddress);
                ccd.DocCount = GetEeromDocCount(eepromaddress + sizeof(uint) * 2);
                ccd.CycleCount = GetEeromCycleCount(eepromaddress + sizeof(uint) * 2 + sizeof(uint));
            }

            return ccd;
        }

        /// <summary>
        /// Returns the cached record object itself, so changes made through it show in
        /// _cleanCycles.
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
        /// Updates the chosen fields of one category in memory and, when the category has an EEPROM
        /// address, writes just those fields there. The document count comes from
        /// _scannerDetail.MetaItemScanCount, which holds the value of the last ScannerDetail
        /// refresh, not _itemScanCount.
        /// </summary>
        private void WriteCleanCycleDataToStorage(string cleancycletype, bool updatedate, bool updatedoccount, bool updatecyclecount)
        {
            _loggerWorker.Trace(TRACENAME + "WriteCleanCycleDataToStorage cleancycletype [" + cleancycletype + "]");

            if (!updatedate && !updatedoccount && !updatecyclecount)
            {
                _loggerWorker.Trace(TRACENAME + "WriteCleanCycleDataToStorage nothing to update");
                return;
            }

            CleanCycleData ccd = GetCleanCycleStorageData(cleancycletype);
            uint eepromaddress = GetCleanCycleEeromAddress(cleancycletype);

            if (updatedate)
            {
                // Stored as yyyy/MM/dd for display; '/' is removed before the date goes to EEPROM,
                // to match the yyyyMMdd form GetEeromDate reads.
                ccd.Date = DateTime.Now.ToString("yyyy/MM/dd");
            }

            if (updatedoccount)
            {
                ccd.DocCount = _scannerDetail.MetaItemScanCount;
            }

            if (updatecyclecount)
            {
                ccd.CycleCount = NewCycleCount(ccd.CycleCount);
            }

            if (eepromaddress != 0)
            {
                _loggerWorker.Trace(TRACENAME + "WriteCleanCycleDataToStorage flush to eeprom");

                if (updatedate)
                {
                    SetEeromDate(eepromaddress, ccd.Date.Replace("/", string.Empty));
                }
                if (updatedoccount)
                {
                    SetEeromDocCount(eepromaddress + sizeof(uint) * 2, (uint)ccd.DocCount);
                }
                if (updatecyclecount)
                {
                    SetEeromCycleCount(eepromaddress + sizeof(uint) * 2 + sizeof(uint), (ushort)ccd.CycleCount);
                }
            }

            _loggerWorker.Trace(TRACENAME + "WriteCleanCycleDataToStorage refresh scanner details");

            // The detail is pointed at the same record objects again, so reads through
            // ScannerDetail see the new values.
            _scannerDetail.CleanPaperPath = _cleanCycles.PaperPath;
            _scannerDetail.CleanGeneral = _cleanCycles.General;
            _scannerDetail.CleanMsr = _cleanCycles.Msr;
            _scannerDetail.CleanPrinter = _cleanCycles.Printer;
            _scannerDetail.CleanFeedRoller = _cleanCycles.FeedRoller;
            _scannerDetail.CleanMainRoller = _cleanCycles.MainRoller;
        }

        /// <summary>
        /// Adds one and wraps past 0xFFFF to 0, keeping the count within the two bytes
        /// SetEeromCycleCount writes.
        /// </summary>
        private int NewCycleCount(int cyclecount)
        {
            cyclecount++;
            if (cyclecount > 0xFFFF)
            {
                cyclecount = 0;
            }
            return cyclecount;
        }
        #endregion

        #region Clean Cycle Eeprom Storage

        /// <summary>
        /// Base EEPROM address of each category's record. 0 marks an unknown type and makes the
        /// callers skip EEPROM access.
        /// </summary>
        private uint GetCleanCycleEeromAddress(string cleancycletype)
        {
            _loggerWorker.Trace(TRACENAME + "GetCleanCycleEeromAddress");

            switch (cleancycletype)
            {
                case "PaperPath":
                    return 0x7C1C;
                case "General":
                    return 0x7C2A;
                case "Msr":
                    return 0x7C38;
                case "Printer":
                    return 0x7C46;
                case "FeedRoller":
                    return 0x7C0E;
                case "MainRoller":
                    return 0x7C00;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Reads eight bytes as ASCII yyyyMMdd and returns yyyy/MM/dd. Any part that is not a
        /// number, an impossible date, a null read or a failed read yields "n/a". Erased bytes
        /// above 0x7F decode as '?' and fail the parse.
        /// </summary>
        private string GetEeromDate(uint address)
        {
            _loggerWorker.Trace(TRACENAME + "GetEeromDate");

            try
            {
                byte[] workspace = ReadEeprom(address, 8);
                string datetimestring = System.Text.Encoding.ASCII.GetString(workspace);
                int year = 0;
                int month = 0;
                int day = 0;
                if (!int.TryParse(datetimestring.Substring(0, 4), out year))
                {
                    return "n/a";
                }
                if (!int.TryParse(datetimestring.Substring(4, 2), out month))
                {
                    return "n/a";
                }
                if (!int.TryParse(datetimestring.Substring(6, 2), out day))
                {
                    return "n/a";
                }

                return (new DateTime(year, month, day)).ToString("yyyy/MM/dd");
            }
            catch
            {
            }
            return "n/a";
        }

        /// <summary>
        /// 0xFFFFFFFF marks a count that was never written and reads as 0. Other values above
        /// int.MaxValue come back negative through the unchecked cast.
        /// </summary>
        private int GetEeromDocCount(uint address)
        {
            byte[] workspace = ReadEeprom(address, 4);
            uint doccount = BitConverter.ToUInt32(workspace, 0);
            if (doccount == UInt32.MaxValue)
            {
                //never cleared
                doccount = 0;
            }

            return (int)doccount;
        }

        /// <summary>
        /// Reads four bytes but uses only the first two; 0xFFFF reads as 0, as with the document
        /// count.
        /// </summary>
        private int GetEeromCycleCount(uint address)
        {
            byte[] workspace = ReadEeprom(address, 4);
            ushort cyclecount = BitConverter.ToUInt16(workspace, 0);
            if (cyclecount == UInt16.MaxValue)
            {
                //never cleared
                cyclecount = 0;
            }

            return cyclecount;
        }

        /// <summary>
        /// Same decoding as the document count, applied to a four-byte run counter.
        /// </summary>
        private int GetEeromRunCount(uint address)
        {
            byte[] workspace = ReadEeprom(address, 4);
            uint runcount = BitConverter.ToUInt32(workspace, 0);
            if (runcount == UInt32.MaxValue)
            {
                //never cleared
                runcount = 0;
            }

            return (int)runcount;
        }

        /// <summary>
        /// Writes the date text as ASCII bytes, one byte per character, with no length check.
        /// </summary>
        private void SetEeromDate(uint address, string date)
        {
            _loggerWorker.Trace(TRACENAME + "SetEeromDate");

            byte[] workspace = System.Text.Encoding.ASCII.GetBytes(date);
            WriteEeprom(address, workspace);
        }

        private void SetEeromDocCount(uint address, uint doccount)
        {
            byte[] workspace = BitConverter.GetBytes(doccount);
            WriteEeprom(address, workspace);
        }

        private void SetEeromCycleCount(uint address, ushort cyclecount)
        {
            byte[] workspace = BitConverter.GetBytes(cyclecount);
            WriteEeprom(address, workspace);
        }

        private void SetEeromRunCount(uint address, uint runcount)
        {
            byte[] workspace = BitConverter.GetBytes(runcount);
            WriteEeprom(address, workspace);
        }
        #endregion

        #region ExecuteCommand (delegates to ScannerApi)

        /// <summary>
        /// Passes the command's enum name for logging and its byte value as the command code.
        /// </summary>
        private RdmposReplyType ExecuteScannerCommand(RdmposCmdType cmd, byte[] cmdmsg, ref byte[] reply, uint replymessagemaxsz)
        {
            return ExecuteCommand(cmd.ToString(), (byte)cmd, cmdmsg, ref reply, replymessagemaxsz);
        }

        /// <summary>
        /// replymessagemaxsz is the reply size the API may return, and callers pass 0 when they
        /// read no reply. Only a communication error marks the device disconnected; timeouts and
        /// device errors leave it connected.
        /// </summary>
        private RdmposReplyType ExecuteCommand(string cmdstring, byte cmd, byte[] cmdmsg, ref byte[] reply, uint replymessagemaxsz)
        {
            RdmposReplyType response = RdmposReplyType.RDMCMD_REPLYERR_COMMUNICATION;
            if (_deviceconnected)
            {
                response = _scannerApi.ExecuteCommand(cmdstring, cmd, cmdmsg, ref reply, replymessagemaxsz);

                _deviceconnected = ( response == RdmposReplyType.RDMCMD_REPLYERR_COMMUNICATION) ? false : true;
            }

            return response;
        }

        #endregion

        #region Diagnostics

        /// <summary>
        /// Only Write is accepted. The single base64 string must decode to exactly two bytes, the
        /// enable value and the setting. Spaces are turned back into '+' before decoding, as in the
        /// other diagnostics.
        /// </summary>
        private string[] Beeper(string action, ref string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "Beeper - action[" + action + "]");

            switch (action)
            {
                case "Write":
                    if (base64data == null)
                        throw new ScannerException("missing arguments", "Check input data");
                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Check input data");
            }

            if (base64data.Length != 1)
                throw new ScannerException("wrong number of arguments[" + base64data.Length.ToString() + "]", "Check input data");

            byte[] beeper = Convert.FromBase64String(base64data[0].Replace(" ", "+"));
            if (beeper.Length != 2)
                throw new ScannerException("wrong number of arguments[" + beeper.Length.ToString() + "]", "Check input data");

            WriteBeeper(beeper[0], beeper[1]);

            return null;
        }

        /// <summary>
        /// Read returns one base64 calibration record per spectrometer, with an empty string for a
        /// missing one, and needs the arrays ActivateFraud creates. Write takes one string per
        /// spectrometer in _k2iqSpectId order, writes it and reads the record back into the cache.
        /// The write result is not checked, so the cache shows what the device returns.
        /// </summary>
        private string[] CalData(string action, string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "CalData - action[" + action + "]");

            int scannercount;
            string[] result;

            switch (action)
            {
                case "Read":
                    scannercount = _k2iqCalData.Length;
                    result = new string[scannercount];

                    for (int i = 0; i < scannercount; i++)
                    {
                        _loggerWorker.Trace(TRACENAME + "CalData - action[" + action + "] spectrometer " + i.ToString());
                        result[i] = Base64String(_k2iqCalData[i]);
                    }

                    return result;

                case "Write":
                    scannercount = base64data.Length;

                    for (int s = 0; s < scannercount; s++)
                    {
                        SetK2iqCalibrationData(_k2iqSpectId[s], Convert.FromBase64String(base64data[s]));
                        _k2iqCalData[s] = GetK2iqCalibrationData(_k2iqSpectId[s]);
                    }

                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Reset scanner and try again");
            }

            return null;
        }

        /// <summary>
        /// Only Read is accepted. It lists every cached capability as a COMPONENT element with a
        /// status: Available when present and not "None", NotLicensed when present with detail
        /// "None", NotPresent otherwise. The self-test text is fixed, and 0x22 is the double-quote
        /// character around attribute values.
        /// </summary>
        private string[] DevCaps(string action)
        {
            _loggerWorker.Trace(TRACENAME + "DevCaps - action[" + action + "]");

            StringBuilder sb;
            string[] result;

            switch (action)
            {
                case "Read":
                    sb = new StringBuilder();
                    sb.AppendFormat("<IMAGESCANNER SELFTEST={0}{1}{0}>{2}", Convert.ToChar(0x22), "Self test passed", Environment.NewLine);
                    sb.Append("  <COMPONENTS>" + Environment.NewLine);
                    foreach (DevCap devcap in _deviceCaps)
                    {
                        int available = (devcap.Exists) ? ((devcap.Available) ? (int)DevCapStatus.Available : (int)DevCapStatus.NotLicensed) : (int)DevCapStatus.NotPresent;
                        sb.AppendFormat("    <COMPONENT Name={0}{1}{0} Status={0}{2}{0} Details={0}{3}{0}></COMPONENT>{4}",
                            Convert.ToChar(0x22), devcap.Id.ToString(), available.ToString(), devcap.Detail, Environment.NewLine);
                    }
                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Check input data");
            }
            sb.Append("  </COMPONENTS>" + Environment.NewLine);
            sb.Append("</IMAGESCANNER>" + Environment.NewLine);

            result = new string[1] { sb.ToString() };

            return result;
        }

        /// <summary>
        /// Run moves a document to the destination given by the low byte of the address.
        /// </summary>
        private string[] Document(string action, uint docaddress)
        {
            _loggerWorker.Trace(TRACENAME + "Document - action[" + action + "] docaddress[" + docaddress.ToString() + "]");

            switch (action)
            {
                case "Run":
                    RunDoc((byte)docaddress);
                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Reset scanner and try again");
            }

            return null;
        }

        /// <summary>
        /// Both actions need exactly one base64 string, and Write decodes it and writes it at the
        /// address. Read decodes it as a two-byte host-order length: "AAE=" decodes to 00 01, so on
        /// a little-endian host 256 bytes are read and returned as base64.
        /// </summary>
        private string[] Eeprom(string action, uint eepromaddress, string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "Eeprom - action[" + action + "] eepromaddress[" + eepromaddress.ToString() + "]");

            if (base64data == null)
                throw new ScannerException("missing arguments", "Check input data");

            switch (action)
            {
                case "Read":
                    if (base64data.Length != 1)
                        throw new ScannerException("wrong number of arguments[" + base64data.Length.ToString() + "]", "Check input data");
                    break;
                case "Write":
                    if (base64data.Length != 1)
                        throw new ScannerException("wrong number of arguments[" + base64data.Length.ToString() + "]", "Check input data");
                    WriteEeprom(eepromaddress, Convert.FromBase64String(base64data[0].Replace(" ", "+")));
                    return null;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Check input data");
            }

            byte[] eeprombufferlengthbuffer = Convert.FromBase64String(base64data[0].Replace(" ", "+"));
            _loggerWorker.Trace(TRACENAME + "Eeprom - action[" + action + "] eeprombufferlengthbuffer length[" + eeprombufferlengthbuffer.Length.ToString() + "]");

            if (eeprombufferlengthbuffer.Length != 2)
                throw new ScannerException("expected 2 byte eeprombufferlengthbuffer[" + eeprombufferlengthbuffer.Length.ToString() + "]", "Check input data");

            UInt16 eeprombufferlength = BitConverter.ToUInt16(eeprombufferlengthbuffer, 0);
            byte[] eeprombuffer = ReadEeprom(eepromaddress, eeprombufferlength);
            string[] base64 = new string[1];
            base64[0] = Base64String(eeprombuffer);
            return base64;
        }

        /// <summary>
        /// Read returns the register reply as base64, or null for an empty reply. Write needs one
        /// string that decodes to exactly one byte. Only the low byte of the address is used.
        /// </summary>
        private string[] Fpga(string action, uint fpgaaddress, string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "Fpga - action[" + action + "] fpgaaddress[" + fpgaaddress.ToString() + "]");

            switch (action)
            {
                case "Read":
                    byte[] results = ReadFpga((byte)fpgaaddress);
                    string[] base64 = new string[1];
                    base64[0] = Base64String(results);
                    return base64;
                case "Write":
                    if (base64data == null)
                        throw new ScannerException("missing arguments", "Check input data");

                    if (base64data.Length != 1)
                        throw new ScannerException("wrong number of arguments[" + base64data.Length.ToString() + "]", "Check input data");

                    byte[] fpgavalue = Convert.FromBase64String(base64data[0].Replace(" ", "+"));
                    if (fpgavalue.Length != 1)
                        throw new ScannerException("wrong number of arguments[" + fpgavalue.Length.ToString() + "]", "Check input data");

                    WriteFpga((byte)fpgaaddress, fpgavalue[0]);
                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Check input data");
            }

            return null;
        }

        /// <summary>
        /// Only Read is accepted, and the dump size follows the Ccd text. Anything containing
        /// "600", including "600/300 DPI Colour", reads 7200 bytes; other text containing "300"
        /// reads 3600; the rest reads 800.
        /// </summary>
        private string[] ImageCcd(string action, uint cameraaddress, string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "ImageCcd - action[" + action + "] cameraaddress[" + cameraaddress.ToString() + "]");

            uint length;

            switch (action)
            {
                case "Read":
                    length = 0;
                    if (_deviceCaps[DevCapType.Ccd].Detail.Contains("600"))
                    {
                        length = 3600 * 2;
                        break;
                    }
                    if (_deviceCaps[DevCapType.Ccd].Detail.Contains("300"))
                    {
                        length = 3600;
                    }
                    else
                    {
                        length = 800;
                    }
                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Check input data");
            }

            byte[] results = ReadCcd((byte)cameraaddress, length);

            if (results != null)
            {
                string[] base64 = new string[1];
                base64[0] = Base64String(results);
                return base64;
            }

            return null;
        }

        /// <summary>
        /// Write needs one string that decodes to one byte, which WriteLed sends as the indicator
        /// setting.
        /// </summary>
        private string[] LedState(string action, string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "LedState - action[" + action + "]");

            switch (action)
            {
                case "Write":
                    if (base64data == null)
                        throw new ScannerException("missing arguments", "Check input data");

                    if (base64data.Length != 1)
                        throw new ScannerException("wrong number of arguments[" + base64data.Length.ToString() + "]", "Check input data");

                    byte[] ledstate = Convert.FromBase64String(base64data[0].Replace(" ", "+"));
                    if (ledstate.Length != 1)
                        throw new ScannerException("wrong number of arguments[" + ledstate.Length.ToString() + "]", "Check input data");

                    WriteLed(ledstate[0]);
                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Check input data");
            }

            return null;
        }

        /// <summary>
        /// Run uses the low byte of the address as the motor and the first decoded byte as the
        /// duration in seconds.
        /// </summary>
        private string[] Motor(string action, uint motoraddress, string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "Motor - action[" + action + "] motoraddress[" + motoraddress.ToString() + "]");

            switch (action)
            {
                case "Run":
                    if (base64data == null)
                        throw new ScannerException("missing arguments", "Check input data");

                    if (base64data.Length != 1)
                        throw new ScannerException("wrong number of arguments[" + base64data.Length.ToString() + "]", "Check input data");

                    byte[] motorduration = Convert.FromBase64String(base64data[0].Replace(" ", "+"));
                    RunMotor((byte)motoraddress, motorduration[0]);
                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Reset scanner and try again");
            }

            return null;
        }

        /// <summary>
        /// An empty action is treated like Run.
        /// </summary>
        private string[] Reinitialize(string action)
        {
            _loggerWorker.Trace(TRACENAME + "Reinitialize - action[" + action + "]");

            switch (action)
            {
                case "Run":
                case "":
                    byte[] reply = null;
                    RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_REINITIALIZE, null, ref reply, 0);
                    if (response != RdmposReplyType.RDMPOS_OK)
                    {
                        throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_REINITIALIZE.ToString() + ": " + response.ToString(), "Reset scanner and try again");
                    }
                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Check input data");
            }

            return null;
        }

        /// <summary>
        /// Write needs one string that decodes to exactly two bytes, the video and black correction
        /// values.
        /// </summary>
        private string[] VideoCorrection(string action, string[] base64data)
        {
            _loggerWorker.Trace(TRACENAME + "VideoCorrection - action[" + action + "]");

            switch (action)
            {
                case "Write":
                    if (base64data == null)
                        throw new ScannerException("missing arguments", "Check input data");

                    if (base64data.Length != 1)
                        throw new ScannerException("wrong number of arguments[" + base64data.Length.ToString() + "]", "Check input data");

                    byte[] videocorrection = Convert.FromBase64String(base64data[0].Replace(" ", "+"));
                    if (videocorrection.Length != 2)
                        throw new ScannerException("wrong number of arguments[" + videocorrection.Length.ToString() + "]", "Check input data");

                    WriteVideoCorrection(videocorrection[0], videocorrection[1]);
                    break;
                default:
                    throw new ScannerException("Action not recognized [" + action + "]", "Check input data");
            }

            return null;
        }

        /// <summary>
        /// The payload is the address and the length, each two bytes low byte first, then the data.
        /// Writing 8 bytes at 0x7C1C sends 1C 7C 08 00 followed by the data. Address bits above 16
        /// are dropped by the ushort cast.
        /// </summary>
        private void WriteEeprom(uint eepromaddress, byte[] databuffer)
        {
            _loggerWorker.Trace(TRACENAME + "WriteEeprom eepromaddress[" + eepromaddress.ToString() + "]");

            byte[] config = new byte[4 + databuffer.Length];
            config[0] = (byte)((ushort)eepromaddress & 0xFF);
            config[1] = (byte)(((ushort)eepromaddress & 0xFF00) >> 8);
            config[2] = (byte)((ushort)databuffer.Length & 0xFF);
            config[3] = (byte)(((ushort)databuffer.Length & 0xFF00) >> 8);
            Buffer.BlockCopy(databuffer, 0, config, 4, databuffer.Length);
            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_EEPROM_WRITE, config, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_EEPROM_WRITE.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }
        }

        private void WriteFpga(byte fpgaaddress, byte fpgavalue)
        {
            _loggerWorker.Trace(TRACENAME + "WriteFpga fpgaaddress[" + fpgaaddress.ToString() + "] fpgavalue[0x" + fpgavalue.ToString("X2") + "]");

            byte[] cmdmsg = new byte[2];
            cmdmsg[0] = fpgaaddress;
            cmdmsg[1] = fpgavalue;
            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_FPGA_WRITE, cmdmsg, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_FPGA_WRITE.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }
        }

        /// <summary>
        /// Sent through the general status-indication command with a leading zero byte, not through
        /// the diagnostic commands.
        /// </summary>
        private void WriteLed(byte ledsetting)
        {
            _loggerWorker.Trace(TRACENAME + "WriteLed ledsetting[0x" + ledsetting.ToString("X2") + "]");

            byte[] cmdmsg = new byte[2];
            cmdmsg[0] = 0x00;
            cmdmsg[1] = ledsetting;

            byte[] reply = null;

            RdmposReplyType response = ExecuteCommand(RdmposCmdType.RDMCMD_SCAN_STATUS_INDICATION.ToString(), (byte)RdmposCmdType.RDMCMD_SCAN_STATUS_INDICATION, cmdmsg, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_SCAN_STATUS_INDICATION.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }
        }

        private void WriteVideoCorrection(byte videocorrection, byte blackcorrection)
        {
            _loggerWorker.Trace(TRACENAME + "WriteVideoCorrection videocorrection[0x" + videocorrection.ToString("X2") + "] blackcorrection[0x" + blackcorrection.ToString("X2") + "]");

            byte[] cmdmsg = new byte[2];
            cmdmsg[0] = videocorrection;
            cmdmsg[1] = blackcorrection;
            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_SET_VC, cmdmsg, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_SET_VC.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }
        }

        private void WriteBeeper(byte enable, byte setting)
        {
            _loggerWorker.Trace(TRACENAME + "WriteBeeper enable[" + enable.ToString() + "] setting[0x" + setting.ToString("X2") + "]");

            byte[] cmdmsg = new byte[2];
            cmdmsg[0] = enable;
            cmdmsg[1] = setting;
            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_BEEPER, cmdmsg, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_BEEPER.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }
        }

        /// <summary>
        /// Sends address and length as two-byte little-endian fields and allows a reply of at least
        /// 256 bytes, or 4 plus the length. The reply's first four bytes are stripped, so a 12-byte
        /// reply yields 8 data bytes. A reply shorter than five bytes gives null.
        /// </summary>
        private byte[] ReadEeprom(uint eepromaddress, uint length)
        {
            _loggerWorker.Trace(TRACENAME + "ReadEeprom eepromaddress[" + eepromaddress.ToString() + "] length[" + length.ToString() + "]");

            byte[] cmdmsg = new byte[4];
            cmdmsg[0] = (byte)((ushort)eepromaddress & 0xFF);
            cmdmsg[1] = (byte)(((ushort)eepromaddress & 0xFF00) >> 8);
            cmdmsg[2] = (byte)((ushort)length & 0xFF);
            cmdmsg[3] = (byte)(((ushort)length & 0xFF00) >> 8);

            uint maxreply = Math.Max(256, 4 + length);
            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_EEPROM_READ, cmdmsg, ref reply, maxreply);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_EEPROM_READ.ToString() + " - address: " + eepromaddress.ToString() + ", length: " + length.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }

            if (reply == null)
                return null;
            if (reply.Length < 5)
                return null;

            byte[] data = new byte[reply.Length - 4];

            Buffer.BlockCopy(reply, 4, data, 0, reply.Length - 4);

            return data;
        }

        /// <summary>
        /// Returns null for a missing or empty reply.
        /// </summary>
        private byte[] ReadFpga(byte fpgaaddress)
        {
            _loggerWorker.Trace(TRACENAME + "ReadFpga fpgaaddress[" + fpgaaddress.ToString() + "]");

            byte[] cmdmsg = new byte[1];
            cmdmsg[0] = fpgaaddress;

            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_FPGA_READ, cmdmsg, ref reply, 256);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_FPGA_READ.ToString() + " - address: " + fpgaaddress.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }

            if (reply == null)
                return null;
            if (reply.Length == 0)
                return null;

            return reply;
        }

        /// <summary>
        /// The size is passed as the reply capacity, so the dump is limited to it.
        /// </summary>
        private byte[] ReadCcd(byte cameraaddress, uint size)
        {
            _loggerWorker.Trace(TRACENAME + "ReadCcd cameraaddress[0x" + cameraaddress.ToString("X2") + "] size[" + size.ToString() + "]");

            byte[] cmdmsg = new byte[1];
            cmdmsg[0] = cameraaddress;

            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_IMAGE_CCDDUMP, cmdmsg, ref reply, size);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_IMAGE_CCDDUMP.ToString() + " cameraaddress: " + cameraaddress.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }

            if (reply == null)
                return null;
            if (reply.Length == 0)
                return null;

            return reply;
        }

        private void RunDoc(byte destination)
        {
            _loggerWorker.Trace(TRACENAME + "RunDoc destination[0x" + destination.ToString("X2") + "]");

            byte[] cmdmsg = new byte[1];
            cmdmsg[0] = destination;

            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_MOVE_DOCUMENT, cmdmsg, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_MOVE_DOCUMENT.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }
        }

        /// <summary>
        /// The motor comes from the clean-cycle name, or 0xFF for an unknown name. The duration is
        /// converted from milliseconds to whole seconds in one byte: 2500 becomes 2, and values of
        /// 256000 or more wrap.
        /// </summary>
        private void RunMotor(string cleancycletype, int durationmilliseconds)
        {
            _loggerWorker.Trace(TRACENAME + "RunMotor cleancycletype [" + cleancycletype + "] durationmilliseconds[" + durationmilliseconds.ToString() + " seconds]");

            byte[] cmdmsg = new byte[2];
            cmdmsg[0] = GetMotorType(cleancycletype);
            cmdmsg[1] = (byte)(durationmilliseconds / 1000);
            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_CLEAN_DRIVE, cmdmsg, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_CLEAN_DRIVE.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }
        }
        /// <summary>
        /// Diagnostic form, where the motor and the seconds come directly from the caller.
        /// </summary>
        private void RunMotor(byte motortype, byte duration)
        {
            _loggerWorker.Trace(TRACENAME + "RunMotor motortype [" + motortype + "] duration[" + duration.ToString() + " seconds]");

            byte[] cmdmsg = new byte[2];
            cmdmsg[0] = motortype;
            cmdmsg[1] = duration;
            byte[] reply = null;

            RdmposReplyType response = ExecuteDiagCommand(RdmposDiagCmdType.RDMCMD_DIAG_CLEAN_DRIVE, cmdmsg, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposDiagCmdType.RDMCMD_DIAG_CLEAN_DRIVE.ToString() + ": " + response.ToString(), "Reset scanner and try again");
            }
        }

        private byte GetMotorType(string cleancycletype)
        {
            switch (cleancycletype)
            {
                case "MainRoller":
                    return 0x00;
                case "FeedRoller":
                    return 0x01;
                default:
                    return 0xFF;
            }
        }

        /// <summary>
        /// Empty string for a null buffer, so callers can return the result without a check.
        /// </summary>
        private string Base64String(byte[] buffer)
        {
            string base64 = string.Empty;
            if (buffer != null)
            {
                base64 = Convert.ToBase64String(buffer);
            }

            return base64;
        }

        private RdmposReplyType ExecuteDiagCommand(RdmposDiagCmdType cmd, byte[] cmdmsg, ref byte[] reply, uint replymessagemaxsz)
        {
            return ExecuteCommand(cmd.ToString(), (byte)cmd, cmdmsg, ref reply, replymessagemaxsz);
        }
        #endregion

        #region Fraud

        /// <summary>
        /// Sets up one or three spectrometers, loads their firmware and reads their calibration
        /// records. A failed firmware load turns fraud off, but the loop still tries the rest, and
        /// calibration is read even then.
        /// </summary>
        private void ActivateFraud(int spectrometercount)
        {
            _spectrometerCount = spectrometercount;

            _loggerWorker.Trace(TRACENAME + "ActivateFraud - spectrometercount " + _spectrometerCount.ToString());

            _k2iqReply = new byte[_spectrometerCount][];
            _k2iqCalData = new byte[_spectrometerCount][];
            _k2iqSpectId = new byte[_spectrometerCount];

            _fraudActive = true;

            if (_spectrometerCount > 1)
            {
                //Three spectrometers 0-1-2 mapped to spectids 1-2-3
                _k2iqSpectId[0] = 1;
                _k2iqSpectId[1] = 2;
                _k2iqSpectId[2] = 3;
            }
            else
            {
                //One spectrometers 0
                _k2iqSpectId[0] = 0;
            }

            foreach (byte spectid in _k2iqSpectId)
            {
                if (!_scannerApi.LoadFraudRcp(spectid))
                {
                    _loggerWorker.LogWarning(TRACENAME + "ActivateFraud - LoadFraudRcp " + spectid.ToString() + " failed");
                    _fraudActive = false;
                }
            }

            // Each spectrometer is first brought back to IDLE by RecoverK2Capture, which does
            // nothing when fraud is off.
            for (int i = 0; i < _k2iqSpectId.Length; ++i)
            {
                RecoverK2Capture(_k2iqSpectId[i]);
                _k2iqCalData[i] = GetK2iqCalibrationData(_k2iqSpectId[i]);
            }
        }

        /// <summary>
        /// Does nothing when fraud is off. If the LED is not yet known to be in range, one
        /// zero-interval wait on the first spectrometer refreshes the reading before the check
        /// throws [SpecTemp].
        /// </summary>
        private void IsFraudLedTemperatureInRange()
        {
            if (!_fraudActive)
                return;

            if (!_ledTemperatureInRange)
                WaitForK2CaptureComplete(0, _k2iqSpectId[0]);

            if (!_ledTemperatureInRange)
            {
                _loggerWorker.Trace(TRACENAME + "IsFraudLedTemperatureInRange - FD Illumination Temperature Out of Range current[" + _ledTemperature.ToString() + "]");
                throw new ScannerException("[SpecTemp]", "Wait for spectrometers to warm up");
            }
        }

        /// <summary>
        /// Reads one calibration record, allowing up to 0x1000 bytes; returns null on any failure.
        /// </summary>
        private byte[] GetK2iqCalibrationData(int id)
        {
            _loggerWorker.Trace(TRACENAME + "GetK2iqCalibrationData - " + id.ToString());

            byte[] cmdmsg = new byte[1];
            cmdmsg[0] = (byte)id;
            byte[] reply = null;

            RdmposReplyType response = ExecuteFraudCommand(RdmposFdCmdType.RDMCMD_FD_CAL_RECORD_READ, cmdmsg, ref reply, 0x1000);

            if (response == RdmposReplyType.RDMPOS_OK)
                return reply;

            return null;
        }

        /// <summary>
        /// The payload is the spectrometer id followed by the record; returns whether the device
        /// accepted it.
        /// </summary>
        private bool SetK2iqCalibrationData(int id, byte[] caldata)
        {
            _loggerWorker.Trace(TRACENAME + "SetK2iqCalibrationData - " + id.ToString());

            byte[] clibpayload = new byte[1 + caldata.Length];

            Buffer.BlockCopy(caldata, 0, clibpayload, 1, caldata.Length);
            clibpayload[0] = (byte)id;

            byte[] reply = null;

            RdmposReplyType response = ExecuteFraudCommand(RdmposFdCmdType.RDMCMD_FD_CAL_RECORD_WRITE, clibpayload, ref reply, 0x1000);

            return (response == RdmposReplyType.RDMPOS_OK);
        }

        /// <summary>
        /// Arms one spectrometer with payload [id, capture type], grown to 26 bytes for PointUpdate
        /// so bytes 2 to 25 carry update data. A single spectrometer (id 0) gets all of k2updates,
        /// which must fit in 24 bytes. Id 1, 2 or 3 gets the four bytes at (id-1)*4, so id 2 uses
        /// bytes 4 to 7. Null updates leave zeros.
        /// </summary>
        private void BeginK2Capture(int id, K2CaptureType k2capturetype, byte[] k2updates)
        {
            _loggerWorker.Trace(TRACENAME + "BeginK2Capture " + id.ToString() + " K2CaptureType " + k2capturetype.ToString() +" _fraudActive = "+ _fraudActive.ToString() );

            if (!_fraudActive)
                return;

            int payloadsize = (k2capturetype == K2CaptureType.PointUpdate) ? 26 : 2;
            byte[] cmdmsg = new byte[payloadsize];

            cmdmsg[0] = (byte)id;
            cmdmsg[1] = (byte)k2capturetype;

            if (k2capturetype == K2CaptureType.PointUpdate)
            {
                if (k2updates != null)
                {
                    if (id == 0)
                        Buffer.BlockCopy(k2updates, 0, cmdmsg, 2, k2updates.Length);
                    else
                        Buffer.BlockCopy(k2updates, (id - 1) * 4, cmdmsg, 2, 4);

                }
            }

            byte[] reply = null;

            RdmposReplyType response = ExecuteFraudCommand(RdmposFdCmdType.RDMCMD_FD_CAPTURE, cmdmsg, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposFdCmdType.RDMCMD_FD_CAPTURE.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }
        }

        /// <summary>
        /// Waits in tenths of a second. The reply is parsed before errors are checked, so state and
        /// temperature update even on timeout. A zero interval is a status poll that never throws
        /// [Timeout] and fetches no results.
        /// </summary>
        private void WaitForK2CaptureComplete(int waitinterval, int id)
        {
            _loggerWorker.Trace(TRACENAME + "WaitForK2CaptureComplete [waitinterval: " + waitinterval.ToString() + " ms] - Id: " + id.ToString() + " _fraudActive = " + _fraudActive.ToString());

            if (!_fraudActive)
                return;

            byte[] cmdmsg = new byte[2];
            cmdmsg[0] = (byte)id;
            cmdmsg[1] = (byte)(waitinterval / 100);

            byte[] reply = null;

            RdmposReplyType response = ExecuteFraudCommand(RdmposFdCmdType.RDMCMD_FD_WAIT, cmdmsg, ref reply, 256);

            ParseK2CaptureWaitResponse(reply, id);

            ThrowK2CaptureErrorDetails(response, waitinterval > 0);

            if (waitinterval > 0) LoadK2DataBuffers(id);
        }

        /// <summary>
        /// Needs at least 26 bytes. The temperature float at bytes 9 to 12 and the in-range flag at
        /// byte 25 are taken only from id 0 or 1, the first spectrometer in either layout. The
        /// state at byte 17 is taken from every id.
        /// </summary>
        private void ParseK2CaptureWaitResponse(byte[] reply, int id)
        {
            if (reply == null)
            {
                _loggerWorker.Trace(TRACENAME + "ParseK2CaptureWaitResponse reply is null");
                return;
            }
            if(reply.Length < 26)
            {
                _loggerWorker.Trace(TRACENAME + "ParseK2CaptureWaitResponse reply is too small [" + reply.Length.ToString() + "]");
                return;
            }

            if (id == 0 || id == 1)
            {
                _ledTemperature = BitConverter.ToSingle(reply, 9);
                _ledTemperatureInRange = (reply[25] == 0x01);
                _loggerWorker.Trace(TRACENAME + "ParseK2CaptureWaitResponse [_k2iqState: " + _k2iqState.ToString() + "] _ledTemperature [" + _ledTemperature.ToString() + "] _ledTemperatureInRange [" + _ledTemperatureInRange.ToString() + "]");
            }

            _k2iqState = (K2StateType)reply[17];
        }

        /// <summary>
        /// A timeout throws only when the caller asked for it; any other failure always throws.
        /// </summary>
        private void ThrowK2CaptureErrorDetails(RdmposReplyType rdmposreply, bool lookfortimeout)
        {
            if (rdmposreply != RdmposReplyType.RDMPOS_OK)
            {
                if (rdmposreply == RdmposReplyType.RDMCMD_REPLY_TIMEOUT)
                {
                    if (lookfortimeout)
                    {
                        throw new ScannerException("[Timeout]", "Try again");
                    }
                }
                else
                {
                    throw new ScannerException(RdmposFdCmdType.RDMCMD_FD_WAIT.ToString() + ": " + rdmposreply.ToString(), "Check scanner power and connection");
                }
            }
        }

        /// <summary>
        /// Polls the spectrometer, ignoring errors. If it is not IDLE, aborts the capture and
        /// clears its error, throwing if either command fails.
        /// </summary>
        private void RecoverK2Capture(int id)
        {
            _loggerWorker.Trace(TRACENAME + "RecoverK2Capture - " + id.ToString() + " _fraudActive = " + _fraudActive.ToString());

            if (!_fraudActive)
                return;

            try { WaitForK2CaptureComplete(0, id);  }
            catch { }

            if (_k2iqState == K2StateType.IDLE)
                return;

            byte[] cmdmsg = new byte[1];
            cmdmsg[0] = (byte)id;

            RdmposReplyType response = RdmposReplyType.RDMPOS_OK;
            byte[] reply = null;

            response = ExecuteFraudCommand(RdmposFdCmdType.RDMCMD_FD_ABORT, cmdmsg, ref reply, 0);
            ThrowFraudException(response, "RecoverK2Capture");

            byte[] cmdmsg1 = new byte[1];
            cmdmsg1[0] = (byte)id;

            response = ExecuteFraudCommand(RdmposFdCmdType.RDMCMD_FD_CLR_ERROR, cmdmsg1, ref reply, 0);
            ThrowFraudException(response, "RecoverK2Capture");
        }

        /// <summary>
        /// Sends the reinitialize command for one spectrometer when fraud is on.
        /// </summary>
        private void ReinitK2Capture(int id)
        {
            _loggerWorker.Trace(TRACENAME + "ReinitK2Capture - " + id.ToString() + " _fraudActive = " + _fraudActive.ToString());

            if (!_fraudActive)
                return;

            byte[] cmdmsg = new byte[1];
            cmdmsg[0] = (byte)id;

            RdmposReplyType response = RdmposReplyType.RDMPOS_OK;
            byte[] reply = null;

            response = ExecuteFraudCommand(RdmposFdCmdType.RDMCMD_FD_REINITIALIZE, cmdmsg, ref reply, 0);
            ThrowFraudException(response, "ReinitK2Capture");
        }

        /// <summary>
        /// Resets one spectrometer, reloads its firmware (a failure is only logged) and polls its
        /// state, ignoring poll errors.
        /// </summary>
        private void ResetK2Capture(int id)
        {
            _loggerWorker.Trace(TRACENAME + "ResetK2Capture - " + id.ToString() + " _fraudActive = " + _fraudActive.ToString());

            if (!_fraudActive)
                return;

            byte[] cmdmsg = new byte[1];
            cmdmsg[0] = (byte)id;

            RdmposReplyType response = RdmposReplyType.RDMPOS_OK;
            byte[] reply = null;

            response = ExecuteFraudCommand(RdmposFdCmdType.RDMCMD_FD_RESET, cmdmsg, ref reply, 0);
            ThrowFraudException(response, "ResetK2Capture");

            if (!_scannerApi.LoadFraudRcp((byte)id))
            {
                _loggerWorker.LogWarning(TRACENAME + "ResetK2Capture - LoadFraudRcp " + id.ToString() + " failed");
            }

            try { WaitForK2CaptureComplete(0, id); }
            catch { }
        }

        /// <summary>
        /// OK returns. Invalid-state and error replies throw with reset or clear-the-track advice,
        /// and any other reply throws with power and connection advice.
        /// </summary>
        private void ThrowFraudException( RdmposReplyType rdmposreply, string function)
        {
            switch(rdmposreply)
            {
                case RdmposReplyType.RDMPOS_OK:
                    break;
                case RdmposReplyType.RDMCMD_REPLYERR_INVALID_STATE:
                    throw new ScannerException(RdmposFdCmdType.RDMCMD_FD_RESET.ToString() + ": " + "RDMCMD_REPLYERR_INVALID_STATE", "Reset scanner and try again");
                case RdmposReplyType.RDMCMD_REPLYERR_ERROR:
                    throw new ScannerException(RdmposFdCmdType.RDMCMD_FD_RESET.ToString() + ": " + "RDMCMD_REPLYERR_ERROR", "Remove any paper from the track");
                default:
                    throw new ScannerException(RdmposFdCmdType.RDMCMD_FD_RESET.ToString() + ": " + rdmposreply.ToString(), "Check scanner power and connection");
            }
        }

        /// <summary>
        /// Fetches one result record, up to 0x01FFFE bytes, straight into the array through ref. Id
        /// maps to index: 0 and 1 to 0, 2 to 1, 3 to 2. The slot is cleared first so no record from
        /// the previous item stays behind.
        /// </summary>
        private void LoadK2DataBuffers(int id)
        {
            _loggerWorker.Trace(TRACENAME + "LoadK2DataBuffers " + id.ToString());

            byte[] cmdmsg = new byte[1];
            cmdmsg[0] = (byte)id;
            int spectid = (id > 0) ? id - 1 : 0;
            _k2iqReply[spectid] = null;

            RdmposReplyType response = ExecuteFraudCommand(RdmposFdCmdType.RDMCMD_FD_GET_RESULTS, cmdmsg, ref _k2iqReply[spectid], 0x01FFFE);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposFdCmdType.RDMCMD_FD_GET_RESULTS.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }

            _loggerWorker.Trace(TRACENAME + "LoadK2DataBuffers successful");
        }

        /// <summary>
        /// Builds one K2iqFraudData per result slot from the record layout. Firmware and algorithm
        /// versions are at 0 and 4, fibres at 9, samples at 10, columns at 12, data type at 17,
        /// peak signal at 18, board id at 20 and LED temperature at 24. 72 bytes of reference data
        /// start at 28, and results start at 100. Returns null when fraud is off or the result
        /// array was never created.
        /// </summary>
        private K2iqData GetK2iqData(K2iqDetail k2iqdetail)
        {
            _loggerWorker.Trace(TRACENAME + "GetK2iqData _fraudActive = " + _fraudActive.ToString());

            if (!_fraudActive)
                return null;

            StringBuilder tracemessage = new StringBuilder();
            K2iqData k2 = null;

            if (_k2iqReply == null)
                return k2;

            _loggerWorker.Trace(TRACENAME + "GetK2iqData has reply data - _k2iqReply[" + _k2iqReply.Length.ToString() + "]");

            try
            {
                k2 = new K2iqData();
                k2.CaptureType = _deviceConfiguration.K2Capture;
                k2.Fraud = new K2iqFraudData[_k2iqReply.Length];

                for (int i = 0; i < k2.Fraud.Length; ++i)
                {
                    // The first missing record ends the loop, leaving that entry and later ones
                    // null.
                    if (_k2iqReply[i] == null)
                    {
                        _loggerWorker.Trace(TRACENAME + "GetK2iqData - _k2iqReply[" + i.ToString() + "] is null");

                        break;
                    }

                    _loggerWorker.Trace(TRACENAME + "GetK2iqData - _k2iqReply[" + i.ToString() + "]");

                    k2.Fraud[i] = new K2iqFraudData();

                    //Internal Calibration Data
                    k2.Fraud[i].Base64CalibrationData = Convert.ToBase64String(_k2iqCalData[i]);

                    //Raw Bytes - useful during debug sessions
                    if (k2iqdetail.IncludeResultRecord)
                    {
                        _loggerWorker.Trace(TRACENAME + "GetK2iqData - IncludeResultRecord " + _k2iqReply[i].Length + " bytes");
                        k2.Fraud[i].Base64RawResultRecord = Convert.ToBase64String(_k2iqReply[i]);
                    }

                    // Versions and temperature are taken from the first record only; this
                    // temperature replaces the one from the wait reply.
                    if (i == 0)
                    {
                        //Versions
                        int versionfw = BitConverter.ToInt32(_k2iqReply[i], 0);
                        k2.VersionFw = _scannerApi.VersionToString(versionfw);
                        tracemessage.Append(Environment.NewLine + "VersionFw: " + k2.VersionFw);

                        int versionalg = BitConverter.ToInt32(_k2iqReply[i], 4);
                        k2.VersionAlg = _scannerApi.VersionToString(versionalg);
                        tracemessage.Append(Environment.NewLine + "VersionAlg: " + k2.VersionAlg);

                        _ledTemperature = BitConverter.ToSingle(_k2iqReply[i], 24);
                        k2.LedTemperature = _ledTemperature;
                        tracemessage.Append(Environment.NewLine + "LedTemperature: " + k2.LedTemperature.ToString());
                    }

                    tracemessage.Append(Environment.NewLine + "Fraud Results for Spectrometer " + i.ToString() + " - " + "_k2iqReply[" + i.ToString() + "].Length: " + _k2iqReply[i].Length.ToString());

                    k2.Fraud[i].PeakSignal = BitConverter.ToUInt16(_k2iqReply[i], 18);
                    tracemessage.Append(Environment.NewLine + " - PeakSignal: " + k2.Fraud[i].PeakSignal.ToString());

                    k2.Fraud[i].BoardId = _k2iqReply[i][20];
                    tracemessage.Append(Environment.NewLine + " - BoardId: " + k2.Fraud[i].BoardId.ToString());

                    int fibres = _k2iqReply[i][9];
                    int samples = BitConverter.ToUInt16(_k2iqReply[i], 10);
                    int cols = _k2iqReply[i][12];
                    byte datatype = _k2iqReply[i][17];

                    k2.Fraud[i].ResultType = "None";

                    _loggerWorker.Trace(TRACENAME + "GetK2iqData - spectrometer: " + i.ToString()
                        + " BoardId: " + k2.Fraud[i].BoardId.ToString()
                        + " cols: " + cols.ToString()
                        + " fibres: " + fibres.ToString()
                        + " samples: " + samples.ToString()
                        + " datatype: " + datatype.ToString()
                        + " item result: " + k2.Fraud[i].ItemResults.ToString("X8"));

                    k2.Fraud[i].Base64ReferenceData = Convert.ToBase64String(_k2iqReply[i], 28, 72);

                    int index = 100;
                    uint itemresults = 0;

                    int lead = k2iqdetail.ItemResultsIgnoreLead;
                    int trail = k2iqdetail.ItemResultsIgnoreTrail;

                    // Data type 0 holds one byte per column, type 1 four-byte floats, and type 2
                    // the byte block followed by the float block. Other types leave ResultType
                    // "None" and the raw data starting at byte 100.
                    switch (datatype)
                    {
                        case 0: //Enum
                            k2.Fraud[i].ResultType = "Byte";
                            k2.Fraud[i].ResultsEnum = ExtractEnumResults(_k2iqReply[i], cols, fibres, lead, trail, ref index, ref itemresults);
                            break;
                        case 1: //Float
                            k2.Fraud[i].ResultType = "Float";
                            k2.Fraud[i].ResultsRaw = ExtractFloatResults(_k2iqReply[i], cols, fibres, ref index);
                            break;
                        case 2: //Both
                            k2.Fraud[i].ResultType = "Both";
                            k2.Fraud[i].ResultsEnum = ExtractEnumResults(_k2iqReply[i], cols, fibres, lead, trail, ref index, ref itemresults);
                            k2.Fraud[i].ResultsRaw = ExtractFloatResults(_k2iqReply[i], cols, fibres, ref index);
                            break;
                    }
                    // itemresults is filled only by the byte results, so float-only data reports
                    // 0.
                    k2.Fraud[i].ItemResults = itemresults;
                    k2.Fraud[i].ItemResultsDecode = DecodeItemResult(itemresults, (_spectrometerCount == 3));

                    k2.Fraud[i].RawData = ExtractRawData(_k2iqReply[i], cols, fibres, index, samples, ref tracemessage);

                    // A beep is signalled for each spectrometer with a non-zero result when the
                    // request type contains "Normal" and asks for it.
                    if (k2iqdetail.Type.Contains("Normal"))
                    {
                        if (k2iqdetail.BeepOnError)
                        {
                            if (itemresults != 0)
                            {
                                _loggerWorker.Trace(TRACENAME + "GetK2iqData - Beep");
                                _scannerApi.SignalScanningError();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure is logged with the trace built so far, and the partly filled
                // result is returned, skipping the temperature check below.
                _loggerWorker.LogError("GetK2iqData", TRACENAME + "GetK2iqData - EXCEPTION: " + ex.Message + " - " + tracemessage.ToString());
                return k2;
            }

            // An out-of-range LED discards the built result and throws, even though the data was
            // read.
            if(!_ledTemperatureInRange) {
                _loggerWorker.Trace(TRACENAME + "FD Illumination Temperature Out of Range current[" + _ledTemperature.ToString() + "]");
                throw new ScannerException("[SpecTemp]", "Wait for spectrometers to warm up");
            }
            return k2;
        }

        /// <summary>
        /// The low four bits are general flags, and bits 14 to 31 hold six 3-bit channel codes.
        /// 0x00004002 decodes to the potential-alteration line plus "Channel 1: No K2 Ink". Zero
        /// gives an empty string.
        /// </summary>
        private string DecodeItemResult(uint itemresultscode, bool isqcx)
        {
            _loggerWorker.Trace(TRACENAME + "DecodeItemResult - 0x" + itemresultscode.ToString("X8"));

            StringBuilder sb = new StringBuilder();

            if (itemresultscode != 0x0000)
            {
                if ((itemresultscode & 0x0000001) != 0) sb.AppendLine("[No K2 ink across the check]");
                if ((itemresultscode & 0x0000002) != 0) sb.AppendLine("[Found potential alteration of K2 ink]");
                if ((itemresultscode & 0x0000004) != 0) sb.AppendLine("[Raw signal is out of range(too low/too high) on some spots]");
                if ((itemresultscode & 0x0000008) != 0) sb.AppendLine("[Cannot determine K2 results on some spots]");

                sb.Append(DecodeChannelResult(1, (itemresultscode & 0x0001C000) >> 14));

                sb.Append(DecodeChannelResult(2, (itemresultscode & 0x000E0000) >> 17));

                sb.Append(DecodeChannelResult(3, (itemresultscode & 0x00700000) >> 20));

                sb.Append(DecodeChannelResult(4, (itemresultscode & 0x03800000) >> 23));

                sb.Append(DecodeChannelResult(5, (itemresultscode & 0x1C000000) >> 26));

                sb.Append(DecodeChannelResult(6, (itemresultscode & 0xE0000000) >> 29));

            }
            return sb.ToString();
        }


        /// <summary>
        /// Only codes 1, 2, 3 and 7 produce text; the others, including 0, give an empty string.
        /// </summary>
        private string DecodeChannelResult(int channel, uint result)
        {
           
                _loggerWorker.Trace(TRACENAME + "DecodeChannelResult - channel[" + channel.ToString() + "] " + result.ToString("X8"));

                switch (result) {
                    case 0x01: return "Channel " + channel.ToString() + ": " + "No K2 Ink" + Environment.NewLine;
                    case 0x02: return "Channel " + channel.ToString() + ": " + "Average Too Low" + Environment.NewLine;
                    case 0x03: return "Channel " + channel.ToString() + ": " + "Average Too High" + Environment.NewLine;
                    case 0x07: return "Channel " + channel.ToString() + ": " + "Invalid calibration record" + Environment.NewLine;
                    default: return string.Empty;
                }
           
        }

        /// <summary>
        /// Raw samples follow the results as one block of samples × 2 bytes for each fibre within
        /// each column. 2 columns, 3 fibres and 256 samples give six 512-byte blocks. The copy
        /// buffer is reused, which works because each block is base64-encoded before the next copy.
        /// </summary>
        private K2RawData[] ExtractRawData(byte[] reply, int cols, int fibres, int index, int samples, ref StringBuilder tracemessage)
        {
            _loggerWorker.Trace(TRACENAME + "ExtractRawData");

            byte[] fibreresults = new byte[samples * 2];

            K2RawData[] rawdata = new K2RawData[cols];
            for (int col = 0; col < cols; col++)
            {
                rawdata[col] = new K2RawData();
                rawdata[col].Base64FibreData = new string[fibres];

                tracemessage.Append(Environment.NewLine + " - RawData[" + col.ToString() + "]");

                for (int fibre = 0; fibre < fibres; fibre++)
                {
                    tracemessage.Append(Environment.NewLine + " - RawData[" + col.ToString() + "].Base64FibreData[" + fibre.ToString() + "]");

                    Buffer.BlockCopy(reply, index, fibreresults, 0, fibreresults.Length);
                    rawdata[col].Base64FibreData[fibre] = Convert.ToBase64String(fibreresults);
                    index += fibreresults.Length;
                }
            }

            return rawdata;
        }

        /// <summary>
        /// Each fibre holds cols four-byte floats. FromToFloat gives IndexFrom and IndexTo as byte
        /// offsets within that fibre's block, and index is advanced for the next section.
        /// </summary>
        private K2iqFraudDataResults[] ExtractFloatResults(byte[] reply, int cols, int fibres, ref int index)
        {
            _loggerWorker.Trace(TRACENAME + "ExtractFloatResults");

            byte[] fibreresults = new byte[cols * 4];

            K2iqFraudDataResults[] resultsdata = new K2iqFraudDataResults[fibres];
            for (int fibre = 0; fibre < fibres; fibre++)
            {
                resultsdata[fibre] = new K2iqFraudDataResults();
                Buffer.BlockCopy(reply, index, fibreresults, 0, fibreresults.Length);
                int fromIndex = 0;
                int toIndex = 0;
                FromToFloat(fibreresults, ref fromIndex, ref toIndex);
                resultsdata[fibre].Base64Results = Convert.ToBase64String(fibreresults);
                resultsdata[fibre].IndexFrom = fromIndex;
                resultsdata[fibre].IndexTo = toIndex;
                index += fibreresults.Length;

                _loggerWorker.Trace(TRACENAME + "ExtractFloatResults for Fibre " + fibre.ToString() + " : " + "From [" + fromIndex.ToString() + "] To[" + toIndex.ToString() + "]");
            }

            return resultsdata;
        }

        /// <summary>
        /// Each fibre holds cols bytes. Fibre ranges are narrowed into one shared range, the latest
        /// start to the earliest end, and each fibre is scored over it trimmed by lead and trail.
        /// Fibres with [5, 90] and [8, 95], lead 2 and trail 3, are scored over positions 10 to 86.
        /// </summary>
        private K2iqFraudDataResults[] ExtractEnumResults(byte[] reply, int cols, int fibres, int lead, int trail, ref int index, ref uint itemresults)
        {
            _loggerWorker.Trace(TRACENAME + "ExtractEnumResults");

            byte[] fibreresults = new byte[cols];

            int enumfromIndex = 0;
            int enumtoIndex = 999;

            K2iqFraudDataResults[] resultsdata = new K2iqFraudDataResults[fibres];
            for (int fibre = 0; fibre < fibres; fibre++)
            {
                resultsdata[fibre] = new K2iqFraudDataResults();

                Buffer.BlockCopy(reply, index, fibreresults, 0, fibreresults.Length);

                int fromIndex = 0;
                int toIndex = 0;

                FromToEnum(fibreresults, ref fromIndex, ref toIndex);

                enumfromIndex = Math.Max(fromIndex, enumfromIndex);
                enumtoIndex = Math.Min(toIndex, enumtoIndex);

                resultsdata[fibre].Base64Results = Convert.ToBase64String(fibreresults);
                resultsdata[fibre].IndexFrom = fromIndex;
                resultsdata[fibre].IndexTo = toIndex;
                index += fibreresults.Length;

                _loggerWorker.Trace(TRACENAME + "ExtractEnumResults for Fibre " + fibre.ToString() + " : " + "From [" + fromIndex.ToString() + "] To[" + toIndex.ToString() + "]");
                String dump = BytesHexString("", fibreresults);
                _loggerWorker.Trace(TRACENAME + "ExtractEnumResults for Fibre " + fibre.ToString() + " dump: " + dump);
            }

            _loggerWorker.Trace(TRACENAME + "ExtractEnumResults overall : " + "From [" + enumfromIndex.ToString() + "] To[" + enumtoIndex.ToString() + "]");

            // The bytes are decoded back from base64 because later fibres have overwritten the
            // copy buffer.
            for (int fibre = 0; fibre < fibres; fibre++)
            {
                fibreresults = Convert.FromBase64String(resultsdata[fibre].Base64Results);
                itemresults = itemresults | DetermineItemResult(fibreresults, fibre, enumfromIndex + lead, enumtoIndex - trail);
            }

            return resultsdata;
        }

        /// <summary>
        /// Scans inward from both ends at once for bytes other than 0x11 and stops once both ends
        /// are found: 11 11 05 02 11 gives from 2 and to 3. If no end byte is found, to falls back
        /// to the last index.
        /// </summary>
        private void FromToEnum(byte[] rowresult, ref int fromindex, ref int toindex)
        {
            //start filling from; end filling to
            for (int col = 0; col < rowresult.Length; col++)
            {

                if (fromindex == 0)
                {
                    int frompos = col;
                    byte frombyte = rowresult[frompos];
                    if (frombyte != (byte)0x11)
                    {
                        fromindex = frompos;
                    }
                }

                if (toindex == 0)
                {
                    int fwdpos = rowresult.Length - 1 - col;
                    byte fwdbyte = rowresult[fwdpos];
                    if (fwdbyte != (byte)0x11)
                    {
                        toindex = fwdpos;
                    }
                }

                if (fromindex > 0 && toindex > 0)
                    break;

            }

            if (fromindex == 0) fromindex = 0;
            if (toindex == 0) toindex = rowresult.Length - 1;
        }

        /// <summary>
        /// Arrays under 256 bytes are listed in full. Longer ones show the first 50 and last 50
        /// bytes with the skipped count between, so 300 bytes show "...200 bytes...".
        /// </summary>
        private String BytesHexString(string header, byte[] bytes)
        {
            StringBuilder result = new StringBuilder();
            result.Append(header + "[");
            
            if (bytes.Length < 256)  { 
                for (int x = 0; x < bytes.Length; x++) {
                    result.Append("0x" + bytes[x].ToString("X2"));
                    if (x < bytes.Length - 1) result.Append(" ");
                }
            }
            else
            {
                for (int x = 0; x < 50; x++) 
                {
                    result.Append("0x" + bytes[x].ToString("X2"));
                    result.Append(" ");
                }
                result.Append("..." + (bytes.Length-100) + " bytes...");
                for (int x = 50; x > 0; x--) 
                {
                    result.Append("0x" + bytes[bytes.Length-x].ToString("X2"));
                    result.Append(" ");
                }
            }
            result.Append("]");
            return result.ToString();
        }



        /// <summary>
        /// Float form of FromToEnum: it steps four bytes at a time from both ends, looking for a
        /// value above zero and recording byte offsets.
        /// </summary>
        private void FromToFloat(byte[] rowresult, ref int fromindex, ref int toindex)
        {
            //start filling from; end filling to
            float flt;
            int colcount = rowresult.Length / 4;

            for (int col = 0; col < colcount; col++)
            {
                if (fromindex == 0)
                {
                    int frompos = col * 4;
                    flt = BitConverter.ToSingle(rowresult, frompos);
                    if (flt > 0.0)
                    {
                        fromindex = fromindex + frompos;
                    }

                }

                if (toindex == 0)
                {
                    int fwdpos = rowresult.Length - 4 - (col * 4);
                    flt = BitConverter.ToSingle(rowresult, fwdpos);
                    if (flt > 0.0)
                    {
                        toindex = toindex + fwdpos;
                    }
                }

                if (fromindex > 0 && toindex > 0)
                    break;

            }

            if (fromindex == 0) fromindex = 0;
            if (toindex == 0) toindex = rowresult.Length - 1;
        }

        /// <summary>
        /// Scores positions from fromindex up to but not including toindex. Codes 1 and 2 set the
        /// alteration bit 0x2, and 0x10, 0x11 and 0xFE set 0x4 and 0x8. Code 3 sets channel code 1
        /// at bit 14 + 3 × fibre, so fibre 2 gives 0x00100000, decoded as "Channel 3: No K2 Ink".
        /// </summary>
        private uint DetermineItemResult(byte[] rowresult, int fibre, int fromindex, int toindex)
        {
            _loggerWorker.Trace(TRACENAME + "DetermineItemResult fibre: " + fibre.ToString() + " ajustedfromindex:" + fromindex + " ajustedtoindex:" + toindex);

            uint itemresults = 0;

            byte fibrecounts = 0;

            for (int x = fromindex; x < toindex; x++) 
            {
                switch (rowresult[x]) 
                {
                    case (byte)0x01: itemresults |= (uint)0x2; break;  //potential alteration - found wrong direction
                    case (byte)0x02: itemresults |= (uint)0x2; break;  //Potential alteration
                    case (byte)0x03: fibrecounts |= 0x1; break;  //Too much/too little K2 ink. 
                    case (byte)0x10: itemresults |= (uint)0xC; break;  //Out of LED Range
                    case (byte)0x11: itemresults |= (uint)0xC; break;  //Call it cannot determine
                    case (byte)0xFE: itemresults |= (uint)0xC; break;  //Call it cannot determine
                }
            }

            int shift = 14 + fibre * 3;

            itemresults |= (uint)fibrecounts << shift;
                
            return itemresults;
        }

        private RdmposReplyType ExecuteFraudCommand(RdmposFdCmdType cmd, byte[] cmdmsg, ref byte[] reply, uint replymessagemaxsz)
        {
            return ExecuteCommand(cmd.ToString(), (byte)cmd, cmdmsg, ref reply, replymessagemaxsz);
        }
        #endregion

        #region Scan

        /// <summary>
        /// Ten slots, so GetOcrZoneData's index must fall between 0 and 9.
        /// </summary>
        private void InitializeOcrZoneResults()
        {
            _ocrZoneResults = new OcrZoneResults[10];

            for (int i = 0; i < 10; i++)
            {
                _ocrZoneResults[i] = new OcrZoneResults();
            }
        }

        /// <summary>
        /// Marks every zone disabled and empty so an earlier item's OCR text is not stored with the
        /// next image.
        /// </summary>
        private void ClearOcrZoneResults()
        {
            for (int i = 0; i < 10; i++)
            {
                _ocrZoneResults[i].Enabled = false;
                _ocrZoneResults[i].Data = string.Empty;
            }
        }

        /// <summary>
        /// Disposes any earlier mappings so a repeated Activate can create them again under the
        /// same names, which NewImageData builds from the surface. Front and back get 65,535,000
        /// bytes and the reference 4,096,000. A failure is only logged.
        /// </summary>
        private void CreateMemoryMappedFiles()
        {
            if (_frontImageMMF != null)
            {
                _loggerWorker.Trace(TRACENAME + "CreateMemoryMappedFiles - Dispose _frontImageMMF");
                _frontImageMMF.Dispose();
            }

            if (_backImageMMF != null)
            {
                _loggerWorker.Trace(TRACENAME + "CreateMemoryMappedFiles - Dispose _backImageMMF");
                _backImageMMF.Dispose();
            }

            if (_referenceImageMMF != null)
            {
                _loggerWorker.Trace(TRACENAME + "CreateMemoryMappedFiles - Dispose _referenceImageMMF");
                _referenceImageMMF.Dispose();
            }

            try
            {
                MemoryMappedFileSecurity mmfsecurity = new MemoryMappedFileSecurity();
                // Clients open the images by the mapping's name to read them; only this process,
                // which holds the handles, writes them.
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                mmfsecurity.AddAccessRule(new AccessRule<MemoryMappedFileRights>(sid, MemoryMappedFileRights.Read, AccessControlType.Allow));

                _frontImageMMF = MemoryMappedFile.CreateNew("DralaBex_FrontImage", (long)65535000, MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.None, mmfsecurity, HandleInheritability.Inheritable);
                _backImageMMF = MemoryMappedFile.CreateNew("DralaBex_BackImage", (long)65535000, MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.None, mmfsecurity, HandleInheritability.Inheritable);
                _referenceImageMMF = MemoryMappedFile.CreateNew("DralaBex_ReferenceImage", (long)4096000, MemoryMappedFileAccess.ReadWrite, MemoryMappedFileOptions.None, mmfsecurity, HandleInheritability.Inheritable);

                _loggerWorker.Trace(TRACENAME + "CreateMemoryMappedFiles - Successful");
            }
            catch (Exception ex)
            {
                _loggerWorker.LogError("CreateMemoryMappedFiles", TRACENAME + " - CreateMemoryMappedFiles failed. EXCEPTION: " + ex.Message);
            }
        }

        /// <summary>
        /// Feeds one item. Payload: byte 0 ID-card flag, byte 1 imager mode, byte 2 left zero, byte
        /// 3 decision-item flag, bytes 4 to 7 franking enable, update, offset and length. Byte 8 is
        /// the endorsement edge (0 none, 1 lead, 2 trail), byte 9 the bitmap-present flag, bytes 10
        /// and 11 the bitmap length low byte first, then the bitmap. Callers here discard the
        /// returned time.
        /// </summary>
        private DateTime BeginItemScan(bool cardscan, bool decisionitem, PhysicalEndorsementDetail endorsementdetail, int resolution, string color)
        {
            _loggerWorker.Trace(TRACENAME + "BeginItemScan cardscan " + cardscan.ToString() + ", decisionitem " + decisionitem.ToString());

            // A feed still in progress must be recovered before another can start.
            if (_scannerScanState == ScanStateType.FEED)
            {
                throw new ScannerException("State: " + _scannerScanState.ToString(), "Reset scanner and try again");
            }

            _scannerIdCardScan = cardscan;

            _scannerConfigEndorseText = PadEndorsement(endorsementdetail);

            ClearOcrZoneResults();

            byte[] scannerconfiguration = null;
            byte[] bitmap = null;
            byte passlength = 12;

            // No endorsement: edge, flag and length stay zero.
            if (string.IsNullOrEmpty(_scannerConfigEndorseText))
            {
                scannerconfiguration = new byte[passlength];
                scannerconfiguration[8] = 0;
                scannerconfiguration[9] = 0;
                scannerconfiguration[10] = 0;
                scannerconfiguration[11] = 0;
            }
            else
            {
                // The device already holds this text, so only the edge is sent and the bitmap is
                // left out.
                if (_scannerCurrentEndorseText.Equals(_scannerConfigEndorseText))
                {
                    scannerconfiguration = new byte[passlength];
                    scannerconfiguration[8] = (byte)((_deviceConfiguration.EndorseEdge.Equals(EndorsementEdgeType.Lead.ToString())) ? 0x01 : 0x02);
                    scannerconfiguration[9] = 0;
                    scannerconfiguration[10] = 0;
                    scannerconfiguration[11] = 0;
                }
                else
                {
                    // New text: ScannerApi renders it, in bold when the configured type is Bold,
                    // and the whole bitmap is appended.
                    if (!_scannerApi.GetEndorseBitmap(_scannerConfigEndorseText, _deviceConfiguration.EndorseType.Equals(EndorsementType.Bold.ToString()), ref bitmap))
                    {
                        throw new ScannerException("EndorseBitmap: '" + _scannerConfigEndorseText + "'", "Check input data");
                    }

                    UInt16 bitmaplength = (UInt16)bitmap.Length;

                    scannerconfiguration = new byte[passlength + bitmaplength];
                    scannerconfiguration[8] = (byte)((_deviceConfiguration.EndorseEdge.Equals(EndorsementEdgeType.Lead.ToString())) ? 0x01 : 0x02);
                    scannerconfiguration[9] = 0x01;
                    scannerconfiguration[10] = (byte)(bitmaplength & 0xFF);
                    scannerconfiguration[11] = (byte)((bitmaplength & 0xFF00) >> 8);

                    for (UInt16 i= 0; i < bitmaplength; i++)
                    {
                        scannerconfiguration[passlength + i] = bitmap[i];
                    }
                }
            }

            scannerconfiguration[0] = (byte)((_scannerIdCardScan) ? 0x01 : 0x00);

            // The imager mode depends on the model. The EC7500 takes 1 for front-only capture, and
            // the QCX picks from the resolution and which of imaging and MICR is on. Other models
            // use 0x05 for color or above 200.
            if (_deviceCaps[DevCapType.Model].Detail.Equals(ScannerModelType.EC7500.ToString()))
            {
                scannerconfiguration[1] = (byte)((_deviceConfiguration.ImageCapture.Equals(ImageCaptureType.Front.ToString())) ? 0x01 : 0x00);
            }
            else if (_deviceCaps[DevCapType.Model].Detail.Equals(ScannerModelType.QCX.ToString()))
            {
                // 0x01 Bilevel, 0x02 Micr, 0x03 Mono, 0x04 Raw, 0x05 Color
                if (resolution == 300)
                {
                    // At 300 the QCX always captures raw.
                    scannerconfiguration[1] = (byte)ImagerMode.Raw;
                }
                else
                {
                    // Below 300, MICR-only or image-only light is chosen when exactly one of the
                    // two is on; with both on or both off the byte stays 0.
                    if (_deviceConfiguration.ImageCapture.Equals(ImageCaptureType.None.ToString()) && !_deviceConfiguration.MicrFont.Equals("None"))   //micr is on
                    {
                        scannerconfiguration[1] = (byte)ImagerMode.MICR_OnlyLight;
                    }
                    else if (!_deviceConfiguration.ImageCapture.Equals(ImageCaptureType.None.ToString()) && _deviceConfiguration.MicrFont.Equals("None"))   //micr is off
                    {
                        scannerconfiguration[1] = (byte)ImagerMode.Image_OnlyLight;
                    }
                }
            }
            else
            {
                scannerconfiguration[1] = 0x00;
                // Rgb at any resolution, or any color above 200, selects 0x05: Gray at 300 gives
                // 0x05 and Bilevel at 200 gives 0.
                if (color.Equals(ImageColorType.Rgb.ToString()))
                    scannerconfiguration[1] = 0x05;
                else if (resolution > 200)
                    scannerconfiguration[1] = 0x05;
            }

            scannerconfiguration[3] = (byte)((decisionitem) ? 0x01 : 0x00);

            // Franking comes from the configuration set by OperationSetup; offset and length are
            // sent only when an update is requested.
            if (_deviceConfiguration.FrankEnabled)
            {
                scannerconfiguration[4] = 1;
                if (_deviceConfiguration.FrankUpdate)
                {
                    scannerconfiguration[5] = 1;
                    scannerconfiguration[6] = (byte)_deviceConfiguration.FrankRegionOffset;
                    scannerconfiguration[7] = (byte)_deviceConfiguration.FrankRegionLength;
                }
                else
                {
                    scannerconfiguration[5] = 0;
                    scannerconfiguration[6] = 0;
                    scannerconfiguration[7] = 0;
                }
            }
            else
            {
                scannerconfiguration[4] = 0;
                scannerconfiguration[5] = 0;
                scannerconfiguration[6] = 0;
                scannerconfiguration[7] = 0;
            }

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_FEED_ITEM, scannerconfiguration, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_SCAN_FEED_ITEM.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }

            return DateTime.Now;
        }

        /// <summary>
        /// Waits for the fed item, sending the interval in tenths of a second in one byte. 2500 ms
        /// is sent as 25, and beyond 25500 ms the cast wraps, so 30000 ms becomes 44. The reply is
        /// parsed before errors are checked, so state and counters update even when the wait fails.
        /// </summary>
        private void WaitForItemComplete(int waitinterval, int resolution, byte buffers)
        {
            _loggerWorker.Trace(TRACENAME + "WaitForItemComplete [waitinterval: " + waitinterval.ToString() + " ms]");

            byte[] config = new byte[2];
            config[0] = (byte)(waitinterval/100);
            config[1] = 0;

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_WAIT, config, ref reply, 256);

            ParseScanWaitResponse(reply);

            // A timeout throws only for a positive interval; a scan error code always throws.
            ThrowScanErrorDetails(response, waitinterval > 0 );

            _loggerWorker.TraceLevelLogging = true;
            // After a real wait, the endorsement text is recorded as held by the device and the
            // item's image and data buffers are loaded, so this must come before GetData.
            if (waitinterval > 0)
            {
                if (_scannerConfigEndorseText.Length > 0)
                    _scannerCurrentEndorseText = _scannerConfigEndorseText;

                LoadDataBuffers(resolution, buffers);
            }

        }

        /// <summary>
        /// Needs at least 32 bytes. Byte 1 is the error code, byte 2 flags (0x01 double feed, 0x08
        /// data loss), byte 3 state in the high nibble and sensors in the low (0x08 feeder, 0x02
        /// mid-track). Bytes 4 to 11 are item and card counts, 12 to 27 lost-packet counts and
        /// first lost packets, 28 to 31 the endorser dot count. 0x38 in byte 3 means SCANNING with
        /// the feeder tripped.
        /// </summary>
        private void ParseScanWaitResponse(byte[] reply)
        { 
            if(reply==null) {
                return;
            }
            if(reply.Length<32) {
                return;
            }
            // The status word covers the single-byte fields read below; it is kept whole for
            // GetScannerData.
            _scannerScanStatus = BitConverter.ToUInt32(reply, 0);
            _scannerScanErrorCode = (ScanErrorCodeType)reply[1];
            _loggerWorker.Trace(TRACENAME + "ParseScanWaitResponse [_scannerScanErrorCode: " + _scannerScanErrorCode.ToString() + "]");

            ushort tempscanstatus = (ushort)((reply[3]) & (0xF0));
            _scannerScanState = (ScanStateType)(tempscanstatus >> 4);
            _loggerWorker.Trace(TRACENAME + "ParseScanWaitResponse [_scannerScanState: " + _scannerScanState.ToString() + "]");

            ushort tempsensortrip = (ushort)(reply[3] & (0x0F));
            _detectedFeederSensor = ((tempsensortrip & 0x08) > 0);
            if (_detectedFeederSensor)
            {
                _loggerWorker.Trace(TRACENAME + "ParseScanWaitResponse Detected a feedersensor");
            }
            _detectedMidTrackSensor = ((tempsensortrip & 0x02) > 0);
            if (_detectedMidTrackSensor)
            {
                _loggerWorker.Trace(TRACENAME + "ParseScanWaitResponse Detected a midtracksensor");
            }

            _detectedDoubleFeed = ((reply[2] & 0x01) > 0);
            if (_detectedDoubleFeed)
            {
                _loggerWorker.Trace(TRACENAME + "ParseScanWaitResponse Detected a doublefeed");
            }

            _detectedDataLoss = ((reply[2] & 0x08) > 0);
            if (_detectedDataLoss)
            {
                string packettraces = "ParseScanWaitResponse Detected data loss during transfer";

                ushort packetslost = BitConverter.ToUInt16(reply, 12);
                if (packetslost > 0)
                {
                    packettraces += Environment.NewLine + "MICR Packets Lost = " + packetslost.ToString();
                    packetslost = BitConverter.ToUInt16(reply, 14);
                    packettraces += Environment.NewLine + "MICR First Packet Lost = " + packetslost.ToString();
                }
                packetslost = BitConverter.ToUInt16(reply, 16);
                if (packetslost > 0)
                {
                    packettraces += Environment.NewLine + "FRONT Packets Lost = " + packetslost.ToString();
                    packetslost = BitConverter.ToUInt16(reply, 18);
                    packettraces += Environment.NewLine + "FRONT First Packet Lost = " + packetslost.ToString();
                }
                packetslost = BitConverter.ToUInt16(reply, 20);
                if (packetslost > 0)
                {
                    packettraces += Environment.NewLine + "REAR Packets Lost = " + packetslost.ToString();
                    packetslost = BitConverter.ToUInt16(reply, 22);
                    packettraces += Environment.NewLine + "REAR First Packet Lost = " + packetslost.ToString();

                    // REAR images aren't mandatory, their loss doesn't result in any data integrity issues
                    _detectedDataLoss = false;
                }
                packetslost = BitConverter.ToUInt16(reply, 24);
                if (packetslost > 0)
                {
                    packettraces += Environment.NewLine + "REFERENCE Packets Lost = " + packetslost.ToString();
                    packetslost = BitConverter.ToUInt16(reply, 26);
                    packettraces += Environment.NewLine + "REFERENCE First Packet Lost = " + packetslost.ToString();

                    _detectedDataLoss = false;
                }
                _loggerWorker.Trace(TRACENAME + packettraces);
            }

            // Counters are taken from every full-length reply, so they follow the device's own
            // totals.
            _itemScanCount = BitConverter.ToInt32(reply, 4);
            _scannerIdCardScanCount = BitConverter.ToInt32(reply, 8);
            _endorseDotCount = BitConverter.ToInt32(reply, 28);
        }

        /// <summary>
        /// With lookfortimeout false a timeout is ignored, but a scan error code in the parsed
        /// reply still throws.
        /// </summary>
        private void ThrowScanErrorDetails(RdmposReplyType rdmposreply, bool lookfortimeout)
        {
            if (rdmposreply != RdmposReplyType.RDMPOS_OK)
            {
                if (rdmposreply == RdmposReplyType.RDMCMD_REPLY_TIMEOUT)
                {
                    if (lookfortimeout)
                    {
                        throw new ScannerException("[Timeout]", "Try again");
                    }
                }
                else
                {
                    throw new ScannerException(RdmposCmdType.RDMCMD_SCAN_WAIT.ToString() + ": " + rdmposreply.ToString(), "Check scanner power and connection");
                }
            }

            if (_scannerScanErrorCode != ScanErrorCodeType.NoError_0)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_SCAN_WAIT.ToString() + ": " + _scannerScanErrorCode.ToString(), "Remove any paper from the track");
            }
        }

        /// <summary>
        /// Zero-interval poll used at startup, end and recovery. It refreshes state and counters,
        /// never throws [Timeout] and loads no data.
        /// </summary>
        private void WaitForItemComplete()
        {
            int waitinterval = 0;

            _loggerWorker.Trace(TRACENAME + "WaitForItemComplete [waitinterval: " + waitinterval.ToString() + " ms]");

            byte[] config = new byte[2];
            config[0] = (byte)(waitinterval / 100);
            config[1] = 0;

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_WAIT, config, ref reply, 256);

            ParseScanWaitResponse(reply);

            ThrowScanErrorDetails(response, false);

            _loggerWorker.TraceLevelLogging = true;
        }

        /// <summary>
        /// Sends the same zero-interval wait as the status poll; OperationWait uses it for the -1
        /// interval, and no item data is loaded.
        /// </summary>
        private void WaitForDocDetect()
        {
            _loggerWorker.Trace(TRACENAME + "WaitForDocDetect");

            byte[] config = new byte[2];
            
            //Device will respond if a doc is placed on the track
            config[0] = 0;
            config[1] = 0;

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_WAIT, config, ref reply, 256);

            ParseScanWaitResponse(reply);

            ThrowScanErrorDetails(response, false);

            _loggerWorker.TraceLevelLogging = true;
        }

        /// <summary>
        /// Decides a held decision item. Its data buffers are loaded before the eject, and the
        /// eject carries the accept flag, franking and endorsement. Payload: byte 0 accept, bytes 1
        /// to 4 franking enable, update, offset and length, byte 5 endorse, byte 6 bitmap-present,
        /// bytes 7 and 8 the bitmap length low byte first, then the bitmap.
        /// </summary>
        private void CompleteDecisionItemScan(bool accept, int resolution, byte databufferids, PhysicalEndorsementDetail physicalendorsementdetail, FrankDetail frankdetail )
        {
            _loggerWorker.Trace(TRACENAME + "CompleteDecisionItemScan accept [" + accept.ToString() + "]");

            if (databufferids > 0)
                LoadDataBuffers(resolution, databufferids);

            string endorsement = PadEndorsement(physicalendorsementdetail);

            byte[] config = null;
            byte[] bitmap = null;
            byte passlength = 9;

            if (string.IsNullOrEmpty(endorsement))
            {
                config = new byte[passlength];
                config[5] = 0;
                config[6] = 0;
                config[7] = 0;
                config[8] = 0;
            }
            else
            {
                if (_scannerCurrentEndorseText.Equals(endorsement))
                {
                    config = new byte[passlength];
                    config[5] = 1;
                    config[6] = 0;
                    config[7] = 0;
                    config[8] = 0;
                }
                else
                {
                    if (!_scannerApi.GetEndorseBitmap(endorsement, _deviceConfiguration.EndorseType.Equals(EndorsementType.Bold.ToString()), ref bitmap))
                    {
                        throw new ScannerException("EndorseBitmap: '" + endorsement + "'", "Check input data");
                    }
                    // Recorded before the eject is sent; the failure path below empties it again.
                    _scannerCurrentEndorseText = endorsement;

                    UInt16 bitmaplength = (UInt16)bitmap.Length;

                    config = new byte[passlength + bitmaplength];
                    config[5] = 1;
                    config[6] = 1;
                    config[7] = (byte)(bitmaplength & 0xFF);
                    config[8] = (byte)((bitmaplength & 0xFF00) >> 8);

                    for (UInt16 i = 0; i < bitmaplength; i++)
                    {
                        config[passlength + i] = bitmap[i];
                    }
                }
            }

            config[0] = (byte)((accept) ? 0x01 : 0x00);

            // A franking detail passed in wins; otherwise the configured franking is used.
            FrankDetail myfranker = new FrankDetail();
            if (frankdetail != null)
            {
                myfranker = frankdetail;
            }
            else
            {
                myfranker.Enabled = _deviceConfiguration.FrankEnabled;
                myfranker.Update = _deviceConfiguration.FrankUpdate;
                myfranker.RegionOffset = _deviceConfiguration.FrankRegionOffset;
                myfranker.RegionLength = _deviceConfiguration.FrankRegionLength;
            }

            if (myfranker.Enabled)
            {
                config[1] = 1;
                if (myfranker.Update)
                {
                    config[2] = 1;
                    config[3] = (byte)myfranker.RegionOffset;
                    config[4] = (byte)myfranker.RegionLength;
                }
                else
                {
                    config[2] = 0;
                    config[3] = 0;
                    config[4] = 0;
                }
            }
            else
            {
                config[1] = 0;
                config[2] = 0;
                config[3] = 0;
                config[4] = 0;
            }

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_EJECT, config, ref reply, 256);

            // A successful eject reply has the scan wait layout and updates state and counters.
            if (response == RdmposReplyType.RDMPOS_OK)
            {
                ParseScanWaitResponse(reply);
            }
            else
            {
                // The device may not hold the bitmap, so the next endorsement sends it again.
                _scannerCurrentEndorseText = string.Empty;
            }

            ThrowScanErrorDetails(response, false);
        }

        /// <summary>
        /// Ends the scan regardless of the reply, then polls to refresh the state that OperationEnd
        /// reports, ignoring poll errors.
        /// </summary>
        private void EndItemScan()
        {
            _loggerWorker.Trace(TRACENAME + "EndItemScan");

            byte[] reply = null;

            ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_END_SCAN, null, ref reply, 0);
            try { WaitForItemComplete(); }
            catch { }
        }

        /// <summary>
        /// Moves the scan unit back toward IDLE from the last polled state. A feeding or completed
        /// item is ended, and an error or held item is cleared, with the track run forced when the
        /// mid-track sensor is tripped. A state still ERROR after that throws.
        /// </summary>
        private void RecoverScan()
        {
            _loggerWorker.Trace(TRACENAME + "RecoverScan ");

            try { WaitForItemComplete(); }
            catch { }

            //Clear Hold / Eject or Clear Track if still in another unknown error state
            if ((_scannerScanState==ScanStateType.FEED) || ( _scannerScanState == ScanStateType.COMPLETE))
            {
                EndItemScan();
            }

            if (_scannerScanState == ScanStateType.ERROR || _scannerScanState == ScanStateType.HOLD)
            {
                ClearScannerError( _detectedMidTrackSensor );
                try { WaitForItemComplete(); }
                catch { }
            }

            if (_scannerScanState == ScanStateType.ERROR)
            {
                throw new ScannerException("ScanStateType: ERROR", "Reset scanner and try again");
            }
        }

        /// <summary>
        /// Mode byte 2 forces a track run, and 1 only clears. Invalid-state and error replies
        /// throw; any other failure passes silently.
        /// </summary>
        private void ClearScannerError( bool runtrackforce )
        {
            byte[] cmdmsg = new byte[1];
            cmdmsg[0] = (byte)((runtrackforce) ? 0x02 : 0x01);
            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_SCAN_CLEAR_ERROR, cmdmsg, ref reply, 0);
            switch (response)
            {
                case RdmposReplyType.RDMPOS_OK:
                    break;
                case RdmposReplyType.RDMCMD_REPLYERR_INVALID_STATE:
                    throw new ScannerException(RdmposCmdType.RDMCMD_SCAN_CLEAR_ERROR.ToString() + ": " + "RDMCMD_REPLYERR_INVALID_STATE", "Reset scanner and try again");
                case RdmposReplyType.RDMCMD_REPLYERR_ERROR:
                    throw new ScannerException(RdmposCmdType.RDMCMD_SCAN_CLEAR_ERROR.ToString() + ": " + "RDMCMD_REPLYERR_ERROR", "Remove any paper from the track");
            }
        }

        /// <summary>
        /// Maps the Ccd text and resolution to an ImagerType position for LoadItemBuffers. "200/300
        /// DPI Dual" at 300 gives Color300Symetric (4), and at any other resolution Gray200Symetric
        /// (3). Unknown text gives 0. buffers selects which data to load, and the result byte is
        /// only logged.
        /// </summary>
        private void LoadDataBuffers(int resolution, byte buffers)
        {
            _loggerWorker.Trace(TRACENAME + "LoadDataBuffers 0x" + buffers.ToString("X2"));

            int scandata = 0;
            switch (_deviceCaps[DevCapType.Ccd].Detail)
            {
                case "200dpi":
                    scandata = (int)ImagerType.Gray200Asymetric;
                    break;
                case "300 DPI Colour":
                    scandata = (int)ImagerType.Color300Asymetric;
                    break;
                case "600 DPI Colour":
                    scandata = (int)ImagerType.Color300600Asymetric;
                    break;
                case "600/300 DPI Colour":
                    scandata = (resolution == 300) ? (int)ImagerType.Color300Asymetric : (int)ImagerType.Color300600Asymetric;
                    break;
                case "200/300 DPI Dual":
                    scandata = (resolution == 300) ? (int)ImagerType.Color300Symetric : (int)ImagerType.Gray200Symetric;
                    break;
            }

            byte bufferresults = _scannerApi.LoadItemBuffers(scandata, buffers);
            _loggerWorker.Trace(TRACENAME + "LoadDataBuffers complete = bufferresults 0x" + bufferresults.ToString("X2"));
        }

        /// <summary>
        /// Turns the X offset into leading spaces, one per 125 units. Lead offsets are capped at
        /// 10416, so Lead 1000 gives 8 spaces. Trail offsets are capped at 3900 and measured from
        /// the other end, so Trail 900 gives 3900 - 900 = 3000, or 24 spaces. Other edge names
        /// leave the offset uncapped, and a zero or negative result adds nothing.
        /// </summary>
        private string PadEndorsement(PhysicalEndorsementDetail physicalendorsementdetail)
        {
            if (physicalendorsementdetail == null)
                return string.Empty;

            if (!physicalendorsementdetail.Enabled)
                return string.Empty;

            if (physicalendorsementdetail.Data == null)
                return string.Empty;

            int offset = physicalendorsementdetail.XOffset;

            switch (physicalendorsementdetail.ReferenceEdge)
            {
                case "Lead":
                    offset = Math.Min(10416, offset);
                    break;
                case "Trail":
                    offset = Math.Min(3900, offset);
                    offset = 3900 - offset;
                    break;
            }

            string newendorsement = physicalendorsementdetail.Data;
            int spaces = offset / 125;
            if (spaces > 0)
            {
                newendorsement = physicalendorsementdetail.Data.PadLeft(physicalendorsementdetail.Data.Length + spaces);
            }

            _loggerWorker.Trace(TRACENAME + "PadEndorsement offset " + offset.ToString() + " spaces " + spaces.ToString() + " newendorsement[" + newendorsement + "]");

            return newendorsement;
        }

        /// <summary>
        /// Returns null when MICR is off or ScannerApi has no code line. Raw returns the base64
        /// waveform and, on the QCX, also the reference image through its mapping. Other fonts
        /// return the code line, where '?' marks rejected characters, with optional parsed fields.
        /// A missing line beeps when asked.
        /// </summary>
        private MicrData GetMicrData(MicrDetail micrdetail, string imagefilename)
        {
            _loggerWorker.Trace(TRACENAME + "GetMicrData");

            MicrData micr = null;

            if (!micrdetail.Enabled)
                return micr;

            MicrFontType micrfonttype = (MicrFontType)Enum.Parse(typeof(MicrFontType), micrdetail.Font);
            // The Model capability must name a ScannerModelType; otherwise Enum.Parse throws and
            // GetData rewraps the exception.
            ScannerModelType scannermodeltype = (ScannerModelType)Enum.Parse(typeof(ScannerModelType), _deviceCaps[DevCapType.Model].Detail);

            ECX_MICRDATA micrdata;
            if (!_scannerApi.GetCodeline((int)scannermodeltype, (int)micrfonttype, out micrdata))
            {
                _loggerWorker.Trace(TRACENAME + "GetMicrData failed");
                if (micrdetail.BeepOnError)
                {
                    _scannerApi.SignalScanningError();
                }

                return micr;
            }

            micr = new MicrData();
            if (micrfonttype == MicrFontType.Raw)
            {
                if (micrdata.WaveformSize != 0)
                {
                    byte[] bytes = new byte[micrdata.WaveformSize];
                    Marshal.Copy(micrdata.Waveform, bytes, 0, (int)micrdata.WaveformSize);
                    micr.MicrLine = Convert.ToBase64String(bytes);
                }
                if (_deviceCaps[DevCapType.Model].Detail.Equals(ScannerModelType.QCX.ToString()))
                {
                    _loggerWorker.Trace(TRACENAME + "GetMicrData - Get reference image");
                    
                    // The reference image is always requested as uncompressed bilevel at 120 with
                    // no endorsement or JPEG limits. NewImageData sends the Reference surface to
                    // its mapping.
                    ImageDataParams referenceimageparams = new ImageDataParams();
                    referenceimageparams.Surface = (uint)ImageSurfaceType.Reference;
                    referenceimageparams.IsCardScan = false;
                    referenceimageparams.Color = (uint)ImageColorType.Bilevel;
                    referenceimageparams.IsCompressed = false;
                    referenceimageparams.Firmware = SolveVik.GetVersionByName("Rcp", _scannerDetail.Versions);
                    referenceimageparams.IsIntel = true;
                    referenceimageparams.IsIqa = false;
                    referenceimageparams.Resolution = 120;
                    referenceimageparams.Irn = string.Empty;
                    referenceimageparams.VirtualEndorsement = new VirtualEndorsement();
                    referenceimageparams.VirtualEndorsement.Enabled = false;
                    referenceimageparams.JpegConstraints = new JpegConstraints();
                    referenceimageparams.JpegConstraints.Enabled = false;
                    referenceimageparams.ScannerSerialNumber = _deviceCaps[DevCapType.SerialNumber].Detail;
                    referenceimageparams.ThresholdId = this._noisecleanerid;
                    referenceimageparams.OcrResults = _ocrZoneResults;

                    ECX_IMAGEDATA referenceimagedata;
                    bool iqaerrors = false;
                    if (_scannerApi.GetImage((int)scannermodeltype, referenceimageparams, out referenceimagedata, ref iqaerrors))
                    {
                        
                        ImageDetail referenceimagedetail= new ImageDetail();
                        referenceimagedetail.BeepOnError=micrdetail.BeepOnError;
                        referenceimagedetail.IqaEnabled=false;
                        referenceimagedetail.Format="Tiff";
                        
                        micr.ReferenceImage = NewImageData(referenceimagedetail, referenceimagedata, imagefilename, "Reference", true);
                    
                    }
                }
            }
            else
            {
                micr.MicrLine = micrdata.RawCodeline;

                if (micr.MicrLine.Contains("?"))
                {
                    _loggerWorker.Trace(TRACENAME + "GetMicrData rejects");
                    if (micrdetail.BeepOnError)
                    {
                        _scannerApi.SignalScanningError();
                    }
                }

                // Parsed fields are trimmed of surrounding whitespace.
                if (micrdetail.Parse)
                {
                    micr.ParsedMicr = new ParsedMicrData();

                    micr.ParsedMicr.AccountNumber = micrdata.AccountNumber.Trim();
                    micr.ParsedMicr.Amount = micrdata.Amount.Trim();
                    micr.ParsedMicr.BankNumber = micrdata.BankNumber.Trim();
                    micr.ParsedMicr.CheckNumber = micrdata.CheckNumber.Trim();
                    micr.ParsedMicr.EPC = micrdata.EPC.Trim();
                    micr.ParsedMicr.OnUs = micrdata.OnUs.Trim();
                    micr.ParsedMicr.SerialNumber = micrdata.SerialNumber.Trim();
                    micr.ParsedMicr.TranCode = micrdata.TranCode.Trim();
                    micr.ParsedMicr.TransitNumber = micrdata.TransitNumber.Trim();
                }
            }

            if (string.IsNullOrEmpty(micr.MicrLine))
            {
                _loggerWorker.Trace(TRACENAME + "GetMicrData missing");
                if (micrdetail.BeepOnError)
                {
                    _scannerApi.SignalScanningError();
                }
            }

            return micr;
        }

        /// <summary>
        /// Builds the image request from the detail, surface and metadata, and asks ScannerApi for
        /// the image of the last item. Front uses the front JPEG limits and every other surface the
        /// back ones. IQA errors keep the sizes and results but drop the image bytes.
        /// </summary>
        private ImageData GetImageData(ImageDetail imagedetail, string surface, MetaDataDetail metadatadetail, string imagefilename)
        {
            _loggerWorker.Trace(TRACENAME + "GetImageData(surface " + surface + ", cardscan " + _scannerIdCardScan.ToString() + ")");

            if (!imagedetail.Enabled)
                return null;

            ImageDataParams imagedataparams = new ImageDataParams();

            ImageSurfaceType imagesurfacetype = (ImageSurfaceType)Enum.Parse(typeof(ImageSurfaceType), surface);
            ImageColorType imagecolortype = (ImageColorType)Enum.Parse(typeof(ImageColorType), imagedetail.Color);

            imagedataparams.Surface = (uint)imagesurfacetype;
            imagedataparams.IsCardScan = _scannerIdCardScan;
            imagedataparams.Color = (uint)imagecolortype;
            imagedataparams.IsCompressed = imagedetail.Compressed;
            imagedataparams.Firmware = SolveVik.GetVersionByName("Rcp", _scannerDetail.Versions);
            imagedataparams.IsIntel = (imagedetail.Endian.Equals(CfgTiffEndianType.Little.ToString()));
            imagedataparams.IsIqa = imagedetail.IqaEnabled;
            imagedataparams.Resolution = (uint)imagedetail.Resolution;
            imagedataparams.ThresholdId = _noisecleanerid;

            imagedataparams.JpegConstraints = new JpegConstraints();
            JpegDetail jpegdetail = (surface.Equals(ImageSurfaceType.Front.ToString())) ?
                imagedetail.JpegConstraintsFront : imagedetail.JpegConstraintsBack;
            if (jpegdetail != null)
            {
                imagedataparams.JpegConstraints.Enabled = jpegdetail.Enabled;
                if (jpegdetail.Enabled)
                {
                    imagedataparams.JpegConstraints.Quality = (uint)jpegdetail.Quality;
                    imagedataparams.JpegConstraints.QualityMax = (uint)jpegdetail.QualityMax;
                    imagedataparams.JpegConstraints.QualityMin = (uint)jpegdetail.QualityMin;
                    imagedataparams.JpegConstraints.SizeMax = (uint)jpegdetail.SizeMax;
                    imagedataparams.JpegConstraints.SizeMin = (uint)jpegdetail.SizeMin;
                }
            }
            else
            {
                imagedataparams.JpegConstraints.Enabled = false;
            }

            imagedataparams.Irn = metadatadetail.Irn;
            imagedataparams.KeyedAmount = metadatadetail.Amount;
            imagedataparams.Merchant = metadatadetail.Merchant;
            imagedataparams.MicrLine = metadatadetail.Micrline;
            imagedataparams.OwnerCode = metadatadetail.Ownercode;

            imagedataparams.VirtualEndorsement = new VirtualEndorsement();
            imagedataparams.VirtualEndorsement.Enabled = false;
            // Blank endorsement data switches the virtual endorsement off, and that change is
            // written back into the caller's metadata.
            if (metadatadetail.VirtualEndorsement != null)
            {
                if (String.IsNullOrWhiteSpace(metadatadetail.VirtualEndorsement.Base64Data))
                    metadatadetail.VirtualEndorsement.Enabled = false;

                if (metadatadetail.VirtualEndorsement.Enabled)
                {
                    imagedataparams.VirtualEndorsement.Enabled = true;
                    imagedataparams.VirtualEndorsement.Orientation = metadatadetail.VirtualEndorsement.Orientation;
                    EndorsementEdgeType edgetype = (EndorsementEdgeType)Enum.Parse(typeof(EndorsementEdgeType), metadatadetail.VirtualEndorsement.ReferenceEdge);
                    imagedataparams.VirtualEndorsement.ReferenceEdge = (int)edgetype;
                    EndorsementType endorsementtype = (EndorsementType)Enum.Parse(typeof(EndorsementType), metadatadetail.VirtualEndorsement.Type);
                    imagedataparams.VirtualEndorsement.Type = (int)endorsementtype;
                    imagedataparams.VirtualEndorsement.XLength = metadatadetail.VirtualEndorsement.XLength;
                    imagedataparams.VirtualEndorsement.XOffset = metadatadetail.VirtualEndorsement.XOffset;
                    imagedataparams.VirtualEndorsement.YLength = metadatadetail.VirtualEndorsement.YLength;
                    imagedataparams.VirtualEndorsement.YOffset = metadatadetail.VirtualEndorsement.YOffset;
                    imagedataparams.VirtualEndorsement.Base64Data = metadatadetail.VirtualEndorsement.Base64Data;
                }
            }

            imagedataparams.ScannerSerialNumber = _deviceCaps[DevCapType.SerialNumber].Detail;
            imagedataparams.OcrResults = _ocrZoneResults;

            ScannerModelType scannermodeltype = (ScannerModelType)Enum.Parse(typeof(ScannerModelType), _deviceCaps[DevCapType.Model].Detail);

            ECX_IMAGEDATA imagedata;
            bool iqaerrors = false;
            if (!_scannerApi.GetImage((int)scannermodeltype, imagedataparams, out imagedata, ref iqaerrors))
            {
                if (imagedetail.BeepOnError)
                {
                    _scannerApi.SignalScanningError();
                }

                return null;
            }

            // IQA errors beep when asked, and the !iqaerrors argument below stops NewImageData
            // from returning the image.
            if (iqaerrors)
            {
                if (imagedetail.BeepOnError)
                {
                    _scannerApi.SignalScanningError();
                }
            }

            return NewImageData(imagedetail, imagedata, imagefilename, surface, !iqaerrors);
        }

        /// <summary>
        /// Copies the unmanaged image into bytes, converting to BMP when asked, then routes it. The
        /// reference surface, or any QCX image above 300, goes to the mapping named from the
        /// surface, and Filename carries that name. Otherwise the bytes go inline as base64 or to
        /// the given file. Size, dimensions, JPEG and IQA results are filled even when no image is
        /// returned.
        /// </summary>
        private ImageData NewImageData(ImageDetail imagedetail, ECX_IMAGEDATA ecximagedata, string imagefilename, string surface, bool returnimage)
        {
            ImageData image = new ImageData();
            image.Base64Data = string.Empty;
            image.Filename = string.Empty;

            if (returnimage)
            {
                if (ecximagedata.ImageSize != 0)
                {
                    byte[] bytes = new byte[ecximagedata.ImageSize];
                    Marshal.Copy(ecximagedata.Image, bytes, 0, (int)ecximagedata.ImageSize);

                    if (imagedetail.Format.Equals(ImageFormatType.Bmp.ToString()))
                    {
                        using (Bitmap ecximage = TiffByteArrayToBmp(bytes))
                            bytes = BmpToByteArray(ecximage);
                    }

                    if ((_deviceCaps[DevCapType.Model].Detail.Equals("QCX") && imagedetail.Resolution > 300)
                                  || (surface.Equals(ImageSurfaceType.Reference.ToString())))
                     
                    {
                        image.Filename = "DralaBex_" + surface + "Image";
                        WriteToMemoryMapFile(image.Filename, bytes);
                    }
                    else
                    {
                        if (String.IsNullOrEmpty(imagefilename))
                        {
                            image.Base64Data = Convert.ToBase64String(bytes);
                            _loggerWorker.Trace(TRACENAME + "NewImageData - Size " + ecximagedata.ImageSize);
                        }
                        else
                        {
                            image.Filename = imagefilename;
                            System.IO.File.WriteAllBytes(imagefilename, bytes);
                            _loggerWorker.Trace(TRACENAME + "NewImageData - Size " + ecximagedata.ImageSize + " at location " + imagefilename);
                        }
                        
                    }
                }
            }

            image.Size = (int)ecximagedata.ImageSize;
            image.Height = (int)ecximagedata.ImageHeight;
            image.Width = (int)ecximagedata.ImageWidth;
            image.JpegQuality = (int)ecximagedata.Jpeg.JpegQuality;
            image.JpegConstraint = GetJpegConstraint(ecximagedata.Jpeg.JpegConstraintEnabled, ecximagedata.Jpeg.JpegConstraintResult, imagedetail.BeepOnError);
            image.BilevelIqa = GetBilevelIqa(imagedetail.IqaEnabled, (int)ecximagedata.IqaResults, imagedetail.BeepOnError);

            return image;

        }

        /// <summary>
        /// Loads the TIFF bytes into a bitmap; for indexed images the palette is rewritten below.
        /// </summary>
        private Bitmap TiffByteArrayToBmp(byte[] tiff)
        {
            _loggerWorker.Trace(TRACENAME + "TiffByteArrayToBmp");

            Bitmap bmp = null;

            // The stream is left open: a bitmap reads from its stream for as long as it lives.
            System.IO.MemoryStream mem = new System.IO.MemoryStream(tiff);
            bmp = new Bitmap(mem);

            // For an indexed image with at least two palette entries, entry 0 becomes black and
            // entry 1 white. Palette returns a copy, so it must be assigned back for the change to
            // take effect.
            ColorPalette pal = bmp.Palette;
            if (pal.Entries.Length > 1)
            {
                pal.Entries[0] = Color.Black;
                pal.Entries[1] = Color.White;
                bmp.Palette = pal;
            }

            return bmp;
        }

        /// <summary>
        /// Saves the bitmap in BMP format into memory and returns the bytes.
        /// </summary>
        private byte[] BmpToByteArray(Bitmap bmp)
        {
            _loggerWorker.Trace(TRACENAME + "BmpToByteArray");

            byte[] bytes = new byte[0];

            using (System.IO.MemoryStream mem = new System.IO.MemoryStream())
            {
                bmp.Save(mem, ImageFormat.Bmp);
                // MemoryStream.ToArray still works after Close, so the bytes are read after
                // closing.
                mem.Close();
                bytes = mem.ToArray();
            }

            return bytes;
        }

        /// <summary>
        /// Looks up the mapping by name; an unknown name or missing mapping is only logged. The
        /// bytes are written from the start with no length prefix, so readers take the length from
        /// ImageData.Size, and bytes past the new image keep older content.
        /// </summary>
        private void WriteToMemoryMapFile(string memorymapname, byte[] image)
        {
            MemoryMappedFile mmf = null;

            switch (memorymapname)
            {
                case "DralaBex_FrontImage":
                    mmf = _frontImageMMF;
                    break;
                case "DralaBex_BackImage":
                    mmf = _backImageMMF;
                    break;
                case "DralaBex_ReferenceImage":
                    mmf = _referenceImageMMF;
                    break;
            }

            if (mmf == null)
            {
                _loggerWorker.LogWarning(TRACENAME + "WriteToMemoryMapFile - " + memorymapname + " Does not exist.");
                return;
            }

            using (MemoryMappedViewStream stream = mmf.CreateViewStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(image);

                _loggerWorker.Trace(TRACENAME + "WriteToMemoryMapFile - " + memorymapname + " Size " + image.Length);
            }
        }



        /// <summary>
        /// 1 means too big, -1 too small, and other non-zero values Unknown; failures beep when
        /// asked.
        /// </summary>
        private string GetJpegConstraint(bool enabled, int result, bool beep)
        {
            if (!enabled)
            {
                return "Disabled";
            }

            if (result == 0)
            {
                return "Passed";
            }

            if (beep)
            {
                _scannerApi.SignalScanningError();
            }

            return ( (result == 1) ? "TooBig" : ((result == -1) ? "TooSmall" : 
                "Unknown"));
        }

        /// <summary>
        /// 1 means too dark, 2 too light, and other non-zero values Unknown; failures beep when
        /// asked.
        /// </summary>
        private string GetBilevelIqa(bool enabled, int result, bool beep)
        {
            if (!enabled)
                return "Disabled";

            if (result == 0)
            {
                return "Passed";
            }

            if (beep)
            {
                _scannerApi.SignalScanningError();
            }

            return ((result == 1) ? "TooDark" :
                          ((result == 2) ? "TooLight" : "Unknown"));
        }

        /// <summary>
        /// Recognises one zone and stores the results in slot index (0 to 9) so later image
        /// requests carry them. The zone is marked for saving only when it is enabled and
        /// SaveToTiff is set. Returns null when ScannerApi finds nothing.
        /// </summary>
        private OcrZoneData GetOcrZoneData(ZoneDetail zonedetail, int index)
        {
            _loggerWorker.Trace(TRACENAME + "GetOcrZoneData");

            OmniFontType omnifonttype = (OmniFontType)Enum.Parse(typeof(OmniFontType), zonedetail.Font);
            ScannerModelType scannermodeltype = (ScannerModelType)Enum.Parse(typeof(ScannerModelType), _deviceCaps[DevCapType.Model].Detail);

            ECX_OCR_ZONE ocrdata;
            if (!_scannerApi.GetOcr((int)scannermodeltype, (int)omnifonttype, zonedetail, out ocrdata))
            {
                return null;
            }

            _ocrZoneResults[index].Confidence = new byte[ocrdata.ConfidenceResults.Length];
            ocrdata.ConfidenceResults.CopyTo(_ocrZoneResults[index].Confidence, 0);
            _ocrZoneResults[index].OptionsResults = ocrdata.OptionsResults;
            _ocrZoneResults[index].ResultsLength = ocrdata.ResultLength;
            _ocrZoneResults[index].Data = ocrdata.RecognitionResult;
            _ocrZoneResults[index].OmniFont = (int)omnifonttype;
            _ocrZoneResults[index].Id = zonedetail.Id;
            _ocrZoneResults[index].Enabled = (zonedetail.Enabled && zonedetail.SaveToTiff);

            OcrZoneData ocr = new OcrZoneData();
            ocr.OcrLine = ocrdata.RecognitionResult;
            ocr.Confidence = CalculateOcrConfidence(_ocrZoneResults[index].Confidence, _ocrZoneResults[index].ResultsLength);
            ocr.ZoneId = ocrdata.ZoneId;

            return ocr;
        }

        /// <summary>
        /// Multiplies the per-character percentages with integer division after each step, skipping
        /// zeros: [90, 80, 0] with count 3 gives 100, then 90, then 72. A count of 0 gives 0.
        /// </summary>
        private int CalculateOcrConfidence(byte[] confidences, uint count)
        {
            int result = 100;
            if (count == 0)
            {
                result = 0;
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    if (confidences[i] > 0)
                    {
                        result *= confidences[i];
                        result /= 100;
                    }
                }
            }

            return result;
        }
        #endregion

        #region Swipe Card
        /// <summary>
        /// Enables the card reader so the next swipe is captured.
        /// </summary>
        private void BeginMsrSwipe()
        {
            _loggerWorker.Trace(TRACENAME + "BeginMsrSwipe");

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_MSR_ENABLE, null, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_MSR_ENABLE.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }
        }

        /// <summary>
        /// Waits in tenths of a second, parses the reply, then checks for errors; a timeout throws
        /// even with a zero interval.
        /// </summary>
        private void WaitForMsrComplete(int waitinterval)
        {
            _loggerWorker.Trace(TRACENAME + "WaitForMsrComplete [waitinterval: " + waitinterval.ToString() + " ms]");

            byte[] config = new byte[1];
            config[0] = (byte)(waitinterval/100);
            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_MSR_WAIT, config, ref reply, 256);

            ParseMsrWaitResponse(reply);

            ThrowMsrErrorDetails(response);
        }

        /// <summary>
        /// Byte 0 holds the status, with the state in the high nibble; bytes 1 to 4 hold the swipe
        /// count, and card data starts at byte 5. Any state other than DATAAVAILABLE sets the
        /// data-loss flag and clears the data. A poll with no card pending therefore reports data
        /// loss until the next setup clears it.
        /// </summary>
        private void ParseMsrWaitResponse(byte[] reply)
        {
            if (reply == null)
                return;

            _scannerMsrStatus = reply[0];
            ushort tempscanstatus = (ushort)((reply[0]) & (0xF0));
            _scannerMsrState = (MsrStateType)(tempscanstatus >> 4);
            _scannerMsrCardSwipeCount = BitConverter.ToInt32(reply, 1);
            _loggerWorker.Trace(TRACENAME + "ParseMsrWaitResponse [_scannerMsrState: " + _scannerMsrState.ToString() + "]");



            if (_scannerMsrState == MsrStateType.DATAAVAILABLE)
            {
                _scannerMsrReply = new byte[reply.Length - 5];
                Buffer.BlockCopy(reply, 5, _scannerMsrReply, 0, _scannerMsrReply.Length);
                _detectedDataLoss = false;
            }
            else
            {
                _detectedDataLoss = true;
                _scannerMsrReply = null;
            }
        }

        private void ThrowMsrErrorDetails(RdmposReplyType rdmposreply)
        {
            if (rdmposreply != RdmposReplyType.RDMPOS_OK)
            {
                if (rdmposreply == RdmposReplyType.RDMCMD_REPLY_TIMEOUT)
                {
                    throw new ScannerException("[Timeout]", "Try again");
                }

                throw new ScannerException(RdmposCmdType.RDMCMD_MSR_WAIT.ToString() + ": " + rdmposreply.ToString(), "Check scanner power and connection");
            }
        }

        /// <summary>
        /// Skipped when the device has no reader; otherwise resets it and polls, ignoring poll
        /// errors.
        /// </summary>
        private void RecoverMsr()
        {
            if (!_deviceCaps[DevCapType.Msr].Available)
                return;

            _loggerWorker.Trace(TRACENAME + "RecoverMsr");

            ResetMsr();
            try { WaitForMsrComplete(0); }
            catch { }
        }

        private void ResetMsr()
        {
            _loggerWorker.Trace(TRACENAME + "ResetMsr");

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_MSR_RESET, null, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_MSR_RESET.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }
        }

        /// <summary>
        /// Skips leading 0xFF bytes and splits the card data into records ended by carriage
        /// returns. Each record must contain "TRK#" followed by a track digit:
        /// "TRK#2;1234=ABCDEFG?" gives track 2 the text ";1234=ABCDEFG?". A malformed record stops
        /// parsing and returns the tracks found so far.
        /// </summary>
        private MsrData GetMsrData(MsrDetail msrdetail)
        {
            _loggerWorker.Trace(TRACENAME + "GetMsrData " + msrdetail.Decode.ToString());

            bool creditcarddecode = (msrdetail.Decode.Equals(MsrDecodeType.CreditCard.ToString()));
            MsrData msrdata = new MsrData();

            msrdata.SwipeTime = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            msrdata.Track1 = new MsrTrack1();
            msrdata.Track2 = new MsrTrack2();
            msrdata.Track3 = new MsrTrack3();

            if (_scannerMsrReply == null)
            {
                _loggerWorker.LogWarning(TRACENAME + "GetMsrData Msr data failed (null)");
                return msrdata;
            }

            if (_scannerMsrReply.Length == 0)
            {
                _loggerWorker.LogWarning(TRACENAME + "GetMsrData Msr data failed (0 length)");
                return msrdata;
            }

            int tempindex = 0;
            // A payload made only of 0xFF bytes has no records.
            while (_scannerMsrReply[tempindex] == 0xFF) 
            {
                tempindex++;
                if (tempindex >= _scannerMsrReply.Length)
                {
                    _loggerWorker.LogWarning(TRACENAME + "GetMsrData Msr data failed (missing sentinals)");
                    return msrdata;
                }
            }

            int track = 0;
            int start = tempindex;
            int stop = start;

            _loggerWorker.Trace(TRACENAME + "GetMsrData - starting at index " + tempindex.ToString());

            for (int x = tempindex; x < _scannerMsrReply.Length; x++)
            {
                if (_scannerMsrReply[x] == 0x0D)
                {
                    // Records of one byte or less, such as a repeated CR, are skipped.
                    int length = stop - start + 1;
                    if (length <= 1)  //CR
                        continue;

                    string result = _decoding.GetString(_scannerMsrReply, start, length);
                    start = stop + 1;

                    int indextrk = result.IndexOf("TRK#");
                    if (indextrk < 0)
                    {
                        _loggerWorker.LogWarning(TRACENAME + "GetMsrData Msr data failed (missing expected 'TRK#')");
                        return msrdata;
                    }

                    if( !int.TryParse(result.Substring(indextrk + 4, 1), out track))
                    {
                        _loggerWorker.LogWarning(TRACENAME + "GetMsrData Msr data failed (invalid TRK# format)");
                        return msrdata;
                    }
                    result = result.Substring(indextrk + 5);

                    switch (track)
                    {
                        case 1:
                            // The stored text has %, ? and ; replaced with spaces; the decoders
                            // get the unmodified text.
                            msrdata.Track1.Data = result.Replace("%", " ").Replace("?", " ").Replace(";", " ");
                            
                            if (creditcarddecode)
                            {
                                MsrTrackResults msrdata1 = MsrParseCreditCardTrack1Data(result);

                                msrdata.Track1.AdditionalData = msrdata1.AdditionalData;
                                msrdata.Track1.DiscretionaryData = msrdata1.DiscretionaryData;
                                msrdata.Track1.ExpirationDate = msrdata1.ExpirationDate;
                                msrdata.Track1.FirstName = msrdata1.FirstName;
                                msrdata.Track1.MiddleInitial = msrdata1.MiddleInitial;
                                msrdata.Track1.Name = msrdata1.Name;
                                msrdata.Track1.PrimaryAccountNumber = msrdata1.PrimaryAccountNumber;
                                msrdata.Track1.ServiceCode = msrdata1.ServiceCode;
                                msrdata.Track1.Surname = msrdata1.Surname;
                            }

                            break;
                        case 2:
                            msrdata.Track2.Data = result.Replace("%", " ").Replace("?", " ").Replace(";", " ");
                            if (creditcarddecode)
                            {
                                MsrTrackResults msrdata2 = MsrParseCreditCardTrack2Data(result);
                                msrdata.Track2.AdditionalData = msrdata2.AdditionalData;
                                msrdata.Track2.DiscretionaryData = msrdata2.DiscretionaryData;
                                msrdata.Track2.ExpirationDate = msrdata2.ExpirationDate;
                                msrdata.Track2.PrimaryAccountNumber = msrdata2.PrimaryAccountNumber;
                                msrdata.Track2.ServiceCode = msrdata2.ServiceCode;
                            }

                            break;
                        case 3:
                            msrdata.Track3.Data = result.Replace("%", " ").Replace("?", " ").Replace(";", " ");
                            if (creditcarddecode)
                            {
                                MsrTrackResults msrdata3 = MsrParseCreditCardTrack3Data(result);
                                msrdata.Track3.AdditionalData = msrdata3.AdditionalData;
                                msrdata.Track3.PrimaryAccountNumber = msrdata3.PrimaryAccountNumber;
                            }

                            break;
                    }
                }
                else
                {
                    stop = x;
                }
            }

            return msrdata;
        }

        /// <summary>
        /// Expects %account^name^rest. The account lies between % and the first ^ and the name
        /// between the two ^. The rest gives ExpirationDate (4 characters), ServiceCode (3) and
        /// DiscretionaryData (the remainder). "%B1234^N^ABCDEFGH?" gives account "B1234", expiry
        /// "ABCD" and service "EFG". An exception keeps the fields set so far.
        /// </summary>
        private MsrTrackResults MsrParseCreditCardTrack1Data(string trackdata)
        {
            _loggerWorker.Trace(TRACENAME + "MsrParseCreditCardTrack1Data " + trackdata.Length.ToString() + " characters");

            MsrTrackResults msr = new MsrTrackResults();
            msr.Data = trackdata;
            
            try
            {
                int posA = trackdata.IndexOf(@"%");  //character code 25
                int posB = trackdata.IndexOf(@"^");  //character code 5E
                int posC = 0;
                if (posA == -1) return msr;
                if (posB == -1) return msr;
                posC = trackdata.IndexOf(@"^", posB + 1);
                if (posC == -1) return msr;

                msr.PrimaryAccountNumber = trackdata.Substring(posA + 1, (posB - posA - 1));
                msr.Name = trackdata.Substring(posB + 1, (posC - posB - 1));
                // A '/' in the name splits the surname from the first name, and a space after that
                // gives a two-character middle initial.
                int indexslash = trackdata.IndexOf(@"/");
                if (indexslash > -1)
                {
                    msr.Surname = trackdata.Substring(posB + 1, (indexslash - posB - 1));
                    int indexspace = trackdata.IndexOf(@" ");
                    if (indexspace > -1)
                    {
                        msr.FirstName = trackdata.Substring(indexslash + 1, (indexspace - indexslash - 1));
                        msr.MiddleInitial = trackdata.Substring(indexspace + 1, 2);
                    }
                }
                msr.AdditionalData = trackdata.Substring(posC + 1).Replace(@"%", " ").Replace(@"?", " ").Replace(";", " ");
                msr.ExpirationDate = msr.AdditionalData.Substring(0, 4);
                msr.ServiceCode = msr.AdditionalData.Substring(4, 3);
                msr.DiscretionaryData = msr.AdditionalData.Substring(7).Replace(@"%", " ").Replace(@"?", " ").Replace(";", " ");
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "MsrParseCreditCardTrack1Data [Exception: " + ex.Message + "]");
            }

            return msr;
        }

        /// <summary>
        /// Expects ;account=rest, split into expiry, service and discretionary data as on track 1:
        /// ";1234=ABCDEFGH?" gives account "1234", expiry "ABCD" and service "EFG".
        /// </summary>
        private MsrTrackResults MsrParseCreditCardTrack2Data(string trackdata)
        {
            _loggerWorker.Trace(TRACENAME + "MsrParseCreditCardTrack2Data " + trackdata.Length.ToString() + " characters");

            MsrTrackResults msr = new MsrTrackResults();
            msr.Data = trackdata;

            try
            {
                int posA = trackdata.IndexOf(@";");  //character code 3B
                int posB = trackdata.IndexOf(@"=");  //character code 3D
                if (posA == -1) return msr;
                if (posB == -1) return msr;

                msr.PrimaryAccountNumber = trackdata.Substring(posA + 1, (posB - posA - 1));
                msr.AdditionalData = trackdata.Substring(posB + 1).Replace(@"%", " ").Replace(@"?", " ").Replace(";", " ");
                msr.ExpirationDate = msr.AdditionalData.Substring(0, 4);
                msr.ServiceCode = msr.AdditionalData.Substring(4, 3);
                msr.DiscretionaryData = msr.AdditionalData.Substring(7).Replace(@"%", " ").Replace(@"?", " ").Replace(";", " ");
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "MsrParseCreditCardTrack2Data [Exception: " + ex.Message + "]");
            }

            return msr;
        }

        /// <summary>
        /// The account starts after the later of ; and % and ends at the later of % and ^; the rest
        /// is additional data. ";123^45" gives account "123" and additional data "45".
        /// </summary>
        private MsrTrackResults MsrParseCreditCardTrack3Data(string trackdata)
        {
            _loggerWorker.Trace(TRACENAME + "MsrParseCreditCardTrack3Data " + trackdata.Length.ToString() + " characters");

            MsrTrackResults msr = new MsrTrackResults();
            msr.Data = trackdata;

            try
            {
                int posA = trackdata.IndexOf(@";");  //character code 3B
                int posB = trackdata.IndexOf(@"=");  //character code 3D
                int posC = trackdata.IndexOf(@"%");  //character code 25
                int posD = trackdata.IndexOf(@"^");  //character code 5E
                int posStart = Math.Max(posA, posC);
                int posStop = Math.Max(posC, posD);

                if (posStart == -1) return msr;
                if (posStop == -1) return msr;

                msr.PrimaryAccountNumber = trackdata.Substring(posStart + 1, (posStop - posStart - 1));
                msr.AdditionalData = trackdata.Substring(posStop + 1).Replace(@"%", " ").Replace(@"?", " ").Replace(";", " ");
            }
            catch (Exception ex)
            {
                _loggerWorker.Trace(TRACENAME + "MsrParseCreditCardTrack3Data [Exception: " + ex.Message + "]");
            }

            return msr;
        }

        #endregion

        #region Print
        /// <summary>
        /// Sends the decoded print data and checks the immediate reply the same way as a print
        /// wait.
        /// </summary>
        private void BeginPrint(string base64data)
        {
            _loggerWorker.Trace(TRACENAME + "BeginPrint");

            base64data = base64data.Replace(" ", "+");

            byte[] printdata = Convert.FromBase64String(base64data.Replace(" ", "+"));
            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_PRINTER_WRITE, printdata, ref reply, 256);

            ParsePrintWaitResponse(reply);

            ThrowPrintErrorDetails(response);
        }

        /// <summary>
        /// Waits in tenths of a second; a timeout throws even with a zero interval.
        /// </summary>
        private void WaitForPrintComplete(int waitinterval)
        {
            _loggerWorker.Trace(TRACENAME + "WaitForPrintComplete [waitinterval: " + waitinterval.ToString() + " ms]");

            byte[] config = new byte[1];
            config[0] = (byte)(waitinterval/100);
            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_PRINTER_WAIT, config, ref reply, 256);

            ParsePrintWaitResponse(reply);

            ThrowPrintErrorDetails(response);
        }

        /// <summary>
        /// Byte 1 is the printer state, and byte 0 selects the status layout: format 1 reads flags
        /// from byte 3, format 2 from byte 2. The error is reset to NoError first and the first
        /// matching flag wins. Other formats report no error.
        /// </summary>
        private void ParsePrintWaitResponse(byte[] reply)
        {
            if (reply == null)
                return;

            _scannerPrinterState = (PrintStateType)reply[1];
            _loggerWorker.Trace(TRACENAME + "ParsePrintWaitResponse [_scannerPrinterState: " + _scannerPrinterState.ToString() + "]");

            _scannerPrintErrorCode = PrintErrorCodeType.NoError;

            // In format 1, bit 0x01 means out of paper and is checked before the head flags.
            switch (reply[0])
            {
                case 0x01:  // General Response
                {
                    byte statusone = reply[3];
                    if ((statusone & 0x01) > 0)
                    {
                        _scannerPrintErrorCode = PrintErrorCodeType.PrinterOutOfPaper;
                    }
                    else if ((statusone & 0x0A) > 0)
                    {
                        _scannerPrintErrorCode = PrintErrorCodeType.PrinterHeadError;
                    }
                    else if ((statusone & 0x03) > 0)
                    {
                        _scannerPrintErrorCode = PrintErrorCodeType.PrinterVoltageError;
                    }
                    break;
                }
                // In format 2, a clear 0x80 bit means the printer link is lost, checked before the
                // paper and head flags.
                case 0x02:  // iTITAN Response
                {
                    byte statustwo = reply[2];
                    if ((statustwo & 0x80) == 0)
                    {
                        _scannerPrintErrorCode = PrintErrorCodeType.PrinterCommLost;
                    }
                    else if ((statustwo & 0x20) > 0)
                    {
                        _scannerPrintErrorCode = PrintErrorCodeType.PrinterOutOfPaper;
                    }
                    else if ((statustwo & 0x08) > 0)
                    {
                        _scannerPrintErrorCode = PrintErrorCodeType.PrinterHeadError;
                    }
                    else if ((statustwo & 0x08) > 0)
                    {
                        _scannerPrintErrorCode = PrintErrorCodeType.PrinterVoltageError;
                    }
                    else if ((statustwo & 0x08) > 0)
                    {
                        _scannerPrintErrorCode = PrintErrorCodeType.PrinterPlatenOpen;
                    }
                    else if ((statustwo & 0x08) > 0)
                    {
                        _scannerPrintErrorCode = PrintErrorCodeType.PrinterUnrecoverableError;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Reply failures throw first, timeouts included; otherwise a parsed printer error throws
        /// with its name.
        /// </summary>
        private void ThrowPrintErrorDetails(RdmposReplyType rdmposreply)
        {
            if (rdmposreply != RdmposReplyType.RDMPOS_OK)
            {
                if (rdmposreply == RdmposReplyType.RDMCMD_REPLY_TIMEOUT)
                {
                    throw new ScannerException("[Timeout]", "Try again");
                }

                throw new ScannerException(RdmposCmdType.RDMCMD_PRINTER_WAIT.ToString() + ": " + rdmposreply.ToString(), "Check printer");
            }

            if (_scannerPrintErrorCode != PrintErrorCodeType.NoError)
            {
                throw new ScannerException(_scannerPrintErrorCode.ToString(), "Check input data");
            }
        }

        /// <summary>
        /// Skipped without a printer; otherwise resets it and polls, ignoring poll errors.
        /// </summary>
        private void RecoverPrint()
        {
            if (!_deviceCaps[DevCapType.Printer].Available)
                return;

            _loggerWorker.Trace(TRACENAME + "RecoverPrint");

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_PRINTER_RESET, null, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_PRINTER_RESET.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }

            try
            {
                WaitForPrintComplete(0);
            }
            catch
            {
            }
        }
        #endregion

        #region Signal Button
        /// <summary>
        /// Clears the button state on the device before a press is waited for.
        /// </summary>
        private void BeginSignalButtonPress()
        {
            _loggerWorker.Trace(TRACENAME + "BeginSignalButtonPress");

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_BUTTON_RESET, null, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_BUTTON_RESET.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }
        }

        /// <summary>
        /// The state is the high nibble of reply byte 0. The pressed flag is true only when the
        /// whole byte is 0x20, state SET with a clear low nibble, so 0x21 is SET but not pressed. A
        /// timeout throws even with a zero interval.
        /// </summary>
        private void WaitForSignalButtonComplete(int waitinterval)
        {
            _loggerWorker.Trace(TRACENAME + "WaitForSignalButtonComplete [waitinterval: " + waitinterval.ToString() + " ms]");

            byte[] config = new byte[1];
            config[0] = (byte)(waitinterval/100);
            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_BUTTON_WAIT, config, ref reply, 256);

            if (response != RdmposReplyType.RDMPOS_OK)
            {
                if (response == RdmposReplyType.RDMCMD_REPLY_TIMEOUT)
                {
                    throw new ScannerException("[Timeout]", "Try again");
                }

                throw new ScannerException(RdmposCmdType.RDMCMD_BUTTON_WAIT.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }

            if (reply != null)
            {
                _scannerButtonState = (ButtonState)(reply[0] >> 4);
                _detectedSignalButton = (reply[0] == 0x20);
            }
        }

        /// <summary>
        /// Skipped without a button; otherwise resets it and polls, ignoring poll errors, then
        /// throws when the pressed flag is still set, so the caller treats the operation as
        /// cancelled.
        /// </summary>
        private void RecoverSignalButton()
        {
            if (!_deviceCaps[DevCapType.SignalButton].Available)
                return;

            _loggerWorker.Trace(TRACENAME + "RecoverSignalButton");

            byte[] reply = null;

            RdmposReplyType response = ExecuteScannerCommand(RdmposCmdType.RDMCMD_BUTTON_RESET, null, ref reply, 0);
            if (response != RdmposReplyType.RDMPOS_OK)
            {
                throw new ScannerException(RdmposCmdType.RDMCMD_BUTTON_RESET.ToString() + ": " + response.ToString(), "Check scanner power and connection");
            }

            try
            {
                WaitForSignalButtonComplete(0);
            }
            catch
            {
            }

            if (_detectedSignalButton)
            {
                throw new ScannerException("ButtonState: " + _scannerButtonState.ToString(), "Operation cancelled");
            }
        }

        #endregion
    }
}
