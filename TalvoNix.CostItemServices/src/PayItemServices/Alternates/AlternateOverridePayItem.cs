using System;
using System.Data;
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices.Alternates
{
	/// <summary>
	/// Alternate Override Pay Item specific business object
	/// </summary>
	[Serializable]
	public partial class AlternateOverridePayItem : AlternateOverrideItem<PayItem, AlternateOverridePayItem>
	{
		/// <summary>
		/// Class constructor.  Concrete classes need to have a constructor that calls HandleInitialDefaults().
		/// This will ensure that defaults get set appropriately.
		/// </summary>
		protected internal AlternateOverridePayItem()
			: base()
		{
		}

		/// <summary>
		/// Constructor for a new object associated with the given job.
		/// </summary>
		/// <param name="job">The job</param>
		/// <param name="alternate">The alternate</param>
		/// <param name="payItem">The pay item</param>
		protected internal AlternateOverridePayItem(Job job, Alternate alternate, PayItem payItem, AlternateOverridePayItemFactory factory)
			: base(job, alternate, payItem, factory)
		{
		}

		/// <summary>
		/// Class constructor from database
		/// values.
		/// </summary>
		protected internal AlternateOverridePayItem(Job job, object[] columnValues, AlternateOverridePayItemFactory factory)
			: base(job, columnValues, factory)
		{
		}
		
		/// <summary>
		/// Gets/sets the item UID that this override applies to.  This should only be set when you are overriding and initializing
		/// the same value in GetBusinessObject().
		/// </summary>
		[DatabaseColumn("ItemUID", SqlDbType.UniqueIdentifier, 16, IsReadOnly = true, IsOwner = true, IsCaptionDynamic = true,
			IsNullAllowed = false, FactoryName = "TalvoNix.PayItemServices.PayItemFactory", HumanReadableIndex = 0,
			IsDisplayField = true, Fixed = FixedColumn.Left, PickRegisterImageName = "PayItems.svg")]		
		public override Guid ItemUID
		{
			// The column is declared here, not in the base class, so each item type can name its
			// own owning factory and image.
			get { return GetColumnGuid("ItemUID"); }
			set { SetColumnValueDirect("ItemUID", value); }
		}
	}
}
