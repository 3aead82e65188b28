/*
 * Keeps one stored result for each pairing of an assembly employment with an assembly calculation,
 * optionally scoped to one sub-assembly relationship. Only the three owner keys and ResultText are
 * stored as columns. Name, Description, Formula, the user tags and the user-defined fields are
 * read through from the linked calculation on every access. The singleton factory builds new rows
 * through a CreateCommand/GetCommand pair that carry the same three keys. It also rebuilds rows
 * from column values and lists rows by calculation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.Parametric {
    /// <summary>
    /// Serializable business object; its identity within an employment comes from the employment,
    /// calculation and sub-assembly relationship UIDs.
    /// </summary>
    [Serializable]
    public class CostItemAssemblyEmploymentCalculation : BusinessObject, ICostItemAssemblyCalculation {
        protected internal CostItemAssemblyEmploymentCalculation() { }

        /// <summary>
        /// Employment and calculation are dereferenced, so both must be non-null; a null
        /// relationship is stored as Guid.Empty, meaning the result is not scoped to a
        /// sub-assembly.
        /// </summary>
        protected internal CostItemAssemblyEmploymentCalculation(Job job,
                CostItemAssemblyEmployment employment, CostItemAssemblyCalculation calculation,
                CostItemSubAssemblyRelationship subAssemblyRelationship,
                CostItemAssemblyEmploymentCalculationFactory factory) : base(job, factory) {
            CostItemAssemblyEmploymentUID = employment.UID;
            CostItemAssemblyCalculationUID = calculation.UID;
            CostItemSubAssemblyRelationshipUID = subAssemblyRelationship?.UID ?? Guid.Empty;
        }

        /// <summary>
        /// Rebuilds an existing row from column values, so the properties below read straight from
        /// that array.
        /// </summary>
        protected internal CostItemAssemblyEmploymentCalculation(Job job, object[] columnValues,
                CostItemAssemblyEmploymentCalculationFactory factory) : base(job, columnValues, factory) { }

        /// <summary>
        /// Each of the three owner keys names the factory that resolves it, and the Get methods
        /// below use that factory to load the linked object.
        /// </summary>
        [DatabaseColumn("CostItemAssemblyEmploymentUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyEmploymentFactory",
            IsOwner = true)]
        public Guid CostItemAssemblyEmploymentUID {
            get => GetColumnGuid("CostItemAssemblyEmploymentUID");
            set => SetColumnValueDirect("CostItemAssemblyEmploymentUID", ConvertGuid(value));
        }

        [DatabaseColumn("CostItemAssemblyCalculationUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyCalculationFactory",
            IsOwner = true)]
        public Guid CostItemAssemblyCalculationUID {
            get => GetColumnGuid("CostItemAssemblyCalculationUID");
            set => SetColumnValueDirect("CostItemAssemblyCalculationUID", ConvertGuid(value));
        }

        /// <summary>
        /// Holds Guid.Empty when the calculation applies to the employment directly rather than
        /// through a sub-assembly.
        /// </summary>
        [DatabaseColumn("CostItemSubAssemblyRelationshipUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemSubAssemblyRelationshipFactory",
            IsOwner = true)]
        public Guid CostItemSubAssemblyRelationshipUID {
            get => GetColumnGuid("CostItemSubAssemblyRelationshipUID");
            set => SetColumnValueDirect("CostItemSubAssemblyRelationshipUID", ConvertGuid(value));
        }

        /// <summary>
        /// Computed on each read and null when no relationship resolves; HumanReadableIndex 0
        /// places it before Name (0.1) in the readable order.
        /// </summary>
        [DatabaseColumn("CostItemSubAssemblyCode", SqlDbType.NVarChar, 50,
            IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 0F)]
        public string CostItemSubAssemblyCode => GetCostItemSubAssemblyRelationship()
            ?.GetSubAssemblyHierarchyCode();

        /// <summary>
        /// Name and the properties up to UserDefined3 each call GetCalculation on every read, so
        /// repeated reads repeat the factory lookup and return null once the calculation no longer
        /// resolves.
        /// </summary>
        [DatabaseColumn("Name", SqlDbType.NVarChar, 50,
            IsReadOnly = true, IsDatabaseColumn = false, IsAllCaps = true,
            IsDisplayField = true, IsUniqueDescriptor = true, HumanReadableIndex = 0.1F)]
        public string Name => GetCalculation()?.Name;

        [DatabaseColumn("Description", SqlDbType.NVarChar, 200,
            IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 1F)]
        public string Description => GetCalculation()?.Description;

        [DatabaseColumn("Formula", SqlDbType.NVarChar, 2000,
            IsDatabaseColumn = false, IsReadOnly = true, UseMemoEditor = false, HumanReadableIndex = 2F)]
        public string Formula => GetCalculation()?.Formula;

        /// <summary>
        /// The only stored value besides the keys; it is flagged read-only for display, while the
        /// setter writes the column directly.
        /// </summary>
        [DatabaseColumn("ResultText", SqlDbType.NVarChar, 256,
            IsReadOnly = true, HumanReadableIndex = 3F)]
        public string ResultText {
            get => GetColumnString("ResultText");
            set => SetColumnValueDirect("ResultText", value);
        }

        /// <summary>
        /// Falls back to Guid.Empty rather than null when the calculation is missing, because Guid
        /// is a value type.
        /// </summary>
        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory",
            IsReadOnly = true, IsDatabaseColumn = false, HumanReadableIndex = 4.1F)]
        public Guid UserTag1UID => GetCalculation()?.UserTag1UID ?? Guid.Empty;

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory",
            IsReadOnly = true, IsDatabaseColumn = false, HumanReadableIndex = 4.2F)]
        public Guid UserTag2UID => GetCalculation()?.UserTag2UID ?? Guid.Empty;

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory",
            IsReadOnly = true, IsDatabaseColumn = false, HumanReadableIndex = 4.3F)]
        public Guid UserTag3UID => GetCalculation()?.UserTag3UID ?? Guid.Empty;

        [DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250,
            IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 5.1F)]
        public string UserDefined1 => GetCalculation()?.UserDefined1;

        [DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250,
            IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 5.2F)]
        public string UserDefined2 => GetCalculation()?.UserDefined2;

        [DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250,
            IsReadOnly = true, IsDatabaseColumn = false, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 5.3F)]
        public string UserDefined3 => GetCalculation()?.UserDefined3;
        
        /// <summary>
        /// Flagged as not a database column, yet the value is kept in the column store through the
        /// setter; index -1 puts it ahead of every other readable field.
        /// </summary>
        [DatabaseColumn("IsVisible", SqlDbType.Bit, 1,
                IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = -1F)]
        public virtual bool IsVisible {
            get => GetColumnBool("IsVisible");
            set => SetColumnValueDirect("IsVisible", value);
        }

        /// <summary>
        /// Resolved freshly from the stored UID against this object's job each time; no reference
        /// is cached.
        /// </summary>
        public CostItemAssemblyCalculation GetCalculation() {
            return CostItemAssemblyCalculationFactory.GetFactory().GetCostItemAssemblyCalculation(mJob, CostItemAssemblyCalculationUID);
        }

        public CostItemAssemblyEmployment GetCostItemAssemblyEmployment() {
            return CostItemAssemblyEmploymentFactory.GetFactory()
                .GetCostItemAssemblyEmployment(mJob, CostItemAssemblyEmploymentUID);
        }

        public CostItemSubAssemblyRelationship GetCostItemSubAssemblyRelationship() {
            return CostItemSubAssemblyRelationshipFactory.GetFactory().
                GetCostItemSubAssemblyRelationship(mJob, CostItemSubAssemblyRelationshipUID);
        }

        /// <summary>
        /// Goes through the relationship, so this yields null whenever the relationship lookup
        /// does.
        /// </summary>
        public CostItemSubAssembly GetCostItemSubAssembly() =>
            GetCostItemSubAssemblyRelationship()?.GetCostItemSubAssembly();
    }

    /// <summary>
    /// Process-wide singleton; the private constructor means all access goes through GetFactory.
    /// </summary>
    public class CostItemAssemblyEmploymentCalculationFactory : BusinessObjectFactory, ILockedFactory {
        private static readonly CostItemAssemblyEmploymentCalculationFactory mInstance =
            new CostItemAssemblyEmploymentCalculationFactory();

        /// <summary>
        /// Carries the three keys exactly as the object constructor computes them, including
        /// Guid.Empty for a null relationship, so both commands describe the same row.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand {
            public GetCommand(CostItemAssemblyEmployment employment,
                    CostItemAssemblyCalculation calculation, CostItemSubAssemblyRelationship subAssemblyRelationship) {
                mColumnValues["CostItemAssemblyEmploymentUID"] = employment.UID;
                mColumnValues["CostItemAssemblyCalculationUID"] = calculation.UID;
                mColumnValues["CostItemSubAssemblyRelationshipUID"] = subAssemblyRelationship?.UID ?? Guid.Empty;
            }
        }

        protected class CreateCommand : CreateBusinessObjectCommand {
            private Job mJob;
            private CostItemAssemblyEmployment mEmployment;
            private CostItemAssemblyCalculation mCalculation;
            private CostItemSubAssemblyRelationship mSubAssemblyRelationship;

            public CreateCommand(Job job, CostItemAssemblyEmployment employment,
                    CostItemAssemblyCalculation calculation, CostItemSubAssemblyRelationship subAssemblyRelationship) {
                mJob = job;
                mEmployment = employment;
                mCalculation = calculation;
                mSubAssemblyRelationship = subAssemblyRelationship;
            }

            /// <summary>
            /// Passes along the four captured arguments and casts the factory, which must be this
            /// factory type.
            /// </summary>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) =>
                new CostItemAssemblyEmploymentCalculation(
                    mJob, mEmployment, mCalculation, mSubAssemblyRelationship,
                    (CostItemAssemblyEmploymentCalculationFactory)factory);

            /// <summary>
            /// False here, unlike the employment factory, so creation is paired with the GetCommand
            /// rather than creating a new row unconditionally.
            /// </summary>
            public override bool IsAlwaysCreateNew => false;

            public override string AlreadyExistsExceptionMessage(BusinessObject businessObject) => null;
        }

        /// <summary>
        /// Registers a blank prototype instance and the table name with the base factory.
        /// </summary>
        public static void Initialize() => mInstance.Init(new CostItemAssemblyEmploymentCalculation(),
            "CostItemAssemblyEmploymentCalculations");

        private CostItemAssemblyEmploymentCalculationFactory() { }

        public static CostItemAssemblyEmploymentCalculationFactory GetFactory() => mInstance;

        /// <summary>
        /// Returns null: a row only makes sense with an employment and a calculation, so no default
        /// instance exists.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job) => null;

        /// <summary>
        /// Builds both commands from the same arguments so the create and get sides agree on the
        /// keys.
        /// </summary>
        public CostItemAssemblyEmploymentCalculation CreateCostItemAssemblyEmploymentCalculation(Job job,
                CostItemAssemblyEmployment employment, CostItemAssemblyCalculation calculation,
                CostItemSubAssemblyRelationship subAssemblyRelationship) => (CostItemAssemblyEmploymentCalculation)
            CreateBusinessObject(job, new CreateCommand(job, employment, calculation, subAssemblyRelationship),
                new GetCommand(employment, calculation, subAssemblyRelationship));

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues) {
            return new CostItemAssemblyEmploymentCalculation(job, columnValues, this);
        }

        public CostItemAssemblyEmploymentCalculation GetCostItemAssemblyEmploymentCalculation(Job job, Guid UID) {
            return (CostItemAssemblyEmploymentCalculation)GetBusinessObject(job, UID);
        }

        public IEnumerable<CostItemAssemblyEmploymentCalculation> GetCostItemAssemblyEmploymentCalculations(Job job,
            CostItemAssemblyCalculation calculation) {
            // Filters on the calculation key only, so results span every employment and
            // sub-assembly using this calculation; calculation must be non-null.
            return GetBusinessObjects(job, "CostItemAssemblyCalculationUID", calculation.UID).OfType<CostItemAssemblyEmploymentCalculation>();
        }
    }
}
