/*
 * Models one entry of a progress item: its owning item, its data source, a weather tag and five
 * user tags, each mapped to a column of ProgressItemDetails. The ProgressItem and Expenses
 * properties resolve the owner and the entry's expenses through their factories on every read, and
 * nothing is cached here. ProgressItem.SortedDetails gathers these entries, and its cost totals
 * sum their expenses.
 */
using System;
using System.Collections.Generic;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.JobProgressServices
{
	/// <summary>
	/// One dated entry of a progress item (table ProgressItemDetails), entered directly or from a timesheet, with
	/// its expenses.
	/// </summary>
	[Serializable]
	public class ProgressItemDetail : BusinessObject
	{
		/// <summary>Where an entry comes from.</summary>
		public enum DetailTypes
		{
			/// <summary>
			/// By default numbering ItemDirect is 0 and ItemTimeSheet is 1, so inserting a member
			/// before ItemTimeSheet changes its value.
			/// </summary>
			ItemDirect,
			ItemTimeSheet
		}

		protected internal ProgressItemDetail()
		{
		}

		protected internal ProgressItemDetail(Job job, object[] columnValues, ProgressItemDetailFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// IsOwner and IsMainRelation make the progress item this entry's parent;
		/// ProgressItemDetailFactory.GetDetails finds entries by this column.
		/// </summary>
		[DatabaseColumn("ProgressItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = ProgressItemFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid ProgressItemUID
		{
			get { return GetColumnGuid("ProgressItemUID"); }
			set { SetColumnValueDirect("ProgressItemUID", value); }
		}

		/// <summary>
		/// The column size limits the source text to 50 characters.
		/// </summary>
		[DatabaseColumn("DataSource", SqlDbType.NVarChar, 50)]
		public string DataSource
		{
			get { return GetColumnString("DataSource"); }
			set { SetColumnValueDirect("DataSource", value); }
		}

		[DatabaseColumn("WeatherTagUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.WeatherTagFactory")]
		public Guid WeatherTagUID
		{
			get { return GetColumnGuid("WeatherTagUID"); }
			set { SetColumnValueDirect("WeatherTagUID", value); }
		}

		/// <summary>
		/// The five user tag columns all point at UserTagFactory and differ only in their column
		/// names.
		/// </summary>
		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag1UID
		{
			get { return GetColumnGuid("UserTag1UID"); }
			set { SetColumnValueDirect("UserTag1UID", value); }
		}

		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag2UID
		{
			get { return GetColumnGuid("UserTag2UID"); }
			set { SetColumnValueDirect("UserTag2UID", value); }
		}

		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag3UID
		{
			get { return GetColumnGuid("UserTag3UID"); }
			set { SetColumnValueDirect("UserTag3UID", value); }
		}

		[DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag4UID
		{
			get { return GetColumnGuid("UserTag4UID"); }
			set { SetColumnValueDirect("UserTag4UID", value); }
		}

		[DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag5UID
		{
			get { return GetColumnGuid("UserTag5UID"); }
			set { SetColumnValueDirect("UserTag5UID", value); }
		}

		public ProgressItem ProgressItem
		{
			// Looks the item up again on every read. An empty ProgressItemUID reaches the factory
			// unchanged, because GetProgressItem does not check for it.
			get { return ProgressItemFactory.GetFactory().GetProgressItem(JobAttachedTo, ProgressItemUID); }
		}

		public IEnumerable<ProgressItemDetailExpense> Expenses
		{
			// Queries ProgressItemDetailExpenseFactory by this entry's UID on every read;
			// ProgressItem.GetTotalCost flattens these sequences across all of the item's entries.
			get { return ProgressItemDetailExpenseFactory.GetFactory().GetExpenses(JobAttachedTo, this); }
		}
	}
}
