namespace QUARORO.Sci {
	/// <summary>
	/// SCI version may change with new versions of QUARORO.
	/// </summary>
	public enum SciVersion { Major = 1, Minor = 0, Maintenance = 3, Build = 0 }

	#region ISci Interface

	/// <summary>
	/// QUARORO Scanner Interface (SCI) containing the public methods for controlling the scanner.
	/// </summary>
	public interface IDralaBex {
		/// <summary>
		/// Claims the scanner for exclusive use by the requesting user.
		/// Only one user may neogitate with the scanner at a time.
		/// </summary>
		/// <param name="userId">The requesting clinet user's identifier.</param>
		/// <returns>An operation response XML message.</returns>
		string ClaimScanner( string userId, ScannerType scannerType );

		/// <summary>
		/// Starts an operation with the scanner as per the start-of-operation-@(params)
		/// parameters contained in the operation XML input.
		/// </summary>
		/// <param name="userId">The requesting client user's identifier.</param>
		/// <param name="startType">The type of request operation being started.</param>
		/// <param name="operationXml">XML containing the start of operation parameters.</param>
		/// <returns>The start operation response XML.</returns>
		string StartOperation( string userId, StartType startType, string operationXml );

		/// <summary>
		/// Completes an operation with the scanner as per the end-of-operation-@(params)
		/// parameters containd in the operation XML input.
		/// </summary>
		/// <param name="userId">The requesting client user's identifier.</param>
		/// <param name="completeType">The type of request operation being completed.</param>
		/// <param name="details">List of comma seperated key value pairs that may be required when finishing.</param>
		/// <returns>The complete operation response XML.</returns>
		/// <remarks>
		/// Input details may be one but not more than one of each of the following:
		///		'Document Type' = currently supported types; UPC, BCD, EAN, DMX (2D data matrix), PDF417, ID (card), MSR (card)
		///		'ID' = 1 or more alpha-numeric, include for DMX and UPC where the length is ambiguous
		///		'Other' = 1 character, include for UPC ISBN and UPC Supplemental components
		/// </remarks>
		string CompleteOperation( string userId, CompleteType completeType, string details );

		/// <summary>
		/// Applies the "release-back-to-service" command to the scanning system.
		/// </summary>
		/// <param name="userId">The requesting client user's identifier.</param>
		/// <returns>The command response XML.</returns>
		string ReleaseScanner( string userId );

		/// <summary>
		/// Returns the last operation XML message received from the scanning system.
		/// </summary>
		/// <param name="userId">The requesting client user's identifier.</param>
		/// <returns>The command response XML.</returns>
		string GetOperationXml( string userId );

		/// <summary>
		/// Returns any pending responses.
		/// </summary>
		/// <param name="userId">The requesting client user's identifier.</param>
		/// <param name="wait">If true wait until a message is available to return.</param>
		/// <returns>The command response XML.</returns>
		string GetResponseXml( string userId, bool wait );

		/// <summary>
		/// Returns the scanner details as determined by the scanner interface driver.
		/// </summary>
		/// <param name="userId">The requesting user's ID.</param>
		/// <returns>XML containing the scanner details, or empty if no scanner is present.</returns>
		string GetScannerXml( string userId );

		/// <summary>
		/// Returns the state of the SCI.
		/// </summary>
		/// <param name="userId">The requesting user's ID.</param>
		/// <returns>XML containing the current state of the SCI.</returns>
		string GetState( string userId );

		/// <summary>
		/// Returns the SCI version.
		/// </summary>
		/// <returns>SCI version as string in &lt;major&gt;.&lt;minor&gt;.&lt;maintenance&gt; format.</returns>
		string GetSciVersion();

		/// <summary>
		/// Tell the SCI to save these operation parameters to the baseline config.
		/// </summary>
		/// <param name="userId">The requesting user's ID.</param>
		string SetBaselineOperationXml( string userId, string baselineOperationXml );
	}
	#endregion ISci Interface

	#region Start-of-Operation Type Enumeration

