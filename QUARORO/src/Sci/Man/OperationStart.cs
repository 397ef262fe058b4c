/*
 * Holds the settings for starting a scan operation and checks requested settings against what the
 * attached scanner reports it can do. Initialize builds a baseline detail from fixed defaults and
 * the device configuration, then makes the current detail from it. Update resets the current
 * detail from that baseline and merges the sections of an incoming serialized detail. The
 * per-section methods turn off or lower unsupported options, and each change goes into the
 * caller's exception list, nearly always with a log warning as well. The ScannerDetail stored by
 * Initialize supplies capabilities and also receives merchant and owner code, and a user sequence
 * counter kept outside the detail steps forward or back between Update calls. Call Initialize
 * first, because the other methods and the IsGather properties dereference the current detail and
 * the stored ScannerDetail.
 */
using QUARORO.Sci.Log;
using QUARORO.Sci.Xml;
using QUARORO.Scanner;
using System;
using System.Collections.Generic;
using System.IO;

namespace QUARORO.Sci.Man
{
    [Serializable]
    public class OperationStart
    {
        /// <summary>
        /// Prefix added to every trace and warning message this class writes, so its log lines can
        /// be picked out.
        /// </summary>
        private const string TRACENAME = "WORKER - OperationStart - ";
        /// <summary>
        /// Logger from the caller, set once by the constructor and used by Initialize, Update, the
        /// section methods and the sequence methods.
        /// </summary>
        private LogWriter _loggerWorker = null;
        /// <summary>
        /// The detail the operation actually runs with. Initialize rebuilds it from the baseline,
        /// and so does each Update before adjusting it section by section. Details and the IsGather
        /// properties read it.
        /// </summary>
        private StartOperationDetail _currentStartOperationDetail = null;
        /// <summary>
        /// Defaults from Initialize, or from the public setter, that each Update starts over from,
        /// so section settings sent in one Update do not carry into the next.
        /// </summary>
        private StartOperationDetail _baselineStartOperationDetail = null;
        /// <summary>
        /// Scanner capabilities and metadata stored by Initialize. The Update methods read its Cap
        /// entries to decide what to turn off. UpdateImage writes MetaMerchant and MetaOwnerCode
        /// into it, and UpdateAuxImage then reads them back.
        /// </summary>
        private ScannerDetail _scannerDetail = null;

        /// <summary>
        /// Current user sequence value, or -1 before the first step. It lives outside the detail,
        /// so Update does not reset it; only an incoming UserSequence with Enabled and Reset both
        /// true puts it back to -1.
        /// </summary>
        private int _userSequence = -1;
        /// <summary>
        /// Keeps the logger for the life of the instance; nothing else is set up until Initialize.
        /// </summary>
        public OperationStart(ref LogWriter loggercontrol)
        {
            this._loggerWorker = loggercontrol;
        }

        /// <summary>
        /// Returns the current detail, which is null until Initialize or Update sets it. Callers
        /// get the object itself, so any change they make shows up in the IsGather properties until
        /// the next Update replaces it.
        /// </summary>
        public StartOperationDetail Details { get { return this._currentStartOperationDetail; } }
        /// <summary>
        /// Setting this changes only what the next Update starts from; the current detail stays as
        /// it is until then.
        /// </summary>
        public StartOperationDetail BaselineStartOperationDetail { get { return this._baselineStartOperationDetail; } set { this._baselineStartOperationDetail = value; } }

        /// <summary>
        /// Reads the counter moved by NextUserSequence and PreviousUserSequence; -1 means no step
        /// has run since construction or the last Reset.
        /// </summary>
        public int UserSequenceNumber { get { return this._userSequence; } }

