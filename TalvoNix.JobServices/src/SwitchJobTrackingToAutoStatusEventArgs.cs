/*
 * Carries a Job and a validate-only flag to event handlers, which report problems through
 * AddError; IsValid stays true until an error is recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.JobServices
{
	public class SwitchJobTrackingToAutoStatusEventArgs: EventArgs
	{
		public Job Job { get; private set; }
		public bool ValidateOnly { get; private set; }

		List<string> mErrors = new List<string>();

		/// <summary>
		/// Each read returns a new array copy, so changing it leaves the recorded errors unchanged.
		/// </summary>
		public string[] Errors { get { return mErrors.ToArray(); } }
		public bool IsValid { get { return !mErrors.Any(); } }

		public SwitchJobTrackingToAutoStatusEventArgs(Job job, bool validateOnly)
		{
			Job = job;
			ValidateOnly = validateOnly;
		}

		public void AddError(string error)
		{
			// Null or empty messages are ignored, so they never make the arguments invalid.
			if (!string.IsNullOrEmpty(error))
			{
				mErrors.Add(error);
			}
		}
	}
}
