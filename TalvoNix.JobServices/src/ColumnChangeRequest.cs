#region File Information

// Project:   TalvoNix
// Package:   TalvoNix.JobServices
// Workfile:  ColumnChangeRequest.cs
//
// Summary:   Defines the ColumnChangeRequest class.

#endregion

#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using TalvoNix.ActiveDirectoryServices;
using TalvoNix.UtilityServices.Configuration;

using DEVCOMMON = DevExpress.Utils;

#endregion

#region TalvoNix.JobServices Namespace

namespace TalvoNix.JobServices
{
	#region ColumnChangeRequest Class

	/// <summary>
	/// A collection of <see cref="ColumnChangeInfo">ColumnChangeInfos</see> per
	/// column.
	/// </summary>
	[Serializable]
	public class ColumnChangeRequest : IBusinessObjectRequestData
	{
		/// <summary>
		/// Holds the user, undo and display settings behind the IBusinessObjectRequestData members
		/// at the end of this class; it is built by the constructor, so it takes its values from
		/// the running request's context or from the application configuration.
		/// </summary>
		private IBusinessObjectRequestData mInternalData;

		/// <summary>
		/// The job and the factory are kept as a code and a table name; the Job and Factory
		/// properties look them up again from these strings.
		/// </summary>
		public string mJobCode;
		public string mTableName;

		public string mColumnName;
		public int mColumnIndex;

		public ArrayList mColumnChangeInfos;

		/// <summary>
		/// Created on first use by SetUserResponse and stays null until then.
		/// </summary>
		public Hashtable mUserResponses;

		public InputSource mInputSource;

		/// <summary>
		/// Not serialized, so a deserialized copy reads false here whatever the factory's
		/// IsLocalOnly was.
		/// </summary>
		[NonSerialized]
		private bool mIsLocalWork;

		/// <summary>
		/// Not serialized; the Factory property refills it from mTableName when it is null.
		/// </summary>
		[NonSerialized]
		private BusinessObjectFactory mFactory;

		internal ColumnChangeRequest(Job job, BusinessObjectFactory factory, InputSource inputSource,
			string columnName, int columnIndex, ArrayList columnChangeInfos)
		{
			mInternalData = new BusinessObjectRequestData();
			mJobCode = job.Code;
			mFactory = factory;
			mTableName = mFactory.TableName;
			mInputSource = inputSource;

			mColumnName = columnName;
			mColumnIndex = columnIndex;
			mColumnChangeInfos = columnChangeInfos;

			mIsLocalWork = mFactory.IsLocalOnly;
		}

		public Job Job
		{
			get { return JobFactory.GetFactory().GetJob(mJobCode); }
		}

		/// <summary>
		/// Returns only the request's own job unless the factory is the JobFactory itself, that is,
		/// unless the changed rows are jobs. In that case it also adds each changed job whose
		/// column is read-only in an unloaded job, once each, so two infos for the same job add it
		/// once.
		/// </summary>
		public Job[] GetJobsAffected()
		{
			Job mainJob = Job;

			if(Factory != JobFactory.GetFactory())
				return new Job[] { mainJob };

			JobFactory factory = (JobFactory)mFactory;
			List<Job> jobs = new List<Job>();
			jobs.Add(mainJob);

			foreach(ColumnChangeInfo info in mColumnChangeInfos)
			{
				Job curJob = GetBusinessObject(info) as Job;

				if(curJob != null && factory.IsColumnReadOnlyInUnloadedJob(GetColumnName(info)) && !jobs.Contains(curJob))
					jobs.Add(curJob);
			}

			return jobs.ToArray();
		}

		/// <summary>
		/// A job that is not a bid master, on a column whose UseLibraryJobInPickRegister is true,
		/// also needs the "HDLibrary" job; any other case needs only the request's job.
		/// </summary>
		public Job[] GetJobsRequired(ColumnInfo columnInfo)
		{
			Job curJob = Job;

			if(!curJob.IsBidMaster && columnInfo.UseLibraryJobInPickRegister == true)
			{
				return new Job[] { curJob, JobFactory.GetFactory().GetJob("HDLibrary") };
			}
			
			return new Job[] { curJob };
		}

