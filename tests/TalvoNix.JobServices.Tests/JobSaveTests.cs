/*
 * Tests how job status objects are created, saved and deleted on the bid master job.
 * StartJobStatuses starts the request environment, initializes the two factories it needs while
 * they have no table name, and reports the job as loaded before each test uses the shared
 * JobStatusFactory. One test follows a new object into its Added save state and its INSERT text.
 * The other runs a delete with a throwing handler on the business object thread and checks that
 * the factory's batch is closed afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using Xunit;

namespace TalvoNix.JobServices.Tests
{
	public class JobSaveTests
	{
		private static Job StartJobStatuses()
		{
			JobTestEnvironment.StartRequests();
			Job bidMaster = JobTestEnvironment.BidMasterJob;
			// The start-up's factories this one needs (015 ApplicationInitializer's order), once per process.
			if (JobStatusFactory.GetFactory().TableName == null)
				JobStatusFactory.Initialize();
			if (ExcelLinkFactory.GetFactory().TableName == null)
				ExcelLinkFactory.Initialize();
			BusinessObjectManager.Instance.HandleJobLoaded(bidMaster, null);
			return bidMaster;
		}

		[Fact]
		public void ObjectCreatedThroughItsFactoryJoinsTheJobAsAddedAndItsSaveStopsAtTheUnopenedConnection()
		{
			Job bidMaster = StartJobStatuses();
			JobStatusFactory factory = JobStatusFactory.GetFactory();

			// "Description" and "Bidding" go in as a column name and its value, and the returned
			// list holds the created object.
			List<BusinessObject> created = factory.InsertNewObjects(bidMaster, null, "Description", "Bidding");

			JobStatus status = (JobStatus)Assert.Single(created);
			// The factory returns the same instance when asked by UID, so the new object is
			// already registered with the job.
			Assert.Same(status, factory.GetBusinessObject(bidMaster, status.UID));
			Assert.Equal("Bidding", status.GetColumnValue("Description"));
			Assert.True(status.IsNew);
			Assert.True(status.IsDirty);

			BusinessObjectDataState state = status.GetModifiedObjectState(null, true, false, out Hashtable _);
			Assert.Equal(BusinessObjectState.Added, state.RecordState);
			// The full table name is the prefix followed by the factory's table name, as SaveData
			// receives it.
			string tableName = factory.TablePrefix + factory.TableName;
			// InsertCommandText is non-public on the base BusinessObjectFactory. It keeps a {0}
			// placeholder where the table name goes and lists the columns in alphabetical order.
			string insert = (string)typeof(BusinessObjectFactory).GetProperty("InsertCommandText", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(factory);
			Assert.Equal("INSERT INTO {0} ([Description], [OldDescription], [SaveID], [Type], [UID]) VALUES (@Description, @OldDescription, @SaveID, @Type, @UID)", insert);
			// The save sends that INSERT (as BidMaster.dbo.JobStatuses) in the connection StoredJobStateManager
			// opens; with none open it stops at ExecuteNonQuery.
			using (SqlConnection connection = new SqlConnection("Data Source=127.0.0.1;Integrated Security=true"))
				Assert.Throws<InvalidOperationException>(() => factory.SaveData(bidMaster.Code, tableName, new ArrayList { state }, null, connection, null));
		}

		/// <summary>Deletes on the business object thread, as the delete request does; the failure stays there.</summary>
		public static bool DeleteAndTellIfTheBatchIsOpen(Job job, ArrayList statuses)
		{
			try
			{
				JobStatusFactory.GetFactory().DeleteBusinessObjects(job, statuses);
			}
			catch (InvalidOperationException)
			{
			}
			// The batch state is read after the catch, so a false result means the batch ended
			// even though the delete threw.
			return JobStatusFactory.GetFactory().IsBatchOperationInProgress(job);
		}

		[Fact]
		public void DeleteThatThrowsStillEndsTheFactorysBatch()
		{
			Job bidMaster = StartJobStatuses();
			JobStatusFactory factory = JobStatusFactory.GetFactory();
			ArrayList statuses = new ArrayList(factory.InsertNewObjects(bidMaster, null, "Description", "Lost"));
			statuses.AddRange(factory.InsertNewObjects(bidMaster, null, "Description", "Won"));
			// The handler throws only when the second status is offered for deletion, so the first
			// is handled before the failure.
			EventHandler<BusinessObjectCanBeDeletedEventArgs> fail = (sender, e) => { if (e.Candidate == statuses[1]) throw new InvalidOperationException(); };
			factory.BusinessObjectCanBeDeleted += fail;
			try
			{
				Assert.False((bool)BusinessObjectRequestManager.RequestLocalWork(null, typeof(JobSaveTests), false, nameof(DeleteAndTellIfTheBatchIsOpen), null, bidMaster, statuses));
			}
			finally
			{
				// The handler is removed in finally because every test reaches the same factory
				// through GetFactory.
				factory.BusinessObjectCanBeDeleted -= fail;
			}
			// The first status stays deleted even though deleting the second one failed.
			Assert.True(((BusinessObject)statuses[0]).IsDeleted);
		}
	}
}
