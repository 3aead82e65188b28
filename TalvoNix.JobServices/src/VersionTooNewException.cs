/*
 * Exception whose message fills the JobFactoryErrorVersionTooNew template with the job code, the
 * estimate product-name token and the job's version.
 */
using System;
using TalvoNix.CommonStrings;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for VersionTooNewException.
	/// </summary>
	public class VersionTooNewException : ApplicationException
	{
		public VersionTooNewException(string jobCode, string jobVersion) :
			base(string.Format(UIContent.JobFactoryErrorVersionTooNew, 
			jobCode, Tokens.Components.ProductNameEstimate, jobVersion))
		{
		}
	}
}
