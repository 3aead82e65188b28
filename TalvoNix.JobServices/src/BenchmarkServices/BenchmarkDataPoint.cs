/*
 * Holds one benchmark sample for a benchmarked object in a job: totals for man hours, quantities
 * and cost, the per-unit ratios derived from them, and a copy of job column values. Update fills
 * the columns from a BenchmarkDataPointInfo and GetBenchmarkDataPointInfo exports them back. For
 * most points Update computes the ratios from the totals, but Average points carry theirs in the
 * info's UnitCost fields and Tag dictionary. Unit of measure and currency come from the
 * benchmarked object, which is looked up lazily through the factory by BenchmarkedObjectUID.
 * Columns whose names contain "Secondary" use a separate secondary unit provider instead.
 * Inclusion depends on the point type, the benchmarked object's include-all flag, or an assignment
 * record kept by the assignment factory.
 */
using System.Collections.Generic;
using System;
using System.Data;

using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using System.Text;

namespace TalvoNix.JobServices.BenchmarkServices
{
	[Serializable]
	public class BenchmarkDataPoint : BusinessObject
	{
		/// <summary>
		/// Cache for BenchmarkedBusinessObject, filled on first access; if the factory returns null
		/// it stays null and the lookup is repeated on the next access.
		/// </summary>
		private BusinessObject mBenchmarkedObject;
		/// <summary>
		/// Unit provider that GetUnitOfMeasureProvider returns for "Secondary" columns; created in
		/// every constructor except the parameterless one, cleared in Dispose and deleted in
		/// DeleteEx.
		/// </summary>
		private SecondaryUnit mSecondaryUmProvider;

		/// <summary>
		/// Job column values keyed by column name; Update replaces it with a copy of the info's
		/// dictionary and GetBenchmarkDataPointInfo exports a copy, so the two never share one
		/// instance.
		/// </summary>
		public Dictionary<string, object> mJobColumnValues = new Dictionary<string, object>();

		/// <summary>
		/// Leaves mSecondaryUmProvider null, so DeleteEx skips it and GetUnitOfMeasureProvider
		/// returns null for "Secondary" columns.
		/// </summary>
		public BenchmarkDataPoint() { }

		protected internal BenchmarkDataPoint( Job job, BenchmarkDataPointFactory factory ) : base( job, factory )
		{
			// Created after the base constructor has run, with this point as its owner.
			mSecondaryUmProvider = SecondaryUnitFactory.GetFactory().CreateSecondaryUnit( this );
		}

		protected internal BenchmarkDataPoint( Job job, object[] columnValues, BenchmarkDataPointFactory factory )
			: base( job, columnValues, factory )
		{
			mSecondaryUmProvider = SecondaryUnitFactory.GetFactory().CreateSecondaryUnit( this );
		}

		protected internal BenchmarkDataPoint( Job job, BenchmarkDataPointInfo info, BenchmarkDataPointFactory factory ) : base( job, factory )
		{
			mSecondaryUmProvider = SecondaryUnitFactory.GetFactory().CreateSecondaryUnit( this );
			// Runs after the provider is set, so GetUnitOfMeasureProvider already returns it for
			// the Secondary values that Update builds.
			Update( info );
		}

		protected internal override void Dispose()
		{
			// The reference is dropped before base disposal; the provider itself is only deleted
			// through DeleteEx.
			mSecondaryUmProvider = null;
			base.Dispose();
		}

		public override Type GetRecordDialogType()
		{
			return null;
		}

