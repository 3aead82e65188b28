using System;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A competitor bidding the job: a contact and the bid amount calculated from its pay item
	/// prices, set against the job's current and target price.
	/// </summary>
	[Serializable]
	public class Competitor : BusinessObject
	{
		protected internal Competitor()
		{
		}

		protected internal Competitor(Job job, Guid contactUID, CompetitorFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("ContactUID", contactUID);
		}

		protected internal Competitor(Job job, object[] columnValues, CompetitorFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The competitor of the like contact in the given job.</summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			Contact contact = ContactFactory.GetFactory().GetContact(mJob, ContactUID);
			BusinessObject likeContact = contact?.GetLikeInstance(job, null);
			return (likeContact == null) ? null : mFactory.GetBusinessObject(job, "ContactUID", likeContact.UID);
		}

		public override string ToString()
		{
			return ContactFactory.GetFactory().GetContact(mJob, ContactUID)?.ContactDescriptor ?? string.Empty;
		}

		[DatabaseColumn("ContactUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0, FactoryName = "TalvoNix.ResourceServices.ContactFactory", IsNullAllowed = false, IsUnique = true, IsDisplayField = true)]
		public Guid ContactUID
		{
			get { return GetColumnGuid("ContactUID"); }
			set { SetColumnValueDirect("ContactUID", value); }
		}

		[DatabaseColumn("CalculatedBidAmount", SqlDbType.Float, 8, HumanReadableIndex = 1, IsReadOnly = true, FieldFormat = FieldFormat.Currency)]
		public double CalculatedBidAmount
		{
			get { return GetColumnDouble("CalculatedBidAmount"); }
			set { SetColumnValueDirect("CalculatedBidAmount", value); }
		}

		/// <summary>The competitor's bid less the job's current price.</summary>
		[DatabaseColumn("CurrentPriceVariance", SqlDbType.Float, 8, HumanReadableIndex = 2, IsReadOnly = true, IsDatabaseColumn = false, FieldFormat = FieldFormat.Currency)]
		public double CurrentPriceVariance
		{
			get { return CalculatedBidAmount - ((CompetitorFactory) mFactory).GetCurrentPrice(mJob); }
		}

		/// <summary>The competitor's bid less the job's target price.</summary>
		[DatabaseColumn("TargetPriceVariance", SqlDbType.Float, 8, HumanReadableIndex = 3, IsReadOnly = true, IsDatabaseColumn = false, FieldFormat = FieldFormat.Currency)]
		public double TargetPriceVariance
		{
			get { return CalculatedBidAmount - ((CompetitorFactory) mFactory).GetTargetPrice(mJob); }
		}
	}
}
