/*
 * Item in a quote's scope that reaches its quote through GetQuote.
 */
namespace TalvoNix.JobServices
{
	public interface IQuoteScopeItem
	{
		bool QuoteHasCommitments	{get;}
		bool ContributesToQuoteTotal	{get;}
		IQuote GetQuote();
	}
}
