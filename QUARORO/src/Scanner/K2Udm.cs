/*
 * Declares the value types and enums that describe a captured image: its attached parameters,
 * surface, capture kind, color mode, outcome flags, JPEG quality and size limits, and virtual
 * endorsement placement.
 */
using System;

namespace QUARORO.Scanner
{
    /// <summary>
    /// Detail attached to each image results
    /// </summary>
	public struct ImageDataParams
	{
		public string ScannerSerialNumber;
		public string Irn;
		public string MicrLine;
		public string KeyedAmount;
		public string Merchant;
		public string OwnerCode;
		public bool IsCardScan;
		public uint Surface;
		public uint Resolution;
		public uint Color;
		public bool IsCompressed;
		public bool IsIqa;
		public bool IsIntel;
		public string Firmware;
		public int ThresholdId;
		public OcrZoneResults[] OcrResults;
		public JpegConstraints JpegConstraints;
		public VirtualEndorsement VirtualEndorsement;
	}

	public enum ImageSurfaceType 
	{ 
		Front = 0,
		Back = 1,
		Reference = 2,
		AuxFront = 3, 
		AuxBack = 4 
	}

	public enum K2CaptureType
	{
		/// <summary>
		/// None is -1, so an unset field of this type defaults to Normal (0), not None.
		/// </summary>
		None = -1
		, Normal = 0
		, ReferenceItem = 1
		, BlackReference = 2
		, WhiteReference = 3
		, Stationary = 4
		, K2ReferenceItem = 5
		, PointUpdate = 6
	}

	public enum ImageColorType { Raw = 0, Bilevel = 1, Gray = 2, Rgb = 3 }

	public enum ImageResultType
	{
		/// <summary>
		/// The failures are distinct powers of two, so they combine bitwise. For example,
		/// JpegTooBig | ImageTooDark gives 6, and Success is 0, meaning no bit is set.
		/// </summary>
		Success = 0
		, JpegTooSmall = 1
		, JpegTooBig = 2
		, ImageTooDark = 4
		, ImageTooLight = 8
		, Failed = 16
		, VirtualEndorseFailed = 32
	}

	public struct JpegConstraints
	{
		public uint Quality;
		public uint QualityMin;
		public uint QualityMax;
		public uint SizeMin;
		public uint SizeMax;
		public bool Enabled;
	}

	public struct VirtualEndorsement
	{
		public bool Enabled;
		public int ReferenceEdge;
		public int XOffset;
		public int YOffset;
		public int XLength;
		public int YLength;
		public int Orientation;
		public int Type;
		public string Base64Data;
	}

	public enum EndorsementEdgeType { Lead = 0, Trail = 1 }

	/// <summary>
	/// Numbering starts at 1, so default(EndorsementType) is 0, which names no member.
	/// </summary>
	public enum EndorsementType { Standard = 1, Bold = 2, EightPoint = 3, TenPoint = 4, TwelvePoint = 5, Logo = 6 }
}
