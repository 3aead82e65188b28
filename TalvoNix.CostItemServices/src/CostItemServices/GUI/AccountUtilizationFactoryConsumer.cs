/*
 * Enables and handles actions for account utilization rows, and provides grid helpers that filter
 * an account utilization grid down to rows whose unit of measure or secondary unit of measure is
 * mismatched. The job tracking handler reuses
 * AccountCostItemUtilizationFactoryConsumer.OpenJobTrackingRecord, passing the account as the
 * trackable object.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.XtraGrid.Columns;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.CostItemServices.GUI
{
    public class AccountUtilizationFactoryConsumer : BusinessObjectFactoryActionConsumer
    {
        public AccountUtilizationFactoryConsumer(AccountUtilizationFactory factory)
            : base(factory)
        { }

        public override bool IsActionEnabled(Action action, ActionEventArgs e)
        {
            var args = (BusinessObjectActionEventArgs)e;

            bool isEnabled = base.IsActionEnabled(action, e);

            // Only actions owned by this consumer type are changed, and an empty selection
            // disables all of them.
            if (action.TypeOfConsumer == GetType())
            {
                if (args.IsEmptySelection)
                {
                    isEnabled = false;
                }
                else if (action.Identifier == "OpenJobTrackingRecordAccount")
                {
                    // OpenJobTrackingRecordAccount is enabled exactly when job tracking is active
                    // for the job.
                    isEnabled = args.Job.IsJobTrackingActive;
                }
            }

            return isEnabled;
        }

        private void HandleOpenJobTrackingRecord(object sender, BusinessObjectActionEventArgs e)
        {
            // handle each of the objects, but there should only be one anyways
            foreach (AccountUtilization accountUtilization in e.SelectedObjects)
            {
                // The row's Account must implement ITrackable, because the cast throws otherwise.
                AccountCostItemUtilizationFactoryConsumer.OpenJobTrackingRecord(e.Job, (ITrackable)accountUtilization.Account);
            }
        }
    }

    /// <summary>
    /// Both helpers expand every group and then filter a boolean mismatch column to true. When the
    /// column is missing, only the expansion takes place.
    /// </summary>
    public static class AccountUtilizationGUIUtils
    {
        public static void FilterByUnitOfMeasureMismatch(GridControlEx gridControl, CollapsibleGridController collapsibleGridController)
        {
            // Groups are expanded before the column lookup, so this happens even when the filter
            // cannot be applied.
            collapsibleGridController.SetAllExpanded(true);

            string colName = "IsMismatchedUnitOfMeasureUID";
            var column = gridControl.PrimaryView.Columns[colName];
            if (column != null)
            {
                Filter filter = new Filter();
                // A single condition keeps only the rows whose mismatch flag equals true.
                filter.AddCondition(colName, Condition.OperatorType.EQUAL, Condition.BooleanType.AND, true);
                // Assigning FilterInfo replaces any filter already set on this column.
                column.FilterInfo = new ColumnFilterInfoEx(filter, null);

				// Show a message when the user clicks the Filter by UOM Mismatch action if there are no entries resulting from the filter
				HDBaseForm.ShowFilterHelp(gridControl);
			}
        }

        public static void FilterBySecondaryUnitOfMeasureMismatch(GridControlEx gridControl, CollapsibleGridController collapsibleGridController)
        {
            // This uses the same steps as the primary filter, but works on the secondary unit of
            // measure mismatch column.
            collapsibleGridController.SetAllExpanded(true);

            string colName = "IsMismatchedSecondaryUnitOfMeasureUID";
            var column = gridControl.PrimaryView.Columns["IsMismatchedSecondaryUnitOfMeasureUID"];
            if (column != null)
            {
                Filter filter = new Filter();
                filter.AddCondition(colName, Condition.OperatorType.EQUAL, Condition.BooleanType.AND, true);
                column.FilterInfo = new ColumnFilterInfoEx(filter, null);

                // Show a message when the user clicks the Filter by UOM Mismatch action if there are no entries resulting from the filter
                HDBaseForm.ShowFilterHelp(gridControl);
            }
        }
    }
}
