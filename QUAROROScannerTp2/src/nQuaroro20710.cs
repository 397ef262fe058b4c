/*
 * Declares the shapes and numeric codes for talking to a native scanner interface: configuration
 * keys and values, command codes, reply codes and channel states as enums, and the records for
 * images, metadata, MICR, magnetic stripe and OCR results as structs. The structs use C#'s default
 * sequential layout with ANSI strings, so field order, field types and every SizeConst must match
 * the native definitions exactly. Inline strings and arrays are part of each struct's size, and
 * nested structs are embedded by value.
 */
namespace QUARORO.Scanner
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The values are explicit and not contiguous, so they must keep these exact numbers rather
    /// than be reordered or renumbered.
    /// </summary>
    internal enum CfgMicrFontType
    {
        E13b = 14,
        Cmc7 = 12
    }

    internal enum CfgOmniId
    {
        OcrA = 34,
        OcrB = 37
    }

    internal enum CfgTiffEndianType
    {
        Little = 65443,
        Big = 65459
    }

    /// <summary>
    /// Marshaled bool fields default to a 4-byte Win32 BOOL, not one byte. Image is only a raw
    /// pointer: the struct holds no pixel data itself and frees nothing.
    /// </summary>
    public struct EC_IMAGEDATA
    {
        public uint Surface;
        public bool LittleEndian;
        public uint IqaResults;
        public uint ImageWidth;
        public uint ImageHeight;
        public uint ImageSize;
        public IntPtr Image;
    }

    /// <summary>
    /// With ByValTStr, SizeConst counts the terminating null, so Amount holds at most 15 characters
    /// and Micrline at most 127. Longer managed strings are cut when marshaled. VirtualEndorsement
    /// is embedded inline, so any change to that struct changes this one's size.
    /// </summary>
    public struct EC_METADATA
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x10)]
        public string Amount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x20)]
        public string Irn;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x20)]
        public string Merchant;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string Micrline;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x20)]
        public string Ownercode;
        public EC_VIRTUAL_ENDORSEMENT VirtualEndorsement;
    }

    /// <summary>
    /// Ten inline fields of 128 characters each take 1280 bytes under the default ANSI character
    /// set, and each string value keeps at most 127 characters.
    /// </summary>
    public struct EC_MICRDATA
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string RawCodeline;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string AccountNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string Amount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string BankNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string EPC;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string CheckNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string TranCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string TransitNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string OnUs;
    }

    /// <summary>
    /// RawDataPointer is pointer-sized, so this struct's size and field offsets differ between
    /// 32-bit and 64-bit processes. The native side must match the process bitness.
    /// </summary>
    public struct EC_MSR_TRACK
    {
        public IntPtr RawDataPointer;
        public int RawDataSize;
        public bool Parse;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string Data;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string HashData;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string PrimaryAccountNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string ExpirationDate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string ServiceCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string AdditionalData;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string DiscretionaryData;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string FirstName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string MiddleInitial;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x80)]
        public string Surname;
    }

    /// <summary>
    /// ZoneId holds up to 29 characters. ConfidenceResults is a fixed inline block of 256 bytes
    /// rather than a pointer to an array.
    /// </summary>
    public struct EC_OCR_ZONE_RESULTS
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=30)]
        public string ZoneId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst=0x100)]
        public string RecognitionResult;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=0x100, ArraySubType=UnmanagedType.U1)]
        public byte[] ConfidenceResults;
    }

    /// <summary>
    /// Data and DataSize form a pointer and length pair. Copying the data needs both, and the
    /// struct does not own the memory behind Data.
    /// </summary>
    public struct EC_VIRTUAL_ENDORSEMENT
    {
        public bool Enabled;
        public uint ReferenceEdge;
        public uint XOffset;
        public uint YOffset;
        public uint XLength;
        public uint YLength;
        public uint Orientation;
        public uint Type;
        public IntPtr Data;
        public uint DataSize;
    }

    /// <summary>
    /// Config keys use explicit, widely spaced numbers. Values such as CfgMicrFontType or
    /// CfgTiffEndianType appear to go with some of these keys.
    /// </summary>
    internal enum RdmposCfgType
    {
        FrankRegion = 32040,
        OmniRecog = 40230,
        MerchantId = 64800,
        MicrFont = 23850,
        Ocr = 52995,
        Ownercode = 52515,
        TiffEndian = 27945,
        CaptureMode = 28425
    }

    /// <summary>
    /// The codes mix decimal and hex and leave gaps, for example between 21 and 33. Looping over a
    /// numeric range would therefore produce values that are not defined commands.
    /// </summary>
    internal enum RdmposCmdType
    {
        RDMPOS_CMD_SETSTATUS = 20,
        RDMPOS_CMD_CLEARSTATUS = 21,
        RDMPOS_CMD_WAITFOREVENT = 33,
        RDMPOS_CMD_GETSTATUS = 34,
        RDMPOS_CMD_GETMICRDATA = 36,
        RDMPOS_CMD_GETIMAGESTATUS = 37,
        RDMPOS_CMD_GETIMAGEDATA = 38,
        RDMPOS_CMD_CLRSTOREDIMAGES = 39,
        RDMPOS_CMD_GETITEMRECORD = 40,
        RDMPOS_CMD_MODIFYITEMRECORD = 41,
        RDMPOS_CMD_STOREIMAGE = 0x2b,
        RDMPOS_CMD_GETSTOREDIMAGESTATUS = 0x2c,
        RDMPOS_CMD_GETSTOREDIMAGEDATA = 0x2d,
        RDMPOS_CMD_GETPRINTERPASSTHROUGH = 0x2e,
        RDMPOS_CMD_SETPRINTERPASSTHROUGH = 0x2f,
        RDMPOS_CMD_SETREADEREMULATION = 0x3f,
        RDMPOS_CMD_GETCONFIGURATION = 0x40,
        RDMPOS_CMD_SETCONFIGURATION = 0x41,
        RDMPOS_CMD_FTPSENDIMAGES = 0x42,
        RDMPOS_CMD_GETFTPSTATUS = 0x43,
        RDMPOS_CMD_GETOMNIRECOGDATA = 0x47,
        RDMPOS_CMD_GETERRORDETAILS = 0x48,
        RDMPOS_CMD_GETIOCTL = 0x4c,
        RDMPOS_CMD_SETIOCTL = 0x4d,
        RDMPOS_CMD_EJECT = 0x4e,
        RDMPOS_CMD_GETCOMPCAPS = 80,
        RDMPOS_CMD_SETVTCPARAMETERS = 0x51,
        RDMPOS_CMD_GETVTCSTATUS = 0x52,
        RDMPOS_CMD_ABORTVTCDOWNLOAD = 0x54,
        RDMPOS_CMD_EXITTOVTC = 0x55,
        RDMPOS_CMD_EXITTORCP = 0x56,
        RDMPOS_CMD_GETMSRSTATUS = 0x58,
        RDMPOS_CMD_GETMSRDATA = 0x59,
        RDMPOS_CMD_SENDPRTDATA = 0x69,
        RDMPOS_CMD_GETPRTSTATUS = 0x6a,
        RDMPOS_CMD_SENDENDDATA = 0x6b,
        RDMPOS_CMD_RESETENDORSERINKLEVEL = 0x6c,
        RDMPOS_CMD_GETENDORSERINKLEVEL = 0x6d,
        RDMPOS_CMD_PURGEENDORSER = 110,
        RDMPOS_CMD_INVALID = 0x7d
    }

    /// <summary>
    /// Success is 0x10, not zero. Zero is RDMPOS_REPLYERR_UNKNOWN, so a result must be compared
    /// with RDMPOS_OK. A default or uninitialised value reads as the unknown error rather than as
    /// success.
    /// </summary>
    internal enum RdmposReplyType
    {
        RDMPOS_NONSCANNERFAILURE = -1,
        RDMPOS_REPLYERR_UNKNOWN = 0,
        RDMPOS_OK = 0x10,
        RDMPOS_REPLYERR_NOCMD = 0xd1,
        RDMPOS_REPLYERR_TIMEOUT = 0xd4,
        RDMPOS_REPLYERR_UNDEFINED_CMD = 0xdf,
        RDMPOS_REPLYERR_UNAVAILABLE = 0xd3,
        RDMPOS_REPLYERR_CFG = 220,
        RDMPOS_REPLYERR_OUTOFRANGE = 0xdd
    }

    /// <summary>
    /// The members run from 1 to 6 with no zero member, so default(RdmposStat) names no defined
    /// state.
    /// </summary>
    internal enum RdmposStat
    {
        RDMPOS_CHSTAT_POWERUP = 1,
        RDMPOS_CHSTAT_STANDBY = 2,
        RDMPOS_CHSTAT_PURGE = 3,
        RDMPOS_CHSTAT_DONE = 4,
        RDMPOS_CHSTAT_PURGEMSR = 5,
        RDMPOS_CHSTAT_LAUNCHBUTTON = 6
    }
}
