using System;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.NetworkServices.BidBuild.Common
{
	/// <summary>
	/// A class that wraps information about a lock.
	/// </summary>
	[Serializable]
	public class LockInfo
	{
		#region Variables
		string mKey;
		NetworkUserInfo mUser;
		string mReason;
		#endregion Variables

		#region Properties
		/// <summary>
		/// Gets the string key of the lock.
		/// </summary>
		public string Key { get { return mKey; } }

		/// <summary>
		/// Gets the user object that holds the lock.
		/// </summary>
		public NetworkUserInfo User { get { return mUser; } }

		/// <summary>
		/// Gets the client's unique identifier of the lock.
		/// </summary>
		public Guid ClientUID { get { return mUser.ClientUID; } }

		/// <summary>
		/// Gets the reason for the lock.
		/// </summary>
		public string Reason { get { return mReason; } }
		#endregion Properties

		#region Construction
		/// <summary>
		/// Initializes a new instance of the <see cref="LockInfo"/> class.
		/// </summary>
		/// <param name="key">The key of the lock.</param>
		/// <param name="user">The user who holds the lock.</param>
		/// <param name="reason">The reason to lock.</param>
		public LockInfo(string key, NetworkUserInfo user, string reason)
		{
			mKey = key;
			// The user is not null-checked here, but ClientUID reads through it, so a null user
			// fails only when ClientUID is read.
			mUser = user;
			mReason = reason;
		}
		#endregion Construction

		#region Methods
		#region ToString
		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			if (mReason != null)
			{
				// The reason is used as a format string with the user as {0}. "Held by {0}" gives
				// "Held by " plus the user's ToString(). Unmatched braces in a reason throw
				// FormatException.
				return string.Format(mReason, mUser);
			}

			return mKey;
		}
		#endregion ToString
		#endregion Methods
	}
}
