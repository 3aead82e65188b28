#region File Information

// Project:   TalvoNix
// Package:   TalvoNix.JobServices
// Workfile:  BusinessObjectWorkRequest.cs
//
// Summary:   Defines the BusinessObjectWorkRequest class.

#endregion

#region Using Directives

using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using TalvoNix.ActiveDirectoryServices;

using TalvoNix.NetworkServices.Common;

using TalvoNix.UtilityServices.Configuration;

#endregion

#region TalvoNix.JobServices Namespace

namespace TalvoNix.JobServices
{
	#region BusinessObjectWorkRequest Class

	/// <summary>
	/// Definition of a single work request to the local BusinessObjectManager.
	/// </summary>
	[Serializable]
	public class BusinessObjectWorkRequest : WorkRequest, IBusinessObjectRequestData
	{
		/// <summary>
		/// Shared sentinel instance. Its context is captured when the type is first used.
		/// </summary>
		public static readonly BusinessObjectWorkRequest Empty = new BusinessObjectWorkRequest();

		private IBusinessObjectRequestData mInternalData;
		private bool mIsBlocking;

		[NonSerialized]
		private bool mIsLocalWork;

		/// <summary>
		/// Not serialized; it holds only the jobs collected while marshalling on this side.
		/// </summary>
		[NonSerialized]
		private ArrayList mJobsRequired;

		private BusinessObjectWorkRequest()
		{
			mInternalData = new BusinessObjectRequestData();
		}


		internal BusinessObjectWorkRequest(object instance, string methodName, string propertyName, 
			bool isBlock, bool isLocalWork, string taskName, params object[] args)
			: base(instance, methodName, propertyName, taskName, args)
		{
			mInternalData = new BusinessObjectRequestData();
			mIsBlocking = isBlock;
			mIsLocalWork = isLocalWork;
			
			//	DataSet's ChangeTracking fails when marshalled, causing reports to disappear from AR
			if(IsMarshallingRequired)
				MarshalTargetAndArguments();
		}

		/// <summary>
		/// Marshalling is done by the constructor body below, after the blocking and local flags
		/// are set, because IsMarshallingRequired depends on them.
		/// </summary>
		protected override bool AllowConstructorMarshalling
		{
			get { return false; }
		}

		private bool IsMarshallingRequired
		{
			// Only blocking local work keeps live objects. Queued or remote work must carry
			// encoded references.
			get { return !mIsBlocking || !mIsLocalWork; }
		}

		internal void UpdateJobsRequired(Job job)
		{
			// Local work keeps live objects, so no job tracking is needed for it.
			if(!IsLocalWork)
			{
				if(mJobsRequired == null)
					mJobsRequired = new ArrayList();

				if(!mJobsRequired.Contains(job))
					mJobsRequired.Add(job);
			}
		}

		internal Job[] GetJobsRequired(Job[] jobsAffected)
		{
			ArrayList jobs = new ArrayList();

			if(jobsAffected != null)
				jobs.AddRange(jobsAffected);

			if(mJobsRequired != null)
			{
				foreach(Job job in mJobsRequired)
				{
					if(!jobs.Contains(job))
						jobs.Add(job);
				}
			}

			// Returns null rather than an empty array when no job is involved.
			return (jobs.Count == 0) ? null : (Job[])jobs.ToArray(typeof(Job));
		}

		public bool IsBlocking
		{
			get { return mIsBlocking; }
		}

		public bool IsLocalWork
		{
			get { return mIsLocalWork; }
		}

		public override string ToString()
		{
			// Uses whichever form is present, live or marshalled, so the text is available both
			// before and after marshalling.
			string instanceName = ConvertToString((mTarget == null) ? mMarshalledTarget : mTarget);

			StringBuilder argsString = new StringBuilder();

			object[] args = (mArgs == null) ? mMarshalledArgs : mArgs;

			if(args != null)
			{
				foreach(object arg in args)
					argsString.Append((argsString.Length == 0 ? "" : ",") + ConvertToString(arg));
			}

			return string.Format("WorkRequest (User={0},Instance={1},Method={2},Block={3},Local={4},Args={5})",
				UserName, instanceName, (mMethodName == null) ? mPropertyName : mMethodName, mIsBlocking, mIsLocalWork, argsString);
		}

