using System;
using System.Data;
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// The payment status of one pay item (table PaymentStatuses, found by PayItemUID). Written for
	/// 015's start-up from its callers: PayItem forwards changes of its PositionCode, LineID,
	/// Description, PaymentMethodUID, OriginalPayQuantity, TotalPrice, UnitOfMeasureUID, UserTag1-3UID
	/// and IsLeaf to this record under the names below, which show the pay item's values; the
	/// record stores only the pay item it belongs to.
	/// </summary>
	[Serializable]
	public class PaymentStatus : BusinessObject
	{
		protected internal PaymentStatus()
		{
		}

		protected internal PaymentStatus(Job job, PaymentStatusFactory factory) : base(job, factory)
		{
		}

		protected internal PaymentStatus(Job job, object[] columnValues, PaymentStatusFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("PayItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = PayItemFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid PayItemUID
		{
			get { return GetColumnGuid("PayItemUID"); }
			set { SetColumnValueDirect("PayItemUID", value); }
		}

		/// <summary>The pay item of this status; null when it no longer exists.</summary>
		public PayItem PayItem
		{
			get { return PayItemFactory.GetFactory().GetBusinessObject(mJob, PayItemUID) as PayItem; }
		}

		[DatabaseColumn("PositionCode", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsReadOnly = true)]
		public string PositionCode
		{
			get { return PayItem?.PositionCode; }
		}

		[DatabaseColumn("LineID", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsReadOnly = true)]
		public string LineID
		{
			get { return PayItem?.LineID; }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 5000, IsDatabaseColumn = false, IsReadOnly = true)]
		public string Description
		{
			get { return PayItem?.Description; }
		}

		[DatabaseColumn("PaymentMethod", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true)]
		public Guid PaymentMethod
		{
			get { return PayItem?.PaymentMethodUID ?? Guid.Empty; }
		}

		[DatabaseColumn("TotalPrice", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true)]
		public double TotalPrice
		{
			get { return PayItem?.TotalPrice ?? 0.0; }
		}

		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true)]
		public Guid UnitOfMeasureUID
		{
			get { return PayItem?.UnitOfMeasureUID ?? Guid.Empty; }
		}

		[DatabaseColumn("Tag1", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true)]
		public Guid Tag1
		{
			get { return PayItem?.UserTag1UID ?? Guid.Empty; }
		}

		[DatabaseColumn("Tag2", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true)]
		public Guid Tag2
		{
			get { return PayItem?.UserTag2UID ?? Guid.Empty; }
		}

		[DatabaseColumn("Tag3", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true)]
		public Guid Tag3
		{
			get { return PayItem?.UserTag3UID ?? Guid.Empty; }
		}

		[DatabaseColumn("IsLeaf", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true)]
		public bool IsLeaf
		{
			get { return PayItem?.IsLeaf ?? false; }
		}
	}
}
