/*
 * Keeps a filter for a dependent cost item, held in memory as a FilterComposite and stored as
 * bytes in the "Filter" image column. DependenceFilter builds the composite from the stored image
 * on first use, or from the cost item's predefined filter if that fails. StoreCachedValues writes
 * the composite's current image back into the column values. DependentCostItem looks up the owning
 * cost item by DependentCostItemUID and caches it. Cloning drops both cached references so the
 * clone rebuilds them from its own copied columns.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using TalvoNix.DataFoundationServices;
using TalvoNix.DataAccess;
using TalvoNix.ResourceServices;
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
	[Serializable]
	public class DependentCostItemFilter : BusinessObject
	{
		private FilterComposite mFilter = null;

		private DependentCostItemBase mCostItem = null;

		protected internal DependentCostItemFilter() {}

		protected internal DependentCostItemFilter(Job job, DependentCostItemFilterFactory factory)
			: base(job, factory) { }

		/// <summary>
		/// Sets the owner key and table name directly, then seeds the filter from the cost item's
		/// predefined filter.
		/// </summary>
		protected internal DependentCostItemFilter(Job job, DependentCostItemBase costItem, string tableName, DependentCostItemFilterFactory factory)
			: base(job, factory) 
		{
			// Set up FK relationship
			SetColumnValueDirect("DependentCostItemUID", costItem.UID);
			SetColumnValueDirect("TableName", tableName);

			// Init Filter
			Init(costItem);
		}

		protected internal DependentCostItemFilter(Job job, object[] columnValues, DependentCostItemFilterFactory factory) 
			: base(job, columnValues, factory) { }

		protected override void Dispose()
		{
			mFilter = null;
			
			mCostItem = null;

			base.Dispose ();
		}

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues ();

			if (mFactory.DefaultParentBusinessObjects != null)
			{
				// Only the first parent that is a DependentCostItemBase is used; if there is none,
				// Init does nothing and the filter stays unset.
				Init(mFactory.DefaultParentBusinessObjects.OfType<DependentCostItemBase>().FirstOrDefault());
			}
		}

		private void Init(DependentCostItemBase costItem)
		{
			if (costItem != null)
			{
				// Set up the filter from the cost item's predefined filter
				DependenceFilter = new FilterComposite (costItem.GetPredefinedFilter());
			}
		}

		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
		{
			// The base clone copies column values, but the cached fields still point at this
			// object's filter and cost item, so they are cleared next.
			DependentCostItemFilter clonedBO = (DependentCostItemFilter)base.CloneTo (job, isMove, out cloned, parentColumnName, newParent);

			// Destroy the references...
			clonedBO.mCostItem = null;

			clonedBO.mFilter = null;

			// Switch to our new Filter and stash it away...
			FilterComposite filter = clonedBO.DependenceFilter;

			// Dirty the cost item...
			clonedBO.DependentCostItem.IsDirty = true;

			CostItemFactory.GetFactory().SetFilterColumnNamesDirty(mJob);

			return clonedBO;
		}

		protected override void StoreCachedValues()
		{
			byte[] newValue = mFilter != null ? mFilter.GetImage() : null;

			// Syncs the column with the in-memory filter; a null filter stores null.
			int index = (int)mFactory.mColumnValueIndices["Filter"];

			if (!object.Equals(mCurrentColumnValues[index], newValue))
			{
				mCurrentColumnValues[index] = newValue;
				
				// Mark it dirty...
				SetDirty(index);
			}
		}	
        
		#region Column data and object properties.

		[DatabaseColumn("DependentCostItemUID", SqlDbType.UniqueIdentifier, 16, IsOwner=true, FactoryName="TalvoNix.CostItemServices.CostItemFactory", IsNullAllowed=false)]
		public Guid DependentCostItemUID
		{
			get { return GetColumnGuid("DependentCostItemUID"); }
			set { SetColumnValueDirect("DependentCostItemUID", value); }
		}

		[DatabaseColumn("Filter", SqlDbType.Image, 2147483647)]
		public virtual byte[] Filter
		{
			get { return GetColumnImage("Filter"); }
			set { SetColumnValueDirect("Filter", value); }
		}

		[DatabaseColumn("TableName", SqlDbType.NVarChar, 50, IsNullAllowed = false)]
		public virtual string TableName
		{
			get { return GetColumnString( "TableName" ); }
			set { SetColumnValueDirect( "TableName", value ); }
		}

		public FilterComposite DependenceFilter
		{
			get
			{
				if (mFilter == null)
				{
					try
					{
						// Any exception here is swallowed, so a corrupt image falls through to the
						// fallback below.
						mFilter = FilterComposite.ConstructFromImage(Filter);
					}
					catch
					{}
					finally
					{
						if (mFilter == null)
						{
							// The fallback also dirties the cost item and the filter column names,
							// because the stored image could not be used.
							mFilter = new FilterComposite(DependentCostItem.GetPredefinedFilter());
							DependentCostItem.IsDirty = true;
							CostItemFactory.GetFactory().SetFilterColumnNamesDirty(mJob);
						}
					}
				}
				return mFilter;
			}
			set
			{
				mFilter = value;
				// Keeps the image column in step with the composite; null clears both.
				Filter = mFilter == null ? null : mFilter.GetImage();
			}
		}

		public DependentCostItemBase DependentCostItem
		{
			get
			{
				// Fetches the item again if the cached one no longer matches the stored UID.
				if (mCostItem == null || !mCostItem.UID.Equals(DependentCostItemUID))
				{
					// With an empty UID, the cached value is left unchanged and may be null.
					if (DependentCostItemUID != Guid.Empty)
						mCostItem = (DependentCostItemBase)CostItemFactory.GetFactory().GetCostItem(mJob,DependentCostItemUID);
				}
				return mCostItem;
			}
		}
		#endregion
	}
}
