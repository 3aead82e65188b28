using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.CostItemServices;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Alternates
{
	/// <summary>
	/// CostItem override for the Alternates module
	/// </summary>
	public class AlternateOverrideCostItemFactory : AlternateOverrideItemFactory<CostItem, AlternateOverrideCostItem>
	{
		/// <summary>
		/// The single shared instance is built when the type is first used. Its constructor wires
		/// the cost item factory and subscribes to delete and alternate update events, so there is
		/// only one set of those handlers.
		/// </summary>
		private static readonly AlternateOverrideCostItemFactory mInstance =
			new AlternateOverrideCostItemFactory();

		/// <summary>
		/// Initialize the type-specific factory object with the specified object and known columns for that object.
		/// </summary>
		public static void Initialize()
		{
			// Init must run before AddVirtualColumns, so the table and prototype are registered
			// before any virtual columns are attached.
			mInstance.Init(new AlternateOverrideCostItem(), "AlternateOverrideCostItems");
			var filterByColumns = CostItemGUIUtils.GetFilterByColumns().ToList();
			filterByColumns.AddRange(CostItemGUIUtils.GetWbsColumns());
			filterByColumns.Add("WbsCode");
			if (AppConfiguration.Instance.IsCloudDeployment)
			{
				filterByColumns.AddRange(CostItemFactory.GetFactory().OriginalBudgetColumnNames);
				filterByColumns.AddRange(CostItemFactory.GetFactory().CurrentBudgetColumnNames);
			}
			// These virtual columns show cost item fields on the override row. The accessor gives
			// null for any other object type, so those columns stay empty instead of failing the
			// cast.
			mInstance.AddVirtualColumns(CostItemFactory.GetFactory(), x =>
			{
				if (!(x is AlternateOverrideCostItem))
				{
					return null;
				}

				return ((AlternateOverrideCostItem)x).Item;
			}, filterByColumns.ToArray());
		}

		/// <summary>
		/// Type-specific constructor. Initialize the object with the type-specific factory so that it can be
		/// used for item type unknown access.
		/// </summary>
		protected AlternateOverrideCostItemFactory()
		{
			InitAlternateOverrideItemFactory(
				CostItemFactory.GetFactory(),
				(job, values) => new AlternateOverrideCostItem(job, values, this),
				(job, alternate, costItem, factory) => new AlternateOverrideCostItem(job, alternate, costItem, (AlternateOverrideCostItemFactory)factory));
		}

		/// <summary>
		/// Singleton mechanics. Get the factory instance.
		/// </summary>
		/// <returns>BusObjectFactory</returns>
		public static AlternateOverrideCostItemFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// Indicates if the factory has any display levels associated with it.
		/// </summary>
		public override bool HasDisplayLevels
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the filter to use for the valid choices
		/// </summary>
		/// <param name="job">Job</param>
		/// <param name="columnInfo">The column info</param>
		/// <returns>The filter to use for the valid choices. Can return null to indicate no filter.</returns>
		public override Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
		{
			Filter filter = base.GetValidChoicesFilter(job, columnInfo);

			// The picker for ItemUID offers only CBS cost items that can be suspended and have no
			// parent.
			if (columnInfo.mColumnName == "ItemUID")
			{
				filter = filter ?? new Filter();
				filter.AddCondition("IsCBSItem", Condition.OperatorType.EQUAL, true);
				filter.AddCondition("CanSuspend", Condition.OperatorType.EQUAL, true);
				filter.AddCondition("ParentUID", Condition.OperatorType.BLANK, null);
			}

			return filter;
		}

		internal override bool ValidateCreateOverrideItems(Alternate alternate,
			IEnumerable<IAlternateItem> items, bool showPromptsAndErrors)
		{
			// The whole batch is rejected without a prompt if any cost item fails the eligibility
			// rules. Items that are not cost items skip this check and go on to the shared checks.
			if (items.OfType<CostItem>().Any(x => !x.IsCBSItem || !x.CanSuspend || x.ParentUID == Guid.Empty))
			{
				return false;
			}

			return base.ValidateCreateOverrideItems(alternate, items, showPromptsAndErrors);
		}
	}
}
