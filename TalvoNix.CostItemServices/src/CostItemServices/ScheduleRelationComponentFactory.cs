/*
 * Singleton factory for relation rows. Initialize registers the table, the localized texts for
 * relation type and direction, and the choice arrays; the choices stay null until it has run. Rows
 * come from CreateScheduleRelationComponent, or from the user picking a related item
 * (PreCreateBusinessObjects) or dropping cost items (InsertBusinessObjects). The last two create a
 * ScheduleRelation through ScheduleRelationFactory and return cost items rather than rows. While a
 * job is open, it listens for cost item updates and re-notifies the rows owned by an updated item,
 * so their copied columns refresh. It also supplies captions, pick filters and the Description
 * link that navigates to the related item.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.CostItemServices;
using TalvoNix.CostItemServices.GUI;

namespace TalvoNix.CostItemServices
{
  public class ScheduleRelationComponentFactory:BusinessObjectFactory
  {
    /// <summary>
    /// Carries the relation and the owner UID into CreateBusinessObject. IsAlwaysCreateNew makes
    /// every call build a new row.
    /// </summary>
    protected class CreateCommand : CreateBusinessObjectCommand
    {
      private Job mJob;
      private ScheduleRelation mRelation;
      private Guid mCostItemUid;
      public CreateCommand(Job job, ScheduleRelation relation, Guid costItemUid)
      {
        mJob = job;
        mRelation = relation;
        mCostItemUid = costItemUid;
      }
      public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
      {
        ScheduleRelationComponentFactory relationComponentFactory
          = (ScheduleRelationComponentFactory)factory;
        return new ScheduleRelationComponent(mJob, mRelation, mCostItemUid, relationComponentFactory);
      }
      public override bool IsAlwaysCreateNew
      {
        get
        {
          return true;
        }
      }
    }

    private static readonly ScheduleRelationComponentFactory mInstance = new ScheduleRelationComponentFactory();
    /// <summary>
    /// Both arrays are filled by Initialize and returned as they are by
    /// GetPredefinedValuesInternal.
    /// </summary>
    private static string[] mRelationTypeTextChoices;
    private static string[] mRelationTextChoices;

    public static void Initialize()
    {
      mInstance.Init(new ScheduleRelationComponent(), "ScheduleRelationComponents");

      // Pairs of invariant value and localized text. The invariant values are enum names, the same
      // strings the RelationTypeText getter returns.
      mInstance.AddLocalizedColumnValues("RelationTypeText",
      new string[] { ScheduleRelation.RelationType.FinishToStart.ToString(), TalvoNix.UserInterface.UIContent.ScheduleRelation_RelationType_FinishToStart,
        ScheduleRelation.RelationType.FinishToFinish.ToString(), TalvoNix.UserInterface.UIContent.ScheduleRelation_RelationType_FinishToFinish,
        ScheduleRelation.RelationType.StartToFinish.ToString(), TalvoNix.UserInterface.UIContent.ScheduleRelation_RelationType_StartToFinish,
        ScheduleRelation.RelationType.StartToStart.ToString(), TalvoNix.UserInterface.UIContent.ScheduleRelation_RelationType_StartToStart});

      mInstance.AddLocalizedColumnValues("RelatedCostItemRelationText",
      new string[] { ScheduleRelationComponent.RelationTextPredecessor,  TalvoNix.UserInterface.UIContent.ScheduleRelation_Relation_Predecessor,
        ScheduleRelationComponent.RelationTextSuccessor, TalvoNix.UserInterface.UIContent.ScheduleRelation_Relation_Successor});

      mRelationTypeTextChoices = Enum.GetNames(typeof(ScheduleRelation.RelationType));
      mRelationTextChoices = new string[] { ScheduleRelationComponent.RelationTextPredecessor, ScheduleRelationComponent.RelationTextSuccessor };
    }

    private ScheduleRelationComponentFactory()
    {

    }
    public static ScheduleRelationComponentFactory GetFactory()
    {
      return mInstance;
    }
    protected override BusinessObject CreateDefaultBusinessObject(Job job)
    {
      return null;
    }
    public ScheduleRelationComponent CreateScheduleRelationComponent(Job job, ScheduleRelation relation, Guid costItemUid)
    {
      return (ScheduleRelationComponent)CreateBusinessObject(job,
        new CreateCommand(job, relation, costItemUid), null);
    }
    protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
    {
      return new ScheduleRelationComponent(job, columnValues, this);
    }
    public ScheduleRelationComponent GetScheduleRelationComponent(Job job, Guid UID)
    {
      return (ScheduleRelationComponent)GetBusinessObject(job, UID);
    }
    protected override void BeginBatchOperationEx(Job job)
    {
      base.BeginBatchOperationEx(job);
    }
    protected override void EndBatchOperationEx(Job job)
    {
      base.EndBatchOperationEx(job);
    }
    public override void HandleJobReady(Job job)
    {
      base.HandleJobReady(job);
      // Subscribed when the job is ready and removed in HandleJobClosing; the two calls must stay
      // paired for the same job.
      CostItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, HandleCostItemsUpdated);
    }

    public override void HandleJobClosing(Job job)
    {
      base.HandleJobClosing(job);
      CostItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(job, HandleCostItemsUpdated);
    }

    private void HandleCostItemsUpdated(BusinessObjectsUpdatedEventArgs e)
    {
      // Pre-check so a batch opens only when some update touched a column this factory also has,
      // such as "Description" or "Start". A name counts when GetColumnInfo returns info for it.
      if (e.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(arg => (arg.ColumnNames.OfType<string>().Any(x => GetColumnInfo(x) != null))))
      {
        using (BatchHelper batchHelper = new BatchHelper(e.Job, this))
        {
          foreach (BusinessObjectUpdatedEventArgs arg in e.UpdatedArgsList)
          {
            if (arg.ColumnNames.OfType<string>().Any(x => GetColumnInfo(x) != null))
            {
              // Only rows owned by the updated item, matched on CostItemUID, are notified. They
              // are told CostItemUID changed, with its current value.
              foreach (ScheduleRelationComponent bo in GetBusinessObjects(e.Job, "CostItemUID", arg.UpdatedObject.UID))
              {
                bo.OnBusinessObjectUpdated("CostItemUID", bo.CostItemUID);
              }
            }
          }
        }
      }
    }
    /// <summary>
    /// The two column names differ, so at most one branch applies; any other column gets null.
    /// </summary>
    protected override object[] GetPredefinedValuesInternal(string columnName)
    {
      object[] result = null;
      if (columnName == "RelationTypeText")
      {
        result = mRelationTypeTextChoices;
      }
      if (columnName == "RelatedCostItemRelationText")
      {
        result = mRelationTextChoices;
      }
      return result;
    }

    protected override List<BusinessObject> PreCreateBusinessObjects(Job job,
                                             ArrayList defaultParents,
                                             string columnName,
                                             ref object proposedValue,
                                             out bool aborted)
    {
      // The user has requested creation of a new relation through the insert record dialog, so we have
      // to create the underlying relationship.
      if (columnName == "RelatedCostItemUID" && proposedValue is Guid)
      {
        Guid empty = Guid.Empty;
        // Continues only with a non-empty UID and exactly one parent, which must be a CostItem.
        if (!empty.Equals(proposedValue) && defaultParents != null && defaultParents.Count == 1 && defaultParents[0] is CostItem)
        {
          CostItem cbsItem1 = defaultParents[0] as CostItem;
          CostItem cbsItem2 = CostItemFactory.GetFactory().GetCostItem(job, (Guid)proposedValue);
          if (cbsItem2 == cbsItem1 && cbsItem1 != null)
          {
            // can't relate to itself
            UserInterface.ErrorHandler.Instance.ShowError(UserInterface.UIContent.ErrorScheduleRelationSelfNotAllowed, null);
          }
          else if (cbsItem2 != null)
          {
            // The picked item (cbsItem2) becomes the predecessor and the parent (cbsItem1) the
            // successor, in CreateScheduleRelation's (predecessor, successor) order. The call is
            // routed through the request manager.
            ScheduleRelation relation = (ScheduleRelation)BusinessObjectRequestManager.RequestWork(new Job[] { job }, ScheduleRelationFactory.GetFactory(), "CreateScheduleRelation", null, job, cbsItem2, cbsItem1);
            if (relation != null)
            {
              // Returns the relation's successor, i.e. the parent cost item, not a new row.
              List<BusinessObject> proposedPredecessors = new List<BusinessObject> { (BusinessObject)relation.Successor };
              aborted = false;
              return proposedPredecessors;
            }
          }
        }
      }
      // All other paths abort: empty value, wrong parents, self-relation, an unknown item or no
      // relation created.
      aborted = true;
      return null;
    }

    protected override bool PreInsertBusinessObjects(Job job,ArrayList parentObjects,ArrayList objects,InsertActionFlags action,Hashtable userResponses)
    {
      bool result = base.PreInsertBusinessObjects(job, parentObjects, objects, action, userResponses);

      if (result)
      {
        // Parents may be cost items or relation rows; a row maps to its owning cost item, and any
        // other type maps to null.
        var parentCostItems = parentObjects.OfType<BusinessObject>().Select(x => x is ScheduleRelationComponent ? ((ScheduleRelationComponent)x).CostItem : x as CostItem).ToList();

        // Refuses the whole insert when any dropped item is also a parent, e.g. dropping item A
        // onto A's own relations.
        if (objects.OfType<CostItem>().Any(x => parentCostItems.Contains(x)))
        {
          // can't relate to itself
          UserInterface.ErrorHandler.Instance.ShowError(UserInterface.UIContent.ErrorScheduleRelationSelfNotAllowed, null);
          result = false;
        }
      }
      return result;
    }
    protected override void VerifyIsActionEnabled(SecurityServices.Action action, bool isDetail, InterfaceFlags chosenInterface, ref bool isEnabled)
    {
      base.VerifyIsActionEnabled(action, isDetail, chosenInterface, ref isEnabled);
    }

    public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
    {
      // Allows only copying a cost item onto an object of the same job.
      if (source is CostItem && dest is BusinessObject && ((CostItem)source).JobAttachedTo == ((BusinessObject)dest).JobAttachedTo)
        return InsertActionFlags.Copy;
      return InsertActionFlags.None;
    }
    protected override ArrayList InsertBusinessObjects(Job job,ArrayList parentObjects,ArrayList objects,InsertActionFlags action,Hashtable userResponses)
    {
      ArrayList arrayList = new ArrayList();
      using (BatchHelper batchHelper = new BatchHelper(job, this, ScheduleRelationFactory.GetFactory()))
      {
        var parentCostItems = parentObjects.OfType<BusinessObject>().Select(x => x is ScheduleRelationComponent ? ((ScheduleRelationComponent)x).CostItem : x as CostItem).ToList();

        foreach (CostItem cbsItem1 in objects.OfType<CostItem>())
        {
          // Only the Copy flag creates relations; any other action returns an empty list.
          if ((action & InsertActionFlags.Copy) > InsertActionFlags.None)
          {

            foreach (CostItem cbsItem2 in parentCostItems)
            {
              // Each dropped item becomes a predecessor of each parent item, so 2 dropped items
              // onto 1 parent create 2 relations. The successor is added to the result.
              ScheduleRelation relation = ScheduleRelationFactory.GetFactory().CreateScheduleRelation(job, cbsItem1, cbsItem2);
              arrayList.Add((object)relation.Successor);
            }
          }
        }
      }
      return arrayList;
    }
    public override Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
    {
      Filter filter = base.GetValidChoicesFilter(job, columnInfo);

      if (columnInfo.mColumnName == "RelatedCostItemUID")
      {
        // The base filter may be null, so a new one is made before conditions are added.
        if (filter == null)
          filter = new Filter();
        filter.AddCondition("IsCBSItem", Condition.OperatorType.EQUAL, true);
        filter.AddCondition("IsCostItemAssemblyEmployment", Condition.OperatorType.EQUAL, false);
      }

      return (filter);
    }

    public override string GetCaption(Job job, string columnName)
    {
      var columnInfo = GetColumnInfo(columnName);
      // Columns with dynamic captions copy cost item columns of the same name, so
      // CostItemFactory's caption is used.
      if (columnInfo.IsCaptionDynamic)
        return CostItemFactory.GetFactory().GetCaption(job, columnName);
      return base.GetCaption(job, columnName);
    }

    public override bool IsValidCustomHyperlink(ColumnInfo info, string link)
    {
      // Only the Description column is a link.
      return info.mColumnName == "Description";
    }

    public override void ExecuteCustomHyperlink(Form parentForm, BusinessObject bo, ColumnInfo info, string link)
    {
      CostItemDialog costItemDialog = parentForm as CostItemDialog;
      if (costItemDialog == null)
      {
        return;
      }
      ScheduleRelationComponent relationComponent = bo as ScheduleRelationComponent;
      if (relationComponent == null)
      {
        return;
      }
      CostItem relatedCostItem = relationComponent.RelatedCostItem;
      if (relatedCostItem == null)
      {
        return;
      }
      CostItem ownerCostItem = relationComponent.CostItem;
      // Navigates only when the owner is missing or both items open in the same record dialog
      // type.
      if (ownerCostItem != null && ownerCostItem.GetRecordDialogType() != relatedCostItem.GetRecordDialogType())
      {
        return;
      }
      // Go to the node
      costItemDialog.Controller.NavigateToBusinessObject(new ArrayList(new object[] { relatedCostItem }), false);
    }
  }
}
