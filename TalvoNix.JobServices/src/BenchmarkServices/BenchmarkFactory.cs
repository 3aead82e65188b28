/*
 * Abstract factory for Benchmark business objects, each tied through BenchmarkedObjectUID to an
 * object from a factory the subclass supplies. A refresh starts in BeginRefreshBenchmarks, which
 * checks the job and snapshots per-object settings on the calling thread. It then queues
 * RefreshBenchmarksCallback on the thread pool, which picks the usable data sources and computes
 * BenchmarkInfo results, merging as-estimated and as-built results when the sources differ. The
 * callback hands the results to BusinessObjectRequestManager as a "RefreshBenchmarksWork" request.
 * That method replaces all data points, creates or updates one Benchmark per benchmarkable object
 * and raises BenchmarksRefreshed. A handler on the benchmarked-object factory also deletes the
 * benchmarks of deleted objects.
 */
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TalvoNix.JobServices.BenchmarkServices {
    /// <summary>
    /// Subclasses fix which objects are benchmarked and which data point, assignment and
    /// object-type factories go with them.
    /// </summary>
    public abstract class BenchmarkFactory : BusinessObjectFactory, ILockedFactory {
        public static readonly int MaxNumberOfMatchingJobs = 100;

        /// <summary>
        /// Raised with the job once RefreshBenchmarksWork has closed its batch.
        /// </summary>
        public event JobEventHandler BenchmarksRefreshed;

        protected BenchmarkFactory() {
            // The abstract override is called during base construction, so it must work before the
            // subclass constructor body has run.
            this.GetBenchmarkedObjectFactory().BusinessObjectsDeleted += this.HandleBenchmarkedObjectsDeleted;
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job) {
            // Benchmarks are never made as defaults; they come from CreateBenchmark with computed
            // info.
            return null;
        }

        public Benchmark CreateBenchmark(Job job, BenchmarkInfo benchmarkInfo) {
            // The CreateCommand builds the new Benchmark from the info, and the GetCommand
            // identifies it only by the info's BenchmarkedObjectUID.
            return (Benchmark) this.CreateBusinessObject(job, new CreateCommand(job, benchmarkInfo), new GetCommand(benchmarkInfo));
        }

        public Benchmark GetBenchmark(Job job, IBenchmarkedObject benchmarkedObject) {
            // Finds the benchmark by the benchmarked object's UID, not by its own; a miss casts to
            // null, which RefreshBenchmarksWork relies on to decide between create and update.
            return (Benchmark) this.GetBusinessObject(job, "BenchmarkedObjectUID", benchmarkedObject.BenchmarkedObjectUID);
        }

        public Benchmark GetBenchmark(Job job, Guid uid) {
            // Looks up by the benchmark's own UID.
            return (Benchmark) this.GetBusinessObject(job, uid);
        }

        public abstract BusinessObject GetBenchmarkedObject(Job job, Guid benchmarkedObjectUid);

        public abstract BusinessObjectFactory GetBenchmarkedObjectFactory();

        public abstract BenchmarkDataPointFactory GetDataPointFactory();

        public abstract BenchmarkDataPointAssignmentFactory GetDataPointAssignmentFactory();

        public abstract BenchmarkObjectType GetBenchmarkObjectType();

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues) {
            return new Benchmark(job, columnValues, this);
        }

        public IEnumerable<IBenchmarkedObject> GetObjectsToBenchmark(Job job) {
            // The query is lazy, so every enumeration rereads the factory. RefreshBenchmarksWork
            // therefore sees the objects present when it runs, not the ones counted in
            // BeginRefreshBenchmarks.
            return this.GetBenchmarkedObjectFactory().GetBusinessObjects(job).OfType<IBenchmarkedObject>().Where(x => x.CanBenchmark);
        }

        internal DateTime GetLastRefreshDateTime(Job job) {
            DateTime retVal = DataAccessManager.EmptyDateTime;

            var benchmarkedObjects = this.GetBusinessObjects(job);

            if (benchmarkedObjects.Count > 0) {
                // After sorting by LastUpdated, the loop below takes the first entry whose date is
                // not empty; with Empty, Empty, T1 it stops at T1. With no benchmarks, or all
                // dates empty, EmptyDateTime is returned.
                benchmarkedObjects.Sort(new FastBusinessObjectFieldComparer(this, new[] { "LastUpdated" }));

                for (int i = 0; i < benchmarkedObjects.Count && retVal == DataAccessManager.EmptyDateTime; i++) {
                    retVal = ((Benchmark) benchmarkedObjects[i]).LastUpdated;
                }
            }

            return retVal;
        }

        internal void BeginRefreshBenchmarks(IBenchmarkJobSettings jobSettings, Action<object> resultHandler, object resultHandlerState) {
            Job job = JobFactory.GetFactory().GetJob(jobSettings.UID);
            // && binds tighter than ||, so this means: no job, job not loaded, or both sources
            // missing. Each early return still calls resultHandler so the caller is not left
            // waiting.
            if (job == null || !job.IsLoaded ||
                (job.GetBenchmarkDataSourceAsEstimated() == null) &&
                (job.GetBenchmarkDataSourceAsBuilt() == null)) {
                //There are no sources to use for benchmarking
                if (resultHandler != null) resultHandler(resultHandlerState);
                return;
            }

            // The settings are snapshotted here on the calling thread; BenchmarkObjectSettings
            // clones the filters and keys, so the background work reads copies.
            List<IBenchmarkObjectSettings> objectSettings = new List<IBenchmarkObjectSettings>();
            foreach (IBenchmarkedObject obj in this.GetObjectsToBenchmark(job)) {
                objectSettings.Add(new BenchmarkObjectSettings(obj));
            }

            if (objectSettings.Count == 0) {
                //There is nothing to benchmark
                if (resultHandler != null) resultHandler(resultHandlerState);
                return;
            }

            // The order of this array must match the indexes RefreshBenchmarksCallback unpacks.
            ThreadPool.QueueUserWorkItem(this.RefreshBenchmarksCallback, new object[] {
                job,
                jobSettings,
                objectSettings.ToArray(),
                resultHandler,
                resultHandlerState
            });
        }

        private void RefreshBenchmarksCallback(object state) {
            // These are declared outside the try so the finally block can call the handler. It
            // stays null, and is not called, if unpacking fails before index 3.
            Action<object> resultHandler = null;
            object resultHandlerState = null;

            try {
                object[] args = (object[])state;

                Job job = (Job)args[0];
                IBenchmarkJobSettings jobSettings = (IBenchmarkJobSettings)args[1];
                IBenchmarkObjectSettings[] objSettings = (IBenchmarkObjectSettings[])args[2];
                resultHandler = (Action<object>)args[3];
                resultHandlerState = args[4];

                //Get the benchmarking data sources that the job is using
                IBenchmarkDataSource dataSourceAsEstimated = job.GetBenchmarkDataSourceAsEstimated();
                IBenchmarkDataSource dataSourceAsBuilt = job.GetBenchmarkDataSourceAsBuilt();

                //Job must have data sources which we can use for benchmarking...
                //...and the data source piece that we want then to calculate benchmarks needs to have the Jobs in it that we WANT to report from
                if (dataSourceAsEstimated != null && !dataSourceAsEstimated.HasBenchmarkObjectType(this.GetBenchmarkObjectType())) dataSourceAsEstimated = null;
                if (dataSourceAsBuilt != null && !dataSourceAsBuilt.HasBenchmarkObjectType(this.GetBenchmarkObjectType())) dataSourceAsBuilt = null;
                // Returning here still runs the finally block, so the handler is called.
                if (dataSourceAsEstimated == null && dataSourceAsBuilt == null) {
                    //There is nothing to benchmark
                    return;
                }

                //Ok, we know we want to benchmark, but where do we want to retrieve the data points from?
                BenchmarkInfo[] benchmarkInfos = null;
                // This is reference equality: one shared source object gets a single call with the
                // unmodified settings. If one side is null the two differ, the else branch runs,
                // and that side stays null for CombineBenchmarkResults.
                if (dataSourceAsEstimated == dataSourceAsBuilt) {
                    //There is only one source, for as built and as estimated
                    //Just need to calculate benchmarks; Jobs have already been filtered
                    benchmarkInfos = dataSourceAsEstimated.CalculateBenchmarks(GetBenchmarkObjectType(), jobSettings, objSettings);
                } else {
                    //There are two seperate sources
                    BenchmarkInfo[] benchmarkInfosAsEstimated = null;
                    BenchmarkInfo[] benchmarkInfosAsBuilt = null;

                    //Get Benchmarks for Estimated
                    if (jobSettings.IsBenchmarkAsEstimated) {
                        //Need to override to pull as estimated
                        var settings = new BenchmarkJobSettings(jobSettings) {
                            IsBenchmarkAsBuilt = false
                        };

                        // The copy turns as-built off so this source computes only as-estimated
                        // results; the as-built block below mirrors this.
                        benchmarkInfosAsEstimated = dataSourceAsEstimated == null ? null
                            : dataSourceAsEstimated.CalculateBenchmarks(GetBenchmarkObjectType(), settings, objSettings);
                    }

                    //Get Benchmarks for Built
                    if (jobSettings.IsBenchmarkAsBuilt) {
                        //Need to override to pull as built
                        var settings = new BenchmarkJobSettings(jobSettings) {
                            IsBenchmarkAsEstimated = false
                        };

                        benchmarkInfosAsBuilt = dataSourceAsBuilt == null ? null
                            : dataSourceAsBuilt.CalculateBenchmarks(GetBenchmarkObjectType(), settings, objSettings);
                    }

                    //Combine Results
                    benchmarkInfos = CombineBenchmarkResults(
                        benchmarkInfosAsEstimated,
                        benchmarkInfosAsBuilt,
                        jobSettings.IsBenchmarkAverageWeighted);
                }

                // Null arises when, for example, both flags are off in the two-source branch,
                // since combining null with null returns null. Then no work is queued and the
                // existing benchmarks stay as they are.
                if (benchmarkInfos != null) {
                    //Need to do in a batch & only in the event that we really have benchmarks
                    BusinessObjectRequestManager.BeginRequestWork(
                        new Job[] { job },
                        this,
                        "RefreshBenchmarksWork",
                        null,
                        null,
                        null,
                        new object[] { job, benchmarkInfos });
                }
            } catch (Exception ex) {
                //Log Error
                LogManager.Log(ex);

                //Display Error to User
                ErrorHandler.Instance.ShowError(ex.Message, (ex.InnerException == null) ? null : ex.InnerException.Message);
            } finally {
                // Runs on success, early return and failure alike, once resultHandler has been
                // unpacked.
                if (resultHandler != null) resultHandler(resultHandlerState);
            }
        }

        /// <summary>
        /// The BatchHelper spans the benchmarked-object, benchmark and data point factories, and it
        /// is disposed before the event fires.
        /// </summary>
        private void RefreshBenchmarksWork(Job job, BenchmarkInfo[] benchmarkInfos) {
            //Update Data
            using (new BatchHelper(job, this.GetBenchmarkedObjectFactory(), this, this.GetDataPointFactory())) {
                //Delete Data Points
                foreach (BenchmarkDataPoint retrievedDataPoint in new ArrayList(this.GetDataPointFactory().GetBusinessObjects(job))) {
                    // Iterates an ArrayList copy so deleting points cannot disturb the
                    // enumeration; every data point of the job is removed before benchmarks are
                    // rewritten.
                    retrievedDataPoint.Delete(this, true);
                }

                //Create Benchmarks
                var infoLookup = benchmarkInfos.ToDictionary(info => info.BenchmarkedObjectUID, info => info);
                foreach (IBenchmarkedObject benchmarkedObject in this.GetObjectsToBenchmark(job)) {
                    BenchmarkInfo info;
                    infoLookup.TryGetValue(benchmarkedObject.BenchmarkedObjectUID, out info);
                    if (info == null) {
                        // An object without computed results gets an all-zero info, so its
                        // benchmark is reset rather than left with old figures.
                        info = new BenchmarkInfo { BenchmarkedObjectUID = benchmarkedObject.BenchmarkedObjectUID };
                    }

                    Benchmark existingBenchmark = this.GetBenchmark(job, benchmarkedObject);
                    if (existingBenchmark == null) {
                        this.CreateBenchmark(job, info);
                    } else {
                        existingBenchmark.Update(info);
                    }
                }
            }

            //Notify
            if (this.BenchmarksRefreshed != null) {
                // Raised after the batch is disposed.
                this.BenchmarksRefreshed(job);
            }
        }

        /// <summary>
        /// If only one side has results they are returned unchanged. Otherwise results are grouped
        /// by UID: a UID on one side passes through, and a UID on both sides is merged. With
        /// estimated {a,b} and built {b,c}, a and c pass through and b is merged; three infos for
        /// one UID throw NotSupportedException.
        /// </summary>
        private BenchmarkInfo[] CombineBenchmarkResults(BenchmarkInfo[] benchmarkInfosAsEstimated, BenchmarkInfo[] benchmarkInfosAsBuilt, bool isWeightedAverages) {
            if (benchmarkInfosAsEstimated == null) {
                return benchmarkInfosAsBuilt;
            }
            if (benchmarkInfosAsBuilt == null) {
                return benchmarkInfosAsEstimated;
            }

            List<BenchmarkInfo> resultInfos = new List<BenchmarkInfo>();
            foreach (var infoGroup in benchmarkInfosAsEstimated.Concat(benchmarkInfosAsBuilt).GroupBy(info => info.BenchmarkedObjectUID)) {
                //Combine infos grouped by Job; should only be one per job
                var infos = infoGroup.ToArray();
                if (infos.Length == 1) {
                    //only have a single benchmark; no need for combining
                    resultInfos.Add(infos[0]);
                    continue;
                }

                //Combine unlike lins
                var combinedResult = CombineBenchmarkResults(infos, isWeightedAverages);
                resultInfos.Add(combinedResult);
            }

            return resultInfos.ToArray();
        }

        private BenchmarkInfo CombineBenchmarkResults(BenchmarkInfo[] infos, bool isWeightedAverages) {
            //Only support combining two rows: one as estimated, one as built
            if (infos.Length != 2) throw new NotSupportedException(
                string.Format("Only 2 benchmark results can be combined for a given IBenchmarkedObject (Result Count={0}", infos.Length));

            // Data point counts add up; every statistic below is computed from the two infos.
            BenchmarkInfo result = new BenchmarkInfo {
                BenchmarkedObjectUID = infos[0].BenchmarkedObjectUID,
                NumberOfDataPoints = infos.Sum(info => info.NumberOfDataPoints)
            };

            //Get rows that have per unit data points in them
            var infosWithHourData = infos.Where(info => info.NumberOfHourDataPoints != 0);
            // Low and high come only from sides that actually have hour data points, so a side
            // with no data cannot pull the minimum down to its default of zero. If neither side
            // has data they stay 0.
            if (infosWithHourData.Any()) {
                //Calc Man Hours Low/High
                result.ManHoursPerUnitLow = infosWithHourData.Min(info => info.ManHoursPerUnitLow);
                result.ManHoursPerUnitHigh = infosWithHourData.Max(info => info.ManHoursPerUnitHigh);
            }

            //Calc Man Hours Average
            result.ManHoursPerUnitAverage = CombineBenchmarkDataPointAverages(
                infos,
                info => info.ManHoursPerUnitAverage,
                info => info.NumberOfHourDataPoints,
                isWeightedAverages);

            //Calc Man Hours Unweighted Average
            result.ManHoursPerUnitAverageUnweighted = CombineBenchmarkDataPointUnweightedAverages(
                infos,
                info => info.ManHoursPerUnitAverageUnweighted,
                info => info.NumberOfHourDataPoints);

            //Calc Man Hours StdDev
            result.ManHoursPerUnitStdDev = CombineBenchmarkDataPointStandardDeviations(
                infos,
                info => info.ManHoursPerUnitAverageUnweighted,
                info => info.ManHoursPerUnitStdDev,
                info => info.NumberOfHourDataPoints,
                result.ManHoursPerUnitAverageUnweighted);

            if (infosWithHourData.Any()) {
                //Calc Units per Man Hour Low/High
                result.UnitsPerManHourLow = infosWithHourData.Min(info => info.UnitsPerManHourLow);
                result.UnitsPerManHourHigh = infosWithHourData.Max(info => info.UnitsPerManHourHigh);
            }

            //Calc Units per Man Hour Average
            result.UnitsPerManHourAverage = CombineBenchmarkDataPointAverages(
                infos,
                info => info.UnitsPerManHourAverage,
                info => info.NumberOfHourDataPoints,
                isWeightedAverages);

            //Calc Units per Man Hour Unweighted Average
            result.UnitsPerManHourAverageUnweighted = CombineBenchmarkDataPointUnweightedAverages(
                infos,
                info => info.UnitsPerManHourAverageUnweighted,
                info => info.NumberOfHourDataPoints);

            //Calc Units per Man Hour StdDev
            result.UnitsPerManHourStdDev = CombineBenchmarkDataPointStandardDeviations(
                infos,
                info => info.UnitsPerManHourAverageUnweighted,
                info => info.UnitsPerManHourStdDev,
                info => info.NumberOfHourDataPoints,
                result.UnitsPerManHourAverageUnweighted);

            //Get rows that have Unit Cost data points in them
            infosWithHourData = infos.Where(info => info.NumberOfCostDataPoints != 0);
            if (infosWithHourData.Any()) {
                //Calc unit cost Low/High
                result.UnitCostLow = infosWithHourData.Min(info => info.UnitCostLow);
                result.UnitCostHigh = infosWithHourData.Max(info => info.UnitCostHigh);
            }

            //Calc unit cost Average
            result.UnitCostAverage = CombineBenchmarkDataPointAverages(
                infos,
                info => info.UnitCostAverage,
                info => info.NumberOfCostDataPoints,
                isWeightedAverages);

            //Calc unit cost Unweighted Average
            result.UnitCostAverageUnweighted = CombineBenchmarkDataPointUnweightedAverages(
                infos,
                info => info.UnitCostAverageUnweighted,
                info => info.NumberOfCostDataPoints);

            //Calc unit cost StdDev
            result.UnitCostStdDev = CombineBenchmarkDataPointStandardDeviations(
                infos,
                info => info.UnitCostAverageUnweighted,
                info => info.UnitCostStdDev,
                info => info.NumberOfCostDataPoints,
                result.UnitCostAverageUnweighted);

            return result;
        }

        private double CombineBenchmarkDataPointAverages(
                BenchmarkInfo[] infos,
                Func<BenchmarkInfo, double> getAvgFunc,
                Func<BenchmarkInfo, int> getNumberOfDataPointsFunc,
                bool isWeightedAverages) {

            //Combine Unweighted avg
            if (!isWeightedAverages) {
                // When not weighted, each side's average is weighted by its data point count; with
                // 3 points at 2 and 1 point at 6 the result is (6 + 6) / 4 = 3. With zero points
                // in total it returns 0.
                return CombineBenchmarkDataPointUnweightedAverages(infos, getAvgFunc, getNumberOfDataPointsFunc);
            }

            //Combine Weighted Avg
            return CombineBenchmarkDataPointWeightedAverages(infos, getAvgFunc);
        }

        private double CombineBenchmarkDataPointUnweightedAverages(
                        BenchmarkInfo[] infos,
                        Func<BenchmarkInfo, double> getAvgFunc,
                        Func<BenchmarkInfo, int> getNumberOfDataPointsFunc) {

            //Avg of combined unweighted avgs
            int totalDataPoints = infos.Sum(getNumberOfDataPointsFunc);
            if (totalDataPoints == 0) {
                return 0;
            }

            return infos.Sum(
                info => getNumberOfDataPointsFunc.Invoke(info) * getAvgFunc.Invoke(info)) /
                    totalDataPoints;
        }

        private double CombineBenchmarkDataPointWeightedAverages(BenchmarkInfo[] infos, Func<BenchmarkInfo, double> getAvgFunc) {

            //Avg of combined weighted avgs
            double totalQuantity = infos.Sum(info => info.Quantity);
            if (BusinessObject.IsZero(totalQuantity)) {
                return 0;
            }

            // With quantity 100 at 2 and 300 at 6 the result is (200 + 1800) / 400 = 5. It returns
            // 0 when BusinessObject.IsZero reports the total quantity as zero.
            return infos.Sum(
                info => info.Quantity * getAvgFunc.Invoke(info)) /
                    totalQuantity;
        }

        private double CombineBenchmarkDataPointStandardDeviations(
                BenchmarkInfo[] infos,
                Func<BenchmarkInfo, double> getUnweightedAvgFunc,
                Func<BenchmarkInfo, double> getStdDevFunc,
                Func<BenchmarkInfo, int> getNumberOfDataPointsFunc,
                double combinedUnweightedAverage) {

            // Reads exactly the first two infos; the caller has already made sure there are two.
            BenchmarkInfo info1 = infos[0];
            BenchmarkInfo info2 = infos[1];

            int info1NumDataPoints = getNumberOfDataPointsFunc.Invoke(info1);
            int info2NumDataPoints = getNumberOfDataPointsFunc.Invoke(info2);
            if (info1NumDataPoints == 0 && info2NumDataPoints == 0) {
                return 0;
            }

            double info1StdDev = getStdDevFunc.Invoke(info1);
            double info2StdDev = getStdDevFunc.Invoke(info2);

            // When only one side has data points, its own deviation is used as it is.
            if (info1NumDataPoints == 0) {
                return info2StdDev;
            }
            if (info2NumDataPoints == 0) {
                return info1StdDev;
            }

            double info1UnweightedAvg = getUnweightedAvgFunc.Invoke(info1);
            double info2UnweightedAvg = getUnweightedAvgFunc.Invoke(info2);

            //Std Dev = Sqrt( (num1 * (unweightedAvg1^2 + stdDev1^2) + num2 * (unweightedAvg2^2 + stdDev2^2)) / (num1 + num2) - unweightedAvg^2 )
            return Math.Sqrt((
                (info1NumDataPoints * (Math.Pow(info1UnweightedAvg, 2) + Math.Pow(info1StdDev, 2))) +
                    (info2NumDataPoints * (Math.Pow(info2UnweightedAvg, 2) + Math.Pow(info2StdDev, 2)))) /
                (info1NumDataPoints + info2NumDataPoints)
                - Math.Pow(combinedUnweightedAverage, 2));
        }

        private void HandleBenchmarkedObjectsDeleted(BusinessObjectsDeletedEventArgs arg) {
            // Deletions in a job that is not loaded are ignored.
            if (!arg.Job.IsLoaded) return;

            using (new BatchHelper(arg.Job, this)) {
                foreach (object deletedArgs in arg.DeletedArgsList) {
                    // Every object the benchmarked-object factory reports as deleted must
                    // implement IBenchmarkedObject, or this cast throws and the rest of the list
                    // is skipped.
                    IBenchmarkedObject obj = (IBenchmarkedObject)(((BusinessObjectDeletedEventArgs)deletedArgs).DeletedObject);
                    Benchmark benchmark = this.GetBenchmark(arg.Job, obj);
                    if (benchmark != null) {
                        benchmark.Delete(this, true);
                    }
                }
            }
        }

        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand {
            public GetCommand(BenchmarkInfo benchmarkInfo) {
                // The benchmark is identified only by the UID of the object it benchmarks.
                mColumnValues["BenchmarkedObjectUID"] = benchmarkInfo.BenchmarkedObjectUID;
            }
        }

        protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand {
            private Job mJob;
            private BenchmarkInfo mBenchmarkInfo;

            public CreateCommand(Job job, BenchmarkInfo benchmarkInfo) {
                mJob = job;
                mBenchmarkInfo = benchmarkInfo;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) {
                // The factory is cast to BenchmarkFactory, so this command works only with a
                // factory of this type.
                return new Benchmark(mJob, mBenchmarkInfo, (BenchmarkFactory)factory);
            }
        }
    }
}
