/*
 * Runs database calls under two nested Polly retry policies. The inner one retries SqlExceptions
 * carrying error 40613 or 258 up to 20 times, 2 seconds apart. The outer one retries every other
 * exception up to 5 times with doubling delays, logging each attempt. Callers go through
 * CallWithRetry or CallWithRetryAsync, which put the logger into the Polly context where the outer
 * policy's retry handler reads it.
 */
using TalvoNix.UtilityServices;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Wrap;
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace TalvoNix.DataAccess
{
	internal static class PollyContextExt
	{
		/// <summary>
		/// Twenty retries 2 seconds apart give about 40 seconds of waiting before the wakeup error
		/// is rethrown; the outer policy then lets it pass without retrying.
		/// </summary>
		private static readonly Polly.Retry.RetryPolicy mKnownWakeupRetry = Policy
		  .Handle<SqlException>(IsKnownWakeupException)
		  .WaitAndRetry(
				20,
				i => TimeSpan.FromSeconds(2));

		private static readonly Polly.Retry.AsyncRetryPolicy mKnownWakeupRetryAsync = Policy
		  .Handle<SqlException>(IsKnownWakeupException)
		  .WaitAndRetryAsync(
				20,
				i => TimeSpan.FromSeconds(2));

		private const int SqlConnectionRetryCount = 5;

		/// <summary>
		/// Waits are 2^(attempt-1) seconds: 1, 2, 4, 8 and 16 for the five retries, 31 seconds in
		/// all. Known wakeup SqlExceptions are excluded so they are not retried by both layers.
		/// </summary>
		private static readonly Polly.Retry.RetryPolicy mGenericExceptionPolicy = Policy
		  .Handle<Exception>(e => (e as SqlException == null) || !IsKnownWakeupException(e as SqlException))
		  .WaitAndRetry(retryCount: SqlConnectionRetryCount,
				sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt - 1)),
				onRetry: (exception, timeSpan, retryAttempt, context) =>
				{
					(context["logger"] as ILogger).LogWarning($"[{exception.GetType().Name}, {exception.Message}] Error in {context.OperationKey}; attempt={retryAttempt}, will retry after {timeSpan.TotalSeconds} seconds.\r\n{exception.StackTrace}");
				}
			);

		private static readonly Polly.Retry.AsyncRetryPolicy mGenericExceptionPolicyAsync = Policy
		  .Handle<Exception>(e => (e as SqlException == null) || !IsKnownWakeupException(e as SqlException))
		  .WaitAndRetryAsync(retryCount: SqlConnectionRetryCount,
				sleepDurationProvider: retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt - 1)),
				onRetry: (exception, timeSpan, retryAttempt, context) =>
				{
					(context["logger"] as ILogger).LogWarning($"[{exception.GetType().Name}, {exception.Message}] Error in {context.OperationKey}; attempt={retryAttempt}, will retry after {timeSpan.TotalSeconds} seconds.\r\n{exception.StackTrace}");
				}
			);

		/// <summary>
		/// The first argument is the outer policy, so each outer retry reruns the inner policy and
		/// its wakeup count starts again at zero.
		/// </summary>
		private static readonly PolicyWrap mSqlConnectionRetryPolicy = Policy.Wrap(mGenericExceptionPolicy, mKnownWakeupRetry);

		private static readonly AsyncPolicyWrap mSqlConnectionRetryPolicyAsync = mGenericExceptionPolicyAsync.WrapAsync(mKnownWakeupRetryAsync);

		private static bool IsKnownWakeupException(SqlException e)
		{
			// True if any error in the exception's collection has one of the two numbers.
			return e.Errors.Cast<SqlError>().Any(err =>
				(err.Number == 40613 // "Database is not currently available"
					|| err.Number == 258 // "Timeout on command"
				)
			);
		}

		public static T CallWithRetry<T>(this Context context,
			Func<Context, T> operation, ILogger logger)
		{
			// Must be stored before Execute, since the outer policy's onRetry reads the logger
			// from this key; it replaces any value already there.
			context["logger"] = logger;
			return mSqlConnectionRetryPolicy.Execute(operation, context);
		}

		public static Task<T> CallWithRetryAsync<T>(this Context context,
			Func<Context, Task<T>> operation, ILogger logger)
		{
			context["logger"] = logger;
			return mSqlConnectionRetryPolicyAsync.ExecuteAsync(operation, context);
		}
	}
}
