/*
 * Managed layouts for structures passed across the native marshalling boundary: image data, MSR
 * tracks, endorsement bitmaps, JPEG settings, metadata, MICR data, OCR zones and virtual
 * endorsement. None of the structs declares [StructLayout], so each uses the C# defaults of
 * sequential layout and Ansi strings, and field order fixes the native offsets. Fixed strings and
 * arrays are inlined through MarshalAs, and nested structs are embedded by value. Variable-size
 * payloads travel as an IntPtr paired with a size field.
 */
using System;
using System.Runtime.InteropServices;

namespace QUARORO.Scanner
{
    public struct ECX_IMAGEDATA
    {
        public uint Surface;
        public uint Targetdpi;
        /// <summary>
        /// bool fields marshal by default as a 4-byte Win32 BOOL, not a single byte, and the same
        /// holds for every bool in this file.
        /// </summary>
        public bool LittleEndian;
        public bool CardScan;
        public uint IqaResults;
        public uint Color;
        public bool Compressed;
        public int ThresholdId;
        /// <summary>
        /// Jpeg is embedded inline, so its eight fields shift the offsets of ImageWidth and every
        /// field after it.
        /// </summary>
        public ECX_JPEG_PROPERTIES Jpeg;
        public uint ImageWidth;
        public uint ImageHeight;
        public uint ImageSize;
        /// <summary>
        /// Marshalling copies only this address, not the ImageSize bytes behind it, so that memory
        /// must stay valid while the struct is in use.
        /// </summary>
        public IntPtr Image;
    }

    public struct ECX_MSR_TRACK
    {
        /// <summary>
        /// Points to RawDataSize bytes that are not copied with the struct.
        /// </summary>
        public IntPtr RawDataPointer;
        public int RawDataSize;
        public bool Parse;

        /// <summary>
        /// Each 128-char ByValTStr is an inline Ansi buffer that holds at most 127 characters plus
        /// a terminator. Longer strings are truncated when marshalled to native.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Data;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string PrimaryAccountNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string ExpirationDate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string ServiceCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string AdditionalData;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DiscretionaryData;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string FirstName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string MiddleInitial;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Surname;

    }

    public struct ECX_ENDORSE_BMP
    {
        /// <summary>
        /// Only the pointer is marshalled, with BmpSize giving the size of its payload.
        /// </summary>
        public IntPtr Bmp;
        public int BmpSize;
    }

    public struct ECX_JPEG_PROPERTIES
    {
        public uint JpegQuality;
        public uint JpegConstraintQuality;
        public uint JpegConstraintQualityMin;
        public uint JpegConstraintQualityMax;
        public uint JpegConstraintSizeMin;
        public uint JpegConstraintSizeMax;
        public int JpegConstraintResult;
        public bool JpegConstraintEnabled;
    }
    public struct ECX_METADATA
    {
        /// <summary>
        /// Buffer sizes differ per field and include the terminator, so Amount holds at most 15
        /// characters and ScannerSerialNumber at most 19.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Amount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Irn;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Merchant;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Micrline;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string Ownercode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string Firmware;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string ScannerSerialNumber;
        /// <summary>
        /// Embeds ten ECX_OCR_ZONE_RESULTS inline. When marshalled to native, the array must have
        /// exactly 10 elements or the marshaller throws.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public ECX_OCR_ZONE_RESULTS[] OcrZoneResults;
        public ECX_VIRTUAL_ENDORSEMENT VirtualEndorsement;
    }
    public struct ECX_MICRDATA
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string RawCodeline;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string AccountNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Amount;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string BankNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string EPC;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string SerialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string CheckNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string TranCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string TransitNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string OnUs;
        /// <summary>
        /// Here the size comes before its pointer, the reverse of the other pointer and size pairs
        /// in this file.
        /// </summary>
        public uint WaveformSize;
        public IntPtr Waveform;
    }
    /// <summary>
    /// This struct shares fields with ECX_OCR_ZONE_RESULTS, but in a different order and with int
    /// instead of uint for OmniFont. The two layouts are therefore not interchangeable.
    /// </summary>
    public struct ECX_OCR_ZONE
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string ZoneId;
        public int OmniFont;
        public int X;
        public int Y;
        public int W;
        public int H;
        public int Orientation;
        public uint ResultLength;
        public uint OptionsResults;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string RecognitionResult;
        /// <summary>
        /// Inlined as 256 single bytes, so the array must have exactly 256 elements when marshalled
        /// to native.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.U1)]
        public byte[] ConfidenceResults;
    }

    public struct ECX_OCR_ZONE_RESULTS
    {
        public bool Enabled;
        public uint OmniFont;
        public uint ResultLength;
        public uint OptionsResults;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string Id;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string RecognitionResult;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256, ArraySubType = UnmanagedType.U1)]
        public byte[] ConfidenceResults;
    }

    public struct ECX_VIRTUAL_ENDORSEMENT
    {
        public bool Enabled;
        public uint ReferenceEdge;
        public uint XOffset;
        public uint YOffset;
        public uint XLength;
        public uint YLength;
        public uint Orientation;
        public uint Type;
        /// <summary>
        /// Data is marshalled as a bare address, with DataSize giving the size of what it points
        /// to.
        /// </summary>
        public IntPtr Data;
        public uint DataSize;
    }
}