		/// <summary>
		/// Writes every column with SetColumnValueDirect inside one BeginEdit/EndEdit pair. Example
		/// for a non-Average point with TotalCost 1000, PrimaryQuantity 50 and ManHours 200:
		/// UnitCost 20, ManHoursPerUnit 4 and UnitsPerManHour 0.25, each ratio passed through
		/// GetGoodValue.
		/// </summary>
		internal void Update( BenchmarkDataPointInfo dataPoint )
		{
			BeginEdit(); // can't track changes because the parts that are actual columns all undergo conversions
			SetColumnValueDirect( "BenchmarkedObjectUID", dataPoint.BenchmarkedObjectUID );
			SetColumnValueDirect( "DataPointKey", dataPoint.DataPointKey );
			SetColumnValueDirect( "DataPointType", ( int ) dataPoint.DataPointType );
			SetColumnValueDirect( "Date", dataPoint.DateAverage );
			SetColumnValueDirect( "ManHours", dataPoint.ManHours );
			// Quantities are wrapped as Stored values, so the number from the info is taken in
			// stored units rather than as a displayed value.
			SetColumnValueDirect( "PrimaryQuantity", new Quantity( this, dataPoint.PrimaryQuantity, ViewDependentValueType.Stored ) );
			SetColumnValueDirect( "SecondaryQuantity", new SecondaryQuantity( this, dataPoint.SecondaryQuantity, ViewDependentValueType.Stored, "SecondaryQuantity" ) );
			SetColumnValueDirect( "TotalCost", dataPoint.TotalCost );
			// Average points copy their ratios instead of computing them. Tag must be a
			// Dictionary<string, double> holding all four ratio keys: a different type throws on
			// the cast, a null Tag throws on the first index, and a missing key throws
			// KeyNotFoundException.
			if ( dataPoint.DataPointType == BenchmarkDataPointType.Average )
			{
				SetColumnValueDirect( "UnitCost", new UnitQuantity( this, dataPoint.UnitCost, ViewDependentValueType.Stored ) );
				SetColumnValueDirect( "SecondaryUnitCost", new SecondaryUnitQuantity( this, dataPoint.SecondaryUnitCost, ViewDependentValueType.Stored, "SecondaryUnitCost" ) );
				Dictionary<string, double> tag = ( Dictionary<string, double> ) dataPoint.Tag;
				SetColumnValueDirect( "ManHoursPerUnit", new UnitQuantity( this, tag[ "ManHoursPerUnit" ], ViewDependentValueType.Stored ) );
				SetColumnValueDirect( "UnitsPerManHour", new Quantity(this, tag["UnitsPerManHour"], ViewDependentValueType.Stored));
				SetColumnValueDirect( "ManHoursPerSecondaryUnit", new SecondaryUnitQuantity( this, tag[ "ManHoursPerSecondaryUnit" ], ViewDependentValueType.Stored, "ManHoursPerSecondaryUnit" ) );
				SetColumnValueDirect( "SecondaryUnitsPerManHour", new SecondaryQuantity( this, tag[ "SecondaryUnitsPerManHour" ], ViewDependentValueType.Stored, "SecondaryUnitsPerManHour" ) );
			}
			else
			{
				// Reads TotalCost and PrimaryQuantity back from the columns set just above, so
				// those two writes must come first. The lines below divide the info's raw values
				// instead.
				SetColumnValueDirect( "UnitCost", GetGoodValue( TotalCost / PrimaryQuantity ) );
				SetColumnValueDirect( "SecondaryUnitCost", new SecondaryUnitQuantity( this, GetGoodValue( TotalCost / SecondaryQuantity.StoredValue ), ViewDependentValueType.Stored, "SecondaryUnitCost" ) );
				SetColumnValueDirect( "ManHoursPerUnit", new UnitQuantity( this, GetGoodValue( dataPoint.ManHours / dataPoint.PrimaryQuantity ), ViewDependentValueType.Stored ) );
				SetColumnValueDirect( "UnitsPerManHour", new Quantity( this, GetGoodValue( dataPoint.PrimaryQuantity / dataPoint.ManHours ), ViewDependentValueType.Stored ) );
				SetColumnValueDirect( "ManHoursPerSecondaryUnit", new SecondaryUnitQuantity( this, GetGoodValue( dataPoint.ManHours / dataPoint.SecondaryQuantity ), ViewDependentValueType.Stored, "ManHoursPerSecondaryUnit" ) );
				SetColumnValueDirect( "SecondaryUnitsPerManHour", new SecondaryQuantity( this, GetGoodValue( dataPoint.SecondaryQuantity / dataPoint.ManHours ), ViewDependentValueType.Stored, "SecondaryUnitsPerManHour" ) );
			}
			// A new dictionary copies the entries, so later edits to the info's dictionary do not
			// reach this point.
			mJobColumnValues = new Dictionary<string, object>( dataPoint.JobColumnValues );
			EndEdit();
		}

