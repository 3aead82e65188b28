using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// A seller's priced line for one job item in a quote: the cost items (table QuoteCostItems) and the resources (table
	/// QuoteResourceItems) of a quote. QuoteGroupTag.GetQuoteItems reads their award state and prices through IQuoteItem,
	/// and awarding one copies its prices and seller onto the cost item or resource (QuotableObjectUtils.Award). The
	/// seller, its contact and its commitments are those of the quote that owns the line.
	/// </summary>
	[Serializable]
	public abstract class QuoteLineItem : BusinessObject, IQuoteItem
	{
		protected internal QuoteLineItem()
		{
		}

		protected internal QuoteLineItem(Job job, BusinessObjectFactory factory) : base(job, factory)
		{
		}

		protected internal QuoteLineItem(Job job, object[] columnValues, BusinessObjectFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("QuoteUID", SqlDbType.UniqueIdentifier, 16, FactoryName = QuoteFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid QuoteUID
		{
			get { return GetColumnGuid("QuoteUID"); }
			set { SetColumnValueDirect("QuoteUID", value); }
		}

		/// <summary>The job item the line prices (a cost item or a resource).</summary>
		[DatabaseColumn("ItemUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid ItemUID
		{
			get { return GetColumnGuid("ItemUID"); }
			set { SetColumnValueDirect("ItemUID", value); }
		}

		[DatabaseColumn("QuoteGroupUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.QuoteGroupTagFactory")]
		public Guid QuoteGroupUID
		{
			get { return GetColumnGuid("QuoteGroupUID"); }
			set { SetColumnValueDirect("QuoteGroupUID", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 255, HumanReadableIndex = 1)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("Awarded", SqlDbType.Bit, 1)]
		public bool Awarded
		{
			get { return GetColumnBool("Awarded"); }
			set { SetColumnValueDirect("Awarded", value); }
		}

		/// <summary>The seller's minority types (flags) as quoted.</summary>
		[DatabaseColumn("MinorityType", SqlDbType.Int, 4)]
		public MinorityTypes MinorityType
		{
			get { return (MinorityTypes) GetColumnInt("MinorityType"); }
			set { SetColumnValueDirect("MinorityType", (int) value); }
		}

		[DatabaseColumn("Free", SqlDbType.Bit, 1)]
		public bool Free
		{
			get { return GetColumnBool("Free"); }
			set { SetColumnValueDirect("Free", value); }
		}

		/// <summary>The price package the line is quoted in; empty for a line priced on its own.</summary>
		[DatabaseColumn("QuoteItemPackageUID", SqlDbType.UniqueIdentifier, 16, FactoryName = QuoteItemPackageFactory.ASSEMBLY_AND_CLASS_NAME)]
		public Guid QuoteItemPackageUID
		{
			get { return GetColumnGuid("QuoteItemPackageUID"); }
			set { SetColumnValueDirect("QuoteItemPackageUID", value); }
		}

		public bool IsNotPackage
		{
			get { return QuoteItemPackageUID == Guid.Empty; }
		}

		[DatabaseColumn("PackageCalculationType", SqlDbType.Int, 4)]
		public PackageCalculationType PackageCalculationType
		{
			get { return IsNotPackage ? PackageCalculationType.NonPackage : (PackageCalculationType) GetColumnInt("PackageCalculationType"); }
			set { SetColumnValueDirect("PackageCalculationType", (int) value); }
		}

		[DatabaseColumn("Price", SqlDbType.Float, 8)]
		[ViewDependentColumn("Price", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity Price
		{
			get { return GetColumnUnitQuantity("Price"); }
			set { SetColumnValueDirect("Price", value); }
		}

		[DatabaseColumn("Conditions", SqlDbType.Float, 8)]
		[ViewDependentColumn("Conditions", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity Conditions
		{
			get { return GetColumnUnitQuantity("Conditions"); }
			set { SetColumnValueDirect("Conditions", value); }
		}

		[DatabaseColumn("Taxes", SqlDbType.Float, 8)]
		[ViewDependentColumn("Taxes", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity Taxes
		{
			get { return GetColumnUnitQuantity("Taxes"); }
			set { SetColumnValueDirect("Taxes", value); }
		}

		[DatabaseColumn("Bond", SqlDbType.Float, 8)]
		[ViewDependentColumn("Bond", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity Bond
		{
			get { return GetColumnUnitQuantity("Bond"); }
			set { SetColumnValueDirect("Bond", value); }
		}

		/// <summary>The price of the whole quoted quantity.</summary>
		[DatabaseColumn("TotalPrice", SqlDbType.Float, 8)]
		public double TotalPrice
		{
			get { return GetColumnDouble("TotalPrice"); }
			set { SetColumnValueDirect("TotalPrice", value); }
		}

		public Quote Quote
		{
			get { return QuoteFactory.GetFactory().GetQuote(JobAttachedTo, QuoteUID); }
		}

		public string Seller
		{
			get { return Quote?.Seller; }
		}

		public string SellerPhone
		{
			get { return Quote?.GetContactValue("BusinessPhoneNumber") as string; }
		}

		public string ContactName
		{
			get { return Quote?.ContactName; }
		}

		public bool HasCommitments
		{
			get { return Quote != null && Quote.HasCommitments; }
		}

	}
}
