/*
 * Links a predecessor and a successor cost item with a relation type and a lag. When the relation
 * is created, CreateChildren adds one ScheduleRelationComponent for each of the two cost items.
 * Components reads these back by RelationUID and puts the one on PredecessorUID first, which
 * Predecessor and Successor rely on. UpdateRelation and InvertRelation move both the relation's
 * UIDs and its components' cost item UIDs in one batch. Changing RelationTypeID or Lag makes each
 * component announce the dependent display value that changed.
 */
using System;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
    [Serializable]
    public class ScheduleRelation : BusinessObject
	{
        /// <summary>
        /// The numeric values are stored in the RelationTypeID integer column, so renumbering them
        /// would change the meaning of saved rows.
        /// </summary>
        public enum RelationType
        {
            FinishToStart = 0,
            FinishToFinish = 1,
            StartToStart = 2,
            StartToFinish = 3
        }

        #region Construction
        /// <summary>
        /// For NHibernate use.
        /// </summary>
        protected internal ScheduleRelation() { } // For nHibernate

        /// <summary>
        /// Creation constructor. This can only get called within the CreateExistingBusinessObject method of the appropriate factory.
        /// </summary>
        protected internal ScheduleRelation(Job job, CostItem predecessor, CostItem successor, ScheduleRelationFactory factory)
            : base(job, factory)
        {
            SetColumnValueDirect("PredecessorUID", predecessor.UID);
            SetColumnValueDirect("SuccessorUID", successor.UID);
            SetColumnValueDirect("RelationTypeID", (int) RelationType.FinishToStart); //Default to finish to start
        }

        /// <summary>
        /// Creation constructor. This can be used by nHibernate or within the CreateExistingBusinessObject method of the appropriate factory.
        /// </summary>
        protected internal ScheduleRelation(Job job, object[] columnValues, ScheduleRelationFactory factory)
            : base(job, columnValues, factory) { }

        #endregion

        #region Overrides

        protected override void Init()
        {
            base.Init();
        }

        protected override void SetDefaultValues()
        {
            RelationTypeID = RelationType.FinishToStart;
            base.SetDefaultValues();
        }

        /// <summary>
        /// This creates exactly two components, one for each end of the relation.
        /// </summary>
        protected override void CreateChildren()
        {
            ScheduleRelationComponentFactory.GetFactory().CreateScheduleRelationComponent(mJob, this, PredecessorUID);
            ScheduleRelationComponentFactory.GetFactory().CreateScheduleRelationComponent(mJob, this, SuccessorUID);
        }
        #endregion

        internal ScheduleRelationComponent[] Components
        {
            get
            {
                // The query is rebuilt on every access, and its order depends on the current
                // PredecessorUID value.
                return ScheduleRelationComponentFactory.GetFactory().GetBusinessObjects(mJob, "RelationUID", UID).OfType<ScheduleRelationComponent>().OrderBy(x => x.CostItemUID == PredecessorUID ? 0 : 1).ToArray();
            }
        }

        internal ScheduleRelationComponent Predecessor
        {
            get
            {
                // This depends on both components created by CreateChildren being present.
                return Components[0];
            }
        }

        internal ScheduleRelationComponent Successor
        {
            get
            {
                return Components[1];
            }
        }

        internal void InvertRelation()
        {
            // After the swap, the component that held the old predecessor points at the old
            // successor, and the other component points the other way.
            UpdateRelation(SuccessorUID, PredecessorUID);
        }

        internal void UpdateRelation(Guid predecessorUid, Guid successorUid)
        {
            if (predecessorUid == PredecessorUID && successorUid == SuccessorUID) return;
            // The components are captured before the UIDs change. Reading Components after
            // PredecessorUID is reassigned would sort them into the new order, so the wrong
            // component would be updated.
            var components = Components;
            var oldPredecessor = components[0];
            var oldSuccessor = components[1];

            // One batch covers the relation and component changes, so they are applied together.
            using (new BatchHelper(mJob, mFactory, ScheduleRelationComponentFactory.GetFactory()))
            {
                PredecessorUID = predecessorUid;
                SuccessorUID = successorUid;
                oldPredecessor.CostItemUID = predecessorUid;
                oldSuccessor.CostItemUID = successorUid;
            }
        }

        public override Type GetRecordDialogType()
        {
            return null;
        }

        #region Deleting

        /// <summary>
        /// Performs the specific delete functionality for business objects.
        /// </summary>
        protected override object[] DeleteEx(object caller)
        {
            // Components are deleted with this relation as the caller. Returning null means
            // PostDelete receives null args.
            foreach(var component in Components)
                component.Delete(this, true);
            return null;
        }

        /// <summary>
        /// PerformS any functionality that is necessary after deleting the business object itself.
        /// </summary>
        /// <param name="caller">the object calling this method</param>
        /// <param name="args">any arguments that were output by PerformDeleteEx</param>
        protected override void PostDelete(object caller, object[] args)
        {
            base.PostDelete(caller, args);
        }
        #endregion
        #region Column Constants

        /// <summary>
        /// The DatabaseColumn attribute marks this column as unique.
        /// </summary>
        [DatabaseColumn("DrarotroRelationshipObjectId", SqlDbType.Int, 4, IsUnique = true)]
        public int DrarotroRelationshipObjectId
        {
            get
            {
                return GetColumnInt("DrarotroRelationshipObjectId");
            }
            set
            {
                SetColumnValueDirect("DrarotroRelationshipObjectId", value);
            }
        }

        [DatabaseColumn("RelationTypeID", SqlDbType.Int, 4)]
        public RelationType RelationTypeID
        {
            get
            {
                return (RelationType)GetColumnInt("RelationTypeID");
            }
            set
            {
                // Components are only notified when SetColumnValueDirect returns true, and each
                // one raises RelationTypeText with its current value.
                if (SetColumnValueDirect("RelationTypeID", (int)value))
                {
                    using (new BatchHelper(mJob, ScheduleRelationComponentFactory.GetFactory()))
                        foreach(var component in Components)
                            component.OnBusinessObjectUpdated("RelationTypeText", component.RelationTypeText);
                }
            }
        }

        [DatabaseColumn("Lag", SqlDbType.Float, 8)]
        public double Lag
        {
            get
            {
                return GetColumnDouble("Lag");
            }
            set
            {
                // The same pattern as RelationTypeID: each component raises LagDays after a
                // reported change to Lag.
                if (SetColumnValueDirect("Lag", value))
                {
                    using (new BatchHelper(mJob, ScheduleRelationComponentFactory.GetFactory()))
                        foreach (var component in Components)
                            component.OnBusinessObjectUpdated("LagDays", component.LagDays);
                }
            }
        }

        /// <summary>
        /// The setter writes only this column and leaves the components unchanged; UpdateRelation
        /// changes both together.
        /// </summary>
        [DatabaseColumn("PredecessorUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
        public Guid PredecessorUID
        {
            get
            {
                return GetColumnGuid("PredecessorUID");
            }
            set
            {
                SetColumnValueDirect("PredecessorUID", value);
            }
        }

        [DatabaseColumn("SuccessorUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
        public Guid SuccessorUID
        {
            get
            {
                return GetColumnGuid("SuccessorUID");
            }
            set
            {
                SetColumnValueDirect("SuccessorUID", value);
            }
        }
        #endregion
    }
}
