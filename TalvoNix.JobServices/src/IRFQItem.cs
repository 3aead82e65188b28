/*
 * Item with a publish flag and a settable item UID.
 */
using System;

namespace TalvoNix.JobServices
{
	public interface IRFQItem
	{
		bool IsPublished	{get;}
		Guid ItemUID	{get; set;}
	}
}
