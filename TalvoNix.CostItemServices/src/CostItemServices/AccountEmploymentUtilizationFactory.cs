/*
 * Creates, finds and lists the employment-under-cost-item utilization rows. It is a single static
 * instance that Initialize must prepare before the other methods are used. A row is identified by
 * its cost-item utilization UID together with its employment UID. Both creation and lookup go
 * through that pair, and GetOrCreate also removes surviving rows from a caller-supplied delete
 * list. The rows relate to themselves through ParentEmploymentUtilizationUID, and list views are
 * filtered to show either top-level rows or child rows. Stored data from older versions is deleted
 * during upgrade.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Data;
using TalvoNix.JobServices;
using Microsoft.Win32;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;
using TalvoNix.CommonStrings;

namespace TalvoNix.CostItemServices
{
    public class AccountEmploymentUtilizationFactory
        : BusinessObjectFactory, ILockedFactory
    {
        private AccountEmploymentUtilizationFactory() { }

        /// <summary>
        /// Registers the table and adds the employment factory's "SubjectUtilization" and
        /// "AddOnQuantity" columns as virtual columns. Their values are read from each row's
        /// Employment, and any object that is not an AccountEmploymentUtilization yields null.
        /// </summary>
        public static void Initialize()
        {
            mInstance.Init(new AccountEmploymentUtilization(), "AccountEmploymentUtilizations");

            PropertyDescriptorCollection propertyDescriptors = EmploymentFactory.GetFactory().PropertyDescriptors;

            mInstance.AddVirtualColumns(
                EmploymentFactory.GetFactory(),
                x => x is AccountEmploymentUtilization ? ((AccountEmploymentUtilization)x).Employment : null,
                "SubjectUtilization",
                "AddOnQuantity");
        }

        public static AccountEmploymentUtilizationFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// "AccountUID" keeps its own name here instead of going through the base class's renaming.
        /// </summary>
        protected override string GetCustomPropertyName(string sourcePropertyName)
        {
            if(sourcePropertyName == "AccountUID")
            {
                return sourcePropertyName;
            }
            return base.GetCustomPropertyName(sourcePropertyName);
        }
        					
        public override BusinessObjectFactory MainChildFactory
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// A relation from this factory to itself over ParentEmploymentUtilizationUID, which lets
        /// the rows be shown as a parent/child tree.
        /// </summary>
        public override BusinessObjectRelation MainRelation
        {
            get
            {
                return GetChildRelation(BusinessObjectFactory.BuildDataRelationName(this, this, "ParentEmploymentUtilizationUID"));
            }
        }

        /// <summary>
        /// Only views of this factory are changed. A view keyed on the cost-item utilization shows
        /// only top-level rows with an empty parent, and a view keyed on the parent shows only
        /// child rows. Items are reset only when a condition was added and SetRawFilter returns
        /// true.
        /// </summary>
        public override void HandleBusinessObjectViewCreated(IHDObjectView v)
        {
            if (v.Factory == this)
            {
                Filter f = new Filter();

                if (v.DefaultFilterColumnName == "AccountCostItemUtilizationUID")
                {
                    //this list filters out sub cost item utilization
                    f.AddCondition("ParentEmploymentUtilizationUID", Condition.OperatorType.BLANK, null);
                }
                else if (v.DefaultFilterColumnName == "ParentEmploymentUtilizationUID")
                {
                    f.AddCondition("ParentEmploymentUtilizationUID", Condition.OperatorType.NOT_BLANK, null);
                }
                if (f.Conditions.Count > 0 && v.SetRawFilter(f))
                {
                    v.ResetItems();
                }
            }
        }

        public override Type GetRegisterDialogType()
        {
            return null;
        }

        public override bool IsExcelLinkingAllowed
        {
            get { return false; }
        }

        public override bool IsCurrencyAware
        {
            get
            {
                return true;
            }
        }

        public override bool IsUnitOfMeasureAware
        {
            get
            {
                return true;
            }
        }
		
        public override Type GetEnumeration(string columnName)
        {
            if (columnName == "EmploymentType")
            {
                return typeof(Employment.EmploymentTypes);
            }

            return base.GetEnumeration(columnName);
        }

        /// <summary>
        /// Returns null, so no default row exists. Rows are made only through
        /// CreateAccountEmploymentUtilization with a cost-item utilization and an employment.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        /// <summary>
        /// Identifies an existing row by the pair of cost-item utilization UID and employment UID.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(AccountCostItemUtilization costItemUtilization, Employment employment)
            {
                mColumnValues["AccountCostItemUtilizationUID"] = costItemUtilization.UID;
                mColumnValues["EmploymentUID"] = employment.UID;
            }
        }

        protected class CreateCommand
            : CreateBusinessObjectCommand
        {
            public CreateCommand(Job job, AccountCostItemUtilization costItemUtilization, Employment employment)
            {
                mJob = job;
                mCostItemUtilization = costItemUtilization;
                mEmployment = employment;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new AccountEmploymentUtilization(mJob, mCostItemUtilization, mEmployment, (AccountEmploymentUtilizationFactory)factory);
            }

            private Job mJob;
            private AccountCostItemUtilization mCostItemUtilization;
            private Employment mEmployment;

            /// <summary>
            /// Tells the base CreateBusinessObject to build a new row each time instead of reusing
            /// what the GetCommand pair matches. GetOrCreateAccountEmploymentUtilization does its
            /// own lookup first.
            /// </summary>
            public override bool IsAlwaysCreateNew { get { return true; } }
        }

        public AccountEmploymentUtilization CreateAccountEmploymentUtilization(Job job, AccountCostItemUtilization costItemUtilization, Employment employment)
        {
            return (AccountEmploymentUtilization)CreateBusinessObject(job, new CreateCommand(job, costItemUtilization, employment), new GetCommand(costItemUtilization, employment));
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new AccountEmploymentUtilization(job, columnValues, this);
        }

        public AccountEmploymentUtilization GetAccountEmploymentUtilization(Job job, Guid UID)
        {
            return (AccountEmploymentUtilization)GetBusinessObject(job, UID);
        }

        public AccountEmploymentUtilization GetOrCreateAccountEmploymentUtilization(Job job, AccountCostItemUtilization costItemUtilization, Employment employment, ICollection<AccountEmploymentUtilization> employmentUtilizationsToDelete)
        {
            bool isNew;
            return GetOrCreateAccountEmploymentUtilization(job, costItemUtilization, employment, employmentUtilizationsToDelete, out isNew);
        }

        /// <summary>
        /// Reuses the row for this pair if there is one and takes it out of
        /// employmentUtilizationsToDelete, so whatever is left in that collection is what the
        /// caller did not keep. Otherwise it creates the row and sets created to true. The
        /// collection must not be null, because it is used only on the found path.
        /// </summary>
        public AccountEmploymentUtilization GetOrCreateAccountEmploymentUtilization(Job job, AccountCostItemUtilization costItemUtilization, Employment employment, ICollection<AccountEmploymentUtilization> employmentUtilizationsToDelete, out bool created)
        {
            AccountEmploymentUtilization result = GetFactory().GetAccountEmploymentUtilization(job, costItemUtilization, employment);
            if (result != null)
            {
                created = false;
                employmentUtilizationsToDelete.Remove(result);
            }
            else
            {
                created = true;
                result = GetFactory().CreateAccountEmploymentUtilization(job, costItemUtilization, employment);
            }
            return result;
        }

        /// <summary>
        /// Narrows the rows by employment UID first, then returns the first one whose cost-item
        /// utilization UID matches. If either argument is null, it returns null.
        /// </summary>
        public AccountEmploymentUtilization GetAccountEmploymentUtilization(Job job, AccountCostItemUtilization costItemUtilization, Employment employment)
        {
            if (costItemUtilization != null && employment != null)
            {
                return GetBusinessObjects(job, "EmploymentUID", employment.UID).OfType<AccountEmploymentUtilization>().FirstOrDefault(x => x.AccountCostItemUtilizationUID == costItemUtilization.UID);
            }
            return null;
        }


        protected override void BeginBatchOperationEx(Job job)
        {
            base.BeginBatchOperationEx(job);
        }

        protected override void EndBatchOperationEx(Job job)
        {
            base.EndBatchOperationEx(job);
        }

        protected override void HandleJobLoadedEx(Job job, CompleteJobState jobState)
        {
            base.HandleJobLoadedEx(job, jobState);
        }

        public override void PostJobLoaded(Job job)
        {
            base.PostJobLoaded(job);
        }

        public override void HandleJobReady(Job job)
        {
            base.HandleJobReady(job);
        }

        public override void HandlePostJobReady(Job job)
        {
            base.HandlePostJobReady(job);
        }

        public override void HandleJobClosing(Job job)
        {
            base.HandleJobClosing(job);
        }

        /// <summary>
        /// Data saved by a version older than the one in the version check is not kept: every row
        /// in the loaded table is marked deleted.
        /// </summary>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            if (UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "12.1.2.4"))
            {
                foreach (DataRow row in table.Rows)
                {
                    row.Delete();
                }
            }
        }

        #region Private Static Fields

        /// <summary>
        /// The single shared instance returned by GetFactory. It is created when the class is first
        /// used, but it stays unregistered until Initialize runs.
        /// </summary>
        private static readonly AccountEmploymentUtilizationFactory mInstance = new AccountEmploymentUtilizationFactory();

        #endregion
    }
}
