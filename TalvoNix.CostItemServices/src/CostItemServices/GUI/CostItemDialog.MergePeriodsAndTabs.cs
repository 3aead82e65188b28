/*
 * Runs a cost item record dialog with several jobs. In merge-preview mode it copies the option
 * controls on a preview panel into the current item's merge info, then either updates the preview
 * item in place or deletes and rebuilds it from the merge source. It turns period and
 * resource-period quantity edits into undoable work requests. It marks the active cost source on
 * the workspace tabs and derives the parent and top-level items shown in the header. The current
 * item is re-read on every access as the controller's first business object, or null when there is
 * none, so each handler sees whichever item the dialog shows at that moment. Merge handlers are
 * attached as one set and detached as one set, either when the preview is replaced by a new item
 * or when the form closes. Most refresh methods return early once the dialog is no longer alive
 * and re-post themselves to the GUI thread when called from another thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.DataAccess;

using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

using TalvoNix.UserInterface;
using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.NetworkServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices.GUI;

using DevExpress.XtraTreeList.Nodes.Operations;
using TalvoNix.ResourceServices;

namespace TalvoNix.CostItemServices.GUI
{
   /// <summary>
   /// Summary description for CostItemDialog.
   /// </summary>
   public partial class CostItemDialog : CostItemRecordForm, IRecordDialog, ICostChangedHandler, IQuoteableRecordDialog, INavigableRecord
   {
      #region Customize Form Caption ====================================================================
      /// <summary>
      /// The proposed caption is ignored; the caption is always the merge-dialog text with the
      /// job's readable code and description added.
      /// </summary>
      string CustomizeFormCaptionHandler( CaptionController sender, Form form, string proposedCaption )
      {
         return CaptionController.AddJobInfoToCaption( UIContent.MergeCostItemDialog, mJob.ReadableCode, mJob.Description );
      }
      #endregion

      #region Merging Cost Items
      /// <summary>
      /// These option flags read the preview panel's controls on every access rather than caching
      /// them, so each merge step sees the choices the user has made so far.
      /// </summary>
      private bool MergeKeepSuperiorQty => mPreviewItemControl.rbKeepSuperiorQty.Checked;
      private bool MergeAwardees => mPreviewItemControl.chkMergeAwardees.Checked;
      private bool MergeAttributes => mPreviewItemControl.chkMergeAttributes.Checked;
      private bool MergeKeepSuperiorUM => mPreviewItemControl.rbKeepSuperiorUM.Checked;
      private bool MergeUseTotalDuration => mPreviewItemControl.rbTotalDuration.Checked;
      /// <summary>
      /// The merge source is looked up afresh by the UID stored in the current item's merge info,
      /// within the job that item is attached to, so it follows the current item whenever the
      /// dialog switches items.
      /// </summary>
      private CostItem MergeSourceCostItem => CostItemFactory.GetFactory()
         .GetCostItem( CostItem.JobAttachedTo, CostItem.MergeCostItemInfo.CostItemUID );

      /// <summary>
      /// Every merge handler calls this first, so MergeUtil always works from the panel's current
      /// choices; note that the attributes check box is stored as AppendNotes.
      /// </summary>
      private void UpdateCurrentMergeSettings( CostItem costItem )
      {
         costItem.MergeCostItemInfo.KeepSuperiorQty = MergeKeepSuperiorQty;
         costItem.MergeCostItemInfo.MergeAwardees = MergeAwardees;
         costItem.MergeCostItemInfo.AppendNotes = MergeAttributes;
         costItem.MergeCostItemInfo.KeepSuperiorUM = MergeKeepSuperiorUM;
         costItem.MergeCostItemInfo.UseTotalDuration = MergeUseTotalDuration;
      }

      /// <summary>
      /// Hooks up <see cref="HandleUpdateMergePreview"/> and <see cref="HandleRecreateMergePreview"/>
      /// to the controls' events in the if the current <see cref="CostItem"/> is a Merge Preview Cost Item. Call
      /// <see cref="DetachMergeControlEventHandlers"/> when finished.
      /// </summary>
      private void AttachMergeControlEventHandlers()
      {
         // Quantity and total-duration options trigger a full delete-and-recreate of the preview,
         // while UM, awardees and attributes only update it in place. Only one button of each
         // radio pair is subscribed, and its CheckedChanged fires whether it becomes checked or
         // unchecked.
         mPreviewItemControl.rbKeepSuperiorQty.CheckedChanged += HandleRecreateMergePreview;
         mPreviewItemControl.rbKeepSuperiorUM.CheckedChanged += HandleUpdateMergePreview;
         mPreviewItemControl.chkMergeAwardees.CheckedChanged += HandleUpdateMergePreview;
         mPreviewItemControl.chkMergeAttributes.CheckedChanged += HandleUpdateMergePreview;
         mPreviewItemControl.rbTotalDuration.CheckedChanged += HandleRecreateMergePreview;
         // Caption, OK and close handlers belong to the same set, so
         // DetachMergeControlEventHandlers must mirror every line here or stale delegates stay on
         // the old item's dialog.
         mCaptionController.CustomizeFormCaption += CustomizeFormCaptionHandler;
         btnOK.Click += HandleOKClick;
         FormClosed += HandleFormClosed;
      }

      /// <summary>
      /// Removes exactly the handlers added in AttachMergeControlEventHandlers; removing a handler
      /// that is not attached does nothing, so a second call is harmless.
      /// </summary>
      private void DetachMergeControlEventHandlers()
      {
         mPreviewItemControl.rbKeepSuperiorQty.CheckedChanged -= HandleRecreateMergePreview;
         mPreviewItemControl.rbKeepSuperiorUM.CheckedChanged -= HandleUpdateMergePreview;
         mPreviewItemControl.chkMergeAwardees.CheckedChanged -= HandleUpdateMergePreview;
         mPreviewItemControl.chkMergeAttributes.CheckedChanged -= HandleUpdateMergePreview;
         mPreviewItemControl.rbTotalDuration.CheckedChanged -= HandleRecreateMergePreview;
         mCaptionController.CustomizeFormCaption -= CustomizeFormCaptionHandler;
         btnOK.Click -= HandleOKClick;
         FormClosed -= HandleFormClosed;
      }

      /// <summary>
      /// Updates <see cref="CostItem.MergeCostItemInfo"/> and then updates fields in the resulting "Merge Preview" CostItem.
      /// </summary>
      private void HandleUpdateMergePreview( object sender, EventArgs e )
      {
         // Settings are stored before MergeUtil updates the preview fields, then the dialog is
         // reset on the same item, so ResetRecordDialog leaves the handlers attached.
         UpdateCurrentMergeSettings( CostItem );
         MergeUtil.UpdateMergePreview( mJob, MergeSourceCostItem, CostItem );
         ResetRecordDialog( CostItem );
      }

      /// <summary>
      /// Updates <see cref="CostItem.MergeCostItemInfo"/> and then deletes and re-creates fully combined "Merge Preview" CostItem.
      /// </summary>
      private void HandleRecreateMergePreview( object sender, EventArgs e )
      {
         // Need to back up the descriptive attributes to preserve user edits, because the preview
         // cost item is going to be deleted and recreated.
         UpdateCurrentMergeSettings( CostItem );
         // The descriptive attributes are captured before the old preview is deleted and are
         // written onto the new preview through a request afterwards, so user edits carry over to
         // the rebuilt item.
         Hashtable backup = CostItemFactory.GetFactory().BackupDescriptiveAttributes( CostItem );
         CostItem newCostItem = RecreateMergePreview();
         CostItemFactory.GetFactory().RequestUpdateDescriptiveAttributes( mJob, newCostItem, backup );
         // The new item differs from the current one, so this reset detaches the handlers from the
         // old preview.
         ResetRecordDialog( newCostItem );
      }

      /// <summary>
      /// Clears the current item's merge info and keeps a reference to that same object. It then
      /// deletes the current preview and passes the merge source and the kept info object to
      /// MergeUtil.CreateMergePreview, returning the new preview item.
      /// </summary>
      private CostItem RecreateMergePreview()
      {
         CostItemFactory.MergeCostItemInfo info = null;
         CostItem.MergeCostItemInfo.Clear();
         info = CostItem.MergeCostItemInfo;

         // BatchHelper won't delete merge preview cost items so we'll have to do it manually.
         CostItemFactory.GetFactory().RequestDeleteMergePreview( mJob, CostItem );

         return MergeUtil.CreateMergePreview( mJob, MergeSourceCostItem, info );
      }

      /// <summary>
      /// Handlers are detached only when switching to a different item; for an in-place update the
      /// same item stays shown and its handlers remain attached. The visible record dialog is then
      /// reset to the given item.
      /// </summary>
      private void ResetRecordDialog( CostItem costItem )
      {
         // If CostItem is a new merge preview cost item, then remove the delegates from the old cost item.
         if ( costItem != CostItem )
            DetachMergeControlEventHandlers();
         RecordDialogController.ResetVisibleDialog( costItem, typeof( CostItem ) );
      }

      /// <summary>
      /// Calls <see cref="ApplyMergePreview"/> when the current cost item is a merge preview.
      /// </summary>
      private void HandleOKClick( object sender, EventArgs e )
      {
         // For a regular cost item the OK click does nothing extra here; only a preview item is
         // applied.
         if ( CostItem.IsMergePreview )
         {
            ApplyMergePreview();
         }
      }

      /// <summary>
      /// Validates the merge subordinates and applies the merge preview.
      /// </summary>
      private void ApplyMergePreview()
      {
         // Updates CostItem.MergeCostItemInfo.
         UpdateCurrentMergeSettings( CostItem );

         bool cancel;
         // The merge is applied only when validation of the source's subordinates returns true;
         // otherwise the preview stays as it is.
         if ( MergeUtil.ValidateMergeSubordinates( MergeSourceCostItem, out cancel ) )
         {
            MergeUtil.ApplyMergePreview( mJob, MergeSourceCostItem, CostItem );
         }
      }

      /// <summary>
      /// Updates the preview item labels and controls with the values from the source item.
      /// </summary>
      /// <remarks>
      /// Based on CostItemMergerDialog.RefreshControls().
      /// </remarks>
      private void RefreshCurrentCost()
      {
         // Once the dialog is no longer alive nothing is done. Off the GUI thread the method
         // re-posts itself with BeginInvoke and returns at once, so the label is set later on the
         // GUI thread and the caller does not wait.
         if ( !IsAlive ) return;
         if ( GuiThreadInvoker.InvokeRequired )
         {
            GuiThreadInvoker.BeginInvoke( (MethodInvoker)RefreshCurrentCost );
            return;
         }

         // The source's total is formatted at cost-summary precision in the source's own displayed
         // currency. The difference label is refreshed afterwards because it depends on this
         // total.
         string currentCostString = DecimalPrecisionController.FormatValue( DecimalPrecision.CostSummary, FieldFormat.Currency,
            MergeSourceCostItem.DisplayedCurrency, MergeSourceCostItem.GetDisplayedTotalCostValue( MergeSourceCostItem.TotalCost ) );
         mPreviewItemControl.lblOriginalTotalCost.Text = currentCostString;
         RefreshDifference();
      }

      /// <summary>
      /// Updates the preview item labels and controls with the values from the merged item.
      /// </summary>
      /// <remarks>
      /// Based on CostItemMergerDialog.RefreshControls().
      /// </remarks>
      private void RefreshMergedCost()
      {
         if ( !IsAlive ) return;
         if ( GuiThreadInvoker.InvokeRequired )
         {
            GuiThreadInvoker.BeginInvoke( (MethodInvoker)RefreshMergedCost );
            return;
         }

         // The merged total comes from the preview item, in that item's displayed currency, and
         // uses the same cost-summary precision as the source label so the two can be compared.
         string mergedCostString = DecimalPrecisionController.FormatValue( DecimalPrecision.CostSummary, FieldFormat.Currency,
            CostItem.DisplayedCurrency, CostItem.GetDisplayedTotalCostValue( CostItem.TotalCost ) );
         mPreviewItemControl.lblMergedCostValue.Text = mergedCostString;
         RefreshDifference();
      }

      /// <summary>
      /// Updates the "Difference" label from the <see cref="CostItem.TotalCost"/> and <see cref="CostItem.MergeCostItemInfo"/>.
      /// </summary>
      /// <remarks>
      /// Based on CostItemMergerDialog.RefreshControls().
      /// </remarks>
      private void RefreshDifference()
      {
         if ( !IsAlive ) return;
         if ( GuiThreadInvoker.InvokeRequired )
         {
            GuiThreadInvoker.BeginInvoke( (MethodInvoker)RefreshDifference );
            return;
         }

         // Difference is merged total minus source total; for example 1200 − 1500 = −300 selects
         // the Negative style, while zero or above uses Normal. It is formatted in the merged
         // item's currency.
         double cost = CostItem.TotalCost - MergeSourceCostItem.TotalCost;
         string costString = DecimalPrecisionController.FormatValue( DecimalPrecision.CostSummary, FieldFormat.Currency,
            CostItem.DisplayedCurrency, CostItem.GetDisplayedTotalCostValue( cost ) );
         DisplayStyle ds = ( cost < 0 ) ? DisplayStyle.Negative : DisplayStyle.Normal;
         Variation.SetControlStyle( mPreviewItemControl.lblDifferenceCost, false, ds );
         mPreviewItemControl.lblDifferenceCost.Text = costString;
      }

      /// <summary>
      /// Calls <see cref="RefreshCurrentCost"/>, <see cref="RefreshMergedCost"/> and <see cref="RefreshDifference"/>.
      /// </summary>
      private void RefreshCosts()
      {
         // Each of the first two calls also refreshes the difference, so the difference label is
         // recomputed after each step.
         RefreshCurrentCost();
         RefreshMergedCost();
         RefreshDifference();
      }

      private void RefreshWbsCode()
      {
         if ( !IsAlive ) return;
         if ( GuiThreadInvoker.InvokeRequired )
         {
            GuiThreadInvoker.BeginInvoke( (MethodInvoker)RefreshWbsCode );
            return;
         }

         // Shows the merge source's WBS code in the CBS code label of the preview panel.
         mPreviewItemControl.lblCBSCode.Text = MergeSourceCostItem.WbsCode;
      }

      /// <summary>
      /// Asks the user whether the "Cost Item Changed" error should be dismissed.
      /// </summary>
      private void PromptCancelMergeCostItemChanged()
      {
         if ( !IsAlive ) return;
         if ( GuiThreadInvoker.InvokeRequired )
         {
            GuiThreadInvoker.BeginInvoke( (MethodInvoker)PromptCancelMergeCostItemChanged );
            return;
         }

         // Prompt user to cancel.
         if ( Utility.MessageBoxShow( this, UIContent.CostItemChanged, UIContent.Attention,
            MessageBoxButtons.YesNo ) == DialogResult.No )
            Close();
      }

      /// <summary>
      /// Removes Delegates added in <see cref="AttachMergeControlEventHandlers"/> and deletes created Merge Preview Cost Item.
      /// </summary>
      private void HandleFormClosed( object sender, FormClosedEventArgs e )
      {
         // Only a preview item is cleaned up: its handlers are removed and the preview built from
         // the source is deleted. A regular item is left untouched on close.
         if ( CostItem.IsMergePreview )
         {
            DetachMergeControlEventHandlers();
            MergeUtil.DeleteMergePreview( mJob, MergeSourceCostItem, CostItem );
         }
      }
      #endregion

      #region Plug confirmations
      private void HandlePlugCustomNodeCellEdit( object sender, GetCustomNodeCellEditEventArgs e )
      {
         // Unit Cost cells of rows that are not a cost category get the plug editor, but only
         // while a plug billing-rate driver is active and the row's category uses that same
         // driver; all other cells keep their default editor.
         if ( e.Column.FieldName == "Unit Cost" && !( e.Node[ "CostCategoryInstance" ] is CostCategory ) )
         {
            if ( mActivePlugBillingRateDriver != BillingInfoDrivers.None
               && BillingRateUtil.GetDriver( (int)e.Node[ "CostCategoryUID" ] ) == mActivePlugBillingRateDriver )
            {
               e.RepositoryItem = repositoryItemPlug;
            }
         }
      }
      #endregion

      #region Toolbar Handler's
      private void HandleIsActionVisible( BusinessObjectActionEventArgs e, ref bool currentValue )
      {
         // For actions from CostItemFactoryActionConsumer only InsertSubordinate and Split stay
         // visible. EditNew from any other consumer is hidden, and every other action keeps the
         // incoming value.
         if ( e.Action.TypeOfConsumer == typeof( CostItemFactoryActionConsumer ) )
         {
            currentValue = ( e.Action.Identifier == "InsertSubordinate" ) || ( e.Action.Identifier == "Split" );
         }
         else if ( e.Action.Identifier == "EditNew" )
         {
            currentValue = false;
         }
      }
      #endregion

      #region Event Handlers ==================================================================================
      private void HandleJobsUpdated( BusinessObjectsUpdatedEventArgs arg )
      {
         // If the event is for the job associated with this dialog, then update that
         // dialog's controls based on the updated properties in the event
         bool handleJobOriginalBudgetEstablished = arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(
            e =>
            {
               Job job = (Job)e.UpdatedObject;
               return job.IsLoaded && job.IsJobReady && job == mJob && e.IsChanged( "IsOriginalBudgetEstablished" );
            } );

         if ( handleJobOriginalBudgetEstablished )
         {
            UpdatePayItemCreation();
         }

         // This check is not limited to this dialog's job: a PayItemLocked change on any updated
         // object refreshes the controls.
         bool handleJobPayItemLocked = arg.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(
            e => e.IsChanged( "PayItemLocked" )
         );

         if ( handleJobPayItemLocked )
         {
            mDialogController.UpdateControls();
         }
      }

      /// <summary>
      /// Updates the Pay Item accessibility based on the job property IsOriginalBudgetEstablished
      /// </summary>
      private void UpdatePayItemCreation()
      {
         if ( !IsAlive ) return;

         if ( GuiThreadInvoker.InvokeRequired )
         {
            // threading check, CostItemDialog constructor is called on the main thread, but job
            // update request can call back on request thread
            GuiThreadInvoker.BeginInvoke( (MethodInvoker)UpdatePayItemCreation );
            return;
         }

         // Library jobs, and jobs whose original budget is established, block creating new pay
         // items from the PayItemUID field; every other job allows it.
         if ( mJob.IsLibraryJob || mJob.IsOriginalBudgetEstablished )
         {
            CostItemGUIUtils.DisableNewObjectCreation( mDialogController, "PayItemUID" );
         }
         else
         {
            CostItemGUIUtils.EnableNewObjectCreation( mDialogController, "PayItemUID" );
         }
      }

      private void HandleEmploymentGridViewLoaded( GridViewEx gridView )
      {
         // Resource utilization columns are hidden each time the employment grid view loads.
         CostItemGUIUtils.HideResourceUtilizationColumns( gridView );
      }
      #endregion

      #region EditPeriodQuantites Event Handlers ==============================================================
      private void btnEditPeriodQuantities_Click( object sender, EventArgs e )
      {
         try
         {
            // The same selected cost items are handed to the dialog and then receive the edited
            // quantities.
            System.Collections.ArrayList arrayList = mDialogController.GetBusinessObjects();
            using ( PeriodQuantityDialog dialog = new PeriodQuantityDialog() )
            {
               dialog.Init( mJob, arrayList );

               if ( dialog.ShowDialog( this ) == DialogResult.OK )
               {
                  // A read-only dialog returns without writing anything, even when the user
                  // confirms with OK.
                  if ( dialog.IsReadOnly )
                     return;

                  // Record user edits
                  string periodQuantities = PeriodQuantityUtil.GetPeriodQuantityText( dialog.GetQuantities() );
                  bool impacted;
                  NetworkServices.Common.IRequest request = CostItemFactory.GetFactory().ProcessDataColumnEvent( arrayList, "PeriodQuantityText", periodQuantities, InputSource.Normal, out impacted );

                  mDialogController.UndoController.Push( request );
               }
            }
         }
         catch ( Exception exception )
         {
            // Errors are logged and passed to the shared error handler instead of propagating out
            // of the click handler.
            LogManager.Log( exception );
            ErrorHandler.Instance.HandleException( exception );
         }
      }

      private void HandleEditResourcePeriods( object sender, ActionEventArgs e )
      {
         // Unsupported items show a help message instead of opening the resource period dialog.
         if ( PeriodResourceQuantityDialog.IsDialogSupported( CostItem ) )
         {
            HandleEditResourcePeriodsCommon( this, CostItem );
         }
         else
         {
            Utility.MessageBoxShow( UIContent.PeriodResourceQuantityDialogMenuHelp );
         }
      }

      /// <summary>
      /// Static so any form can open the dialog for a given item; the parent need not be a
      /// CostItemDialog. From the confirmed values it builds a forward list and an undo snapshot,
      /// optionally works out plug days, and submits a work request. An undo request is made only
      /// when the parent is a CostItemDialog.
      /// </summary>
      internal static void HandleEditResourcePeriodsCommon( Form parent, CostItem costItem )
      {
         try
         {
            using ( PeriodResourceQuantityDialog dialog = new PeriodResourceQuantityDialog() )
            {
               Job job = costItem.JobAttachedTo;

               dialog.Init( job, costItem );

               // Dialog will not be opened if there are not _Resource_* Employments.
               if ( dialog.ShowDialog( parent ) == DialogResult.OK )
               {
                  List<ResourcePeriodValues> valueList = new List<ResourcePeriodValues>();
                  List<ResourcePeriodValues> undoList = new List<ResourcePeriodValues>();

                  foreach ( ResourcePeriodValues values in dialog.Values )
                  {
                     // Make sure the employment is still valid
                     Employment resourceEmployment = EmploymentFactory.GetFactory().GetEmployment( job, values.EmploymentUID );
                     // Missing or deleted employments are skipped, so they appear in neither the
                     // new values nor the undo list.
                     if ( ( resourceEmployment == null ) || ( resourceEmployment.IsDeleted == true ) )
                     {
                        continue;
                     }

                     valueList.Add( values );

                     // The undo entry records the employment's current text, option, quantity and
                     // actual work hours before the new values are applied.
                     ResourcePeriodValues undoValues = new ResourcePeriodValues();

                     undoValues.EmploymentUID = resourceEmployment.UID;
                     undoValues.PeriodQuantityText = resourceEmployment.PeriodQuantityText;
                     undoValues.QuantityOption = resourceEmployment.PeriodQuantityOptionID;
                     undoValues.Quantity = resourceEmployment.Quantity.Value;
                     undoValues.WorkHours = resourceEmployment.ActualWorkHours;

                     undoList.Add( undoValues );
                  }

                  // Support Plug Days
                  bool changePlugDays = false;
                  double countedPlugDays = -1;
                  double originalPlugDays = -1;

                  // Plug days options cannot be set if there are scheduled periods.
                  if ( costItem.GetScheduledNumberOfPeriods() == 0 )
                  {
                     // Plug days = longest period count × hours per period ÷ (hours per shift ×
                     // shifts per day); for example 10 periods × 40 hours ÷ (8 × 1) = 50 days.
                     double calculatedPlugDays = valueList.Max( v => v.PeriodCount ) * PeriodResourceQuantityDialog.GetHoursPerPeriod( costItem ) / ( costItem.HoursPerShift * costItem.ShiftsPerDay );

                     string preference = "PeriodResourceQuantitySetPlugDays";
                     // A remembered answer stored under this preference skips the prompt, and its
                     // first value is used as the choice.
                     bool[] values = UserPreferences.GetUserResponse( preference );
                     if ( values == null || values.Length == 0 )
                     {
                        string msg = string.Format( UIContent.PeriodResourceQuantitySetPlugDays, DecimalPrecisionController.FormatValue( DecimalPrecision.Hours, FieldFormat.BalancedValue, null, calculatedPlugDays ) );

                        // The prompt offers to remember the answer; when the user chooses that,
                        // the answer is saved under the same preference key for later calls.
                        using ( HDYesNoForm yesNoDlg = new HDYesNoForm( ConfirmationOptions.RememberChoice | ConfirmationOptions.AsDefault,
                           ConfirmationCode.Yes, msg, UIContent.Attention ) )
                        {
                           yesNoDlg.ShowDialog();

                           changePlugDays = yesNoDlg.ConfirmationResult.mCode == ConfirmationCode.Yes;

                           if ( yesNoDlg.ConfirmationResult.mRemember == true )
                              UserPreferences.SaveUserResponse( preference, changePlugDays );
                        }
                     }
                     else
                        changePlugDays = values[ 0 ];

                     // Both plug-day values stay at −1 unless the user agreed. SetPeriodValuesWork
                     // treats a negative value as "leave plug days alone", for the forward run and
                     // for the undo run alike.
                     if ( changePlugDays )
                     {
                        countedPlugDays = calculatedPlugDays;
                        originalPlugDays = costItem.PlugDays;
                     }
                  }

                  // The forward arguments carry the new values and the counted plug days. The undo
                  // arguments carry the snapshot, the item's current SchedulePlugDays and its
                  // original plug days. Both arrays follow the parameter order of
                  // SetPeriodValuesWork, which the requests name together with this type.
                  object[] setupArgs = { job, costItem, valueList.ToArray(), changePlugDays, countedPlugDays };
                  object[] undoArgs = { job, costItem, undoList.ToArray(), costItem.SchedulePlugDays, originalPlugDays };
                  string name = GeneratePeriodQuantitiesTaskName( costItem );
                  Job[] jobsAffected = new Job[] { job };
                  CostItemDialog costItemFormParent = parent as CostItemDialog;

                  NetworkServices.Common.IRequest period_request = BusinessObjectRequestManager.CreateWorkRequest( jobsAffected, jobsAffected, typeof( CostItemDialog ), "SetPeriodValuesWork", false, true, false, false, name, setupArgs );
                  NetworkServices.Common.IRequest undoRequest = null;

                  // Only create the undo request when there will be a dialog controller to deal with it.
                  // For some parentless cases, like Adjust Revenue Rounding report, we don't want to
                  // undo fixing the rounding.
                  if ( costItemFormParent != null )
                  {
                     undoRequest = BusinessObjectRequestManager.CreateWorkRequest( jobsAffected, jobsAffected, typeof( CostItemDialog ), "SetPeriodValuesWork", false, true, false, false, name, undoArgs );
                     ( (IBusinessObjectRequestData)undoRequest.Data ).UndoOfRequestUID = period_request.UID;
                  }

                  // The forward request is submitted before the undo request is pushed, and only a
                  // CostItemDialog parent receives the undo.
                  BusinessObjectFactory.RequestWorkCommon( period_request );

                  if ( costItemFormParent != null )
                  {
                     costItemFormParent.mDialogController.UndoController.Push( undoRequest );
                  }
               }
            }
         }
         catch ( Exception e )
         {
            LogManager.Log( e );
            ErrorHandler.Instance.HandleException( e );
         }
      }

      private static string GeneratePeriodQuantitiesTaskName( CostItem costItem )
      {
         // Jobs that do not track changes get the plain fallback name; tracked jobs get a
         // formatted log entry built from the factory text, the item text and the fallback.
         string fallback = "Edited Resource Period Values";

         if ( !costItem.JobAttachedTo.IsTrackingChanges )
         {
            return fallback;
         }

         return BusinessObjectFactory.ConstructFormattedLogEntry(
            CostItemFactory.GetFactory().ToString(),
            costItem.ToString(),
            fallback, null, null, null );
      }

      /// <summary>
      /// Runs inside a BatchHelper for the employment factory. Each still-valid employment gets its
      /// period text and option overwritten; quantity and actual work hours change only when
      /// non-null values are supplied. Resource employments then recompute their actual work hours,
      /// and the item's period-derived values are updated after all employments are written.
      /// </summary>
      public static void SetPeriodValuesWork( Job job, CostItem costItem, ResourcePeriodValues[] values, bool schedulePlugDays, double plugDays )
      {
         using( new BatchHelper( job, EmploymentFactory.GetFactory() ) )
         {
            foreach ( ResourcePeriodValues resourcePeriodValues in values )
            {
               // Make sure the employment is still valid
               Employment resourceEmployment = EmploymentFactory.GetFactory().GetEmployment( job, resourcePeriodValues.EmploymentUID );
               if ( ( resourceEmployment == null ) || ( resourceEmployment.IsDeleted ) )
               {
                  continue;
               }

               resourceEmployment.PeriodQuantityText = resourcePeriodValues.PeriodQuantityText;
               resourceEmployment.PeriodQuantityOptionID = resourcePeriodValues.QuantityOption;
               if ( resourcePeriodValues.Quantity != null )
                  resourceEmployment.Quantity = new Quantity( resourceEmployment, resourcePeriodValues.Quantity.Value, ViewDependentValueType.Normal );
               if ( resourcePeriodValues.WorkHours != null )
                  resourceEmployment.ActualWorkHours = resourcePeriodValues.WorkHours.Value;

               // The resource subtype recomputes work hours after ActualWorkHours may have been
               // set just above.
               if ( resourceEmployment is ResourceEmployment )
               {
                  ( (ResourceEmployment)resourceEmployment ).SetActualWorkHours();
               }
            }

            // Need to update attributes like PeriodCount
            costItem.UpdateEmploymentPeriodDerivedValues();

            // Have to validate that plug days is different or else we don't know when
            // to convert
            if ( plugDays >= 0 )
            {
               costItem.PlugDays = plugDays;
               costItem.SchedulePlugDays = schedulePlugDays;
            }
         }
      }

      #endregion
      #region Cost Item Record dialog tabs need to show indicators icons

      /// <summary>
      /// Returns the relevant <see cref="CostItem.CostSource"/> index from <see cref="mWorkspaceTabControl"/>.
      /// If no controller, defaults to <see cref="mCostSummaryTabIndex"/>.
      /// </summary>
      private int GetCostSourceTabIndex()
      {
         // When the selected items have different cost sources, the cost summary tab is used.
         int index = mCostSummaryTabIndex;
         if ( !mDialogController.HaveDifferentValues( "CostSourceUID" ) )
         {
            index = GetCostSourceTabIndex( CostItem.CostSource, index );
         }
         return index;
      }

      /// <summary>
      /// Returns the relevant <see cref="CostItem.CostSource"/> index from <see cref="mWorkspaceTabControl"/>.
      /// </summary>
      private int GetCostSourceTabIndex( CostSource costSource, int index )
      {
         // Detail is checked before plug, and plug before quote; a source that is none of these
         // keeps the index passed in.
         if ( costSource.IsDetail )
            index = mDetailTabIndex;
         else if ( costSource.IsPlug )
            index = mPlugTabIndex;
         else if ( costSource.IsQuote )
            index = mQuoteTabIndex;

         return index;
      }

      private void SetCostSourceTabImages()
      {
         int sourceIndex = GetCostSourceTabIndex();
         // Tabs 1 to 3 get images 0 to 2, or 3 to 5 when the tab is the active source; for
         // example, active tab 2 gets image (2 − 1) + 3 = 4. Tab 0 is left alone.
         for ( int i = 1 /*Cost Summary is labeled correctly*/; i < 4; i++ )
         {
            // Color and non-color imageIndexes are offset via "3".
            mWorkspaceTabControl.TabPages[ i ].ImageIndex = ( i - 1 ) + ( i == sourceIndex ? 3 : 0 );
         }
      }

      private void SetCostSourceTabTitles()
      {
         try
         {
            // With multiple items selected the titles are not changed. A failure is only logged,
            // leaving the titles as they were.
            if ( !mIsMultiselect )
            {
               var columnInfo = CostItemFactory.GetFactory().GetColumnInfo( "UnitCost" );
               var ds = mDialogController.DisplayedCurrency;

               IFormatProvider provider;
               // The unit cost column's precision and field format, combined with the dialog's
               // displayed currency, give one format string and provider that are shared by all
               // three tab titles.
               var format = DecimalPrecisionController.GetFormatString( columnInfo.DecimalPrecision, columnInfo.FieldFormat, ds, out provider );

               SetCostSourceTabTitle( mDetailTabIndex, TabTitleDetail, CostItem.DisplayedDetailUnitCost, provider, format );
               SetCostSourceTabTitle( mPlugTabIndex, TabTitlePlug, CostItem.DisplayedPlugUnitCost, provider, format );
               SetCostSourceTabTitle( mQuoteTabIndex, TabTitleQuote, CostItem.DisplayedQuotedUnitCost, provider, format );
            }
         }
         catch ( Exception ex )
         {
            LogManager.Log( ex );
         }
      }

      private void SetCostSourceTabTitle( int tabIndex, string tabTitle, double costValue, IFormatProvider formatProvider, string format )
      {
         // A negative tab index skips the update.
         if ( tabIndex >= 0 )
         {
            mWorkspaceTabControl.TabPages[ tabIndex ].Text = string.Format( TabFormatString, tabTitle, string.Format( formatProvider, format, costValue ) );
         }
      }

      public void SetSelectedCostSourceTab( CostSource costSource )
      {
         // A source that is not detail, plug or quote selects the cost summary tab.
         mWorkspaceTabControl.SelectedTabPageIndex = GetCostSourceTabIndex( costSource, mCostSummaryTabIndex );
      }
      #endregion

      #region IRecordDialog ===============================================================================
      /// <summary>
      /// Restores the default layout of the dialog.
      /// </summary>
      private void HandleHDSupportItemSelected( object sender, EventArgs e )
      {
         RestoreDefaultLayout();
      }
      #endregion

      public RecordDialogController Controller
      {
         get { return mDialogController; }
      }

      public System.Collections.ArrayList CostItems
      {
         get { return mDialogController.GetBusinessObjects(); }
      }

      private CostItem CostItem
      {
         get
         {
            // Re-reads the controller's business objects on every access and returns the first
            // one, or null when the list is null or empty.
            var costItems = CostItems;

            if ( costItems != null && costItems.Count > 0 )
            {
               return (CostItem)costItems[ 0 ];
            }

            return null;
         }
      }

      #region  Private Methods ==============================================================
      private System.Collections.ArrayList GetEmployments( CostItem costItem )
      {
         return costItem.Employments;
      }

      private bool IsSuperior
      {
         get
         {
            // True for a null or empty selection, and when any selected item has child items;
            // false only when every selected item is childless.
            var costItems = CostItems;

            if ( costItems == null || costItems.Count == 0 )
            {
               return true;
            }

            // Check each selected CostItem, if at least one CostItem has children, than
            // it is not a lowest level CostItem
            foreach ( var costItem in costItems )
            {
               if ( ( (CostItem)costItem ).ChildCostItems.Length > 0 )
                  return true;
            }

            return false;
         }
      }

      private void HandleBusinessObjectsSet( object sender, EventArgs e )
      {
         // Both lists are rebuilt from scratch on every call and stay empty when nothing is
         // selected or the header hides parents.
         mSuperiorCostItems.Clear();
         mTopLevelCostItems.Clear();

         // Check for superior CostItems
         var costItems = CostItems;
         if ( costItems.Count > 0 && headerMain.GetParentsVisible() )
         {
            foreach ( CostItem costItem in costItems )
            {
               // A single predefined item empties both lists and stops the scan, so no parent data
               // is shown for the whole selection.
               if ( costItem.IsPredefined )
               {
                  // Predefined items are immutable, and so can't have new parents
                  mSuperiorCostItems.Clear();
                  mTopLevelCostItems.Clear();
                  break;
               }

               var parentCostItem = (CostItem)costItem.Parent;

               // Add the direct parent as a superior cost item
               if ( ( parentCostItem != null ) && ( parentCostItem.Parent != null ) &&
                  !parentCostItem.IsDisconnectedRoot && !mSuperiorCostItems.Contains( parentCostItem ) )
               {
                  mSuperiorCostItems.Add( parentCostItem );
               }

               // Traverse up the hierarchy until the hierarchy level is less than or equal to 1
               while ( ( parentCostItem != null ) && ( ( (ICollapsibleItem)parentCostItem ).HierarchyLevel > 1 ) )
               {
                  parentCostItem = (CostItem)parentCostItem.Parent;
               }

               // Add the top level cost item, as a super-parent
               if ( ( parentCostItem != null ) && ( parentCostItem.Parent != null ) &&
                  !parentCostItem.IsDisconnectedRoot && !mSuperiorCostItems.Contains( parentCostItem ) &&
                  !mTopLevelCostItems.Contains( parentCostItem ) )
               {
                  mTopLevelCostItems.Add( parentCostItem );
               }
            }
         }

         // Both controllers get the new lists, the header code boxes repaint, and then production,
         // employment enablement and the control state are updated.
         mSuperiorDialogController.SetBusinessObjects( mSuperiorCostItems, false, true );
         mTopLevelDialogController.SetBusinessObjects( mTopLevelCostItems, false, true );

         headerMain.txtCbsCodeParent.Refresh();
         headerMain.txtCbsCodeTop.Refresh();

         // Update enable state of production related controls
         mProductionControlHelper.UpdateProduction();

         UpdateEmploymentsEnabledForAllocationDistribution();
         HandleSuspendedChanged();
      }

      // Disable Employment Resource Cost Code for Allocation Distribution (All AD Employments)
      // Except for "Load In" processing.
      private void UpdateEmploymentsEnabledForAllocationDistribution()
      {
         // With multiple items selected there is no single item to check, so the flag is false:
         // the new-item row stays allowed and the scale columns stay editable.
         CostItem costItemForCode = mIsMultiselect ? null : CostItem;
         bool adOrEmploymentAssembly = costItemForCode != null && ( costItemForCode.IsAllocationDistribution || costItemForCode.IsCostItemAssemblyEmployment );

         if ( mEmploymentRegisterController != null )
         {
            //enable whole register for assemblies
            mEmploymentRegisterController.AllowNewItemRow = !adOrEmploymentAssembly;
         }

         if ( mResourceBreakdownController != null )
         {
            //disabled for AD only
            mResourceBreakdownController.SetColumnReadOnly( "UnitCostScale1", adOrEmploymentAssembly );
            mResourceBreakdownController.SetColumnReadOnly( "UnitCostScale2", adOrEmploymentAssembly );
            mResourceBreakdownController.SetColumnReadOnly( "UnitCostScale3", adOrEmploymentAssembly );
         }
      }

      // Called when the external view's suspended/residing toggles
      private void HandleSuspendedChanged()
      {
         mDialogController.UpdateControls();
      }

      protected override void OnVisibleChanged( EventArgs e )
      {
         if ( Visible )
         {
            // Need to save this state into User Preference
            var parentDataVisible = UserPreferences.GetUserPreference( "CostItemRecordParentDataVisible" );
            if ( parentDataVisible == null )
               parentDataVisible = bool.TrueString;

            bool visibleStatus = bool.Parse( parentDataVisible );

            SetCostItemParentsVisible( visibleStatus );

            ActionManager.SetCheckStatus( "ViewParentData", visibleStatus );
            ActionManager.SetCheckStatus( "CostItemRecShowEmploymentDeltaInfo", GetIsEmploymentDeltaInfoVisible() );
            ActionManager.SetCheckStatus( "CostItemRecShowCostItemDeltaInfo", GetIsCostItemDeltaInfoVisible() );

            // Override for billing visibility
            ActionManager.SetCheckStatus( "CostItemRecShowBilling", GetIsBillingViewEnabled() );

            // Rebuilds the parent lists so the header matches the visibility just applied.
            HandleBusinessObjectsSet( null, null );
         }

         base.OnVisibleChanged( e );

         if ( !Visible )
         {
            // Layouts of the two tree lists are saved when the form is hidden, after the base
            // handling has run.
            tlCostSummary.SaveLayout();
            tlPlug.SaveLayout();
         }
      }

      private void HandleViewParentDataClicked( object sender, ActionEventArgs e )
      {
         // VisibleStatus is in the wrong state.  Need to inverse it to be the correct state
         bool visibleStatus = !( (ToolStripMenuItem)( (BusinessObjectActionEventArgs)e ).ActionManager.GetMenuCommand( e.Action.Identifier ) ).Checked;

         ActionManager.SetCheckStatus( e.Action.Identifier, visibleStatus );

         // Saved as bool text so that OnVisibleChanged can parse it the next time the dialog is
         // shown.
         UserPreferences.SaveUserPreference( "CostItemRecordParentDataVisible", visibleStatus.ToString() );

         SetCostItemParentsVisible( visibleStatus );

         HandleBusinessObjectsSet( null, null );
      }

      private void HandleCustomColorsChanged( object sender, EventArgs e )
      {
         // Once the dialog is disposed nothing is done; otherwise the trees are laid out again and
         // the tab colors are refreshed.
         if ( !IsHDDisposed )
         {
            tlCostSummary.LayoutChanged();
            mResourceCostBreakdownControl.treeListEx1.LayoutChanged();
            RefreshCostItemTabColors();
            RefreshEmploymentTabColors();
         }
      }

      private bool GetIsBillingViewEnabled()
      {
         bool isVisible = true;

         // Get viewing billing preference
         var panelVisibilityPreference = UserPreferences.GetUserPreference( UserPrefViewBillling );
         // A missing preference means billing is shown; otherwise the stored text is parsed with
         // bool.Parse.
         if ( panelVisibilityPreference == null )
            return isVisible;

         return bool.Parse( panelVisibilityPreference );
      }
      #endregion      
   }
}
