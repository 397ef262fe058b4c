/*
 * Fixed numeric codes for the scanner's commands, replies, agent results, diagnostics,
 * configuration keys and values, firmware download and buffer selection. Every member carries an
 * explicit value, so adding a member never shifts an existing code. The enums have no access
 * modifier, so they are internal to the assembly. The same number appears in more than one enum,
 * so a raw value only means something once it is cast to the right type.
 */
namespace QUARORO.Scanner
{
    //Device Request Types
    enum RdmposCmdType
    {
        //General commands
        RDMCMD_GEN_RESET = 0,
        /// <summary>
        /// General commands take 0 to 2, and each later group starts on a multiple of 32: scanner
        /// at 64, MSR at 96, printer at 128 and button at 160.
        /// </summary>
        RDMCMD_GEN_ACK_RESET = 1,
        RDMCMD_GEN_GET_CAPABILITIES = 2,

        //Scanner specific commands
        RDMCMD_SCAN_FEED_ITEM = 64,
        /// <summary>
        /// Scanner commands run from 64 to 74 with no gaps.
        /// </summary>
        RDMCMD_SCAN_WAIT = 65,
        RDMCMD_SCAN_CLEAR_ERROR = 66,
        RDMCMD_SCAN_EJECT = 67,
        RDMCMD_SCAN_END_SCAN = 68,
        RDMCMD_SCAN_SETCONFIGURATION = 69,
        RDMCMD_SCAN_GETCONFIGURATION = 70,
        RDMCMD_SCAN_STATUS_INDICATION = 71,
        RDMCMD_SCAN_RESETENDINKLEVEL = 72,
        RDMCMD_SCAN_GETENDINKLEVEL = 73,
        RDMCMD_SCAN_PURGE_ENDORSER = 74,

        //MSR commands
        RDMCMD_MSR_ENABLE = 96,
        RDMCMD_MSR_WAIT = 97,
        RDMCMD_MSR_RESET = 98,

        //Printer commands
        RDMCMD_PRINTER_WRITE = 128,
        RDMCMD_PRINTER_WAIT = 129,
        RDMCMD_PRINTER_RESET = 130,

        //Button commands
        RDMCMD_BUTTON_WAIT = 160,
        RDMCMD_BUTTON_RESET = 161
    }

    // Device Reply Types
    enum RdmposReplyType
    {
        /// <summary>
        /// 16 is 0x10, so the two OK replies sit next to each other at 0x10 and 0x11.
        /// </summary>
        RDMPOS_OK = 16,
        RDMCMD_REPLY_OK_NO_ENDORSER = 0x11,
        /* default timeout */
        RDMCMD_REPLY_TIMEOUT = 0x20,

        /* Errors */
        RDMCMD_REPLYERR_INCOMPLETE = 0xD1,
        /// <summary>
        /// 0xD1 to 0xD4 are 209 to 212, the same numbers as RDMCMD_FD_GET_CORE through
        /// RDMCMD_FD_CAL_RECORD_WRITE in RdmposFdCmdType.
        /// </summary>
        RDMCMD_REPLYERR_INVALID_STATE = 0xD2,
        RDMCMD_REPLYERR_ID_IMAGING_NOT_AVAIL = 0xD3,
        RDMCMD_REPLYERR_MSR_DATA_NOT_AVAIL = 0xD4,

        /* Generic errors */
        RDMCMD_REPLYERR_ERROR = 0xDC,
        /// <summary>
        /// 0xDC, 0xDD and 0xDF are 220, 221 and 223. 0xDE has no member, so Enum.IsDefined returns
        /// false for 222 and ToString returns just the number.
        /// </summary>
        RDMCMD_REPLYERR_INVALID_PARAMETER = 0xDD,
        RDMCMD_REPLYERR_UNDEFINED_CMD = 0xDF,

        /* Driver Errors */
        RDMCMD_REPLYERR_COMMUNICATION = 0x98,
        /// <summary>
        /// 0x98 and 0x99 are 152 and 153, which is below the 0xD1 to 0xDF device error range.
        /// </summary>
        RDMCMD_REPLYERR_UNKNOWN = 0x99
    }

