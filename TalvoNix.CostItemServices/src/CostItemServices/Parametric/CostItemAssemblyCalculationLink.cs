/*
 * Records that a calculation is tied to one field of another business object, identified by that
 * object's factory type name and UID. Creating a link and deleting one both update the security
 * fields of the assembly that owns the calculation, reached through the calculation. On delete,
 * the link also raises an update notice for the linked field. When the target is a cost item or an
 * employment, it raises the same notice for each object of that factory whose source column points
 * at the target. The target is resolved by name each time through BusinessObjectManager, so a
 * missing factory or object means no notice is raised.
 */
using System;
using System.Collections;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices.Parametric
{
    [Serializable]
    public class CostItemAssemblyCalculationLink : BusinessObject
    {
        protected internal CostItemAssemblyCalculationLink() {}

        /// <summary>
        /// The calculation UID column is set before UpdateCostItemAssemblySecurityFields runs,
        /// because that method finds the calculation through this column.
        /// </summary>
        protected internal CostItemAssemblyCalculationLink(Job job, CostItemAssemblyCalculationLinkFactory factory, CostItemAssemblyCalculation calculation, string linkFactoryFullName, string linkFieldName, Guid linkBusinessObjectUID)
            : base(job, factory)
        {
            SetColumnValueDirect("CostItemAssemblyCalculationUID", calculation.UID);
            SetColumnValueDirect("FactoryFullName", linkFactoryFullName);
            SetColumnValueDirect("FieldName", linkFieldName);
            SetColumnValueDirect("BusinessObjectUID", linkBusinessObjectUID);

            UpdateCostItemAssemblySecurityFields();
        }

        protected internal CostItemAssemblyCalculationLink(Job job, object[] columnValues, CostItemAssemblyCalculationLinkFactory factory)
            : base(job, columnValues, factory)
        {}

        protected override object[] DeleteEx(object caller)
        {
            // Security fields are updated first, then the linked field is notified, then the
            // objects that employ the target.
            UpdateCostItemAssemblySecurityFields();

            OnLinkedBusinessObjectUpdated();
            OnLinkedEmployedObjectsUpdated();

            return null;
        }

        #region Columns

        [DatabaseColumn("CostItemAssemblyCalculationUID", SqlDbType.UniqueIdentifier, 16, 
                        FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyCalculationFactory", IsOwner = true)]
        public Guid CostItemAssemblyCalculationUID
        {
            get { return GetColumnGuid("CostItemAssemblyCalculationUID"); }
            set { SetColumnValueDirect("CostItemAssemblyCalculationUID", value); }
        }

        [DatabaseColumn("FactoryFullName", SqlDbType.NVarChar, 100, IsNullAllowed = false)]
        public string FactoryFullName
        {
            get { return GetColumnString("FactoryFullName"); }
            set { SetColumnValueDirect("FactoryFullName", value); }
        }

        [DatabaseColumn("FieldName", SqlDbType.NVarChar, 100, IsNullAllowed = false)]
        public string FieldName
        {
            get { return GetColumnString("FieldName"); }
            set { SetColumnValueDirect("FieldName", value); }
        }

        [DatabaseColumn("BusinessObjectUID", SqlDbType.UniqueIdentifier, 16, IsNullAllowed = false)]
        public Guid BusinessObjectUID
        {
            get { return GetColumnGuid("BusinessObjectUID"); }
            set { SetColumnValueDirect("BusinessObjectUID", value); }
        }

        #endregion

        public CostItemAssemblyCalculation GetCalculation()
        {
            return CostItemAssemblyCalculationFactory.GetFactory().GetCostItemAssemblyCalculation(mJob, CostItemAssemblyCalculationUID);
        }

        /// <summary>
        /// Finds the factory by the type name stored in FactoryFullName. If no factory is
        /// registered under that name, the null-conditional call returns null instead of throwing.
        /// </summary>
        public BusinessObject GetLinkedBusinessObject()
        {
            BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactoryByTypeName(FactoryFullName);
            return factory?.GetBusinessObject(mJob, BusinessObjectUID);
        }

        internal void OnLinkedBusinessObjectUpdated()
        {
            OnLinkedBusinessObjectUpdated(GetLinkedBusinessObject());
        }

        /// <summary>
        /// For a CostItem target, this finds objects whose CostItemAssemblySourceCostItemUID equals
        /// the target's UID; for an Employment target, it uses CostItemAssemblySourceEmploymentUID.
        /// A null target or any other type fails both type tests and returns early, before
        /// linkedBusinessObject.Factory is dereferenced.
        /// </summary>
        private void OnLinkedEmployedObjectsUpdated()
        {
            ArrayList employedobjects = null;

            BusinessObject linkedBusinessObject = GetLinkedBusinessObject();
            if (linkedBusinessObject is CostItem)
            {
                employedobjects = linkedBusinessObject.Factory.GetBusinessObjects(mJob, "CostItemAssemblySourceCostItemUID", linkedBusinessObject.UID);
            }
            else if (linkedBusinessObject is Employment)
            {
                employedobjects = linkedBusinessObject.Factory.GetBusinessObjects(mJob, "CostItemAssemblySourceEmploymentUID", linkedBusinessObject.UID);
            }

            if(employedobjects == null || employedobjects.Count == 0)
            {
                return;
            }

            // All notices run inside one batch on the target's factory.
            using (new BatchHelper(mJob, linkedBusinessObject.Factory))
            {
                foreach (BusinessObject business in employedobjects)
                {
                    OnLinkedBusinessObjectUpdated(business);
                }
            }
        }

        private void OnLinkedBusinessObjectUpdated(BusinessObject linkedBusinessObject)
        {
            if (linkedBusinessObject == null)
            {
                return;
            }

            // The current value is passed as both the old and the new value, so the notice reports
            // the field without changing it.
            object value = linkedBusinessObject.GetColumnValue(FieldName);
            linkedBusinessObject.OnBusinessObjectUpdated(FieldName, value, value, true, true);
        }

        private void UpdateCostItemAssemblySecurityFields()
        {
            // Walks from the link to the calculation to the assembly, and stops silently if either
            // one is missing.
            CostItemAssemblyCalculation calculation = GetCalculation();
            if (calculation != null)
            {
                CostItemAssembly assembly = calculation.GetCostItemAssembly();
                if (assembly != null)
                {
                    assembly.UpdateSecurityFields();
                }
            }
        }
    }
}
