using System;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// Who is using the application: user, domain and machine.
	/// </summary>
	[Serializable]
	public class UserInfo
	{
		private static UserInfo mLocalUserInfo;

		private readonly string mUserName;
		private readonly string mDomainName;
		private readonly string mMachineName;

		public UserInfo(string userName, string domainName, string machineName)
		{
			mUserName = userName;
			mDomainName = domainName;
			mMachineName = machineName;
		}

		/// <summary>
		/// The user of this process.
		/// </summary>
		public static UserInfo LocalUserInfo
		{
			get
			{
				if (mLocalUserInfo == null)
				{
					mLocalUserInfo = new UserInfo(Environment.UserName, Environment.UserDomainName, Environment.MachineName);
				}

				return mLocalUserInfo;
			}
		}

		public string UserName { get { return mUserName; } }
		public string DomainName { get { return mDomainName; } }
		public string MachineName { get { return mMachineName; } }

		/// <summary>
		/// The text shown to other users, for example "jsmith (PC-07)".
		/// </summary>
		public string ToUserString()
		{
			return string.Format("{0} ({1})", mUserName, mMachineName);
		}

		public override string ToString()
		{
			return ToUserString();
		}
	}

	/// <summary>
	/// A user together with the client (server proxy) the user is connected through.
	/// </summary>
	[Serializable]
	public class NetworkUserInfo : UserInfo
	{
		private readonly Guid mClientUID;

		public NetworkUserInfo(Guid clientUid, string userName, string domainName, string machineName)
			: base(userName, domainName, machineName)
		{
			mClientUID = clientUid;
		}

		public Guid ClientUID
		{
			get { return mClientUID; }
		}

		/// <summary>
		/// The local user, connected through the given proxy.
		/// </summary>
		public static NetworkUserInfo GetNetworkUserInfo(IServerProxy serverProxy)
		{
			UserInfo local = LocalUserInfo;
			return new NetworkUserInfo(serverProxy.ClientUID, local.UserName, local.DomainName, local.MachineName);
		}
	}
}
