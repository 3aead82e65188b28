/*
 * Event data for checking whether business objects may be deleted. A handler receives the
 * candidate or the candidate list, and can veto the delete by calling DisableDelete. After the
 * event is raised, the caller reads CanBeDeleted and any messages. Both classes start as
 * deletable, and a veto cannot be undone because no member sets the flag back to true.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TalvoNix.JobServices
{
	#region BusinessObjectCanBeDeletedEventArgs

	[Serializable]
	public class BusinessObjectCanBeDeletedEventArgs : EventArgs
	{
		/// <summary>
		/// Vetoing handlers add their reasons here, grouped by key. The Messages property returns
		/// this same dictionary, not a copy.
		/// </summary>
		private Dictionary<string, List<string>> mMessagesByKey = new Dictionary<string, List<string>>();
		
		#region Public properties
		public BusinessObject Candidate
		{
			get;
			private set;
		}

		public bool CanBeDeleted
		{
			get;
			private set;
		}

		/// <summary>
		/// The constructor sets this to false, and nothing in this class changes it afterwards;
		/// handlers set it themselves.
		/// </summary>
		public bool IsHandled
		{
			get;
			set;
		}
		#endregion

		#region Constructor
		public BusinessObjectCanBeDeletedEventArgs(BusinessObject candidate)
        {
			Candidate = candidate;
			CanBeDeleted = true;
			IsHandled = false;
        }

		/// <summary>
		/// This always vetoes the delete. A null key records no message. An empty message still
		/// creates the key with an empty list, so Messages shows which key vetoed the delete even
		/// when no text was given.
		/// </summary>
		public void DisableDelete(string key, string message)
		{
			CanBeDeleted = false;
            if (key != null)
            {
                List<string> messages;
                // An entry that is present but null is replaced by a new list, so Add below never
                // works on a null list.
                if (!mMessagesByKey.TryGetValue(key, out messages) || messages == null)
                {
                    messages = new List<string>();
                    mMessagesByKey[key] = messages;
                }
                if (!string.IsNullOrEmpty(message))
                {
                    messages.Add(message);
                }
            }
		}
		#endregion

        #region Public Properties

        public IDictionary<string, List<string>> Messages
        {
            get { return mMessagesByKey; }
        }

        #endregion
	}	
	#endregion

	#region BusinessObjectsVerifyCanBeDeletedEventArgs

	[Serializable]
	public class BusinessObjectsVerifyCanBeDeletedEventArgs : EventArgs
	{
		private Job mJob;
		private ArrayList mCanBeDeletedList;
		private bool mCanBeDeleted;
		private string mMessage;

		#region Public properties
		public Job Job
		{
			get
			{
				return mJob;
			}
		}

		public ArrayList CanBeDeletedList
		{
			get
			{
				return mCanBeDeletedList;
			}
		}

		public bool CanBeDeleted
		{
			get
			{
				return mCanBeDeleted;
			}
		}

		public string Message
		{
			get
			{
				return mMessage;
			}
		}
		#endregion

		#region Constructor
        public BusinessObjectsVerifyCanBeDeletedEventArgs(Job job, ArrayList candidates)
		{
			mCanBeDeletedList = candidates;
			mJob = job;
			mCanBeDeleted = true;
		}

		/// <summary>
		/// Only one message is kept, so a later veto overwrites the message of an earlier one.
		/// </summary>
		public void DisableDelete(string message)
		{
			mCanBeDeleted = false;
			mMessage = message;
		}
		#endregion
	}	
	#endregion
}
