namespace TalvoNix.UserInterface {
	/// <summary>
	/// Asks for which kinds of the selected cost items plug days are calculated: superiors and/or
	/// subordinates (leaves); a kind not in the selection cannot be chosen. The choices are kept
	/// as the defaults for next time.
	/// </summary>
	public partial class CostItemCalculatePlugDaysForm : HDBaseForm {
		private const string SuperiorsPreference = "CostItemCalculatePlugDaysForm.CalculateSuperiorPlugDays";
		private const string SubordinatesPreference = "CostItemCalculatePlugDaysForm.CalculateSubordinatePlugDays";

		public CostItemCalculatePlugDaysForm(int costItemCount, bool superiorsSelected, bool subordinatesSelected) {
			InitializeComponent();
			lblMessage.Text = string.Format(lblMessage.Text, costItemCount);
			chkSuperiors.Enabled = superiorsSelected;
			chkSuperiors.Checked = superiorsSelected && UserPreferences.IsCheckedByDefault(SuperiorsPreference, true);
			chkSubordinates.Enabled = subordinatesSelected;
			chkSubordinates.Checked = subordinatesSelected && UserPreferences.IsCheckedByDefault(SubordinatesPreference, true);
		}

		public bool CalculateSuperiorPlugDays {
			get { return chkSuperiors.Checked; }
		}

		public bool CalculateSubordinatePlugDays {
			get { return chkSubordinates.Checked; }
		}

		/// <summary>
		/// Keeps the choices that could be made (those of the kinds that were selected).
		/// </summary>
		public void SaveUserPreferences(bool superiorsSelected, bool subordinatesSelected) {
			if (superiorsSelected)
				UserPreferences.SaveBooleanSetting(chkSuperiors.Checked, SuperiorsPreference, true);
			if (subordinatesSelected)
				UserPreferences.SaveBooleanSetting(chkSubordinates.Checked, SubordinatesPreference, true);
		}
	}
}