        /// <summary>
        /// True only when the current Image Color is exactly "Rgb", compared case-sensitively. A
        /// null current detail, Image or Color throws inside the try and yields false instead.
        /// </summary>
        public bool IsRgb
        {
            get
            {
                try
                {
                    return this._currentStartOperationDetail.Image.Color.Equals("Rgb");
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads Micr without a try. Initialize sets a baseline Micr, and UpdateMicr skips a null
        /// incoming Micr rather than assigning it.
        /// </summary>
        public bool IsGatherMicr { get { return this._currentStartOperationDetail.Micr.Enabled; } }

        /// <summary>
        /// True when the main Image is enabled and Surfaces is "Front" or "Both". Any null along
        /// the path (detail, Image or Surfaces) lands in the catch and gives false.
        /// </summary>
        public bool IsGatherImageFront
        {
            get
            {
                try
                {
                    // With Enabled true and Surfaces "Both", both this and IsGatherImageBack
                    // return true; with "Front", only this one does.
                    return (this._currentStartOperationDetail.Image.Enabled && (this._currentStartOperationDetail.Image.Surfaces.Equals("Front") || this._currentStartOperationDetail.Image.Surfaces.Equals("Both")));
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Back-side counterpart of IsGatherImageFront, testing for "Back" or "Both". UpdateImage
        /// turns "Back" and "Both" into "Front" when the scanner has no duplex imaging, so this is
        /// false after that downgrade.
        /// </summary>
        public bool IsGatherImageBack
        {
            get
            {
                try
                {
                    return (this._currentStartOperationDetail.Image.Enabled && (this._currentStartOperationDetail.Image.Surfaces.Equals("Back") || this._currentStartOperationDetail.Image.Surfaces.Equals("Both")));
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Same test as IsGatherImageFront, but on AuxImage. The baseline keeps AuxImage disabled,
        /// so this is false until an Update enables it.
        /// </summary>
        public bool IsGatherAuxImageFront
        {
            get
            {
                try
                {
                    return (this._currentStartOperationDetail.AuxImage.Enabled && (this._currentStartOperationDetail.AuxImage.Surfaces.Equals("Front") || this._currentStartOperationDetail.AuxImage.Surfaces.Equals("Both")));
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Back-side counterpart for AuxImage, with the same null handling through the catch.
        /// </summary>
        public bool IsGatherAuxImageBack
        {
            get
            {
                try
                {
                    return (this._currentStartOperationDetail.AuxImage.Enabled && (this._currentStartOperationDetail.AuxImage.Surfaces.Equals("Back") || this._currentStartOperationDetail.AuxImage.Surfaces.Equals("Both")));
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Like IsGatherMicr, reads K2iq directly. The baseline sets a K2iq section, and UpdateK2iq
        /// skips a null incoming one.
        /// </summary>
        public bool IsGatherK2iq { get { return this._currentStartOperationDetail.K2iq.Enabled; } }

        /// <summary>
        /// Builds the baseline from fixed defaults plus values from the device configuration, logs
        /// the main choices, and resets the current detail from it. Configuration values are not
        /// checked against the scanner's capabilities here; only sections sent through Update are
        /// validated.
        /// </summary>
        public void Initialize(DeviceConfiguration deviceconfiguration, ref ScannerDetail scannerdetail)
        {
            this._loggerWorker.Trace(TRACENAME + "Initialize");
            // Later Update calls read capabilities from, and write merchant and owner code into,
            // the scanner detail stored here.
            this._scannerDetail = scannerdetail;

            // Each section that Update handles is created here, so the current detail rebuilt from
            // this baseline starts with those sections set. UpdateMsr, UpdatePrint and the
            // Directives updates write into existing current sections without creating them.
            this._baselineStartOperationDetail = new StartOperationDetail();
            this._baselineStartOperationDetail.OperationId = 0;
            this._baselineStartOperationDetail.StartType = "ScanSingleItem";
            // Stored as text and equal to the upper bound UpdateStartTimeout applies. A request
            // with no StartTimeout keeps this value.
            this._baselineStartOperationDetail.StartTimeout = "12000";
            this._baselineStartOperationDetail.ImageDataPath = string.Empty;

            // Directives and its two children are created so that the Directives updates can
            // assign into current.Directives.
            this._baselineStartOperationDetail.Directives = new DirectivesDetail();
            this._baselineStartOperationDetail.Directives.ResponseData = new ResponseDataDetail();
            this._baselineStartOperationDetail.Directives.ResponseData.SendDocDetect = false;
            this._baselineStartOperationDetail.Directives.UserSequence = new UserSequenceDetail();
            // Disabled by default, so the step methods leave the counter alone and
            // BuildUserSequence returns an empty string until an Update enables the sequence.
            // LimitReset is set to 0 here, which gives NextUserSequence a value to read.
            this._baselineStartOperationDetail.Directives.UserSequence.Enabled = false;
            this._baselineStartOperationDetail.Directives.UserSequence.Reset = false;
            this._baselineStartOperationDetail.Directives.UserSequence.Increment = 0;
            this._baselineStartOperationDetail.Directives.UserSequence.Limit = 0;
            this._baselineStartOperationDetail.Directives.UserSequence.Start = 0;
            this._baselineStartOperationDetail.Directives.UserSequence.LimitReset = 0;

            // Micr is enabled by default with the configured font. UpdateMicr checks fonts only in
            // incoming Micr sections, so the configured font is used as given.
            this._baselineStartOperationDetail.Micr = new MicrDetail();
            this._baselineStartOperationDetail.Micr.Enabled = true;
            this._baselineStartOperationDetail.Micr.Font = deviceconfiguration.MicrFont;
            this._baselineStartOperationDetail.Micr.BeepOnError = true;
            this._baselineStartOperationDetail.Micr.StopOnError = false;
            this._baselineStartOperationDetail.Micr.Parse = false;
            this._loggerWorker.Trace(TRACENAME + "    Micr Enabled " + this._baselineStartOperationDetail.Micr.Enabled.ToString() + " Font " + this._baselineStartOperationDetail.Micr.Font);

            this._baselineStartOperationDetail.DoubleFeedDetection = new DoubleFeedDetail();
            // Enabled comes straight from configuration, without checking the scanner's
            // double-feed capability.
            this._baselineStartOperationDetail.DoubleFeedDetection.Enabled = deviceconfiguration.DoubleFeedEnabled;
            this._baselineStartOperationDetail.DoubleFeedDetection.Update = false;
            this._baselineStartOperationDetail.DoubleFeedDetection.StopOnError = false;
            // Sensitivity is the configured level as a percentage of the factory value, truncated
            // toward zero by the int cast. Example: level 30 and factory 60 give 30 / 60 = 0.5,
            // and 0.5 × 100 = 50.
            this._baselineStartOperationDetail.DoubleFeedDetection.Sensitivity = (int)(((float)deviceconfiguration.DoubleFeedLevel / (float)deviceconfiguration.DoubleFeedFactory) * 100.0);
            // Sensitivity is logged as eight hexadecimal digits, so 50 appears as 00000032 in the
            // trace.
            this._loggerWorker.Trace(TRACENAME + "    DoubleFeedDetection Enabled " + this._baselineStartOperationDetail.DoubleFeedDetection.Enabled.ToString() + " Sensitivity " + this._baselineStartOperationDetail.DoubleFeedDetection.Sensitivity.ToString("X8"));

            // Virtual endorsement starts off with no data. UpdateVirtualEndorsement turns it back
            // off if an incoming section enables it without Base64Data.
            this._baselineStartOperationDetail.VirtualEndorsement = new VirtualEndorsementDetail();
            this._baselineStartOperationDetail.VirtualEndorsement.Enabled = false;
            this._baselineStartOperationDetail.VirtualEndorsement.Base64Data = string.Empty;
            this._baselineStartOperationDetail.VirtualEndorsement.Orientation = 0;
            this._baselineStartOperationDetail.VirtualEndorsement.ReferenceEdge = "Lead";
            this._baselineStartOperationDetail.VirtualEndorsement.Type = "TenPoint";
            this._baselineStartOperationDetail.VirtualEndorsement.XLength = 0;
            this._baselineStartOperationDetail.VirtualEndorsement.XOffset = 0	;
            this._baselineStartOperationDetail.VirtualEndorsement.YLength = 0;
            this._baselineStartOperationDetail.VirtualEndorsement.YOffset = 0;
            this._loggerWorker.Trace(TRACENAME + "    VirtualEndorsement Enabled " + this._baselineStartOperationDetail.VirtualEndorsement.Enabled.ToString());

            // Enabled comes from configuration and Data is empty. Only an incoming enabled section
            // with empty Data is turned off by UpdatePhysicalEndorsement; this baseline is not
            // checked that way.
            this._baselineStartOperationDetail.PhysicalEndorsement = new PhysicalEndorsementDetail();
            this._baselineStartOperationDetail.PhysicalEndorsement.Enabled = deviceconfiguration.EndorseEnabled;
            this._baselineStartOperationDetail.PhysicalEndorsement.Data = string.Empty;
            this._baselineStartOperationDetail.PhysicalEndorsement.Type = "Standard";
            this._baselineStartOperationDetail.PhysicalEndorsement.XOffset = 0;
            // The configured reference edge lasts only while no PhysicalEndorsement section
            // arrives, since UpdatePhysicalEndorsement replaces the whole section.
            this._baselineStartOperationDetail.PhysicalEndorsement.ReferenceEdge = deviceconfiguration.EndorseEdge;
            this._loggerWorker.Trace(TRACENAME + "    PhysicalEndorsement Enabled " + this._baselineStartOperationDetail.PhysicalEndorsement.Enabled.ToString() + " ReferenceEdge " + this._baselineStartOperationDetail.PhysicalEndorsement.ReferenceEdge.ToString());

            // Frank settings come from configuration. RegionLength here is not held to the minimum
            // of 10 that UpdateFrank applies when an incoming section has Update set, and Update
            // is false here.
            this._baselineStartOperationDetail.Frank = new FrankDetail();
            this._baselineStartOperationDetail.Frank.Enabled = deviceconfiguration.FrankEnabled;
            this._baselineStartOperationDetail.Frank.Update = false;
            this._baselineStartOperationDetail.Frank.RegionLength = deviceconfiguration.FrankRegionLength;
            this._baselineStartOperationDetail.Frank.RegionOffset = deviceconfiguration.FrankRegionOffset;
            this._loggerWorker.Trace(TRACENAME + "    Frank Enabled " + this._baselineStartOperationDetail.Frank.Enabled.ToString() + " RegionLength " + this._baselineStartOperationDetail.Frank.RegionLength.ToString() + " RegionOffset " + this._baselineStartOperationDetail.Frank.RegionOffset.ToString());

            // Only Decode is set. UpdateMsr copies just Decode into this object rather than
            // replacing it, so other Msr fields keep their baseline values.
            this._baselineStartOperationDetail.Msr = new MsrDetail();
            this._baselineStartOperationDetail.Msr.Decode = "Standard";

            // Main image defaults are enabled, compressed bilevel TIFF at resolution 200. Endian,
            // Surfaces, Merchant and Ownercode come from configuration.
            this._baselineStartOperationDetail.Image = new ImageDetail();
            this._baselineStartOperationDetail.Image.Enabled = true;
            this._baselineStartOperationDetail.Image.Format = "Tiff";
            this._baselineStartOperationDetail.Image.Color = "Bilevel";
            this._baselineStartOperationDetail.Image.Compressed = true;
            this._baselineStartOperationDetail.Image.IqaEnabled = false;
            this._baselineStartOperationDetail.Image.BeepOnError = true;
            this._baselineStartOperationDetail.Image.StopOnError = false;
            this._baselineStartOperationDetail.Image.Resolution = 200;
            this._baselineStartOperationDetail.Image.Endian = deviceconfiguration.ImageEndian;
            // When no Image section arrives, the configured Surfaces decides what
            // IsGatherImageFront and IsGatherImageBack return. The duplex check in UpdateImage
            // does not apply to this baseline value.
            this._baselineStartOperationDetail.Image.Surfaces = deviceconfiguration.ImageCapture;
            this._baselineStartOperationDetail.Image.Merchant = deviceconfiguration.Merchant;
            this._baselineStartOperationDetail.Image.Ownercode = deviceconfiguration.OwnerCode;
            this._loggerWorker.Trace(TRACENAME + "    Image Enabled " + this._baselineStartOperationDetail.Image.Enabled.ToString() + " Color " + this._baselineStartOperationDetail.Image.Color + " Endian " + this._baselineStartOperationDetail.Image.Endian + " Resolution " + this._baselineStartOperationDetail.Image.Resolution.ToString() + " Compressed " + this._baselineStartOperationDetail.Image.Compressed.ToString() + " Surfaces " + this._baselineStartOperationDetail.Image.Surfaces);

            // AuxImage copies the main image defaults but stays disabled, and it shares the
            // configured Endian, Surfaces, Merchant and Ownercode.
            this._baselineStartOperationDetail.AuxImage = new ImageDetail();
            this._baselineStartOperationDetail.AuxImage.Enabled = false;
            this._baselineStartOperationDetail.AuxImage.Format = "Tiff";
            this._baselineStartOperationDetail.AuxImage.Color = "Bilevel";
            this._baselineStartOperationDetail.AuxImage.Compressed = true;
            this._baselineStartOperationDetail.AuxImage.IqaEnabled = false;
            this._baselineStartOperationDetail.AuxImage.BeepOnError = true;
            this._baselineStartOperationDetail.AuxImage.StopOnError = false;
            this._baselineStartOperationDetail.AuxImage.Resolution = 200;
            this._baselineStartOperationDetail.AuxImage.Endian = deviceconfiguration.ImageEndian;
            this._baselineStartOperationDetail.AuxImage.Surfaces = deviceconfiguration.ImageCapture;
            this._baselineStartOperationDetail.AuxImage.Merchant = deviceconfiguration.Merchant;
            this._baselineStartOperationDetail.AuxImage.Ownercode = deviceconfiguration.OwnerCode;
            this._loggerWorker.Trace(TRACENAME + "    AuxImage Enabled " + this._baselineStartOperationDetail.AuxImage.Enabled.ToString() + " Color " + this._baselineStartOperationDetail.AuxImage.Color + " Endian " + this._baselineStartOperationDetail.AuxImage.Endian + " Resolution " + this._baselineStartOperationDetail.AuxImage.Resolution.ToString() + " Compressed " + this._baselineStartOperationDetail.AuxImage.Compressed.ToString() + " Surfaces " + this._baselineStartOperationDetail.AuxImage.Surfaces);

            // JPEG constraints and OCR are attached to the main image only. AuxImage has no Ocr
            // here, and UpdateAuxImage removes any Ocr that an enabled incoming AuxImage brings.
            this._baselineStartOperationDetail.Image.JpegConstraintsFront = new JpegDetail();
            this._baselineStartOperationDetail.Image.JpegConstraintsFront.Enabled = false;

            this._baselineStartOperationDetail.Image.JpegConstraintsBack = new JpegDetail();
            this._baselineStartOperationDetail.Image.JpegConstraintsBack.Enabled = false;

            this._baselineStartOperationDetail.Image.Ocr = new OcrDetail();
            this._baselineStartOperationDetail.Image.Ocr.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.StopOnError = false;
            // MinConf 80 is the baseline OCR setting; nothing in this class reads or checks it.
            this._baselineStartOperationDetail.Image.Ocr.MinConf = 80;
            this._baselineStartOperationDetail.Image.Ocr.Zone0 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone0.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.Zone1 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone1.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.Zone2 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone2.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.Zone3 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone3.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.Zone4 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone4.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.Zone5 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone5.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.Zone6 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone6.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.Zone7 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone7.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.Zone8 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone8.Enabled = false;
            this._baselineStartOperationDetail.Image.Ocr.Zone9 = new ZoneDetail();
            this._baselineStartOperationDetail.Image.Ocr.Zone9.Enabled = false;

            // Created empty so that UpdatePrint can write Base64Data into current.Print.
            this._baselineStartOperationDetail.Print = new PrintDetail();

            // K2iq starts disabled with Type "None". UpdateK2iq disables an incoming enabled
            // section when the scanner lacks the K2 detection capability.
            this._baselineStartOperationDetail.K2iq = new K2iqDetail();
            this._baselineStartOperationDetail.K2iq.Enabled = false;
            this._baselineStartOperationDetail.K2iq.Type = "None";
            this._baselineStartOperationDetail.K2iq.BeepOnError = false;
            this._baselineStartOperationDetail.K2iq.StopOnError = false;
            this._baselineStartOperationDetail.K2iq.IncludeResultRecord = false;
            this._baselineStartOperationDetail.K2iq.ItemResultsIgnoreLead = 0;
            this._baselineStartOperationDetail.K2iq.ItemResultsIgnoreTrail = 0;
            this._loggerWorker.Trace(TRACENAME + "    K2iq Enabled " + this._baselineStartOperationDetail.K2iq.Enabled.ToString() + " Type " + this._baselineStartOperationDetail.K2iq.Type);

            // Display starts off at row 0, column 0, with no data.
            this._baselineStartOperationDetail.Display = new DisplayDetail();
            this._baselineStartOperationDetail.Display.Enabled = false;
            this._baselineStartOperationDetail.Display.Clear = false;
            this._baselineStartOperationDetail.Display.Id = "Text";
            this._baselineStartOperationDetail.Display.Attribute = "None";
            this._baselineStartOperationDetail.Display.Row = 0;
            this._baselineStartOperationDetail.Display.Col = 0;
            this._baselineStartOperationDetail.Display.Base64Data = string.Empty;
            this._loggerWorker.Trace(TRACENAME + "    Display Enabled " + this._baselineStartOperationDetail.Display.Enabled.ToString() + " Id " + this._baselineStartOperationDetail.Display.Id + " Row " + this._baselineStartOperationDetail.Display.Row.ToString() + " Col " + this._baselineStartOperationDetail.Display.Col.ToString());

            // The clean cycle is set to execute a paper-path cycle without updating counts or
            // dates. This baseline value is not passed through UpdateCleanCycle's supported-type
            // check.
            this._baselineStartOperationDetail.CleanCycle = new CleanCycleDetail();
            // The enum's ToString gives the member name "PaperPath", which matches an entry in the
            // set that UpdateCleanCycle compares against.
            this._baselineStartOperationDetail.CleanCycle.CycleType = CleanCycleType.PaperPath.ToString();
            this._baselineStartOperationDetail.CleanCycle.Execute = true;
            this._baselineStartOperationDetail.CleanCycle.UpdateCycleCount = false;
            this._baselineStartOperationDetail.CleanCycle.UpdateDate = false;
            this._baselineStartOperationDetail.CleanCycle.UpdateDocCount = false;

            // Reset _currentStartOperationDetail
            var _tempConditions = SolveVik.SerializeObject(this._baselineStartOperationDetail);
            // Current is assigned the deserialized result of the baseline's serialized text, not
            // the baseline reference. Update repeats the same two steps, so each request starts
            // from these defaults.
            this._currentStartOperationDetail = (StartOperationDetail)SolveVik.DeserializeObject(_tempConditions, typeof(StartOperationDetail));
        }

        /// <summary>
        /// Advances the user sequence by Increment, wrapping to LimitReset when the next step would
        /// reach Limit. It does nothing when the current Directives or UserSequence is null, or
        /// when UserSequence is disabled.
        /// </summary>
        public void NextUserSequence()
        {
            // Directives and UserSequence are checked for null here, but the current detail itself
            // is not, so this relies on Initialize having run.
            if (this._currentStartOperationDetail.Directives == null)
            {
                this._loggerWorker.Trace(TRACENAME + "NextUserSequence - None");
                return;
            }

            if (this._currentStartOperationDetail.Directives.UserSequence == null)
            {
                this._loggerWorker.Trace(TRACENAME + "NextUserSequence - None");
                return;
            }

            if (this._currentStartOperationDetail.Directives.UserSequence.Enabled)
            {
                // The first step after construction or a Reset yields Start, without adding
                // Increment.
                if (this._userSequence == -1)
                {
                    this._userSequence = this._currentStartOperationDetail.Directives.UserSequence.Start;
                }
                else
                {
                    // A Limit of zero or less means no limit and is replaced by int.MaxValue.
                    int _limit = (this._currentStartOperationDetail.Directives.UserSequence.Limit > 0 ? this._currentStartOperationDetail.Directives.UserSequence.Limit : int.MaxValue);
                    // The counter moves up only while the result stays below Limit, so Limit
                    // itself is not reached going forward. Example with Start 1, Increment 1,
                    // Limit 10 and LimitReset 1: 8 < 9 gives 9; then 9 < 9 fails and the counter
                    // returns to 1. With Increment 0, the value stays put while it is below Limit.
                    if (this._userSequence < _limit - this._currentStartOperationDetail.Directives.UserSequence.Increment)
                        this._userSequence += this._currentStartOperationDetail.Directives.UserSequence.Increment;
                    else
                        this._userSequence = this._currentStartOperationDetail.Directives.UserSequence.LimitReset.Value;
                }
                this._loggerWorker.Trace(TRACENAME + "NextUserSequence " + this._userSequence.ToString());
            }
        }

        /// <summary>
        /// Steps the counter back by Increment, the reverse of NextUserSequence. It has the same
        /// null and disabled guards, and the same first-step rule that yields Start.
        /// </summary>
        public void PreviousUserSequence()
        {
            if (this._currentStartOperationDetail.Directives == null)
            {
                this._loggerWorker.Trace(TRACENAME + "PreviousUserSequence - None");
                return;
            }

            if (this._currentStartOperationDetail.Directives.UserSequence == null)
            {
                this._loggerWorker.Trace(TRACENAME + "PreviousUserSequence - None");
                return;
            }

            if (this._currentStartOperationDetail.Directives.UserSequence.Enabled)
            {
                if (this._userSequence == -1)
                {
                    this._userSequence = this._currentStartOperationDetail.Directives.UserSequence.Start;
                }
                else
                {
                    // Stepping back below Start wraps to Limit, not to LimitReset. With Start 1,
                    // Increment 1 and Limit 10, going back from 1 gives 10. As in
                    // NextUserSequence, a Limit of zero or less means no limit: int.MaxValue.
                    this._userSequence -= this._currentStartOperationDetail.Directives.UserSequence.Increment;
                    // Example with Start 5, Increment 2 and Limit 0: from 6 the counter gives 4,
                    // which is below 5, so it jumps to int.MaxValue.
                    if (this._userSequence < this._currentStartOperationDetail.Directives.UserSequence.Start)
                        this._userSequence = (this._currentStartOperationDetail.Directives.UserSequence.Limit > 0 ? this._currentStartOperationDetail.Directives.UserSequence.Limit : int.MaxValue);
                }
                this._loggerWorker.Trace(TRACENAME + "PreviousUserSequence " + this._userSequence.ToString());
            }
        }

        /// <summary>
        /// Formats the current sequence as text. It is empty when the sequence is disabled, the
        /// plain number when width is zero or less, and otherwise zero-padded to width digits.
        /// </summary>
        public string BuildUserSequence(int width)
        {
            string returnSequence = string.Empty;
            // When the sequence is enabled but has never been stepped, the result is "-1", because
            // the counter still holds its starting value.
            if (this._currentStartOperationDetail.Directives.UserSequence.Enabled)
            {
                returnSequence = this._userSequence.ToString();
                if (width > 0)
                {
                    // The "D" format pads with leading zeros to at least width digits and does not
                    // truncate. For example, 42 with width 6 gives "000042", 1234567 with width 3
                    // stays "1234567", and -1 with width 6 gives "-000001".
                    returnSequence = this._userSequence.ToString("D" + width.ToString());
                }
            }
            this._loggerWorker.Trace(TRACENAME + "BuildUserSequence " + returnSequence);
            return returnSequence;
        }

        /// <summary>
        /// Returns the current ResponseData's SendDocDetect, or false when Directives or
        /// ResponseData is null. Initialize sets it to false, and an incoming ResponseData replaces
        /// it whole.
        /// </summary>
        public bool IsSendDocDetect()
        {
            bool returnSendDocDetect = false;
            if(this._currentStartOperationDetail.Directives != null)
            {
                if(this._currentStartOperationDetail.Directives.ResponseData != null)
                {
                    returnSendDocDetect = this._currentStartOperationDetail.Directives.ResponseData.SendDocDetect;
                }
            }
            return returnSendDocDetect;
        }

        /// <summary>
        /// Rebuilds the current detail for one operation. It resets the detail to the baseline,
        /// then, if details deserializes to an object, merges its sections through the per-section
        /// methods, which may downgrade settings and append warnings. The exceptions list is
        /// appended to and never cleared here, so earlier entries stay unless the caller empties
        /// the list.
        /// </summary>
        public void Update(string starttype, string details, ref List<ExceptionData> exceptions)
        {
            this._loggerWorker.Trace(TRACENAME + "Update - " + starttype);

            // Reset comes first, so sections missing from details fall back to baseline values
            // instead of carrying over from the previous Update.
            var _tempConditions = SolveVik.SerializeObject(this._baselineStartOperationDetail);
            this._currentStartOperationDetail = (StartOperationDetail)SolveVik.DeserializeObject(_tempConditions, typeof(StartOperationDetail));

            // With null or empty details, only the reset and the StartType assignment happen, so a
            // starttype of "None" is stored as "None".
            if (!string.IsNullOrEmpty(details))
            {
                // If deserialization yields null, the merge is skipped the same way, and starttype
                // is stored as passed.
                var _otherStartOperationDetails = (StartOperationDetail)SolveVik.DeserializeObject(details, typeof(StartOperationDetail));
                if (_otherStartOperationDetails != null)
                {
                    // starttype is resolved before the section updates because UpdateImage and
                    // UpdateAuxImage use it in their resolution rules. For example, "None" with an
                    // incoming StartType of "ScanIdCard" lets resolution 400 stand when the
                    // imaging detail contains "200".
                    if (starttype.Equals("None"))
                    {
                        starttype = _otherStartOperationDetails.StartType;
                    }

                    // Negative operation ids are stored as 0; for example, -3 becomes 0 and 7
                    // stays 7.
                    this._currentStartOperationDetail.OperationId = (_otherStartOperationDetails.OperationId < 0 ? 0 : _otherStartOperationDetails.OperationId);
                    this.UpdateStartTimeout(_otherStartOperationDetails.StartTimeout, ref exceptions);
                    this.UpdateImageDataPath(_otherStartOperationDetails.ImageDataPath, ref exceptions);
                    this.UpdateDirectives(_otherStartOperationDetails.Directives, ref exceptions);
                    this.UpdateDoubleFeed(_otherStartOperationDetails.DoubleFeedDetection, ref exceptions);
                    this.UpdatePhysicalEndorsement(_otherStartOperationDetails.PhysicalEndorsement, ref exceptions);
                    this.UpdateFrank(_otherStartOperationDetails.Frank, ref exceptions);
                    // UpdateImage runs before UpdateAuxImage because it can write Merchant and
                    // Ownercode into the scanner detail, which UpdateAuxImage then copies into an
                    // enabled AuxImage.
                    this.UpdateImage(_otherStartOperationDetails.Image, starttype, ref exceptions);
                    this.UpdateAuxImage(_otherStartOperationDetails.AuxImage, starttype, ref exceptions);
                    // UpdateVirtualEndorsement runs after UpdateImage because it reads the current
                    // Image color, which UpdateImage may already have lowered from "Rgb".
                    this.UpdateVirtualEndorsement(_otherStartOperationDetails.VirtualEndorsement, ref exceptions);
                    this.UpdateMicr(_otherStartOperationDetails.Micr, ref exceptions);
                    this.UpdateMsr(_otherStartOperationDetails.Msr, ref exceptions);
                    this.UpdatePrint(_otherStartOperationDetails.Print, ref exceptions);
                    this.UpdateK2iq(_otherStartOperationDetails.K2iq, ref exceptions);
                    this.UpdateDisplay(_otherStartOperationDetails.Display, ref exceptions);
                    this.UpdateCleanCycle(_otherStartOperationDetails.CleanCycle, ref exceptions);
                }
            }
            // Stored last and unconditionally, so the baseline "ScanSingleItem" is replaced
            // whenever Update reaches this line, even when details is empty.
            this._currentStartOperationDetail.StartType = starttype;
        }

        /// <summary>
        /// Parses the requested timeout and stores it as text in current. "Never" gives -1, 1 to
        /// 499 is raised to 500, anything above 12000 is lowered to 12000, and text that is not an
        /// integer becomes 12000. Each adjustment logs a warning and adds an exception entry.
        /// </summary>
        private void UpdateStartTimeout(string starttimeout, ref List<ExceptionData> operationexceptions)
        {
            // Null or empty input leaves the baseline "12000" in place, with no warning.
            if (string.IsNullOrEmpty(starttimeout))
                return;

            // Starting value, kept when the text is neither "Never" nor an integer; for example,
            // "ten" stores "12000".
            int _starttimeout = 12000;
            try
            {
                int _timeout = 0;
                // This is an exact, case-sensitive match, so "never" fails TryParse and ends up as
                // 12000 with a not-supported warning.
                if (starttimeout.Equals("Never"))
                {
                    _starttimeout = -1;
                }
                else if (Int32.TryParse(starttimeout, out _timeout))
                {
                    // Example: "250" is stored as "500", and "20000" as "12000", each with a
                    // warning.
                    if (_timeout > 0 && _timeout < 500)
                    {
                        var _description = "StartTimeout is too small (" + starttimeout + ")";
                        var _action = "Setting /StartOperationDetail/StartTimeout to '500'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateStartTimeout [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningStartTimeoutTooSmall, "Warning", "Config", _description, _action));
                        _starttimeout = 500;
                    }
                    else if (_timeout > 12000)
                    {
                        var _description = "StartTimeout is too large (" + starttimeout + ")";
                        var _action = "Setting /StartOperationDetail/StartTimeout to '12000'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateStartTimeout [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningStartTimeoutTooLarge, "Warning", "Config", _description, _action));
                        _starttimeout = 12000;
                    }
                    else
                    {
                        // Values from 500 to 12000 pass unchanged. So do 0 and negative numbers,
                        // which fail the > 0 test: "0" stores "0" and "-5" stores "-5", with no
                        // warning.
                        _starttimeout = _timeout;
                    }
                }
                else
                {
                    // Reached when TryParse fails, for example on "1.5" or "12s". The 12000 set
                    // above is what gets stored.
                    var _description = "StartTimeout is not supported (" + starttimeout + ")";
                    var _action = "Setting /StartOperationDetail/StartTimeout to '12000'";
                    this._loggerWorker.LogWarning(TRACENAME + "UpdateStartTimeout [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                    operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningStartTimeoutNotSupported, "Warning", "Config", _description, _action));
                }
                // Every branch above reaches this line, so the stored text is the parsed or
                // adjusted integer, not the raw input.
                this._currentStartOperationDetail.StartTimeout = _starttimeout.ToString();
                this._loggerWorker.Trace(TRACENAME + "UpdateStartTimeout " + this._currentStartOperationDetail.StartTimeout);
            }
            catch (Exception e)
            {
                // On an exception, the current StartTimeout keeps its baseline value and only a
                // log warning is written; nothing goes into the exception list.
                this._loggerWorker.LogWarning(TRACENAME + "UpdateStartTimeout Failed " + e.Message + Environment.NewLine + starttimeout);
            }
        }

        /// <summary>
        /// Accepts the requested image data folder only if Directory.Exists finds it. Otherwise it
        /// stores an empty path, logs a warning and adds an exception entry.
        /// </summary>
        private void UpdateImageDataPath(string imagedatapath, ref List<ExceptionData> operationexceptions)
        {
            if (string.IsNullOrEmpty(imagedatapath))
                return;

            try
            {
                // Directory.Exists also returns false for a file path, a malformed path or a path
                // the process cannot access, so those cases clear the path too.
                if (!Directory.Exists(imagedatapath))
                {
                    var _description = "ImageDataPath does not exist [" + imagedatapath + "]";
                    var _action = "Setting /StartOperationDetail/ImageDataPath to ''";
                    this._loggerWorker.LogWarning(TRACENAME + "UpdateImageDataPath [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                    operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningStartImageDataPathNotFound, "Warning", "Config", _description, _action));
                    // The empty string replaces the request, so current.ImageDataPath ends up
                    // empty, the same as the baseline value.
                    imagedatapath = string.Empty;
                }
                this._currentStartOperationDetail.ImageDataPath = imagedatapath;
                this._loggerWorker.Trace(TRACENAME + "UpdateImageDataPath " + this._currentStartOperationDetail.ImageDataPath);
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateImageDataPath Failed " + e.Message + Environment.NewLine + imagedatapath);
            }
        }

        /// <summary>
        /// A null Directives leaves the baseline Directives in place, with the sequence disabled
        /// and SendDocDetect false. Otherwise the two child sections are handled independently, and
        /// each is skipped when null.
        /// </summary>
        private void UpdateDirectives(DirectivesDetail directivedetail, ref List<ExceptionData> operationexceptions)
        {
            if (directivedetail == null)
                return;

            // The two children set different properties and each has its own try, so this order
            // affects only the order of the trace lines.
            this.UpdateDirectivesUserSequence(directivedetail.UserSequence, ref operationexceptions);
            this.UpdateDirectivesResponseData(directivedetail.ResponseData, ref operationexceptions);
        }

        /// <summary>
        /// Takes the incoming ResponseData object as a whole; none of its fields is checked against
        /// the scanner.
        /// </summary>
        private void UpdateDirectivesResponseData(ResponseDataDetail responsedata, ref List<ExceptionData> operationexceptions)
        {
            if (responsedata == null)
                return;
            try
            {
                // Assigns into the current Directives object created from the baseline; no new
                // Directives object is made here.
                this._currentStartOperationDetail.Directives.ResponseData = responsedata;
                this._loggerWorker.Trace(TRACENAME + "UpdateDirectivesResponseData" + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.Directives.ResponseData));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateDirectivesResponse Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(responsedata));
            }
        }

        /// <summary>
        /// Installs the incoming UserSequence as the current one. When it is enabled with Reset
        /// set, the counter goes back to -1, so the next step yields Start.
        /// </summary>
        private void UpdateDirectivesUserSequence(UserSequenceDetail usersequence, ref List<ExceptionData> operationexceptions)
        {
            if (usersequence == null)
                return;

            try
            {
                // Reset counts only when Enabled is also true; a disabled section with Reset set
                // leaves the counter as it is.
                if (usersequence.Enabled)
                {
                    if (usersequence.Reset)
                        this._userSequence = -1;

                }
                // The incoming object itself becomes current's UserSequence, so the LimitReset
                // default below is written into that same object.
                this._currentStartOperationDetail.Directives.UserSequence = usersequence;
                // An empty LimitReset is filled from Start, so wrapping in NextUserSequence
                // restarts at Start. For example, Start 100 with no LimitReset gives LimitReset
                // 100.
                if (!this._currentStartOperationDetail.Directives.UserSequence.LimitReset.HasValue)
                    this._currentStartOperationDetail.Directives.UserSequence.LimitReset = this._currentStartOperationDetail.Directives.UserSequence.Start;
                this._loggerWorker.Trace(TRACENAME + "UpdateDirectivesUserSequence" + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.Directives.UserSequence));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateDirectivesUserSequence Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(usersequence));
            }
        }

        /// <summary>
        /// Takes the incoming DoubleFeedDetection as a whole, turning Enabled off with a warning
        /// when the scanner reports no double-feed detection.
        /// </summary>
        private void UpdateDoubleFeed(DoubleFeedDetail doublefeeddetail, ref List<ExceptionData> operationexceptions)
        {
            if (doublefeeddetail == null)
                return;
            try
            {
                if (doublefeeddetail.Enabled)
                {
                    if (!this._scannerDetail.CapDoubleFeedDetection.Available)
                    {
                        var _description = "DoubleFeedDetection is unavailable";
                        var _action = "Setting /StartOperationDetail/DoubleFeedDetection/Enabled to 'false'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateDoubleFeed [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningDoubleFeedDetectionUnavailable, "Warning", "Config", _description, _action));
                        doublefeeddetail.Enabled = false;
                    }
                }
                // The section is replaced, not merged. Baseline fields such as the configured
                // Sensitivity are not kept unless the incoming section carries them.
                this._currentStartOperationDetail.DoubleFeedDetection = doublefeeddetail;
                this._loggerWorker.Trace(TRACENAME + "UpdateDoubleFeed" + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.DoubleFeedDetection));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateDoubleFeed Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(doublefeeddetail));
            }
        }

        /// <summary>
        /// Takes the incoming PhysicalEndorsement. It first turns the section off if the scanner
        /// has no endorser, then turns it off if Data is null or empty.
        /// </summary>
        private void UpdatePhysicalEndorsement(PhysicalEndorsementDetail physicalendorsementdetail, ref List<ExceptionData> operationexceptions)
        {
            if (physicalendorsementdetail == null)
                return;
            try
            {
                if (physicalendorsementdetail.Enabled)
                {
                    if (!this._scannerDetail.CapEndorser.Available)
                    {
                        var _description = "PhysicalEndorsement is unavailable";
                        var _action = "Setting /StartOperationDetail/PhysicalEndorsement/Enabled to 'false'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdatePhysicalEndorsement [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningPhysicalEndorsementUnavailable, "Warning", "Config", _description, _action));
                        physicalendorsementdetail.Enabled = false;
                    }
                }
                // The Data check runs only if the capability check left Enabled true, so one
                // request produces at most one warning here. For example, an endorser present with
                // Data "" gives a single missing-data warning.
                if (physicalendorsementdetail.Enabled)
                {
                    if (string.IsNullOrEmpty(physicalendorsementdetail.Data))
                    {
                        var _description = "PhysicalEndorsement Data is missing";
                        var _action = "Setting /StartOperationDetail/PhysicalEndorsement/Enabled to 'false'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdatePhysicalEndorsement [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningPhysicalEndorsementMissingData, "Warning", "Config", _description, _action));
                        physicalendorsementdetail.Enabled = false;
                    }            
                }
                // This replaces the whole section, so the configured ReferenceEdge from the
                // baseline is dropped unless the incoming section sets one.
                this._currentStartOperationDetail.PhysicalEndorsement = physicalendorsementdetail;
                this._loggerWorker.Trace(TRACENAME + "UpdatePhysicalEndorsement " + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.PhysicalEndorsement));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdatePhysicalEndorsement Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(physicalendorsementdetail));
            }
        }

        /// <summary>
        /// Takes the incoming VirtualEndorsement, turning it off when the current image color is
        /// "Rgb" or when Base64Data is null, empty or whitespace.
        /// </summary>
        private void UpdateVirtualEndorsement(VirtualEndorsementDetail virtualendorsementdetail, ref List<ExceptionData> operationexceptions)
        {
            if (virtualendorsementdetail == null)
                return;
            try
            {
                if (virtualendorsementdetail.Enabled)
                {
                    // Reads the current Image as UpdateImage left it, so an "Rgb" request that
                    // UpdateImage already lowered does not block the endorsement.
                    if (this._currentStartOperationDetail.Image != null)
                    {
                        if (this._currentStartOperationDetail.Image.Color.Equals("Rgb"))
                        {
                            var _description = "VirtualEndorsement is unavailable";
                            var _action = "Setting /StartOperationDetail/VirtualEndorsement/Enabled to 'false'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateVirtualEndorsement [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningVirtualEndorsementUnavailable, "Warning", "Config", _description, _action));
                            virtualendorsementdetail.Enabled = false;
                        }
                    }
                    // This check does not test Enabled again, so an "Rgb" image with missing data
                    // produces two warnings for the same section.
                    if (string.IsNullOrWhiteSpace(virtualendorsementdetail.Base64Data))
                    {
                        var _description = "VirtualEndorsement Base64Data is missing";
                        var _action = "Setting /StartOperationDetail/VirtualEndorsement/Enabled to 'false'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateVirtualEndorsement [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningVirtualEndorsementMissingData, "Warning", "Config", _description, _action));
                        virtualendorsementdetail.Enabled = false;
                    }            
                }
                // Whole replacement, so baseline fields such as ReferenceEdge "Lead" and Type
                // "TenPoint" are not kept unless the incoming section sets them.
                this._currentStartOperationDetail.VirtualEndorsement = virtualendorsementdetail;
                this._loggerWorker.Trace(TRACENAME + "UpdateVirtualEndorsement " + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.VirtualEndorsement));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateVirtualEndorsement Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(virtualendorsementdetail));
            }
        }
        /// <summary>
        /// Takes the incoming Frank section, turning it off if the scanner has no franker. When it
        /// stays enabled with Update set, a RegionLength below 10 turns Update off.
        /// </summary>
        private void UpdateFrank(FrankDetail frankdetail, ref List<ExceptionData> operationexceptions)
        {
            if (frankdetail == null)
                return;
            try
            {
                if (frankdetail.Enabled)
                {
                    if (!this._scannerDetail.CapFranker.Available)
                    {
                        var _description = "Frank is unavailable";
                        var _action = "Setting /StartOperationDetail/Frank/Enabled to 'false'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateFrank [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningFrankUnavailable, "Warning", "Config", _description, _action));
                        frankdetail.Enabled = false;
                    }
                    else
                    {
                        if (frankdetail.Update)
                        {
                            // Example: RegionLength 9 with Update true gives Update false and a
                            // warning entry, while 10 passes. RegionOffset is not checked.
                            if (frankdetail.RegionLength < 10)
                            {
                                var _description = "Frank RegionLength is too short";
                                var _action = "Setting /StartOperationDetail/Frank/Update to 'false'";
                                // This warning goes into the exception list without a matching log
                                // warning line.
                                operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningFrankRegionTooShort, "Warning", "Config", _description, _action));
                                frankdetail.Update = false;
                            }            
                        }
                    }       
                }
                // Whole replacement, so the configured RegionLength and RegionOffset survive only
                // if the incoming section repeats them.
                this._currentStartOperationDetail.Frank = frankdetail;
                this._loggerWorker.Trace(TRACENAME + "UpdateFrank " + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.Frank));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateFrank Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(frankdetail));
            }
        }

        /// <summary>
        /// Validates an incoming main Image against the scanner. It checks color against the native
        /// imaging detail, then resolution, surfaces, IQA and OCR zones, and finally fills
        /// merchant, owner code and format. A disabled Image is stored as sent, without checks. Any
        /// exception leaves the baseline Image in place, while warnings already added stay in the
        /// list.
        /// </summary>
        private void UpdateImage(ImageDetail imagedetail, string starttype, ref List<ExceptionData> operationexceptions)
        {
            if (imagedetail == null)
                return;
            try
            {
                if (imagedetail.Enabled)
                {
                    // Capability detail text; each test against it below is a substring search,
                    // not a parse.
                    string _nativeimagingdetailcap = this._scannerDetail.CapNativeImaging.Detail;
                    // Substring test: a requested color passes if its text appears anywhere in the
                    // detail. A null Color makes Contains throw, which ends the method through the
                    // catch.
                    if (!_nativeimagingdetailcap.Contains(imagedetail.Color))
                    {
                        var _description =
                            "Image Color '" + imagedetail.Color + "' is unavailable - Native Imaging(" + _nativeimagingdetailcap + ")";
                        // The fallback is "Gray" when the detail mentions it, otherwise "Bilevel".
                        // The fallback itself is not tested against the detail.
                        var _recovery = _nativeimagingdetailcap.Contains("Gray") ? "Gray" : "Bilevel";
                        var _action = "Setting /StartOperationDetail/Image/Color to '" + _recovery + "'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageColorUnavailable, "Warning", "Config", _description, _action));
                        imagedetail.Color = _recovery;
                    }
                    // The resolution checks run in the order 100, 200, 300, 400, 600, and a change
                    // made by one can trigger a later one. Example: resolution 100 with Color
                    // "Rgb" becomes 200, and the 200 check then lowers the color to "Gray" or
                    // "Bilevel".
                    if (imagedetail.Resolution == 100)
                    {
                        if (!imagedetail.Color.Equals("Gray"))
                        {
                            var _description =
                                "Image Resolution '100' is unavailable for color - '" + imagedetail.Color + "'";
                            var _action = "Setting /StartOperationDetail/Image/Resolution to '200'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageResolution100Unavailable, "Warning", "Config", _description, _action));
                            imagedetail.Resolution = 200;
                        }
                    }
                    // At resolution 200, "Rgb" is lowered even when the detail lists it, so this
                    // also catches a color that passed the detail test above.
                    if (imagedetail.Resolution == 200)
                    {
                        if (imagedetail.Color.Equals("Rgb"))
                        {
                            var _description =
                                "Image Color '" + imagedetail.Color + "' is unavailable - for Resolution(200)";
                            var _recovery = _nativeimagingdetailcap.Contains("Gray") ? "Gray" : "Bilevel";
                            var _action = "Setting /StartOperationDetail/Image/Color to '" + _recovery + "'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageColorUnavailable, "Warning", "Config", _description, _action));
                            imagedetail.Color = _recovery;
                        }
                    }
                    // Resolution 300 needs "300" in the detail; otherwise it becomes 200.
                    if (imagedetail.Resolution == 300)
                    {
                        if (!_nativeimagingdetailcap.Contains("300"))
                        {
                            var _description =
                                "Image Resolution '300' is unavailable - Native Imaging(" + _nativeimagingdetailcap + ")";
                            var _action = "Setting /StartOperationDetail/Image/Resolution to '200'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageResolution300Unavailable, "Warning", "Config", _description, _action));
                            imagedetail.Resolution = 200;
                        }
                    }
                    // Resolution 400 survives only when the detail contains "200" and starttype is
                    // "ScanIdCard"; otherwise it becomes 200.
                    if (imagedetail.Resolution == 400)
                    {
                        if (!_nativeimagingdetailcap.Contains("200"))
                        {
                            var _description =
                                "Image Resolution '400' is unavailable - NativeImaging(" + _nativeimagingdetailcap + ")";
                            var _action = "Setting /StartOperationDetail/Image/Resolution to '200'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: "  + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageResolution400Unavailable, "Warning", "Config", _description, _action));
                            imagedetail.Resolution = 200;
                        }
                        else
                        {
                            if (!starttype.Equals("ScanIdCard"))
                            {
                                var _description =
                                    "Image Resolution '400' is unavailable - Start Type(ScanIdCard)";
                                var _action = "Setting /StartOperationDetail/Image/Resolution to '200'";
                                this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                                operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageResolution400Unavailable, "Warning", "Config", _description, _action));
                                imagedetail.Resolution = 200;
                            }
                        }
                    }
                    // Resolution 600 needs "300" in the detail, else it becomes 200. With "300"
                    // present, it drops to 300 when the scanner type is not exactly the listed
                    // literal and starttype is not "ScanIdCard". The 300 check has already run by
                    // then, so that new value is not checked again.
                    if (imagedetail.Resolution == 600)
                    {
                        if (!_nativeimagingdetailcap.Contains("300"))
                        {
                            var _description =
                                "Image Resolution '600' is unavailable - NativeImaging(" + _nativeimagingdetailcap + ")";
                            var _action = "Setting /StartOperationDetail/Image/Resolution to '200'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageResolution600Unavailable, "Warning", "Config", _description, _action));
                            imagedetail.Resolution = 200;
                        }
                        else
                        {
                            // This is an exact match on the scanner type, whereas the IQA check
                            // below matches the same literal anywhere in the type text.
                            var _scannertype = this._scannerDetail.MetaScannerType;
                            if (!_scannertype.Equals("QCX"))
                            {
                                if (!starttype.Equals("ScanIdCard"))
                                {
                                    var _description =
                                        "Image Resolution '600' is unavailable - StartType(ScanIdCard)";
                                    var _action = "Setting /StartOperationDetail/Image/Resolution to '300'";
                                    this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                                    operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageResolution600Unavailable, "Warning", "Config", _description, _action));
                                    imagedetail.Resolution = 300;
                                }
                            }
                        }
                    }
                    // "Both" and "Back" need duplex imaging; without it, Surfaces becomes "Front".
                    // Other values, including "Front", pass unchanged.
                    if (imagedetail.Surfaces.Equals("Both") || imagedetail.Surfaces.Equals("Back"))
                    {
                        var _duplexdetailcap = this._scannerDetail.CapDuplexImaging.Available;
                        if (!_duplexdetailcap)
                        {
                            var _description =
                                "Image Surfaces '" + imagedetail.Surfaces + "' is unavailable - DuplexImaging(" + _duplexdetailcap.ToString() + ")";
                            var _action = "Setting /StartOperationDetail/Image/Surfaces to 'Front'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageSurfaceUnavailable, "Warning", "Config", _description, _action));
                            imagedetail.Surfaces = "Front";
                        }
                    }
                    // IQA is turned off when the scanner type contains the listed literal anywhere
                    // in its text.
                    if (imagedetail.IqaEnabled)
                    {
                        string _scannertype = this._scannerDetail.MetaScannerType;
                        if (_scannertype.Contains("QCX"))
                        {
                            var _description =
                                "Image Iqa is unavailable - ScannerType(" + _scannertype + ")";
                            var _action = "Setting /StartOperationDetail/Image/IqaEnabled to 'false'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageIqaUnavailable, "Warning", "Config", _description, _action));
                            imagedetail.IqaEnabled = false;
                        }
                    }
                    // Zones are checked only when Ocr is present and enabled. Each zone is checked
                    // on its own, so one failing zone does not disable the others or OCR itself.
                    if (imagedetail.Ocr != null)
                    {
                        if (imagedetail.Ocr.Enabled)
                        {
                            this.UpdateOcrZone(imagedetail.Ocr.Zone0, 0, ref operationexceptions);
                            this.UpdateOcrZone(imagedetail.Ocr.Zone1, 1, ref operationexceptions);
                            this.UpdateOcrZone(imagedetail.Ocr.Zone2, 2, ref operationexceptions);
                            this.UpdateOcrZone(imagedetail.Ocr.Zone3, 3, ref operationexceptions);
                            this.UpdateOcrZone(imagedetail.Ocr.Zone4, 4, ref operationexceptions);
                            this.UpdateOcrZone(imagedetail.Ocr.Zone5, 5, ref operationexceptions);
                            this.UpdateOcrZone(imagedetail.Ocr.Zone6, 6, ref operationexceptions);
                            this.UpdateOcrZone(imagedetail.Ocr.Zone7, 7, ref operationexceptions);
                            this.UpdateOcrZone(imagedetail.Ocr.Zone8, 8, ref operationexceptions);
                            this.UpdateOcrZone(imagedetail.Ocr.Zone9, 9, ref operationexceptions);
                        }
                    }
                    // A non-null Merchant is written into the scanner detail, where it persists
                    // after this Update and feeds UpdateAuxImage. A null one is filled from the
                    // scanner detail instead. An empty string counts as non-null and is written
                    // through.
                    if (imagedetail.Merchant != null)
                    {
                        this._scannerDetail.MetaMerchant = imagedetail.Merchant;
                    }
                    else
                    {
                        imagedetail.Merchant = this._scannerDetail.MetaMerchant;
                    }
                    // Same two-way exchange for Ownercode: a non-null value updates the scanner
                    // detail, and a null value is filled from it.
                    if (imagedetail.Ownercode != null)
                    {
                        this._scannerDetail.MetaOwnerCode = imagedetail.Ownercode;
                    }
                    else
                    {
                        imagedetail.Ownercode = this._scannerDetail.MetaOwnerCode;
                    }
                    // A null, empty or whitespace Format becomes "Tiff"; other values are not
                    // checked.
                    if (string.IsNullOrWhiteSpace(imagedetail.Format))
                    {
                        imagedetail.Format = "Tiff";
                    }
                }
                // The incoming object becomes the current Image, replacing the baseline's whole,
                // including its JPEG constraints and OCR, which are not merged.
                this._currentStartOperationDetail.Image = imagedetail;
                this._loggerWorker.Trace(TRACENAME + "UpdateImage" + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.Image));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateImage Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(imagedetail));
            }
        }

        /// <summary>
        /// Turns off an enabled OCR zone whose Font text is not found in the scanner's license
        /// text. It has no catch of its own, so an exception here, such as from a null Font,
        /// reaches UpdateImage's catch and drops the whole Image update.
        /// </summary>
        private void UpdateOcrZone(ZoneDetail zonedetail, int zoneindex, ref List<ExceptionData> operationexceptions)
        {
            if (zonedetail == null) return;
            if (zonedetail.Enabled)
            {
                var _licensesCap = this._scannerDetail.MetaLicenses;
                // Substring search in the license text, so a font passes if its name appears
                // anywhere in that text.
                if (!_licensesCap.Contains(zonedetail.Font))
                {
                    var _description =
                        "Image Ocr Font '" + zonedetail.Font + "' is unavailable. Licenses(" + _licensesCap + ")";
                    var _action = "Setting /StartOperationDetail/Image/Ocr/Zone" + zoneindex.ToString() + "/Enabled to 'false'";
                    this._loggerWorker.LogWarning(TRACENAME + "UpdateOcrZone [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                    operationexceptions.Add(SolveVik.CreateExceptionData(359, "Warning", "Config", _description, _action));
                    zonedetail.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Validates an incoming AuxImage much as UpdateImage does for the main image, with three
        /// differences. IQA is turned off for a longer list of scanner types, any Ocr is removed,
        /// and Merchant and Ownercode are taken from the scanner detail. A disabled AuxImage skips
        /// the checks but still gets a default Format.
        /// </summary>
        private void UpdateAuxImage(ImageDetail imagedetail, string starttype, ref List<ExceptionData> operationexceptions)
        {
            if (imagedetail == null)
                return;
            try
            {
                // The ordered color and resolution checks below follow UpdateImage's, so the same
                // chained downgrades apply. For example, 100 with "Rgb" ends at 200 with "Gray" or
                // "Bilevel".
                if (imagedetail.Enabled)
                {
                    string _nativeimagingdetailcap = this._scannerDetail.CapNativeImaging.Detail;
                    if (!_nativeimagingdetailcap.Contains(imagedetail.Color))
                    {
                        var _recovery = _nativeimagingdetailcap.Contains("Gray") ? "Gray" : "Bilevel";
                        var _description =
                            "AuxImage Color '" + imagedetail.Color + "' is unavailable - Native Imaging(" + _nativeimagingdetailcap + ")";
                        var _action = "Setting /StartOperationDetail/AuxImage/Color to '" + _recovery + "'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateAuxImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageColorUnavailable, "Warning", "Config", _description, _action));
                        imagedetail.Color = _recovery;
                    }
                    if (imagedetail.Resolution == 100)
                    {
                        if (!imagedetail.Color.Equals("Gray"))
                        {
                            var _description =
                                "AuxImage Resolution '100' is unavailable for color - '" + imagedetail.Color + "'";
                            var _action = "Setting /StartOperationDetail/AuxImage/Resolution to '200'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageResolution100Unavailable, "Warning", "Config", _description, _action));
                            imagedetail.Resolution = 200;
                        }
                    }
                    if (imagedetail.Resolution == 200)
                    {
                        if (imagedetail.Color.Equals("Rgb"))
                        {
                            var _description =
                                "Image Color '" + imagedetail.Color + "' is unavailable - for Resolution(200)";
                            var _recovery = _nativeimagingdetailcap.Contains("Gray") ? "Gray" : "Bilevel";
                            var _action = "Setting /StartOperationDetail/Image/Color to '" + _recovery + "'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningImageColorUnavailable, "Warning", "Config", _description, _action));
                            imagedetail.Color = _recovery;
                        }
                    }
                    if (imagedetail.Resolution == 300)
                    {
                        if (!_nativeimagingdetailcap.Contains("300"))
                        {
                            var _description =
                                "AuxImage Resolution '300' is unavailable - Native Imaging(" + _nativeimagingdetailcap + ")";
                            var _action = "Setting /StartOperationDetail/AuxImage/Resolution to '200'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateAuxImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageResolution300Unavailable, "Warning", "Config", _description, _action));
                            imagedetail.Resolution = 200;
                        }
                    }
                    if (imagedetail.Resolution == 400)
                    {
                        if (!_nativeimagingdetailcap.Contains("200"))
                        {
                            var _description =
                                "AuxImage Resolution '400' is unavailable - NativeImaging(" + _nativeimagingdetailcap + ")";
                            var _action = "Setting /StartOperationDetail/AuxImage/Resolution to '200'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageResolution400Unavailable, "Warning", "Config", _description, _action));
                            imagedetail.Resolution = 200;
                        }
                        else
                        {
                            if (!starttype.Equals("ScanIdCard"))
                            {
                                var _description =
                                    "AuxImage Resolution '400' is unavailable - Start Type(ScanIdCard)";
                                var _action = "Setting /StartOperationDetail/AuxImage/Resolution to '200'";
                                this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                                operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageResolution400Unavailable, "Warning", "Config", _description, _action));
                                imagedetail.Resolution = 200;
                            }
                        }
                    }
                    // As in UpdateImage, resolution 600 with "300" in the detail drops to 300
                    // unless starttype is "ScanIdCard" or the scanner type matches the literal
                    // exactly.
                    if (imagedetail.Resolution == 600)
                    {
                        if (!_nativeimagingdetailcap.Contains("300"))
                        {
                            var _description =
                                "Image Resolution '600' is unavailable - NativeImaging(" + _nativeimagingdetailcap + ")";
                            var _action = "Setting /StartOperationDetail/AuxImage/Resolution to '200'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageResolution600Unavailable, "Warning", "Config", _description, _action));
                            imagedetail.Resolution = 200;
                        }
                        else
                        {
                            var _scannertype = this._scannerDetail.MetaScannerType;
                            if (!_scannertype.Equals("QCX"))
                            {
                                if (!starttype.Equals("ScanIdCard"))
                                {
                                    var _description =
                                        "Image Resolution '600' is unavailable - StartType(ScanIdCard)";
                                    var _action = "Setting /StartOperationDetail/AuxImage/Resolution to '300'";
                                    this._loggerWorker.LogWarning(TRACENAME + "UpdateImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                                    operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageResolution600Unavailable, "Warning", "Config", _description, _action));
                                    imagedetail.Resolution = 300;
                                }
                            }
                        }
                    }
                    // Same duplex rule as the main image: without duplex imaging, "Both" or "Back"
                    // becomes "Front".
                    if (imagedetail.Surfaces.Equals("Both") || imagedetail.Surfaces.Equals("Back"))
                    {
                        var _duplexdetailcap = this._scannerDetail.CapDuplexImaging.Available;
                        if (!_duplexdetailcap)
                        {
                            var _description =
                                "AuxImage Surfaces '" + imagedetail.Surfaces + "' is unavailable - DuplexImaging(" + _duplexdetailcap.ToString() + ")";
                            var _action = "Setting /StartOperationDetail/AuxImage/Surfaces to 'Front'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateAuxImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageSurfaceUnavailable, "Warning", "Config", _description, _action));
                            imagedetail.Surfaces = "Front";
                        }
                    }
                    // A scanner type containing any of these three literals turns IQA off for
                    // AuxImage.
                    if (imagedetail.IqaEnabled)
                    {
                        string _scannertype = this._scannerDetail.MetaScannerType;
                        if (_scannertype.Contains("EC70") || _scannertype.Contains("EC60") || _scannertype.Contains("QCX"))
                        {
                            var _description =
                                    "AuxImage Iqa is not supported - ScannerType(" + _scannertype + ")";
                            var _action = "Setting /StartOperationDetail/AuxImage/IqaEnabled to 'false'";
                            this._loggerWorker.LogWarning(TRACENAME + "UpdateAuxImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                            operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageIqaUnavailable, "Warning", "Config", _description, _action));
                            imagedetail.IqaEnabled = false;
                        }
                    }
                    // Any Ocr on an enabled AuxImage is dropped with a warning, whether or not the
                    // Ocr itself is enabled.
                    if (imagedetail.Ocr != null)
                    {
                        var _description =
                            "AuxImage Ocr is unavailable" ;
                        var _action = "Setting /StartOperationDetail/AuxImage/Ocr to null";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateAuxImage [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningAuxImageOcrUnavailable, "Warning", "Config", _description, _action));
                        imagedetail.Ocr = null;
                    }
                    // Copies the scanner detail's metadata, which UpdateImage may have just
                    // changed. Whatever the incoming AuxImage carried in these two fields is
                    // overwritten.
                    imagedetail.Merchant = this._scannerDetail.MetaMerchant;
                    imagedetail.Ownercode = this._scannerDetail.MetaOwnerCode;
                }
                // Runs for disabled sections too, whereas the main image's Format default applies
                // only when that image is enabled.
                if (string.IsNullOrWhiteSpace(imagedetail.Format))
                {
                    imagedetail.Format = "Tiff";
                }
                // Whole replacement of the baseline AuxImage, so the baseline's disabled state
                // goes whenever an AuxImage section arrives.
                this._currentStartOperationDetail.AuxImage = imagedetail;
                this._loggerWorker.Trace(TRACENAME + "UpdateAuxImage" + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.AuxImage));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateAuxImage Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(imagedetail));
            }
        }

        /// <summary>
        /// Takes the incoming Micr section. It first turns the section off if the scanner's Micr
        /// capability is not available, then replaces a font not listed in the capability detail
        /// with "E13b".
        /// </summary>
        private void UpdateMicr(MicrDetail micrdetail, ref List<ExceptionData> operationexceptions)
        {
            if (micrdetail == null)
                return;
            try
            {
                if (micrdetail.Enabled)
                {
                    if (!this._scannerDetail.CapMicr.Available)
                    {
                        var _description = "Micr is unavailable";
                        var _action = "Setting /StartOperationDetail/Micr/Enabled to 'false'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateMicr [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningMicrUnavailable, "Warning", "Config", _description, _action));
                        micrdetail.Enabled = false;
                    }
                }
                // The font test runs only while Micr is still enabled, so an unavailable
                // capability gives one warning, not two.
                if (micrdetail.Enabled)
                {
                    string _micrdetailcap = this._scannerDetail.CapMicr.Detail;
                    // Substring search in the capability detail. A null Font throws and leaves the
                    // baseline Micr in place. The replacement "E13b" is not itself tested.
                    if (!_micrdetailcap.Contains(micrdetail.Font))
                    {
                        var _description = "Micr Font '" + micrdetail.Font + "' is unavailable - Micr Fonts(" + _micrdetailcap + ")";
                        var _action = "Setting /StartOperationDetail/Micr/Font to 'E13b'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateMicr [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningMicrFontUnavailable, "Warning", "Config", _description, _action));
                        micrdetail.Font = "E13b";
                    }            
                }
                // Whole replacement, so the configured font from the baseline is used only when no
                // Micr section arrives.
                this._currentStartOperationDetail.Micr = micrdetail;
                this._loggerWorker.Trace(TRACENAME + "UpdateMicr" + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.Micr));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateMicr Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(micrdetail));
            }
        }

        /// <summary>
        /// Unlike the replaced sections, Msr is merged: only a non-null Decode is copied into the
        /// existing current Msr, so a section without Decode keeps "Standard".
        /// </summary>
        private void UpdateMsr(MsrDetail msrdetail, ref List<ExceptionData> operationexceptions)
        {
            if (msrdetail == null)
                return;

            try
            {
                // An empty string is not null, so it is copied and replaces "Standard".
                if (msrdetail.Decode != null)
                {
                    this._currentStartOperationDetail.Msr.Decode = msrdetail.Decode;
                }
                this._loggerWorker.Trace(TRACENAME + "UpdateMsr " + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.Msr));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateMsr Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(msrdetail));
            }
        }

        /// <summary>
        /// Print is also merged. A non-null Base64Data is copied into the current Print object that
        /// the baseline created empty, and an empty string counts as non-null.
        /// </summary>
        private void UpdatePrint(PrintDetail printdetail, ref List<ExceptionData> operationexceptions)
        {
            if (printdetail == null)
                return;

            try
            {
                if (printdetail.Base64Data != null)
                {
                    this._currentStartOperationDetail.Print.Base64Data = printdetail.Base64Data;
                }
                this._loggerWorker.Trace(TRACENAME + "UpdatePrint " + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.Print));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdatePrint Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(printdetail));
            }
        }

        /// <summary>
        /// The K2iq section is replaced whole, after turning Enabled off when the scanner lacks K2
        /// detection. Type and the other fields are not checked.
        /// </summary>
        private void UpdateK2iq(K2iqDetail k2iqdetail, ref List<ExceptionData> operationexceptions)
        {
            if (k2iqdetail == null)
                return;

            try
            {
                if (k2iqdetail.Enabled)
                {
                    if (!this._scannerDetail.CapK2Detection.Available)
                    {
                        var _description = "K2iq is unavailable";
                        var _action = "Setting /StartOperationDetail/K2iq/Enabled to 'false'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateK2iq [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningK2iqUnavailable, "Warning", "Config", _description, _action));
                        k2iqdetail.Enabled = false;
                    }
                }
                this._currentStartOperationDetail.K2iq = k2iqdetail;
                this._loggerWorker.Trace(TRACENAME + "UpdateK2iq " + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.K2iq));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateK2iq Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(k2iqdetail));
            }
        }

        /// <summary>
        /// The Display section is replaced whole, after turning Enabled off when the scanner has no
        /// display. Position and data are not checked.
        /// </summary>
        private void UpdateDisplay(DisplayDetail displaydetail, ref List<ExceptionData> operationexceptions)
        {
            if (displaydetail == null)
                return;

            try
            {
                if (displaydetail.Enabled)
                {
                    if (!this._scannerDetail.CapDisplay.Available)
                    {
                        var _description = "Display is unavailable";
                        var _action = "Setting /StartOperationDetail/Display/Enabled to 'false'";
                        this._loggerWorker.LogWarning(TRACENAME + "UpdateDisplay [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                        operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningDisplayUnavailable, "Warning", "Config", _description, _action));
                        displaydetail.Enabled = false;
                    }
                }
                this._currentStartOperationDetail.Display = displaydetail;
                this._loggerWorker.Trace(TRACENAME + "UpdateDisplay " + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.Display));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateDisplay Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(displaydetail));
            }
        }

        /// <summary>
        /// Accepts the incoming clean cycle as is only for a known cycle type. For any other type
        /// it keeps the section but switches off Execute and all three update flags.
        /// </summary>
        private void UpdateCleanCycle(CleanCycleDetail cleancycledetail, ref List<ExceptionData> operationexceptions)
        {
            if (cleancycledetail == null)
                return;

            try
            {
                // The set is built on each call. Membership is exact and case-sensitive, so
                // "paperpath" is not supported, and a null CycleType is simply not found.
                HashSet<string> _cyclesSupported = new HashSet<string>()
                {
                    "PaperPath",
                    "General",
                    "Msr",
                    "Printer",
                    "MainRoller",
                    "FeedRoller"
                };
                if (!_cyclesSupported.Contains(cleancycledetail.CycleType))
                {
                    var _description = "CleanCycle " + cleancycledetail.CycleType + " is unavailable";
                    var _action = "Setting /StartOperationDetail/CleanCycle/Execute etc to 'false'";
                    this._loggerWorker.LogWarning(TRACENAME + "UpdateCleanCycle [Code: Unable] [Description: " + _description + "] [Action: " + _action + "]");
                    operationexceptions.Add(SolveVik.CreateExceptionData(SciExceptionNumber.ConfigWarningCleanCycleUnavailable, "Warning", "Config", _description, _action));
                    // CycleType itself is left as sent, so the stored section names an unsupported
                    // type with nothing to do.
                    cleancycledetail.Execute = false;
                    cleancycledetail.UpdateCycleCount = false;
                    cleancycledetail.UpdateDate = false;
                    cleancycledetail.UpdateDocCount = false;
                }

                // Whole replacement, so a supported section's flags take effect as sent rather
                // than as the baseline set them.
                this._currentStartOperationDetail.CleanCycle = cleancycledetail;
                this._loggerWorker.Trace(TRACENAME + "UpdateCleanCycle " + Environment.NewLine + SolveVik.SerializeObject(this._currentStartOperationDetail.CleanCycle));
            }
            catch (Exception e)
            {
                this._loggerWorker.LogWarning(TRACENAME + "UpdateCleanCycle Failed " + e.Message + Environment.NewLine + SolveVik.SerializeObject(cleancycledetail));
            }
        }
    }
}