		public ArrayList ColumnChangeInfos
		{
			get { return mColumnChangeInfos; }
		}

		public bool IsLocalWork
		{
			get { return mIsLocalWork; }
		}

		/// <summary>
		/// Read-only data access shim that permits whole column change requests
		/// to act on either the bulk column name or individual named changes.
		/// </summary>
		public string GetColumnName(ColumnChangeInfo info)
		{
			// A name set on the single info takes precedence over the request-wide column name, so
			// one request can carry changes to several columns.
			if(info.mColumnName != null)
				return info.mColumnName;
			else
				return mColumnName;
		}

		public BusinessObject GetBusinessObject(ColumnChangeInfo info)
		{
			return Factory.GetBusinessObject(Job, info.mBusinessObjectUID);
		}

		/// <summary>
		/// Builds the reverse request: for every info the old proposed value becomes the current
		/// value and the old current value becomes the proposed one.
		/// </summary>
		internal ColumnChangeRequest GetUndoRequest()
		{
			ArrayList columnChangeInfos = new ArrayList();

			foreach(ColumnChangeInfo info in mColumnChangeInfos)
			{
				object proposedValue = info.mProposedValue;
				object currentValue = info.mCurrentValue;

				//	Get original value
				ColumnInfo columnInfo = Factory.GetColumnInfo(GetColumnName(info));
				// Map the localized value
				if(columnInfo != null && columnInfo.IsLocalized && currentValue is string)
				{
					// For localized columns the stored string is mapped back through
					// MapLocalizedValue; if that gives null the raw string is kept.
					string localizedValue = Factory.MapLocalizedValue(GetColumnName(info), (string)currentValue, true);
					if(localizedValue != null)
					{
						currentValue = localizedValue;
					}
				}
				// The ColumnChangeInfo constructor clones IViewDependentValue values again, so the
				// undo infos hold no shared instances with this request.
				ColumnChangeInfo undoInfo = new ColumnChangeInfo(info.mBusinessObjectUID, proposedValue, currentValue);
				undoInfo.mColumnName = info.mColumnName;
				columnChangeInfos.Add(undoInfo);
			}

			// The new request's context comes from its own constructor; only the view mode and
			// decimal precision are copied, and mUserResponses is the same Hashtable instance, so
			// responses set on either are seen by both. UndoOfRequestUID is not set here.
			return new ColumnChangeRequest(Job, Factory, mInputSource, mColumnName, mColumnIndex, columnChangeInfos)
			{
				UMViewMode = this.UMViewMode,
				DecimalPrecision = this.DecimalPrecision,
				mUserResponses = mUserResponses,
			};
		}

		/// <summary>
		/// Updates only the first info whose UID matches, and also sets its column name; if no info
		/// matches, nothing changes.
		/// </summary>
		public void ModifyRequest(Guid businessObjectUID, string columnName, object oldColumnValue, object newProposedValue)
		{
			foreach(ColumnChangeInfo info in mColumnChangeInfos)
			{
				// Find the applicable ColumnChangeInfo object
				if(info.mBusinessObjectUID == businessObjectUID)
				{
					info.mColumnName = columnName;
					info.mCurrentValue = (oldColumnValue is IViewDependentValue) ? ((IViewDependentValue)oldColumnValue).Clone() : oldColumnValue;
					info.mProposedValue = (newProposedValue is IViewDependentValue) ? ((IViewDependentValue)newProposedValue).Clone() : newProposedValue;
					break;
				}
			}
		}

		public void SetUserResponse(object key, object value)
		{
			if(mUserResponses == null)
				mUserResponses = new Hashtable();

			mUserResponses[key] = value;
		}

