using System;
using System.Runtime.InteropServices;

namespace TalvoNix.MsProjectIntegration
{
	/// <summary>
	/// COM message filter for the automation calls into MS Project: a call that the busy program
	/// rejects is retried at once instead of failing, and incoming calls are always handled.
	/// Registered on the calling thread before MS Project is started and revoked after it quits.
	/// </summary>
	public class MessageFilter : IOleMessageFilter
	{
		private const int SERVERCALL_ISHANDLED = 0;
		private const int SERVERCALL_RETRYLATER = 2;
		private const int PENDINGMSG_WAITDEFPROCESS = 2;

		/// <summary>Installs a new filter on the calling thread.</summary>
		public static void Register()
		{
			IOleMessageFilter newFilter = new MessageFilter();
			IOleMessageFilter oldFilter = null;
			CoRegisterMessageFilter(newFilter, out oldFilter);
		}

		/// <summary>Removes the filter from the calling thread.</summary>
		public static void Revoke()
		{
			IOleMessageFilter oldFilter = null;
			CoRegisterMessageFilter(null, out oldFilter);
		}

		int IOleMessageFilter.HandleInComingCall(int dwCallType, IntPtr hTaskCaller, int dwTickCount, IntPtr lpInterfaceInfo)
		{
			return SERVERCALL_ISHANDLED;
		}

		int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, int dwRejectType)
		{
			if (dwRejectType == SERVERCALL_RETRYLATER)
			{
				// Retry the call immediately.
				return 99;
			}

			// Any other rejection cancels the call.
			return -1;
		}

		int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType)
		{
			return PENDINGMSG_WAITDEFPROCESS;
		}

		[DllImport("Ole32.dll")]
		private static extern int CoRegisterMessageFilter(IOleMessageFilter newFilter, out IOleMessageFilter oldFilter);
	}
}
