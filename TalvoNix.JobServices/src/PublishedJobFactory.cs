/*
 * Maintains a single shared factory for published job records, which live inside one library job
 * loaded by a fixed code. New records go through a create/get command pair. Merging copies a few
 * fields onto matching destination records and clears their cost items and currencies before the
 * base merge runs, while insert decisions are handed to the factory registered as
 * "PublishedJobActualResourceAssignments". Serializable info classes carry job, currency and cost
 * item data into PublishJobs, which, inside batch operations on three factories, updates or
 * creates each job and then replaces its cost items and currencies, linking items to currencies by
 * name. PublishedJobStatus collects conflict flags and a sorted list of resource codes with no
 * duplicates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices {
    /// <summary>
    /// Its constructor is private, so every caller shares the one instance that GetFactory returns.
    /// </summary>
    public class PublishedJobFactory : BusinessObjectFactory, ILockedFactory, ICloudObsoleteFactory {

        /// <summary>
        /// Code of the library job that holds all published jobs; PublishJobs and
        /// DeletePublishedJobs both load this job and work inside it.
        /// </summary>
        private const string LibraryJobCode = "HDLibrary";

        /// <summary>
        /// Created eagerly when the type loads, but only made usable once Initialize passes it a
        /// prototype and a name.
        /// </summary>
        private static readonly PublishedJobFactory mInstance = new PublishedJobFactory();

        public static void Initialize() {
            // Hands the base Init a prototype PublishedJob and the name "PublishedJobs"; this must
            // run before the factory reads or creates records.
            mInstance.Init(new PublishedJob(), "PublishedJobs");
        }

        private PublishedJobFactory() {
        }

        public static PublishedJobFactory GetFactory() {
            return mInstance;
        }

        /// <summary>
        /// Rebuilds a PublishedJob from stored column values, tied to this factory.
        /// </summary>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues) {
            return new PublishedJob(job, columnValues, this);
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job) {
            // A default record gets an empty code and goes through the normal create path, so the
            // existing-record check still applies to it.
            return CreatePublishedJob(job, "");
        }

        /// <summary>
        /// Adds nothing to the base get command; CreatePublishedJob passes it alongside the create
        /// command.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand {
            public GetCommand()
                : base() {
            }
        }

        /// <summary>
        /// Keeps the target job and code so the base factory can ask for the new object later and
        /// report a duplicate using the same code.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand {
            private Job mJob;
            private string mCode;

            public CreateCommand(Job job, string code)
                : base() {
                this.mJob = job;
                this.mCode = code;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) {
                return new PublishedJob(mJob, mCode, (PublishedJobFactory)factory);
            }

            public override string AlreadyExistsExceptionMessage(BusinessObject businessObject) {
                // The message names the code that was requested, not one read from the existing
                // object.
                return String.Format(UIContent.PublishedJobFactoryErrorAlreadyExists, mCode);
            }
        }

        public PublishedJob CreatePublishedJob(Job job, string code) {
            // Both commands go to the base CreateBusinessObject, and its result is cast back to
            // PublishedJob.
            return (PublishedJob)(CreateBusinessObject(job, new CreateCommand(job, code), new GetCommand()));
        }

        /// <summary>
        /// Stays null until SetRegisterDialogType is called, so GetRegisterDialogType returns null
        /// by default.
        /// </summary>
        private Type mRegisterDialogType = null;
        public override Type GetRegisterDialogType() {
            return mRegisterDialogType;
        }

        public void SetRegisterDialogType(Type type) {
            mRegisterDialogType = type;
        }

        protected override BusinessObjectFactoryActionConsumer CreateActionConsumer() {
            return new PublishedJobFactoryActionConsumer(this);
        }

        /// <summary>
        /// Excel linking is always off for published jobs.
        /// </summary>
        public override bool IsExcelLinkingAllowed { get { return false; } }

        /// <summary>
        /// Looked up by name from BusinessObjectManager on each call, so it reflects whatever
        /// factory is registered under that name at the time.
        /// </summary>
        internal static BusinessObjectFactory GetPublishedJobActualResourceAssignmentFactory() {
            return BusinessObjectManager.Instance.GetFactory("PublishedJobActualResourceAssignments");
        }

        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest) {
            // Whether an insert is allowed depends entirely on the resource assignment factory,
            // not on this one.
            return GetPublishedJobActualResourceAssignmentFactory().GetAllowedInsertAction(job, source, dest);
        }

        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses) {
            // The insert is forwarded to the assignment factory with false in place of the
            // userResponses table, so the objects are inserted there rather than as published
            // jobs.
            return GetPublishedJobActualResourceAssignmentFactory().InsertBusinessObjects(job, parentObjects, objects, action, false);
        }

        /// <summary>
        /// For each source published job that has a like instance in the destination, copies five
        /// fields and clears that destination record's cost items and currencies. The base merge
        /// then runs. Source records without a match are left to the base merge.
        /// </summary>
        public override void Merge(Job sourceJob, Job destinationJob) {
            PublishedCostItemFactory publishedCostItemFactory = PublishedCostItemFactory.GetFactory();
            PublishedCurrencyFactory publishedCurrencyFactory = PublishedCurrencyFactory.GetFactory();

            foreach (PublishedJob sourcePublishedJob in GetBusinessObjects(sourceJob)) {
                // A null result means the destination has no matching record, and that source
                // record is skipped here.
                PublishedJob destPublishedJob = (PublishedJob)sourcePublishedJob.GetLikeInstance(destinationJob, null);
                if (destPublishedJob != null) {
                    destPublishedJob.Description = sourcePublishedJob.Description;
                    destPublishedJob.IsTrackingByAccounts = sourcePublishedJob.IsTrackingByAccounts;
                    destPublishedJob.IsUsingPhaseCodes = sourcePublishedJob.IsUsingPhaseCodes;
                    // JobUID and LastPublishedDate are copied as well, so the destination keeps
                    // the source's publish time rather than getting a new one.
                    destPublishedJob.JobUID = sourcePublishedJob.JobUID;
                    destPublishedJob.LastPublishedDate = sourcePublishedJob.LastPublishedDate;

                    // Deletes run over a copy of the list, so removing items cannot disturb the
                    // enumeration. Items are matched on PublishedJobCode equal to the destination
                    // record's Code.
                    foreach (PublishedCostItem costItem in new ArrayList(publishedCostItemFactory.GetBusinessObjects(destinationJob, "PublishedJobCode", destPublishedJob.Code))) {
                        costItem.Delete();
                    }
                    foreach (PublishedCurrency publishedCurrency in new ArrayList(publishedCurrencyFactory.GetBusinessObjects(destinationJob, "PublishedJobCode", destPublishedJob.Code))) {
                        publishedCurrency.Delete();
                    }
                }
            }

            // Runs after the clean-up above, so the base merge starts from destination records
            // whose cost items and currencies are already removed.
            base.Merge(sourceJob, destinationJob);
        }

        #region PublishingFromLayoutUI

        /// <summary>
        /// Serialized by name. The deserialization constructor must read exactly the keys
        /// GetObjectData writes, so renaming a key breaks data written earlier.
        /// </summary>
        [Serializable]
        public class PublishedJobInfo : ISerializable {
            public Guid UID;
            public string Code;
            public string Description;
            public bool IsTrackingByAccount;
            public bool IsUsingPhaseCodes;
            public bool RefreshExistingTimesheets;

            /// <summary>
            /// Holds PublishedCostItemInfo objects. PublishJobs enumerates this list and
            /// PublishedCurrencyInfos without a null check, so both must be set before publishing.
            /// </summary>
            public ArrayList PublishedCostItemInfos;
            public ArrayList PublishedCurrencyInfos;

            public PublishedJobInfo() : base() { }

            /// <summary>
            /// Deserialization ctor.
            /// </summary>
            protected PublishedJobInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
                UID = (Guid)info.GetValue("UID", typeof(Guid));
                Code = info.GetString("Code");
                Description = info.GetString("Description");
                IsTrackingByAccount = info.GetBoolean("IsTrackingByAccount");
                IsUsingPhaseCodes = info.GetBoolean("IsUsingPhaseCodes");
                RefreshExistingTimesheets = info.GetBoolean("RefreshExistingTimesheets");

                // Both lists come back as ArrayList, and each element is restored through its own
                // serialization.
                PublishedCostItemInfos = (ArrayList)info.GetValue("PublishedCostItemInfos", typeof(ArrayList));
                PublishedCurrencyInfos = (ArrayList)info.GetValue("PublishedCurrencyInfos", typeof(ArrayList));
            }

            public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
                info.AddValue("UID", UID, typeof(Guid));
                info.AddValue("Code", Code);
                info.AddValue("Description", Description);
                info.AddValue("IsTrackingByAccount", IsTrackingByAccount);
                info.AddValue("IsUsingPhaseCodes", IsUsingPhaseCodes);
                info.AddValue("RefreshExistingTimesheets", RefreshExistingTimesheets);

                info.AddValue("PublishedCostItemInfos", PublishedCostItemInfos, typeof(ArrayList));
                info.AddValue("PublishedCurrencyInfos", PublishedCurrencyInfos, typeof(ArrayList));
            }
        }

        /// <summary>
        /// Name is the key that cost items use in their Currency field to find their published
        /// currency in PublishJobs.
        /// </summary>
        [Serializable]
        public class PublishedCurrencyInfo : ISerializable {
            public string Name;
            /// <summary>
            /// Copied straight onto the created PublishedCurrency, and so are the separators and
            /// patterns below.
            /// </summary>
            public double ConversionRate;
            public string Code;
            public string DecimalSeparator;
            public string DigitGroupingSeparator;
            public int PositiveValuePattern;
            public int NegativeValuePattern;
            public int DigitGroupSize;

            public PublishedCurrencyInfo() : base() { }

            /// <summary>
            /// Deserialization ctor.
            /// </summary>
            protected PublishedCurrencyInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
                Name = info.GetString("Name");
                ConversionRate = info.GetDouble("ConversionRate");
                Code = info.GetString("Code");
                DecimalSeparator = info.GetString("DecimalSeparator");
                DigitGroupingSeparator = info.GetString("DigitGroupingSeparator");
                PositiveValuePattern = info.GetInt32("PositiveValuePattern");
                NegativeValuePattern = info.GetInt32("NegativeValuePattern");
                DigitGroupSize = info.GetInt32("DigitGroupSize");
            }

            public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
                info.AddValue("Name", Name);
                info.AddValue("ConversionRate", ConversionRate);
                info.AddValue("Code", Code);
                info.AddValue("DecimalSeparator", DecimalSeparator);
                info.AddValue("DigitGroupingSeparator", DigitGroupingSeparator);
                info.AddValue("PositiveValuePattern", PositiveValuePattern);
                info.AddValue("NegativeValuePattern", NegativeValuePattern);
                info.AddValue("DigitGroupSize", DigitGroupSize);
            }
        }

        /// <summary>
        /// Unlike the other info classes, writes all of its fields as one byte array under the key
        /// "X" instead of one named value per field.
        /// </summary>
        [Serializable]
        public class PublishedCostItemInfo : ISerializable {
            // Item data
            public Guid ItemUID;
            public string PhaseCode;
            public string WbsCode;
            public string Description;
            public string PlannedUM;
            public double PlannedQuantity;
            public string PayItemNumber;
            public DateTime StartDate;
            public DateTime EarlyStartDate;
            public DateTime LateStartDate;
            public DateTime ActualStartDate;
            public string AccountCode;
            public bool IsCostItem;
            // Tags
            public string Tag1;
            public string Tag2;
            public string Tag3;
            public string Tag4;
            public string Tag5;
            public string Tag6;
            public string Tag7;
            public string Tag8;
            public string Tag9;
            public string Tag10;
            public string Tag11;
            public string Tag12;
            public string Tag13;
            public string Tag14;
            public string Tag15;
            // Sort
            public string HiddenSort;
            public string HiddenSort2;
            // Time and expense stuff
            public bool IsTimeAndExpensesItem;
            // Plan data
            public double PlannedLaborEquipmentTotalCost;
            // Current Budget Info
            public double CurrentBudgetUnitCost;
            public double CurrentBudgetTotalCost;
            public double CurrentBudgetManHours;
            public double CurrentBudgetQuantity;

            public string Currency;

            // constructors =======================
            public PublishedCostItemInfo() : base() { }

            /// <summary>
            /// Deserialization ctor.
            /// </summary>
            protected PublishedCostItemInfo(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
                // Reads fields in exactly the order GetObjectData writes them. Adding, removing or
                // reordering a field must be done the same way in both methods, or later fields
                // are read from the wrong bytes or the reader runs past the end of the stream.
                using (MemoryStream stream = new MemoryStream((byte[])info.GetValue("X", typeof(byte[])))) {
                    using (BinaryReader reader = new BinaryReader(stream)) {
                        // Reads the 16 bytes written by Guid.ToByteArray.
                        this.ItemUID = new Guid(reader.ReadBytes(16));
                        this.PhaseCode = ReadString(reader);
                        this.WbsCode = ReadString(reader);
                        this.Description = ReadString(reader);
                        this.PlannedUM = ReadString(reader);
                        this.PlannedQuantity = reader.ReadDouble();
                        this.PayItemNumber = ReadString(reader);
                        // Only ticks are stored, so the DateTimeKind is lost and each date comes
                        // back with Unspecified kind.
                        this.StartDate = new DateTime(reader.ReadInt64());
                        this.EarlyStartDate = new DateTime(reader.ReadInt64());
                        this.LateStartDate = new DateTime(reader.ReadInt64());
                        this.ActualStartDate = new DateTime(reader.ReadInt64());
                        this.AccountCode = ReadString(reader);
                        this.IsCostItem = reader.ReadBoolean();
                        this.Tag1 = ReadString(reader);
                        this.Tag2 = ReadString(reader);
                        this.Tag3 = ReadString(reader);
                        this.Tag4 = ReadString(reader);
                        this.Tag5 = ReadString(reader);
                        this.Tag6 = ReadString(reader);
                        this.Tag7 = ReadString(reader);
                        this.Tag8 = ReadString(reader);
                        this.Tag9 = ReadString(reader);
                        this.Tag10 = ReadString(reader);
                        this.Tag11 = ReadString(reader);
                        this.Tag12 = ReadString(reader);
                        this.Tag13 = ReadString(reader);
                        this.Tag14 = ReadString(reader);
                        this.Tag15 = ReadString(reader);
                        this.HiddenSort = ReadString(reader);
                        this.HiddenSort2 = ReadString(reader);
                        this.IsTimeAndExpensesItem = reader.ReadBoolean();
                        this.PlannedLaborEquipmentTotalCost = reader.ReadDouble();
                        this.CurrentBudgetUnitCost = reader.ReadDouble();
                        this.CurrentBudgetTotalCost = reader.ReadDouble();
                        this.CurrentBudgetManHours = reader.ReadDouble();
                        this.CurrentBudgetQuantity = reader.ReadDouble();
                        this.Currency = ReadString(reader);
                        reader.Close();
                    }
                }
            }

            /// <summary>
            /// BinaryWriter prefixes each string with its length, which is how ReadString knows
            /// where each string ends.
            /// </summary>
            public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
                using (MemoryStream stream = new MemoryStream()) {
                    using (BinaryWriter writer = new BinaryWriter(stream)) {
                        writer.Write(this.ItemUID.ToByteArray());
                        WriteString(writer, this.PhaseCode);
                        WriteString(writer, this.WbsCode);
                        WriteString(writer, this.Description);
                        WriteString(writer, this.PlannedUM);
                        writer.Write(this.PlannedQuantity);
                        WriteString(writer, this.PayItemNumber);
                        writer.Write(this.StartDate.Ticks);
                        writer.Write(this.EarlyStartDate.Ticks);
                        writer.Write(this.LateStartDate.Ticks);
                        writer.Write(this.ActualStartDate.Ticks);
                        WriteString(writer, this.AccountCode);
                        writer.Write(this.IsCostItem);
                        WriteString(writer, this.Tag1);
                        WriteString(writer, this.Tag2);
                        WriteString(writer, this.Tag3);
                        WriteString(writer, this.Tag4);
                        WriteString(writer, this.Tag5);
                        WriteString(writer, this.Tag6);
                        WriteString(writer, this.Tag7);
                        WriteString(writer, this.Tag8);
                        WriteString(writer, this.Tag9);
                        WriteString(writer, this.Tag10);
                        WriteString(writer, this.Tag11);
                        WriteString(writer, this.Tag12);
                        WriteString(writer, this.Tag13);
                        WriteString(writer, this.Tag14);
                        WriteString(writer, this.Tag15);
                        WriteString(writer, this.HiddenSort);
                        WriteString(writer, this.HiddenSort2);
                        writer.Write(this.IsTimeAndExpensesItem);
                        writer.Write(this.PlannedLaborEquipmentTotalCost);
                        writer.Write(this.CurrentBudgetUnitCost);
                        writer.Write(this.CurrentBudgetTotalCost);
                        writer.Write(this.CurrentBudgetManHours);
                        writer.Write(this.CurrentBudgetQuantity);
                        WriteString(writer, this.Currency);

                        // The whole buffer becomes the single value "X", which the deserialization
                        // constructor reads back.
                        info.AddValue("X", stream.ToArray(), typeof(byte[]));
                        writer.Close();
                    }
                }
            }

            /// <summary>
            /// A null string is stored as empty. Together with ReadString, both null and "" come
            /// back as null.
            /// </summary>
            private void WriteString(BinaryWriter writer, string value) {
                writer.Write(value == null ? string.Empty : value);
            }

            /// <summary>
            /// Turns an empty string back into null, so a Tag1 of "" round-trips as null.
            /// </summary>
            private string ReadString(BinaryReader reader) {
                string value = reader.ReadString();
                return value == string.Empty ? null : value;
            }
        }

        /// <summary>
        /// Does nothing at all if the library job cannot be loaded. Otherwise opens batch
        /// operations on this, the cost item and the currency factories, and closes them in reverse
        /// order after every job info is processed.
        /// </summary>
        public void PublishJobs(ArrayList publishedJobInfos) {
            Job publishedJob = Job.LoadJob(LibraryJobCode, true, false);
            if (publishedJob != null) {
                PublishedCostItemFactory costFactory = PublishedCostItemFactory.GetFactory();
                PublishedCurrencyFactory publishedCurrencyFactory = PublishedCurrencyFactory.GetFactory();
                BeginBatchOperation(publishedJob);
                costFactory.BeginBatchOperation(publishedJob);
                publishedCurrencyFactory.BeginBatchOperation(publishedJob);

                foreach (PublishedJobInfo jobInfo in publishedJobInfos) {
                    // Looks up an existing record by Code and creates one only when none exists,
                    // so publishing the same code again updates that record in place.
                    PublishedJob publishedJobItem = (PublishedJob)GetBusinessObject(publishedJob, "Code", jobInfo.Code);
                    if (publishedJobItem == null) {
                        publishedJobItem = CreatePublishedJob(publishedJob, jobInfo.Code);
                    }
                    publishedJobItem.Description = jobInfo.Description;
                    publishedJobItem.IsTrackingByAccounts = jobInfo.IsTrackingByAccount;
                    publishedJobItem.IsUsingPhaseCodes = jobInfo.IsUsingPhaseCodes;
                    publishedJobItem.JobUID = jobInfo.UID;
                    // The publish time comes from GetUTCTime, not from the info object.
                    publishedJobItem.LastPublishedDate = GetUTCTime();

                    // clean old data for the published job we are updating
                    // costitems
                    foreach (PublishedCostItem costItem in (ArrayList)costFactory.GetBusinessObjects(publishedJob, "PublishedJobCode", jobInfo.Code).Clone()) {
                        costItem.Delete();
                    }
                    foreach (PublishedCurrency publishedCurrency in (ArrayList)publishedCurrencyFactory.GetBusinessObjects(publishedJob, "PublishedJobCode", jobInfo.Code).Clone()) {
                        publishedCurrency.Delete();
                    }

                    // create costitems for the published job we are updating
                    // build currencies first    
                    Dictionary<string, System.Guid> currencyLookup = new Dictionary<string, Guid>();
                    foreach (PublishedCurrencyInfo info in jobInfo.PublishedCurrencyInfos) {
                        PublishedCurrency currency = publishedCurrencyFactory.CreatePublishedCurrency(publishedJob);
                        currency.PublishedJobCode = jobInfo.Code;
                        currency.PublishedJobUID = jobInfo.UID;
                        currency.Name = info.Name;
                        currency.Code = info.Code;
                        currency.ConversionRate = info.ConversionRate;
                        currency.DecimalSeparator = info.DecimalSeparator;
                        currency.DigitGroupingSeparator = info.DigitGroupingSeparator;
                        currency.PositiveValuePattern = info.PositiveValuePattern;
                        currency.NegativeValuePattern = info.NegativeValuePattern;
                        currency.DigitGroupSize = info.DigitGroupSize;

                        // Indexer assignment means duplicate names do not throw; the last currency
                        // with a given name wins the lookup.
                        currencyLookup[currency.Name] = currency.UID;
                    }

                    foreach (PublishedCostItemInfo info in jobInfo.PublishedCostItemInfos) {
                        PublishedCostItem costItem = costFactory.CreatePublishedCostItem(publishedJob);
                        costItem.PhaseCode = info.PhaseCode;
                        costItem.WbsCode = info.WbsCode;
                        costItem.AccountCode = info.AccountCode;
                        costItem.PayItemNumber = info.PayItemNumber;
                        // Start dates are copied only when the job does not track by accounts;
                        // otherwise they keep whatever CreatePublishedCostItem set.
                        if (!publishedJobItem.IsTrackingByAccounts) {
                            costItem.StartDate = info.StartDate;
                            costItem.EarlyStartDate = info.EarlyStartDate;
                            costItem.LateStartDate = info.LateStartDate;
                            costItem.ActualStartDate = info.ActualStartDate;
                        }

                        costItem.PublishedJobCode = jobInfo.Code;
                        costItem.PublishedJobUID = jobInfo.UID;
                        costItem.Description = info.Description;
                        costItem.IsCostItem = info.IsCostItem;
                        costItem.PlannedQuantity = info.PlannedQuantity;
                        costItem.PlannedUM = info.PlannedUM;
                        costItem.PlannedLaborEquipmentTotalCost = info.PlannedLaborEquipmentTotalCost;

                        costItem.CurrentBudgetUnitCost = info.CurrentBudgetUnitCost;
                        costItem.CurrentBudgetTotalCost = info.CurrentBudgetTotalCost;
                        costItem.CurrentBudgetManHours = info.CurrentBudgetManHours;
                        costItem.CurrentBudgetQuantity = info.CurrentBudgetQuantity;

                        costItem.ItemUID = info.ItemUID;
                        costItem.Tag1 = info.Tag1;
                        costItem.Tag2 = info.Tag2;
                        costItem.Tag3 = info.Tag3;
                        costItem.Tag4 = info.Tag4;
                        costItem.Tag5 = info.Tag5;
                        costItem.Tag6 = info.Tag6;
                        costItem.Tag7 = info.Tag7;
                        costItem.Tag8 = info.Tag8;
                        costItem.Tag9 = info.Tag9;
                        costItem.Tag10 = info.Tag10;
                        costItem.Tag11 = info.Tag11;
                        costItem.Tag12 = info.Tag12;
                        costItem.Tag13 = info.Tag13;
                        costItem.Tag14 = info.Tag14;
                        costItem.Tag15 = info.Tag15;

                        // Prefixes the sort keys with the job code and a dot, e.g. code "J1" and
                        // HiddenSort "005" give "J1.005". A null HiddenSort gives "J1.".
                        costItem.HiddenSort = jobInfo.Code + "." + info.HiddenSort;
                        costItem.HiddenSort2 = jobInfo.Code + "." + info.HiddenSort2;

                        costItem.IsTimeExpensesItem = info.IsTimeAndExpensesItem;

                        // CurrencyUID is set only when the item names a currency that was created
                        // above; an empty or unknown name leaves it as created.
                        if (!string.IsNullOrEmpty(info.Currency)) {
                            if (currencyLookup.ContainsKey(info.Currency)) {
                                costItem.CurrencyUID = currencyLookup[info.Currency];
                            }
                        }
                    }
                }

                // Closes the batches in the reverse of the order they were opened.
                publishedCurrencyFactory.EndBatchOperation(publishedJob);
                costFactory.EndBatchOperation(publishedJob);
                EndBatchOperation(publishedJob);
            }
        }

        /// <summary>
        /// Loads the library job and, inside one batch opened with the flag true, deletes each
        /// code's published job. Codes with no record are skipped, and a repeated code finds
        /// nothing the second time.
        /// </summary>
        public void DeletePublishedJobs(IList<string> jobCodes) {
            Job publishedJob = Job.LoadJob(LibraryJobCode, true, false);
            BeginBatchOperation(publishedJob, true);
            foreach (string jobCode in jobCodes) {
                PublishedJob job = (PublishedJob)GetBusinessObject(publishedJob, "Code", jobCode);
                if (job != null) {
                    job.Delete();
                }
            }
            EndBatchOperation(publishedJob);
        }
        #endregion

        /// <summary>
        /// Mergeable only when published jobs are asked for; the fuel costs flag does not affect
        /// the answer.
        /// </summary>
        public override bool IsMergeableFactory(bool includePublishedJobs, bool includeFuelCosts) {
            return includePublishedJobs;
        }
    }

    /// <summary>
    /// Holds three flags that start false and a list of resource codes.
    /// </summary>
    [Serializable()]
    public class PublishedJobStatus : System.Object {
        public bool IsJobCodeConflict;
        public bool IsTimesheetExistForJobCode;
        public bool IsTimesheetExistForThisJob;
        private List<string> mResourceCodes;

        public PublishedJobStatus() : base() {
            IsJobCodeConflict = false;
            IsTimesheetExistForJobCode = false;
            IsTimesheetExistForThisJob = false;
            this.mResourceCodes = new List<string>();
        }

        /// <summary>
        /// Returns a new array on each call, already sorted because AddResourceCode keeps the list
        /// in order.
        /// </summary>
        public string[] ResourceCodes {
            get { return mResourceCodes.ToArray(); }
        }

        /// <summary>
        /// BinarySearch gives the bitwise complement of the insertion point when the code is
        /// missing. For ["A","C"], adding "B" returns ~1, so it is inserted at 1. Adding "C" again
        /// returns 1, which is not negative, so duplicates are ignored. Strings are compared with
        /// the default string comparer.
        /// </summary>
        public void AddResourceCode(string code) {
            //insert the code in sorted order so ResourceCodes will be sorted

            int index = mResourceCodes.BinarySearch(code);
            if (index < 0) {
                mResourceCodes.Insert(~index, code);
            }
        }

    }
}
