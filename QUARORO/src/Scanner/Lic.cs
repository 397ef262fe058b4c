/*
 * Lists licensable features and the capability codes that identify scanner hardware components.
 */
namespace QUARORO.Scanner
{
	public enum LicenseType
	{
		OcrANumeric = 0,
		OcrAAlphaNumeric = 1,
		OcrBAlphaNumeric = 2,
		HighspeedBatch = 3,
		BatchFeedRate30 = 4,
		BatchFeedRate60 = 5,
		BatchFeedRate90 = 6
	}

    /// <summary>
    /// These enum coordinate with enum values in the scan devices
    /// </summary>
	public enum DevCapType
	{
		/// <summary>
		/// None is -1, so a default-initialised DevCapType reads as BOARD (0) rather than None.
		/// </summary>
		None = -1,
		BOARD = 0,
		CARDSCAN = 1,
		CPU = 2,
		DPDI = 3,
		DSP = 4,
		ENDORSER = 5,
		FEEDER = 6,
		FRANKER = 7,
		IMAGER = 8,
		LAUNCH_BUTTON = 9,
		MICR = 10,
		MODEL = 11,
		MODEM = 12,
		MSR = 13,
		NETWORK = 14,
		PRINTER = 15,
		SERIAL = 16,
		SERIALNO = 17,
		STORAGE = 18,
		UIM = 19,
		USB = 20,
		CIS_TYPE = 21,
		FD_SPECT = 22
	}
}
