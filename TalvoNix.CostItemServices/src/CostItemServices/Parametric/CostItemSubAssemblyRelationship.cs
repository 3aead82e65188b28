/*
 * Stores one node in a tree of sub-assembly links. Each record keeps three UIDs: the top-level
 * employment that owns the whole tree, the parent record (Guid.Empty at the root), and the
 * sub-assembly it points at. Related objects are not held in memory. Each navigation method
 * resolves a stored UID, or queries by this record's UID, through a singleton factory for the same
 * job. Deleting a record deletes its child records and every input and calculation keyed on its
 * UID. The nested factory creates records from a CreateCommand and a GetCommand that carry the
 * same three UIDs.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.Parametric
{
    /// <summary>
    /// Defines the relationship between two CostItemSubAssemblies. Used to define hierarchic cost item assemblies and pass variables down.
    /// </summary>
    [Serializable]
    public class CostItemSubAssemblyRelationship : BusinessObject
    {
        /// <summary>
        /// Parameterless instance passed by CostItemSubAssemblyRelationshipFactory.Initialize to
        /// Init, together with the table name.
        /// </summary>
        protected internal CostItemSubAssemblyRelationship()
            : base()
        {
        }

        /// <summary>
        /// Builds a new record. Employment and subAssembly are dereferenced here, so both must be
        /// non-null; a null parent makes the record a root of its tree.
        /// </summary>
        protected internal CostItemSubAssemblyRelationship(Job job
            , CostItemAssemblyEmployment employment
            , CostItemSubAssemblyRelationship parent
            , CostItemSubAssembly subAssembly
            , CostItemSubAssemblyRelationshipFactory factory)
            : base(job, factory)
        {
            TopLevelCostItemAssemblyEmploymentUID = employment.UID;
            // Guid.Empty is the root marker: GetParentSubAssemblyRelationship resolves it, and the
            // walk in GetSubAssemblyHierarchyCode ends when that lookup yields null.
            ParentCostItemSubAssemblyRelationshipUID = parent?.UID ?? Guid.Empty;
            CostItemSubAssemblyUID = subAssembly.UID;
        }

        /// <summary>
        /// Rebuilds a stored record from its column values; CreateExistingBusinessObject calls it
        /// when loading.
        /// </summary>
        protected internal CostItemSubAssemblyRelationship(Job job, object[] columnValues, CostItemSubAssemblyRelationshipFactory factory)
            : base(job, columnValues, factory)
        { }

        /// <summary>
        /// The query results are copied with ToArray before any deletes run, so removing objects
        /// does not change a sequence that is still being enumerated. Child records go first, then
        /// the inputs and calculations whose CostItemSubAssemblyRelationshipUID equals this UID.
        /// </summary>
        protected override object[] DeleteEx(object caller)
        {
            // Delete all children
            foreach (CostItemSubAssemblyRelationship relationship in GetChildCostItemSubAssemblyRelationships().ToArray())
            {
                // This record is passed as the caller for each child it deletes.
                relationship.Delete(this, true);
            }

            // Delete all inputs that applied to this relationship
            using (var batchHelper = new BatchHelper(mJob, CostItemAssemblyEmploymentInputFactory.GetFactory()))
            {
                // The input deletes run inside a BatchHelper scope for the input factory; the
                // scope is disposed when the loop ends.
                foreach (var input in CostItemAssemblyEmploymentInputFactory.GetFactory().GetBusinessObjects(mJob, "CostItemSubAssemblyRelationshipUID", UID).OfType<CostItemAssemblyEmploymentInput>().ToArray())
                {
                    input.Delete(this, true);
                }
            }

            // Delete all calculations that applied to this relationship
            using (var batchHelper = new BatchHelper(mJob, CostItemAssemblyEmploymentCalculationFactory.GetFactory()))
            {
                // Same pattern as the inputs, but with its own BatchHelper scope for the
                // calculation factory.
                foreach (var calculation in CostItemAssemblyEmploymentCalculationFactory.GetFactory().GetBusinessObjects(mJob, "CostItemSubAssemblyRelationshipUID", UID).OfType<CostItemAssemblyEmploymentCalculation>().ToArray())
                {
                    calculation.Delete(this, true);
                }
            }

            return null;
        }

        public override string ToString()
        {
            // For example, a record whose chain of codes is A, B and C reads as its ReadableName
            // followed by 'A.B.C'.
            return ReadableName + " '" + GetSubAssemblyHierarchyCode() + "'";
        }

        #region Database Fields

        /// <summary>
        /// The UID of the first <see cref="CostItemAssemblyEmployment"/> instance, shared between all children within the entire CostItemSubAssemblyRelationship tree.
        /// </summary>
        [DatabaseColumn("TopLevelCostItemAssemblyEmploymentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyEmploymentFactory", IsOwner = true)]
        public Guid TopLevelCostItemAssemblyEmploymentUID
        {
            // UID of the top-level employment, copied unchanged from parent to child when the tree
            // is built; GetCostItemSubAssemblyRelationships in the factory filters on this column.
            get { return GetColumnGuid("TopLevelCostItemAssemblyEmploymentUID"); }
            set { SetColumnValueDirect("TopLevelCostItemAssemblyEmploymentUID", value); }
        }

        /// <summary>
        /// The UID of the <see cref="CostItemSubAssemblyRelationship"/> instance for this instance's parent, defaulting to <see cref="Guid.Empty"/>.
        /// </summary>
        [DatabaseColumn("ParentCostItemSubAssemblyRelationshipUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemSubAssemblyRelationshipFactory", IsOwner = true)]
        public Guid ParentCostItemSubAssemblyRelationshipUID
        {
            // Guid.Empty here means the record has no parent.
            // GetChildCostItemSubAssemblyRelationships in the factory filters on this column.
            get { return GetColumnGuid("ParentCostItemSubAssemblyRelationshipUID"); }
            set { SetColumnValueDirect("ParentCostItemSubAssemblyRelationshipUID", value); }
        }

        /// <summary>
        /// The UID of the <see cref="CostItemAssembly"/> referenced by this instance.
        /// </summary>
        [DatabaseColumn("CostItemSubAssemblyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemSubAssemblyFactory", IsOwner = true)]
        public Guid CostItemSubAssemblyUID
        {
            get { return GetColumnGuid("CostItemSubAssemblyUID"); }
            set { SetColumnValueDirect("CostItemSubAssemblyUID", value); }
        }

        #endregion

        /// <summary>
        /// Gets a dotted hierarchy of the CostItemAssembly Codes that make up this CostItemSubAssemblyRelationship tree.
        /// </summary>
        public string GetSubAssemblyHierarchyCode()
        {
            // Walks from this record up to the root, prepending codes so the root's code ends up
            // first. Trace for root A, middle B, this C: "C", then ".C", then "B.C", then ".B.C",
            // then "A.B.C". A null code inserts nothing, and while the builder is still empty no
            // dot is added.
            CostItemSubAssemblyRelationship current = this;
            var sb = new StringBuilder();
            while (current != null)
            {
                if (sb.Length > 0)
                {
                    sb.Insert(0, ".");
                }
                sb.Insert(0, current.GetCostItemSubAssembly()?.GetSubordinateCostItemAssembly()?.Code);
                current = current.GetParentSubAssemblyRelationship();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the top level <see cref="CostItemAssemblyEmployment"/> for this instance.
        /// </summary>
        /// <returns>The top level <see cref="CostItemAssemblyEmployment"/>.</returns>
        public CostItemAssemblyEmployment GetTopLevelCostItemAssemblyEmployment()
        {
            // Resolves the stored employment UID through the employment factory, within this
            // record's job.
            return CostItemAssemblyEmploymentFactory.GetFactory().GetCostItemAssemblyEmployment(mJob, TopLevelCostItemAssemblyEmploymentUID);
        }

        /// <summary>
        /// Gets the parent <see cref="CostItemSubAssemblyRelationship"/> or <c>null</c> if <see cref="ParentCostItemSubAssemblyRelationshipUID"/> equals <see cref="Guid.Empty"/>.
        /// </summary>
        /// <returns>The parent <see cref="CostItemSubAssemblyRelationship"/> or <c>null</c>.</returns>
        public CostItemSubAssemblyRelationship GetParentSubAssemblyRelationship()
        {
            // For a root record this is a lookup of Guid.Empty.
            return CostItemSubAssemblyRelationshipFactory.GetFactory().GetCostItemSubAssemblyRelationship(mJob, ParentCostItemSubAssemblyRelationshipUID);
        }

        /// <summary>
        /// Gets the <see cref="CostItemSubAssemblyRelationship"/> instances whose <see cref="ParentCostItemSubAssemblyRelationshipUID"/> match this instance.
        /// </summary>
        /// <returns>The child <see cref="CostItemSubAssemblyRelationship"/> instances.</returns>
        public IEnumerable<CostItemSubAssemblyRelationship> GetChildCostItemSubAssemblyRelationships()
        {
            // Delegates to the factory, which filters on ParentCostItemSubAssemblyRelationshipUID
            // equal to this UID.
            return CostItemSubAssemblyRelationshipFactory.GetFactory().GetChildCostItemSubAssemblyRelationships(this);
        }

        /// <summary>
        /// Gets the <see cref="CostItemSubAssembly"/> instance corresponding to the <see cref="CostItemSubAssemblyUID"/> value.
        /// </summary>
        public CostItemSubAssembly GetCostItemSubAssembly()
        {
            return CostItemSubAssemblyFactory.GetFactory().GetCostItemSubAssembly(mJob, CostItemSubAssemblyUID);
        }

        /// <summary>
        /// Gets the <see cref="CostItemAssemblyEmploymentInput"/> instances whose <see cref="CostItemSubAssemblyRelationshipUID"/> match this instance.
        /// </summary>
        /// <returns>The applicable <see cref="CostItemAssemblyEmploymentInput"/> instances.</returns>
        public IEnumerable<CostItemAssemblyEmploymentInput> GetInputs()
        {
            // OfType is deferred, so the factory query runs each time the result is enumerated.
            // DeleteEx makes a ToArray copy for that reason.
            return CostItemAssemblyEmploymentInputFactory.GetFactory().GetBusinessObjects(mJob, "CostItemSubAssemblyRelationshipUID", UID).OfType<CostItemAssemblyEmploymentInput>();
        }

        /// <summary>
        /// Gets the <see cref="CostItemAssemblyEmploymentCalculation"/> instances whose <see cref="CostItemSubAssemblyRelationshipUID"/> match this instance.
        /// </summary>
        /// <returns>The applicable <see cref="CostItemAssemblyEmploymentCalculation"/> instances.</returns>
        public IEnumerable<CostItemAssemblyEmploymentCalculation> GetCalculations()
        {
            return CostItemAssemblyEmploymentCalculationFactory.GetFactory().GetBusinessObjects(mJob, "CostItemSubAssemblyRelationshipUID", UID).OfType<CostItemAssemblyEmploymentCalculation>();
        }


        ////////////////////////////////////////////////////////////////////////////////////////////////////
        // STATIC METHODS
        ////////////////////////////////////////////////////////////////////////////////////////////////////
        #region Static Methods

        internal static void RecurseAddChildSubAssemblyRelationships(CostItemSubAssemblyRelationship relationship, List<CostItemSubAssemblyRelationship> relationships)
        {
            // Depth-first, pre-order: the record is added before its subtree. For root R with
            // children X and Y, where X has child Z, the list receives R, X, Z, Y.
            relationships.Add(relationship);
            var subRelationships = relationship.GetChildCostItemSubAssemblyRelationships();
            foreach (var subRelationship in subRelationships)
            {
                RecurseAddChildSubAssemblyRelationships(subRelationship, relationships);
            }
        }

        #endregion
    }

    /// <summary>
    /// Singleton factory that loads and creates relationship records and answers queries by owner
    /// employment or by parent.
    /// </summary>
    public class CostItemSubAssemblyRelationshipFactory : BusinessObjectFactory, ILockedFactory
    {
        /// <summary>
        /// Built eagerly in the static field, so GetFactory returns the same instance. Initialize
        /// binds it to the prototype and the table name.
        /// </summary>
        private static readonly CostItemSubAssemblyRelationshipFactory mInstance = new CostItemSubAssemblyRelationshipFactory();

        public static void Initialize()
        {
            mInstance.Init(new CostItemSubAssemblyRelationship(), "CostItemSubAssemblyRelationships");
        }

        private CostItemSubAssemblyRelationshipFactory()
            : base()
        {
        }

        public static CostItemSubAssemblyRelationshipFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// No default relationship is produced for a job.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        /// <summary>
        /// CreateBusinessObject receives a CreateCommand that builds the record and a GetCommand
        /// holding the same three UIDs as column values.
        /// </summary>
        public CostItemSubAssemblyRelationship CreateCostItemSubAssemblyRelationship(Job job, CostItemAssemblyEmployment employment, CostItemSubAssemblyRelationship parent, CostItemSubAssembly subAssembly)
        {
            return (CostItemSubAssemblyRelationship)CreateBusinessObject(job, new CreateCommand(job, employment, parent, subAssembly), new GetCommand(employment, parent, subAssembly));
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new CostItemSubAssemblyRelationship(job, columnValues, this);
        }

        public CostItemSubAssemblyRelationship GetCostItemSubAssemblyRelationship(Job job, Guid UID)
        {
            return (CostItemSubAssemblyRelationship)GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Finds the root relationship for an employment that has a sub-assembly: parent is null,
        /// so the parent column is matched against Guid.Empty. Returns null when the employment has
        /// no sub-assembly.
        /// </summary>
        public CostItemSubAssemblyRelationship GetTopLevelCostItemSubAssemblyRelationship(CostItemAssemblyEmployment subAssemblyEmployment)
        {
            var subAssembly = subAssemblyEmployment.GetCostItemSubAssembly();
            if (subAssembly == null)
            {
                return null;
            }
            return (CostItemSubAssemblyRelationship)GetBusinessObject(subAssemblyEmployment.JobAttachedTo, new GetCommand(subAssemblyEmployment, null, subAssembly));
        }

        /// <summary>
        /// Gets the <see cref="CostItemSubAssemblyRelationship"/> instances whose <see cref="CostItemSubAssemblyRelationship.TopLevelCostItemAssemblyEmploymentUID"/> match the supplied <see cref="CostItemAssemblyEmployment"/> instance.
        /// </summary>
        /// <param name="employment">The <see cref="CostItemAssemblyEmployment"/> instance being queried.</param>
        /// <returns>The applicable <see cref="CostItemSubAssemblyRelationship"/> instances.</returns>
        public IEnumerable<CostItemSubAssemblyRelationship> GetCostItemSubAssemblyRelationships(CostItemAssemblyEmployment employment)
        {
            // Returns every record in the tree owned by this employment, at all depths.
            return base.GetBusinessObjects(employment.JobAttachedTo, "TopLevelCostItemAssemblyEmploymentUID", employment.UID).OfType<CostItemSubAssemblyRelationship>();
        }

        /// <summary>
        /// Gets the <see cref="CostItemSubAssemblyRelationship"/> instances whose <see cref="CostItemSubAssemblyRelationship.ParentCostItemSubAssemblyRelationshipUID"/> match the supplied <see cref="CostItemSubAssemblyRelationship"/> instance.
        /// </summary>
        /// <param name="relationship">The <see cref="CostItemSubAssemblyRelationship"/> instance being queried.</param>
        /// <returns>The applicable <see cref="CostItemSubAssemblyRelationship"/> instances.</returns>
        public IEnumerable<CostItemSubAssemblyRelationship> GetChildCostItemSubAssemblyRelationships(CostItemSubAssemblyRelationship relationship)
        {
            // Returns direct children only. For a whole subtree use
            // RecurseAddChildSubAssemblyRelationships.
            return base.GetBusinessObjects(relationship.JobAttachedTo, "ParentCostItemSubAssemblyRelationshipUID", relationship.UID).OfType<CostItemSubAssemblyRelationship>();
        }

        /// <summary>
        /// Column values that identify a record. A null parent or sub-assembly is stored as
        /// Guid.Empty, as in the entity constructor; the employment must be non-null.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(CostItemAssemblyEmployment employment, CostItemSubAssemblyRelationship parent, CostItemSubAssembly subAssembly)
            {
                mColumnValues["TopLevelCostItemAssemblyEmploymentUID"] = employment.UID;
                mColumnValues["ParentCostItemSubAssemblyRelationshipUID"] = parent?.UID ?? Guid.Empty;
                mColumnValues["CostItemSubAssemblyUID"] = subAssembly?.UID ?? Guid.Empty;
            }
        }

        /// <summary>
        /// Holds the arguments until NewBusinessObject builds the entity with the factory it is
        /// handed.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private CostItemAssemblyEmployment mEmployment;
            private CostItemSubAssemblyRelationship mParent;
            private CostItemSubAssembly mSubAssembly;

            public CreateCommand(Job job, CostItemAssemblyEmployment employment, CostItemSubAssemblyRelationship parent, CostItemSubAssembly subAssembly)
            {
                mJob = job;
                mEmployment = employment;
                mParent = parent;
                mSubAssembly = subAssembly;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new CostItemSubAssemblyRelationship(mJob, mEmployment, mParent, mSubAssembly, (CostItemSubAssemblyRelationshipFactory)factory);
            }

            public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
            {
                return null;
            }
        }
    }
}
