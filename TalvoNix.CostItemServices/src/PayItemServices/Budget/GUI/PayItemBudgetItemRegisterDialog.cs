/*
 * Shows a read-only budget-item register with its menu disabled, with special handling for the
 * IsPending field. Init turns on a hidden sort column keyed on PositionCode. It then applies the
 * IsPending handling to the primary view immediately and to each view loaded later. Selection mode
 * adds the same IsPending condition to whatever filter the caller supplies.
 */
using TalvoNix.UserInterface;
using TalvoNix.JobServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace TalvoNix.PayItemServices.Budget.GUI
{
  public class PayItemBudgetItemRegisterDialog : StandardRegisterDialog
  {
    public override void Init(TalvoNix.JobServices.Job job, BusinessObjectFactory factory)
    {
      base.Init(job, factory);

      gridControl.PrimaryView.EnableHiddenSortColumn("HiddenSort", "PositionCode");
      gridControl.ViewLoaded += HandleGridViewLoaded;
      // Called directly because the primary view is already loaded, so ViewLoaded would not cover
      // it.
      HandleGridViewLoaded(gridControl.PrimaryView);
    }

    protected override bool IsRegisterReadOnly { get { return true; } }

    public override bool CanShowMenu { get { return false; } }

    private void HandleGridViewLoaded(GridViewEx gridView)
    {
      // The IsPending column is hidden from both the grid and the customization form. The view
      // also gets a hidden filter with the condition IsPending not equal to false.
      GridColumn pendingColumn = gridView.Columns["IsPending"];

      if (pendingColumn != null)
      {
        pendingColumn.VisibleIndex = -1; //hides the column
        pendingColumn.OptionsColumn.ShowInCustomizationForm = false;//do not show in the customization form (basically removes it)
      }


      Filter hiddenFilter = new Filter();

      hiddenFilter.AddCondition("IsPending", Condition.OperatorType.NOT_EQUAL, false);
      gridView.HiddenFilter = hiddenFilter;
    }

    public override void ActivateSelectionMode(bool allowMultiSelect, Filter filter)
    {
      // A new Filter is built rather than adding the condition to the caller's object. A null
      // filter results in just the IsPending condition.
      Filter dialogFilter = new Filter();
      if (filter != null)
      {
        dialogFilter.AddFilterContents(filter);
      }

      dialogFilter.AddCondition("IsPending", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, false);
      base.ActivateSelectionMode(allowMultiSelect, dialogFilter);
     }
  }
}
