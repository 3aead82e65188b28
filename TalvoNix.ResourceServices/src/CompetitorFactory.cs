/*
 * Singleton factory for competitor records that also keeps two in-memory tables of prices per job:
 * current prices pushed in through HandlePriceUpdated, and target prices set directly or read from
 * an updated object's TotalCost column. Each table has its own lock, and every read or write of a
 * table happens under that table's lock. A job with no entry reads as 0. HandleJobClosing drops
 * the job from both tables before the base handling runs. Initialize hands Init the prototype
 * Competitor and the table name.
 */
using System;
using System.Collections.Generic;

using TalvoNix.JobServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Factory of the competitors (table Competitors). It keeps each job's current price (from the
	/// pay items) and target price (from the target price item) that the competitors' bids are set
	/// against.
	/// </summary>
	public class CompetitorFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.ResourceServices.CompetitorFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		/// <summary>
		/// The constructor is protected, so this instance, returned by GetFactory, is the shared
		/// one.
		/// </summary>
		private static readonly CompetitorFactory mInstance = new CompetitorFactory();

		/// <summary>
		/// Keyed by the Job object. Entries stay until HandleJobClosing removes them, so a job that
		/// is never closed keeps its prices.
		/// </summary>
		private readonly Dictionary<Job, double> mCurrentPrices = new Dictionary<Job, double>();
		private readonly Dictionary<Job, double> mTargetPrices = new Dictionary<Job, double>();

		public static void Initialize()
		{
			mInstance.Init(new Competitor(), "Competitors");
		}

		protected CompetitorFactory()
		{
		}

		public static CompetitorFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>The competitors' register (the main window's Forms command opens it).</summary>
		public override Type GetRegisterDialogType()
		{
			return typeof(CompetitorRegisterDialog);
		}

		public Competitor GetCompetitor(Job job, Guid UID)
		{
			return (Competitor) GetBusinessObject(job, UID);
		}

		public Competitor CreateCompetitor(Job job, Guid contactUID)
		{
			// The create command builds the competitor for the contact, and the get command
			// matches on the same ContactUID. Both go to CreateBusinessObject together.
			return (Competitor) CreateBusinessObject(job, new CreateCommand(job, contactUID), new GetCommand(contactUID));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default competitor points at Guid.Empty as its contact.
			return CreateCompetitor(job, Guid.Empty);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Competitor(job, columnValues, this);
		}

		#region Prices

		public double GetCurrentPrice(Job job)
		{
			double price;
			lock (mCurrentPrices)
			{
				// TryGetValue leaves price at 0.0 when the job has no entry, so "no price reported
				// yet" and "price 0" look the same to callers.
				mCurrentPrices.TryGetValue(job, out price);
			}
			return price;
		}

		public double GetTargetPrice(Job job)
		{
			double price;
			lock (mTargetPrices)
			{
				mTargetPrices.TryGetValue(job, out price);
			}
			return price;
		}

		/// <summary>The job's current price changed (PayItemFactory's current price event).</summary>
		public void HandlePriceUpdated(Job job, double currentPrice)
		{
			lock (mCurrentPrices)
			{
				mCurrentPrices[job] = currentPrice;
			}
		}

		public void SetTargetPriceDirect(Job job, double targetPrice)
		{
			lock (mTargetPrices)
			{
				mTargetPrices[job] = targetPrice;
			}
		}

		/// <summary>The target price item was updated: its total cost is the new target price.</summary>
		public void HandleTargetPriceUpdated(BusinessObjectUpdatedEventArgs arg)
		{
			BusinessObject targetPrice = arg.UpdatedObject;
			// Ignores a null updated object and any update that did not touch TotalCost, so edits
			// to other columns keep the old target price.
			if (targetPrice != null && arg.IsChanged("TotalCost"))
			{
				object totalCost = targetPrice.GetColumnValue("TotalCost");
				SetTargetPriceDirect(targetPrice.JobAttachedTo, (totalCost is Quantity quantity) ? quantity.Value : Convert.ToDouble(totalCost));
			}
		}

		public override void HandleJobClosing(Job job)
		{
			// The two locks are taken one after the other, never nested, so this cannot deadlock
			// against the single-lock readers and writers above.
			lock (mCurrentPrices)
			{
				mCurrentPrices.Remove(job);
			}
			lock (mTargetPrices)
			{
				mTargetPrices.Remove(job);
			}
			base.HandleJobClosing(job);
		}

		#endregion

		/// <summary>
		/// The lookup key that pairs with CreateCommand: a competitor is matched by its ContactUID
		/// alone.
		/// </summary>
		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Guid contactUID)
			{
				mColumnValues["ContactUID"] = contactUID;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly Guid mContactUID;

			public CreateCommand(Job job, Guid contactUID)
			{
				mJob = job;
				mContactUID = contactUID;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new Competitor(mJob, mContactUID, (CompetitorFactory) factory);
			}
		}
	}
}
