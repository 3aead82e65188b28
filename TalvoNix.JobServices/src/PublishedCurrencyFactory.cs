using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The factory for managing PublishedCurrencies.
	/// </summary>
	public class PublishedCurrencyFactory : BusinessObjectFactory
	{
		/// <summary>
		/// Created eagerly when the class loads, but it stays unusable until Initialize binds it to
		/// the PublishedCurrencies table.
		/// </summary>
		private static readonly PublishedCurrencyFactory mInstance = new PublishedCurrencyFactory();

		/// <summary>
		/// Initializes the singleton factory instance.  This static method must be called one time before using the factory.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new PublishedCurrency(), "PublishedCurrencies");
		}

		private PublishedCurrencyFactory()
		{
		}

		/// <summary>
		///  Gets the PublishedCurrencyFactory singleton instance.
		/// </summary>
		/// <returns>the singleton instance</returns>
		public static PublishedCurrencyFactory GetFactory()
		{
			return mInstance;
		}
		
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new PublishedCurrency(job, columnValues, this);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreatePublishedCurrency(job);
		}
		
		/// <summary>
		/// Creates a new PublishedCurrency, adds it to the database, and adds it to cached collections.
		/// </summary>
		/// <param name="job">The job in which the new item is added.</param>
		/// <returns>The newly created PublishedCurrency.</returns>
		public PublishedCurrency CreatePublishedCurrency(Job job)
		{
			return (PublishedCurrency)CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
		}
		
		/// <summary>
		/// Gets a published currency using the unique key.
		/// </summary>
		/// <param name="job">The current job.</param>
		/// <param name="uid">The currency UID.</param>
		/// <returns>The published currency.</returns>
		public PublishedCurrency GetPublishedCurrency(Job job, Guid uid)
		{
			// The cast throws if the object found under this UID is not a PublishedCurrency.
			return (PublishedCurrency)GetBusinessObject(job, uid);
		}
		
		/// <summary>
		/// Gets a published currency using the unique key.
		/// </summary>
		/// <param name="job">The current job.</param>
		/// <param name="publishedJobCode">The code of the job in which the currency is published.</param>
		/// <param name="currencyName">The name of the published currency.</param>
		/// <returns>The published currency.</returns>
		public PublishedCurrency GetPublishedCurrency(Job job, string publishedJobCode, string currencyName)
		{
			// Currencies are looked up by name, then filtered by the publishing job's code,
			// because the same name can come from several jobs. Null is returned when no job
			// matches.
			IList currencies = GetBusinessObjects(job, "Name", currencyName);
			foreach (PublishedCurrency currency in currencies)
			{
				if (currency.PublishedJobCode == publishedJobCode)
				{
					return currency;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Gets the type of register dialog.
		/// </summary>
		/// <returns>always null.</returns>
		/// <remarks>There is no dialog used to add or remove published currencies.  Therefore, we always
		/// return null for the dialog type.</remarks>
		public override Type GetRegisterDialogType()
		{
			// no dialog used to add or remove currencies
			return null;
		}
		
		/// <summary>
		/// Checks whether this factory is mergeable or not.
		/// </summary>
		/// <param name="includePublishedJobs">true if published jobs are included.</param>
		/// <param name="includeFuelCosts">true if fuel costs are included.</param>
		/// <returns>true if this factory is mergeable, otherwise false.</returns>
		public override bool IsMergeableFactory(bool includePublishedJobs, bool includeFuelCosts) 
		{
			// Fuel costs have no effect here. Currencies merge only when published jobs are
			// included.
			return includePublishedJobs;
		}
		
		/// <summary>
		/// Upgrades the data when opening an older job file or importing changes.
		/// </summary>
		/// <param name="job">the job.</param>
		/// <param name="originalVersionNumber">the original version number.</param>
		/// <param name="isInternalRelease">true if internal release.</param>
		/// <param name="table">the data to upgrade.</param>
		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table) 
		{
			// For files older than 10.1, every live row gets default formatting. Any existing
			// pattern or separator values are overwritten, not kept.
			if (TalvoNix.UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.1"))
			{
				foreach (DataRow row in table.Rows)
				{
					if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						bool isSymbolAfterValue = false;
						// Older tables may lack IsSymbolAfterValue. In that case the symbol is
						// placed before the value.
						if (table.Columns.Contains("IsSymbolAfterValue"))
						{
							isSymbolAfterValue = DataAccessManager.GetSafeDbBool(row["IsSymbolAfterValue"]);
						}
	
						row["PositiveValuePattern"] = CurrencyUtils.GetDefaultPositiveValuePattern(isSymbolAfterValue);
						row["NegativeValuePattern"] = CurrencyUtils.GetDefaultNegativeValuePattern(isSymbolAfterValue);
						
						// The invariant culture is used so upgraded files do not depend on the
						// machine's regional settings. This gives ".", "," and a group size of 3.
						row["DecimalSeparator"] = System.Globalization.NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator;
						row["DigitGroupingSeparator"] = System.Globalization.NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;
						// Only the first group size is stored. The invariant culture has a single
						// size of 3.
						row["DigitGroupSize"] = System.Globalization.NumberFormatInfo.InvariantInfo.CurrencyGroupSizes[0];
					}
				}
			}
		}			
		
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand()
			{
			}
		}
		
		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			private Job mJob;

			public CreateCommand(Job job)
			{
				mJob = job;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new PublishedCurrency(mJob, (PublishedCurrencyFactory) factory);
			}

			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				return null;
			}

			/// <summary>
			/// Always creating a new row means no existing match is looked for, which is why the
			/// already-exists message can stay null.
			/// </summary>
			public override bool IsAlwaysCreateNew
			{
				get { return true; }
			}
		}						 															
	}
}
