/*
 * Represents one use of a CostItemAssembly within a job's cost item tree. It owns per-use inputs,
 * calculations and sub-assembly relationships mirrored from the assembly definition, and it copies
 * the assembly's cost item hierarchy into the tree, either as a preview under the job's
 * disconnected root or as a real employment. Setting CostItemAssemblyUID rebuilds the mirrored
 * children and recalculates results. EmployAssemblyWork then validates, deletes any earlier copy,
 * copies components recursively through EmployAssemblyComponents and restores dependent
 * assignments. Employment and preview deletion are queued through BusinessObjectRequestManager by
 * method name rather than called directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.Parametric
{
    /// <summary>
    /// Represents the employment of a CostItemAssembly in the CostItem tree.
    /// </summary>
    [Serializable]
    public class CostItemAssemblyEmployment : BusinessObject, ICostItemAssembly
    {
        #region Constructors

        /// <summary>
        /// Preserved for serialization versioning.
        /// </summary>
        protected internal CostItemAssemblyEmployment()
        {
        }

        /// <summary>
        /// Used when a new employment is created next to an existing cost item. The
        /// parent-or-sibling and insertBefore pair is kept so that CreateChildren can build a
        /// sub-assembly when the target sits inside another assembly.
        /// </summary>
        protected internal CostItemAssemblyEmployment(Job job, CostItemAssemblyEmploymentFactory factory, CostItemAssembly assembly,
            CostItem parentOrSibling, bool insertBefore) : base(job, factory)
        {
            // Both creation fields are assigned before CostItemAssemblyUID below, because that
            // setter can reach CreateChildren, which reads them. Reversing the order would build
            // children as if no placement had been given.
            mCreationParentOrSibling = parentOrSibling;
            mCreationInsertBefore = insertBefore;

            // Goes through the property setter, so the circular-reference check, child creation
            // and result recalculation all run for the chosen assembly.
            CostItemAssemblyUID = assembly.UID;
        }

        /// <summary>
        /// Rebuilds an employment from stored column values. The creation fields stay null and
        /// false, so CreateChildren never takes its sub-assembly creation branch for objects built
        /// this way.
        /// </summary>
        protected internal CostItemAssemblyEmployment(Job job, object[] columnValues,
            CostItemAssemblyEmploymentFactory factory) : base(job, columnValues, factory)
        {
        }

        #endregion Constructors

        #region Model

        /// <summary>
        /// The column can be edited only while IsPendingEmployment is true, that is, while no
        /// non-preview cost items have been employed from this object.
        /// </summary>
        [DatabaseColumn("CostItemAssemblyUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyFactory", PickRegisterImageName = "CostItemAssemblies.svg",
            IsPickSettingColumnValue = true, IsNullAllowed = false, EnablingProperty = "IsPendingEmployment")]
        public Guid CostItemAssemblyUID
        {
            get { return GetColumnGuid("CostItemAssemblyUID"); }
            set
            {
                // An empty Guid clears the selection, so no assembly is looked up and null is
                // passed to the circular-reference check. The check compares against the assembly
                // that owns this employment's sub-assembly, or null when there is no sub-assembly.
                Guid guidEmpty = Guid.Empty;
                if (!CostItemAssemblyEmploymentFactory.ValidateCircularReferences(guidEmpty.Equals(value) ? null : CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(mJob, value),
                        GetCostItemSubAssembly()?.GetParentCostItemAssembly()))
                {
                    // A rejected value is dropped silently: the column keeps its old value and
                    // nothing is rebuilt.
                    return;
                }

                // The rebuild below runs only when SetColumnValueDirect reports true. Notes are
                // re-announced because CostItemAssemblyNotes is computed from whichever assembly
                // is now selected.
                if (SetColumnValueDirect("CostItemAssemblyUID", ConvertGuid(value)))
                {
                    OnBusinessObjectUpdated("CostItemAssemblyNotes", CostItemAssemblyNotes);
                    // Passing false keeps the sub-assembly record while inputs, calculations and
                    // relationships are removed. CreateChildren then points that record's
                    // SubordinateCostItemAssemblyUID at the new assembly and recreates the
                    // mirrored children for it.
                    DeleteChildren(false);
                    CreateChildren();
                    // Recalculation runs only after the children exist, so the evaluator works on
                    // the freshly created inputs and calculations.
                    UpdateCalculationResultsExistingPreviewAndSubAssemblies();
                }
            }
        }

        /// <summary>
        /// Not stored. It is read through the assembly on each access, so it returns null when the
        /// UID does not resolve to an assembly in this job.
        /// </summary>
        [DatabaseColumn("CostItemAssemblyCode", SqlDbType.NVarChar, 50,
            IsReadOnly = true, IsDatabaseColumn = false, IsDisplayField = true,
            HumanReadableIndex = 0)]
        public string CostItemAssemblyCode
        {
            get
            {
                return GetCostItemAssembly()?.Code;
            }
        }

        [DatabaseColumn("CostItemAssemblyNotes", SqlDbType.NVarChar, int.MaxValue,
            IsReadOnly = true, IsDatabaseColumn = false, UseRichTextEditor = true)]
        public string CostItemAssemblyNotes
        {
            get
            {
                return GetCostItemAssembly()?.Notes;
            }
        }

        /// <summary>
        /// Stored column. EmployAssemblyWork sets it to false once a real employment has been made.
        /// </summary>
        [DatabaseColumn("IsDelta", SqlDbType.Bit, 1,
            IsDelta = true)]
        public override bool IsDelta
        {
            get
            {
                return GetColumnBool("IsDelta");
            }

            set
            {
                SetColumnValueDirect("IsDelta", value);
            }
        }

        #endregion Model

        #region Queries

        /// <summary>
        /// Looked up on every call from CostItemAssemblyUID. It is null when the UID is empty or
        /// unknown, which CreateChildren and ValidateEmployment treat as nothing to employ.
        /// </summary>
        public CostItemAssembly GetCostItemAssembly()
        {
            return CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(mJob, CostItemAssemblyUID);
        }

        /// <summary>
        /// Non-null when this employment sits inside another assembly's definition as a
        /// sub-assembly; many branches below switch on this.
        /// </summary>
        public CostItemSubAssembly GetCostItemSubAssembly()
        {
            return CostItemSubAssemblyFactory.GetFactory().GetCostItemSubAssembly(this);
        }
        
        /// <summary>
        /// Inputs are ordered by DisplayOrder, so the task name and validation see them in display
        /// order. Calculations below keep whatever order the factory returns.
        /// </summary>
        public IEnumerable<CostItemAssemblyEmploymentInput> GetInputs()
        {
            return CostItemAssemblyEmploymentInputFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblyEmploymentUID", UID)
                .OfType<CostItemAssemblyEmploymentInput>()
                .OrderBy(x => x.DisplayOrder);
        }

        public IEnumerable<CostItemAssemblyEmploymentCalculation> GetCalculations()
        {
            return CostItemAssemblyEmploymentCalculationFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblyEmploymentUID", UID)
                .OfType<CostItemAssemblyEmploymentCalculation>();
        }

        /// <summary>
        /// The explicit ICostItemAssembly members forward to the typed public methods, so code
        /// written against the interface can treat an employment and an assembly alike.
        /// </summary>
        IEnumerable<ICostItemAssemblyInput> ICostItemAssembly.GetInputs()
        {
            return GetInputs();
        }

        IEnumerable<ICostItemAssemblyCalculation> ICostItemAssembly.GetCalculations()
        {
            return GetCalculations();
        }

        CostItemAssembly ICostItemAssembly.GetCostItemAssembly()
        {
            return GetCostItemAssembly();
        }
        
        /// <summary>
        /// Maps each calculation link to the text result of the calculation that owns it. A null
        /// relationship selects calculations not attached to any sub-assembly relationship, meaning
        /// this employment's own top-level calculations; otherwise the relationship's calculations
        /// are used. Links whose target cannot be resolved are left out. Dictionary.Add throws if
        /// the same link is returned for two calculations.
        /// </summary>
        public Dictionary<CostItemAssemblyCalculationLink, string> GetCalculationLinkResults(CostItemSubAssemblyRelationship relationship)
        {
            Dictionary<CostItemAssemblyCalculationLink, string> results = new Dictionary<CostItemAssemblyCalculationLink, string>();

            IEnumerable<CostItemAssemblyEmploymentCalculation> calculations;
            if (relationship == null)
            {
                calculations = GetCalculations()
                    .Where(calculation => calculation.CostItemSubAssemblyRelationshipUID == Guid.Empty);
            }
            else
            {
                calculations = relationship.GetCalculations();
            }
            
            foreach (CostItemAssemblyEmploymentCalculation calculation in calculations)
            {
                foreach (CostItemAssemblyCalculationLink link in CostItemAssemblyCalculationLinkFactory.GetFactory().GetCostItemAssemblyCalculationLinks(mJob, calculation))
                {
                    if (link.GetLinkedBusinessObject() != null)
                    {//Ignore links that are deleted or cannot be found
                        results.Add(link, calculation.ResultText);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Root of the non-preview copy, or null when nothing has been employed.
        /// </summary>
        public CostItem GetRootEmployedCostItem()
        {
            return GetRootEmployedCostItem(false);
        }

        internal CostItem GetRootEmployedCostItem(bool isPreview)
        {
            return GetRootEmployedCostItemArrayList(isPreview).OfType<CostItem>().FirstOrDefault();
        }

        /// <summary>
        /// Sorts the employed cost items with their own comparison, then lets
        /// BusinessObjectFactory.RemoveChildren filter the list. GetRootEmployedCostItem takes the
        /// first CostItem left, or null when the list is empty.
        /// </summary>
        internal ArrayList GetRootEmployedCostItemArrayList(bool isPreview)
        {
            ArrayList employedCostItems = new ArrayList(GetEmployedCostItems(isPreview).ToArray());
            employedCostItems.Sort();
            BusinessObjectFactory.RemoveChildren(employedCostItems);
            return employedCostItems;
        }

        public IEnumerable<CostItem> GetEmployedCostItems()
        {
            return GetEmployedCostItems(false);
        }

        /// <summary>
        /// Selects cost items tagged with this employment's UID and splits them by preview flag.
        /// The preview copy and the real copy are therefore tracked independently.
        /// </summary>
        private IEnumerable<CostItem> GetEmployedCostItems(bool isPreview)
        {
            return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblyEmploymentUID", UID)
                .OfType<CostItem>()
                .Where(x => x.IsCostItemAssemblyEmploymentPreview == isPreview);
        }

        /// <summary>
        /// True until at least one non-preview cost item exists; preview copies do not count.
        /// </summary>
        public bool IsPendingEmployment
        {
            get
            {
                return !GetEmployedCostItems(false).Any();
            }
        }

        /// <summary>
        /// Flattens the relationship tree depth-first, parent before children. For example,
        /// top-level A with children B and C, where B has child D, yields A, B, D, C. The out flag
        /// reports whether this employment is a sub-assembly of an assembly definition.
        /// </summary>
        List<CostItemSubAssemblyRelationship> ICostItemAssembly.GetSortedCostItemSubAssemblyRelationships(out bool isCostItemAssemblyDefinition)
        {
            List<CostItemSubAssemblyRelationship> sortedSubAssemblies = new List<CostItemSubAssemblyRelationship>();
            var topLevelSubAssemblyRelationships = GetTopLevelCostItemSubAssemblyRelationships(out isCostItemAssemblyDefinition);
            
            foreach (CostItemSubAssemblyRelationship subAssemblyRelationship in topLevelSubAssemblyRelationships)
            {
                RecurseAddChildSubAssemblyRelationships(subAssemblyRelationship, sortedSubAssemblies);
            }

            return sortedSubAssemblies;
        }

        /// <summary>
        /// Adds the relationship and then all its descendants in pre-order.
        /// UpdateSubAssemblyPreviewInputAndCalculationVisibility also uses it to collect a
        /// relationship's whole subtree.
        /// </summary>
        private void RecurseAddChildSubAssemblyRelationships(CostItemSubAssemblyRelationship relationship, List<CostItemSubAssemblyRelationship> relationships)
        {
            relationships.Add(relationship);
            
            foreach (CostItemSubAssemblyRelationship childRelationship in relationship.GetChildCostItemSubAssemblyRelationships())
            {
                RecurseAddChildSubAssemblyRelationships(childRelationship, relationships);
            }
        }

        /// <summary>
        /// A sub-assembly employment has exactly one root relationship, taken from the factory. Any
        /// other employment uses every relationship with no parent, ordered by UID so repeated
        /// calls return the same order.
        /// </summary>
        private List<CostItemSubAssemblyRelationship> GetTopLevelCostItemSubAssemblyRelationships(out bool isCostItemAssemblyDefinition)
        {
            List<CostItemSubAssemblyRelationship> topLevelRelationships = new List<CostItemSubAssemblyRelationship>();

            if (GetCostItemSubAssembly() != null)
            {
                isCostItemAssemblyDefinition = true;
                CostItemSubAssemblyRelationship rootRelationship = CostItemSubAssemblyRelationshipFactory.GetFactory()
                    .GetTopLevelCostItemSubAssemblyRelationship(this);
                topLevelRelationships.Add(rootRelationship);
            }
            else
            {
                isCostItemAssemblyDefinition = false;
                var topLevelSubAssemblies = CostItemSubAssemblyRelationshipFactory.GetFactory()
                    .GetCostItemSubAssemblyRelationships(this)
                    .Where(relationship => relationship.ParentCostItemSubAssemblyRelationshipUID == Guid.Empty)
                    .OrderBy(relationship => relationship.UID);
                topLevelRelationships.AddRange(topLevelSubAssemblies);
            }

            return topLevelRelationships;
        }

        /// <summary>
        /// Sort key used to order sub-assembly employments in EmployAssemblyComponents. An employed
        /// root supplies its own HiddenSort. Otherwise a sub-assembly falls back to its parent
        /// assembly's root plus a fixed segment and this UID; for example, a parent root of '2.3'
        /// gives '2.3.99999.&lt;UID&gt;'. With neither, the key is '99999.&lt;UID&gt;'.
        /// </summary>
        internal string GetHiddenSort()
        {
            CostItem rootCostItem = GetRootEmployedCostItem();
            if (rootCostItem != null)
            {
                return rootCostItem.HiddenSort;
            }

            CostItemSubAssembly subAssembly = GetCostItemSubAssembly();
            if (subAssembly != null)
            {
                rootCostItem = subAssembly.GetParentCostItemAssembly()?.GetRootCostItem();
                if (rootCostItem != null)
                {
                    return $"{rootCostItem.HiddenSort}.{99999L}.{UID}";
                }
            }

            return $"{99999L}.{UID}";
        }

        #endregion Queries

        #region Business Logic

        /// <summary>
        /// Produces, for example, "&lt;employment name&gt; 'A1' on &lt;root cost item&gt;" for a
        /// placed top-level employment and "on &lt;Unemployed&gt;" when nothing is employed. For a
        /// sub-assembly it produces "on 'P1'", where P1 is the code of the assembly that contains
        /// it.
        /// </summary>
        public override string ToString()
        {
            string employmentString = UIContent.ReadableNameCostItemAssemblyEmployment;
            string assemblyCode = GetCostItemAssembly()?.Code;

            string employedString = null;
            CostItemSubAssembly subAssembly = GetCostItemSubAssembly();
            CostItem employedCostItem = GetRootEmployedCostItem();
            if (subAssembly == null)
            {
                employedString = employedCostItem?.ToString() ?? "<Unemployed>";
            }
            else
            {
                employedString = $"'{subAssembly.GetParentCostItemAssembly()?.Code}'";
            }

            return $"{employmentString} '{assemblyCode}' on {employedString}";
        }

        public override Type GetRecordDialogType()
        {
            return typeof(GUI.CostItemAssemblyEmploymentRecordDialog);
        }

        /// <summary>
        /// The base-class entry point passes no obsolete sets, so every child is created fresh.
        /// RefreshChildren uses the overload with sets so that existing children are reused.
        /// </summary>
        protected override void CreateChildren()
        {
            CreateChildren(null, null, null);
        }

        /// <summary>
        /// Does nothing when no assembly is selected. A missing sub-assembly is created only when
        /// the creation target is itself a component of another assembly; an existing one is
        /// repointed at the selected assembly. Mirroring then runs inside batches for
        /// relationships, inputs and calculations, nested within the sub-assembly batch.
        /// </summary>
        private void CreateChildren(LinkedHashSet<CostItemSubAssemblyRelationship> obsoleteRelationships, LinkedHashSet<CostItemAssemblyEmploymentInput> obsoleteInputs, LinkedHashSet<CostItemAssemblyEmploymentCalculation> obsoleteCalculations)
        {
            CostItemAssembly assembly = GetCostItemAssembly();
            if (assembly == null)
            {
                return;
            }

            using (new BatchHelper(mJob, CostItemSubAssemblyFactory.GetFactory()))
            {
                CostItemSubAssembly subAssembly = GetCostItemSubAssembly();
                if (subAssembly == null && mCreationParentOrSibling != null && mCreationParentOrSibling.IsCostItemAssemblyComponent)
                {
                    //If creating a sub assembly and inserting into an existing assembly,
                    //use the source cost item assembly uid to maintain up-to-date-ness of the sub assembly
                    CostItem parent = mCreationInsertBefore ? mCreationParentOrSibling.ParentCostItem : mCreationParentOrSibling;
                    // With insertBefore the target is a sibling, so its parent becomes the
                    // sub-assembly's parent and the target becomes its next sibling. Otherwise the
                    // target is the parent and there is no sibling. The containing assembly is
                    // always the one the target belongs to.
                    CostItem sibling = mCreationInsertBefore ? mCreationParentOrSibling : null;
                    subAssembly = CostItemSubAssemblyFactory.GetFactory().CreateCostItemSubAssembly(mJob, this, mCreationParentOrSibling.GetCostItemAssembly(), parent, sibling);
                }
                else if (subAssembly != null)
                {
                    // Keeps an existing sub-assembly record in step after CostItemAssemblyUID
                    // changes, since DeleteChildren(false) left the record in place.
                    subAssembly.SubordinateCostItemAssemblyUID = assembly.UID;
                }
                
                using (new BatchHelper(mJob, CostItemSubAssemblyRelationshipFactory.GetFactory(), CostItemAssemblyEmploymentInputFactory.GetFactory(), CostItemAssemblyEmploymentCalculationFactory.GetFactory()))
                {
                    CreateEmploymentRelationshipsInputsAndCalculations(assembly, null, subAssembly, null, obsoleteRelationships, obsoleteInputs, obsoleteCalculations);
                }
            }
        }

        /// <summary>
        /// Non-preview cost items are disconnected rather than deleted, with their roots set to the
        /// superior quantity driver, before the base check runs.
        /// </summary>
        protected override bool PreDelete()
        {
            DisconnectEmployedCostItems(true);
            return base.PreDelete();
        }

        /// <summary>
        /// Removes only the preview copy, then all mirrored children including the sub-assembly
        /// record. The real copy was already disconnected in PreDelete.
        /// </summary>
        protected override object[] DeleteEx(object caller)
        {
            DeleteExistingEmployedCostItems(true);
            DeleteChildren(true);

            return null;
        }

        public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
        {
            if (columnInfo.mColumnName == "CostItemAssemblyUID")
            {
                // if the parent of this employment is a subassembly, we want to account for circular references
                // in the choice of casstitemassembly to be employed, so add a filter on the casstitemassembly list
                CostItemSubAssembly subAssembly = GetCostItemSubAssembly();
                if (subAssembly != null)
                {
                    Filter filter = new Filter();
                    filter.AddCondition("UID", Condition.OperatorType.EQUAL, subAssembly.ParentCostItemAssemblyUID).IsLiteral = true;

                    return filter;
                }

            }

            return base.GetValidChoicesFilter(columnInfo);
        }

        /// <summary>
        /// True only when a root is employed, its quantity driver is fixed and the root allows the
        /// driver to change. A missing root or missing driver yields false.
        /// </summary>
        internal bool HasEmployedRootCostItemWithEditableFixedQuantityDriver
        {
            get
            {
                var rootEmployedCostItem = GetRootEmployedCostItem();
                if (rootEmployedCostItem?.QuantityDriver?.IsFixed == true)
                {
                    return rootEmployedCostItem?.CanChangeQuantityDriver ?? false;
                }

                return false;
            }
        }
        
        /// <summary>
        /// Mirrors one assembly level and recurses into its sub-assemblies. A relationship is
        /// created only when a sub-assembly is given, so the top level of a plain employment has a
        /// null relationship, and its child relationships become top-level ones. Every created or
        /// reused input, calculation and relationship is struck from the obsolete sets, leaving
        /// only stale ones for RefreshChildren to delete.
        /// </summary>
        private void CreateEmploymentRelationshipsInputsAndCalculations(CostItemAssembly assembly, CostItemSubAssembly inputValueSourceSubAssembly, CostItemSubAssembly subAssembly, CostItemSubAssemblyRelationship parentRelationship, LinkedHashSet<CostItemSubAssemblyRelationship> obsoleteRelationships, LinkedHashSet<CostItemAssemblyEmploymentInput> obsoleteInputs, LinkedHashSet<CostItemAssemblyEmploymentCalculation> obsoleteCalculations)
        {
            CostItemSubAssemblyRelationship relationship = null;
            IEnumerable<CostItemAssemblyEmploymentInput> employedAssemblyInputs = null;
            if (subAssembly != null)
            {
                relationship = CostItemSubAssemblyRelationshipFactory.GetFactory().CreateCostItemSubAssemblyRelationship(mJob, this, parentRelationship, subAssembly);
                obsoleteRelationships?.Remove(relationship);

                // Existing input values are taken from the source sub-assembly. At the top call
                // the source is null, so nothing is copied at that level.
                employedAssemblyInputs = inputValueSourceSubAssembly?.GetInputs();
            }

            foreach (CostItemAssemblyInput input in assembly.GetInputs())
            {
                // Matches on both the definition input UID and the owning sub-assembly. An input
                // definition reused at two nested levels is therefore matched only to its own
                // level.
                CostItemAssemblyEmploymentInput employedInput = employedAssemblyInputs?.FirstOrDefault(i => i.CostItemAssemblyInputUID == input.UID && i.GetCostItemSubAssembly() == subAssembly);
                CostItemAssemblyEmploymentInput employmentInput = CostItemAssemblyEmploymentInputFactory.GetFactory().CreateOrUpdateCostItemAssemblyEmploymentInput(mJob, this, input, relationship, employedInput);
                obsoleteInputs?.Remove(employmentInput);
            }

            foreach (CostItemAssemblyCalculation calculation in assembly.GetCalculations())
            {
                CostItemAssemblyEmploymentCalculation employedCalculation = CostItemAssemblyEmploymentCalculationFactory.GetFactory().CreateCostItemAssemblyEmploymentCalculation(mJob, this, calculation, relationship);
                obsoleteCalculations?.Remove(employedCalculation);
            }

            foreach (CostItemSubAssembly childSubAssembly in assembly.GetSubordinateCostItemSubAssemblies())
            {
                // The value source is the first child sub-assembly met below the top, and it is
                // passed unchanged to that child's whole subtree. For example, top → S1 → S2 uses
                // S1 as the source at both the S1 and S2 levels.
                CreateEmploymentRelationshipsInputsAndCalculations(childSubAssembly.GetSubordinateCostItemAssembly(), inputValueSourceSubAssembly ?? childSubAssembly, childSubAssembly, relationship, obsoleteRelationships, obsoleteInputs, obsoleteCalculations);
            }
        }
        
        /// <summary>
        /// The root is captured before any item is disconnected, and the items are copied to an
        /// array first. The loop therefore does not depend on how disconnecting changes the query's
        /// results. Position references are then refreshed from the captured root.
        /// </summary>
        internal void DisconnectEmployedCostItems(bool setRootCostItemsToSuperiorQuantityDriver)
        {
            using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
            {
                CostItem rootEmployedCostItem = GetRootEmployedCostItem();
                foreach (CostItem costItem in GetEmployedCostItems().ToArray())
                {
                    costItem.DisconnectFromCostItemAssemblyEmployment(setRootCostItemsToSuperiorQuantityDriver);
                }

                if (rootEmployedCostItem != null)
                {
                    CostItemSubAssemblyFactory.GetFactory().UpdateSubAssemblyPositionReferences(rootEmployedCostItem);
                }
            }
        }

        /// <summary>
        /// Each query is snapshotted with ToArray before deleting, so the factory results are not
        /// enumerated while their objects are removed.
        /// </summary>
        private void DeleteInputsAndCalculations()
        {
            using (new BatchHelper(mJob, CostItemAssemblyEmploymentInputFactory.GetFactory(), CostItemAssemblyEmploymentCalculationFactory.GetFactory()))
            {
                foreach (CostItemAssemblyEmploymentInput input in CostItemAssemblyEmploymentInputFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblyEmploymentUID", base.UID).ToArray())
                {
                    input.Delete(this, true);
                }
                foreach (CostItemAssemblyEmploymentCalculation calculation in CostItemAssemblyEmploymentCalculationFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblyEmploymentUID", base.UID).ToArray())
                {
                    calculation.Delete(this, true);
                }
            }
        }

        private void DeleteSubAssembly()
        {
            CostItemSubAssembly subAssembly = GetCostItemSubAssembly();
            subAssembly?.Delete(this, true);
        }

        /// <summary>
        /// The relationships are read into an array before the batch opens and before any of them
        /// is deleted.
        /// </summary>
        private void DeleteSubAssemblyRelationships()
        {
            var relationships = CostItemSubAssemblyRelationshipFactory.GetFactory().GetCostItemSubAssemblyRelationships(this).ToArray();
            using (new BatchHelper(mJob, CostItemSubAssemblyRelationshipFactory.GetFactory()))
            {
                foreach (CostItemSubAssemblyRelationship relationship in relationships)
                {
                    relationship.Delete(this, true);
                }
            }
        }

        /// <summary>
        /// Inputs and calculations go first, then relationships, then optionally the sub-assembly
        /// record. The CostItemAssemblyUID setter passes false so that the record survives a change
        /// of assembly.
        /// </summary>
        private void DeleteChildren(bool deleteSubAssembly)
        {
            DeleteInputsAndCalculations();
            DeleteSubAssemblyRelationships();
            if (deleteSubAssembly)
            {
                DeleteSubAssembly();
            }
        }

        /// <summary>
        /// Re-syncs children with a possibly changed assembly definition without discarding
        /// matching ones. Existing children are gathered as obsolete; CreateChildren reuses or
        /// creates each child it needs and strikes it off, and whatever remains is deleted. Each
        /// input then has one value field reset by its kind, and every non-database column of
        /// inputs and calculations is re-announced with identical old and new values.
        /// </summary>
        internal void RefreshChildren()
        {
            LinkedHashSet<CostItemSubAssemblyRelationship> obsoleteRelationships = new LinkedHashSet<CostItemSubAssemblyRelationship>(CostItemSubAssemblyRelationshipFactory.GetFactory().GetCostItemSubAssemblyRelationships(this));
            LinkedHashSet<CostItemAssemblyEmploymentInput> obsoleteInputs = new LinkedHashSet<CostItemAssemblyEmploymentInput>(GetInputs());
            LinkedHashSet<CostItemAssemblyEmploymentCalculation> obsoleteCalculations = new LinkedHashSet<CostItemAssemblyEmploymentCalculation>(GetCalculations());

            // Must run before the deletion loops, since only CreateChildren removes still-needed
            // children from the obsolete sets.
            CreateChildren(obsoleteRelationships, obsoleteInputs, obsoleteCalculations);

            foreach (CostItemAssemblyEmploymentInput input in obsoleteInputs)
            {
                input.Delete(this, true);
            }

            foreach (CostItemAssemblyEmploymentCalculation calculation in obsoleteCalculations)
            {
                calculation.Delete(this, true);
            }

            foreach (CostItemSubAssemblyRelationship relationship in obsoleteRelationships)
            {
                relationship.Delete(this, true);
            }

            foreach (CostItemAssemblyEmploymentInput input in GetInputs())
            {
                if (input.IsTableInput)
                {
                    // Table inputs have their numeric value zeroed; other inputs have their table
                    // row cleared.
                    input.NumericValue = 0;
                }
                else
                {
                    input.TableRowUID = Guid.Empty;
                }

                // Refresh all the columns that depend on the newly created children
                foreach (ColumnInfo column in input.Factory.NonDatabaseCommandColumnInfos)
                {
                    object newValue = input.GetPropertyValue(column);
                    input.OnBusinessObjectUpdated(column.mColumnName, newValue, newValue, true);
                }
            }

            // ToList snapshots the calculations before the update notifications run.
            foreach (CostItemAssemblyEmploymentCalculation calculation in GetCalculations().ToList())
            {
                // Refresh all the columns that depend on the newly created children
                foreach (ColumnInfo column in calculation.Factory.NonDatabaseCommandColumnInfos)
                {
                    object newValue = calculation.GetPropertyValue(column);
                    calculation.OnBusinessObjectUpdated(column.mColumnName, newValue, newValue, true);
                }
            }
        }
        
        /// <summary>
        /// Skipped until the object is ready. Sub-assembly input values are pushed before
        /// calculation results are recomputed. An existing preview is rebuilt under the
        /// disconnected root; otherwise a sub-assembly is re-employed for real at its recorded
        /// position. A top-level employment without a preview gets no cost item update here.
        /// </summary>
        internal void UpdateCalculationResultsExistingPreviewAndSubAssemblies()
        {
            if (!IsReady)
            {
                return;
            }

            CostItemAssemblyEmployment[] employments = new CostItemAssemblyEmployment[] { this };
            CostItemAssemblyExpressionEvaluator.UpdateSubAssemblyInputValues(employments);
            CostItemAssemblyExpressionEvaluator.UpdateCalculationResults(employments);

            bool hasExistingPreview = false;
            // A preview counts as existing only when preview-flagged cost items for this
            // employment are present.
            if (GetEmployedCostItems(true).Any())
            {
                hasExistingPreview = true;
                CostItem disconnectedRootCostItem = CostItemFactory.GetFactory().GetRootDisconnectedCostItem(mJob);
                EmployAssemblyWork(disconnectedRootCostItem, false, true);
            }

            CostItemSubAssembly subAssembly = GetCostItemSubAssembly();
            if (subAssembly != null && !hasExistingPreview)
            {
                //If this is a sub assembly and there is no preview already being updated,
                //update the parent's preview
                CostItem parent = subAssembly.GetParentCostItem();
                CostItem nextSibling = subAssembly.GetNextSiblingCostItem();
                // The next sibling wins when present, with insertBefore set to true. For example,
                // parent P with next sibling N inserts before N; with no N, the copy goes under P
                // as a subordinate.
                CostItem parentOrSibling = nextSibling ?? parent;
                bool insertBefore = (nextSibling != null);

                EmployAssemblyWork(parentOrSibling, insertBefore, false);
            }
        }
        #endregion Business Logic

        #region Employment

        /// <summary>
        /// Queues EmployAssemblyWork by name for this job, with the disconnected root as the
        /// target, insertBefore false and isPreview true. No task name is given, unlike a real
        /// employment.
        /// </summary>
        public void RequestCreatePreview()
        {
            CostItem disconnectedRootCostItem = CostItemFactory.GetFactory().GetRootDisconnectedCostItem(mJob);
            BusinessObjectRequestManager.RequestWork(new Job[] {JobAttachedTo}, this, nameof(EmployAssemblyWork), null, new object[] {disconnectedRootCostItem, false, true});
        }

        /// <summary>
        /// Queues a real employment. The task name records the inputs, calculations and target for
        /// the log, and the returned object is cast to bool as EmployAssemblyWork's result.
        /// </summary>
        public bool RequestEmployAssembly(CostItem parentOrSibling, bool insertBefore)
        {
            string taskName = GetEmploymentTaskName(parentOrSibling, insertBefore);

            return (bool)BusinessObjectRequestManager.RequestWork(new Job[] {JobAttachedTo}, this, nameof(EmployAssemblyWork), taskName, new object[] { parentOrSibling, insertBefore, false });
        }

        /// <summary>
        /// Builds log detail such as an 'Inputs:' header with lines like 'Width = 10', a blank
        /// line, then 'Calculations:' with lines like 'Area = 20'. The message reads 'Insert
        /// &lt;assembly&gt; as a sibling of &lt;item&gt;'. The blank separator appears only when
        /// input lines were written first.
        /// </summary>
        private string GetEmploymentTaskName(CostItem parentOrSibling, bool insertBefore)
        {
            var sb = new StringBuilder();

            var inputs = GetInputs();
            if (inputs.Any())
            {
                sb.AppendLine("Inputs:");
                foreach (var input in inputs)
                {
                    sb.AppendLine($"{input.Name} = {input.GetDisplayColumnValue("Value")}");
                }
            }

            var calculations = GetCalculations();
            if (calculations.Any())
            {
                if (sb.Length > 0)
                {
                    sb.AppendLine();
                }

                sb.AppendLine("Calculations:");
                foreach (var calculation in calculations)
                {
                    sb.AppendLine($"{calculation.Name} = {calculation.ResultText}");
                }
            }

            string insertText = insertBefore ? "sibling" : "subordinate";
            string message = string.Format("Insert {0} as a {1} of {2}", GetCostItemAssembly(), insertText, parentOrSibling);

            return BusinessObjectFactory.ConstructFormattedLogEntry(null, message, null, null, null, sb.ToString());
        }

        /// <summary>
        /// Captures, for each dependent cost item, which existing employed items were statically
        /// assigned to it. The key is 'relationship UID|source cost item UID', so the mapping
        /// survives deletion and re-creation of the copy. Returns null for sub-assemblies and when
        /// nothing is employed. Assigned items without a source UID cannot be keyed; when the user
        /// can be told, they are listed in one warning.
        /// </summary>
        private Dictionary<DependentCostItemBase, Dictionary<string, bool>> GetDependentAssignments()
        {
            if (GetCostItemSubAssembly() != null)
            {
                return null;
            }

            IEnumerable<CostItem> existingEmployedCostItems = GetEmployedCostItems(false);
            if (!existingEmployedCostItems.Any())
            {
                return null;
            }

            StringBuilder message = new StringBuilder();
            Dictionary<DependentCostItemBase, Dictionary<string, bool>> result = new Dictionary<DependentCostItemBase, Dictionary<string, bool>>();

            foreach (DependentCostItemBase dependentCostItem in CostItemFactory.GetFactory().GetDependentCostItems(mJob).OfType<DependentCostItemBase>())
            {
                //Get the subjects where the DependentCostItem (dependentCostItem) has been assigned
                HashSet<Guid> assignedCostItemUids = new HashSet<Guid>(DependentAssignmentFactory.GetFactory().GetDependentAssignments(mJob, dependentCostItem)
                    .Where(x => x.SubjectFactory == CostItemFactory.GetFactory() && x.IsStatic)
                    .Select(x => x.SubjectItemUID));

                //Map existing employed costItems, mark which ones were previously assigned
                Dictionary<string, bool> assignmentByCostItem = existingEmployedCostItems
                    .Where(x => (Guid.Empty.Equals(x.CostItemAssemblySourceCostItemUID) == false))
                    .ToDictionary(x => $"{x.CostItemSubAssemblyRelationshipUID}|{x.CostItemAssemblySourceCostItemUID}", x => assignedCostItemUids.Contains(x.UID));
                // ToDictionary above throws if two employed items share the same relationship and
                // source key.
                result.Add(dependentCostItem, assignmentByCostItem);

                // Only dependents with at least one static cost item assignment are checked for
                // items that cannot be carried over.
                if (UIHelper.IsUserInteractionAllowed && assignedCostItemUids.Any())
                {
                    IOrderedEnumerable<CostItem> incompleteAssignmentCostItems = existingEmployedCostItems
                        .Where(x => (Guid.Empty.Equals(x.CostItemAssemblySourceCostItemUID) && assignedCostItemUids.Contains(x.UID)))
                        .OrderBy(x => x);

                    if (incompleteAssignmentCostItems.Any())
                    {
                        message.AppendLine(dependentCostItem.ToString());
                        message.AppendLine(string.Join(Environment.NewLine, incompleteAssignmentCostItems.Select(x => x.Description == null ? $"\t{x}" : $"\t{x} - {x.Description}")));
                        message.AppendLine();
                    }
                }
            }

            if (message.Length > 0)
            {
                string warningMessage = string.Format(UIContent.CostItemAssemblyEmploymentWarningCouldNotPreserveDependentAssignments,
                    UIContent.HumanReadableNameDependentAssignmentFactory, UIContent.ReadableNameDependentCostItem,
                    UIContent.ColumnCaptionInclude
                );

                ErrorHandler.Instance.ShowError(UIContent.Attention, warningMessage, message.ToString());
            }

            return result;
        }

        /// <summary>
        /// Replays the captured map onto the newly employed items. For example, if the old copy of
        /// source item S under relationship R was assigned to dependent D, the new copy with the
        /// same R|S key is assigned to D again; keys not found are left alone. Items and dependents
        /// are visited in HiddenSort order, and each dependent that was touched reloads its subject
        /// items once at the end.
        /// </summary>
        private void SetDependentAssignments(Dictionary<DependentCostItemBase, Dictionary<string, bool>> assignmentsByDependents)
        {
            if (assignmentsByDependents == null)
            {
                return;
            }

            IOrderedEnumerable<CostItem> employedCostItems = GetEmployedCostItems(false).OrderBy(x => x.HiddenSort);
            using (new BatchHelper(mJob, CostItemFactory.GetFactory(), DependentAssignmentFactory.GetFactory()))
            {
                HashSet<DependentCostItemBase> updatedCostItems = new HashSet<DependentCostItemBase>();
                foreach (CostItem costItem in employedCostItems)
                {
                    foreach (KeyValuePair<DependentCostItemBase, Dictionary<string, bool>> pair in assignmentsByDependents
                        .OrderBy(x => x.Key.HiddenSort))
                    {
                        DependentCostItemBase dependent = pair.Key;
                        Dictionary<string, bool> assignmentByCostItem = pair.Value;
                        
                        if (assignmentByCostItem.TryGetValue($"{costItem.CostItemSubAssemblyRelationshipUID}|{costItem.CostItemAssemblySourceCostItemUID}", out bool isAssigned))
                        {
                            dependent.SetIsAssigned(costItem, isAssigned, true);
                            updatedCostItems.Add(dependent);
                        }
                    }
                }

                foreach (DependentCostItemBase dependent in updatedCostItems.OrderBy(x => x.HiddenSort))
                {
                    dependent.LoadSubjectItems(false);
                }
            }
        }

        /// <summary>
        /// Set only while EmployAssemblyWork runs and cleared in its finally block, so both read
        /// false outside a running employment.
        /// </summary>
        internal bool IsEmploymentInProgress { get; private set; }
        internal bool IsPreviewInProgress { get; private set; }

        /// <summary>
        /// Copies the entire structure and results of existing calculations and sub assemblies
        /// and places the root next to a given cost item.
        /// 
        /// If the assembly does not validate as employable (unless isPreview is true), this method will
        /// return false and display an error.
        /// </summary>
        /// <param name="parentOrSibling">the parent or sibling to place this assembly near</param>
        /// <param name="insertBefore">when true, place the assembly as a sibling of the wanted parent; 
        ///     when false, make it a child of the given parent.</param>
        /// <param name="isPreview">Set to true to copy the assembly, ignoring conditions; if changes are later made to the
        /// preview, it will be up to the user to delete the existing preview and to re-employ the assembly.</param>
        /// <returns>true when successfully employed, false otherwise.</returns>
        private bool EmployAssemblyWork(CostItem parentOrSibling, bool insertBefore, bool isPreview)
        {
            string errorMessage = null;
            // A preview skips validation entirely, leaving errorMessage null. Dependent
            // assignments are captured before any copy is deleted, because their keys are read
            // from the existing items.
            bool result = (isPreview || ValidateEmployment(parentOrSibling, insertBefore, out errorMessage));
            var assignmentsByDependent = (isPreview ? null : GetDependentAssignments());

            // Change processing is suspended for the whole operation and resumed in the finally
            // block, even when an exception escapes.
            CostItemAssemblyChangeHandler costItemAssemblyChangeHandler = CostItemAssemblyFactory.GetFactory().GetCostItemAssemblyChangeHandler(mJob);

            CostItem employmentRootCostItem = null;
            try
            {
                costItemAssemblyChangeHandler.SuspendProcessing();

                //The following flag is used by this object's delete handler.
                //That handler may run in response to the deletion of an employed cost item.
                IsEmploymentInProgress = true;
                IsPreviewInProgress = isPreview;
                
                //Pay Items will be needed to apply the pay rates
                using (new BatchHelper(mJob, PayItemServices.PayItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
                {
                    if (result)
                    {
                        // Deleting the old copy can fail when the user cancels the deletion. In
                        // that case result turns false and nothing new is employed.
                        result = DeleteExistingEmployedCostItems(isPreview, out bool existingCostItemWasDeleted, out CostItem nextSibling);
                        if (result && !isPreview)
                        {
                            // A real employment also discards any preview copy.
                            DeleteExistingEmployedCostItems(true);

                            //Some FormPayItems might have been using the previously existing employed cost item as a reference for relative position.
                            //Use that cost item's position to determine the location of the new assembly
                            if (nextSibling?.IsCostItemAssemblyEmployment == true && GetCostItemSubAssembly() != null)
                            {
                                // For example, if the deleted root was followed by another
                                // employment's item, the new sub-assembly root is inserted before
                                // that item instead of at the requested target.
                                parentOrSibling = nextSibling;
                                insertBefore = true;
                            }
                        }
                    }
                    else if (!isPreview)
                    {
                        // When validation fails for a sub-assembly, its real copy is removed. The
                        // failure is collected for a combined message only if a copy was actually
                        // deleted and the user can be told.
                        CostItemSubAssembly subAssembly = GetCostItemSubAssembly();
                        if (subAssembly != null)
                        {
                            DeleteExistingEmployedCostItems(false, out bool existingPreviewWasDeleted, out CostItem nextSibling);
                            if (existingPreviewWasDeleted && UIHelper.IsUserInteractionAllowed)
                            {
                                AccumulateSubAssemblyEmploymentValidationError(subAssembly, errorMessage);
                            }
                        }
                    }
                }

                if (result)
                {
                    CostItemSubAssemblyRelationship rootRelationship = CostItemSubAssemblyRelationshipFactory.GetFactory().GetTopLevelCostItemSubAssemblyRelationship(this);
                    // Copies the whole hierarchy starting from the root relationship.
                    // EmployAssemblyComponents skips the condition check when that relationship is
                    // null.
                    employmentRootCostItem = EmployAssemblyComponents(GetCostItemAssembly(), parentOrSibling, insertBefore, isPreview, rootRelationship, true);

                    if (!isPreview)
                    {
                        using (new BatchHelper(mJob, CostItemAssemblyEmploymentInputFactory.GetFactory()))
                        {
                            foreach (var input in GetInputs())
                            {
                                // Inputs are marked employed only after a real copy exists.
                                input.IsEmployed = true;
                            }
                        }

                        //From this point on, created cost items will not be preview
                        IsDelta = false;
                    }
                }
            }
            finally
            {
                if (result)
                {
                    // Assignments are restored only on success. For previews the map is null, so
                    // SetDependentAssignments returns at once.
                    SetDependentAssignments(assignmentsByDependent);
                }

                IsPreviewInProgress = false;
                IsEmploymentInProgress = false;

                // Only a real sub-assembly employment refreshes position references and
                // re-announces WbsCode from the new root.
                if (!isPreview && employmentRootCostItem != null)
                {
                    CostItemSubAssembly subAssembly = GetCostItemSubAssembly();
                    if (subAssembly != null)
                    {
                        CostItemSubAssemblyFactory.GetFactory().UpdateSubAssemblyPositionReferences(employmentRootCostItem);
                        subAssembly.OnBusinessObjectUpdated("WbsCode", employmentRootCostItem.ReadableWbsCode);
                    }
                }

                costItemAssemblyChangeHandler.ResumeProcessing();
            }

            return result;
        }

        /// <summary>
        /// Queues the error rather than showing it. The detail reads, for example, 'Sub1:' followed
        /// by ' &lt;reason&gt;' on the next line, or just 'Sub1' when there is no reason. The
        /// delegate returns the built text on demand.
        /// </summary>
        private void AccumulateSubAssemblyEmploymentValidationError(CostItemSubAssembly subAssembly, string validationErrorMessage)
        {
            string message = string.Format(UIContent.CostItemAssemblyErrorCannotEmploySubAssembly,
                UIContent.HumanReadableNameCostItemSubAssemblyFactory);

            StringBuilder detailMessage = new StringBuilder();
            detailMessage.Append(subAssembly.ToString());
            if (validationErrorMessage != null)
            {
                detailMessage.AppendLine(":");
                detailMessage.Append(" " + validationErrorMessage);
            }

            detailMessage.AppendLine();

            ErrorHandler.Instance.AccumulateMessage(null, UIContent.Attention, message,
                delegate { return detailMessage.ToString(); });
        }

        /// <summary>
        /// Employs an assembly or sub assembly of this assembly (including sub assemblies of its sub assemblies, etc)
        /// </summary>
        /// <param name="parentRelationship">sub assembly to employ, or null if the main assembly is being employed</param>
        private CostItem EmployAssemblyComponents(CostItemAssembly assembly, CostItem parentOrSibling, bool insertBefore, bool isPreview, CostItemSubAssemblyRelationship parentRelationship, bool isRootOfEmployment)
        {
            // A null relationship means the main assembly, which has no condition. A failing
            // condition skips this level and its whole subtree, and the recursive caller ignores
            // the null return.
            if (parentRelationship != null && !ValidateSubAssemblyEmployment(isPreview, parentRelationship, isRootOfEmployment))
            {
                return null;
            }

            //Create an employed hierarchy mapping every component in the assembly
            CostItem copiedRootCostItem;
            using (new BatchHelper(mJob, PayItemServices.PayItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
            {
                // Batched with the pay item and employment factories, as in EmployAssemblyWork.
                copiedRootCostItem = assembly.GetRootCostItem().CopyToEmployCostItemAssembly(this, parentRelationship, parentOrSibling, insertBefore);
            }

            //Connect any links requiring an employed reference to the new cost items
            Dictionary<CostItemAssemblyCalculationLink, string> linkResults = GetCalculationLinkResults(parentRelationship);
            // Link targets are redirected to the new copies, using the results of this level's
            // calculations.
            CostItemAssemblyCalculationLinkFactory.GetFactory().UpdateLinkedBusinessObjects(
                linkResults.Keys, linkResults, this, isPreview, copiedRootCostItem);

            // Sort the sub assemblies by their employment order.
            IEnumerable<CostItemSubAssemblyRelationship> subAssemblyRelationships = (parentRelationship != null) ? parentRelationship.GetChildCostItemSubAssemblyRelationships() : GetTopLevelCostItemSubAssemblyRelationships(out bool isCostItemAssemblyDefinition);
            // Child sub-assemblies are placed in the order of their parent employment's hidden
            // sort.
            subAssemblyRelationships = subAssemblyRelationships.OrderBy(relationship => relationship.GetCostItemSubAssembly().GetParentCostItemAssemblyEmployment().GetHiddenSort());

            //Recursively employ subordinate sub assemblies to the newly created hierarchy
            foreach (CostItemSubAssemblyRelationship current in subAssemblyRelationships)
            {
                CostItemSubAssembly subAssembly = current.GetCostItemSubAssembly();
                // Placement is found in the new copy by matching CostItemAssemblySourceCostItemUID
                // against source items. The sub-assembly's next sibling is tried first, then each
                // later sibling in turn, then the parent. Example: source siblings X and Y follow
                // the sub-assembly and only Y was copied, so it is inserted before Y's copy. If
                // neither was copied, insertBefore becomes false and it goes under the parent's
                // copy.
                CostItem parentSource = subAssembly.GetParentCostItem();
                CostItem nextSiblingSource = subAssembly.GetNextSiblingCostItem();
                bool nextSiblingSourceSpecified = (nextSiblingSource != null);

                CostItem subAssemblyEmploymentParentOrSibling = null;
                while (subAssemblyEmploymentParentOrSibling == null && nextSiblingSource != null)
                {
                    subAssemblyEmploymentParentOrSibling =
                        copiedRootCostItem.FindChildInclusive(child => child.CostItemAssemblySourceCostItemUID == nextSiblingSource.UID);

                    if (subAssemblyEmploymentParentOrSibling == null)
                    {
                        nextSiblingSource = nextSiblingSource.Next;
                        if (nextSiblingSource == null)
                        {
                            nextSiblingSourceSpecified = false;
                        }
                    }
                }

                //If the reference was not specified or we couldn't find a sibling,
                //default to the logical parent
                if (subAssemblyEmploymentParentOrSibling == null)
                {
                    subAssemblyEmploymentParentOrSibling =
                        copiedRootCostItem.FindChildInclusive(child => child.CostItemAssemblySourceCostItemUID == parentSource.UID);
                }

                if (subAssemblyEmploymentParentOrSibling == null)
                {//Since the cost item tree was created under this object's control,
                    //this should not happen; handling it gracefully since we don't have to do anything here if it fails
                    LogManager.Log(Level.Error, $"Could not find employed parent or sibling for {subAssembly}.  Sub assembly will not be employed.");
                    continue;
                }

                // Recursion passes false as isRootOfEmployment, so preview validation of inputs
                // applies at every nested level.
                EmployAssemblyComponents(subAssembly.GetSubordinateCostItemAssembly(), subAssemblyEmploymentParentOrSibling, nextSiblingSourceSpecified, isPreview, current,
                    false);
            }

            return copiedRootCostItem;
        }

        /// <summary>
        /// Starts from the relationship's employment condition. Only in preview are visibilities
        /// updated; below the root, input, table row and calculation errors also turn the result
        /// false there. A real employment relies on the condition alone.
        /// </summary>
        private bool ValidateSubAssemblyEmployment(bool isPreview, CostItemSubAssemblyRelationship parentRelationship, bool isRootOfEmployment)
        {
            bool result = CostItemAssemblyExpressionEvaluator.GetSubAssemblyEmploymentConditionResult(parentRelationship);

            if (isPreview)
            {
                UpdateSubAssemblyPreviewInputAndCalculationVisibility(result, parentRelationship);

                if (!isRootOfEmployment)
                {
                    //Validate the calculated Inputs and calculations just to raise awareness of the reason why it is not employed. 
                    //Do not do this for the root assembly
                    ValidationResult validationResult = null;
                    foreach (CostItemAssemblyEmploymentInput input in parentRelationship.GetInputs())
                    {
                        input.ValidateValue(input.Value, ref validationResult);
                        CostItemAssemblyEmploymentInput.ValidateTableRow(input, input.GetTableRow(), ref validationResult);
                    }

                    foreach (CostItemAssemblyEmploymentCalculation calculation in parentRelationship.GetCalculations())
                    {
                        calculation.GetCalculation().ValidateResult(calculation.ResultText, ref validationResult);
                    }

                    // A null validation result counts as containing no errors.
                    if (true.Equals(validationResult?.ContainsErrors))
                    {
                        result = false;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Applies to the relationship and every descendant. Calculations follow isEmployed in both
        /// directions, while inputs are only ever hidden here and never shown.
        /// </summary>
        private void UpdateSubAssemblyPreviewInputAndCalculationVisibility(bool isEmployed, CostItemSubAssemblyRelationship parentRelationship)
        {
            using (new BatchHelper(parentRelationship.JobAttachedTo, CostItemAssemblyEmploymentInputFactory.GetFactory()))
            using (new BatchHelper(parentRelationship.JobAttachedTo, CostItemAssemblyEmploymentCalculationFactory.GetFactory()))
            {
                List<CostItemSubAssemblyRelationship> relationships = new List<CostItemSubAssemblyRelationship>();
                RecurseAddChildSubAssemblyRelationships(parentRelationship, relationships);

                foreach (CostItemSubAssemblyRelationship childRelationship in relationships)
                {
                    if (!isEmployed)
                    {
                        foreach (CostItemAssemblyEmploymentInput input in childRelationship.GetInputs())
                        {
                            input.IsVisible = false;
                        }
                    }

                    foreach (CostItemAssemblyEmploymentCalculation calculation in childRelationship.GetCalculations())
                    {
                        calculation.IsVisible = isEmployed;
                    }
                }
            }
        }

        /// <summary>
        /// Queues the one-argument DeleteExistingEmployedCostItems overload by name, with isPreview
        /// true.
        /// </summary>
        public void RequestDeletePreview()
        {
            BusinessObjectRequestManager.RequestWork(new[] {mJob}, this, nameof(DeleteExistingEmployedCostItems), null, new object[] {true});
        }

        private bool DeleteExistingEmployedCostItems(bool isPreview)
        {
            return DeleteExistingEmployedCostItems(isPreview, out _, out _);
        }

        /// <summary>
        /// Deletes the root of the chosen copy. The next sibling is read before deletion, so
        /// EmployAssemblyWork can reuse the old position. With no copy, result is true and nothing
        /// is deleted; a BusinessObjectDeleteException makes result false.
        /// </summary>
        private bool DeleteExistingEmployedCostItems(bool isPreview, out bool wasExistingCostItemDeleted, out CostItem nextSiblingToRoot)
        {
            bool result = true;
            CostItem rootCostItem = GetRootEmployedCostItem(isPreview);
            wasExistingCostItemDeleted = false;
            nextSiblingToRoot = rootCostItem?.Next;
            
            if (rootCostItem != null)
            {
                using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
                {
                    try
                    {
                        // Delete may ask the user to confirm, so IsDeleted is read afterwards to
                        // report whether deletion actually happened.
                        rootCostItem.Delete(this, true);
                        wasExistingCostItemDeleted = rootCostItem.IsDeleted;
                    }
                    catch (BusinessObjectDeleteException)
                    {//The user cancelled, did not confirm non compatible pay rates
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Validates that this assembly may be employed near the given cost item
        /// </summary>
        /// <param name="parentOrSibling">the parent or sibling to place this assembly near</param>
        /// <param name="insertBefore">when true, place the assembly as a sibling of the wanted parent; 
        /// when false, make it a child of the given parent.</param>
        public bool ValidateEmployment(CostItem parentOrSibling, bool insertBefore)
        {
            string errorMessage;
            bool result = ValidateEmployment(parentOrSibling, insertBefore, out errorMessage);

            return result;
        }  

        /// <summary>
        /// Checks in a fixed order and stops at the first failure. A target and an assembly must
        /// exist, and the target must accept a sibling or subordinate as requested. Every input
        /// value, table row and calculation result must validate, and any existing root must be
        /// deletable because employment replaces it. Messages are shown only off the business
        /// object thread and when user interaction is allowed; errorMessage is set either way.
        /// </summary>
        public bool ValidateEmployment(CostItem parentOrSibling, bool insertBefore, out string errorMessage)
        {
            errorMessage = null;
            bool displayMessage = !BusinessObjectFactory.IsBusinessObjectThread && UIHelper.IsUserInteractionAllowed;
            // A missing target and a missing assembly share the same message.
            if (parentOrSibling == null || GetCostItemAssembly() == null)
            {
                errorMessage = UIContent.CostItemAssemblyEmploymentErrorCannotInsert;
                if (displayMessage)
                {
                    ErrorHandler.Instance.ShowError(UIContent.Attention, errorMessage, null);
                }

                return false;
            }

            if (insertBefore && !parentOrSibling.CanInsertBefore)
            {
                errorMessage = UIContent.CostItemAssemblyEmploymentErrorCannotInsert;
                if (displayMessage)
                {
                    ErrorHandler.Instance.ShowError(UIContent.Attention, errorMessage, null);
                }

                return false;
            }

            if (!insertBefore && !parentOrSibling.CanInsertSubordinate)
            {
                errorMessage = UIContent.CostItemAssemblyEmploymentErrorCannotInsertSubordinate;
                if (displayMessage)
                {
                    ErrorHandler.Instance.ShowError(UIContent.Attention, errorMessage, null);
                }

                return false;
            }

            ValidationResult inputValidationResult = null;
            foreach (CostItemAssemblyEmploymentInput input in GetInputs())
            {
                input.ValidateValue(input.Value, ref inputValidationResult);
                CostItemAssemblyEmploymentInput.ValidateTableRow(input, input.GetTableRow(), ref inputValidationResult);
            }

            foreach (CostItemAssemblyEmploymentCalculation calculation in GetCalculations())
            {
                calculation.GetCalculation().ValidateResult(calculation.ResultText, ref inputValidationResult);
            }

            if (true.Equals(inputValidationResult?.ContainsErrors))
            {
                errorMessage = inputValidationResult.ErrorMessage;
                if (displayMessage)
                {
                    ErrorHandler.Instance.ShowValidationError(inputValidationResult);
                }

                return false;
            }

            CostItem rootEmployedCostItem = GetRootEmployedCostItem();
            if (rootEmployedCostItem != null)
            {
                try
                {
                    rootEmployedCostItem.VerifyCanBeDeleted();
                }
                catch (BusinessObjectDeleteException exception)
                {
                    // The returned text joins the message and the detail with a newline and a
                    // leading space.
                    errorMessage = exception.Message + Environment.NewLine + $" {exception.DetailedMessage}";

                    if (displayMessage)
                    {
                        ErrorHandler.Instance.ShowError(UIContent.Attention, exception.Message, exception.DetailedMessage);
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves a link's source object to its counterpart in this employment's copy. The
        /// matching cost item or employment must carry this employment's UID, match the preview
        /// state, and lie within the given root's subtree, the root itself included. Other object
        /// kinds and unmatched sources return null.
        /// </summary>
        internal BusinessObject GetEmployedCalculationLinkedBusinessObject(CostItemAssemblyCalculationLink link, bool isPreview, CostItem employedRootCostItem)
        {
            BusinessObject linkedBusinessObject = link.GetLinkedBusinessObject();
            if (linkedBusinessObject is CostItem)
            {
                return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblySourceCostItemUID", linkedBusinessObject.UID)
                    .OfType<CostItem>()
                    .Where(x => x.CostItemAssemblyEmploymentUID == UID)
                    .Where(x => x.IsCostItemAssemblyEmploymentPreview == isPreview)
                    .Where(x => x == employedRootCostItem || employedRootCostItem.IsParentOf(x))
                    .FirstOrDefault();
            }

            if (linkedBusinessObject is Employment)
            {
                return EmploymentFactory.GetFactory().GetBusinessObjects(mJob, "CostItemAssemblySourceEmploymentUID", linkedBusinessObject.UID)
                    .OfType<Employment>()
                    .Where(x => x.CostItemAssemblyEmploymentUID == UID)
                    .Where(x => x.CostItem.IsCostItemAssemblyEmploymentPreview == isPreview)
                    .Where(x => x.CostItem == employedRootCostItem || employedRootCostItem.IsParentOf(x.CostItem))
                    .FirstOrDefault();
            }

            return null;
        }
        #endregion Employment

        #region Members

        /// <summary>
        /// Set only by the creation constructor and read by CreateChildren to decide where a new
        /// sub-assembly goes.
        /// </summary>
        private CostItem mCreationParentOrSibling;

        /// <summary>
        /// True means mCreationParentOrSibling is a sibling to insert before; false means it is the
        /// parent.
        /// </summary>
        private bool mCreationInsertBefore;
        #endregion Members

    }
}