    /* DevSim Agent Reply Types */
    enum AgentDllReplyType
    {
        /// <summary>
        /// All agent codes are negative and run from -1 to -37 with no gaps, so none of them equals
        /// a non-negative device reply code held in the same int.
        /// </summary>
        RDMSIMAGENT_FAIL = -1,
        RDMSIMAGENT_ERR_INVALID_PARAMS = -2,
        RDMSIMAGENT_ERR_UNINIT = -3,
        RDMSIMAGENT_ERR_FPGA_CONFIG = -4,
        RDMSIMAGENT_ERR_FW_CONFIG = -5,
        RDMSIMAGENT_ERR_USB_TX_TIMEOUT = -6,
        RDMSIMAGENT_ERR_USB_RX_TIMEOUT = -7,
        RDMSIMAGENT_ERR_USB_WAIT_TIMEOUT = -8,
        RDMSIMAGENT_ERR_MORE_DATA = -9,
        RDMSIMAGENT_ERR_UNKNOWN_BOARD_ID = -10,
        RDMSIMAGENT_ERR_MULTIPLE_AGENTS = -11,
        RDMSIMAGENT_ERR_SYSTEM = -12,
        RDMSIMAGENT_ERR_USB_ENDPOINT = -13,
        RDMSIMAGENT_ERR_USB_FULL_SPEED = -14,
        RDMSIMAGENT_ERR_USB_LOW_BANDWIDTH = -15,
        RDMSIMAGENT_ERR_NO_DEVICE = -16,
        RDMSIMAGENT_ERR_REPLY_CHECKSUM = -17,
        RDMSIMAGENT_ERR_REPLY_COMMAND = -18,
        RDMSIMAGENT_ERR_REPLY_ECHO = -19,
        RDMSIMAGENT_ERR_MULTIPLE_DEVICES = -20,
        RDMSIMAGENT_ERR_USB_DISCONNECT = -21,
        RDMSIMAGENT_ERR_DATA_NOT_READY = -22,
        RDMSIMAGENT_ERR_BUFFER_NOT_ACTIVE = -23,
        RDMSIMAGENT_ERR_NO_FDM = -24,
        RDMSIMAGENT_ERR_FDM_UNINIT = -25,
        RDMSIMAGENT_ERR_FDM_FILE_OPEN = -26,
        RDMSIMAGENT_ERR_FDM_REENUM_FAIL = -27,
        RDMSIMAGENT_ERR_FLASH_ERASE = -28,
        RDMSIMAGENT_ERR_FLASH_ADDR_OUTOFRANGE = -29,
        RDMSIMAGENT_ERR_FLASH_WRITE = -30,
        RDMSIMAGENT_ERR_CRC_MISMATCH = -31,
        RDMSIMAGENT_ERR_BAD_FORMAT = -32,
        RDMSIMAGENT_ERR_DECRYPTION = -33,
        RDMSIMAGENT_ERR_OTP_OVER = -34,
        RDMSIMAGENT_ERR_KEY_UPDATE = -35,
        RDMSIMAGENT_ERR_SREC_KEY_NOT_PRESENT = -36,
        RDMSIMAGENT_ERR_SWITCH_TO_RCP = -37
    }

    // RDMPOS_DIAGPKT types
    enum RdmposDiagCmdType
    {
        /// <summary>
        /// The codes run 32 to 45 with no gaps, then jump to 49. 32 also equals
        /// RDMCMD_REPLY_TIMEOUT (0x20) in RdmposReplyType.
        /// </summary>
        RDMCMD_DIAG_EEPROM_READ = 32,
        RDMCMD_DIAG_EEPROM_WRITE = 33,
        RDMCMD_DIAG_FPGA_READ = 34,
        RDMCMD_DIAG_FPGA_WRITE = 35,
        RDMCMD_DIAG_BEEPER = 36,
        RDMCMD_DIAG_FIRE_FEED_SOLENOID = 37,
        RDMCMD_DIAG_IMAGE_CCDDUMP = 38,
        RDMCMD_DIAG_LED = 39,
        RDMCMD_DIAG_MICR_BKGRND = 40,
        RDMCMD_DIAG_OPERATING_MODE_EMC = 41,
        RDMCMD_DIAG_REINITIALIZE = 42,
        RDMCMD_DIAG_SET_VC = 43,
        RDMCMD_DIAG_FIRE_FRANK_SOLENOID = 44,
        RDMCMD_DIAG_MOVE_DOCUMENT = 45,
        RDMCMD_DIAG_CLEAN_DRIVE = 49
    }

