/*
 * Drives the timesheet register grid over both timesheets and timesheet details, building its view
 * from the filter stored under the "TimesheetFilter" user preference. Grid filter pop-ups are
 * filled from the view's distinct column values, inserting records triggers a timesheet save, and
 * a newly assigned filter is passed to the view between grid update calls. The casts of View
 * assume it came from CreateObjectView, which always builds a TimesheetView.
 */
using System.Collections;
using System.Windows.Forms;

using DevExpress.XtraGrid;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;

namespace TalvoNix.TimesheetServices
{
	public class TimesheetRegisterController : RegisterController
	{
		#region Constructors (1)

        public TimesheetRegisterController(Job job, Control parentControl, GridControlEx grid, bool isReadOnly)
            : base(job, parentControl, new BusinessObjectFactory[] { TimesheetFactory.GetFactory(),
                TimesheetDetailFactory.GetFactory() },
                grid, null, isReadOnly, null, null)
		{
            GridControl.PrimaryView.OnGetFilterPopupValues += new GridViewEx.GetFilterPopupValuesEventHandler(PrimaryView_OnGetFilterPopupValues);
		}

		#endregion Constructors

		#region Methods (3)

		// Public Methods (1) 

		public override IHDObjectView CreateObjectView(Job job, BusinessObjectFactory factory, string filterColumn, object filterValue, IRelation[] trash)
		{
			// The factory, filter and relation arguments are not used. The view is always built
			// from the stored filter, read the same way as TimesheetFilterInfo.Restore reads it.
			return new TimesheetView(job, TimesheetFilterInfo.Deserialize(UserPreferences.GetBinaryUserPreference("TimesheetFilter")));
		}


		// Protected Methods (1) 

		protected override void HandleBusinessObjectsInserted(ArrayList insertedObjects)
		{
			// The base handling runs first, and a timesheet save follows only when at least one
			// object was inserted.
			base.HandleBusinessObjectsInserted(insertedObjects);

			if ((insertedObjects != null) && (insertedObjects.Count > 0))
			{
				TimesheetFactory.GetFactory().Save(this.Job, false, true);
			}
		}

		// Private Methods (1) 

		private object[] PrimaryView_OnGetFilterPopupValues(object sender, DevExpress.XtraGrid.Columns.GridColumn column)
		{
			// refresh the data for the column
			return ((TimesheetView)(this.View)).GetUniqueColumnValues(column.FieldName);
		}

		#endregion Methods

		#region Properties (2)

		protected override bool IsCollapseMasterRowForEmptyDetailView
		{
			get
			{
				return false;
			}
		}

        public TimesheetFilterInfo TimesheetFilterInfo
        {
            get
            {
                return ((TimesheetView)View).TimesheetFilterInfo;
            }

            set
            {
                // we don't want to redraw each time
                GridControl.BeginUpdate();

                // you can always set the filter, cascade down the call stack to reload timesheets
                ((TimesheetView)View).TimesheetFilterInfo = value;

                GridControl.EndUpdate();
            }
        }

		#endregion Properties
	}
}
