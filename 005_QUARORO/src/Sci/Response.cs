// Response.cs 
using QUARORO.Sci;

namespace QUARORO.Sci
{
	#region Response types

	/// <summary>
	/// Scanner start types 
	/// </summary>
	public enum StartType
	{ 
		Maintenance = 0
		, ScanSingleItem = 1
		, ScanDecisionItem = 2
		, ScanBatchItems = 3
		, ScanIdCard = 4
		, SwipeMsrCard = 5
		, Print = 6
		, PressSignalButton = 7
		, Display = 8
		, CleanCycle = 9
	}

    /// <summary>
    /// Scanner complete types
    /// </summary>
	public enum CompleteType 
	{ 
		DecisionAccept = 1
		, DecisionReject = 2
		, OperationStop = 3
		, OperationAbort = 4
		, ErrorAck = 5
		, PrintWait = 6
	}
	
	#endregion
}
