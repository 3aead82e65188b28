/*
 * Maintains the benchmark data points of each benchmarked object in a job: one Current point built
 * from the object's own figures, one Average point computed from the assigned historic points, and
 * the historic As Built and As Estimated points fetched from the job's benchmark data sources.
 * Loading starts in BeginLoadBenchmarkDataPoints, may continue on a thread pool thread in
 * LoadBenchmarkDataPointsCallback, and writes through UpdateDataPointsWork, which replaces every
 * point of the object at once. Update and delete events from the benchmarked object factory keep
 * the points in step, and an average recompute also refreshes the object's Benchmark record. A
 * derived factory supplies the BenchmarkFactory that links it to the benchmarked object,
 * assignment and benchmark factories.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.BenchmarkServices
{
    /// <summary>
    /// Abstract base for factories of one benchmarked object type. Derived classes supply
    /// GetBenchmarkFactory and CurrentDataPointFields and call InitializeBase with their instance.
    /// </summary>
    public abstract class BenchmarkDataPointFactory : BusinessObjectFactory, ILockedFactory
    {
        /// <summary>
        /// Prefix for the names of job column descriptors added in InitializeBase.
        /// HandleGetCustomValue strips it again before looking up the value.
        /// </summary>
        public const string CustomPropertyDescriptorPrefix = "Job_";

        /// <summary>
        /// Field names of the benchmarked object whose change in an update event makes
        /// HandleBenchmarkedObjectsUpdated refresh the Current data point.
        /// </summary>
        public abstract string[] CurrentDataPointFields { get; }

        /// <summary>
        /// Registers the localized texts for the four data point types, then adds one read-only
        /// custom property per job filter column exposed by any benchmark data source.
        /// </summary>
        protected static void InitializeBase(BenchmarkDataPointFactory instance)
        {
            instance.AddLocalizedColumnValues("DataPointTypeText",
                                              BenchmarkDataPointType.AsBuilt.ToString(),
                                              UIContent.Benchmark_DataPointType_Actual,
                                              BenchmarkDataPointType.AsEstimated.ToString(),
                                              UIContent.Benchmark_DataPointType_Estimate,
                                              BenchmarkDataPointType.Current.ToString(),
                                              UIContent.Benchmark_DataPointType_Current,
                                              BenchmarkDataPointType.Average.ToString(),
                                              UIContent.Benchmark_DataPointType_Average);

            // The handler is kept on the instance and passed to every descriptor, so all job
            // columns share one static lookup.
            instance.mGetValueHandler = HandleGetCustomValue;
            // The data sources are read once here, so descriptors reflect the sources known when
            // the factory is initialized.
            foreach (IBenchmarkDataSource dataSource in JobFactory.GetFactory().GetBenchmarkDataSources())
            {
                PropertyDescriptorCollection jobColumns = dataSource.GetJobFilterColumns();
                foreach (PropertyDescriptor column in jobColumns)
                {
                    // Descriptor name is the prefix plus the source column name, for example
                    // "Job_Region" for a column "Region"; display name and type come from the
                    // source column.
                    CustomPropertyDescriptor propertyDescriptor = new CustomPropertyDescriptor(
                        CustomPropertyDescriptorPrefix + column.Name,
                        column.DisplayName,
                        column.PropertyType,
                        typeof (BenchmarkDataPoint),
                        instance.mGetValueHandler,
                        null);

                    // When two data sources expose a column with the same name, only the first
                    // descriptor is added.
                    if (instance.PropertyDescriptors[propertyDescriptor.Name] == null)
                    {
                        instance.PropertyDescriptors.Add(propertyDescriptor);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes to the benchmarked object factory so that updates and deletions there reach
        /// the data points.
        /// </summary>
        protected BenchmarkDataPointFactory()
        {
            // GetBenchmarkFactory is abstract and runs here, before the derived constructor body,
            // so an override must not rely on state set in that body.
            GetBenchmarkedObjectFactory().BusinessObjectsUpdated += HandleBenchmarkedObjectsUpdated;
            GetBenchmarkedObjectFactory().BusinessObjectsDeleted += HandleBenchmarkedObjectsDeleted;
        }

        /// <summary>
        /// Supplies the factory that ties this data point factory to its benchmarked object,
        /// assignment and benchmark factories; the four internal helpers below forward to it.
        /// </summary>
        protected abstract BenchmarkFactory GetBenchmarkFactory();

        /// <summary>
        /// Returns the benchmarked object with the given UID in the job, cast to the interface
        /// through object.
        /// </summary>
        internal IBenchmarkedObject GetBenchmarkedObject(Job job, Guid benchmarkedObjectUid)
        {
            return (IBenchmarkedObject)(object)GetBenchmarkFactory().GetBenchmarkedObject(job, benchmarkedObjectUid);
        }

        internal BusinessObjectFactory GetBenchmarkedObjectFactory()
        {
            return GetBenchmarkFactory().GetBenchmarkedObjectFactory();
        }

        internal BenchmarkDataPointAssignmentFactory GetDataPointAssignmentFactory()
        {
            return GetBenchmarkFactory().GetDataPointAssignmentFactory();
        }

        internal BenchmarkObjectType GetBenchmarkObjectType()
        {
            return GetBenchmarkFactory().GetBenchmarkObjectType();
        }

        /// <summary>
        /// Data points are never reported active for a job, and the next override never allows an
        /// upgrade.
        /// </summary>
        public override bool IsActive(Job job)
        {
            return false;
        }

        public override bool CanUpgrade(Job job)
        {
            return false;
        }

        /// <summary>
        /// Benchmark data points cannot be linked to Excel.
        /// </summary>
        public override bool IsExcelLinkingAllowed => false;

        /// <summary>
        /// Only the "DataPointType" column maps to an enum here; every other column goes to the
        /// base lookup.
        /// </summary>
        public override Type GetEnumeration(string columnName)
        {
            if (columnName == "DataPointType")
            {
                return typeof (BenchmarkDataPointType);
            }

            return base.GetEnumeration(columnName);
        }

        /// <summary>
        /// No default data point exists; points are only created from a BenchmarkDataPointInfo
        /// through CreateBenchmarkDataPoint.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        /// <summary>
        /// Creates a point through the base create path with a CreateCommand that builds it from
        /// the given info.
        /// </summary>
        public BenchmarkDataPoint CreateBenchmarkDataPoint(Job job, BenchmarkDataPointInfo info)
        {
            return (BenchmarkDataPoint)CreateBusinessObject(job, new CreateCommand(job, info), null);
        }

        public BenchmarkDataPoint GetBenchmarkDataPoint(Job job, Guid UID)
        {
            return (BenchmarkDataPoint)GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Returns every data point whose BenchmarkedObjectUID column equals the given UID, of all
        /// four types and included or not.
        /// </summary>
        public ArrayList GetBenchmarkDataPoints(Job job, Guid benchmarkedObjectUID)
        {
            return GetBusinessObjects(job, "BenchmarkedObjectUID", benchmarkedObjectUID);
        }

        /// <summary>
        /// Rebuilds a data point from stored column values when an existing object is loaded.
        /// </summary>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new BenchmarkDataPoint(job, columnValues, this);
        }

        /// <summary>
        /// Reacts to changes on benchmarked objects. A filter override change drops all of the
        /// object's points; an assignment change re-raises IsIncluded and recomputes the average; a
        /// change to any CurrentDataPointFields refreshes the Current point.
        /// </summary>
        private void HandleBenchmarkedObjectsUpdated(BusinessObjectsUpdatedEventArgs arg)
        {
            // Nothing to keep in step when the job is not loaded or holds no data points yet.
            if (!arg.Job.IsLoaded || GetBusinessObjectsCount(arg.Job) == 0)
            {
                return;
            }

            // The batch is opened only on demand through BeginBatchOperation, so events that need
            // no deletes or notifications add no batch work.
            using (BatchHelper batchHelper = new BatchHelper(arg.Job, true, this))
            {
                foreach (BusinessObjectUpdatedEventArgs eventArg in arg.UpdatedArgsList)
                {
                    bool isupdateDataPointIncludedValues = false;
                    IBenchmarkedObject benchmarkedObject = (IBenchmarkedObject)eventArg.UpdatedObject;
                    // Either filter override changing makes the fetched historic points stale, so
                    // every point of the object is deleted. If the same event also touches a
                    // current field, UpdateCurrentBenchmarkDataPoint below creates a new Current
                    // point.
                    if (eventArg.Contains("BenchmarkJobFilterOverrideAsEstimated",
                                          "BenchmarkJobFilterOverrideAsBuilt"))
                    {
                        if (!batchHelper.IsBatching)
                        {
                            batchHelper.BeginBatchOperation();
                        }

                        // Iterates a snapshot, so deleting points does not disturb the enumeration
                        // even if the lookup returns a live list.
                        foreach (BenchmarkDataPoint dataPoint in
                            new ArrayList(GetBenchmarkDataPoints(arg.Job, benchmarkedObject.BenchmarkedObjectUID)))
                        {
                            dataPoint.Delete(this, true);
                        }
                    }
                    else if (eventArg.Contains("IsBenchmarkAssignedDataPoints"))
                    {
                        if (!batchHelper.IsBatching)
                        {
                            batchHelper.BeginBatchOperation();
                        }

                        // Re-raises IsIncluded for each point so listeners read the included state
                        // again after the assignment setting changed.
                        foreach (BenchmarkDataPoint dataPoint in
                            GetBenchmarkDataPoints(arg.Job, benchmarkedObject.BenchmarkedObjectUID))
                        {
                            dataPoint.OnBusinessObjectUpdated("IsIncluded", dataPoint.IsIncluded);
                        }

                        isupdateDataPointIncludedValues = true;
                    }

                    // Runs for every event arg, including after the deletes above.
                    if (eventArg.Contains(CurrentDataPointFields))
                    {
                        UpdateCurrentBenchmarkDataPoint((IBenchmarkedObject)eventArg.UpdatedObject);
                    }

                    // The average is only recomputed after an assignment change, because that
                    // decides which historic points count.
                    if (isupdateDataPointIncludedValues)
                    {
                        UpdateAverageBenchmarkDataPoint((IBenchmarkedObject)eventArg.UpdatedObject);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes all data points of each deleted benchmarked object while the job is loaded,
        /// inside one batch.
        /// </summary>
        private void HandleBenchmarkedObjectsDeleted(BusinessObjectsDeletedEventArgs arg)
        {
            if (!arg.Job.IsLoaded)
            {
                return;
            }

            // Unlike the update handler, the batch here is opened at once, since every event leads
            // to deletions.
            using (new BatchHelper(arg.Job, this))
            {
                foreach (BusinessObjectDeletedEventArgs eventArg in arg.DeletedArgsList)
                {
                    IBenchmarkedObject benchmarkedObject = (IBenchmarkedObject)eventArg.DeletedObject;

                    // Enumerates a copy because each Delete removes an item from the set being
                    // read.
                    foreach (BenchmarkDataPoint dataPoint in
                        new ArrayList(GetBenchmarkDataPoints(arg.Job, benchmarkedObject.BenchmarkedObjectUID)))
                    {
                        dataPoint.Delete(this, true);
                    }
                }
            }
        }

        /// <summary>
        /// Value getter shared by the job column descriptors; set in InitializeBase.
        /// </summary>
        private CustomPropertyDescriptor.GetCustomValueEventHandler mGetValueHandler;

        /// <summary>
        /// Supplies a job column value for a descriptor: the prefix is removed from the descriptor
        /// name and the rest is looked up on the data point. Any component that is not a
        /// BenchmarkDataPoint gives null.
        /// </summary>
        private static object HandleGetCustomValue(CustomPropertyDescriptor sender, object component)
        {
            string name = sender.Name;
            // For example "Job_Code" becomes "Code"; a name without the prefix is used unchanged.
            if (name.StartsWith(CustomPropertyDescriptorPrefix))
            {
                name = name.Substring(CustomPropertyDescriptorPrefix.Length);
            }

            if (!(component is BenchmarkDataPoint))
            {
                return null;
            }

            return ((BenchmarkDataPoint)component).GetJobColumnValue(name);
        }

        /// <summary>
        /// Returning false leaves column change events for data points without preprocessing here.
        /// </summary>
        protected override bool PreProcessDataColumnEvents(Job job, string columnName, ArrayList columnChangeInfos)
        {
            return false;
        }

        /// <summary>
        /// Sets a point's inclusion by creating or deleting its assignment through a work request,
        /// sends that request at once, and returns a second, unsent request built the same way with
        /// the opposite flag.
        /// </summary>
        public IRequest SetDataPointIncluded(BenchmarkDataPoint dataPoint, bool include)
        {
            // Returns null without sending anything when there is no point or it has no
            // benchmarked object.
            if (dataPoint == null
                || dataPoint.BenchmarkedObject == null)
            {
                return null;
            }

            // Only plain values are captured for the work request, so the work method finds the
            // assignment by object UID and data point key rather than through the point itself.
            Job job = dataPoint.JobAttachedTo;
            BenchmarkDataPointFactory factory = (BenchmarkDataPointFactory)dataPoint.Factory;
            Guid benchmarkedObjectUid = dataPoint.BenchmarkedObjectUID;
            string dataPointKey = dataPoint.DataPointKey;

            // The work method is passed by its name, so renaming SetDataPointIncludedWork needs
            // this string changed too.
            IRequest activateRequest = BusinessObjectRequestManager.CreateWorkRequest(new[] { job }, new[] { job }, this,
                                                                                      "SetDataPointIncludedWork",
                                                                                      false, false, false, false, null,
                                                                                      job, factory, benchmarkedObjectUid,
                                                                                      dataPointKey, include);

            // Same arguments except the negated flag; sending it runs SetDataPointIncludedWork
            // with the opposite value, for example false after a call that passed true.
            IRequest deactiveRequest = BusinessObjectRequestManager.CreateWorkRequest(new[] { job }, new[] { job }, this,
                                                                                      "SetDataPointIncludedWork",
                                                                                      false, false, false, false, null,
                                                                                      job, factory, benchmarkedObjectUid,
                                                                                      dataPointKey, !include);

            // Only the first request is sent here; the second is handed back to the caller.
            BusinessObjectRequestManager.SendRequestCommon(activateRequest,
                                                           null,
                                                           null);
            return deactiveRequest;
        }

        /// <summary>
        /// Brings the assignment in line with the requested state and then recomputes the average
        /// of the benchmarked object.
        /// </summary>
        private void SetDataPointIncludedWork(Job job,
                                              BenchmarkDataPointFactory factory,
                                              Guid benchmarkedObjectUid,
                                              string dataPointKey,
                                              bool include)
        {
            // Assignments are looked up by job, benchmarked object UID and data point key.
            BenchmarkDataPointAssignment dataPointAssignment = GetDataPointAssignmentFactory()
                .GetBenchmarkDataPointAssignment(job, benchmarkedObjectUid, dataPointKey);

            // An assignment is only deleted when it exists and only created when it is missing, so
            // repeating the same request changes nothing but the average.
            if (dataPointAssignment != null
                && !include)
            {
                dataPointAssignment.Delete(this, true);
            }
            else if (dataPointAssignment == null
                     && include)
            {
                GetDataPointAssignmentFactory().CreateBenchmarkDataPointAssignment(job, benchmarkedObjectUid,
                                                                                    dataPointKey);
            }

            // Recomputed through the factory passed in with the request; a null benchmarked object
            // makes UpdateAverageBenchmarkDataPoint return at once.
            factory.UpdateAverageBenchmarkDataPoint(
                factory.GetBenchmarkedObject(job, benchmarkedObjectUid));
        }

        /// <summary>
        /// Starts loading the data points of a benchmarked object. Returns true when resultHandler
        /// has already been called here, from the stored set, with a null set when no source fits,
        /// or with an exception. Returns false when the loader ran or was queued, and the loader
        /// calls resultHandler.
        /// </summary>
        public bool BeginLoadBenchmarkDataPoints(IBenchmarkedObject benchmarkedObject,
                                                 Action<BenchmarkDataPointSet, Exception> resultHandler,
                                                 bool invoke)
        {
            Job job = ((BusinessObject)benchmarkedObject).JobAttachedTo;
            BenchmarkDataPointSet dataPointSet = GetBenchmarkDataPointSet(job, benchmarkedObject.BenchmarkedObjectUID);
            // A non-null set means points already exist for the object, so no data source is
            // queried.
            if (dataPointSet != null)
            {
                // Benchmark already loaded, just return existing data
                resultHandler(dataPointSet, null);
                return true;
            }

            IBenchmarkDataSource asEstimatedDataSource = job.GetBenchmarkDataSourceAsEstimated();
            IBenchmarkDataSource asBuiltDataSource = job.GetBenchmarkDataSourceAsBuilt();

            // A source that does not hold this factory's benchmark object type is treated as
            // absent.
            if (asEstimatedDataSource != null && !asEstimatedDataSource.HasBenchmarkObjectType(GetBenchmarkObjectType()))
            {
                asEstimatedDataSource = null;
            }

            if (asBuiltDataSource != null && !asBuiltDataSource.HasBenchmarkObjectType(GetBenchmarkObjectType()))
            {
                asBuiltDataSource = null;
            }

            // With no usable source, the handler receives the null set from the lookup above and
            // no error.
            if (asEstimatedDataSource == null && asBuiltDataSource == null)
            {
                resultHandler(dataPointSet, null);
                return true;
            }

            // Cleared when authentication fails, because that error has already been shown and
            // must not also reach HandleExceptionStatic.
            bool handleExceptions = true;
            try
            {
                IBenchmarkJobSettings benchmarkJobSettings = new BenchmarkJobSettings(job);
                IBenchmarkObjectSettings benchmarkObjectSettings = new BenchmarkObjectSettings(benchmarkedObject);

                try
                {
                    if (asEstimatedDataSource != null)
                    {
                        asEstimatedDataSource.Authenticate();
                    }

                    // When both kinds use the same source instance, it is authenticated once.
                    if (asBuiltDataSource != asEstimatedDataSource && asBuiltDataSource != null)
                    {
                        asBuiltDataSource.Authenticate();
                    }
                }
                catch (Exception ex)
                {
                    // Shows the failure with its inner message, if any, then rethrows to the outer
                    // catch, which reports it to resultHandler and logs it.
                    ErrorHandler.Instance.ShowError(ex.Message, ex.InnerException?.Message);
                    handleExceptions = false;
                    throw;
                }

                // The order of these six items is read back by index in
                // LoadBenchmarkDataPointsCallback and must stay the same there.
                object[] state = new object[]
                    {
                        benchmarkedObject, asEstimatedDataSource, asBuiltDataSource, benchmarkJobSettings, benchmarkObjectSettings,
                        resultHandler
                    };

                // With invoke, loading runs on a thread pool thread; otherwise it runs on this
                // thread and resultHandler is called before this method returns.
                if (invoke)
                {
                    ThreadPool.QueueUserWorkItem(LoadBenchmarkDataPointsCallback, state);
                }
                else
                {
                    LoadBenchmarkDataPointsCallback(state);
                }

                // False in both cases: the result comes through resultHandler from the callback.
                return false;
            }
            catch (Exception ex)
            {
                // The handler gets the null set and the exception, which is always logged and
                // passed on only when it was not already shown.
                resultHandler(dataPointSet, ex);
                LogManager.Log(ex);
                if (handleExceptions)
                {
                    ErrorHandler.HandleExceptionStatic(ex);
                }

                return true;
            }
        }

        /// <summary>
        /// Queries the data sources, writes the fetched points into the job and passes the
        /// resulting set to the handler. Any exception is caught and handed to the handler instead
        /// of being thrown.
        /// </summary>
        private void LoadBenchmarkDataPointsCallback(object state)
        {
            object[] stateArray = (object[])state;
            BenchmarkDataPointSet dataPointSet = null;
            Exception exception = null;
            Action<BenchmarkDataPointSet, Exception> resultHandler = null;
            try
            {
                // Indexes follow the state array built in BeginLoadBenchmarkDataPoints.
                IBenchmarkedObject benchmarkedObject = (IBenchmarkedObject)stateArray[0];
                IBenchmarkDataSource asEstimatedDataSource = (IBenchmarkDataSource)stateArray[1];
                IBenchmarkDataSource asBuildDataSource = (IBenchmarkDataSource)stateArray[2];
                IBenchmarkJobSettings benchmarkJobSettings = (BenchmarkJobSettings)stateArray[3];
                IBenchmarkObjectSettings benchmarkObjectSettings = (BenchmarkObjectSettings)stateArray[4];
                // The handler is read after the other five items, so a failure while reading those
                // leaves it null and the finally block calls nothing.
                resultHandler = (Action<BenchmarkDataPointSet, Exception>)stateArray[5];
                BusinessObject benchmarkedBusinessObject = (BusinessObject)benchmarkedObject;
                BenchmarkDataPointInfo[] historicDataPoints = null;

                // One shared source instance is queried once with the job settings as they stand,
                // covering both kinds in a single call.
                if (asEstimatedDataSource == asBuildDataSource)
                {
                    historicDataPoints = asEstimatedDataSource
                        .GetDataPoints(GetBenchmarkObjectType(), benchmarkJobSettings, benchmarkObjectSettings);
                }
                else
                {
                    BenchmarkDataPointInfo[] asEstimatedDataPoints = null;
                    BenchmarkDataPointInfo[] asBuiltDataPoints = null;

                    // With separate sources, each kind is fetched only when the job enables it,
                    // using a copy of the settings with the other kind switched off.
                    if (benchmarkJobSettings.IsBenchmarkAsEstimated)
                    {
                        // The copy keeps the shared settings object unchanged for the As Built
                        // query below.
                        var asEstimatedSettings = new BenchmarkJobSettings(benchmarkJobSettings)
                        { IsBenchmarkAsBuilt = false };

                        asEstimatedDataPoints = asEstimatedDataSource == null
                                                   ? null
                                                   : asEstimatedDataSource
                                                         .GetDataPoints(GetBenchmarkObjectType(),
                                                                        asEstimatedSettings,
                                                                        benchmarkObjectSettings);
                    }

                    if (benchmarkJobSettings.IsBenchmarkAsBuilt)
                    {
                        var asBuiltSettings = new BenchmarkJobSettings(benchmarkJobSettings)
                        { IsBenchmarkAsEstimated = false };

                        asBuiltDataPoints = asBuildDataSource == null
                                             ? null
                                             : asBuildDataSource
                                                .GetDataPoints(GetBenchmarkObjectType(),
                                                               asBuiltSettings,
                                                               benchmarkObjectSettings);
                    }

                    // Both lists are joined, estimated first; when only one list was fetched it is
                    // used alone, and when neither was, the points stay null and nothing is
                    // written.
                    if (asEstimatedDataPoints != null && asBuiltDataPoints != null)
                    {
                        //Note. be carful about a datapoint. we will handle them by key. 
                        // if one data point has diffrent key once is compared by "as built" and anouther time by "as estimated"
                        //we need to be sure there will have the same key.
                        historicDataPoints = asEstimatedDataPoints.Concat(asBuiltDataPoints).ToArray();
                    }
                    else if (asEstimatedDataPoints != null)
                    {
                        historicDataPoints = asEstimatedDataPoints;
                    }
                    else if (asBuiltDataPoints != null)
                    {
                        historicDataPoints = asBuiltDataPoints;
                    }
                }

                // Nothing is written when no points were fetched or the benchmarked object was
                // disposed during the query; the handler then receives null.
                if (historicDataPoints != null && !benchmarkedBusinessObject.IsDisposed)
                {
                    UpdateDataPoints(benchmarkedBusinessObject.JobAttachedTo,
                                     benchmarkObjectSettings.BenchmarkedObjectUID,
                                     historicDataPoints);

                    dataPointSet = GetBenchmarkDataPointSet(benchmarkedBusinessObject.JobAttachedTo,
                                                            benchmarkObjectSettings.BenchmarkedObjectUID);
                }
            }
            catch (Exception ex1)
            {
                exception = ex1;
            }
            finally
            {
                // Called on success and on failure; the set is null whenever points were not
                // written or an exception occurred.
                if (resultHandler != null)
                {
                    resultHandler(dataPointSet, exception);
                }
            }
        }

        /// <summary>
        /// Gets a BenchmarkDataPointSet for a specified BenchmarkedObject Uid of a Job.
        /// Under no circumstance should this be a Request Response or an Invoke back to the Job
        /// upon the calling of this method.  This is a model based call only.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="benchmarkedObjectUID"></param>
        /// <returns></returns>
        public BenchmarkDataPointSet GetBenchmarkDataPointSet(Job job, Guid benchmarkedObjectUID)
        {
            // Splits the object's included points by type into a set; excluded points are skipped.
            // When several Current or Average points exist, the last one read is kept.
            BenchmarkDataPointSet benchmarkDataPointSet = null;
            List<BenchmarkDataPoint> asBuiltDataPoints = new List<BenchmarkDataPoint>();
            List<BenchmarkDataPoint> asEstimatedDataPoints = new List<BenchmarkDataPoint>();
            BenchmarkDataPoint currentDataPoint = null;
            BenchmarkDataPoint averageDataPoint = null;

            ArrayList dataPoints = GetBenchmarkDataPoints(job, benchmarkedObjectUID);
            foreach (BenchmarkDataPoint dataPoint in dataPoints)
            {
                // Points whose IsIncluded is false are left out of every group.
                if (!dataPoint.IsIncluded)
                {
                    continue;
                }

                // Any other type value falls through the switch and is not placed in the set.
                switch ((BenchmarkDataPointType)dataPoint.DataPointType)
                {
                    case BenchmarkDataPointType.AsBuilt:
                        asBuiltDataPoints.Add(dataPoint);
                        break;

                    case BenchmarkDataPointType.AsEstimated:
                        asEstimatedDataPoints.Add(dataPoint);
                        break;

                    case BenchmarkDataPointType.Current:
                        currentDataPoint = dataPoint;
                        break;

                    case BenchmarkDataPointType.Average:
                        averageDataPoint = dataPoint;
                        break;
                }
            }

            // The set exists whenever the object has any points, even if all of them were
            // excluded; with three excluded points it holds null arrays and null Current and
            // Average. With no points the result is null.
            if (dataPoints.Count > 0)
            {
                benchmarkDataPointSet = new BenchmarkDataPointSet(
                    asBuiltDataPoints.Count == 0 ? null : asBuiltDataPoints.ToArray(),
                    asEstimatedDataPoints.Count == 0 ? null : asEstimatedDataPoints.ToArray(),
                    averageDataPoint,
                    currentDataPoint);
            }

            return benchmarkDataPointSet;
        }

        /// <summary>
        /// Routes the replacement of the points through the request manager, which runs
        /// UpdateDataPointsWork by name for the job, and returns the created points.
        /// </summary>
        private BenchmarkDataPoint[] UpdateDataPoints(Job job, Guid benchmarkedObjectUID,
                                                      BenchmarkDataPointInfo[] historicDataPoints)
        {
            return (BenchmarkDataPoint[])
                   BusinessObjectRequestManager.RequestWork(new[] { job }, this, "UpdateDataPointsWork", null,
                                                            job, benchmarkedObjectUID, historicDataPoints);
        }

        /// <summary>
        /// Replaces every data point of the object: deletes the existing ones, then creates the
        /// Current point, the Average when enough points qualify, and each fetched point. The
        /// result lists them in that order and is null when the object no longer exists.
        /// </summary>
        private BenchmarkDataPoint[] UpdateDataPointsWork(Job job, Guid benchmarkedObjectUID,
                                                          BenchmarkDataPointInfo[] historicDataPoints)
        {
            IBenchmarkedObject benchmarkedObject = GetBenchmarkedObject(job, benchmarkedObjectUID);
            // The object may have gone since the load began; nothing is deleted or created then.
            if (benchmarkedObject == null)
            {
                return null;
            }

            // Deletions and creations share one batch with the job.
            List<BenchmarkDataPoint> newDataPoints = new List<BenchmarkDataPoint>();

            using (new BatchHelper(job, this))
            {
                //        Delete the exsisiting data points
                foreach (BenchmarkDataPoint dataPoint in
                    new ArrayList(GetBenchmarkDataPoints(job, benchmarkedObjectUID)))
                {
                    dataPoint.Delete(this, true);
                }

                //        Create new current datapoint
                BenchmarkDataPointInfo currentInfo = CreateCurrentBenchmarkDataPointInfo(benchmarkedObject);
                // The Current point is always created first, from the object's present figures and
                // job columns.
                newDataPoints.Add(CreateBenchmarkDataPoint(job, currentInfo));

                if (historicDataPoints.Length >= 0)
                {
                    // CreateAverageBenchmarkDataPointInfo returns null below the job minimum, and
                    // then no Average point is created.
                    BenchmarkDataPointInfo averageInfo = CreateAverageBenchmarkDataPointInfo(
                        benchmarkedObject,
                        historicDataPoints);

                    if (averageInfo != null)
                    {
                        newDataPoints.Add(CreateBenchmarkDataPoint(job, averageInfo));
                    }
                }

                // Create the historic datapoints as potential jobs (that by default must be assigned before affecting anything) 
                foreach (BenchmarkDataPointInfo info in historicDataPoints)
                {
                    // Fetched points are stored whatever their assignment; only assigned points
                    // count towards the average unless the object includes all points.
                    newDataPoints.Add(CreateBenchmarkDataPoint(job, info));
                }
            }

            return newDataPoints.ToArray();
        }

        /// <summary>
        /// Refreshes the Current point from the benchmarked object: it is created when missing,
        /// otherwise its info is refilled and written back with Update.
        /// </summary>
        private BenchmarkDataPoint UpdateCurrentBenchmarkDataPoint(IBenchmarkedObject benchmarkedObject)
        {
            Job job = ((BusinessObject)benchmarkedObject).JobAttachedTo;

            // Find the 'current' datapoint
            BenchmarkDataPoint dataPoint = ((BenchmarkDataPoint[])GetBenchmarkDataPoints(job,
                                                                                         benchmarkedObject.
                                                                                             BenchmarkedObjectUID).
                                                                       ToArray(typeof (BenchmarkDataPoint))).
                FirstOrDefault(p => p.DataPointType == (int)BenchmarkDataPointType.Current);

            // The existing point's info is refilled in place, so the key and type stored in it
            // stay as they were.
            BenchmarkDataPointInfo info = null;
            if (dataPoint == null)
            {
                info = CreateCurrentBenchmarkDataPointInfo(benchmarkedObject);
                dataPoint = CreateBenchmarkDataPoint(job, info);
            }
            else
            {
                info = dataPoint.GetBenchmarkDataPointInfo();
                UpdateCurrentBenchmarkDataPointInfo(benchmarkedObject, info);
                dataPoint.Update(info);
            }

            return dataPoint;
        }

        /// <summary>
        /// Builds a new Current info for the object: type Current, a key derived from the info and
        /// the object UID text, then figures and job columns.
        /// </summary>
        private BenchmarkDataPointInfo CreateCurrentBenchmarkDataPointInfo(IBenchmarkedObject benchmarkedObject)
        {
            BenchmarkDataPointInfo current = new BenchmarkDataPointInfo();
            current.BenchmarkedObjectUID = benchmarkedObject.BenchmarkedObjectUID;
            current.DataPointType = BenchmarkDataPointType.Current;
            // The key depends on the type and UID set just above, so those assignments must come
            // first.
            current.DataPointKey = BenchmarkDataPointInfo.CreateDataPointKey(current,
                                                                             benchmarkedObject.
                                                                                 BenchmarkedObjectUID.ToString());

            // Fills the dates, figures and job columns the same way as a refresh.
            UpdateCurrentBenchmarkDataPointInfo(benchmarkedObject, current);

            return current;
        }

        /// <summary>
        /// Copies figures from the benchmarked object and job identity values into the info,
        /// replacing any job column values already present.
        /// </summary>
        private void UpdateCurrentBenchmarkDataPointInfo(IBenchmarkedObject benchmarkedObject,
                                                         BenchmarkDataPointInfo current)
        {
            Job job = ((BusinessObject)benchmarkedObject).JobAttachedTo;
            // Uses the job's forecast start, or the last saved time when forecast start holds the
            // empty date value.
            current.DateAverage = (job.ForecastStart == DataAccessManager.EmptyDateTime)
                                      ? job.LastSaved
                                      : job.ForecastStart;

            current.ManHours = benchmarkedObject.ManHours;
            current.PrimaryQuantity = benchmarkedObject.PrimaryQuantity;
            current.SecondaryQuantity = benchmarkedObject.SecondaryQuantity;
            current.TotalCost = benchmarkedObject.TotalCost;

            // Set the Filter column values                
            current.JobColumnValues.Clear();
            // Code and Description are always the first two job column values.
            current.JobColumnValues.Add("Code", job.Code);
            current.JobColumnValues.Add("Description", job.Description);

            // Only the fields named by the As Estimated filter conditions are added beyond Code
            // and Description.
            Filter dataSourceFilter = benchmarkedObject.BenchmarkJobFilterAsEstimated;
            if (dataSourceFilter != null)
            {
                foreach (Condition condition in dataSourceFilter.Conditions)
                {
                    string columnName = condition.FieldName;

                    // A field already present, such as Code, or one used by several conditions, is
                    // added once; the first value stays.
                    if (current.JobColumnValues.ContainsKey(columnName))
                    {
                        continue;
                    }

                    // Columns without a factory in the job column info are taken as display
                    // values; the others as column value text.
                    object value = (JobFactory.GetFactory().GetColumnInfo(columnName).Factory == null)
                                       ? job.GetDisplayColumnValue(columnName)
                                       : job.GetColumnValueText(columnName);

                    current.JobColumnValues.Add(columnName, value);
                }
            }
        }

        /// <summary>
        /// Recomputes the Average point from the object's other points and creates, updates or
        /// deletes it to match. Does nothing for a null object.
        /// </summary>
        internal void UpdateAverageBenchmarkDataPoint(IBenchmarkedObject benchmarkedObject)
        {
            if (benchmarkedObject == null)
            {
                return;
            }

            BenchmarkDataPoint averageDataPoint = null;
            Job job = ((BusinessObject)benchmarkedObject).JobAttachedTo;
            List<BenchmarkDataPointInfo> infoList = new List<BenchmarkDataPointInfo>();
            // Every point except Current is collected, the existing Average included; the type
            // filter in CreateAverageBenchmarkDataPointInfo keeps the Average out of the figures.
            foreach (BenchmarkDataPoint dataPoint in
                GetBenchmarkDataPoints(job, benchmarkedObject.BenchmarkedObjectUID))
            {
                BenchmarkDataPointType dataPointType = (BenchmarkDataPointType)dataPoint.DataPointType;
                if (dataPointType == BenchmarkDataPointType.Average)
                {
                    averageDataPoint = dataPoint;
                }
                else if (dataPointType == BenchmarkDataPointType.Current)
                {
                    continue;
                }

                // Both historic types are collected here; assignment is checked later.
                infoList.Add(dataPoint.GetBenchmarkDataPointInfo());
            }

            // Null means too few qualifying points, and then any existing Average is deleted.
            BenchmarkDataPointInfo average = CreateAverageBenchmarkDataPointInfo(benchmarkedObject, infoList.ToArray());
            if (average != null)
            {
                if (averageDataPoint == null)
                {
                    averageDataPoint = CreateBenchmarkDataPoint(job, average);
                }
                else
                {
                    averageDataPoint.Update(average);
                }
            }
            else
            {
                if (averageDataPoint != null)
                {
                    averageDataPoint.Delete(this, true);
                }
            }
        }

        /// <summary>
        /// Builds the Average info from the As Built and As Estimated points that are assigned, or
        /// all of them when the object includes all points, and stores the matching Benchmark
        /// statistics. Returns null below the job minimum.
        /// </summary>
        private BenchmarkDataPointInfo CreateAverageBenchmarkDataPointInfo(IBenchmarkedObject benchmarkedObject,
                                                                           BenchmarkDataPointInfo[] historicDataPoints)
        {
            Job job = ((BusinessObject)benchmarkedObject).JobAttachedTo;

            // The type test keeps only the two historic types; a point passes the assignment test
            // when the object includes all points or its key is assigned.
            BenchmarkDataPointInfo[] dataPoints = historicDataPoints.Where(
                x =>
                    ((int)x.DataPointType == (int)BenchmarkDataPointType.AsBuilt ||
                     x.DataPointType == BenchmarkDataPointType.AsEstimated) &&
                    (benchmarkedObject.IsBenchmarkIncludeAllDataPoints ||
                     GetDataPointAssignmentFactory()
                         .IsDataPointAssigned(job, benchmarkedObject.BenchmarkedObjectUID, x.DataPointKey)))
                .ToArray();

            // If no datapoints or what's the point
            if (dataPoints.Length < job.BenchmarkDataPointsMinimum)
            {
                // For example with a minimum of 3 and two qualifying points no average is made.
                // With a minimum of 0 and no points an empty info is returned and no Benchmark is
                // updated.
                return null;
            }

            // Exceptions below are logged and the info filled so far is still returned.
            BenchmarkDataPointInfo average = new BenchmarkDataPointInfo();
            try
            {
                if (dataPoints.Length > 0)
                {
                    Dictionary<string, double> metricsTag = new Dictionary<string, double>();
                    average.Tag = metricsTag;

                    // Set all the common DataPointInfo values
                    average.BenchmarkedObjectUID = benchmarkedObject.BenchmarkedObjectUID;
                    // The Average key is the text of the empty Guid, so every object's Average
                    // shares one fixed key.
                    average.DataPointKey = Guid.Empty.ToString();
                    average.DataPointType = BenchmarkDataPointType.Average;
                    // For two points the date average is (T1 + T2) / 2 in ticks, truncated to a
                    // whole tick when converted back.
                    average.JobColumnValues.Add("Code", "[Average]");

                    // The average for dates is based on the Ticks of a DateTime, summed as decimal so it cannot overflow.
                    average.DateAverage = new DateTime((long)dataPoints.Average(x => (decimal)x.DateAverage.Ticks));

                    // Are we doing the averages in a weighted way? (by qty)
                    if (job.IsBenchmarkAverageWeighted)
                    {
                        // GetWeightedAverage averages only values with magnitude above 1e-08, so a
                        // zero figure on one point does not pull the average down.
                        average.ManHours = GetWeightedAverage(dataPoints, x => x.ManHours);
                        average.PrimaryQuantity = GetWeightedAverage(dataPoints, x => x.PrimaryQuantity);
                        average.SecondaryQuantity = GetWeightedAverage(dataPoints, x => x.SecondaryQuantity);
                        average.TotalCost = GetWeightedAverage(dataPoints, x => x.TotalCost);

                        // Unit cost is total cost over quantity, each sum skipping points whose
                        // other figure is zero. For points (cost 100, qty 10), (cost 50, qty 0)
                        // and (cost 0, qty 5), the sums are 100 and 10, so unit cost is 10.
                        double totalCost = dataPoints.Sum(
                            x => (Math.Abs(x.PrimaryQuantity) < 1e-08) ? 0 : x.TotalCost);

                        double quantity = dataPoints.Sum(
                            x => (Math.Abs(x.TotalCost) < 1e-08) ? 0 : x.PrimaryQuantity);

                        // The result goes through GetGoodValue; the secondary unit cost below is
                        // built the same way from the secondary quantity.
                        average.UnitCost = GetGoodValue(totalCost / quantity);

                        double secondaryTotalCost = dataPoints.Sum(
                            x => (Math.Abs(x.SecondaryQuantity) < 1e-08) ? 0 : x.TotalCost);

                        double secondaryQuantity = dataPoints.Sum(
                            x => (Math.Abs(x.TotalCost) < 1e-08) ? 0 : x.SecondaryQuantity);

                        average.SecondaryUnitCost = GetGoodValue(secondaryTotalCost / secondaryQuantity);

                        //first we get the sums
                        double totalManHours = GetWeightedAverage(
                            dataPoints, x => (Math.Abs(x.PrimaryQuantity) < 1e-08) ? 0 : x.ManHours);

                        // Both inputs are averages of values with magnitude above 1e-08, each
                        // taken over points whose paired figure is nonzero; the per-unit rates are
                        // ratios of those averages.
                        double totalPrimaryQuantity = GetWeightedAverage(
                            dataPoints, x => (Math.Abs(x.ManHours) < 1e-08) ? 0 : x.PrimaryQuantity);

                        // then we aply the devide
                        metricsTag["ManHoursPerUnit"] = GetGoodValue(totalManHours / totalPrimaryQuantity);
                        // The two rates in each pair are reciprocals of one another unless
                        // GetGoodValue alters either quotient.
                        metricsTag["UnitsPerManHour"] = GetGoodValue(totalPrimaryQuantity / totalManHours);

                        //same with secondaries
                        totalManHours = GetWeightedAverage(
                            dataPoints, x => (Math.Abs(x.SecondaryQuantity) < 1e-08) ? 0 : x.ManHours);

                        // The variable is reused here to hold the secondary quantity average.
                        totalPrimaryQuantity = GetWeightedAverage(
                            dataPoints, x => (Math.Abs(x.ManHours) < 1e-08) ? 0 : x.SecondaryQuantity);

                        metricsTag["ManHoursPerSecondaryUnit"] = GetGoodValue(totalManHours / totalPrimaryQuantity);
                        metricsTag["SecondaryUnitsPerManHour"] = GetGoodValue(totalPrimaryQuantity / totalManHours);
                    }
                        // No, so do the averages in a traditional way
                    else
                    {
                        // Without weighting, each figure is the mean of the values whose magnitude
                        // exceeds 1e-08, and each rate is the mean of the per-point ratios.
                        average.ManHours = GetAverage(dataPoints, x => x.ManHours);
                        average.PrimaryQuantity = GetAverage(dataPoints, x => x.PrimaryQuantity);
                        average.SecondaryQuantity = GetAverage(dataPoints, x => x.SecondaryQuantity);
                        average.TotalCost = GetAverage(dataPoints, x => x.TotalCost);
                        // Each ratio passes through GetGoodValue before averaging; ratios of 2, 4
                        // and 0 average to 3, because the zero is skipped.
                        average.UnitCost = GetAverage(dataPoints, x => GetGoodValue(x.TotalCost / x.PrimaryQuantity));
                        average.SecondaryUnitCost =
                            GetAverage(dataPoints, x => GetGoodValue(x.TotalCost / x.SecondaryQuantity));


                        // These four rates are kept in the Tag dictionary; UpdateBenchmark reads
                        // two of them back when the job weights its averages.
                        metricsTag["ManHoursPerUnit"] = GetAverage(dataPoints,
                            x => GetGoodValue(x.ManHours / x.PrimaryQuantity));
                        metricsTag["UnitsPerManHour"] = GetAverage(dataPoints,
                            x => GetGoodValue(x.PrimaryQuantity / x.ManHours));
                        metricsTag["ManHoursPerSecondaryUnit"] = GetAverage(dataPoints,
                            x => GetGoodValue(x.ManHours / x.SecondaryQuantity));
                        metricsTag["SecondaryUnitsPerManHour"] = GetAverage(dataPoints,
                            x => GetGoodValue(x.SecondaryQuantity / x.ManHours));
                    }
                }

                // Statistics for the Benchmark record are derived from the same filtered points.
                UpdateBenchmark(benchmarkedObject, average, dataPoints);
            }
            catch (Exception ex)
            {
                // A failure is logged only; the caller still receives this info.
                LogManager.Log(ex);
            }

            return average;
        }

        /// <summary>
        /// Builds the benchmark statistics for the object from the given points and stores them on
        /// its Benchmark, creating it when absent. Below the job minimum only the UID is set, and
        /// the secondary spreads are zero.
        /// </summary>
        private void UpdateBenchmark(IBenchmarkedObject benchmarkedObject, BenchmarkDataPointInfo average,
                                     BenchmarkDataPointInfo[] set)
        {
            Job job = ((BusinessObject)benchmarkedObject).JobAttachedTo;
            BenchmarkInfo benchmarkInfo = new BenchmarkInfo();
            benchmarkInfo.BenchmarkedObjectUID = benchmarkedObject.BenchmarkedObjectUID;

            // The count of points after the type and assignment filter.
            int numberOfDataPoints = set.Length;

            // If over the minimum
            if (numberOfDataPoints >= job.BenchmarkDataPointsMinimum)
            {
                // Each call fills low, high, mean and standard deviation of one per-point ratio
                // directly into the info's fields.
                CalcBenchmark(set, x => x.ManHours / x.PrimaryQuantity, out benchmarkInfo.ManHoursPerUnitLow,
                              out benchmarkInfo.ManHoursPerUnitHigh, out benchmarkInfo.ManHoursPerUnitAverage,
                              out benchmarkInfo.ManHoursPerUnitStdDev);

                CalcBenchmark(set, x => x.PrimaryQuantity / x.ManHours, out benchmarkInfo.UnitsPerManHourLow,
                              out benchmarkInfo.UnitsPerManHourHigh, out benchmarkInfo.UnitsPerManHourAverage,
                              out benchmarkInfo.UnitsPerManHourStdDev);

                CalcBenchmark(set, x => x.TotalCost / x.PrimaryQuantity, out benchmarkInfo.UnitCostLow,
                              out benchmarkInfo.UnitCostHigh, out benchmarkInfo.UnitCostAverage,
                              out benchmarkInfo.UnitCostStdDev);

                // With no average, the three means are reset to 0; with a weighted job they are
                // replaced by the aggregate rates from the Tag; otherwise the means of the
                // per-point ratios stay.
                if (average == null)
                {
                    benchmarkInfo.ManHoursPerUnitAverage = benchmarkInfo.UnitsPerManHourAverage =
                                                               benchmarkInfo.UnitCostAverage = 0;
                }
                else if (job.IsBenchmarkAverageWeighted)
                {
                    // The Tag was filled in CreateAverageBenchmarkDataPointInfo only when it had
                    // points, so these keys exist whenever the minimum is met with at least one
                    // point.
                    Dictionary<string, double> metricsTag = (Dictionary<string, double>)average.Tag;
                    benchmarkInfo.ManHoursPerUnitAverage = metricsTag["ManHoursPerUnit"];
                    benchmarkInfo.UnitsPerManHourAverage = metricsTag["UnitsPerManHour"];
                    benchmarkInfo.UnitCostAverage = average.UnitCost;
                }

                // The count is only recorded when the minimum is met.
                benchmarkInfo.NumberOfDataPoints = numberOfDataPoints;
            }

            // Update is skipped when the stored benchmark already equals the new info.
            Benchmark benchmark = GetBenchmarkFactory().GetBenchmark(job, benchmarkedObject);
            if (benchmark == null)
            {
                benchmark = GetBenchmarkFactory().CreateBenchmark(job, benchmarkInfo);
            }
            else if (!benchmark.IsEqual(benchmarkInfo))
            {
                benchmark.Update(benchmarkInfo);
            }

            // The three secondary standard deviations are set directly on the benchmark's fields
            // rather than through BenchmarkInfo.
            if (numberOfDataPoints < job.BenchmarkDataPointsMinimum)
            {
                benchmark.mManHoursPerSecondaryUnitStdDev = 0;
                benchmark.mSecondaryUnitsPerManHourStdDev = 0;
                benchmark.mSecondaryUnitCostStdDev = 0;
            }
            else
            {
                // Only the standard deviation is kept from these calls; low, high and mean go into
                // a discarded variable.
                double unused;
                CalcBenchmark(set, x => x.ManHours / x.SecondaryQuantity, out unused, out unused, out unused,
                              out benchmark.mManHoursPerSecondaryUnitStdDev);

                CalcBenchmark(set, x => x.SecondaryQuantity / x.ManHours, out unused, out unused, out unused,
                              out benchmark.mSecondaryUnitsPerManHourStdDev);

                CalcBenchmark(set, x => x.TotalCost / x.SecondaryQuantity, out unused, out unused, out unused,
                              out benchmark.mSecondaryUnitCostStdDev);
            }
        }

        /// <summary>
        /// Gives low, high, mean and population standard deviation of one per-point value, using
        /// only points whose GetGoodValue of that value has magnitude above 1e-08. All four stay 0
        /// when no point qualifies.
        /// </summary>
        private void CalcBenchmark(BenchmarkDataPointInfo[] set, Func<BenchmarkDataPointInfo, double> getValue,
                                   out double low, out double high, out double avg, out double stddev)
        {
            low = high = avg = stddev = 0;

            // The test uses GetGoodValue, while the kept values below are the raw results of
            // getValue.
            Func<BenchmarkDataPointInfo, bool> isGoodValue =
                x => Math.Abs(GetGoodValue(getValue(x))) > 1e-08;

            //first we need to test all values
            BenchmarkDataPointInfo[] set2 = set.Where(isGoodValue).ToArray();

            // With no usable value, all four outputs keep the 0 set at the start.
            if (set2.Length == 0)
            {
                return; // unmeaningful - equals with all 0
            }

            // Values 3, 1 and 2 give low 1, high 3, mean 2 and a standard deviation of about
            // 0.816.
            double[] values = set2.Select(dataPointInfo => getValue(dataPointInfo)).ToArray();

            // Sorting puts the smallest value first and the largest last for low and high.
            Array.Sort(values);

            low = values[0];
            high = values[values.Length - 1];
            avg = values.Average();
            stddev = StandardDeviation(values);
        }

        /// <summary>
        /// Population standard deviation: the mean squared distance from the mean, divided by the
        /// count rather than the count minus one.
        /// </summary>
        private static double StandardDeviation(IEnumerable<double> values)
        {
            double avg = values.Average();
            // The values are enumerated twice, once for the mean and once here.
            return Math.Sqrt(values.Average(v => Math.Pow(v - avg, 2)));
        }

        /// <summary>
        /// Mean of the values with magnitude above 1e-08, or 0 when none qualify; values 0, 4 and 6
        /// give 5. No weights are applied.
        /// </summary>
        private double GetWeightedAverage(BenchmarkDataPointInfo[] historicDataPoints,
                                          Func<BenchmarkDataPointInfo, double> getValue)
        {
            Func<BenchmarkDataPointInfo, bool> isGoodValue =
                x => Math.Abs(getValue(x)) > 1e-08;

            // First we filter
            BenchmarkDataPointInfo[] filteredPoints = historicDataPoints.Where(isGoodValue).ToArray();

            if (filteredPoints.Length != 0)
            {
                // Only the filtered points are averaged, so the zero values do not add to the
                // count.
                return filteredPoints.Average(getValue);
            }

            return 0d;
        }

        /// <summary>
        /// Same result as GetWeightedAverage: the mean of the values with magnitude above 1e-08, or
        /// 0 when none qualify, summed in a loop.
        /// </summary>
        private double GetAverage(BenchmarkDataPointInfo[] historicDataPoints,
                                  Func<BenchmarkDataPointInfo, double> getValue)
        {
            Func<BenchmarkDataPointInfo, bool> isGoodValue =
                x => Math.Abs(getValue(x)) > 1e-08;

            // First we filter
            BenchmarkDataPointInfo[] filteredPoints = historicDataPoints.Where(isGoodValue).ToArray();

            if (filteredPoints.Length == 0)
            {
                return 0;
            }

            //The average
            double value = 0;
            // getValue is called again for each kept point, so it runs twice per point in all.
            foreach (var item in filteredPoints)
            {
                value += getValue(item);
            }            
            return value / filteredPoints.Length;
        }

        /// <summary>
        /// Create command that carries the job and info into the base create path used by
        /// CreateBenchmarkDataPoint.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            /// <summary>
            /// Held until the base create path calls NewBusinessObject.
            /// </summary>
            private readonly Job mJob;
            private readonly BenchmarkDataPointInfo mInfo;

            public CreateCommand(Job job, BenchmarkDataPointInfo info)
            {
                mJob = job;
                mInfo = info;
            }

            /// <summary>
            /// The factory passed in must be a BenchmarkDataPointFactory, since it is cast before
            /// the point is built.
            /// </summary>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new BenchmarkDataPoint(mJob, mInfo, (BenchmarkDataPointFactory)factory);
            }
        }
    }
}
