/*
 * Shows a job's resource employments in a grid, next to columns taken from each employment's cost
 * item. Rows are limited by filter conditions to resource-type employments whose cost item is a
 * CBS item. Init builds the register controller, swaps some employment columns for selected cost
 * item columns, sets the sort order and subscribes to cost item updates; HDDispose undoes the
 * subscriptions. Bursts of cost item updates are merged through an interlocked flag into one
 * layout refresh on the GUI thread. Each time the view loads, the column swap runs again, and the
 * row actions are passed on to the cost item factory's action consumer.
 */
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TalvoNix.CostItemServices.GUI
{
  /// <summary>
  /// Besides the base form, it gives the register two hooks: which columns are custom, and how
  /// currency columns are formatted.
  /// </summary>
  public class ResourceEmploymentRegisterDialog : ResourceEmploymentRegisterForm, IRegisterDialog
    ,ICustomRegisterDialog
    ,ICustomCurrencyColumnRegisterDialog
  {
    /// <summary>
    /// The factory is fetched here because Init passes it to the controller. The visibility hook is
    /// in place before any action is queried.
    /// </summary>
    public ResourceEmploymentRegisterDialog()
    {
      mEmploymentFactory = EmploymentFactory.GetFactory();
      ((ActionManager)ActionManager).IsActionVisible += HandleIsActionVisible;
    }

    /// <summary>
    /// Only ever sets false, for four action identifiers. For any other action it leaves
    /// currentValue as it was, so whatever was decided before still holds.
    /// </summary>
    private void HandleIsActionVisible(BusinessObjectActionEventArgs e, ref bool currentValue)
    {
      if (e.Action.Identifier == "EditNew" ||
        e.Action.Identifier == "EditCut" ||
        e.Action.Identifier == "InsertResource" ||
        e.Action.Identifier == "InsertAssembly")
        currentValue = false;
    }

    public void Init(Job job, BusinessObjectFactory factory)
    {
      mJob = job;
      // The controller works over the employment factory alone; cost item data reaches the grid
      // only through custom property columns.
      mResourceEmploymentRegisterController =
        new RegisterController(
          mJob, this, new BusinessObjectFactory[] { mEmploymentFactory }, gridResourceEmployments);
      // Employment columns are removed before the cost item columns are added, so a removed name
      // cannot clash with an added one.
      EmploymentColumnsToRemove.ForEach(RemoveColumn);
      // Show any new columns
      gridResourceEmployments.ViewLoaded += HandleViewLoaded;
      // The hidden sort column orders rows by WbsCode ascending, and RowNumber is then set
      // ascending as well.
      gridResourceEmployments.PrimaryView.EnableHiddenSortColumn("HiddenSort", "WbsCode", ColumnSortOrder.Ascending, false);
      gridResourceEmployments.PrimaryView.Columns["RowNumber"].SortOrder = ColumnSortOrder.Ascending;
      // No new-item row, which matches the hidden EditNew action; employments are not created from
      // this dialog.
      mResourceEmploymentRegisterController.AllowNewItemRow = false;
      gridResourceEmployments.PrimaryView.FocusedRowHandle = 0;
      gridResourceEmployments.PrimaryView.ClearSelection();
      #region Add Cost Item dependent columns
      AddCostItemColumns();
      #endregion
      #region Set Filter
      // The two conditions keep only resource employments whose cost item has IsCBSItem set to
      // true. ResetItems reloads the items so the new raw filter takes effect.
      Filter filter = new Filter();
      filter.AddCondition(StringLib.GetPropertyName
                (delegate(Employment emp) { return (object)emp.EmploymentType; }),
        Condition.OperatorType.EQUAL, Employment.EmploymentTypes.ResourceEmployment);
      filter.AddCondition(StringLib.GetPropertyName
                (delegate (Employment emp) { return emp.CostItem.IsCBSItem; }),
        Condition.OperatorType.EQUAL, true);
      ((IBusinessObjectDataSource)mResourceEmploymentRegisterController.View).SetRawFilter(filter);
      ((IBusinessObjectDataSource)mResourceEmploymentRegisterController.View).ResetItems();
      #endregion
      // Paired with the removal in HDDispose; both calls must pass the same job and handler.
      CostItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemsUpdated);
    }

    public override void HDDispose()
    {
      // Unsubscribes before the base dispose, so no cost item update can schedule a refresh on a
      // disposed grid.
      CostItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob,
        HandleCostItemsUpdated);
      gridResourceEmployments.ViewLoaded -= HandleViewLoaded;
      base.HDDispose();
    }

    private void HandleCostItemsUpdated(BusinessObjectsUpdatedEventArgs arg)
    {
      // Only the call that changes the flag from 0 to 1 schedules a refresh. For example, three
      // updates in a row schedule one BeginInvoke, and the other two find the flag at 1 and do
      // nothing until the scheduled handler lowers it.
      if (Interlocked.CompareExchange(ref mLayoutChangedInvoked, 1, 0) == 0)
      {
        // Avoid invoking layout changed for each repeated event. In other words
        // multiple events will trigger a single layout changed. See how
        // mLayoutChangedInvoked is set and reset for single invocation.
        GuiThreadInvoker.BeginInvoke(RefreshGridEventHandler);
      }
    }

    private void RefreshGridEventHandler()
    {
      // If the dialog is no longer alive, it returns before the decrement, so the flag stays at 1
      // and later update events schedule nothing.
      if (!IsAlive)
      {
        return;
      }
      // The flag is lowered before LayoutChanged, so an update that arrives during the refresh
      // schedules one more.
      Interlocked.Decrement(ref mLayoutChangedInvoked);
      gridResourceEmployments.PrimaryView.LayoutChanged();
    }

    /// <summary>
    /// Replaces any filter on the IsDelta column with the condition IsDelta equal to true, using a
    /// column filter rather than the raw filter set in Init.
    /// </summary>
    private void HandleFilterEmploymentIsDelta(object sender, BusinessObjectActionEventArgs e)
    {
      var column = gridResourceEmployments.PrimaryView.Columns["IsDelta"];
      var filter = new Filter();
      filter.AddCondition(column.FieldName, Condition.OperatorType.EQUAL, true);
      column.FilterInfo = new ColumnFilterInfoEx(filter);
    }

    /// <summary>
    /// Clears only the user filter on the primary view; the raw filter from Init stays.
    /// </summary>
    private void HandleFilterClear(object sender, System.EventArgs e)
    {
      gridResourceEmployments.ClearUserFilter(gridResourceEmployments.PrimaryView);
    }

    private void AddCostItemColumns()
    {
      // EndUpdate sits in finally so the grid's update count is balanced even if a lookup throws.
      gridResourceEmployments.BeginUpdate();
      try
      {
        var sourceFactory = CostItemFactory.GetFactory();
        Currency displayCurrency = CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);
        // Each custom employment property is paired with the cost item column info named by its
        // SourcePropertyName. Pairs are kept only if the info exists, is human readable and is
        // listed in CostItemColumnsToShow, then ordered by HumanReadableIndex. For example, infos
        // with indexes 5 and 2 are added as 2 then 5.
        var infoProperties = this.mEmploymentFactory.PropertyDescriptors.OfType<CustomPropertyDescriptor>().
          Select(property => new {
            Info = sourceFactory.GetColumnInfo(property.SourcePropertyName),
            Name = property.Name }).
          Where(x => x.Info != null && x.Info.IsHumanReadable && CostItemColumnsToShow.Contains(x.Info.PropertyName)).
          OrderBy(x => x.Info.HumanReadableIndex);
        foreach (var infoProperty in infoProperties)
        {
          AddColumnIfMissing(
            this.gridResourceEmployments.PrimaryView,
            infoProperty.Name,
            infoProperty.Info,
            RegisterController.GetDefaultEditor(
              gridResourceEmployments, infoProperty.Info),
            displayCurrency);
        }
        // Needed because the captions set below can span two lines.
        gridResourceEmployments.PrimaryView.RefreshColumnHeaderHeight();
      }
      finally
      {
        gridResourceEmployments.EndUpdate();
      }
    }

    /// <summary>
    /// A missing column is created with the plain source caption. An existing one gets a new
    /// caption and editor. In both cases it is best-fitted, and formatable columns are registered
    /// for decimal formatting.
    /// </summary>
    private GridColumn AddColumnIfMissing(
      GridViewEx view,
      string columnName,
      ColumnInfo sourceColumnInfo,
      DevExpress.XtraEditors.Repository.RepositoryItem editor,
      Currency currency)
    {
      var column =
        view.Columns.ColumnByFieldName(columnName);
      if (column == null)
      {
        column = gridResourceEmployments.AddColumn(
          view,
          columnName,
          sourceColumnInfo.mCaption,
          editor);
        // A new column is placed last among the view's columns, so columns added in
        // HumanReadableIndex order keep that order.
        column.VisibleIndex = view.Columns.Count - 1;
      }
      else
      {
        // WbsCode keeps its bare caption. Every other existing column gets a prefix line above its
        // caption, which is why the header height is refreshed afterwards.
        if (sourceColumnInfo.PropertyName == StringLib.GetPropertyName<Employment>(i => i.CostItem.WbsCode))
        {
          column.Caption = sourceColumnInfo.mCaption;
        }
        else
        {
          column.Caption = UIContent.ResourceEmploymentRegisterDialogCostItemColumns + Environment.NewLine + sourceColumnInfo.mCaption;
        }
        column.ColumnEdit = editor;
      }
      column.BestFit();
      if (sourceColumnInfo.IsFormatable)
      {
        // The same display currency is passed for both currency arguments, and it is the one
        // fetched once per AddCostItemColumns run.
        mDpController.AddGridColumn(
          column,
          sourceColumnInfo.DecimalPrecision,
          sourceColumnInfo.FieldFormat,
          currency,
          currency);
      }
      return column;
    }

    /// <summary>
    /// The cast assumes the cost item factory's consumer has this type; the six handlers below
    /// forward their action to it unchanged.
    /// </summary>
    private CostItemFactoryActionConsumer GetCostItemFactoryActionConsumer()
    {
      return (CostItemFactoryActionConsumer)CostItemFactory.GetFactory().ActionConsumer;
    }

    private void HandleUpdateAssemblies(object sender, BusinessObjectActionEventArgs e)
    {
      GetCostItemFactoryActionConsumer().HandleUpdateAssemblies(sender, e);
    }

    private void HandleUpdateUniqueAssemblies(object sender, BusinessObjectActionEventArgs e)
    {
      GetCostItemFactoryActionConsumer().HandleUpdateUniqueAssemblies(sender, e);
    }

    private void SwapResource(object sender, BusinessObjectActionEventArgs e)
    {
      GetCostItemFactoryActionConsumer().SwapResource(sender, e);
    }

    private void SwapAssembly(object sender, BusinessObjectActionEventArgs e)
    {
      GetCostItemFactoryActionConsumer().SwapAssembly(sender, e);
    }

    private void RemoveResource(object sender, BusinessObjectActionEventArgs e)
    {
      GetCostItemFactoryActionConsumer().RemoveResource(sender, e);
    }

    private void RemoveAssembly(object sender, BusinessObjectActionEventArgs e)
    {
      GetCostItemFactoryActionConsumer().RemoveAssembly(sender, e);
    }

    /// <summary>
    /// A loaded layout can bring back removed columns or lack the cost item ones, so both steps
    /// from Init run again.
    /// </summary>
    private void HandleViewLoaded(GridViewEx gridView)
    {
      EmploymentColumnsToRemove.ForEach(RemoveColumn);
      AddCostItemColumns();
    }

    /// <summary>
    /// A column is custom when the given factory has a CustomPropertyDescriptor with exactly that
    /// name.
    /// </summary>
    bool ICustomRegisterDialog.IsCustomColumn(BusinessObjectFactory factory, string columnName)
    {
      return
        factory.PropertyDescriptors.OfType<CustomPropertyDescriptor>().
          Any(x => x.Name == columnName);
    }

    /// <summary>
    /// The given factory is not used; the column info always comes from the cost item factory.
    /// Non-currency columns return false with a null currency, CostSummary precision and Number
    /// format.
    /// </summary>
    bool ICustomCurrencyColumnRegisterDialog.IsCurrencyFormatColumn(
      BusinessObjectFactory factory,
      BusinessObject bo,
      string columnName,
      out ICurrency currency,
      out DecimalPrecision precision,
      out UserInterface.FieldFormat format)
    {
      bool result = false;
      currency = null;
      precision = DecimalPrecision.CostSummary;
      format = UserInterface.FieldFormat.Number;
      BusinessObjectFactory costItemFactory = null;
      BusinessObject costItem = null;
      costItemFactory = CostItemFactory.GetFactory();
      if (bo != null)
      {
        costItem = bo;
      }
      if (costItemFactory != null)
      {
        var propertyInfo = costItemFactory.GetColumnInfo(columnName);
        if (costItemFactory.IsCurrencyFormatColumn(propertyInfo))
        {
          result = true;
          precision = propertyInfo.DecimalPrecision;
          format = propertyInfo.FieldFormat;
          // The currency is read from the row object itself with the column name. Without a row,
          // the precision and format are still returned but the currency stays null.
          if (costItem != null)
          {
            currency = costItem.GetDisplayedCurrency(columnName);
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Null names are skipped. Each other name is looked up on the primary view and removed.
    /// </summary>
    private void RemoveColumn(string obj)
    {
      if (obj != null)
      {
        var column = gridResourceEmployments.PrimaryView.Columns[obj];
        gridResourceEmployments.PrimaryView.Columns.Remove(column);
      }
    }

    Job mJob;
    RegisterController mResourceEmploymentRegisterController;
    EmploymentFactory mEmploymentFactory;

    // Set to 1 when HandleCostItemsUpdated is being handled to avoid refreshing the grid layout
    // repeatedly when a history event updates multiple times.
    int mLayoutChangedInvoked;

    /// <summary>
    /// Employment columns hidden from this register. The list is applied in Init and again on every
    /// view load.
    /// </summary>
    List<string> EmploymentColumnsToRemove = new List<string>()
      { 
        "Notes",
        StringLib.GetPropertyName<Employment>(x => x.SubjectUtilization),
        StringLib.GetPropertyName<Employment>(x => x.AddOnQuantity),
        StringLib.GetPropertyName<Employment>(x => x.QuantityRollUpDescription),
      };

    /// <summary>
    /// Cost item properties allowed as extra columns, matched against ColumnInfo.PropertyName. It
    /// also lists HiddenSort and IsCBSItem, which the sort and the filter use.
    /// </summary>
    List<string> CostItemColumnsToShow = new List<string>()
      { 
        StringLib.GetPropertyName<CostItem>(x => x.WbsCode),
        StringLib.GetPropertyName<CostItem>(x => x.Description),
        StringLib.GetPropertyName<CostItem>(x => x.TakeOffQuantity),
        StringLib.GetPropertyName<CostItem>(x => x.UnitOfMeasureUID),
        StringLib.GetPropertyName<CostItem>(x => x.CostSourceUID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag1UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag2UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag3UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag4UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag5UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag6UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag7UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag8UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag9UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag10UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag11UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag12UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag13UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag14UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag15UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag16UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag17UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag18UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag19UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag20UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag21UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag22UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag23UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag24UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserTag25UID),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined1),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined2),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined3),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined4),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined5),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined6),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined7),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined8),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined9),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined10),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined11),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined12),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined13),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined14),
        StringLib.GetPropertyName<CostItem>(x => x.UserDefined15),
        StringLib.GetPropertyName<CostItem>(x => x.HiddenSort),
        StringLib.GetPropertyName<CostItem>(x => x.IsCBSItem),
      };
  }
}
