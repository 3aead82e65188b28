using System;
using System.Collections.Generic;
using TalvoNix.JobServices;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	///		Implements a concrete BatchHelper to provide a convenient interface for beginning
	///		and ending batch processing on Timesheet and its child BusinessObjects.
	/// </summary>
	public class TimesheetBatchHelper : BatchHelper
	{
		#region Data Members
		/// <summary>
		/// Cached table names, built lazily by TableNamesInOrder and shared by every instance.
		/// </summary>
		private static string[] mTableNamesInOrder;
		#endregion Data Members

		#region Constructor

		/// <summary>
		///		Constructor.
		/// </summary>
		/// <param name="job">
		///		The job that the batch operations will be carried out on.
		/// </param>
		/// <seealso cref="BatchHelper"/>
		public TimesheetBatchHelper(Job job)
			: this(job, false)
		{
		}

		/// <summary>
		///		Constructor.
		/// </summary>
		/// <param name="job">
		///		The job that the batch operations will be carried out on.
		/// </param>
		/// <param name="delay">
		///		Set to <b>true</b> to queue insert and update operations,
		///		<b>false</b> to immediately start updating factories in batch mode. 
		/// </param>
		/// <seealso cref="BatchHelper"/>
		public TimesheetBatchHelper(Job job, bool delay)
			: this(job, delay, GetFactoriesInOrder())
		{
		}

        /// <summary>
        ///		Constructor.
        /// </summary>
        /// <param name="job">
        ///		The job that the batch operations will be carried out on.
        /// </param>
        /// <param name="factories">
        ///		List of factories to use.
        /// </param>
		public TimesheetBatchHelper(Job job, List<TSFactory> factories)
			: this(job, false, factories)
		{
		}

		/// <summary>
		///		Constructor.
		/// </summary>
		/// <param name="job">
		///		The job that the batch operations will be carried out on.
		/// </param>
		/// <param name="delay">
		///		Set to <b>true</b> to queue insert and update operations,
		///		<b>false</b> to immediately start updating factories in batch mode. 
		/// </param>
		/// <param name="factories">
		///		List of factories to use.
		/// </param>
		/// <seealso cref="BatchHelper"/>
		public TimesheetBatchHelper(Job job, bool delay, List<TSFactory> factories)
			: base(job, delay, factories.ConvertAll<BusinessObjectFactory>(delegate (TSFactory tf) { return tf; }).ToArray())
		{
		}
		#endregion Constructor

		#region Public Methods
		/// <summary>
		///		Gets the <see cref="TSFactory"/> derived classes in an ordered list.
		/// </summary>
		/// <seealso cref="TableNamesInOrder"/>
		public static List<TSFactory> GetFactoriesInOrder()
		{
			return GetFactoriesInOrder(false, false);
		}

		/// <summary>
		///		Gets the <see cref="TSFactory"/> derived classes in an ordered list.
		/// </summary>
		/// <param name="onlyChildren">
		///		Set to <b>true</b> if only child factories should be returned,
		///		<i>false</i> otherwise.
		/// </param>
		/// <seealso cref="TableNamesInOrder"/>
		public static List<TSFactory> GetFactoriesInOrder(bool onlyChildren)
		{
			return GetFactoriesInOrder(onlyChildren, false);
		}

		/// <summary>
		///		Gets the <see cref="TSFactory"/> derived classes in an ordered list.
		/// </summary>
		/// <param name="onlyChildren">
		///		Set to <b>true</b> if only child factories should be returned,
		///		<i>false</i> otherwise.
		/// </param>
		/// <param name="reverse">
		///		Set to <b>true</b> to return factories in reverse order.
		/// </param>
		/// <seealso cref="TableNamesInOrder"/>
		public static List<TSFactory> GetFactoriesInOrder(bool onlyChildren, bool reverse)
		{
			List<TSFactory> factories = new List<TSFactory>();

			// The order of this array sets the processing order. Names with no registered factory
			// are skipped, and so are factories that are not TSFactory.
			foreach (string tableName in TableNamesInOrder)
			{
				TSFactory tf = BusinessObjectManager.Instance.GetFactory(tableName) as TSFactory;

				if (tf != null)
				{
					// With onlyChildren set, the factory must also implement
					// ITimesheetChildFactory. A factory that fails this check is left out
					// entirely, not placed elsewhere in the list.
					if (!onlyChildren || tf is ITimesheetChildFactory)
					{
						factories.Add(tf);
					}
				}
			}

			if (reverse)
			{
				// Reversal happens after filtering, so the children-only list is reversed as well.
				factories.Reverse();
			}

			return factories;
		}

		public static void BeginBatchOperationAll(Job job)
		{
			// Opens every timesheet factory in TableNamesInOrder order. Pair each call with
			// EndBatchOperationAll for the same job.
			GetFactoriesInOrder().ForEach(delegate (TSFactory tf) { tf.BeginBatchOperation(job); });
		}

		public static void EndBatchOperationAll(Job job)
		{
			// Closes in the reverse of the opening order, so the last table opened is the first
			// one closed.
			GetFactoriesInOrder(false, true).ForEach(delegate (TSFactory tf) { tf.EndBatchOperation(job); });
		}
		#endregion Public Methods

		#region Public Properties
		/// <summary>
		///		Gets the table names in the order that TimesheetBatchHelpers 
		///		will process factories on a job.
		/// </summary>
		/// <seealso cref="GetFactoriesInOrder()"/>
		public static string[] TableNamesInOrder
		{
			get
			{
				// The names are built once on first access and then cached. There is no locking,
				// so two threads arriving at the same time may each build the array, and the last
				// one assigned is kept.
				if (mTableNamesInOrder == null)
				{
					// Each table name is read from its factory instance, so every one of these
					// factories must be available the first time this property is read.
					mTableNamesInOrder = new string[]
					{
						TimesheetFactory.GetFactory().TableName,
						TimesheetDetailFactory.GetFactory().TableName,
						CostItemProgressFactory.GetFactory().TableName,
						TimesheetExpenseFactory.GetFactory().TableName,
						EmployeeTimeFactory.GetFactory().TableName,
						TimesheetExpenseDetailFactory.GetFactory().TableName
					};
				}

				return mTableNamesInOrder;
			}
		}
		#endregion Public Properties
	}
}
