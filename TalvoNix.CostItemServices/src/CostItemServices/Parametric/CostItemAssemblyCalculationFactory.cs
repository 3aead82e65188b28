/*
 * Provides the single factory for assembly calculations, built once in a static readonly field
 * behind a private constructor. Initialize registers a prototype instance and the
 * "CostItemAssemblyCalculations" table name with the base factory. New calculations are requested
 * as a pair of commands: a GetCommand keyed on the owner's UID and the name, and a CreateCommand
 * that builds the object and reports IsAlwaysCreateNew as false. The factory also checks names
 * before creation, hides the EditNew and EditOpen actions, and rebuilds deleted calculations on
 * undelete. It also treats an input of the owning assembly with the same name, compared without
 * regard to case, as a potential match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.CostItemServices.Parametric.GUI;

namespace TalvoNix.CostItemServices.Parametric
{
    public class CostItemAssemblyCalculationFactory : BusinessObjectFactory
    {
        public static void Initialize()
        {
            mInstance.Init((BusinessObject)new CostItemAssemblyCalculation(), "CostItemAssemblyCalculations");
        }

        private static readonly CostItemAssemblyCalculationFactory mInstance = new CostItemAssemblyCalculationFactory();

        private CostItemAssemblyCalculationFactory() {}

        public static CostItemAssemblyCalculationFactory GetFactory()
        {
            return mInstance;
        }

        public override Type GetRegisterDialogType()
        {
            return typeof(CostItemAssemblyCalculationRegisterDialog);
        }

        public override Type GetRegisterDialogTypeForEditing()
        {
            return typeof(CostItemAssemblyRecordDialog);
        }

        /// <summary>
        /// Returns null, so this factory supplies no default object.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        /// <summary>
        /// For example, an assembly A and the name "WIDTH" give a lookup keyed on
        /// CostItemAssemblyUID = A.UID and Name = "WIDTH", plus a command that builds a new
        /// calculation with those values. The name is not cleaned on this path.
        /// </summary>
        public CostItemAssemblyCalculation CreateCostItemAssemblyCalculation(Job job, CostItemAssembly assembly, string name)
        {
            CreateCommand createCommand = new CreateCommand(job, assembly, name);
            GetCommand getCommand = new GetCommand(assembly, name);

            return (CostItemAssemblyCalculation)CreateBusinessObject(job, createCommand, getCommand);
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new CostItemAssemblyCalculation(job, columnValues, this);
        }

        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(CostItemAssembly assembly, string name)
            {
                mColumnValues["CostItemAssemblyUID"] = assembly.UID;
                mColumnValues["Name"] = name;
            }
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private CostItemAssembly mAssembly;
            private string mName;

            public CreateCommand(Job job, CostItemAssembly assembly, string name)
            {
                mJob = job;
                mAssembly = assembly;
                mName = name;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new CostItemAssemblyCalculation(mJob, mAssembly, mName, (CostItemAssemblyCalculationFactory)factory);
            }

            public override bool IsAlwaysCreateNew
            {
                get { return false; }
            }
        }

        public CostItemAssemblyCalculation GetCostItemAssemblyCalculation(Job job, Guid UID)
        {
            // A null from the base lookup passes through the cast as null.
            return (CostItemAssemblyCalculation)base.GetBusinessObject(job, UID);
        }

        #region BusinessObjectFactory Protected Methods

        protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted)
        {
            aborted = false;

            // Only the Name column is checked before creation; the validator may set aborted. This
            // method always returns null.
            if (columnName == "Name")
            {
                CostItemAssemblyFactory.ValidateVariableNameForCreation(proposedValue as string, GetColumnInfo(columnName), ref aborted);
            }

            return null;
        }

        protected override void VerifyIsActionVisible(TalvoNix.SecurityServices.Action action, bool isDetail, InterfaceFlags chosenInterface, ref bool isVisible)
        {
            // Only these two actions are hidden; every other action keeps the visibility value
            // passed in. Editing uses the assembly record dialog named in
            // GetRegisterDialogTypeForEditing.
            if (action.Identifier == "EditNew" || action.Identifier == "EditOpen")
            {
                isVisible = false;
            }
            return;
        }

        protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
        {
            // The job is taken from the first entry, so the list must hold at least one entry and
            // all entries are handled under that job.
            Job job = ((UndeleteInfo)undeleteInfos[0]).Job;
            using (new BatchHelper(job, this))
            {
                foreach (UndeleteInfo undeleteInfo in undeleteInfos)
                {
                    object[] columnValues = undeleteInfo.ColumnValues;

                    // The name and owner UID are read from the saved row by column index, so they
                    // follow the factory's column layout.
                    string name = (string)columnValues[GetColumnInfo("Name").mColumnIndex];
                    Guid assemblyUID = (Guid)columnValues[GetColumnInfo("CostItemAssemblyUID").mColumnIndex];

                    CostItemAssembly assembly = CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(job, assemblyUID);
                    // Entries whose assembly no longer exists are skipped without notice. The
                    // others are recreated through the normal create path and then have their
                    // saved values restored.
                    if (assembly != null)
                    {
                        CostItemAssemblyCalculation calculation = CreateCostItemAssemblyCalculation(job, assembly, name);
                        RestoreDeletedObjectCore(calculation, undeleteInfo, false);
                    }
                }
            }
        }

        protected override BusinessObject GetPotentialMatchEx(BusinessObject bo, ColumnInfo info, object newValue)
        {
            // The base match comes first. Only when it finds none for the Name column are the
            // owning assembly's inputs searched.
            BusinessObject match = base.GetPotentialMatchEx(bo, info, newValue);
            if (match == null && info.mColumnName == "Name")
            {
                CostItemAssemblyCalculation calculation = (CostItemAssemblyCalculation)bo;
                CostItemAssembly assembly = calculation.GetCostItemAssembly();
                if (assembly != null)
                {
                    // Compares names without regard to case, so an input named "width" matches the
                    // proposed value "WIDTH". The match returned can therefore be an input rather
                    // than a calculation.
                    match = assembly.GetInputs().FirstOrDefault(x => String.Compare(x.Name, newValue as string, /* ignoreCase: */ true) == 0);
                }
            }

            return match;
        }

        #endregion

        public override bool HasSecurityFields
        {
            get
            {
                return true;
            }
        }
    }
}
