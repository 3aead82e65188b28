using System;
using System.Data.SqlClient;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.SecurityServices;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Consumes requests of type <c>MaxTimesheetNumber</c> that updates the library's max timesheet number column.
	/// </summary>
	/// <exclude />
	public class MaxTimesheetNumberTracker : BaseRequestConsumer
	{
		public MaxTimesheetNumberTracker()
			: base(ThreadingModel.DedicatedThread)
		{
			mUpdateCommand = new SqlCommand();
			// The WHERE clause makes the update only ever raise the stored value, so a smaller
			// number sent by another client cannot lower it.
			mUpdateCommand.CommandText = "UPDATE MaxTimesheetNumber SET MaxNumber=@MaxNumber WHERE @MaxNumber>MaxNumber";
			mUpdateCommand.Parameters.Add("@MaxNumber", System.Data.SqlDbType.Float);

			// note: deliberately not unsubscribing from the event because MaxTimesheetNumberTracker is a singleton that is
			// never destroyed.
			JobFactory.GetFactory().BusinessObjectsUpdated += new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleJobsUpdated);
		}

		/// <summary>
		/// [Client-side] Handles a new request that has been created.
		/// </summary>
		/// <param name="request">The new request that was created.</param>
		/// <param name="response">Always null.</param>
		/// <param name="result">Always null.</param>
		/// <returns>Always true.</returns>
		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			// Request data must be a boxed double; any other type throws InvalidCastException.
			UpdateMaxTimesheetNumber((double)request.Data);

			response = null;
			result = null;
			return true;
		}

		/// <summary>
		/// Gets the types of requests that this RequestConsumer consumes.
		/// </summary>
		/// <remarks>
		/// This client subscribes to the types of requests it consumes.
		/// </remarks>
		/// <returns>
		/// The types of requests that this RequestConsumer consumes.
		/// </returns>
		public override string[] GetTypesConsumed()
		{
			return new String[] { RequestType };
		}

		/// <summary>
		/// Compares the cached max timesheet number with the new timesheetNumber and updates the database 
		///  with the new timesheetNumber if it's greater.
		/// </summary>
		/// <param name="timesheetNumber">The new timesheetNumber to compare against the cached number.</param>
		private void UpdateMaxTimesheetNumber(double timesheetNumber)
		{
			// The lock also serialises use of the shared mUpdateCommand, whose Connection and
			// parameter are changed on each call.
			lock (mLock)
			{
				// The cache skips round-trips for numbers already written; it starts at 0, so
				// non-positive numbers are never sent.
				if (timesheetNumber > mMaxTimesheetNumber)
				{
					mMaxTimesheetNumber = timesheetNumber;

					using (SqlConnection cn = DataAccessManager.GetDatabaseConnection("HDLibrary", true, false))
					{
						mUpdateCommand.Connection = cn;
						mUpdateCommand.Parameters[0].Value = timesheetNumber;
						mUpdateCommand.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Used to support changing the library job out from underneath us. Clears the cache so that
		/// next time we check the number, it will be up to date.
		/// </summary>
		/// <param name="arg"></param>
		private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg)
		{
			foreach (BusinessObjectUpdatedEventArgs updatedArgs in arg.UpdatedArgsList)
			{
				if (((Job)updatedArgs.UpdatedObject).IsLibraryJob && updatedArgs.IsChanged("UniqueIdentifier"))
				{
					lock (mLock)
					{
						// -1 lets the next number of 0 or more reach the database after the
						// library job changes its UniqueIdentifier.
						mMaxTimesheetNumber = -1;
						return;
					}
				}
			}
		}

		public const string RequestType = "MaxTimesheetNumberTrackerRequest";

		private SqlCommand mUpdateCommand;
		private double mMaxTimesheetNumber;

		private object mLock = new Object();
	}
}
