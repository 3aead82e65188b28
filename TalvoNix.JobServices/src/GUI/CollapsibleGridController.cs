using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.XtraGrid.Views.Base;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Shows the rows of a grid whose objects form a hierarchy (ICollapsibleItem) as an outline:
	/// the rows under a collapsed item are hidden. Only the rows whose FilterColumnName holds
	/// FilterValue are listed (when a column is given); items whose parent is RootParentUID are
	/// the top of the outline. As an action consumer of the register it leaves its actions
	/// available.
	/// </summary>
	public class CollapsibleGridController : IActionConsumer
	{
		private readonly GridControlEx mGrid;
		private readonly GridViewEx mView;
		private readonly HashSet<Guid> mCollapsedUIDs = new HashSet<Guid>();
		private readonly Dictionary<object, ICollapsibleItem> mItemsByRow = new Dictionary<object, ICollapsibleItem>();
		private string mFilterColumnName;
		private object mFilterValue;
		private Guid mRootParentUID = Guid.Empty;

		/// <summary>
		/// For a grid of data rows (for example cost items read into a table): the outline is
		/// built from the rows of the data view (UID and ParentUID columns); without a data view
		/// the grid's objects are the items.
		/// </summary>
		public CollapsibleGridController(GridControlEx grid, DataView dataView)
		{
			mGrid = grid;
			mView = grid.PrimaryView;
			if (dataView != null)
			{
				foreach (CollapsibleItemRow item in CollapsibleItemRow.BuildFromCostItemsTable(dataView.Table))
					mItemsByRow[item.Row] = item;
			}
			mView.CustomRowFilter += HandleCustomRowFilter;
		}

		public CollapsibleGridController(Job job, RegisterController controller, BusinessObjectFactory factory)
			: this(controller.GridControl, (DataView)null)
		{
			Job = job;
			Factory = factory;
		}

		public CollapsibleGridController(Job job, RegisterController controller, BusinessObjectFactory factory, bool isExpanded, bool hideDetailsOnSuperiors)
			: this(job, controller, factory)
		{
			HideDetailsOnSuperiors = hideDetailsOnSuperiors;
			if (!isExpanded)
				SetAllExpanded(false);
		}

		public Job Job { get; }

		public BusinessObjectFactory Factory { get; }

		/// <summary>Whether the detail rows of items that have sub items are left out.</summary>
		public bool HideDetailsOnSuperiors { get; set; }

		public string FilterColumnName
		{
			get { return mFilterColumnName; }
			set { mFilterColumnName = value; mView.RefreshData(); }
		}

		public object FilterValue
		{
			get { return mFilterValue; }
			set { mFilterValue = value; mView.RefreshData(); }
		}

		public Guid RootParentUID
		{
			get { return mRootParentUID; }
			set { mRootParentUID = value; mView.RefreshData(); }
		}

		/// <summary>Expands (shows all rows) or collapses every item that has sub items.</summary>
		public void SetAllExpanded(bool expanded)
		{
			mCollapsedUIDs.Clear();
			if (!expanded)
			{
				foreach (ICollapsibleItem item in mView.DataController.ListSource.Cast<object>().Select(GetItem).Where(i => i != null))
				{
					if (item.HasChildren)
						mCollapsedUIDs.Add(item.UID);
				}
			}
			mView.RefreshData();
		}

		public void SetExpanded(ICollapsibleItem item, bool expanded)
		{
			if (expanded)
				mCollapsedUIDs.Remove(item.UID);
			else if (item.HasChildren)
				mCollapsedUIDs.Add(item.UID);
			mView.RefreshData();
		}

		public bool IsExpanded(ICollapsibleItem item)
		{
			return !mCollapsedUIDs.Contains(item.UID);
		}

		private void HandleCustomRowFilter(object sender, RowFilterEventArgs e)
		{
			object row = mView.DataController.ListSource[e.ListSourceRow];
			if (mFilterColumnName != null)
			{
				IColumnDataContainer container = row as IColumnDataContainer;
				if (container != null && !Equals(container.GetFilterableColumnValue(mFilterColumnName), mFilterValue))
				{
					e.Visible = false;
					e.Handled = true;
					return;
				}
			}
			ICollapsibleItem item = GetItem(row);
			if (item == null || !e.Visible)
				return;
			// A row is hidden when any item above it, up to the top of the outline, is collapsed.
			for (ICollapsibleItem parent = item.ParentCollapsibleItem; parent != null && parent.UID != mRootParentUID; parent = parent.ParentCollapsibleItem)
			{
				if (mCollapsedUIDs.Contains(parent.UID))
				{
					e.Visible = false;
					e.Handled = true;
					return;
				}
			}
		}

		/// <summary>The item a row of the grid shows: the row itself, or the outline item of its data row.</summary>
		private ICollapsibleItem GetItem(object row)
		{
			ICollapsibleItem item = row as ICollapsibleItem;
			if (item != null)
				return item;
			DataRow dataRow = (row as DataRowView)?.Row ?? row as DataRow;
			return dataRow != null && mItemsByRow.TryGetValue(dataRow, out item) ? item : null;
		}

		#region IActionConsumer Members

		public bool IsFocusRequired
		{
			get { return false; }
		}

		public bool IsActionAvailable(Action action)
		{
			return true;
		}

		public bool IsActionVisible(Action action, ActionEventArgs e)
		{
			return true;
		}

		public bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			return true;
		}

		public Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
		{
			return action.DestinationDialogType;
		}

		#endregion
	}
}
