/*
 * Stores one benchmark record for a single resource or crew type in a job, as typed columns on a
 * BusinessObject. The record holds low, high, average and standard-deviation figures for man-hours
 * per unit, units per man-hour and unit cost. Update copies a BenchmarkInfo into those columns,
 * zeroes any figure group that the job has not enabled or that lacks enough data points, and then
 * tells the benchmarked object to refresh. IsEqual lets callers compare a stored record with a
 * fresh BenchmarkInfo within a small tolerance. Units of measure and currency for the
 * view-dependent columns come from the benchmarked object, which is looked up through the factory
 * on first use and cached.
 */
using System;
using System.Data;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.JobServices.BenchmarkServices
{
    /// <summary>
    /// Represents a cost, man-hour, and/or rate benchmark for either a location or crew type
    /// within a job.
    /// </summary>
    [Serializable]
    public class Benchmark : BusinessObject
    {
        #region Fields

        /// <summary>
        /// Cache of the object named by BenchmarkedObjectUID; it is filled on the first read of
        /// BenchmarkedObject and reused on later reads.
        /// </summary>
        private BusinessObject mBenchmarkedObject;

        /// <summary>
        /// Secondary-unit standard deviations, exposed through read-only properties marked as
        /// non-database columns. Nothing in this class assigns them, so they read 0 unless code in
        /// the same assembly sets these internal fields.
        /// </summary>
        internal double mManHoursPerSecondaryUnitStdDev;
        internal double mSecondaryUnitsPerManHourStdDev;
        internal double mSecondaryUnitCostStdDev;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="Benchmark"/> class.
        /// </summary>
        public Benchmark()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Benchmark"/> class
        /// and associates it with the specified job.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="benchmarkInfo">The benchmark info.</param>
        /// <param name="factory">The factory.</param>
        protected internal Benchmark(Job job, BenchmarkInfo benchmarkInfo, BenchmarkFactory factory)
            : base(job, factory)
        {
            // Fills every column from the info and stamps LastUpdated, so a benchmark built this
            // way is complete at once; the column-values constructor keeps the values it is given
            // instead.
            Update(benchmarkInfo);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Benchmark"/> class and
        /// associates it with the specified job.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <param name="columnValues">The column values.</param>
        /// <param name="factory">The factory.</param>
        protected internal Benchmark(Job job, object[] columnValues, BenchmarkFactory factory)
            : base(job, columnValues, factory)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies a BenchmarkInfo into this record's columns inside one BeginEdit/EndEdit pair,
        /// then notifies the benchmarked object. Identity, data-point count and update time are
        /// always written; each of the twelve statistics is written from the info only when its
        /// group passes the checks below, and is set to 0 otherwise.
        /// </summary>
        internal void Update(BenchmarkInfo benchmarkInfo)
        {
            BeginEdit();

            this.SetColumnValueDirect("BenchmarkedObjectUID", benchmarkInfo.BenchmarkedObjectUID);
            this.SetColumnValueDirect("NumberOfDataPoints", benchmarkInfo.NumberOfDataPoints);
            // The time comes from the current request, so every benchmark updated in the same
            // request gets the same LastUpdated.
            this.SetColumnValueDirect("LastUpdated", BusinessObjectFactory.CurrentRequest.Time);

            // Example: with a job minimum of 5 and 3 data points, hasData is false and all twelve
            // statistics are stored as 0, while the UID and the count of 3 are still saved.
            bool hasData = benchmarkInfo.NumberOfDataPoints >= mJob.BenchmarkDataPointsMinimum;

            // Each group also needs its job flag. With 10 points and only IsBenchmarkCostPerUnit
            // set, the four unit-cost values are kept and the man-hour and units-per-man-hour
            // values become 0.
            bool hasManHoursPerUnitData = hasData && mJob.IsBenchmarkManHoursPerUnit;
            bool hasUnitsPerManHourData = hasData && mJob.IsBenchmarkUnitsPerManHour;
            bool hasUnitCostData = hasData && mJob.IsBenchmarkCostPerUnit;

            this.SetColumnValueDirect("ManHoursPerUnitLow", new UnitQuantity(this, hasManHoursPerUnitData ? benchmarkInfo.ManHoursPerUnitLow : 0, ViewDependentValueType.Stored));
            this.SetColumnValueDirect("ManHoursPerUnitHigh", new UnitQuantity(this, hasManHoursPerUnitData ? benchmarkInfo.ManHoursPerUnitHigh : 0, ViewDependentValueType.Stored));
            this.SetColumnValueDirect("ManHoursPerUnitAverage", new UnitQuantity(this, hasManHoursPerUnitData ? benchmarkInfo.ManHoursPerUnitAverage : 0, ViewDependentValueType.Stored));
            this.SetColumnValueDirect("ManHoursPerUnitStdDev", new UnitQuantity(this, hasManHoursPerUnitData ? benchmarkInfo.ManHoursPerUnitStdDev : 0, ViewDependentValueType.Stored));

            // Units per man-hour are stored as a plain Quantity rather than a UnitQuantity,
            // matching the type of the UnitsPerManHour properties.
            this.SetColumnValueDirect("UnitsPerManHourLow", new Quantity(this, hasUnitsPerManHourData ? benchmarkInfo.UnitsPerManHourLow : 0, ViewDependentValueType.Stored));
            this.SetColumnValueDirect("UnitsPerManHourHigh", new Quantity(this, hasUnitsPerManHourData ? benchmarkInfo.UnitsPerManHourHigh : 0, ViewDependentValueType.Stored));
            this.SetColumnValueDirect("UnitsPerManHourAverage", new Quantity(this, hasUnitsPerManHourData ? benchmarkInfo.UnitsPerManHourAverage : 0, ViewDependentValueType.Stored));
            this.SetColumnValueDirect("UnitsPerManHourStdDev", new Quantity(this, hasUnitsPerManHourData ? benchmarkInfo.UnitsPerManHourStdDev : 0, ViewDependentValueType.Stored));

            this.SetColumnValueDirect("UnitCostLow", new UnitQuantity(this, hasUnitCostData ? benchmarkInfo.UnitCostLow : 0, ViewDependentValueType.Stored));
            this.SetColumnValueDirect("UnitCostHigh", new UnitQuantity(this, hasUnitCostData ? benchmarkInfo.UnitCostHigh : 0, ViewDependentValueType.Stored));
            this.SetColumnValueDirect("UnitCostAverage", new UnitQuantity(this, hasUnitCostData ? benchmarkInfo.UnitCostAverage : 0, ViewDependentValueType.Stored));
            this.SetColumnValueDirect("UnitCostStdDev", new UnitQuantity(this, hasUnitCostData ? benchmarkInfo.UnitCostStdDev : 0, ViewDependentValueType.Stored));

            // EndEdit runs before the notification so the benchmarked object sees the finished
            // values when it refreshes. If the benchmarked object cannot be resolved, the type
            // test below fails and no notification is sent.
            this.EndEdit();

            // Notify the specific Resource or Crew Type that updated values are 
            // available, so that they can refresh themselves.
            if (BenchmarkedObject is BusinessObject)
            {
                ((BusinessObject)BenchmarkedObject).OnBusinessObjectUpdated("BenchmarkLastUpdated", LastUpdated);
            }
        }

        /// <summary>
        /// Returns true only when the UID and the data-point count match exactly and all twelve
        /// statistics differ from the info by less than the tolerance. Values are read through the
        /// properties, so the man-hour figures pass through GetGoodValue first. The info is
        /// compared as given, without the data-point and job-flag checks that Update applies.
        /// </summary>
        internal bool IsEqual(BenchmarkInfo benchmarkInfo)
        {
            // This is an absolute tolerance. A stored 2.5 and an incoming 2.50000005 differ by
            // 5e-8 and count as equal; 2.5 and 2.5000002 do not.
            double delta = 0.0000001;

            if (this.BenchmarkedObjectUID.Equals(benchmarkInfo.BenchmarkedObjectUID) &&
                this.NumberOfDataPoints.Equals(benchmarkInfo.NumberOfDataPoints) &&
                    (Math.Abs(this.ManHoursPerUnitLow.StoredValue - benchmarkInfo.ManHoursPerUnitLow) < delta) &&
                    (Math.Abs(this.ManHoursPerUnitHigh.StoredValue - benchmarkInfo.ManHoursPerUnitHigh) < delta) &&
                    (Math.Abs(this.ManHoursPerUnitAverage.StoredValue - benchmarkInfo.ManHoursPerUnitAverage) < delta) &&
                    (Math.Abs(this.ManHoursPerUnitStdDev.StoredValue - benchmarkInfo.ManHoursPerUnitStdDev) < delta) &&

                    (Math.Abs(this.UnitsPerManHourLow.StoredValue - benchmarkInfo.UnitsPerManHourLow) < delta) &&
                    (Math.Abs(this.UnitsPerManHourHigh.StoredValue - benchmarkInfo.UnitsPerManHourHigh) < delta) &&
                    (Math.Abs(this.UnitsPerManHourAverage.StoredValue - benchmarkInfo.UnitsPerManHourAverage) < delta) &&
                    (Math.Abs(this.UnitsPerManHourStdDev.StoredValue - benchmarkInfo.UnitsPerManHourStdDev) < delta) &&

                    (Math.Abs(this.UnitCostLow.StoredValue - benchmarkInfo.UnitCostLow) < delta) &&
                    (Math.Abs(this.UnitCostHigh.StoredValue - benchmarkInfo.UnitCostHigh) < delta) &&
                    (Math.Abs(this.UnitCostAverage.StoredValue - benchmarkInfo.UnitCostAverage) < delta) &&
                    (Math.Abs(this.UnitCostStdDev.StoredValue - benchmarkInfo.UnitCostStdDev) < delta))
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns null, so no record dialog type is associated with a benchmark.
        /// </summary>
        public override Type GetRecordDialogType()
        {
            return null;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Unit of measure for the view-dependent columns follows the benchmarked resource or crew
        /// type. This relies on BenchmarkedObject resolving to a non-null object.
        /// </summary>
        public override BusinessObject DefaultUnitOfMeasureProvider
        {
            get { return (BusinessObject)BenchmarkedObject; }
        }

        /// <summary>
        /// Currency for the unit-cost columns also comes from the benchmarked object, and
        /// CurrencyUID below reads through this provider.
        /// </summary>
        public override BusinessObject DefaultCurrencyProvider
        {
            get { return (BusinessObject)BenchmarkedObject; }
        }

        /// <summary>
        /// Gets the resource or crew type that is benchmarked.
        /// </summary>
        public IBenchmarkedObject BenchmarkedObject
        {
            get
            {
                // A null from the factory is not kept as a result, so a failed lookup is tried
                // again on the next read.
                if (null == mBenchmarkedObject)
                {
                    // The lookup uses both the job and the stored UID, and the result is held as a
                    // BusinessObject so the provider properties can return it without a further
                    // lookup.
                    mBenchmarkedObject = ((BenchmarkFactory)mFactory).GetBenchmarkedObject(mJob, this.BenchmarkedObjectUID);
                }

                return (IBenchmarkedObject)mBenchmarkedObject;
            }
        }

        /// <summary>
        /// Marked unique, so the column allows at most one benchmark per benchmarked object.
        /// </summary>
        [DatabaseColumn("BenchmarkedObjectUID", SqlDbType.UniqueIdentifier, 16, IsUnique = true)]
        public Guid BenchmarkedObjectUID
        {
            get { return GetColumnGuid("BenchmarkedObjectUID"); }
            set { SetColumnValueDirect("BenchmarkedObjectUID", ConvertGuid(value)); }
        }

        /// <summary>
        /// This is not a database column. The currency is read from the benchmarked object on every
        /// access, and the setter discards any assigned value, so the two cannot diverge.
        /// </summary>
        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsDatabaseColumn = false, IsCurrencyColumn = true)]
        public override Guid CurrencyUID
        {
            get { return this.DefaultCurrencyProvider.CurrencyUID; }
            set { }
        }

        [DatabaseColumn("LastUpdated", SqlDbType.DateTime, 8, UseDateTimeEditor = true)]
        public DateTime LastUpdated
        {
            get { return GetColumnDateTime("LastUpdated"); }
            set { SetColumnValueDirect("LastUpdated", value); }
        }

        /// <summary>
        /// The four man-hour getters wrap the stored value in GetGoodValue, unlike the
        /// units-per-man-hour and unit-cost getters, which return the column value directly.
        /// </summary>
        [DatabaseColumn("ManHoursPerUnitLow", SqlDbType.Float, 8)]
        [ViewDependentColumn("ManHoursPerUnitLow", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ManHoursPerUnitLow
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ManHoursPerUnitLow")); }
            set { SetColumnValueDirect("ManHoursPerUnitLow", value); }
        }

        [DatabaseColumn("ManHoursPerUnitHigh", SqlDbType.Float, 8)]
        [ViewDependentColumn("ManHoursPerUnitHigh", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ManHoursPerUnitHigh
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ManHoursPerUnitHigh")); }
            set { SetColumnValueDirect("ManHoursPerUnitHigh", value); }
        }

        [DatabaseColumn("ManHoursPerUnitAverage", SqlDbType.Float, 8)]
        [ViewDependentColumn("ManHoursPerUnitAverage", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ManHoursPerUnitAverage
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ManHoursPerUnitAverage")); }
            set { SetColumnValueDirect("ManHoursPerUnitAverage", value); }
        }

        [DatabaseColumn("ManHoursPerUnitStdDev", SqlDbType.Float, 8)]
        [ViewDependentColumn("ManHoursPerUnitStdDev", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ManHoursPerUnitStdDev
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ManHoursPerUnitStdDev")); }
            set { SetColumnValueDirect("ManHoursPerUnitStdDev", value); }
        }

        /// <summary>
        /// Units per man-hour depend on unit of measure but, unlike the other two groups, carry no
        /// IsUnitValue flag.
        /// </summary>
        [DatabaseColumn("UnitsPerManHourLow", SqlDbType.Float, 8)]
        [ViewDependentColumn("UnitsPerManHourLow", ViewDependency.UnitOfMeasure)]
        public Quantity UnitsPerManHourLow
        {
            get { return GetColumnQuantity("UnitsPerManHourLow"); }
            set { SetColumnValueDirect("UnitsPerManHourLow", value); }
        }

        [DatabaseColumn("UnitsPerManHourHigh", SqlDbType.Float, 8)]
        [ViewDependentColumn("UnitsPerManHourHigh", ViewDependency.UnitOfMeasure)]
        public Quantity UnitsPerManHourHigh
        {
            get { return GetColumnQuantity("UnitsPerManHourHigh"); }
            set { SetColumnValueDirect("UnitsPerManHourHigh", value); }
        }

        [DatabaseColumn("UnitsPerManHourAverage", SqlDbType.Float, 8)]
        [ViewDependentColumn("UnitsPerManHourAverage", ViewDependency.UnitOfMeasure)]
        public Quantity UnitsPerManHourAverage
        {
            get { return GetColumnQuantity("UnitsPerManHourAverage"); }
            set { SetColumnValueDirect("UnitsPerManHourAverage", value); }
        }

        [DatabaseColumn("UnitsPerManHourStdDev", SqlDbType.Float, 8)]
        [ViewDependentColumn("UnitsPerManHourStdDev", ViewDependency.UnitOfMeasure)]
        public Quantity UnitsPerManHourStdDev
        {
            get { return GetColumnQuantity("UnitsPerManHourStdDev"); }
            set { SetColumnValueDirect("UnitsPerManHourStdDev", value); }
        }

        /// <summary>
        /// Unit cost depends on both unit of measure and currency, and the currency comes through
        /// DefaultCurrencyProvider from the benchmarked object.
        /// </summary>
        [DatabaseColumn("UnitCostLow", SqlDbType.Float, 8)]
        [ViewDependentColumn("UnitCostLow", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
        public UnitQuantity UnitCostLow
        {
            get { return GetColumnUnitQuantity("UnitCostLow"); }
            set { SetColumnValueDirect("UnitCostLow", value); }
        }

        [DatabaseColumn("UnitCostHigh", SqlDbType.Float, 8)]
        [ViewDependentColumn("UnitCostHigh", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
        public UnitQuantity UnitCostHigh
        {
            get { return GetColumnUnitQuantity("UnitCostHigh"); }
            set { SetColumnValueDirect("UnitCostHigh", value); }
        }

        [DatabaseColumn("UnitCostAverage", SqlDbType.Float, 8)]
        [ViewDependentColumn("UnitCostAverage", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
        public UnitQuantity UnitCostAverage
        {
            get { return GetColumnUnitQuantity("UnitCostAverage"); }
            set { SetColumnValueDirect("UnitCostAverage", value); }
        }

        [DatabaseColumn("UnitCostStdDev", SqlDbType.Float, 8)]
        [ViewDependentColumn("UnitCostStdDev", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
        public UnitQuantity UnitCostStdDev
        {
            get { return GetColumnUnitQuantity("UnitCostStdDev"); }
            set { SetColumnValueDirect("UnitCostStdDev", value); }
        }

        /// <summary>
        /// Update compares this count with the job's BenchmarkDataPointsMinimum to decide whether
        /// any statistics are kept.
        /// </summary>
        [DatabaseColumn("NumberOfDataPoints", SqlDbType.Int, 4)]
        public int NumberOfDataPoints
        {
            get { return GetColumnInt("NumberOfDataPoints"); }
            set { SetColumnValueDirect("NumberOfDataPoints", value); }
        }

        /// <summary>
        /// Gets the benchmark standard dev of man hours per secondary unit.
        /// </summary>
        [DatabaseColumn("ManHoursPerSecondaryUnitStdDev", SqlDbType.Float, 8, IsDatabaseColumn = false)]
        public double ManHoursPerSecondaryUnitStdDev
        {
            get { return this.mManHoursPerSecondaryUnitStdDev; }
        }

        /// <summary>
        /// Gets the benchmark standard dev of secondary units per man hour.
        /// </summary>
        [DatabaseColumn("SecondaryUnitsPerManHourStdDev", SqlDbType.Float, 8, IsDatabaseColumn = false)]
        public double SecondaryUnitsPerManHourStdDev
        {
            get { return this.mSecondaryUnitsPerManHourStdDev; }
        }

        /// <summary>
        /// Gets the benchmark standard dev of secondary unit cost.
        /// </summary>
        [DatabaseColumn("SecondaryUnitCostStdDev", SqlDbType.Float, 8, IsDatabaseColumn = false)]
        public double SecondaryUnitCostStdDev
        {
            get { return this.mSecondaryUnitCostStdDev; }
        }

        #endregion
    }
}
