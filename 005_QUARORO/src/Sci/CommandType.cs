// Commands.cs
using QUARORO.Sci;
using QUARORO.Sci.Xml;

namespace QUARORO.Sci
{
	#region Client operation request command types

	/// <summary>
	/// StartOperation - Request a scanner operation
	/// CompleteOperation - Request stop a scanner operation in progress
	/// BaselineOperation - Request to set the baseline operation for the Ready state
	/// </summary>
	public enum CommandType
	{
		StartOperation = 1
		, CompleteOperation = 2
		, BaselineOperation = 3
	}
	
	#endregion
}
