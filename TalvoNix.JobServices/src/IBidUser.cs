using System;
using System.Collections;

using TalvoNix.UtilityServices;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	// IBidUser
	//
	// This interface defines a framework client associated with a human user of the Framework's services.
	// 
	public interface IBidUser
	{
		/// <summary>
		/// Name of the user that this client represents.
		/// </summary>
		string UserName {get;}

		// This property returns the network host name of the machine in which the object
		// implementing the IBidUser interface resides.
		string DNSHostName {get;}
		
		Guid LocalMachineUID {get;}
		
		/// <summary>
		/// Lets callers check whether the remote client can still be reached before sending it
		/// requests.
		/// </summary>
		bool IsAlive {get;}

		// Compares instance of this class to another instance of the same class.
		int CompareTo(Object other);
		
		/// <summary>
		/// Saves the named job on behalf of another user. The Guid identifies this save request.
		/// </summary>
		bool SaveJobForNewUser(string jobCode, string userName, bool isLocalSave, Guid saveJobForNewUserId);
		
		/// <summary>
		/// Returns the column values of one table in the given job that were changed over the
		/// network.
		/// </summary>
		Hashtable GetModifiedNetworkColumnValues(string jobCode, string tableName);

		void CompletePendingRequests();

		/// <summary>
		/// Asks the client to accept pending changes for the job.
		/// </summary>
		void RequestAcceptChanges(string jobCode);
		void ShowWaitDialog(string jobCode);
		void HideWaitDialog();
		void PublishJobs(ArrayList publishedJobInfos);
	}	// interface IBidUser
}
