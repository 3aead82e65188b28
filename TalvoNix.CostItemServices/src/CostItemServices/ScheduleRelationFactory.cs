/*
 * Singleton factory for schedule relations. Initialize registers the table. CreateScheduleRelation
 * builds a new relation through CreateCommand, and GetScheduleRelation finds one by UID. The
 * RelationTypeID column offers the names of the RelationType enum as its choices.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.SecurityServices;

namespace TalvoNix.CostItemServices
{
	public partial class ScheduleRelationFactory:BusinessObjectFactory
	{
    /// <summary>
    /// Carries the job and both ends into CreateBusinessObject; IsAlwaysCreateNew forces a new
    /// relation on each call.
    /// </summary>
    protected class CreateCommand:CreateBusinessObjectCommand
    {
      private Job mJob;
      private CostItem mPredecessor;
      private CostItem mSuccessor;
      public CreateCommand(Job job, CostItem predecessor, CostItem successor)
      {
        mJob = job;
        mPredecessor = predecessor;
        mSuccessor = successor;
      }
      public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
      {
        ScheduleRelationFactory relationFactory
          = (ScheduleRelationFactory)factory;
        return new ScheduleRelation(mJob, mPredecessor, mSuccessor, relationFactory);
      }
      public override bool IsAlwaysCreateNew
      {
        get
        {
          return true;
        }
      }
    }

    private static readonly ScheduleRelationFactory mInstance = new ScheduleRelationFactory();

		public static void Initialize()
		{
			mInstance.Init(new ScheduleRelation(), "ScheduleRelations");
		}

		private ScheduleRelationFactory()
		{
		}
		public static ScheduleRelationFactory GetFactory()
		{
			return mInstance;
		}
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return null;
		}
		/// <summary>
		/// Argument order matters: the first cost item becomes the predecessor. The relation-row
		/// factory passes the picked or dropped item first.
		/// </summary>
		public ScheduleRelation CreateScheduleRelation(Job job, CostItem predecessor, CostItem successor)
		{
			return (ScheduleRelation)CreateBusinessObject(job, new CreateCommand(job, predecessor, successor), null);
		}
		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new ScheduleRelation(job, columnValues, this);
		}
		public ScheduleRelation GetScheduleRelation(Job job, Guid UID)
		{
			return (ScheduleRelation)GetBusinessObject(job, UID);
		}
		protected override void BeginBatchOperationEx(Job job)
		{
			base.BeginBatchOperationEx(job);
		}
		protected override void EndBatchOperationEx(Job job)
		{
			base.EndBatchOperationEx(job);
		}
    protected override object[] GetPredefinedValuesInternal(string columnName)
    {
      object[] result = null;
      if (columnName == "RelationTypeID")
      {
        // Builds a new array of names on each call.
        result = Enum.GetNames(typeof(ScheduleRelation.RelationType));
      }
      return result;
    }

    protected override List<BusinessObject> PreCreateBusinessObjects(Job job,
                                             ArrayList defaultParents,
                                             string columnName,
                                             ref object proposedValue,
                                             out bool aborted)
    {
      return base.PreCreateBusinessObjects(job, defaultParents, columnName, ref proposedValue, out aborted);
    }
	}
}
