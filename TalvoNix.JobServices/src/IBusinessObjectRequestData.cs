using System.Collections.Generic;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;
using System;

namespace TalvoNix.JobServices
{
    public interface IBusinessObjectRequestData
    {
		// Called when an object UID changes so that the data
		// object can be updated at the same time.
		void UpdateBusinessObjectUID(Guid oldUID, Guid newUID);
		/// <summary>
		/// Factory that the request belongs to.
		/// </summary>
		BusinessObjectFactory Factory {get;}
		string UserName {get; set;}
		ActiveDirectoryServices.DirectoryEntryInfo UserInfo {get; set;}
		/// <summary>
		/// UID of the request being undone; see IsUndoRequest.
		/// </summary>
		Guid UndoOfRequestUID {get; set;}
		bool IsUndoRequest {get;}
		UnitOfMeasureViewMode UMViewMode { get; set; }

		// Fetches the currency name to use to display the data for a job.
		string GetDisplayCurrencyName(string jobCode);

		// Sets the currency name to use to display the data for a job.
		void SetDisplayCurrencyName(string jobCode, string currencyName);

		/// <summary>
		/// Display currency names keyed by job code, the same values that GetDisplayCurrencyName
		/// and SetDisplayCurrencyName use.
		/// </summary>
		IDictionary<string, string> DisplayCurrencyNamesByJobCode {get;}
		// Sets the decimal precision at the time the request was created.
		DecimalPrecisionValues DecimalPrecision { get; set; }
    }
}