		/// <summary>
		/// The raw totals are exported, plus the precomputed ratios for Average points. Other
		/// ratios are rebuilt by Update when this info is applied again.
		/// </summary>
		internal BenchmarkDataPointInfo GetBenchmarkDataPointInfo()
		{
			// Totals are always exported; JobColumnValues is copied so the caller cannot change
			// mJobColumnValues through the info.
			BenchmarkDataPointInfo info = new BenchmarkDataPointInfo {
				BenchmarkedObjectUID = BenchmarkedObjectUID,
				DataPointKey = DataPointKey,
				DataPointType = ( BenchmarkDataPointType ) DataPointType,
				DateAverage = Date,
				ManHours = ManHours,
				PrimaryQuantity = PrimaryQuantity.StoredValue,
				SecondaryQuantity = SecondaryQuantity.StoredValue,
				TotalCost = TotalCost,
				JobColumnValues = new Dictionary<string, object>( mJobColumnValues )
			};
			// For Average points the ratios are read straight from the columns rather than through
			// the UnitCost or ManHoursPerUnit properties, so the job's IsBenchmark flags, which
			// make those properties return zero objects, do not affect the export.
			if ( info.DataPointType == BenchmarkDataPointType.Average )
			{
				info.UnitCost = GetColumnUnitQuantity( "UnitCost" ).StoredValue;
				info.SecondaryUnitCost = GetColumnUnitQuantity( "SecondaryUnitCost" ).StoredValue;
				Dictionary<string, double> tag = new Dictionary<string, double>();
				tag[ "ManHoursPerUnit" ] = GetColumnUnitQuantity( "ManHoursPerUnit" ).StoredValue;
				tag[ "UnitsPerManHour" ] = GetColumnQuantity( "UnitsPerManHour" ).StoredValue;
				tag[ "ManHoursPerSecondaryUnit" ] = GetColumnUnitQuantity( "ManHoursPerSecondaryUnit" ).StoredValue;
				tag[ "SecondaryUnitsPerManHour" ] = GetColumnQuantity( "SecondaryUnitsPerManHour" ).StoredValue;
				info.Tag = tag;
			}
			return info;
		}

		public override bool CanBeDeleted
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The secondary provider is deleted first, when present, and then the base delete runs.
		/// </summary>
		protected override object[] DeleteEx( object caller )
		{
			if ( mSecondaryUmProvider != null )
				mSecondaryUmProvider.Delete();
			return base.DeleteEx( caller );
		}

		/// <summary>
		/// Every column except IsIncluded is read-only. IsIncluded is also read-only when the
		/// benchmarked object is missing or includes all points; otherwise the base class decides.
		/// </summary>
		public override bool IsColumnReadOnly( string columnName, InputSource inputSource )
		{
			if ( columnName != "IsIncluded" )
				return true;
			if ( BenchmarkedObject == null || BenchmarkedObject.IsBenchmarkIncludeAllDataPoints )
				return true;
			return base.IsColumnReadOnly( columnName, inputSource );
		}

		/// <summary>
		/// Primary quantities and unit costs therefore follow the benchmarked object's unit of
		/// measure.
		/// </summary>
		public override BusinessObject DefaultUnitOfMeasureProvider
		{
			get
			{
				return BenchmarkedBusinessObject;
			}
		}

		public IBenchmarkedObject BenchmarkedObject
		{
			get
			{
				// A null object stays null; a non-null object that does not implement
				// IBenchmarkedObject throws InvalidCastException.
				return ( IBenchmarkedObject ) BenchmarkedBusinessObject;
			}
		}

		public BusinessObject BenchmarkedBusinessObject
		{
			get
			{
				// Resolved by the factory from mJob and BenchmarkedObjectUID, so the UID column
				// must be set before first access.
				if ( mBenchmarkedObject == null )
					mBenchmarkedObject = ( BusinessObject ) ( ( BenchmarkDataPointFactory ) mFactory ).GetBenchmarkedObject( mJob, BenchmarkedObjectUID );
				return mBenchmarkedObject;
			}
		}

		private BenchmarkDataPointAssignmentFactory GetDataPointAssignmentFactory()
		{
			return ( ( BenchmarkDataPointFactory ) mFactory ).GetDataPointAssignmentFactory();
		}

		/// <summary>
		/// Returns null for a column name that is not in the dictionary; a null name throws
		/// ArgumentNullException from TryGetValue.
		/// </summary>
		public object GetJobColumnValue( string columnName )
		{
			object value;
			mJobColumnValues.TryGetValue( columnName, out value );
			return value;
		}

