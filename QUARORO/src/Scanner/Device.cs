/*
 * Declares the contract a scanner driver implements: activation, an operation cycle keyed by a
 * start type (setup, begin, wait, complete, end, recover), diagnostics, typed data retrieval and
 * licensing, plus read-only sensor status flags. ScannerAction holds operator-facing messages that
 * pair with fault and outcome conditions.
 */
namespace QUARORO.Scanner
{
	public interface IScannerDevice
	{
		DeviceConfiguration Configuration { get; set; }
		Sci.Xml.ScannerDetail ScannerDetail { get; }
		string ScannerType { get; }
		int ItemScanCount { get; }
		bool DetectedHopperEmpty { get; }
		bool DetectedFeederSensor { get; }
		bool DetectedScannerPresent { get; }
		bool DetectedScannerActive { get; }
		bool DetectedSignalButton { get; }
		bool DetectedDoubleFeed { get; }
		bool DetectedDataLoss { get;	}
		void Activate();
		void Deactivate();
		void OperationSetup(Sci.Xml.StartOperationDetail startoperationdetail);
		void OperationSetup(Sci.Xml.CompleteOperationDetail completeoperationdetail);
		void OperationBegin(Sci.StartType starttype, object[] details);
		void OperationWait(Sci.StartType starttype, object[] details);
		void OperationComplete(Sci.StartType starttype, object[] details);
		bool OperationEnd(Sci.StartType starttype, object[] details);
		void OperationRecover(Sci.StartType starttype);
		/// <summary>
		/// Payload entries are Base64 text, and the result comes back as an array of strings.
		/// </summary>
		string[] IssueDiagnostic(string trace, string id, string action, uint address, string[] base64data);
		/// <summary>
		/// Returns object, so callers must cast the result according to the DeviceDataType they
		/// requested.
		/// </summary>
		object GetData(DeviceDataType devicedatatype, object devicedatadetail, object[] details);
		void License(string licenseid, string hexlicensecode);
	}

	/// <summary>
	/// These are const, so the text is copied into calling assemblies at compile time, and changing
	/// a message requires rebuilding them.
	/// </summary>
	public static class ScannerAction
	{
		public const string ScannerFault = "Check scanner power and connection";
		public const string TrackFault = "Remove any paper from the track";
		public const string MicrFault = "Reorient paper and scan again";
		public const string ImageFault = "Remove paper and scan again";
		public const string PrintFault = "Check printer";
		public const string Cancelled = "Operation cancelled";
		public const string TimeOut = "Try again";
		public const string Terminal = "Cannot continue";
		public const string DataFault = "Check input data";
		public const string ScannerReset = "Reset scanner and try again";
		public const string SpecFault = "Wait for spectrometers to warm up";
		public const string Omit = "Omit";
		public const string Continue = "Operation continuing";
		public const string NoData = "No data returned";
	}

}
