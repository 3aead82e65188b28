/*
 * Creates, finds and removes BenchmarkDataPointAssignment records keyed by the pair of
 * BenchmarkedObjectUID and DataPointKey. Lookups and creation go through GetCommand, which matches
 * both columns. When benchmarked objects are deleted in a loaded job, the handler deletes all of
 * their assignments in one batch.
 */
using System;
using System.Collections;
using TalvoNix.UtilityServices;

namespace TalvoNix.JobServices.BenchmarkServices
{
	public abstract class BenchmarkDataPointAssignmentFactory : BusinessObjectFactory
	{
		public abstract BenchmarkFactory GetBenchmarkFactory(); 

		protected BenchmarkDataPointAssignmentFactory() : base()
		{
			// The abstract GetBenchmarkFactory is called from this constructor, so a derived
			// override runs before the derived constructor body and must not depend on fields that
			// the body sets.
			GetBenchmarkFactory().GetBenchmarkedObjectFactory().BusinessObjectsDeleted += HandleBenchmarkedObjectsDeleted;
		}

		protected override BusinessObject CreateDefaultBusinessObject( Job job )
		{
			// Returning null means no default assignment is ever created.
			return null;
		}

		public BenchmarkDataPointAssignment CreateBenchmarkDataPointAssignment( Job job, Guid benchmarkedObjectUid, string dataPointKey )
		{
			// Passes both a create command and a get command for the same pair of UID and key.
			return ( BenchmarkDataPointAssignment ) CreateBusinessObject( job, new CreateCommand( job, benchmarkedObjectUid, dataPointKey ), new GetCommand( benchmarkedObjectUid, dataPointKey ) );
		}

		public BenchmarkDataPointAssignment GetBenchmarkDataPointAssignment( Job job, Guid uid )
		{
			return ( BenchmarkDataPointAssignment ) GetBusinessObject( job, uid );
		}

		public BenchmarkDataPointAssignment GetBenchmarkDataPointAssignment( Job job, Guid benchmarkedObjectUid, string dataPointKey )
		{
			return ( BenchmarkDataPointAssignment ) GetBusinessObject( job, new GetCommand( benchmarkedObjectUid, dataPointKey ) );
		}

		public Boolean IsDataPointAssigned( Job job, Guid benchmarkedObjectUid, string dataPointKey )
		{
			// A data point counts as assigned exactly when a lookup on both key columns returns an
			// object.
			return ( GetBusinessObject( job, new GetCommand( benchmarkedObjectUid, dataPointKey ) ) != null );
		}

		protected override BusinessObject CreateExistingBusinessObject( Job job, object[] columnValues )
		{
			return new BenchmarkDataPointAssignment( job, columnValues, this );
		}

		private void HandleBenchmarkedObjectsDeleted( BusinessObjectsDeletedEventArgs arg )
		{
			if ( arg.Job.IsLoaded == false )
				return; // in this case, everything gets cascade deleted in the database by the job
			// Wraps all the deletions in one BatchHelper, which is disposed when the loop ends.
			using ( new BatchHelper( arg.Job, this ) )
			{
				foreach ( BusinessObjectDeletedEventArgs args in arg.DeletedArgsList )
				{
					// Each deleted object must implement IBenchmarkedObject, or the cast throws.
					IBenchmarkedObject bmarkedObj = ( IBenchmarkedObject ) args.DeletedObject;
					// Matches are copied into an ArrayList before deleting, so the loop does not
					// enumerate a collection that the deletions may change.
					ArrayList assignments = new ArrayList( GetBusinessObjects( arg.Job, "BenchmarkedObjectUID", bmarkedObj.BenchmarkedObjectUID ) );
					foreach ( BenchmarkDataPointAssignment assignment in assignments )
						assignment.Delete( this, true );
				}
			}
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand( Guid benchmarkedObjectUid, string dataPointKey ) : base()
			{
				mColumnValues[ "BenchmarkedObjectUID" ] = benchmarkedObjectUid;
				mColumnValues[ "DataPointKey" ] = dataPointKey;
			}
		}

		/// <summary>
		/// Keeps the job and key values until the factory calls NewBusinessObject, which builds the
		/// new assignment.
		/// </summary>
		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private Guid mBenchmarkedObjectUid;
			private string mDataPointKey;

			public CreateCommand( Job job, Guid benchmarkedObjectUid, string dataPointKey ) : base()
			{
				mJob = job;
				mBenchmarkedObjectUid = benchmarkedObjectUid;
				mDataPointKey = dataPointKey;
			}

			public override BusinessObject NewBusinessObject( BusinessObjectFactory factory )
			{
				return new BenchmarkDataPointAssignment( mJob, mBenchmarkedObjectUid, mDataPointKey, ( BenchmarkDataPointAssignmentFactory ) factory );
			}
		}
	}
}