		/// <summary>
		/// View-dependent columns whose name contains "Secondary" get Secondary wrappers that
		/// receive the column name. For example, SecondaryUnitCost (a UnitQuantity) becomes a
		/// SecondaryUnitQuantity, while PrimaryQuantity falls through to the base. The substring
		/// test is case-sensitive.
		/// </summary>
		protected internal override IViewDependentValue CreateViewDependentValue( ColumnInfo info, double columnValue, ViewDependentValueType valueType )
		{
			if ( info.IsViewDependentColumn && info.mColumnName.IndexOf( "Secondary" ) > -1 )
			{
				if ( info.mPropertyInfo.PropertyType == typeof( Quantity ) )
					return new SecondaryQuantity( this, columnValue, valueType, info.mColumnName );
				if ( info.mPropertyInfo.PropertyType == typeof( UnitQuantity ) )
					return new SecondaryUnitQuantity( this, columnValue, valueType, info.mColumnName );
			}
			return base.CreateViewDependentValue( info, columnValue, valueType );
		}

		/// <summary>
		/// Uses the same "Secondary" substring test as CreateViewDependentValue, so the wrappers
		/// and the provider choice agree for each column.
		/// </summary>
		public override BusinessObject GetUnitOfMeasureProvider( string columnName )
		{
			if ( columnName.IndexOf( "Secondary" ) > -1 )
				return mSecondaryUmProvider;
			return base.GetUnitOfMeasureProvider( columnName );
		}

		#region Columns

		#region Public

		#region Read-Only

		/// <summary>
		/// Computed rather than stored; the empty setter discards any value written to it.
		/// </summary>
		[DatabaseColumn( "IsIncluded", SqlDbType.Bit, 1, IsDatabaseColumn=false, HumanReadableIndex = 0 )]
		public Boolean IsIncluded
		{
			get
			{
				// The Min/Max check comes before the null check, so those points count as included
				// even after the benchmarked object is gone.
				if ( DataPointType == ( int ) BenchmarkDataPointType.Minimum || DataPointType == ( int ) BenchmarkDataPointType.Maximum )
					return true;  //Min/Max are ALWAYS included
				if ( BenchmarkedObject == null )
					return false; //the benchmark/job/benchmark commodity has been deleted
				if ( BenchmarkedObject.IsBenchmarkIncludeAllDataPoints ) 
					return true;
				//otherwise, the data point must be explicitly included via an assignment
				return GetDataPointAssignmentFactory().IsDataPointAssigned( mJob, BenchmarkedObjectUID, DataPointKey );
			}
			set
			{
			}
		}

		#endregion Read-Only
		#region Writable

		/// <summary>
		/// The data source can be defined in one of two ways, both the same underlying value but different descriptive strings
		/// Time
		/// Bid Package Name
		/// </summary>
		[DatabaseColumn( "DataSource", SqlDbType.NVarChar, 255 )]
		public String DataSource
		{
			get
			{
				return GetColumnString("DataSource");
			}
			set
			{
				SetColumnValueDirect("DataSource", value);
			}
		}

		/// <summary>
		/// A single data point may contain data from multiple entities across
		/// the system (a time point may be made up of a PT, ST, Billables, and a
		/// BP for instance).  The DataPointKey is a unique identifier that 
		/// identifies the points that were consolidated into the single benchmark data point
		/// </summary>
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

		[DatabaseColumn( "BenchmarkedObjectUID", SqlDbType.UniqueIdentifier, 16 )]
		public Guid BenchmarkedObjectUID
		{
			get
			{
				return GetColumnGuid( "BenchmarkedObjectUID" );
			}
			set
			{
				// The value is passed through ConvertGuid before it is stored.
				SetColumnValueDirect( "BenchmarkedObjectUID", ConvertGuid( value ) );
			}
		}

		/// <summary>
		/// Stores the integer value of a BenchmarkDataPointType; the Min/Max and Average checks
		/// compare against this number.
		/// </summary>
		[DatabaseColumn( "DataPointType", SqlDbType.Int, 4, IsEnumeration = true )]
		public Int32 DataPointType
		{
			get
			{
				return GetColumnInt( "DataPointType" );
			}
			set
			{
				SetColumnValueDirect( "DataPointType", value );
			}
		}

		[DatabaseColumn( "DataPointTypeText", SqlDbType.NVarChar, 100, IsDatabaseColumn=false, IsLocalized=true, HumanReadableIndex = .1f )]
		public string DataPointTypeText
		{
			get
			{
                // Enum.ToString gives the member name, or the number as text when the stored value
                // matches no member.
                return ((BenchmarkDataPointType)DataPointType).ToString();
			}
		}

