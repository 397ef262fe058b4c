using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace QUARORO.Sci {
	#region INorriTra Interface

	/// <summary>
	/// NorriTra interface containing the public methods for controlling the scanner.
	/// In addition to the scanner control methods, this interface also supports methods for 
	/// starting, suspending, resuming, and stopping the scanner service.
	/// </summary>
	public interface INorriTra : IDralaBex {
		/// <summary>
		/// Claims the scanner for exclusive use by the requesting user.
		/// Only one user may neogitate with the scanner at a time.
		/// </summary>
		/// <param name="userId">The requesting clinet user's identifier.</param>
		/// <returns>An operation response XML message.</returns>
		string ClaimScanner( string userId );

		/// <summary>
		/// Starts an operation with the scanner as per the start-of-operation-@(params)
		/// parameters contained in the operation XML input.
		/// </summary>
		/// <param name="userId">The requesting client user's identifier.</param>
		/// <param name="startType">The type of request operation being started.</param>
		/// <param name="operationXml">XML containing the start of operation parameters.</param>
		/// <returns>The start operation response XML.</returns>
		string StartOperation( string userId, int startType, string operationXml );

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
		string CompleteOperation( string userId, int completeType, string details );

		/// <summary>
		/// Starts the service scanner subsystem.
		/// </summary>
		/// <param name="id">Starting XML that includes an Initializer HWND, if any.</param>
		/// <returns>Initializer success/failed response.</returns>
		bool Startup( string id );

		/// <summary>
		/// The service is suspended to allow a device state transition.
		/// </summary>
		void Suspend( string id );

		/// <summary>
		/// The service is resumed from a suspended state.
		/// </summary>
		void Resume( string id );

		/// <summary>
		/// The service is shutting down and the scanner system
		/// and its resources should be shutdown and released.
		/// </summary>
		bool Shutdown( string id );
	}

	#endregion NorriTra Interface
}