		// For JobQueue work.  This method is used by the queue to ensure that request
		// targets remain valid at flush time even after earlier requests in the
		// queue have been expunged (due to merging) or undone (due to failure).
		// The queue then keeps an active cache of proposed changes that are made
		// so that they can be re-established at flush time via method invocation,
		// their arguments are first marshalled when invoked immediately (if not local)
		// and a UID change involves a string, a simple Guid, or an IBOR*Data object.
		// Failure to carry out this marshalling results in
		// UID change failures at flush time due to repeated request merges
		// from the main grid in Budget Prep.
		public void UpdateBusinessObjectUID(Guid oldUID, Guid newUID)
		{
			if(mMarshalledArgs != null)
			{
				for(int i = 0; i < mMarshalledArgs.Length; i++)
				{
					object arg = mMarshalledArgs[i];

					if(arg != null)
					{
						// Encoded strings, marshalled lists, bare Guids and nested request data
						// are all places where a UID can be carried; each needs its own way of
						// being remapped.
						if(arg is string)
						{
							mMarshalledArgs[i] = UpdateMarshalledBusinessObjectString((string)arg, oldUID, newUID);
						}
						else if(arg is MarshalledBusinessObjectArrayList)
						{
							((MarshalledBusinessObjectArrayList)arg).UpdateBusinessObjectUID(oldUID, newUID);
						}
						else if(arg is MarshalledUndeleteInfoArrayList)
						{
							((MarshalledUndeleteInfoArrayList)arg).UpdateBusinessObjectUID(oldUID, newUID);
						}
						else if(arg is Guid && object.Equals(arg, oldUID))
						{
							mMarshalledArgs[i] = newUID;
						}
						else if(arg is IBusinessObjectRequestData)
						{
							((IBusinessObjectRequestData)arg).UpdateBusinessObjectUID(oldUID, newUID);
						}
						else if(arg is IBusinessObjectRequestData[])
						{
							foreach(IBusinessObjectRequestData requestData in (IBusinessObjectRequestData[])arg)
								requestData.UpdateBusinessObjectUID(oldUID, newUID);
						}
					}
				}
			}

			// Only re-map these if a BO (since they're internal objects).
			if(mTarget != null && mTarget is BusinessObject && ((BusinessObject)mTarget).UID == oldUID)
			{
				BusinessObject target = (BusinessObject)mTarget;
				// The live target is looked up again under the new UID in the same job.
				mTarget = target.Factory.GetBusinessObject(target.JobAttachedTo, newUID);
			}

			if(mMarshalledTarget is string)
				mMarshalledTarget = UpdateMarshalledBusinessObjectString((string)mMarshalledTarget, oldUID, newUID);
		}

		//The string has the form "<BO>|Table|JobCode|UID". See if the UID needs updating.
		private string UpdateMarshalledBusinessObjectString(string arg, Guid oldUID, Guid newUID)
		{
			// Only "<BO>|Table|JobCode|UID" strings are changed, for example "<BO>|T|J1|{old}"
			// becomes "<BO>|T|J1|{new}". Other strings are returned as they are.
			if(arg.StartsWith("<BO>"))
			{
				try
				{
					string[] parts = arg.Split('|');
					string uidAsString = parts[3];
					if(new Guid(uidAsString) == oldUID)
					{
						parts[3] = newUID.ToString();
						arg = string.Join("|", parts);
					}
				}
				catch(Exception ex)
				{
					// A malformed encoded string is logged and left unchanged rather than failing
					// the whole remap.
					LogManager.Log(Level.Error, ex);
				}
			}

			return arg;
		}

		#region IBusinessObjectRequestData Members

		public BusinessObjectFactory Factory
		{
			// Null unless the target is a live business object.
			get { return (Target is BusinessObject) ? ((BusinessObject)Target).Factory : null; }
		}

		public string UserName
		{
			get { return mInternalData.UserName; }
			set { mInternalData.UserName = value; }
		}

		public DirectoryEntryInfo UserInfo
		{
			get { return mInternalData.UserInfo; }
			set { mInternalData.UserInfo = value; }
		}

		public Guid UndoOfRequestUID
		{
			get { return mInternalData.UndoOfRequestUID; }
			set { mInternalData.UndoOfRequestUID = value; }
		}

		public bool IsUndoRequest
		{
			get { return mInternalData.IsUndoRequest; }
		}

		public UnitOfMeasureViewMode UMViewMode
		{
			get { return mInternalData.UMViewMode; }
			set { mInternalData.UMViewMode = value; }
		}

		public string GetDisplayCurrencyName(string jobCode)
		{
			return mInternalData.GetDisplayCurrencyName(jobCode);
		}

		public void SetDisplayCurrencyName(string jobCode, string currencyName)
		{
			mInternalData.SetDisplayCurrencyName(jobCode, currencyName);
		}

		public IDictionary<string, string> DisplayCurrencyNamesByJobCode
		{
			get { return mInternalData.DisplayCurrencyNamesByJobCode; }
		}

		public DecimalPrecisionValues DecimalPrecision
		{
			get { return mInternalData.DecimalPrecision; }
			set { mInternalData.DecimalPrecision = value; }
		}

		#endregion
	}

	#endregion
}

#endregion
