using System;
using System.Data;
using System.Data.SqlClient;
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// CostItem Notes business object.
	/// </summary>
	[Serializable]
	public class CostItemNotes : Notes 
	{
		#region Fields

		/// <summary>
		/// Cache for the CostItem property, kept in step with ParentUID.
		/// </summary>
		private CostItem mCostItem;

		#endregion
		
		#region Constructors

		/// <summary>
		/// Used by the factory only to remove circular reference issues.
		/// </summary>
		protected internal CostItemNotes() : base() {
		}

		/// <summary>
		/// Used by the factory when first creating the instance.
		/// </summary>
		/// <param name="job"></param>
		/// <param name="factory"></param>
		protected internal CostItemNotes(Job job, CostItemNotesFactory factory)	: base(job, factory) {
		}
		
		/// <summary>
		/// Initial constructor to return a new instance.
		/// </summary>
		/// <param name="job"></param>
		/// <param name="costItem"></param>
		/// <param name="factory"></param>
		protected internal CostItemNotes(Job job, CostItem costItem, CostItemNotesFactory factory)	: base(job, factory) {
			ParentUID = costItem.UID;
		}

		/// <summary>
		/// Constructor used by the factory only to return an existing instance.
		/// </summary>
		/// <param name="job"></param>
		/// <param name="columnValues"></param>
		/// <param name="factory"></param>
		protected internal CostItemNotes(Job job, object[] columnValues, CostItemNotesFactory factory) : base(job, columnValues, factory) {
		}

		#endregion

		#region Methods

		/// <summary>
		/// Copies into another job by first resolving the matching parent cost item there. Returns
		/// null when no parent can be resolved.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent) {
			// Instantiate a return variable.
			CostItemNotes costItemNotes = null;

			// Get the parent CostItem.
			CostItem costItem = (this.CostItem != null) ? (CostItem)this.CostItem.GetLikeInstance(job, parent) : null;

			// Check for a valid operation.
			if (costItem != null) {
				// Make the calling instance.
				costItemNotes = ((CostItemNotesFactory)mFactory).GetCostItemNotes(job, costItem);
			}

			// Return the value.
			return costItemNotes;
		}

		#endregion

		#region Properties

		/// <summary>
		/// In most cases this property should be false. It allows new versions of the instance to be created if 
		/// the user does not want to lose place.
		/// </summary>
		public override bool AllowCloneOverwrite {
			get {
				// Instantiate the return variable.
				bool allowOverwrite = false;

				// Check for a valid operation.
				if (this.CostItem != null) {
					// Notes follow their owning cost item's setting; with no parent, overwrite is
					// refused.
					allowOverwrite = this.CostItem.AllowCloneOverwrite;
				}
				
				// Return the value.
				return allowOverwrite;
			}
		}

		/// <summary>
		/// The UID of the parent CostItem.
		/// </summary>
		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, IsUnique=true, IsOwner=true, FactoryName="TalvoNix.CostItemServices.CostItemFactory")]
		public override Guid ParentUID {
			// The column is marked unique and owner, so each cost item has at most one note set.
			get {return base.GetColumnGuid("ParentUID");}			
			set {base.SetColumnValueDirect("ParentUID", ConvertGuid(value));}
		}

		/// <summary>
		/// Parent Cost Item of this instance.
		/// </summary>
		public CostItem CostItem
		{
			get { 
				// Reload only when no item is cached or the cached one no longer matches
				// ParentUID, so changing ParentUID is picked up on the next read.
				if (mCostItem == null || !mCostItem.UID.Equals(this.ParentUID)) {
					// No lookup is made for an empty ParentUID.
					if (!this.ParentUID.Equals(Guid.Empty)) {
						mCostItem = CostItemFactory.GetFactory().GetCostItem(mJob, this.ParentUID);
					}
				}

				return mCostItem; 
			}
		}

		#endregion
	}
}
