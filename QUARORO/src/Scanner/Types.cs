// Sci.Types.cs

using QUARORO.Sci.Xml;

namespace QUARORO.Scanner
{
	#region Device information and parameter types

    /// <summary>
    /// Device operations are one type of command that can be sent to the device
    /// </summary>
	public enum DeviceOperationType
	{
		Scan = 0x1000
		, ScanItem = 0x1100
		, ScanCard = 0x1200
		, ScanDecision = 0x1300
		, ImageFront = 0x0001
		, ImageBack = 0x0002
		, AuxImageFront = 0x0004
		, AuxImageBack = 0x0008
		, Micr = 0x0010
		, ReferenceImage = 0x0020
		, AssistImage = 0x0040
		, Msr = 0x0200
		, Print = 0x0300
		, Signal = 0x0400
		, Display = 0x0500
	}

    /// <summary>
    /// Device data types are another type of command that can be sent to the device
    /// </summary>
	public enum DeviceDataType
	{
		Scanner = 0
		, Micr = 1
		, Image = 2
		, Ocr = 3
		, Msr = 4
		, K2iq = 5
		, CleanCycle = 6
		, Display = 7
	}

	#endregion
}
