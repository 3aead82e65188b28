#region File Information

// Project:   TalvoNix
// Package:   TalvoNix.JobServices
// Workfile:  BusinessObjectRequestData.cs
//
// Summary:   Defines the BusinessObjectRequestData class.

#endregion

#region Using Directives

using System;
using System.Collections.Generic;

using TalvoNix.ActiveDirectoryServices;

using TalvoNix.NetworkServices.Common;

using TalvoNix.UtilityServices.Configuration;

using static TalvoNix.UtilityServices.Configuration.AppConfiguration;

#endregion

#region TalvoNix.JobServices Namespace

namespace TalvoNix.JobServices
{
	#region IBusinessObjectRequestData Interface

	// The interface is declared (public) in IBusinessObjectRequestData.cs; this copy is not built.
#if DUPLICATE_DECLARATION

	interface IBusinessObjectRequestData
	{
		void UpdateBusinessObjectUID(Guid oldUID, Guid newUID);
		BusinessObjectFactory Factory { get; }

		string UserName { get; set; }
		DirectoryEntryInfo UserInfo { get; set; }

		Guid UndoOfRequestUID { get; set; }
		bool IsUndoRequest { get; }

		UnitOfMeasureViewMode UMViewMode { get; set; }
		string GetDisplayCurrencyName(string jobCode);
		void SetDisplayCurrencyName(string jobCode, string currencyName);
		IDictionary<string, string> DisplayCurrencyNamesByJobCode { get; }
		DecimalPrecisionValues DecimalPrecision { get; set; }
	}
#endif

	#endregion

	#region BusinessObjectRequestData Class

	/// <summary>
	/// This is designed as an internal component upon which other
	/// IBusinessObjectRequestData-based classes can build without
	/// worry about implementation details.
	/// </summary>
	[Serializable]
	class BusinessObjectRequestData : IBusinessObjectRequestData
	{
		private string mUserName;
		private DirectoryEntryInfo mUserInfo;
		private Guid mUndoOfRequestUID;
		private UnitOfMeasureViewMode mUMViewMode;
		private Dictionary<string, string> mDisplayCurrencyNamesByJobCode;
		private DecimalPrecisionValues mDecimalPrecision;

		internal BusinessObjectRequestData()
		{
			// Code already running on the business object thread inherits the context of the
			// request being processed, so work it queues runs as the same user.
			IBusinessObjectRequestData currentData = BusinessObjectRequestProcessor.CurrentRequestData;

			if(BusinessObjectRequestProcessor.IsBusinessObjectThread && currentData != null)
			{
				this.mUserName = currentData.UserName;
				this.mUserInfo = currentData.UserInfo;
				this.mUMViewMode = currentData.UMViewMode;

				// The currency map is copied so later changes do not leak between requests.
				this.mDisplayCurrencyNamesByJobCode = new Dictionary<string, string>(currentData.DisplayCurrencyNamesByJobCode);
				this.mDecimalPrecision = currentData.DecimalPrecision;
			}
			else
			{
				mUserInfo = DirectoryEntryInfo.GetCurrentUser();

				// Cloud deployments take the name from the directory entry; others use the local
				// user name.
				mUserName = Instance.IsCloudDeployment
					? mUserInfo.Name
					: UserInfo.LocalUserInfo.UserName;

				mUMViewMode = Instance.UMViewMode;
				mDisplayCurrencyNamesByJobCode = new Dictionary<string, string>(Instance.DisplayCurrencyNamesByJobCode);
				mDecimalPrecision = Instance.DecimalPrecision;
			}
		}

		/// <summary>
		/// Holds no UIDs, so there is nothing to remap.
		/// </summary>
		public void UpdateBusinessObjectUID(Guid oldUID, Guid newUID)
		{
		}

		#region IBusinessObjectRequestData Members

		public BusinessObjectFactory Factory
		{
			get { return null; }
		}

		string IBusinessObjectRequestData.UserName
		{
			get { return mUserName; }
			set { mUserName = value; }
		}

		DirectoryEntryInfo IBusinessObjectRequestData.UserInfo
		{
			get { return mUserInfo; }
			set { mUserInfo = value; }
		}

		Guid IBusinessObjectRequestData.UndoOfRequestUID
		{
			get { return mUndoOfRequestUID; }
			set { mUndoOfRequestUID = value; }
		}

		bool IBusinessObjectRequestData.IsUndoRequest
		{
			// A request counts as an undo exactly when the UID of the request it undoes has been
			// set.
			get { return mUndoOfRequestUID != Guid.Empty; }
		}

		UnitOfMeasureViewMode IBusinessObjectRequestData.UMViewMode
		{
			get { return mUMViewMode; }
			set { mUMViewMode = value; }
		}

		string IBusinessObjectRequestData.GetDisplayCurrencyName(string jobCode)
		{
			string currencyName;

			// A missing job code, a missing entry, or a stored empty name all give null.
			if(!string.IsNullOrEmpty(jobCode) && mDisplayCurrencyNamesByJobCode.TryGetValue(jobCode, out currencyName)
				&& currencyName != string.Empty)
			{
				return currencyName;
			}

			return null;
		}

        /// <summary>
        /// Sets the display currency per job
        /// </summary>
        /// <param name="jobCode"></param>
        /// <param name="currencyName"></param>
		void IBusinessObjectRequestData.SetDisplayCurrencyName(string jobCode, string currencyName)
		{
			if(!string.IsNullOrEmpty(jobCode))
			{
				// Empty names are stored as null, so there is a single "no currency" form.
				if(currencyName == string.Empty)
					currencyName = null;

				mDisplayCurrencyNamesByJobCode[jobCode] = currencyName;
			}
		}

		IDictionary<string, string> IBusinessObjectRequestData.DisplayCurrencyNamesByJobCode
		{
			get { return mDisplayCurrencyNamesByJobCode; }
		}

		DecimalPrecisionValues IBusinessObjectRequestData.DecimalPrecision
		{
			get { return mDecimalPrecision; }
			set { mDecimalPrecision = value; }
		}

		#endregion
	}

	#endregion
}

#endregion