    //RDMPOS_CFGPKT types
    enum RdmposCfgType
    {
        /// <summary>
        /// The values are not in sequence. The underlying type is int, but 52515, 64800 and 52995
        /// exceed 32767, so narrowing them to a signed 16-bit type would make them negative.
        /// </summary>
        MicrFont = 23850,
        Ownercode = 52515,
        MerchantId = 64800,
        Ocr = 52995,
        FrankRegion = 32040,
        DoubleFeedLevel = 7470,
        TiffEndian = 27945,
        License = 19755
    }

    // Defining the CfgMicrFontType
    enum CfgMicrFontType
    {
        /// <summary>
        /// Only 12 and 14 are defined. Casting any other integer to this type still succeeds, so an
        /// Enum.IsDefined check is needed to reject such a value.
        /// </summary>
        Cmc7 = 12,
        E13b = 14
    }

    // Defining the CfgTiffEndianType
    enum CfgTiffEndianType
    {
        /// <summary>
        /// Both values fit in an unsigned 16-bit range but exceed the signed 16-bit maximum.
        /// </summary>
        Little = 65443,
        Big = 65459
    }

    //Firmware download types
    enum RdmposFdCmdType
    {
        //DEVSIM_FWDOWNLOAD
        RDMCMD_FD_FLASH_BEGIN = 1,
        /// <summary>
        /// The first group runs 1 to 5. The second runs 192 to 198 and resumes at 209 to 217, so
        /// 199 to 208 have no member.
        /// </summary>
        RDMCMD_FD_FLASH_WRITE = 2,
        RDMCMD_FD_FLASH_END = 3,
        RDMCMD_FD_BOOT_RCP = 4,
        RDMCMD_FD_PING = 5,
        //RDMPOS_FWDL
        RDMCMD_FD_CAPTURE = 192,
        RDMCMD_FD_ABORT = 193,
        RDMCMD_FD_WAIT = 194,
        RDMCMD_FD_GET_RESULTS = 195,
        RDMCMD_FD_CLR_ERROR = 196,
        RDMCMD_FD_RESET = 197,
        RDMCMD_FD_GET_DEVINFO = 198,
        RDMCMD_FD_GET_CORE = 209,
        RDMCMD_FD_DELETE_CORE = 210,
        RDMCMD_FD_CAL_RECORD_READ = 211,
        RDMCMD_FD_CAL_RECORD_WRITE = 212,
        RDMCMD_FD_REINITIALIZE = 213,
        RDMCMD_FD_REPLAY = 214,
        RDMCMD_FD_FORCE_DUMP = 215,
        RDMCMD_FD_RAW_SCANLINE = 216,
        RDMCMD_FD_SET_LED_LEVELS = 217,
    }

    /// <summary>
    /// Each non-zero member is a distinct power of two from 1 to 64, so buffers combine with
    /// bitwise OR. For example, ImageFrontBuffer | ImageBackBuffer is 3. The enum lacks [Flags], so
    /// ToString on 3 prints "3" rather than the member names.
    /// </summary>
    enum DataBufferType
    {
        /// <summary>
        /// Because None is 0, a test such as (value &amp; MicrBuffer) != 0 works for each buffer,
        /// but None can only be detected with equality.
        /// </summary>
        None = 0,
        //RDMPOS_DESKEW_IMAGE
        ImageFrontBuffer = 1,
        ImageBackBuffer = 2,
        // RDMPOS_DESKEW_AUX_IMAGE
        AuxImageFrontBuffer = 4,
        AuxImageBackBuffer = 8,
        // RDMPOS_MICR_MAGNETS
        MicrBuffer = 16,
        // RDMPOS_REFERENCE_IMAGE
        ReferenceImageBuffer = 32,
        // RDMPOS_SCAN_PHOTO_THRESHOLD / RDMPOS_REFERENCE_IMAGE_THRESHOLD / RDMPOS_IQA_TRIANGLE
        AssistBuffer = 64,
    }
}
