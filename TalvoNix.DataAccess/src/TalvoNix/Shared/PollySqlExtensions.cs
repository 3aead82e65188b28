using System;
using Polly;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.Shared
{
	/// <summary>
	/// Runs SQL management work under the connection retry policies of PollyContextExt, with the
	/// caller's name as operation key and the application logger.
	/// </summary>
	internal static class PollySqlExtensions
	{
		public static void ExecuteWithRetry(this Action action)
		{
			ExecuteWithRetry(() =>
			{
				action();
				return true;
			});
		}

		public static T ExecuteWithRetry<T>(Func<T> operation)
		{
			return new Context(operation.Method.Name).CallWithRetry(context => operation(), LogManager.GetLogger());
		}
	}
}
