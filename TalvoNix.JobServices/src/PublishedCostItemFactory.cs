using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

using TalvoNix.DataAccess;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The factory for managing PublishedCostItems.
	/// </summary>
	public class PublishedCostItemFactory : BusinessObjectFactory, ICloudObsoleteFactory
	{
		/// <summary>
		/// Created eagerly when the class loads, but it stays unusable until Initialize binds it to
		/// the PublishedCostItems table.
		/// </summary>
		private static readonly PublishedCostItemFactory mInstance = new PublishedCostItemFactory();

		/// <summary>
		/// Initializes the singleton factory instance.  This static method must be called one time before using the factory.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new PublishedCostItem(), "PublishedCostItems");
		}

		private PublishedCostItemFactory()
		{
		}

		/// <summary>
		///  Gets the PublishedCostItemFactory singleton instance.
		/// </summary>
		/// <returns>the singleton instance</returns>
		public static PublishedCostItemFactory GetFactory()
		{
			return mInstance;
		}
		
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new PublishedCostItem(job, columnValues, this);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreatePublishedCostItem(job);
		}

		/// <summary>
		/// Creates a new PublishedCostItem, adds it to the database, and adds it to cached collections.
		/// </summary>
		/// <param name="job">The job in which the new item is added.</param>
		/// <returns>The newly created PublishedCostItem.</returns>
		public PublishedCostItem CreatePublishedCostItem(Job job)
		{
			return (PublishedCostItem)CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
		}

		/// <summary>
		/// Gets a published cost item using the unique key.
		/// </summary>
		/// <param name="job">The current job.</param>
		/// <param name="publishedJobCode">The code of the job in which the item is published.</param>
		/// <param name="phaseCode">The code of the item's phase.</param>
		/// <returns>The published cost item.</returns>
		public PublishedCostItem GetPublishedCostItem(Job job, string publishedJobCode, string phaseCode)
		{
			// Only the phase code goes to the lookup. The published job code is then matched in
			// memory, so the first item whose job code also matches is returned, and null is
			// returned when none does.
			IList list = GetBusinessObjects(job, "PhaseCode", phaseCode);
			foreach (PublishedCostItem pj in list) 
			{
				if (pj.PublishedJobCode == publishedJobCode)
				{
					return pj;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Gets a published cost item using the unique key.
		/// </summary>
		/// <param name="job">The current job.</param>
		/// <param name="jobUid">The UID of the job in which the item is published.</param>
		/// <param name="itemUid">The UID of the item.</param>
		/// <returns>The published cost item.</returns>
		public PublishedCostItem GetPublishedCostItem(Job job, Guid jobUid, Guid itemUid)
		{
			// Filters by item UID first, then by published job UID. The first match wins and null
			// means neither key pair matched.
			IList list = GetBusinessObjects(job, "ItemUID", itemUid);
			foreach (PublishedCostItem pj in list)
			{
				if (pj.PublishedJobUID == jobUid)
				{
					return pj;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Gets the type of register dialog.
		/// </summary>
		/// <returns>The type of register dialog.</returns>
		public override Type GetRegisterDialogType()
		{
			return typeof(GUI.PublishedCostItemRegisterDialog);
		}
		
		/// <summary>
		/// Checks whether this factory is mergeable or not.
		/// </summary>
		/// <param name="includePublishedJobs">true if published jobs are included.</param>
		/// <param name="includeFuelCosts">true if fuel costs are included.</param>
		/// <returns>true if this factory is mergeable, otherwise false.</returns>
		public override bool IsMergeableFactory(bool includePublishedJobs, bool includeFuelCosts) 
		{
			// Fuel costs have no effect here. Items take part in a merge only when published jobs
			// are included.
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
			// Deleted and detached rows are skipped because reading or writing their fields would
			// throw. HiddenSort is rewritten in place, and a null or non-string value reaches the
			// helper as null through the "as" cast.
			if (TalvoNix.UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.3")) 
			{
				foreach (DataRow row in table.Rows) 
				{
					if (row.RowState != DataRowState.Detached && row.RowState != DataRowState.Deleted) 
					{
						row["HiddenSort"] = HiddenSortHelper.ConvertHiddenSort(row["HiddenSort"] as string);
					}
				}
			}

			// This runs after the 2005.3 step, so a file older than both gets both conversions in
			// that order. Only rows flagged as cost items are changed, and a null IsCostItem
			// counts as not a cost item.
			if (TalvoNix.UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2007.1"))
			{
				foreach (DataRow row in table.Rows)
				{
					// upgrade HiddenSort2 for published cost items
					if (row.RowState != DataRowState.Detached && row.RowState != DataRowState.Deleted &&
						!row.IsNull("IsCostItem") && Convert.ToBoolean(row["IsCostItem"]))
					{
						string wbsCode = Convert.ToString(row["WbsCode"]);
						string publishedJobCode = Convert.ToString(row["PublishedJobCode"]);
						// The key is the job code, a dot, then the sortable WBS code, so items
						// sort by published job first. For example, job code "J1" gives "J1."
						// followed by the converted WBS code. A null WbsCode or job code becomes
						// an empty string through Convert.ToString.
						row["HiddenSort2"] = publishedJobCode + "." + HiddenSortHelper.GetSortableCode(wbsCode);
					}
				}
			}
		}
	
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand()
			{
			}

			/// <summary>
			/// Builds a lookup keyed on published job code plus phase code. Creation uses the
			/// parameterless form instead.
			/// </summary>
			public GetCommand(string publishedJobCode, string phaseCode)
			{
				ColumnValues["PublishedJobCode"] = publishedJobCode;
				ColumnValues["PhaseCode"] = phaseCode;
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
				return new PublishedCostItem(mJob, (PublishedCostItemFactory) factory);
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
