/*
 * Singleton factory for account/cost-item utilization rows, registered under the
 * "AccountCostItemUtilizations" name. New rows are made by passing CreateBusinessObject a pair of
 * commands: one that identifies the row by account-utilization UID and cost-item UID, and one that
 * constructs it. Stored rows are rebuilt from column values. Initialize registers the prototype
 * and then exposes selected cost-item columns as virtual columns, each read from the row's
 * CostItem. Lookups by utilization and cost item filter the rows loaded for that cost item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Implements the concrete factory class for AccountCostItemUtilization
	/// </summary>
	public class AccountCostItemUtilizationFactory : BusinessObjectFactory, ILockedFactory
	{
		/// <summary>
		/// Carries the two UIDs that identify a row, handed to CreateBusinessObject alongside the
		/// CreateCommand.
		/// </summary>
		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(AccountUtilization accountUtilization, CostItem costItem)
			{
				mColumnValues["AccountUtilizationUID"] = accountUtilization.UID;
				mColumnValues["CostItemUID"] = costItem.UID;
			}
		}

		/// <summary>
		/// Holds the job and both parents until the base asks for the object, then builds it with
		/// the new-row constructor.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private AccountUtilization mAccountUtilization;
			private CostItem mCostItem;

			public CreateCommand(Job job, AccountUtilization accountUtilization, CostItem costItem)
			{
				mJob = job;
				mAccountUtilization = accountUtilization;
				mCostItem = costItem;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new AccountCostItemUtilization(mJob, mAccountUtilization, mCostItem,
					(AccountCostItemUtilizationFactory)factory);
			}

			public override bool IsAlwaysCreateNew
			{
				get { return true; }
			}
		}

		#region Factory Initialization

		/// <summary>
		/// Built when the type initializes, but it is unusable until Initialize has called Init on
		/// it.
		/// </summary>
		private static readonly AccountCostItemUtilizationFactory mInstance =
			new AccountCostItemUtilizationFactory();

		public static void Initialize()
		{
            // this is here to ensure we initialize before "CostItemServices.Startup" which initializes the
			// CostItemUtilizationFactory which 
			// depends on this being initialized first.
			mInstance.Init(new AccountCostItemUtilization(), "AccountCostItemUtilizations");

            // Starts from cost-item columns that count as filter-by or WBS columns; cloud
            // deployments also get the original and current budget columns.
            List<string> columns = CostItemFactory.GetFactory().ColumnNames
                .Where(s => GUI.CostItemGUIUtils.IsFilterByColumn(s) || GUI.CostItemGUIUtils.IsWbsColumn(s)).ToList();

            if (AppConfiguration.Instance.IsCloudDeployment)
            {
                columns.AddRange(CostItemFactory.GetFactory().OriginalBudgetColumnNames);
                columns.AddRange(CostItemFactory.GetFactory().CurrentBudgetColumnNames);
            }

			// add virtual columns to this factory, either from the CostItem factory or the
			// Account factory.  we specify how to get from one to the other, and then the
			// factory calls columnvalue, and whether it's filterby, so it invokes the regular
			// columnvalue call on the corresponding business object, rather than calling virtualcolumnvalue
            mInstance.AddVirtualColumns(CostItemFactory.GetFactory(),
				x => { return x is AccountCostItemUtilization ? ((AccountCostItemUtilization)x).CostItem : null; },
                columns.ToArray());
		}

		private AccountCostItemUtilizationFactory()
		{
		}

		public static AccountCostItemUtilizationFactory GetFactory()
		{
			return mInstance;
		}

        public override Type GetRegisterDialogType()
        {
            return null;
        }

		public override bool IsExcelLinkingAllowed
		{
			get { return false; }
		}

		public override bool HasDisplayLevels
		{
			get { return true; }
		}

		public override bool IsCurrencyAware
		{
			get { return true; }
		}

		public override bool IsUnitOfMeasureAware
		{
			get { return true; }
		}

		protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return new AccountCostItemUtilizationFactoryConsumer(this);
		}

		#endregion

		/// <summary>
		/// Returns null, so this factory supplies no default object.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// we don't even have an add new button
			return null;
		}

		/// <summary>
		/// The cast assumes the base returns this factory's type, which CreateCommand and
		/// CreateExistingBusinessObject both produce.
		/// </summary>
		public AccountCostItemUtilization CreateAccountCostItemUtilization(Job job,
			AccountUtilization accountUtilization, CostItem costItem)
		{
			return (AccountCostItemUtilization)CreateBusinessObject(job,
				new CreateCommand(job, accountUtilization, costItem),
				new GetCommand(accountUtilization, costItem));
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job,
			object[] columnValues)
		{
			return new AccountCostItemUtilization(job, columnValues, this);
		}

		public AccountCostItemUtilization GetAccountCostItemUtilization(Job job, Guid UID)
		{
			return (AccountCostItemUtilization)GetBusinessObject(job, UID);
		}

		public AccountCostItemUtilization GetAccountCostItemUtilization(Job job,
			AccountUtilization accountUtilization, CostItem costItem)
		{
			// Returns null when either argument is null. Otherwise it takes the first row for the
			// cost item whose AccountUtilizationUID matches, or null when none does. For example,
			// for a cost item with rows for utilizations U1 and U2, asking for U2 returns the
			// second row.
			if (accountUtilization != null && costItem != null)
			{
				return GetBusinessObjects(job, "CostItemUID", costItem.UID).
                    OfType<AccountCostItemUtilization>().FirstOrDefault(x => x.AccountUtilizationUID == accountUtilization.UID);
			}
			return null;
		}

		/// <summary>
		/// These batch and job-lifecycle overrides only call the base.
		/// </summary>
		protected override void BeginBatchOperationEx(Job job)
		{
			base.BeginBatchOperationEx(job);
		}

		protected override void EndBatchOperationEx(Job job)
		{
			base.EndBatchOperationEx(job);
		}

		#region Implementation of ILockedFactory

		protected override void HandleJobLoadedEx(Job job, CompleteJobState jobState)
		{
			base.HandleJobLoadedEx(job, jobState);
		}

		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);
		}

		public override void HandleJobReady(Job job)
		{
			base.HandleJobReady(job);
		}

		public override void HandlePostJobReady(Job job)
		{
			base.HandlePostJobReady(job);
		}

        public override void HandleJobClosing(Job job)
        {
			base.HandleJobClosing(job);
        }

		#endregion
	}
}
