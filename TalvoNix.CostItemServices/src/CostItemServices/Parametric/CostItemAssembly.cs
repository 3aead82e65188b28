/*
 * Stores one parametric takeoff assembly for a job. Each assembly owns a root cost item tree,
 * tables, inputs, calculations with their links, and sub-assemblies that employ other assemblies.
 * The cost, quantity, unit and currency columns are not stored: they are read from the root cost
 * item, which is cached in a field and reloaded by its stored UID when missing or deleted. Cloning
 * runs inside one batch in a fixed order, and later steps find objects cloned earlier through each
 * factory's per-batch clone cache so they can remap references. Deletion removes employments
 * first, then the root cost item, calculations, inputs and tables, each inside its own batch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.CostItemServices.Parametric.GUI;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.Parametric {
    /// <summary>
    /// A CostItemAssembly represents all of the logic necessary to support Parametric Takeoffs.
    /// </summary>
    [Serializable]
    public class CostItemAssembly : BusinessObject, ICostItemAssembly, IFilterable, IComparable {
        /// <summary>
        /// Cached root cost item. CreateChildren sets it, and GetRootCostItem replaces it when it
        /// is null or deleted. The RootCostItemUID column is the persisted source it is reloaded
        /// from.
        /// </summary>
        private CostItem mRootCostItem;
        protected internal CostItemAssembly() {
        }

        /// <summary>
        /// Code is written with SetColumnValueDirect rather than the Code property, so the property
        /// setter's employment notifications do not run for a new assembly.
        /// </summary>
        protected internal CostItemAssembly(Job job, string code, CostItemAssemblyFactory factory) : base(job, factory) {
            SetColumnValueDirect("Code", code);
        }

        protected internal CostItemAssembly(Job job, object[] columnValues, CostItemAssemblyFactory factory) : base(job, columnValues, factory) {
        }

        #region Basic Methods

        protected override void Init() {
            base.Init();
        }

        protected override void SetDefaultValues() {
            base.SetDefaultValues();
        }

        /// <summary>
        /// Creates the disconnected root cost item and stores its UID in the column at once, so the
        /// cached field and the persisted link start out in agreement.
        /// </summary>
        protected override void CreateChildren() {
            mRootCostItem = CostItemFactory.GetFactory().CreateDisconnectedAssemblyComponentCostItem(mJob, this);
            RootCostItemUID = mRootCostItem.UID;
        }

        public override Type GetRecordDialogType() {
            return typeof(CostItemAssemblyRecordDialog);
        }

        #endregion Basic Methods

        /// <summary>
        /// Finds the object in the target job that corresponds to this assembly. A non-library job
        /// matches on Code alone. In a library job, Code is not unique (UniqueAppliesToLibrary is
        /// false), so each of the four resource references is first mapped to its counterpart in
        /// the target job, and all four must match as well as Code. For example, if the referenced
        /// wage zone has no counterpart in the target, the flag is set, the scan is skipped and
        /// null is returned.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent) {
            BusinessObject like = null;
            if (job.IsLibraryJob) {
                // Set by any of the four lookups when a referenced object exists in this job but
                // has no like instance in the target. An unset reference maps to Guid.Empty and
                // leaves the flag alone.
                bool couldNotFindLikeTag = false;
                Guid resourceFileUID = GetLikeInstanceUID(job, "ResourceFileUID", ref couldNotFindLikeTag);
                Guid geographicAreaUID = GetLikeInstanceUID(job, "GeographicAreaUID", ref couldNotFindLikeTag);
                Guid wageZoneUID = GetLikeInstanceUID(job, "WageZoneUID", ref couldNotFindLikeTag);
                Guid organizationalCategoryUID = GetLikeInstanceUID(job, "OrganizationalCategoryUID", ref couldNotFindLikeTag);

                if (!couldNotFindLikeTag) {
                    foreach (CostItemAssembly assembly in mFactory.GetBusinessObjects(job, "Code", Code)) {
                        // An unset reference here was mapped to Guid.Empty, so it only matches
                        // candidates whose same column also reads Guid.Empty. The first candidate
                        // that matches on all four references wins.
                        if (assembly.ResourceFileUID == resourceFileUID && assembly.GeographicAreaUID == geographicAreaUID && assembly.WageZoneUID == wageZoneUID && assembly.OrganizationalCategoryUID == organizationalCategoryUID) {
                            like = assembly;
                            break;
                        }
                    }
                }
            }
            else {
                // Returns whatever the factory gives for a lookup by Code in the target job.
                like = mFactory.GetBusinessObject(job, "Code", Code);
            }

            return like;
        }

        /// <summary>
        /// Resolves the object that this assembly's column references. The lookup uses the factory
        /// declared for that column and searches this assembly's own job (mJob), not the target.
        /// That object is then asked for its like instance in the target job. The result is the
        /// like instance's UID, or Guid.Empty if the reference does not resolve or has no
        /// counterpart. Only the second case raises the flag.
        /// </summary>
        private Guid GetLikeInstanceUID(Job job, string columnName, ref bool couldNotFindLikeTag) {
            BusinessObject bo = mFactory.GetColumnInfo(columnName).Factory.GetBusinessObject(mJob, GetColumnGuid(columnName));
            BusinessObject like = null;

            if (bo != null) {
                like = bo.GetLikeInstance(job, null);
                if (like == null) {
                    couldNotFindLikeTag = true;
                }
            }

            return (like != null ? like.UID : Guid.Empty);
        }

        /// <summary>
        /// If this assembly was already cloned earlier in the current batch, the cached clone is
        /// returned. This happens, for example, when two sub-assemblies employ the same assembly,
        /// because CloneSubAssemblies calls CloneTo on each employed assembly.
        /// </summary>
        public override BusinessObject CloneTo(Job job, bool isMove) {
            CostItemAssembly clone = null;

            //First check if we've cloned the CostItemAssembly already
            Dictionary<BusinessObject, BusinessObject> cachedClones = mFactory.GetObjectsClonedInBatch(job);
            BusinessObject cachedClone;
            if (cachedClones != null && cachedClones.TryGetValue(this, out cachedClone)) {
                clone = (CostItemAssembly)cachedClone;
                return clone;
            } //Otherwise, proceed with business as usual

            // The batch spans every factory that the clone steps touch, so their clone caches
            // share one scope. Order matters here. Tables come before inputs because inputs remap
            // table codes through the table clone cache. Cost items come before calculations and
            // sub-assemblies because both look up cloned cost items in the cost item cache.
            using (new BatchHelper(job, mFactory, CostItemAssemblyTableFactory.GetFactory(), CostItemAssemblyTableColumnFactory.GetFactory(), CostItemAssemblyTableRowFactory.GetFactory(), CostItemAssemblyTableCellFactory.GetFactory(), CostItemAssemblyInputFactory.GetFactory(), CostItemAssemblyCalculationFactory.GetFactory(), CostItemAssemblyCalculationLinkFactory.GetFactory(), CostItemSubAssemblyFactory.GetFactory(), CostItemAssemblyEmploymentInputFactory.GetFactory(), CostItemAssemblyEmploymentCalculationFactory.GetFactory(), EmploymentFactory.GetFactory())) {
                // The base clone copies the assembly's own columns. isMove is passed as false
                // because the source is deleted here, only after all children are copied.
                clone = base.CloneTo(job, false) as CostItemAssembly;
                CloneTables(clone);
                CloneInputs(clone);
                CloneCostItems(clone);
                CloneCalculationsAndLinks(clone);
                CloneSubAssemblies(clone);

                // For a move, the source is deleted only after the copy is complete. A
                // BusinessObjectDeleteException from Delete is swallowed, which leaves both the
                // new copy and the undeleted source in place.
                if (isMove) {
                    try {
                        Delete();
                    }
                    catch (BusinessObjectDeleteException) {
                    }
                }
            }

            return clone;
        }

        /// <summary>
        /// Clears the root cost item tree, calculations, inputs and tables in the same order
        /// DeleteEx uses. Unlike DeleteEx, it leaves employments in place.
        /// </summary>
        protected override void OnCloneOverwrite() {
            DeleteRootCostItem();
            DeleteCalculations();
            DeleteInputs();
            DeleteTables();
        }

        /// <summary>
        /// Clones each table this assembly owns and points the copy's CostItemAssemblyUID at the
        /// clone.
        /// </summary>
        private void CloneTables(CostItemAssembly clone) {
            bool cached;
            foreach (CostItemAssemblyTable table in GetTables()) {
                table.CloneTo(clone.JobAttachedTo, false, out cached, "CostItemAssemblyUID", clone);
            }

            // When the target is a different job, the tables that table inputs point to by default
            // (their default table and the table holding their default row) are also cloned, so
            // those inputs can resolve them in the target. The batch cache is checked first to
            // avoid cloning a table twice. The test "!= true" treats a missing cache the same as
            // "not yet cloned".
            if (mJob != clone.JobAttachedTo) {
                foreach (CostItemAssemblyInput input in GetInputs().Where(x => x.IsTableInput)) {
                    CostItemAssemblyTable defaultTable = input.GetDefaultTable();
                    if (defaultTable != null) {
                        var tempCache = defaultTable.Factory.GetObjectsClonedInBatch(clone.JobAttachedTo);
                        if (tempCache?.ContainsKey(defaultTable) != true) {
                            defaultTable.CloneTo(clone.JobAttachedTo, false);
                        }
                    }

                    CostItemAssemblyTable defaultTableRowTable = input.GetDefaultTableRow()?.GetTable();
                    // Skipped when the default row lives in the default table, because that table
                    // was handled just above.
                    if (defaultTableRowTable != null && defaultTableRowTable != defaultTable) {
                        var tempCache = defaultTableRowTable.Factory.GetObjectsClonedInBatch(clone.JobAttachedTo);
                        if (tempCache?.ContainsKey(defaultTableRowTable) != true) {
                            defaultTableRowTable.CloneTo(clone.JobAttachedTo, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the root cost item tree under the target job's root disconnected cost item, then
        /// stamps every copied item, including the root, with the clone's UID so the tree belongs
        /// to the new assembly. The factory-wide reproduction settings are switched to KeepAll with
        /// IsInProgress set for the copy. They are restored in the finally block, even if the copy
        /// throws.
        /// </summary>
        private void CloneCostItems(CostItemAssembly clone) {
            // A snapshot taken with Clone() is needed because the factory's own settings object is
            // changed in place below.
            CostItemFactory.ReproductionInfo savedReproductionInfo = CostItemFactory.GetFactory().SavedReproductionInfo.Clone();
            try {
                CostItemFactory.GetFactory().SavedReproductionInfo.KeepAll();
                CostItemFactory.GetFactory().SavedReproductionInfo.IsInProgress = true;

                CostItem rootCostItem = GetRootCostItem();
                CostItem parent = CostItemFactory.GetFactory().GetOrCreateRootDisconnectedCostItem(clone.JobAttachedTo);
                CostItem clonedRootCostItem = rootCostItem.CopyTo(parent);
                clone.RootCostItemUID = clonedRootCostItem.UID;
                foreach (CostItem clonedCostItem in clonedRootCostItem.GetAllChildCostItemsInclusive()) {
                    clonedCostItem.CostItemAssemblyUID = clone.UID;
                }
            }
            finally {
                CostItemFactory.GetFactory().SavedReproductionInfo.SetFromOther(savedReproductionInfo);
            }
        }

        /// <summary>
        /// Clones each input onto the clone, then remaps two references. The table reference, which
        /// holds a table Code, is rewritten to the cloned table's Code when the source table is not
        /// a standard table and was cloned in this batch. Standard tables keep their reference.
        /// </summary>
        private void CloneInputs(CostItemAssembly clone) {
            // Read once before the loop. It holds the tables cloned by CloneTables earlier in the
            // same batch.
            var cachedTables = CostItemAssemblyTableFactory.GetFactory().GetObjectsClonedInBatch(clone.JobAttachedTo);
            bool cached;
            foreach (CostItemAssemblyInput sourceInput in GetInputs()) {
                CostItemAssemblyInput destinationInput = (CostItemAssemblyInput)sourceInput.CloneTo(clone.JobAttachedTo, false, out cached, "CostItemAssemblyUID", clone);

                //Update TableUIDs
                BusinessObject cachedTable;
                // The source table is resolved in the source job from the source input's
                // reference, so the lookup into the clone cache is keyed by the original table.
                CostItemAssemblyTable sourceTable = CostItemAssemblyTableFactory.GetFactory().GetCostItemAssemblyTable(mJob, this, sourceInput.TableReference);
                if (sourceTable != null && !sourceTable.IsStandardTable && cachedTables.TryGetValue(sourceTable, out cachedTable)) {
                    destinationInput.TableReference = ((CostItemAssemblyTable)cachedTable).Code;
                }

                //Update Default TableRow UIDs
                CostItemAssemblyTableRow defaultTableRow = sourceInput.GetDefaultTableRow();
                // The default row is remapped by key rather than by UID. The row in the
                // destination's default table with the same key cell value is chosen. For example,
                // if the source default row has key "A" and the cloned table also has a row with
                // key "A", that row's UID is used; otherwise the value becomes Guid.Empty.
                if (defaultTableRow != null && !defaultTableRow.GetTable().IsStandardTable) {
                    Guid clonedDefaultTableUID = Guid.Empty;
                    CostItemAssemblyTable table = destinationInput.GetDefaultTable();
                    if (table != null) {
                        CostItemAssemblyTableRow clonedDefaultTableRow = table.GetRowByKey(defaultTableRow.GetKeyCellValue());
                        if (clonedDefaultTableRow != null) {
                            clonedDefaultTableUID = clonedDefaultTableRow.UID;
                        }
                    }

                    destinationInput.DefaultTableRowUID = clonedDefaultTableUID;
                }
            }
        }

        /// <summary>
        /// Clones each calculation, then rebuilds its links in the target job. A link is kept only
        /// if the cost item or employment it points to was cloned in this batch. Any other linked
        /// object, or one not in the cache, leaves destinationBusinessObject null and the link is
        /// dropped.
        /// </summary>
        private void CloneCalculationsAndLinks(CostItemAssembly clone) {
            var cachedCostItems = CostItemFactory.GetFactory().GetObjectsClonedInBatch(clone.JobAttachedTo);
            var cachedEmployments = EmploymentFactory.GetFactory().GetObjectsClonedInBatch(clone.JobAttachedTo);
            bool cached;

            foreach (CostItemAssemblyCalculation sourceCalculation in GetCalculations()) {
                //Clone Calculation
                CostItemAssemblyCalculation clonedCalculation = (CostItemAssemblyCalculation)sourceCalculation.CloneTo(clone.JobAttachedTo, false, out cached, "CostItemAssemblyUID", clone);

                //Update Links
                foreach (CostItemAssemblyCalculationLink sourceLink in CostItemAssemblyCalculationLinkFactory.GetFactory().GetCostItemAssemblyCalculationLinks(mJob, sourceCalculation)) {
                    BusinessObject sourceLinkedBusinessObject = sourceLink.GetLinkedBusinessObject();
                    BusinessObject destinationBusinessObject = null;
                    if (sourceLinkedBusinessObject is CostItem) {
                        cachedCostItems.TryGetValue(sourceLinkedBusinessObject, out destinationBusinessObject);
                    }
                    else if (sourceLinkedBusinessObject is Employment) {
                        cachedEmployments.TryGetValue(sourceLinkedBusinessObject, out destinationBusinessObject);
                    }

                    if (destinationBusinessObject != null) {
                        // The new link records the destination object's factory type name, the
                        // same field name, and the destination object's UID.
                        CostItemAssemblyCalculationLinkFactory.GetFactory().CreateCostItemAssemblyCalculationLink(clone.JobAttachedTo, clonedCalculation, destinationBusinessObject.Factory.GetType().FullName, sourceLink.FieldName, destinationBusinessObject.UID);
                    }
                }
            }
        }

        /// <summary>
        /// Sub-assemblies are processed in HiddenSort order, so the cloned sub-assemblies are
        /// placed following the source order. A sub-assembly whose parent cost item was not cloned
        /// in this batch is skipped entirely.
        /// </summary>
        private void CloneSubAssemblies(CostItemAssembly clone) {
            var cachedCostItems = CostItemFactory.GetFactory().GetObjectsClonedInBatch(clone.JobAttachedTo);
            foreach (CostItemSubAssembly subAssembly in GetSubordinateCostItemSubAssemblies().OrderBy(x => x.HiddenSort)) {
                //Get proper parent and sibling of the SubAssembly
                CostItem sourceBeforeCostItem = subAssembly.GetParentCostItem();
                BusinessObject destinationBeforeCostItem = null;
                // The null-conditional call covers a missing cost item cache. In that case the
                // destination stays null and the sub-assembly is skipped.
                cachedCostItems?.TryGetValue(sourceBeforeCostItem, out destinationBeforeCostItem);

                if (destinationBeforeCostItem != null) {
                    CostItem sourceAfterCostItem = subAssembly.GetNextSiblingCostItem();
                    BusinessObject destinationAfterCostItem = null;
                    if (sourceAfterCostItem != null) {
                        cachedCostItems?.TryGetValue(sourceAfterCostItem, out destinationAfterCostItem);
                    }

                    // When the next sibling was cloned, it is passed as the anchor with
                    // insertAfter set to true. Otherwise the cloned parent is passed with
                    // insertAfter set to false.
                    CostItem beforeCostItem = (CostItem)destinationAfterCostItem ?? (CostItem)destinationBeforeCostItem;
                    bool insertAfter = destinationAfterCostItem != null;

                    //Get proper CostItemAssembly
                    CostItemAssembly sourceAssembly = subAssembly.GetSubordinateCostItemAssembly();
                    CostItemAssembly destinationAssembly = null;
                    // Within the same job, the clone employs the very same subordinate assembly.
                    // Across jobs, the target's like instance is preferred, and only if none
                    // exists is the subordinate assembly cloned, which may recurse through
                    // CloneTo.
                    if (mJob == clone.JobAttachedTo) {
                        destinationAssembly = sourceAssembly;
                    }
                    else {
                        destinationAssembly = (CostItemAssembly)sourceAssembly.GetLikeInstance(clone.JobAttachedTo, null);
                        if (destinationAssembly == null) {
                            destinationAssembly = (CostItemAssembly)sourceAssembly.CloneTo(clone.JobAttachedTo, false);
                        }
                    }

                    //Now create the SubAssembly
                    CostItemSubAssembly clonedSubAssembly = CostItemAssemblyEmploymentFactory.GetFactory().CreateCostItemAssemblyEmployment(clone.JobAttachedTo, destinationAssembly,
                                                                                                                                            beforeCostItem, insertAfter).GetCostItemSubAssembly();
                    clonedSubAssembly.EmploymentCondition = subAssembly.EmploymentCondition;
                    clonedSubAssembly.CopyInputValues(subAssembly);

                    string sourceDisplayAfterInput = subAssembly.GetDisplayAfterInput()?.Name;
                    // The display-after input is remapped by name among the clone's inputs.
                    // GetInputs orders by DisplayOrder, so with duplicate names the first one
                    // wins, and with no match FirstOrDefault gives Guid.Empty.
                    clonedSubAssembly.DisplayAfterInputUID = sourceDisplayAfterInput == null ? Guid.Empty : clone.GetInputs().Where(x => x.Name == sourceDisplayAfterInput).Select(y => y.UID).FirstOrDefault();
                }
            }
        }

        #region IDeletableObject Members

        protected override object[] DeleteEx(object caller) {
            //Need to Delete Employments first because their Delete() methods rely on the CostItemAssembly and
            //its related objects.
            DeleteEmployments();

            // After employments, the root cost item tree is removed, then calculations, inputs and
            // tables. This tail matches OnCloneOverwrite.
            DeleteRootCostItem();
            DeleteCalculations();
            DeleteInputs();
            DeleteTables();
            return null;
        }

        /// <summary>
        /// The prompt only appears off the business object thread and only when the assembly has
        /// employments. If UserPreferences already holds a stored response for the determinator
        /// key, the prompt is skipped; the stored values are not inspected here. Refusing the
        /// confirmation throws BusinessObjectDeleteException(true). The base check runs in every
        /// case that gets past the prompt.
        /// </summary>
        public override void VerifyCanBeDeleted() {
            if (!BusinessObjectFactory.IsBusinessObjectThread) {
                IEnumerable<CostItemAssemblyEmployment> employments = GetEmployments();
                if (employments.Any()) {
                    string determinatorString = "ConfirmDeleteEmployedCostItemAssembly";
                    bool[] result = UserPreferences.GetUserResponse(determinatorString);

                    // A null or empty array means no answer is stored, so the user is asked.
                    if (result == null || result.Length == 0) {
                        //Show to the user.
                        string message = null;
                        // Uses the fixed-quantity message when any employment's employed root cost
                        // item has an editable fixed-quantity driver; otherwise the general
                        // message is used.
                        if (employments.Any(x => x.HasEmployedRootCostItemWithEditableFixedQuantityDriver)) {
                            message = string.Format(UIContent.CostItemAssemblyPromptDeleteEmployedAssemblyFixed,
                                                    this,
                                                    UIContent.CostDriverFixed,
                                                    UIContent.QuantityDriverDescriptionSuperiorCostItem);
                        }
                        else {
                            message = string.Format(UIContent.CostItemAssemblyPromptDeleteEmployedAssembly, this);
                        }

                        if (!BusinessObjectManager.Instance.GetConfirmationFromUser(determinatorString, message, this, false, true)) {
                            throw new BusinessObjectDeleteException(true);
                        }
                    }
                }
            }

            base.VerifyCanBeDeleted(new[] { CostItemFactory.GetFactory().TableName, CostItemAssemblyEmploymentFactory.GetFactory().TableName, CostItemAssemblyInputFactory.GetFactory().TableName, CostItemAssemblyCalculationFactory.GetFactory().TableName,
                                            CostItemAssemblyTableFactory.GetFactory().TableName});
        }

        #endregion IDeletableObject Members

        /// <summary>
        /// Both the default currency provider and the default unit-of-measure provider are the root
        /// cost item, matching the read-through CurrencyUID and UnitOfMeasureUID columns below.
        /// </summary>
        public override BusinessObject DefaultCurrencyProvider {
            get { return GetRootCostItem(); }
        }

        public override BusinessObject DefaultUnitOfMeasureProvider {
            get { return GetRootCostItem(); }
        }

        #region DatabaseColumn Properties

        /// <summary>
        /// Code is unique, all caps, and the display field. Uniqueness is not enforced in library
        /// jobs, which is why GetLikeInstance also compares resource references there.
        /// </summary>
        [DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsDisplayField = true, IsUnique = true, IsUniqueDescriptor = true, UniqueAppliesToLibrary = false, IsAllCaps = true)]
        public string Code {
            get { return GetColumnString("Code"); }
            set {
                // Each employment is sent "CostItemAssemblyCode" with the new value, but only when
                // SetColumnValueDirect reports that the value was set.
                if (SetColumnValueDirect("Code", value)) {
                    //Alert all of the Employments of the Code changing
                    foreach (CostItemAssemblyEmployment employment in GetEmployments()) {
                        employment.OnBusinessObjectUpdated("CostItemAssemblyCode", value);
                    }
                }
            }
        }

        [DatabaseColumn("Description", SqlDbType.NVarChar, 200, HumanReadableIndex = 1)]
        public string Description {
            get { return GetColumnString("Description"); }
            set {
                // The old value has to be captured first, because after the set the getter returns
                // the new description and the comparison below would be lost.
                var oldDescription = Description;
                if (SetColumnValueDirect("Description", value)) {
                    //If the RootCostItem Description is changed to match the CostItemAssembly description,
                    //then we want to update the RootCostItem alone, which will update its children, instead
                    //of all CostItems having this Description, since that would also update all related
                    //row and column titles in all CostItem tables.
                    CostItem rootCostItem = GetRootCostItem();

                    // The comparison ignores case. The root follows the rename only if it still
                    // carried the assembly's old description. For example, with an assembly "Wall"
                    // and a root "WALL", renaming the assembly to "Partition" renames the root
                    // too; a root named "Wall frame" is left alone.
                    if (string.Compare(oldDescription, rootCostItem.Description, true) == 0) {
                        rootCostItem.Description = value;
                        rootCostItem.UpdateSecurityFields();
                    }
                }
            }
        }

        [DatabaseColumn("Notes", SqlDbType.NVarChar, Int32.MaxValue, HumanReadableIndex = 6.5f, UseRichTextEditor = true, IsDisplayedInLookUpEdit = false)]
        public string Notes {
            get { return GetColumnString("Notes"); }
            set { SetColumnValueDirect("Notes", value); }
        }

        /// <summary>
        /// Persisted link to the root cost item. CreateChildren and CloneCostItems set it, and
        /// GetRootCostItem reloads from it.
        /// </summary>
        [DatabaseColumn("RootCostItemUID", SqlDbType.UniqueIdentifier, 16)]
        public Guid RootCostItemUID {
            get { return GetColumnGuid("RootCostItemUID"); }
            set { SetColumnValueDirect("RootCostItemUID", value); }
        }

        /// <summary>
        /// This reference and the organizational category, geographic area and wage zone references
        /// are the four that GetLikeInstance compares in library jobs.
        /// </summary>
        [DatabaseColumn("ResourceFileUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.ResourceFileFactory", HumanReadableIndex = 2)]
        public Guid ResourceFileUID {
            get { return GetColumnGuid("ResourceFileUID"); }
            set { SetColumnValueDirect("ResourceFileUID", value); }
        }

        [DatabaseColumn("OrganizationalCategoryUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.OrganizationalCategoryFactory", HumanReadableIndex = 3)]
        public Guid OrganizationalCategoryUID {
            get { return GetColumnGuid("OrganizationalCategoryUID"); }
            set { SetColumnValueDirect("OrganizationalCategoryUID", value); }
        }

        [DatabaseColumn("GeographicAreaUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.GeographicAreaFactory", HumanReadableIndex = 4)]
        public Guid GeographicAreaUID {
            get { return GetColumnGuid("GeographicAreaUID"); }
            set { SetSafeDbGuidDirect("GeographicAreaUID", value); }
        }

        [DatabaseColumn("WageZoneUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.WageZoneFactory", HumanReadableIndex = 5)]
        public Guid WageZoneUID {
            get { return GetColumnGuid("WageZoneUID"); }
            set { SetSafeDbGuidDirect("WageZoneUID", value); }
        }

        [DatabaseColumn("DataSource", SqlDbType.NVarChar, 200, IsReadOnly = true, HumanReadableIndex = 6)]
        public string DataSource {
            get { return GetColumnString("DataSource"); }
            set { SetColumnValueDirect("DataSource", value); }
        }

        #region UserTags

        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.1f)]
        public Guid UserTag1UID {
            get { return GetColumnGuid("UserTag1UID"); }
            set { SetColumnValueDirect("UserTag1UID", value); }
        }

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.2f)]
        public Guid UserTag2UID {
            get { return GetColumnGuid("UserTag2UID"); }
            set { SetColumnValueDirect("UserTag2UID", value); }
        }

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.3f)]
        public Guid UserTag3UID {
            get { return GetColumnGuid("UserTag3UID"); }
            set { SetColumnValueDirect("UserTag3UID", value); }
        }

        [DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.4f, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag4UID {
            get { return GetColumnGuid("UserTag4UID"); }
            set { SetColumnValueDirect("UserTag4UID", value); }
        }

        [DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.5f, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag5UID {
            get { return GetColumnGuid("UserTag5UID"); }
            set { SetColumnValueDirect("UserTag5UID", value); }
        }

        [DatabaseColumn("UserTag6UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.6f, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag6UID {
            get { return GetColumnGuid("UserTag6UID"); }
            set { SetColumnValueDirect("UserTag6UID", value); }
        }

        [DatabaseColumn("UserTag7UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.7f, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag7UID {
            get { return GetColumnGuid("UserTag7UID"); }
            set { SetColumnValueDirect("UserTag7UID", value); }
        }

        [DatabaseColumn("UserTag8UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.8f, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag8UID {
            get { return GetColumnGuid("UserTag8UID"); }
            set { SetColumnValueDirect("UserTag8UID", value); }
        }

        [DatabaseColumn("UserTag9UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.9f, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag9UID {
            get { return GetColumnGuid("UserTag9UID"); }
            set { SetColumnValueDirect("UserTag9UID", value); }
        }

        [DatabaseColumn("UserTag10UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 7.1f, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag10UID {
            get { return GetColumnGuid("UserTag10UID"); }
            set { SetColumnValueDirect("UserTag10UID", value); }
        }

        #endregion

        #region UserDefined

        [DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.1f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined1 {
            get { return GetColumnString("UserDefined1"); }
            set { SetColumnValueDirect("UserDefined1", value); }
        }

        [DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.2f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined2 {
            get { return GetColumnString("UserDefined2"); }
            set { SetColumnValueDirect("UserDefined2", value); }
        }

        [DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.3f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined3 {
            get { return GetColumnString("UserDefined3"); }
            set { SetColumnValueDirect("UserDefined3", value); }
        }

        [DatabaseColumn("UserDefined4", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.4f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined4 {
            get { return GetColumnString("UserDefined4"); }
            set { SetColumnValueDirect("UserDefined4", value); }
        }

        [DatabaseColumn("UserDefined5", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.5f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined5 {
            get { return GetColumnString("UserDefined5"); }
            set { SetColumnValueDirect("UserDefined5", value); }
        }

        [DatabaseColumn("UserDefined6", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.6f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined6 {
            get { return GetColumnString("UserDefined6"); }
            set { SetColumnValueDirect("UserDefined6", value); }
        }

        [DatabaseColumn("UserDefined7", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.7f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined7 {
            get { return GetColumnString("UserDefined7"); }
            set { SetColumnValueDirect("UserDefined7", value); }
        }

        [DatabaseColumn("UserDefined8", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.8f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined8 {
            get { return GetColumnString("UserDefined8"); }
            set { SetColumnValueDirect("UserDefined8", value); }
        }

        [DatabaseColumn("UserDefined9", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.9f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined9 {
            get { return GetColumnString("UserDefined9"); }
            set { SetColumnValueDirect("UserDefined9", value); }
        }

        [DatabaseColumn("UserDefined10", SqlDbType.NVarChar, 250, HumanReadableIndex = 8.1f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined10 {
            get { return GetColumnString("UserDefined10"); }
            set { SetColumnValueDirect("UserDefined10", value); }
        }

        #endregion

        /// <summary>
        /// This and the following computed columns are not stored (IsDatabaseColumn is false). Each
        /// reads the root cost item and falls back to zero or Guid.Empty when GetRootCostItem
        /// returns null.
        /// </summary>
        [ViewDependentColumn("DefaultQuantity", ViewDependency.UnitOfMeasure)]
        [DatabaseColumn("DefaultQuantity", SqlDbType.Float, 8, HumanReadableIndex = 2.1f, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Quantity, IsDisplayedInLookUpEdit = false)]
        public Quantity DefaultQuantity {
            get { return GetRootCostItem()?.TakeOffQuantity ?? Quantity.Zero; }
        }

        [DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2.2f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsUnitOfMeasureColumn = true, IsDisplayedInLookUpEdit = false)]
        public override Guid UnitOfMeasureUID {
            get { return GetRootCostItem()?.UnitOfMeasureUID ?? Guid.Empty; }
        }

        [DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
        public override Guid AlternateUnitOfMeasureUID {
            get { return GetRootCostItem()?.AlternateUnitOfMeasureUID ?? Guid.Empty; }
        }

        [ViewDependentColumn("DefaultUnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
        [DatabaseColumn("DefaultUnitCost", SqlDbType.Float, 8, HumanReadableIndex = 2.3f, IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        public UnitQuantity DefaultUnitCost {
            get { return GetRootCostItem()?.UnitCost ?? UnitQuantity.Zero; }
        }

        [ViewDependentColumn("DefaultTotalCost", ViewDependency.Currency)]
        [DatabaseColumn("DefaultTotalCost", SqlDbType.Float, 8, HumanReadableIndex = 2.4f, IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        public double DefaultTotalCost {
            get { return GetRootCostItem()?.TotalCost ?? 0d; }
        }

        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2.5f, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsCurrencyColumn = true, IsDisplayedInLookUpEdit = false)]
        public override Guid CurrencyUID {
            get { return GetRootCostItem()?.CurrencyUID ?? Guid.Empty; }
        }

        [DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50, IsReadOnly = true, HumanReadableIndex = 99)]
        public string LastChangedBy {
            get { return GetColumnString("LastChangedBy"); }
            set { SetColumnValueDirect("LastChangedBy", value); }
        }

        [DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, IsDateDefaultNow = true, IsReadOnly = true, HumanReadableIndex = 100)]
        public DateTime LastChanged {
            get { return GetColumnDateTime("LastChanged"); }
            // Stored in UTC. A value whose Kind is Utc is kept as is, while Local or Unspecified
            // values are converted from local time. The getter returns the stored value unchanged.
            set { SetColumnValueDirect("LastChanged", value.ToUniversalTime()); }
        }
        #endregion

        #region Methods

        #region Child-Retrieval Methods
        /// <summary>
        /// Lazily loads the root. It reloads from RootCostItemUID when the cached object is null or
        /// deleted, so a replaced root is picked up after the old one is deleted. It returns
        /// whatever GetCostItem gives, which callers guard with null-conditionals.
        /// </summary>
        public CostItem GetRootCostItem() {
            if (mRootCostItem == null || mRootCostItem.IsDeleted) {
                mRootCostItem = CostItemFactory.GetFactory().GetCostItem(mJob, RootCostItemUID);
            }

            return mRootCostItem;
        }

        /// <summary>
        /// These child queries are lazy LINQ sequences that re-read the factory on each
        /// enumeration. Tables and calculations come back unordered; inputs are ordered by
        /// DisplayOrder.
        /// </summary>
        public IEnumerable<CostItemAssemblyTable> GetTables() {
            return CostItemAssemblyTableFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblyUID", UID).OfType<CostItemAssemblyTable>();
        }

        public IEnumerable<CostItemAssemblyInput> GetInputs() {
            return CostItemAssemblyInputFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblyUID", UID).OfType<CostItemAssemblyInput>().OrderBy(x => x.DisplayOrder);
        }

        public IEnumerable<CostItemAssemblyCalculation> GetCalculations() {
            return CostItemAssemblyCalculationFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblyUID", UID).OfType<CostItemAssemblyCalculation>();
        }

        /// <summary>
        /// These explicit interface members return the same sequences, typed as interfaces.
        /// </summary>
        IEnumerable<ICostItemAssemblyInput> ICostItemAssembly.GetInputs() {
            return GetInputs();
        }

        IEnumerable<ICostItemAssemblyCalculation> ICostItemAssembly.GetCalculations() {
            return GetCalculations();
        }

        CostItemAssembly ICostItemAssembly.GetCostItemAssembly() {
            return this;
        }

        public IEnumerable<CostItemAssemblyEmployment> GetEmployments() {
            return CostItemAssemblyEmploymentFactory.GetFactory().GetCostItemAssemblyEmployments(mJob, this).OfType<CostItemAssemblyEmployment>();
        }

        public IEnumerable<CostItemSubAssembly> GetSubordinateCostItemSubAssemblies() {
            return CostItemSubAssemblyFactory.GetFactory().GetSubordinateCostItemSubAssemblies(this).OfType<CostItemSubAssembly>();
        }

        public IEnumerable<CostItemSubAssembly> GetParentCostItemSubAssemblies() {
            return CostItemSubAssemblyFactory.GetFactory().GetParentCostItemSubAssemblies(this).OfType<CostItemSubAssembly>();
        }

        /// <summary>
        /// Collects every assembly that employs this one, directly or through intermediate
        /// assemblies. Duplicates are removed and the result is ordered by UID, so repeated calls
        /// give a stable order.
        /// </summary>
        public IEnumerable<CostItemAssembly> GetUniqueParentCostItemAssembliesRecursively() {
            return GetParentCostItemSubAssembliesRecursively().Select(parentSubAssembly => parentSubAssembly.GetParentCostItemAssembly()).Distinct().OrderBy(parentSubAssembly => parentSubAssembly.UID);
        }

        /// <summary>
        /// Walks upward depth-first. Each parent sub-assembly is yielded, then the parents of that
        /// sub-assembly's own assembly. For example, if C is employed in B and B in A, starting
        /// from C yields the B-to-C sub-assembly and then the A-to-B one.
        /// </summary>
        internal IEnumerable<CostItemSubAssembly> GetParentCostItemSubAssembliesRecursively() {
            IEnumerable<CostItemSubAssembly> parentSubAssemblies = GetParentCostItemSubAssemblies();
            foreach (CostItemSubAssembly parentSubAssembly in parentSubAssemblies) {
                yield return parentSubAssembly;
                foreach (CostItemSubAssembly associatedSubAssembly in parentSubAssembly.GetParentCostItemAssembly().GetParentCostItemSubAssembliesRecursively()) {
                    yield return associatedSubAssembly;
                }
            }
        }
        #endregion

        #region Resource-Specific Methods
        /// <summary>
        /// Each delete helper copies its query to a list before deleting, because the lazy query
        /// would otherwise be re-read while its source is changing. Each helper also opens a batch
        /// over the factories its deletes touch.
        /// </summary>
        private void DeleteEmployments() {
            using (new BatchHelper(mJob, CostItemAssemblyEmploymentFactory.GetFactory(), CostItemAssemblyEmploymentInputFactory.GetFactory(), CostItemAssemblyEmploymentCalculationFactory.GetFactory(), EmploymentFactory.GetFactory())) {
                foreach (CostItemAssemblyEmployment employment in GetEmployments().ToList()) {
                    employment.Delete(this, true);
                }
            }
        }

        private void DeleteTables() {
            using (new BatchHelper(mJob, CostItemAssemblyTableFactory.GetFactory(), CostItemAssemblyTableColumnFactory.GetFactory(), CostItemAssemblyTableRowFactory.GetFactory(), CostItemAssemblyTableCellFactory.GetFactory())) {
                foreach (CostItemAssemblyTable table in GetTables().ToList()) {
                    table.Delete(this, true);
                }
            }
        }

        private void DeleteInputs() {
            using (new BatchHelper(mJob, CostItemAssemblyInputFactory.GetFactory())) {
                foreach (CostItemAssemblyInput input in GetInputs().ToList()) {
                    input.Delete(this, true);
                }
            }
        }

        private void DeleteCalculations() {
            using (new BatchHelper(mJob, CostItemAssemblyCalculationFactory.GetFactory())) {
                foreach (CostItemAssemblyCalculation calculation in GetCalculations().ToList()) {
                    calculation.Delete(this, true);
                }
            }
        }

        /// <summary>
        /// Returns early without deleting when no root cost item can be loaded.
        /// </summary>
        private void DeleteRootCostItem() {
            using (new BatchHelper(mJob, EmploymentFactory.GetFactory())) {
                CostItem costItem = GetRootCostItem();
                if (costItem == null) {
                    return;
                }

                costItem.Delete(this, true);
            }
        }
        #endregion

        #region Interface Implementations

        #region IFilterable Members

        /// <summary>
        /// Identifies this object to filtering as a cost item assembly.
        /// </summary>
        FilterableObjectTypes IFilterable.ResourceType {
            get { return FilterableObjectTypes.CostItemAssembly; }
        }

        /// <summary>
        /// Checks in this order: inputs against the given table set, then calculations and
        /// sub-assemblies through their own flags, which do not receive the set. It stops at the
        /// first true.
        /// </summary>
        internal bool HasPossibleTableDependency(HashSet<CostItemAssemblyTable> tables) {
            //First Inputs
            if (GetInputs().Any(x => x.HasPossibleTableDependency(tables))) {
                return true;
            }

            //Next Calculations
            if (GetCalculations().Any(x => x.HasPossibleTableDependency)) {
                return true;
            }

            //Lastly, Assemblies
            if (GetSubordinateCostItemSubAssemblies().Any(x => x.HasPossibleTableDependency)) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always reports itself as an assembly definition. For each subordinate sub-assembly, it
        /// takes the top-level relationship of that sub-assembly's parent employment and appends it
        /// and its children, recursively, to one shared list.
        /// </summary>
        List<CostItemSubAssemblyRelationship> ICostItemAssembly.GetSortedCostItemSubAssemblyRelationships(out bool isCostItemAssemblyDefinition) {
            isCostItemAssemblyDefinition = true;

            var costItemSubAssemblyRelationships = new List<CostItemSubAssemblyRelationship>();
            foreach (CostItemSubAssembly subAssembly in GetSubordinateCostItemSubAssemblies()) {
                CostItemAssemblyEmployment employment = subAssembly.GetParentCostItemAssemblyEmployment();
                CostItemSubAssemblyRelationship.RecurseAddChildSubAssemblyRelationships(CostItemSubAssemblyRelationshipFactory.GetFactory().GetTopLevelCostItemSubAssemblyRelationship(employment), costItemSubAssemblyRelationships);
            }

            return costItemSubAssemblyRelationships;
        }

        /// <summary>
        /// Passes the column lookup straight through to the base GetColumnGuid for filtering.
        /// </summary>
        Guid IFilterable.GetColumnGuid(string columnName) {
            return GetColumnGuid(columnName);
        }

        #endregion

        #endregion Interface Implementations
        #endregion

    }
}
