using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using System;
using System.Data;
using System.Data.SqlTypes;
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Role - accessible object relation business object.
    /// </summary>
    [Serializable()]
    public class RoleAccessibleObjectAssignment : BusinessObject
    {
        #region Constructors

        /// <summary>
        /// Creates an empty business object.
        /// </summary>
        protected internal RoleAccessibleObjectAssignment()
            : base()
        {
        }

        /// <summary>
        /// Creates a business object that has not yet been created, which will be created on a later Save call.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="roleUID">The role UID.</param>
        /// <param name="accessibleObjectUID">The accessible object UID.</param>
        /// <param name="factory">The role accessible object assignment factory.</param>
        protected internal RoleAccessibleObjectAssignment(Job job, Guid roleUID, Guid accessibleObjectUID, RoleAccessibleObjectAssignmentFactory factory)
            : base(job, factory)
        {
            this.SetColumnValueDirect("RoleUID", roleUID);
            this.SetColumnValueDirect("AccessibleObjectUID", accessibleObjectUID);
        }

        /// <summary>
        /// Creates a business object that already exists, using the supplied column values,
        /// which are loaded from the data store.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="columnValues">The table column values representing the assignment.</param>
        /// <param name="factory">The role accessible object assignment factory.</param>
        protected internal RoleAccessibleObjectAssignment(Job job, object[] columnValues, RoleAccessibleObjectAssignmentFactory factory)
            : base(job, columnValues, factory)
        {
        }

        #endregion

        /// <summary>
        /// Returns the value of column AccessibleObjectUID for this instance.
        /// </summary>
        [DatabaseColumn("AccessibleObjectUID", SqlDbType.UniqueIdentifier, 16, IsMainRelation = true, FactoryName = "TalvoNix.JobServices.AccessibleObjectFactory")]
        public Guid AccessibleObjectUID
        {
            get
            {
                return this.GetColumnGuid("AccessibleObjectUID");
            }
            set
            {
                this.SetColumnValueDirect("AccessibleObjectUID", value);
            }
        }

        /// <summary>
        /// Returns the value of column RoleUID for this instance.
        /// </summary>
        [DatabaseColumn("RoleUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0, IsNullAllowed = false, FactoryName = "TalvoNix.JobServices.RoleFactory")]
        public Guid RoleUID
        {
            get
            {
                return this.GetColumnGuid("RoleUID");
            }
            set
            {
                this.SetColumnValueDirect("RoleUID", value);
            }
        }

        /// <summary>
        /// Returns the record dialog type for this object.
        /// </summary>
        /// <returns></returns>
        public override Type GetRecordDialogType()
        {
            // No record dialog is offered for this link table.
            return null;
        }

        /// <summary>
        /// Returns a business object having the same content or this object if the content is the same as this object.
        /// </summary>
        /// <param name="job">The job</param>
        /// <param name="foreignObject">The object</param>
        /// <returns></returns>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject foreignObject)
        {
            // This returns null unless foreignObject is an assignment. Otherwise the match is by
            // the RoleUID and AccessibleObjectUID pair in the given job.
            var roleAccessibleObjectAssignment = foreignObject as RoleAccessibleObjectAssignment;
            if (roleAccessibleObjectAssignment != null)
            {
                roleAccessibleObjectAssignment = ((RoleAccessibleObjectAssignmentFactory)this.mFactory).GetRoleAccessibleObjectAssignment(job, roleAccessibleObjectAssignment.RoleUID, roleAccessibleObjectAssignment.AccessibleObjectUID);
            }

            return roleAccessibleObjectAssignment;
        }

        public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
        {
            var preProcessDataColumnEvent = base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);

            // Only a change of RoleUID gets the extra check, and only after base validation has
            // passed.
            if (preProcessDataColumnEvent && columnName == "RoleUID")
            {
                // A proposed value that is not a Guid is rejected outright.
                preProcessDataColumnEvent = proposedValue is Guid;

                if (preProcessDataColumnEvent)
                {
                    var targetRoleUid = (Guid)proposedValue;
                    var targetRole = RoleFactory.GetFactory().GetRole(this.mJob, targetRoleUid);

                    // Assignment is refused when the factory disallows the target role. Per the
                    // error text, that is a role with no users.
                    if (!AccessibleObjectFactory.GetFactory().IsAssignmentAllowed(targetRole))
                    {
                        // The error dialog is shown only on a UI thread with interaction allowed.
                        // Background threads get the rejection silently.
                        if (!BusinessObjectFactory.IsBusinessObjectThread && UIHelper.IsUserInteractionAllowed)
                        {
                            ErrorHandler.Instance.ShowError(String.Format(UIContent.RoleAccessibleObjectAssignmentErrorNoUsers, targetRole), null);
                        }

                        return false;
                    }
                }
            }

            return preProcessDataColumnEvent;
        }
    }
}
