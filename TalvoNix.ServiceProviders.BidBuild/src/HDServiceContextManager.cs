using System;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.ServiceProviders.BidBuild
{
	/// <summary>
	/// Holds the one context manager of the process. ApplicationInitializer.Configure names its
	/// type (for example TalvoNix.ServiceProviders.Api.ApiXmlServiceContextManager) and this class
	/// creates it through its public parameterless constructor.
	/// </summary>
	public static class HDServiceContextManager
	{
		/// <summary>
		/// The context manager made by the last CreateContextManager call; null before.
		/// </summary>
		public static object Current { get; private set; }

		public static object CreateContextManager(Type contextManagerType)
		{
			if (contextManagerType == null)
				throw new ArgumentNullException("contextManagerType");

			Current = Activator.CreateInstance(contextManagerType);
			LogManager.Log(Level.Debug, "Context manager {0} created.", contextManagerType.FullName);
			return Current;
		}
	}
}
