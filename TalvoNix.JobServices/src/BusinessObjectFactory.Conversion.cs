using System.Collections.Generic;

namespace TalvoNix.JobServices
{
	public abstract partial class BusinessObjectFactory
	{
		// Jobs whose currency-dependent values are being converted to changed exchange rates
		// (BusinessObjectManager.ConvertCurrencyDependentColumnValues).
		private static readonly HashSet<Job> mJobsConvertingCurrency = new HashSet<Job>();

		internal static void SetCurrencyConversionInProgress(Job job, bool inProgress)
		{
			lock (mJobsConvertingCurrency)
			{
				if (inProgress)
					mJobsConvertingCurrency.Add(job);
				else
					mJobsConvertingCurrency.Remove(job);
			}
		}

		/// <summary>
		/// True while the current request applies unit of measure conversion factors (the user
		/// answered the conversion factor question of a unit change), so that the values changed
		/// by it are conversions, not new costs.
		/// </summary>
		protected bool IsHandlingUMConversionFactor(Job job)
		{
			return GetUserResponse(BusinessObject.UMConversionFactorResponseCode) != null;
		}

		/// <summary>
		/// True while the job's currency-dependent values are converted to changed exchange rates.
		/// </summary>
		protected bool IsHandlingCurrencyConversionFactor(Job job)
		{
			lock (mJobsConvertingCurrency)
			{
				return job != null && mJobsConvertingCurrency.Contains(job);
			}
		}
	}
}
