using TalvoNix.DataAccess;

namespace TalvoNix.JobServices
{
	// IQuoteableFactory
	//
	// Implement this interface on the factory that will produce an IQuoteable.
	// 
	public interface IQuoteableFactory
	{
		/// <summary>
		/// Filter that selects quoteable objects.
		/// </summary>
		Filter QuoteableFilter	{get;}

		/// <summary>
		/// Filter that selects quote groups.
		/// </summary>
		Filter QuoteGroupFilter	{get;}
	}
}
