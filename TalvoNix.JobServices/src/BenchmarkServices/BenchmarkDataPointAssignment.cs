/*
 * Records that one data point, identified by its DataPointKey, is explicitly included for a
 * benchmarked object. BenchmarkDataPoint.IsIncluded only checks whether such a record exists, and
 * the record's only stored columns are the benchmarked object's UID and the key.
 */
using System;
using System.Data;

namespace TalvoNix.JobServices.BenchmarkServices
{
	[Serializable]
	public class BenchmarkDataPointAssignment : BusinessObject
	{
		private BusinessObject mBenchmarkedObject;

		public BenchmarkDataPointAssignment() { }

		/// <summary>
		/// Used for new assignments: the two key columns are set directly from the arguments.
		/// </summary>
		protected internal BenchmarkDataPointAssignment( Job job, Guid benchmarkedObjectUID, string dataPointKey, BenchmarkDataPointAssignmentFactory factory ) : base( job, factory )
		{
			SetColumnValueDirect( "BenchmarkedObjectUID", benchmarkedObjectUID );
			SetColumnValueDirect( "DataPointKey", dataPointKey );
		}

		/// <summary>
		/// Used when an existing row is loaded, with the values in the factory's column order.
		/// </summary>
		protected internal BenchmarkDataPointAssignment( Job job, object[] columnValues, BenchmarkDataPointAssignmentFactory factory ) : base( job, columnValues, factory ) { }

		public BusinessObject BenchmarkedObject
		{
			get
			{
				// Resolved lazily through the assignment factory's benchmark factory; a null
				// result is looked up again on the next access.
				if ( mBenchmarkedObject == null )
					mBenchmarkedObject = ( ( BenchmarkDataPointAssignmentFactory ) mFactory ).GetBenchmarkFactory().GetBenchmarkedObject( mJob, BenchmarkedObjectUID );
				return mBenchmarkedObject;
			}
		}

		#region Columns

		#region Public

		#region Read-Only
		#endregion Read-Only
		#region Writable

		[DatabaseColumn( "BenchmarkedObjectUID", SqlDbType.UniqueIdentifier, 16 )]
		public Guid BenchmarkedObjectUID
		{
			get
			{
				return GetColumnGuid( "BenchmarkedObjectUID" );
			}
			set
			{
				// The value is passed through ConvertGuid before it is stored, as in
				// BenchmarkDataPoint.
				SetColumnValueDirect( "BenchmarkedObjectUID", ConvertGuid( value ) );
			}
		}

		[DatabaseColumn( "DataPointKey", SqlDbType.NVarChar, 255 )]
		public String DataPointKey
		{
			get
			{
				return GetColumnString( "DataPointKey" );
			}
			set
			{
				SetColumnValueDirect( "DataPointKey", value );
			}
		}

		#endregion Writable
		#endregion Public

		#endregion Columns
	}
}
