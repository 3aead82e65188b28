/*
 * Keeps one shared factory that creates, looks up and refreshes haul calculators for each job.
 * Each calculator is keyed by the UID of the employment it serves, or by Guid.Empty for the
 * calculator created without an employment. Creation and lookup hand a command pair to the base
 * factory. While a batch is open, calculators flagged through SetCalculatorDirty are gathered per
 * job in a sorted list and recalculated once when the batch ends. When a job loads, the factory
 * subscribes to its cost item changes and forwards each created or updated cost item to the
 * calculators whose employment uses it. Jobs upgraded from older data get every calculator
 * refreshed after loading.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.ResourceServices;

namespace TalvoNix.CostItemServices
{
	#region class HaulCalculatorFactory
	public class HaulCalculatorFactory : BusinessObjectFactory
	{
		/// <summary>
		/// The constructor is private, so this is the only instance, and the fields below are
		/// shared by every job it handles.
		/// </summary>
		private static readonly HaulCalculatorFactory mInstance = new HaulCalculatorFactory();

		/// <summary>
		/// Gives the base factory a prototype calculator together with the "HaulCalculators" table
		/// name.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new HaulCalculator(), "HaulCalculators");
		}

		/// <summary>
		/// Looks up by ResourceEmploymentUID, and a null employment maps to Guid.Empty.
		/// CreateHaulCalculator(job) relies on that key for the calculator that has no employment.
		/// </summary>
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand(Employment employment)
			{
				mColumnValues["ResourceEmploymentUID"] = (employment == null) ? Guid.Empty : employment.UID;
			}
		}

		/// <summary>
		/// Builds the calculator that goes with its paired get command, using the job-only
		/// constructor when no employment was given.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private Employment mEmployment = null;

			public CreateCommand(Job job, Employment employment)
			{
				mJob = job;
				mEmployment = employment;
			}

			public override BusinessObject NewBusinessObject( BusinessObjectFactory factory )
			{
				if ( mEmployment == null )
					return new HaulCalculator( mJob, ( HaulCalculatorFactory ) factory );
				else
					return new HaulCalculator( mJob, mEmployment, ( HaulCalculatorFactory ) factory );
			}

			/// <summary>
			/// Null means no message text is supplied when a matching calculator already exists.
			/// </summary>
			public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
			{
				return null;
			}
		}

		/// <summary>
		/// Maps each job to a sorted ArrayList of calculators marked dirty during its current
		/// batch. The list is replaced at batch start and removed when the job closes.
		/// </summary>
		private Hashtable mDirtyCalculators = new Hashtable();
		/// <summary>
		/// Created on the first job load and then reused for every job, so HandleJobClosing can
		/// remove the same delegate it added.
		/// </summary>
		private BusinessObjectFactory.BusinessObjectsChangedEventHandler mCostItemsChangedHandler;
		/// <summary>
		/// Jobs flagged by UpgradeData. PostJobLoaded refreshes each one once and then drops it.
		/// </summary>
		private ArrayList mJobsNeedingRefresh = new ArrayList();

		#region constructors
		private HaulCalculatorFactory()
		{
		}
		#endregion

		public static HaulCalculatorFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return this.CreateHaulCalculator(job);
		}

		/// <summary>
		/// Both commands use a null employment, so the lookup key is Guid.Empty.
		/// </summary>
		public HaulCalculator CreateHaulCalculator(Job job)
		{
			BusinessObjectFactory.CreateBusinessObjectCommand createCommand = 
				new CreateCommand(job, null);
			BusinessObjectFactory.GetBusinessObjectCommand getCommand = new GetCommand(null);
			return (HaulCalculator) CreateBusinessObject(job, createCommand, getCommand);
		}

		public HaulCalculator CreateHaulCalculator(Job job, Employment employment)
		{
			BusinessObjectFactory.CreateBusinessObjectCommand createCommand =
				new CreateCommand(job, employment);
			BusinessObjectFactory.GetBusinessObjectCommand getCommand = 
				new GetCommand(employment);
			return (HaulCalculator) CreateBusinessObject(job, createCommand, getCommand);
		}

		/// <summary>
		/// Uses the same key rule as GetCommand: a null employment searches for Guid.Empty.
		/// </summary>
		public HaulCalculator GetHaulCalculator(Job job, Employment employment)
		{
			return (HaulCalculator) GetBusinessObject(job, "ResourceEmploymentUID", 
				employment == null ? (object) Guid.Empty : (object) employment.UID);
		}

		public HaulCalculator GetHaulCalculator(Job job, Guid UID)
		{
			return (HaulCalculator) GetBusinessObject(job, UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new HaulCalculator(job, columnValues, this);
		}

		/// <summary>
		/// Each batch starts with a fresh empty list, which discards anything left over for this
		/// job.
		/// </summary>
		protected override void BeginBatchOperationEx(Job job)
		{
			mDirtyCalculators[job] = new ArrayList();
		}

		/// <summary>
		/// Adds the calculator at its sorted position in its job's list, creating the list if no
		/// batch started one. BinarySearch returns the complement of the insertion point when the
		/// calculator is absent, so an entry already present is never added twice. Example: with
		/// the list [A, C], adding B gives index -2, and ~(-2) = 1, so B goes between A and C.
		/// </summary>
		public void SetCalculatorDirty(HaulCalculator calculator)
		{
			if (calculator != null)
			{
				ArrayList dirtyCalculators = (ArrayList) mDirtyCalculators[calculator.JobAttachedTo];
				if (dirtyCalculators == null)
				{
					dirtyCalculators = new ArrayList();
					mDirtyCalculators[calculator.JobAttachedTo] = dirtyCalculators;
				}

				int index = dirtyCalculators.BinarySearch(calculator);
				if (index < 0)
					dirtyCalculators.Insert(~index, calculator);
			}
		}

		/// <summary>
		/// Tells each collected calculator to recalculate unless it was deleted during the batch.
		/// The list is then cleared so the next batch starts empty.
		/// </summary>
		protected override void EndBatchOperationEx( Job job )
		{
			ArrayList dirtyCalculators = (ArrayList) mDirtyCalculators[job];
			if (dirtyCalculators != null)
			{
				for (int i = 0; i < dirtyCalculators.Count; i++)
				{
					HaulCalculator calculator = (HaulCalculator) dirtyCalculators[i];
					if (!calculator.IsDeleted)
						calculator.SetCalculatorDirty();
				}
				dirtyCalculators.Clear();
			}
		}

		/// <summary>
		/// Subscribes the shared handler to this job's cost item changes.
		/// </summary>
		protected override void HandleJobLoadedEx( Job job, CompleteJobState state )
		{
			if ( mCostItemsChangedHandler == null )
				mCostItemsChangedHandler = new BusinessObjectsChangedEventHandler( this.HandleCostItemsChanged );
			CostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler( job, mCostItemsChangedHandler );
		}

		/// <summary>
		/// Removes the subscription and the job's dirty list before the base cleanup runs.
		/// </summary>
		public override void HandleJobClosing( Job job )
		{
			CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler( job, mCostItemsChangedHandler );
			mDirtyCalculators.Remove( job );
			base.HandleJobClosing( job );
		}

		/// <summary>
		/// Calculators are touched only when the job has some and the change includes created or
		/// updated items. Both lists are searched with BinarySearch, so they must be sorted by cost
		/// item UID. A created match passes null, while an updated match passes its own event args.
		/// Wrapping the loop in a batch defers recalculation to EndBatchOperationEx.
		/// </summary>
		private void HandleCostItemsChanged( BusinessObjectsChangedEventArgs args )
		{
			// Basically handling what they added or changed in a hauling job
			Job job = args.Job;
			ArrayList calcs = GetBusinessObjects( job );
			if (calcs != null && calcs.Count > 0)
			{
				if (args.UpdatedArgsList.Count > 0 || args.CreatedArgsList.Count > 0) // only created or updated can happen directly
				{
					BeginBatchOperation( job );
					foreach ( HaulCalculator calc in calcs )
					{
						Employment employment = calc.Employment;
						if ( employment == null )
							continue;
		
						if ( args.CreatedArgsList.BinarySearch( employment.CostItemUID ) > -1 )
							calc.HandleCostItemUpdated( null );
						else
						{
							int index = args.UpdatedArgsList.BinarySearch( employment.CostItemUID );
							if ( index > -1 )
								calc.HandleCostItemUpdated( ( BusinessObjectUpdatedEventArgs ) args.UpdatedArgsList[ index ] );
						}
					}
					EndBatchOperation( job );
				}
			}
		}

		/// <summary>
		/// Runs after the base handling. A job queued by UpgradeData is removed from the queue
		/// first, then every calculator gets a null update, the same call a newly created cost item
		/// triggers.
		/// </summary>
		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);

			if (mJobsNeedingRefresh.Contains(job))
			{
				mJobsNeedingRefresh.Remove(job);
				foreach (HaulCalculator calc in GetBusinessObjects(job))
				{
					calc.HandleCostItemUpdated(null);
				}
			}
		}
		
		/// <summary>
		/// Only queues the job for PostJobLoaded when the saved data's version is older than the
		/// threshold passed to IsVersionOlder. The table itself is left unchanged.
		/// </summary>
		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			if (UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.1"))
			{
				mJobsNeedingRefresh.Add(job);
			}
		}
	}
	#endregion
}
