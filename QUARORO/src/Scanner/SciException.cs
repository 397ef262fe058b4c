/*
 * Defines the exception types and numeric constants used to report scanner problems. SciException
 * carries the five fields of a client-facing error, and its Description is also used as the base
 * Message. ScannerException carries only a message and a suggested action. SciExceptionCode holds
 * three independent groups of small codes. SciExceptionNumber holds the 16-bit report numbers:
 * their high hex digit gives the kind (0x0xxx information and warnings, 0x1xxx config error,
 * 0x2xxx scanner error, 0x3xxx data error), and their middle digits often follow the
 * SciExceptionCode values.
 */
using System;
using Exception = System.Exception;

namespace QUARORO.Scanner
{
    /// <summary>
    /// An SCI error as reported to the client: its number, level, code, description and action
    /// become one ExceptionData of the response.
    /// </summary>
    public class SciException : Exception
    {
        /// <summary>
        /// Description is passed to the base constructor as well, so Message and Description always
        /// hold the same text.
        /// </summary>
        public SciException(int number, string level, string code, string description, string action)
            : base(description)
        {
            Number = number;
            Level = level;
            Code = code;
            Description = description;
            Action = action;
        }

        /// <summary>
        /// These properties are set only in the constructor.
        /// </summary>
        public int Number { get; private set; }
        public string Level { get; private set; }
        public string Code { get; private set; }
        public string Description { get; private set; }
        public string Action { get; private set; }
    }

    /// <summary>
    /// A device fault with the action the user should take.
    /// </summary>
    public class ScannerException : Exception
    {
        public ScannerException(string message, string action)
            : base(message)
        {
            Action = action;
        }

        public string Action { get; private set; }
    }

    public sealed class SciExceptionCode
    {
        /// <summary>
        /// Warning reasons 0-4. Each group in this class restarts at 0, so a value has meaning only
        /// within its group. ScannerWarningOperation numbers are 0x0200 plus these values, e.g.
        /// DoubleFeed 1 gives 0x0201.
        /// </summary>
        public const int Stopped = 0x00000000;
        public const int DoubleFeed = 0x00000001;
        public const int Timeout = 0x00000002;
        public const int DataLoss = 0x00000003;
        public const int Temp = 0x00000004;

        /// <summary>
        /// Data source categories 0-5. Data error numbers put the category in the second hex digit:
        /// Micr 1 gives 0x3010, Ocr 3 gives 0x3030, K2iq 5 gives 0x3050.
        /// </summary>
        public const int Scanner = 0x00000000;
        public const int Micr = 0x00000001;
        public const int Image = 0x00000002;
        public const int Ocr = 0x00000003;
        public const int Msr = 0x00000004;
        public const int K2iq = 0x00000005;

        /// <summary>
        /// Operation stages 0-5, which line up with the ScannerErrorOperation numbers.
        /// </summary>
        public const int Unavailable = 0x00000000;
        public const int Begin = 0x00000001;
        public const int Wait = 0x00000002;
        public const int Complete = 0x00000003;
        public const int End = 0x00000004;
        public const int Recover = 0x00000005;
    }

    public sealed class SciExceptionNumber
    {
        public const int Information = 0x0000;

        /// <summary>
        /// Config warnings are grouped by feature in the second hex digit (0x011x MICR, 0x012x
        /// physical endorsement, 0x013x double feed and so on), and the low digit picks the
        /// condition. 0x01ff is the catch-all for an unrecognised setting.
        /// </summary>
        public const int ConfigWarning = 0x0100;
        public const int ConfigWarningStartTimeoutTooSmall = 0x0100;
        public const int ConfigWarningStartTimeoutTooLarge = 0x0101;
        public const int ConfigWarningStartTimeoutNotSupported = 0x0102;
        public const int ConfigWarningStartImageDataPathNotFound = 0x0103;

        public const int ConfigWarningMicrUnavailable = 0x0110;
        public const int ConfigWarningMicrFontUnavailable = 0x0111;

        public const int ConfigWarningPhysicalEndorsementUnavailable = 0x0120;
        public const int ConfigWarningPhysicalEndorsementMissingData = 0x0121;
        public const int ConfigWarningPhysicalEndorsementInvalidEdge = 0x0122;

        public const int ConfigWarningDoubleFeedDetectionUnavailable = 0x0130;

        public const int ConfigWarningFrankUnavailable = 0x0140;
        public const int ConfigWarningFrankRegionTooShort = 0x0141;

        public const int ConfigWarningVirtualEndorsementUnavailable = 0x0150;
        public const int ConfigWarningVirtualEndorsementMissingData = 0x0151;

        public const int ConfigWarningImageColorUnavailable = 0x0160;
        public const int ConfigWarningImageSurfaceUnavailable = 0x0161;
        public const int ConfigWarningImageResolution100Unavailable = 0x0162;
        public const int ConfigWarningImageResolution300Unavailable = 0x0163;
        public const int ConfigWarningImageResolution400Unavailable = 0x0164;
        public const int ConfigWarningImageResolution600Unavailable = 0x0165;
        public const int ConfigWarningImageIqaUnavailable = 0x0166;
        public const int ConfigWarningImageOcrFontUnavailable = 0x0167;

