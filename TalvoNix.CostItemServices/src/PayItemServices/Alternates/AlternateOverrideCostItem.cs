/*
 * Record linking one cost item to an alternate as an override, built on the generic
 * AlternateOverrideItem base with CostItem as its item type; all three constructors only forward
 * to that base.
 */
using System;
using System.Data;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.CostItemServices;

namespace TalvoNix.PayItemServices.Alternates
{
	[Serializable]
	public partial class AlternateOverrideCostItem : AlternateOverrideItem<CostItem, AlternateOverrideCostItem>
	{
		#region Main Constructors

		protected internal AlternateOverrideCostItem() : base()
		{
		}
					
		protected internal AlternateOverrideCostItem( Job job, Alternate alternate, CostItem costItem, AlternateOverrideCostItemFactory factory ) : base( job, alternate, costItem, factory ) 
		{
		}

		protected internal AlternateOverrideCostItem( Job job, object[] columnValues, AlternateOverrideCostItemFactory factory ) : base( job, columnValues, factory )
		{
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// The attribute maps ItemUID to a 16-byte unique-identifier column that cannot be null, is
		/// read-only, is owned through the cost item factory, and is shown as the display field
		/// pinned to the left.
		/// </summary>
		[DatabaseColumn( ITEM_UID_COLUMN, SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsReadOnly = true, IsOwner = true, IsCaptionDynamic = true, 
			IsNullAllowed = false, HumanReadableIndex = 0f, IsDisplayField = true, PickRegisterImageName = "CBS.svg", Fixed = FixedColumn.Left )]
		public override Guid ItemUID
		{
			get
			{
				return ( GetColumnGuid( ITEM_UID_COLUMN ) );
			}
			set
			{
				SetColumnValueDirect( ITEM_UID_COLUMN, value );
			}
		}
		#endregion
	}
}
