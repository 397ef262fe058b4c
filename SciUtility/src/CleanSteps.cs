/*
 * Plain settable data holders with no logic: CleanSteps wraps an array of CleanStep entries, each
 * with text, directions, flags, counts and a date.
 */
using System;

namespace Sci.Utility
{
	public class CleanSteps
	{
		public CleanStep[] Steps { get; set; }
	}

	public class CleanStep
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public bool Action { get; set; }

		public string[] Directions { get; set; }

		public bool Available { get; set; }

		public bool Complete { get; set; }

		public bool CanSave { get; set; }

		/// <summary>
		/// Kept as a string; nothing here parses or checks its format.
		/// </summary>
		public string LastDate { get; set; }

		public int LastDocCount { get; set; }

		public int LastCycleCount { get; set; }

	}
}
