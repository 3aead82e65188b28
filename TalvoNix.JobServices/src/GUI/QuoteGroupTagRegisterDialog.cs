/*
 * Register dialog for quote group tags that enables the menu, sets its icon on init and on visual
 * style changes, and styles focused and hidden-selection rows like selected rows.
 */
using TalvoNix.UserInterface;


namespace TalvoNix.JobServices.GUI
{
	public class QuoteGroupTagRegisterDialog : StandardRegisterDialog
	{
		public QuoteGroupTagRegisterDialog()
		{
		}

		public override bool CanShowMenu
		{
			get { return true; }
		}
		/// <override/>
		public override void Init(Job job, BusinessObjectFactory factory)
		{
			base.Init(job, factory);
			// Called directly so the icon is set at init, not only after a later style change.
			HandleVisualStyleChanged();

			// make the focus color the same as the selection color
			gridControl.PrimaryView.Appearance.FocusedCell.Assign(gridControl.PrimaryView.Appearance.SelectedRow);
			gridControl.PrimaryView.Appearance.FocusedRow.Assign(gridControl.PrimaryView.Appearance.SelectedRow);
			gridControl.PrimaryView.Appearance.HideSelectionRow.Assign(gridControl.PrimaryView.Appearance.SelectedRow);

		}

		/// <override/>
		protected override void HandleVisualStyleChanged()
		{
			// The icon is assigned before the base handler runs.
			Icon = Utility.GetIcon(@"FoundationSetupData.svg");
			base.HandleVisualStyleChanged();
		}
	}
}
