/*
 * A quote with a description, group tags and a settable last-changed time.
 */
using System;
using System.Collections;

namespace TalvoNix.JobServices
{
	public interface IQuote
	{
		string Description	{get;}
		ArrayList QuoteGroupTags	{get;}
		DateTime LastChanged	{get; set;}
	}
}