        /// <summary>
        /// The auxiliary image warnings mirror the image warnings 0x0160-0x0167, with the second
        /// digit raised from 6 to 7.
        /// </summary>
        public const int ConfigWarningAuxImageColorUnavailable = 0x0170;
        public const int ConfigWarningAuxImageSurfaceUnavailable = 0x0171;
        public const int ConfigWarningAuxImageResolution100Unavailable = 0x0172;
        public const int ConfigWarningAuxImageResolution300Unavailable = 0x0173;
        public const int ConfigWarningAuxImageResolution400Unavailable = 0x0174;
        public const int ConfigWarningAuxImageResolution600Unavailable = 0x0175;
        public const int ConfigWarningAuxImageIqaUnavailable = 0x0176;
        public const int ConfigWarningAuxImageOcrUnavailable = 0x0177;

        public const int ConfigWarningK2iqUnavailable = 0x0180;

        public const int ConfigWarningCleanCycleUnavailable = 0x0190;
        public const int ConfigWarningDisplayUnavailable = 0x0190;

        public const int ConfigWarningNotRecognized = 0x01ff;

        /// <summary>
        /// Scanner warnings. Group bases such as this one equal the first member of their group.
        /// </summary>
        public const int ScannerWarning = 0x0200;

        public const int ScannerWarningMaintenanceScannerSerialNumber = 0x0200;
        public const int ScannerWarningMaintenanceLicense = 0x0201;
        public const int ScannerWarningMaintenanceDiagnostic = 0x0202;

        public const int ScannerWarningOperationStopped = 0x0200;
        public const int ScannerWarningOperationDoubleFeed = 0x0201;
        public const int ScannerWarningOperationTimeout = 0x0202;
        public const int ScannerWarningOperationDataLoss = 0x0203;
        public const int ScannerWarningOperationSpecTemp = 0x0204;

        public const int DataWarning = 0x0300;

        /// <summary>
        /// Built as 0x0300, plus Msr (4) times 0x10, plus 1, following the data category layout.
        /// </summary>
        public const int DataWarningMsrMissing = 0x0341;

        /// <summary>
        /// Error ranges repeat the warning layout with the leading hex digit set: 0x1000 config,
        /// 0x2000 scanner, 0x3000 data.
        /// </summary>
        public const int ConfigError = 0x1000;

        public const int ScannerError = 0x2000;

        public const int ScannerErrorMaintenanceFailed = 0x2000;

        /// <summary>
        /// Operation errors 0x2000-0x2005 line up with the SciExceptionCode stage values 0-5 added
        /// to 0x2000.
        /// </summary>
        public const int ScannerErrorOperationUnavailable = 0x2000;
        public const int ScannerErrorOperationBegin = 0x2001;
        public const int ScannerErrorOperationWait = 0x2002;
        public const int ScannerErrorOperationComplete = 0x2003;
        public const int ScannerErrorOperationEnd = 0x2004;
        public const int ScannerErrorOperationRecover = 0x2005;
        /// <summary>
        /// 0x2006 is one past the last stage value.
        /// </summary>
        public const int ScannerErrorOperationDoubleFeed = 0x2006;

        public const int ScannerErrorPressSignalButtonBegin = 0x2071;

        /// <summary>
        /// Connect and activate failures sit high in the scanner error range at 0x2097-0x2098, as
        /// the data exceptions do at 0x3097-0x3099.
        /// </summary>
        public const int ScannerErrorExceptionConnect = 0x2097;
        public const int ScannerErrorExceptionActivate = 0x2098;

        public const int DataError = 0x3000;

        /// <summary>
        /// Each data category starts at its base with Failed, followed where defined by Missing and
        /// Rejects, e.g. OCR 0x3030 failed, 0x3031 missing, 0x3032 rejects.
        /// </summary>
        public const int DataErrorMicrFailed = 0x3010;
        public const int DataErrorMicrMissing = 0x3011;
        public const int DataErrorMicrRejects = 0x3012;

        public const int DataErrorImageFailed = 0x3020;
        public const int DataErrorImageMissing = 0x3021;

        public const int DataErrorOcrFailed = 0x3030;
        public const int DataErrorOcrMissing = 0x3031;
        public const int DataErrorOcrRejects = 0x3032;
        public const int DataErrorOcrInvalidLicense = 0x3033;

        public const int DataErrorMsrFailed = 0x3040;

        public const int DataErrorK2iqFailed = 0x3050;
        public const int DataErrorK2iqMissing = 0x3051;

        public const int DataErrorExceptionInvalidScannerSerialNumber = 0x3097;
        public const int DataErrorExceptionDeserialize = 0x3098;
        public const int DataErrorExceptionMalformedResponse = 0x3099;
    }
}
