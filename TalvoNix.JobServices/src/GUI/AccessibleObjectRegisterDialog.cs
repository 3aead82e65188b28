/*
 * Adds a toggle to the accessible-object register that switches between listing only objects with
 * a ribbon name and also listing classic-menu objects. Init builds a register controller over the
 * accessible-object and role-assignment factories and reapplies the current toggle each time the
 * grid loads a view. PostInitMenu restores the saved preference. Every apply stores the flag,
 * saves it as a user preference, syncs the menu check mark, hides or shows the Name column and
 * rebuilds the grid filter. Init must run before PostInitMenu or the toggle handler, since
 * applying the toggle needs mRegisterController.
 */
using System;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using DevExpress.Data;
using DevExpress.XtraBars;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.UtilityServices.Configuration;
using AccessibleObjectBO = TalvoNix.JobServices.AccessibleObject;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Extends the base register dialog to add the view classic menu feature.
	/// </summary>
	public class AccessibleObjectRegisterDialog : StandardRegisterDialog
	{
		#region Constructors
		/// <summary>
		/// Creates a new register dialog and initializes the controls this one has.
		/// </summary>
		public AccessibleObjectRegisterDialog()
		{
		}
		#endregion

		#region Methods

		public override void Init(Job job, BusinessObjectFactory factory)
		{
			mJob = job;
			mFactory = factory;

			// Both factories go to one controller; the role-assignment factory is the one looked
			// up below in the grid's first detail view.
			mRegisterController = new RegisterController(mJob, this,
				new BusinessObjectFactory[] { AccessibleObjectFactory.GetFactory(), RoleAccessibleObjectAssignmentFactory.GetFactory() },
				gridControl, null, false);

			// The grid can rebuild its view after Init, which would drop the hidden column and
			// filter, so they are reapplied from mViewClassicMenu; that flag stays false until
			// PostInitMenu or the toggle sets it.
			gridControl.ViewLoaded += delegate(GridViewEx view)
			{
				// Set the view for selecting accessible objects
				SetViewClassicMenuObjects(mViewClassicMenu);
			};

			BusinessObjectLookUpController controller = mRegisterController.GetBoluc(
				(GridView) gridControl.GetDetailView(0), RoleAccessibleObjectAssignmentFactory.GetFactory(), "RoleUID");
			// The lookup may not exist, hence the null check; when found, it cannot offer to
			// create new roles.
			if (controller != null) controller.CanDisplayNewButton = false;
		}

		public override void PostInitMenu()
		{
			 // With no saved setting this defaults to false, the ribbon-only view.
			 bool viewClassicMenu = UserPreferences.IsCheckedByDefault(SettingNameViewClassicMenuObjects, false);
			 SetViewClassicMenuObjects(viewClassicMenu);
		}

		private bool mViewClassicMenu;
		private void HandleViewClassicMenuObjects(object sender, EventArgs e)
		{
			SetViewClassicMenuObjects(!mViewClassicMenu);
		}
		private void SetViewClassicMenuObjects(bool viewClassicMenuObjects)
		{
			mViewClassicMenu = viewClassicMenuObjects;
		    // Save current view classic menu preference.
		    UserPreferences.SaveBooleanSetting(mViewClassicMenu, SettingNameViewClassicMenuObjects, false);
			base.ActionManager.SetCheckStatus(ActionUIDs.ViewClassicMenuObjects, mViewClassicMenu);
            if (!mViewClassicMenu)
            {
                // The sort order is read before hiding so it can move to RibbonName; the
                // null-conditional gives null if the column is absent. For example, Name sorted
                // Ascending leaves Name unsorted and RibbonName Ascending.
                ColumnSortOrder? sortOrder = gridControl.PrimaryView.Columns[AccessibleObjectBO.NameAttribute]?.SortOrder;
                gridControl.PrimaryView.HideColumn(AccessibleObjectBO.NameAttribute);
                if (sortOrder != null && sortOrder!=ColumnSortOrder.None)
                {
                    gridControl.PrimaryView.Columns[AccessibleObjectBO.NameAttribute].SortOrder = ColumnSortOrder.None;
                    gridControl.PrimaryView.Columns[AccessibleObjectBO.RibbonNameAttribute].SortOrder = (ColumnSortOrder)sortOrder;
                }

            }
            else
            {
               gridControl.PrimaryView.ShowColumn(AccessibleObjectBO.NameAttribute);
               // Using Columns.Count as the visible index places Name after every other column.
               gridControl.PrimaryView.Columns[AccessibleObjectBO.NameAttribute].VisibleIndex = gridControl.PrimaryView.Columns.Count;
            }
			SetFilter();
		}
		private void SetFilter()
		{
			Filter filter = new Filter();
			if (!mViewClassicMenu)
			{
                filter.AddCondition("RibbonName", Condition.OperatorType.NOT_EQUAL, UIContent.NotApplicableAbbreviated);
                filter.AddCondition("RibbonName", Condition.OperatorType.NOT_BLANK, null);
            }
            else
            {
                // OR joins these, so in classic mode a row shows if either Name or RibbonName is
                // filled.
                filter.AddCondition("Name", Condition.OperatorType.NOT_BLANK, Condition.BooleanType.OR, null);
                filter.AddCondition("RibbonName", Condition.OperatorType.NOT_BLANK, Condition.BooleanType.OR, null);
            }

			mRegisterController.View.SetRawFilter(filter);
			// ResetItems reloads the rows so the new filter takes effect at once.
			mRegisterController.View.ResetItems();
		}
		#endregion

		#region Fields
		/// <summary>
		/// Key under which the toggle is stored in user preferences.
		/// </summary>
		private const string SettingNameViewClassicMenuObjects = "ViewClassicMenuAccessibleObjects";
		#endregion
	}
}
