using System;
using System.Collections.Generic;

/// <summary>
/// These classes are the global services used by TalvoNix to communicate to and from the DataAccessLayer.
/// </summary>
namespace TalvoNix.JobServices
{
	/// <summary>
	/// This is the arguments object of a PreMove event.  This object is sent to all subscribers of the
	/// PreMove event and contains information about the move before it actually happens.  Subscribers
	/// to this event will add error messages to this object which in turn will cause the move to be
	/// rolled back.
	/// </summary>
	[Serializable]
	public class IsMoveAllowedEventArgs : EventArgs
	{
		private bool mIsAllowed;
		private List<string> mErrorMessages;

		public BusinessObjectFactory Factory { get; private set; }
		public Job SrcJob { get; private set; }
		public Job DstJob { get; private set; }
		public List<ITrackable> Children { get; private set; }
		public List<ITrackable> Parents { get; private set; }

		/// <summary>
		/// One-way latch: once false it can never be set back to true.
		/// </summary>
		public bool IsAllowed
		{
			get { return mIsAllowed; }

			set
			{
				if( mIsAllowed )
				{
					mIsAllowed = value;
				}
			}
		}

		public void AddErrorMessage(string message, params object[] stringParams)
		{
			// Formatting is applied only when parameters are given, so a message containing braces
			// is kept as is otherwise.
			if( message != null && stringParams != null && stringParams.Length > 0 )
			{
				message = string.Format(message, stringParams);
			}

			// Null or empty messages are ignored and do not block the move.
			if( ! string.IsNullOrEmpty(message) )
			{
				mErrorMessages.Add(message);
				mIsAllowed = false;  // If an error message is specified, move is definitely not allowed
			}
		}

		public string[] ErrorMessages
		{
			get { return mErrorMessages.ToArray(); }
		}

		public IsMoveAllowedEventArgs(BusinessObjectFactory factory, Job srcJob, Job dstJob, IEnumerable<ITrackable> children, IEnumerable<ITrackable> parents)
		{
			Factory = factory;
			SrcJob = srcJob;
			DstJob = dstJob;

			// Copies the sequences so later changes to the caller's collections are not seen; null
			// inputs throw.
			Children = new List<ITrackable>(children);
			Parents = new List<ITrackable>(parents);

			mIsAllowed = true;
			mErrorMessages = new List<string>();
		}
	}
}
