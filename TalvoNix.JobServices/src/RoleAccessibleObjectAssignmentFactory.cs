using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using System;
using System.Collections;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Provides access to role accessible object assignments.
    /// </summary>
    public class RoleAccessibleObjectAssignmentFactory : BusinessObjectFactory
    {
        private RoleAccessibleObjectAssignmentFactory()
            : base()
        {
        }

        /// <summary>
        /// Access control is not applied to these records themselves.
        /// </summary>
        public override bool IsAccessControlAllowed
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Initializes this business object factory.
        /// </summary>
        public static void Initialize()
        {
            // mInstance is a static readonly field initialized at type load, so it is already set
            // when Initialize runs.
            mInstance.Init(new RoleAccessibleObjectAssignment(), "RoleAccessibleObjectAssignments");
        }

        /// <summary>
        /// Returns the binary serialized Type of the register dialog.
        /// </summary>
        /// <returns></returns>
        public override Type GetRegisterDialogType()
        {
            return typeof(GUI.StandardRegisterDialog);
        }

        /// <summary>
        /// Returns the instance of this factory.
        /// </summary>
        /// <returns></returns>
        public static RoleAccessibleObjectAssignmentFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// Returns the default business object to support queries for existing role accessible object assignments 
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <returns></returns>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // The default object uses empty GUIDs as a query template, not a real link.
            return this.CreateRoleAccessibleObjectAssignment(job, Guid.Empty, Guid.Empty);
        }

        /// <summary>
        /// Creates an instance of a role accessible object assignment.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="roleUID">The role UID.</param>
        /// <param name="accessibleObjectUID">The accessible UID.</param>
        /// <returns></returns>
        public RoleAccessibleObjectAssignment CreateRoleAccessibleObjectAssignment(Job job, Guid roleUID, Guid accessibleObjectUID)
        {
            // CreateBusinessObject receives both commands. The get command keyed on the pair
            // identifies an existing record.
            return (RoleAccessibleObjectAssignment)this.CreateBusinessObject(
                job,
                new CreateCommand(job, roleUID, accessibleObjectUID),
                new GetCommand(roleUID, accessibleObjectUID));
        }

        /// <summary>
        /// Returns the specified role accessible object assignment.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="roleUID">The role instance UID.</param>
        /// <param name="accessibleObjectUID">The accessible object instance UID.</param>
        /// <returns>The instance of the role accessible object assignment if existent otherwise null.</returns>
        public RoleAccessibleObjectAssignment GetRoleAccessibleObjectAssignment(Job job, Guid roleUID, Guid accessibleObjectUID)
        {
            RoleAccessibleObjectAssignment roleAccessibleObjectAssignment = null;
            // The query narrows by RoleUID in storage and then scans for the accessible object in
            // memory. The first match wins, and a null list gives null.
            ArrayList objects = this.GetBusinessObjects(job, "RoleUID", roleUID);

            if (objects != null)
            {
                for (int n = 0; n < objects.Count && roleAccessibleObjectAssignment == null; n++)
                {
                    RoleAccessibleObjectAssignment asgEx = (RoleAccessibleObjectAssignment)objects[n];

                    if (asgEx.AccessibleObjectUID == accessibleObjectUID)
                    {
                        roleAccessibleObjectAssignment = asgEx;
                    }
                }
            }

            return roleAccessibleObjectAssignment;
        }

        /// <summary>
        /// Returns the specified role accessible object assignment.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="UID">The UID of the role accessible object assignment.</param>
        /// <returns>The instance of the role accessible object assignment if existent otherwise null.</returns>
        public RoleAccessibleObjectAssignment GetRoleAccessibleObjectAssignment(Job job, Guid UID)
        {
            return (RoleAccessibleObjectAssignment)GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Creates an instance of the <see cref="RoleAccessibleObjectAssignment"/> entity
        /// </summary>
        /// <param name="job">The job owning the record</param>
        /// <param name="columnValues">The column values</param>
        /// <returns>The new POCO mapping object, constructed with the specified data</returns>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new RoleAccessibleObjectAssignment(job, columnValues, this);
        }

        /// <summary>
        /// Determines whether the specified action is visible or not.
        /// </summary>
        /// <param name="action">The action.</param>
        /// <param name="isDetail">true if the business object is to be shown in a detail form, otherwise false.</param>
        /// <param name="chosenInterface">the chosen interface flag</param>
        /// <param name="isVisible">true if the action is visible, otherwise false.</param>
        protected internal override void VerifyIsActionVisible(
            TalvoNix.SecurityServices.Action action,
            bool isDetail,
            InterfaceFlags chosenInterface,
            ref bool isVisible)
        {
            // New assignments cannot be created directly from the Windows register. The rule
            // applies only to that interface.
            if (action.Identifier == "EditNew" && chosenInterface == SecurityServices.InterfaceFlags.WindowsInterface)
            {
                isVisible = false;
            }
        }

        #region Command Sub-classes Needed To Create Or Get A Business Object

        /// <summary>
        /// Manages retrieving the role accessible object assignment business object of the specified role and accessible object.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="GetCommand"/> class.
            /// </summary>
            /// <param name="roleUID">The role UID.</param>
            /// <param name="accessibleObjectUID">The accessible UID.</param>
            public GetCommand(Guid roleUID, Guid accessibleObjectUID)
            {
                // The keys must equal the DatabaseColumn names, or the lookup matches nothing.
                this.mColumnValues["RoleUID"] = roleUID;
                this.mColumnValues["AccessibleObjectUID"] = accessibleObjectUID;
            }
        }

        /// <summary>
        /// Manages creating a role accessible object assignment business object.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private Guid mRoleUID;
            private Guid mAccessibleObjectUID;

            /// <summary>
            /// Initializes a new instance of the <see cref="CreateCommand"/> class.
            /// </summary>
            public CreateCommand(Job job, Guid roleUID, Guid accessibleObjectID)
            {
                mJob = job;
                mRoleUID = roleUID;
                mAccessibleObjectUID = accessibleObjectID;
            }

            /// <summary>
            /// Returns the job.
            /// </summary>
            /// <returns></returns>
            protected Job GetJob()
            {
                return mJob;
            }

            /// <summary>
            /// Returns the business object.
            /// </summary>
            /// <param name="factory">The factory.</param>
            /// <returns></returns>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new RoleAccessibleObjectAssignment(mJob, mRoleUID, mAccessibleObjectUID, (RoleAccessibleObjectAssignmentFactory)factory);
            }
        }

        #endregion

        #region Static Data

        /// <summary>
        /// This is an eagerly created singleton. The private constructor prevents other instances.
        /// </summary>
        private static readonly RoleAccessibleObjectAssignmentFactory mInstance = new RoleAccessibleObjectAssignmentFactory();

        #endregion Static Data
    }
}
