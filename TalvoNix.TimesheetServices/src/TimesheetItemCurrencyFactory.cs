/*
 * Manages TimesheetItemCurrency records for a job through one shared factory instance. Initialize
 * must run before use so the factory knows its prototype object and the TimesheetItemCurrencies
 * table. Lookups find a currency by its name and then its job code, either directly or by first
 * resolving a PublishedCostItem's currency. Creation always adds a new record, which can be filled
 * from a PublishedCurrency. When older job data is loaded, UpgradeData builds the currency rows
 * from published jobs and resets their formatting fields.
 */
using System;
using System.Data;
using System.Globalization;

using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices
{
	public class TimesheetItemCurrencyFactory : BusinessObjectFactory, ICloudObsoleteFactory
	{

		#region Fields (1)

		/// <summary>
		/// Created once when the class is loaded; GetFactory returns this same instance.
		/// </summary>
		private static readonly TimesheetItemCurrencyFactory mInstance =
			new TimesheetItemCurrencyFactory();

		#endregion Fields

		#region Initialize (1)

		/// <summary>
		/// Must run before the factory is used, so that base-class operations know the prototype
		/// and the table name.
		/// </summary>
		public static void Initialize()
		{
            mInstance.Init(new TimesheetItemCurrency(), "TimesheetItemCurrencies");
		}

		#endregion Initialize

		#region Constructors (1)

		private TimesheetItemCurrencyFactory()
		{
		}

		#endregion Constructors

		#region Factory Methods (9)

		public static TimesheetItemCurrencyFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job,
			object[] columnValues)
		{
			return new TimesheetItemCurrency(job, columnValues, this);
		}

		/// <summary>
		/// Creates a currency without a PublishedCurrency, so its columns are not filled from one.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateTimesheetItemCurrency(job);
		}

		public TimesheetItemCurrency CreateTimesheetItemCurrency(Job job)
		{
            return (TimesheetItemCurrency)CreateBusinessObject(job,
                new CreateCommand(job),
                new GetCommand());
		}

		public TimesheetItemCurrency CreateTimesheetItemCurrency(Job job, PublishedCurrency pc)
		{
            return (TimesheetItemCurrency)CreateBusinessObject(job,
                new CreateCommand(job, pc),
                new GetCommand());
		}

		public TimesheetItemCurrency GetTimesheetItemCurrency(Job job, Guid uid)
		{
			return (TimesheetItemCurrency)GetBusinessObject(job, uid);
		}

		/// <summary>
		/// Searches every record with the given name and returns the first whose JobCode equals
		/// publishedJobCode, or null when none matches. JobUID is not compared.
		/// </summary>
		public TimesheetItemCurrency GetTimesheetItemCurrency(Job job, string publishedJobCode, string currencyName)
		{
			foreach (TimesheetItemCurrency i in GetBusinessObjects(job, "Name", currencyName))
			{
				if (i.JobCode == publishedJobCode)
				{
					return i;
				}
			}

			return null;
		}

		public override Type GetRegisterDialogType()
		{
			return null;
		}

		/// <summary>
		/// Follows the cost item's CurrencyUID to its PublishedCurrency, then matches on that
		/// currency's name and published job code, as the name-based overload does. Returns null if
		/// pci is null, if no published currency is found, or if no record matches.
		/// </summary>
		public TimesheetItemCurrency GetTimesheetItemCurrency(Job job, PublishedCostItem pci)
		{
			if (pci != null)
			{
				PublishedCurrency pc = PublishedCurrencyFactory.GetFactory().GetPublishedCurrency(job, pci.CurrencyUID);
				if (pc != null)
				{
                    foreach (TimesheetItemCurrency tic in this.GetBusinessObjects(job, "Name", pc.Name))
                    {
                        if (tic.JobCode == pc.PublishedJobCode)
                        {
                            return tic;
                        }
                    }
				}
			}

			return null;
		}

		#endregion Factory Methods

		#region Nested Classes (2)

		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand()
			{
			}
		}


		//***********************************************************


		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			/// <summary>
			/// Stays null when the one-argument constructor is used, so NewBusinessObject then
			/// builds a currency without copying any values.
			/// </summary>
			private Job mJob;
			private PublishedCurrency mPublishedCurrency;

			public CreateCommand(Job job)
			{
				mJob = job;
			}

			public CreateCommand(Job job, PublishedCurrency pc)
			{
				mJob = job;
				mPublishedCurrency = pc;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new TimesheetItemCurrency(mJob, mPublishedCurrency, (TimesheetItemCurrencyFactory)factory);
			}

			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				// Since there can be multiple TimesheetItemCurrencys with the same name, we just always create a new one
				return null;
			}

			/// <summary>
			/// Always true, so creation never reuses an existing record with the same name.
			/// </summary>
			public override bool IsAlwaysCreateNew
			{
				get
				{
					return true;
				}
			}
		}

		#endregion

        /// <summary>
        /// Upgrades the table when loading data saved by an older version, in two independent
        /// steps. If the saved version is older than 10.0, each published job gets a published
        /// currency, its cost items are pointed at that currency, and a matching timesheet item
        /// currency row is added. If it is older than 10.1, the formatting fields of every live row
        /// are reset. Data that passes both checks goes through both steps, so the rows added by
        /// the first step also have their formatting reset by the second.
        /// </summary>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.0"))
            {
                // New published currencies are based on the base currency, with a conversion rate
                // of 1.0.
                CurrencyInfo ci = Utility.BaseCurrencyInfo;
                DataTable tableJob = table.DataSet.Tables[PublishedJobFactory.GetFactory().TableName];
                DataTable tableCostItems = table.DataSet.Tables[PublishedCostItemFactory.GetFactory().TableName];
                DataTable tableCurrency = table.DataSet.Tables[PublishedCurrencyFactory.GetFactory().TableName];

                // for each published job, make sure it has a currency, point its cost items to it and copy it to the timesheet item currencies
                foreach (DataRow rj in tableJob.Rows)
                {
                    string jobCode = DataAccessManager.GetSafeDbString(rj["Code"]);
                    Guid jobUID = DataAccessManager.GetSafeDbGuid(rj["JobUID"]);
                    DataRow rc = null;

                    // Looks for this job's published currency by both job code and job UID.
                    DataRow[] rcs = tableCurrency.Select(String.Format("{0}={1} AND {2}={3}",
                        "PublishedJobCode", DataAccessManager.PrepForSql(jobCode),
                        "PublishedJobUID", DataAccessManager.PrepForSql(jobUID)));

                    if (rcs.Length == 0) // currency was not copied for the sub job yet
                    {
                        rc = tableCurrency.NewRow();
                        rc["UID"] = Guid.NewGuid();
                        rc["PublishedJobCode"] = jobCode;
                        rc["PublishedJobUID"] = jobUID;
                        rc["Name"] = ci.Name;
                        rc["ConversionRate"] = 1.0;
                        rc["Code"] = ci.Code;
                        rc["PositiveValuePattern"] = ci.PositiveValuePattern;
                        rc["NegativeValuePattern"] = ci.NegativeValuePattern;
                        rc["DecimalSeparator"] = ci.DecimalSeparator;
                        rc["DigitGroupingSeparator"] = ci.DigitGroupingSeparator;
                        rc["DigitGroupSize"] = ci.DigitGroupSize;
                        tableCurrency.Rows.Add(rc);
                    }
                    else
                    {
                        // If several rows match, the first one is used.
                        rc = rcs[0];
                    }

                    // update published cost items
                    DataRow[] rpcis = tableCostItems.Select(String.Format("{0}={1} AND {2}={3}",
                        "PublishedJobCode", DataAccessManager.PrepForSql(jobCode),
                        "PublishedJobUID", DataAccessManager.PrepForSql(jobUID)));

                    foreach (DataRow rpci in rpcis)
                    {
                        // Deleted rows are skipped because reading or writing their fields throws.
                        // Detached rows are skipped as well.
                        if (rpci.RowState != DataRowState.Deleted && rpci.RowState != DataRowState.Detached)
                        {
                            rpci["CurrencyUID"] = DataAccessManager.GetSafeDbGuid(rc["UID"]);
                        }
                    }

                    // finally, copy in the new changes to TimesheetItemCurrencies.
                    if (table.Select(String.Format("{0}={1} AND {2}={3}",
                        "JobCode", DataAccessManager.PrepForSql(jobCode),
                        "JobUID", DataAccessManager.PrepForSql(jobUID))).Length == 0)
                    {
                        // This row is added only when none exists yet for this job code and UID,
                        // so each job gets at most one row from this step. Every field is copied
                        // from the published currency row that was found or created above.
                        DataRow rt = table.NewRow();
                        rt["UID"] = Guid.NewGuid();
                        rt["JobCode"] = jobCode;
                        rt["JobUID"] = jobUID;
                        rt["Name"] = DataAccessManager.GetSafeDbString(rc["Name"]);
                        rt["ConversionRate"] = DataAccessManager.GetSafeDbDouble(rc["ConversionRate"]);
                        rt["Code"] = DataAccessManager.GetSafeDbString(rc["Code"]);
                        rt["PositiveValuePattern"] = DataAccessManager.GetSafeDbInt(rc["PositiveValuePattern"]);
                        rt["NegativeValuePattern"] = DataAccessManager.GetSafeDbInt(rc["NegativeValuePattern"]);
                        rt["DecimalSeparator"] = DataAccessManager.GetSafeDbString(rc["DecimalSeparator"]);
                        rt["DigitGroupingSeparator"] = DataAccessManager.GetSafeDbString(rc["DigitGroupingSeparator"]);
                        rt["DigitGroupSize"] = DataAccessManager.GetSafeDbInt(rc["DigitGroupSize"]);

                        table.Rows.Add(rt);
                    }
                }
            }

            // Resets formatting on every live row. The value patterns come from CurrencyUtils,
            // chosen by the IsSymbolAfterValue column when the table has one and otherwise as if
            // it were false. The separators and group size come from the invariant culture, which
            // gives "." as the decimal separator, "," as the group separator and 3 as the group
            // size.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.1"))
            {
                // V10.1 changed default values
                foreach (DataRow dr in table.Rows)
                {
                    if (dr.RowState != DataRowState.Deleted && dr.RowState != DataRowState.Detached)
                    {
                        bool isSymbolAfterValue = false;
                        if (table.Columns.Contains("IsSymbolAfterValue"))
                        {
                            isSymbolAfterValue = DataAccessManager.GetSafeDbBool(dr["IsSymbolAfterValue"]);
                        }

                        dr["PositiveValuePattern"] = CurrencyUtils.GetDefaultPositiveValuePattern(isSymbolAfterValue);
                        dr["NegativeValuePattern"] = CurrencyUtils.GetDefaultNegativeValuePattern(isSymbolAfterValue);
                        dr["DecimalSeparator"] = NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator;
                        dr["DigitGroupingSeparator"] = NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;
                        // Only the first group size is kept, because the column holds a single
                        // integer.
                        dr["DigitGroupSize"] = NumberFormatInfo.InvariantInfo.CurrencyGroupSizes[0];
                    }
                }
            }
        }
	}
}