	/// <summary>
	/// Enumeration of valid start-type parameters.
	/// </summary>
	public enum StartType {
		/// <summary>
		/// These values are set explicitly and also travel as plain ints through the int overload
		/// of StartOperation. Renumbering or reusing a value changes what existing callers ask for.
		/// Maintenance is 0, so an unset StartType means maintenance rather than no operation.
		/// </summary>
		Maintenance = 0,		// Perform maintenance on the system.
		ScanSingleItem = 1,		// Perform a single document scan.
		ScanDecisionItem = 2,	// Perform a decision (bitonal) image capture.
		ScanBatchItems = 3,		// Perform a batch of documents.
		ScanIdCard = 4,			// Perform an identification card scan request.
		SwipeMsrCard = 5,		// Invoke the magnetic strip reader (MSR).
		Print = 6,				// Print a document.
		PressSignalButton = 7,	// Wait until the signal button is pressed.
		Display = 8,			// Display a document.
		/// <summary>
		/// CleanCycle is 9, the highest start type. A new start type should take the next unused
		/// number, not reuse one of 0 to 9.
		/// </summary>
		CleanCycle = 9,			// Do a cleaning cycle.
	};
	#endregion Start-of-Operation Type Enumeration

	#region Scanner Type Enumeration

	/// <summary>
	/// Scanner type enumeration.
	/// </summary>
	public enum ScannerType {
		/// <summary>
		/// Only AnyScanner has an explicit value. The others take 1 to 4 from their order, with
		/// SolteTec as 1 and QuaroroNetworkScanner as 4. Inserting or reordering a
		/// member shifts every value after it, so new members go at the end.
		/// </summary>
		AnyScanner = 0,			// Use the first available scanner.
		SolteTec,		// Use an QUARORO TP-2 scanner/printer.
		CalnoDor,		// Use an QUARORO simulator.
		QuaroroQcvRs232Scanner,		// Use an QUARORO RS232 QCV-500 scanner/printer.
		/// <summary>
		/// Network is the last member and so the highest value. Callers that check a range should
		/// not assume it will stay the maximum.
		/// </summary>
		QuaroroNetworkScanner,		// Use an QUARORO Network scanner.
	};
	#endregion Scanner Type Enumeration

	#region End-of-Operation Type Enumeration

	/// <summary>
	/// List of end-of-operation types.
	/// </summary>
	public enum CompleteType {
		/// <summary>
		/// The numbering starts at 1, so zero, which is also the default value of a CompleteType,
		/// matches no named member. The int overload of CompleteOperation can receive a zero, and
		/// the receiver must handle it as an unknown type. Later members number themselves by
		/// order: DecisionReject is 2 and PrintWait is 6.
		/// </summary>
		DecisionAccept = 1,		// Accept the decision image.
		DecisionReject,			// Reject the decision image.
		OperationStop,			// Tell the scanner to stop.
		OperationAbort,			// Tell the service to abort.
		ErrorAck,				// Client machine acknowledges.
		/// <summary>
		/// PrintWait is 6, and as the last implicit member it is the place to append new types
		/// without moving existing values.
		/// </summary>
		PrintWait,				// Wait for document.
	};
	#endregion End-of-Operation Type Enumeration

	#region Cleaning Cycle Type Enumeration

	/// <summary>
	/// Types of cleaning cycles.
	/// </summary>
	public enum CleanCycleType {
		/// <summary>
		/// Values run 1 to 6 by order, so MainRoller is 5 and FeedRoller is 6. Zero is not a
		/// member, and new types belong at the end so the stored numbers stay the same.
		/// </summary>
		PaperPath = 1,			// Just paper path.
		General,				// Do general cleaning cycle.
		Msr,					// Clean MSR.
		Printer,				// Clean printer.
		MainRoller,				// Clean printer main roller.
		FeedRoller,				// Clean printer feed roller.
	};
	#endregion Cleaning Cycle Type Enumeration

	#region Operation Command Type Enumeration

	/// <summary>
	/// SCI Operation Commands Types
	/// </summary>
	public enum CommandType {
		/// <summary>
		/// Values run 1 to 3 by order, with BaselineOperation as 3. Zero is not a member, and
		/// reordering renumbers the later commands.
		/// </summary>
		StartOperation = 1,		// Start operation command.
		CompleteOperation,		// Complete operation command.
		BaselineOperation,		// Set baeline initial operation command.
	};
	#endregion Operation Command Type Enumeration
}