		/// <summary>
		/// Summarizes the infos: the first sets the shown value and UID, with DBNull as the "not
		/// yet set" marker. A later info with a different value gives "[Varies]"; only when the
		/// value matches but the UID differs does it give "[Multiple Objects]". For example, values
		/// 5, 5 and 7 on one UID give ProposedValue=[Varies] with that UID.
		/// </summary>
		public override string ToString()
		{
			string proposedValue = String.Empty;
			string uid = String.Empty;

			try
			{
				if(mColumnChangeInfos != null && mColumnChangeInfos.Count > 0)
				{
					Guid guid = Guid.Empty;
					object value = Convert.DBNull;

					foreach(ColumnChangeInfo info in mColumnChangeInfos)
					{
						if(Convert.IsDBNull(value))
						{
							guid = info.mBusinessObjectUID;
							uid = guid.ToString();
							value = info.mProposedValue;

							string columnName = GetColumnName(info);
							ColumnInfo columnInfo = columnName == null ? null : Factory.GetColumnInfo(columnName);
							if(columnInfo != null && columnInfo.IsPassword)
							{
								// Password columns show eight asterisks instead of the value.
								proposedValue = new string('*', 8);
							}
							else
							{
								proposedValue = (info.mProposedValue == null) ? "null" : info.mProposedValue.ToString();
							}
						}
						else if(!object.Equals(value, info.mProposedValue) || !guid.Equals(info.mBusinessObjectUID))
						{
							if(!object.Equals(value, info.mProposedValue))
								proposedValue = "[Varies]";
							else if(!guid.Equals(info.mBusinessObjectUID))
								uid = "[Multiple Objects]";

							if("[Varies]".Equals(proposedValue) && "[Multiple Objects]".Equals(uid))
								break;		// totally invalid
						}
					}
				}
			}
			catch
			{
				// Any failure while reading the infos or column info replaces both parts with the
				// same placeholder text.
				proposedValue = "[Could not obtain value]";
				uid = "[Could not obtain value]";
			}

			// User is placeholder {6}, so it appears first in the text but is passed last.
			return string.Format("ColumnChangeRequest (User={6},Job={0},Table={1},Column={2},Idx={3},ProposedValue={4},BO={5})",
				mJobCode, mTableName, mColumnName, mColumnIndex, proposedValue, uid, UserName);
		}

		#region IBusinessObjectRequestData Members

		// For JobQueue work.  This method is used by the queue to ensure that request
		// targets remain valid at flush time even after earlier requests in the
		// queue have been expunged (due to merging) or undone (due to failure).
		// The queue then keeps an active cache of proposed changes that are made
		// so that they can be re-established at flush time.  Failure to carry out
		// this type of update will result in UID
		// change failures at flush time due to repeated request merges from the
		// main grid in Budget Prep.
		public void UpdateBusinessObjectUID(Guid oldUID, Guid newUID)
		{
			// Remaps the UID in every info, not just the first. Values are replaced only when they
			// are the boxed Guid equal to oldUID, so a string holding the same UID is left as it
			// is.
			foreach(ColumnChangeInfo info in mColumnChangeInfos)
			{
				if(info.mBusinessObjectUID == oldUID)
					info.mBusinessObjectUID = newUID;

				if(oldUID.Equals(info.mProposedValue))
					info.mProposedValue = newUID;

				if(oldUID.Equals(info.mCurrentValue))
					info.mCurrentValue = newUID;
			}
		}

		/// <summary>
		/// Resolved lazily from the table name; if the lookup returns null, it is repeated on the
		/// next access.
		/// </summary>
		public BusinessObjectFactory Factory
		{
			get
			{
				if(mFactory == null)
					mFactory = BusinessObjectManager.Instance.GetFactory(mTableName);

				return mFactory;
			}
		}

		/// <summary>
		/// This and the remaining members forward to mInternalData.
		/// </summary>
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
        /// <summary>
        /// Sets the display currency at job level
        /// </summary>
        /// <param name="jobCode">Name of the Job</param>
        /// <param name="currencyName">display currency name</param>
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