		[DatabaseColumn( "Date", SqlDbType.DateTime, 8, IsDateOnly = true, UseDateTimeEditor = true, HumanReadableIndex = .2f )]
		public DateTime Date
		{
			get
			{
				return GetColumnDateTime( "Date" );
			}
			set
			{
				SetColumnValueDirect( "Date", value );
			}
		}

		#region Currency Column

		[DatabaseColumn( "CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.UnitConversionServices.CurrencyFactory", IsCurrencyColumn=true )]
		public override Guid CurrencyUID
		{
			get
			{
				// Has no column of its own; the value is read from the benchmarked object each
				// time.
				return BenchmarkedBusinessObject.CurrencyUID;
			}
		}

		#endregion Currency Column

		#region Unit of Measure

		/// <summary>
		/// Redefined to refer to the benchmarked object's 'UnitOfMeasure'.
		/// </summary>
		[DatabaseColumn( "UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.UnitConversionServices.UnitOfMeasureFactory", HumanReadableIndex=1.1f )]
		public override Guid UnitOfMeasureUID
		{
			get
			{
				return BenchmarkedBusinessObject.UnitOfMeasureUID;
			}
		}

		[DatabaseColumn( "SecondaryUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn=false, FactoryName="TalvoNix.UnitConversionServices.UnitOfMeasureFactory", HumanReadableIndex=2.1f )]
		public Guid SecondaryUnitOfMeasureUID
		{
			get
			{
				// Looks up the column by name through the benchmarked object's own factory; the
				// cast requires that property to hold a Guid.
				return ( Guid ) BenchmarkedBusinessObject.GetPropertyValue( BenchmarkedBusinessObject.Factory.GetColumnInfo( "SecondaryUnitOfMeasureUID" ) );
			}
		}

		[DatabaseColumn( "AlternateSecondaryUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName="TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public Guid AlternateSecondaryUnitOfMeasureUID
		{
			get
			{
				return ( Guid ) BenchmarkedBusinessObject.GetPropertyValue( BenchmarkedBusinessObject.Factory.GetColumnInfo( "AlternateSecondaryUnitOfMeasureUID" ) );
			}
		}

		#endregion Unit of Measure

		[DatabaseColumn( "PrimaryQuantity", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Three, HumanReadableIndex = 1 )]
		[ViewDependentColumn( "PrimaryQuantity", ViewDependency.UnitOfMeasure )]
		public Quantity PrimaryQuantity
		{
			get
			{
				return GetColumnQuantity("PrimaryQuantity");
			}
			set
			{
				SetColumnValueDirect("PrimaryQuantity", value);
			}
		}

		[DatabaseColumn( "SecondaryQuantity", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Three, HumanReadableIndex = 2 )]
		[ViewDependentColumn( "SecondaryQuantity", ViewDependency.UnitOfMeasure )]
		public Quantity SecondaryQuantity
		{
			get
			{
				return GetColumnQuantity( "SecondaryQuantity" );
			}
			set
			{
				SetColumnValueDirect( "SecondaryQuantity", value );
			}
		}

		[DatabaseColumn( "UnitCost", SqlDbType.Float, 8, HumanReadableIndex = 1.2f, FieldFormat = FieldFormat.Currency )]
		[ViewDependentColumn( "UnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue=true )]
		public UnitQuantity UnitCost
		{
			get
			{
				// Returns a zero object when the job's IsBenchmarkCostPerUnit flag is off,
				// whatever is stored in the column.
				if ( mJob.IsBenchmarkCostPerUnit == false )
					return ZeroUnitQuantityObject;
				return GetColumnUnitQuantity("UnitCost");
			}
			set
			{
				SetColumnValueDirect("UnitCost", value);
			}
		}

		[DatabaseColumn( "TotalCost", SqlDbType.Float, 8 )]
		[ViewDependentColumn( "TotalCost", ViewDependency.Currency )]
		public Double TotalCost
		{
			get
			{
				return GetColumnDouble("TotalCost");
			}
			set
			{
				SetColumnValueDirect("TotalCost", value);
			}
		}
		
		[DatabaseColumn( "ManHours", SqlDbType.Float, 8 )]
		public Double ManHours
		{
			get
			{
				return GetColumnDouble("ManHours");
			}
			set
			{
				SetColumnValueDirect("ManHours", value);
			}
		}

		[DatabaseColumn( "SecondaryUnitCost", SqlDbType.Float, 8, HumanReadableIndex = 2.2f, FieldFormat = FieldFormat.Currency )]
		[ViewDependentColumn( "SecondaryUnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue=true )]
		public UnitQuantity SecondaryUnitCost
		{
			get
			{
				return GetColumnUnitQuantity("SecondaryUnitCost");
			}
			set
			{
				SetColumnValueDirect("SecondaryUnitCost", value);
			}
		}

		[DatabaseColumn( "PrimaryQuantityRatio", SqlDbType.Float, 8, IsDatabaseColumn=false, HumanReadableIndex = 1.5f )]
		public Double PrimaryQuantityRatio
		{
			get
			{
			    // Only computed when the benchmarked object has a secondary unit; otherwise 0.
			    // Example: PrimaryQuantity 50 and SecondaryQuantity 10 give 5, and
			    // SecondaryQuantityRatio gives 0.2.
			    if (SecondaryUnitOfMeasureUID != Guid.Empty)
			    {
			        return GetGoodValue(PrimaryQuantity / SecondaryQuantity);
			    }
				return 0;
			}
		}

		[DatabaseColumn( "SecondaryQuantityRatio", SqlDbType.Float, 8, IsDatabaseColumn=false, HumanReadableIndex = 2.5f )]
		public Double SecondaryQuantityRatio
		{
			get
			{
				if ( SecondaryUnitOfMeasureUID != Guid.Empty )
				{
					return GetGoodValue( SecondaryQuantity / PrimaryQuantity );
				}
				return 0;
			}
		}

		[DatabaseColumn( "ManHoursPerUnit", SqlDbType.Float, 8, HumanReadableIndex = 1.3f )]
		[ViewDependentColumn( "ManHoursPerUnit", ViewDependency.UnitOfMeasure, IsUnitValue=true )]
		public UnitQuantity ManHoursPerUnit
		{
			get
			{
				if ( mJob.IsBenchmarkManHoursPerUnit == false )
					return ZeroUnitQuantityObject;
				return GetColumnUnitQuantity("ManHoursPerUnit");
			}
		}

		[DatabaseColumn( "UnitsPerManHour", SqlDbType.Float, 8, HumanReadableIndex = 1.4f )]
		[ViewDependentColumn( "UnitsPerManHour", ViewDependency.UnitOfMeasure )]
		public Quantity UnitsPerManHour
		{
			get
			{
				if ( mJob.IsBenchmarkUnitsPerManHour == false )
					return ZeroQuantityObject;
				return GetColumnQuantity("UnitsPerManHour");
			}
		}

		[DatabaseColumn( "ManHoursPerSecondaryUnit", SqlDbType.Float, 8, HumanReadableIndex = 2.3f )]
		[ViewDependentColumn( "ManHoursPerSecondaryUnit", ViewDependency.UnitOfMeasure, IsUnitValue=true )]
		public UnitQuantity ManHoursPerSecondaryUnit
		{
			get
			{
				// Controlled by the same IsBenchmarkManHoursPerUnit flag as the primary
				// ManHoursPerUnit.
				if ( mJob.IsBenchmarkManHoursPerUnit == false )
					return ZeroUnitQuantityObject;
				return GetColumnUnitQuantity( "ManHoursPerSecondaryUnit" );
			}
		}

		[DatabaseColumn( "SecondaryUnitsPerManHour", SqlDbType.Float, 8, HumanReadableIndex = 2.4f )]
		[ViewDependentColumn( "SecondaryUnitsPerManHour", ViewDependency.UnitOfMeasure )]
		public Quantity SecondaryUnitsPerManHour
		{
			get
			{
				// Controlled by the same IsBenchmarkUnitsPerManHour flag as the primary
				// UnitsPerManHour.
				if ( mJob.IsBenchmarkUnitsPerManHour == false )
					return ZeroQuantityObject;
				return GetColumnQuantity( "SecondaryUnitsPerManHour" );
			}
		}

		public Double PrimaryQuantityValue
		{
			get
			{
				// These Value properties expose plain doubles of the display values, after unit
				// conversion and the job flags have been applied.
				return PrimaryQuantity.DisplayValue;
			}
		}

		public Double SecondaryQuantityValue
		{
			get
			{
				return SecondaryQuantity.DisplayValue;
			}
		}

		public Double UnitCostValue
		{
			get
			{
				// The unit cost's display value is then converted into the currency displayed for
				// the UnitCost column.
				return CurrencyValue.GetDisplayValue(UnitCost.DisplayValue, GetDisplayedCurrency("UnitCost"));
			}
		}

		public Double ManHoursPerUnitValue
		{
			get
			{
				return ManHoursPerUnit.DisplayValue;
			}
		}

		public Double UnitsPerManHourValue
		{
			get
			{
				return UnitsPerManHour.DisplayValue;
			}
		}

		public Double SecondaryUnitCostValue
		{
			get
			{
				return CurrencyValue.GetDisplayValue( SecondaryUnitCost.DisplayValue, GetDisplayedCurrency( "SecondaryUnitCost" ) );
			}
		}

		public Double ManHoursPerSecondaryUnitValue
		{
			get
			{
				return ManHoursPerSecondaryUnit.DisplayValue;
			}
		}

		public Double SecondaryUnitsPerManHourValue
		{
			get
			{
				return SecondaryUnitsPerManHour.DisplayValue;
			}
		}

		/// <summary>
		/// Builds one "caption = value" line per column: first the chart axis fields plus
		/// PrimaryQuantity and Date, then every stored job column in name order.
		/// </summary>
		public String ToolTipValue
		{
			get
			{
				List<string> columnNames = new List<string>();
                // Uses BenchmarkedObject without a null check, so a missing benchmarked object
                // throws here.
                columnNames.Add(BenchmarkedObject.BenchmarkXAxisField);
                columnNames.Add(BenchmarkedObject.BenchmarkYAxisField);

				// PrimaryQuantity and Date are added only when they are not already axis fields.
				if ( !columnNames.Contains( "PrimaryQuantity" ) )
					columnNames.Add( "PrimaryQuantity" );

				if ( !columnNames.Contains( "Date" ) )
					columnNames.Add( "Date" );

				StringBuilder sb = new StringBuilder();
				// these are selected columns on this data point
				foreach ( string columnName in columnNames )
				{
					ColumnInfo info = mFactory.GetColumnInfo( columnName );
					object columnValue = GetDisplayColumnValue( columnName );
					if ( info.IsViewDependentColumn )
					{
						ICurrency currency = info.mIsCurrencyDependentColumn ? BenchmarkedBusinessObject.DisplayedCurrency : null;
						// Currency is passed only for currency-dependent columns, in the
						// benchmarked object's displayed currency.
						columnValue = DecimalPrecisionController.FormatValue( info.DecimalPrecision, info.FieldFormat, currency, columnValue );
					}
					else if ( columnValue is DateTime )
					{
						columnValue = ( ( DateTime ) columnValue ).ToShortDateString();
					}

					sb.AppendFormat( "{0} = {1}\n", info.CleanCaption, columnValue );
				}

				// all other columns on this data point
				List<string> jobColumns = new List<string>( mJobColumnValues.Keys );
                jobColumns.Sort(); // sort so it's alphabetical
				foreach ( string columnName in jobColumns )
				{
					// Job columns take their ColumnInfo from the JobFactory and their currency
					// from the job attached to the benchmarked object, not from this point's own
					// columns.
					ColumnInfo info = JobFactory.GetFactory().GetColumnInfo( columnName );
					object columnValue = GetJobColumnValue( columnName );
					if ( info.IsViewDependentColumn )
					{
						ICurrency currency = info.mIsCurrencyDependentColumn ? BenchmarkedBusinessObject.JobAttachedTo.DisplayedCurrency : null;
						columnValue = DecimalPrecisionController.FormatValue( info.DecimalPrecision, info.FieldFormat, currency, columnValue );
					}
					else if ( columnValue is DateTime )
					{
						columnValue = ( ( DateTime ) columnValue ).ToShortDateString();
					}
					// abbreviate strings
					if ( info.mDotNetType == typeof( string ) )
						columnValue = Utility.AddEllipses( columnValue == null ? null : columnValue.ToString(), 25 );
					sb.AppendFormat( "{0} = {1}\n", info.CleanCaption, columnValue );
				}
				return sb.ToString();
			}
		}
		#endregion Writable
		#endregion Public

		#endregion Columns
	}
}
