/*
 * Shows a dialog that chooses how a new change is created, either from scratch or from the CBS. It
 * also picks the budget type and which differences an auto-created change includes. The
 * constructor restores saved preferences before it wires the radio-button handlers, then calls
 * RefreshEnabled once itself. Callers read the Is* properties after the dialog closes and call
 * SaveUserPreferences to persist the choices. The OK handler keeps the dialog open when CBS mode
 * is chosen with no difference option checked.
 */
using System;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.Budget.GUI
{
  public class NewChangeDialog : NewChangeForm
  {
    #region Fields (9)

    /// <summary>
    /// Preference keys and stored values passed to UserPreferences: CreateModeName is the key whose
    /// value is CreateModeScratch or CreateModeCbs, and the others are boolean setting keys;
    /// changing a value means earlier saved settings are looked up under a different key.
    /// </summary>
    private const string CreateModeName = "ChangeCreateMode";
    private const string BudgetTypeModeAccount = "BudgetTypeIsAccount";
    private const string CreateModeScratch = "CreateFromScratch";
    private const string CreateModeCbs = "CreateFromCBS";
    private const string ChangeAutoCreateIncludeQuantityDiff = "ChangeAutoCreateIncludeQuantityDiff";
    private const string ChangeAutoCreateIncludeManHourDiff = "ChangeAutoCreateIncludeManHourDiff";
    private const string ChangeAutoCreateIncludeTotalCostDiff = "ChangeAutoCreateIncludeTotalCostDiff";
    private const string ChangeAutoCreateSeparateChange = "ChangeAutoCreateSeparateChange";

    /// <summary>
    /// Job whose IsTrackingByAccount supplies the budget-type default when no preference has been
    /// saved.
    /// </summary>
    private Job mJob;

    #endregion Fields

    #region Constructors (1)

    public NewChangeDialog(Job job)
    {
      // LoadUserPreferences reads mJob, so it must be assigned first.
      mJob = job;
      LoadUserPreferences();
      RefreshEnabled();

      // Subscribed only after loading, so setting the radio buttons during RestoreCreateMode does
      // not run the handler; the explicit RefreshEnabled above covers that initial state.
      this.rbCreateFromScratch.CheckedChanged += HandleModeCheckedChanged;
      this.rbCreateFromCbs.CheckedChanged += HandleModeCheckedChanged;
      btnOK.Click += HandleOKClick;
    }

    void HandleOKClick(object sender, EventArgs e)
    {
      // Only CBS mode needs at least one of the three difference options; chkSeparateChange does
      // not count toward that.
      if (rbCreateFromCbs.Checked
          && !chkQtyDiff.Checked
          && !chkManHrsDiff.Checked
          && !chkTotalCostDiff.Checked)
      {
        Utility.MessageBoxShow(UIContent.AutoChangeCreateNoOptionsSelected);
        // Leaving DialogResult as None keeps a modal form open, so the user stays in the dialog to
        // pick an option.
        this.DialogResult = System.Windows.Forms.DialogResult.None;
      }
    }

    void HandleModeCheckedChanged(object sender, EventArgs e)
    {
      // CheckedChanged fires on both the radio being cleared and the one being set; acting only on
      // the checked one refreshes once per switch.
      if (sender is RadioButton && ((RadioButton)sender).Checked)
      {
        RefreshEnabled();
      }
    }

    /// <summary>
    /// The four CBS options are enabled only while CBS mode is selected.
    /// </summary>
    private void RefreshEnabled()
    {
      SetControlEnabled(chkQtyDiff, rbCreateFromCbs.Checked);
      SetControlEnabled(chkManHrsDiff, rbCreateFromCbs.Checked);
      SetControlEnabled(chkTotalCostDiff, rbCreateFromCbs.Checked);
      SetControlEnabled(chkSeparateChange, rbCreateFromCbs.Checked);
    }
    #endregion Constructors

    #region Instance Methods (17)

    public bool IsBudgetTypeModeAccount { get { return rbAccount.Checked; } }
    public bool IsCreateFromScratch { get { return rbCreateFromScratch.Checked; } }
    public bool IsCreateFromCbs { get { return rbCreateFromCbs.Checked; } }
    /// <summary>
    /// These report false outside CBS mode even when the box is ticked, because the checkbox states
    /// loaded from preferences are kept while the boxes are disabled.
    /// </summary>
    public bool IsQuantityChecked { get { return rbCreateFromCbs.Checked && chkQtyDiff.Checked; } }
    public bool IsManHoursChecked { get { return rbCreateFromCbs.Checked && chkManHrsDiff.Checked; } }
    public bool IsTotalCostChecked { get { return rbCreateFromCbs.Checked && chkTotalCostDiff.Checked; } }
    public bool IsSeparateChangeChecked { get { return rbCreateFromCbs.Checked && chkSeparateChange.Checked; } }

    public void SaveUserPreferences()
    {
      // Checkbox values are saved whatever mode is selected, so options hidden by scratch mode
      // keep their last state.
      UserPreferences.SaveBooleanSetting(rbAccount.Checked, BudgetTypeModeAccount, true);
      UserPreferences.SaveBooleanSetting(chkQtyDiff.Checked, ChangeAutoCreateIncludeQuantityDiff, true);
      UserPreferences.SaveBooleanSetting(chkManHrsDiff.Checked, ChangeAutoCreateIncludeManHourDiff, true);
      UserPreferences.SaveBooleanSetting(chkTotalCostDiff.Checked, ChangeAutoCreateIncludeTotalCostDiff, true);
      UserPreferences.SaveBooleanSetting(chkSeparateChange.Checked, ChangeAutoCreateSeparateChange, true);
      SaveCreateMode();
    }

    private void LoadUserPreferences()
    {
      // With no saved preference, the budget type follows the job's tracking mode; rbCostItem is
      // set explicitly as the complement.
      rbAccount.Checked = UserPreferences.IsCheckedByDefault(BudgetTypeModeAccount, mJob.IsTrackingByAccount);
      rbCostItem.Checked = !rbAccount.Checked;
      // All difference options default to checked when nothing is saved.
      chkQtyDiff.Checked = UserPreferences.IsCheckedByDefault(ChangeAutoCreateIncludeQuantityDiff, true);
      chkManHrsDiff.Checked = UserPreferences.IsCheckedByDefault(ChangeAutoCreateIncludeManHourDiff, true);
      chkTotalCostDiff.Checked = UserPreferences.IsCheckedByDefault(ChangeAutoCreateIncludeTotalCostDiff, true);
      chkSeparateChange.Checked = UserPreferences.IsCheckedByDefault(ChangeAutoCreateSeparateChange, true);
      RestoreCreateMode();
    }

    /// <summary>
    /// Writes only when the selection differs from what GetCreateMode reports. An unsaved
    /// preference reads as scratch, so choosing scratch on first use writes nothing. If neither
    /// radio is checked, nothing is written.
    /// </summary>
    private void SaveCreateMode()
    {
      string savedMode = GetCreateMode(CreateModeName);
      if (rbCreateFromScratch.Checked && !Object.Equals(savedMode, CreateModeScratch))
      {
        UserPreferences.SaveUserPreference(CreateModeName, CreateModeScratch);
      }
      else if (rbCreateFromCbs.Checked && !Object.Equals(savedMode, CreateModeCbs))
      {
        UserPreferences.SaveUserPreference(CreateModeName, CreateModeCbs);
      }
    }

    /// <summary>
    /// An unrecognized stored value falls back to scratch, the same as an empty one.
    /// </summary>
    private void RestoreCreateMode()
    {
      switch (GetCreateMode(CreateModeName))
      {
        case CreateModeScratch:
          rbCreateFromScratch.Checked = true;
          break;
        case CreateModeCbs:
          rbCreateFromCbs.Checked = true;
          break;
        default:
          rbCreateFromScratch.Checked = true;
          break;
      }  
    }

    /// <summary>
    /// Returns CreateModeScratch for a null or empty preference, so callers never receive an empty
    /// mode.
    /// </summary>
    private string GetCreateMode(string name)
    {
      string mode = UserPreferences.GetUserPreference(name);
      if (!string.IsNullOrEmpty(mode))
      {
        return mode;
      }

      return CreateModeScratch;
    }

    public override void HDDispose()
    {
      // Detaches the mode handlers before the base class disposes the controls.
      rbCreateFromCbs.CheckedChanged -= HandleModeCheckedChanged;
      rbCreateFromScratch.CheckedChanged -= HandleModeCheckedChanged;
      base.HDDispose();
    }

    #endregion Instance Methods
  }
}
