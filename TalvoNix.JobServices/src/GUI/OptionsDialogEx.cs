/*
 * Runs a category-tree options dialog. Each tree node's Tag holds a settings panel, and selecting
 * the node docks that panel on the right. The constructor creates every panel, wires the handlers
 * and calls LoadData, which copies current configuration, preferences and license state into the
 * panels and into the public read-only properties. OK runs the options, attachments and security
 * validators in order; only if all pass do the Process methods run. They write general options
 * straight to configuration and preferences, put network, attachment, language and timesheet
 * choices into the public properties, and may change the base currency. License borrow, return and
 * reactivate act at once through the security manager, and closing without OK undoes any live
 * visual-style preview.
 */
namespace TalvoNix.JobServices.GUI
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using System.Drawing;
	using System.ComponentModel;
	using System.Collections;

	using DevExpress.XtraEditors;
	using DevExpress.XtraEditors.Controls;
	using DevExpress.XtraEditors.Repository;

	using DevExpress.XtraGrid.Views.Base;

	using DevExpress.XtraSpreadsheet;

	using TalvoNix.DataAccess;
	using TalvoNix.SecurityServices;
	using TalvoNix.UserInterface;

	using CommonStrings = TalvoNix.CommonStrings;
	using Configuration = TalvoNix.UtilityServices.Configuration;
	using AppConfiguration = TalvoNix.UtilityServices.Configuration.AppConfiguration;
	using ActiveDirectoryUtility = TalvoNix.ActiveDirectoryServices.ActiveDirectoryUtility;
	using DirectoryEntryInfo = TalvoNix.ActiveDirectoryServices.DirectoryEntryInfo;
	using ActivationServices = TalvoNix.SecurityServices.ActivationServices;
	using UIContent = TalvoNix.UserInterface.UIContent;
	using LanguageUtility = TalvoNix.UtilityServices.Configuration.LanguageUtility;
	using LanguageInfo = TalvoNix.UtilityServices.Configuration.LanguageUtility.LanguageInfo;
	using ErrorHandler = TalvoNix.UserInterface.ErrorHandler;
	using TalvoNix.JobServices;

	/// <summary>
	/// The OK, Cancel and Restore buttons, the category tree, the split panel and ActionManager
	/// come from OptionsFormEx; this class supplies their content and behaviour. Each settings
	/// panel is created once per dialog. A panel is added to the right-hand pane only when its node
	/// is first selected, and it is reused after that.
	/// </summary>
	public class OptionsDialogEx : OptionsFormEx
	{
		#region Fields

		/// <summary>
		/// Inclusive maximum for every decimal-precision field. ValidateOptionsFields accepts 0
		/// through 15, so 15 passes and 16 is rejected.
		/// </summary>
		private const int PrecisionUpperLimit = 15;

		/// <summary>
		/// ValidateOptionsFields fills these parsed precision values from the text boxes, and
		/// ProcessOptions passes them to SetDecimalPrecision. ProcessOptions must therefore run
		/// only after a successful validation in the same OK click, or it would write stale or
		/// default values.
		/// </summary>
		private int CostSummaryPrecision;
		private int UnitCostPrecision;
		private int QuantityPrecision;
		private int ShortPercentPrecision;
		private int LongPercentPrecision;
		private int CurrencyRatePrecision;
		/// <summary>
		/// Filled during validation only, for the minimum-interval check; ProcessOptions reads the
		/// up-down control directly instead of this field.
		/// </summary>
		private int mAutoSaveIntervalMinutes;

		private Hashtable mListBoxes;
		/// <summary>
		/// Column sorters for the two license lists. LoadData creates them before calling
		/// RefreshLicenses, which reads their Sorting state, so that order must be kept.
		/// </summary>
		private SortByColumn sbcLicenses;
		private SortByColumn sbcBorrowed;
		/// <summary>
		/// Enterprise module found by the last RefreshLicenses, or null when the license has none.
		/// When set, every listed module shows the enterprise availability. Borrow enabling, return
		/// enabling and module-name lookup then act on all list rows instead of only the selected
		/// rows.
		/// </summary>
		private ModuleInfo mEnterpriseModuleInfo;
		/// <summary>
		/// Resolved directory groups per role text box. A present key, even with a null value,
		/// means Validating needs no lookup for that text. TextChanged removes the key, so edited
		/// text gets resolved again. ValidateSecurityFields checks the values on OK.
		/// </summary>
		private Dictionary<TextBox, DirectoryEntryInfo[]> mSecurityGroups;

		/// <summary>
		/// One panel per tree node. InitTree stores each panel in its node's Tag, which is how
		/// tvCategories_AfterSelect finds the panel to show.
		/// </summary>
		private OptionsGeneralControl mOptionsGeneralControl;
		private OptionsDecimalPrecisionControl mOptionsDecimalPrecisionControl;
		private OptionsFaxMailControl mOptionsFaxMailControl;
		private OptionsAccountsControl mOptionsAccountsControl;
		private NetworkSettingsDeploymentModeControl mNetworkSettingsDeploymentModeControl;
		private NetworkSettingsSqlSecurityControl mNetworkSettingsSqlSecurityControl;
		private NetworkSettingsAdvancedDbControl mNetworkSettingsAdvancedDbControl;
		private NetworkSettingsSecurityRolesControl mNetworkSettingsSecurityRolesControl;
		private AttachmentSettingsControl mAttachmentSettingsControl;
		private TimesheetWarehouseSettingsControl mTimesheetWarehouseSettingsControl;
		private LicenseControl mLicenseControl;
		private CurrencySettingsControl mCurrencyControl;

		/// <summary>
		/// The nodes created under deployment conditions in InitTree stay null when their branch is
		/// skipped, so code must not assume every node exists.
		/// </summary>
		private TreeNode tnOptions;
		private TreeNode tnGeneral;
		private TreeNode tnDecimalPrecision;
		private TreeNode tnFaxMail;
		private TreeNode tnAccounts;
		private TreeNode tnNetwork;
		private TreeNode tnDeploymentMode;
		private TreeNode tnSqlSecurity;
		private TreeNode tnAdvancedDatabaseSettings;
		private TreeNode tnSqlRoles;
		private TreeNode tnAttachments;
		private TreeNode tnTimesheets;
		private TreeNode tnLicenses;
		private TreeNode tnCurrency;

		#endregion

		#region OptionsDialogEx

		/// <summary>
		/// Order matters here. Panels exist before InitTree stores them in node tags. Enable-toggle
		/// handlers are attached before LoadData, which also calls some of them directly. The
		/// language prompt and the security group handlers are attached after LoadData, so its
		/// assignments neither prompt the user nor evict the group cache.
		/// </summary>
		public OptionsDialogEx()
		{
			mListBoxes = new Hashtable();
			mSecurityGroups = new Dictionary<TextBox, DirectoryEntryInfo[]>();
			mOptionsGeneralControl = new OptionsGeneralControl();
			mOptionsDecimalPrecisionControl = new OptionsDecimalPrecisionControl();
			mOptionsFaxMailControl = new OptionsFaxMailControl();
			mOptionsAccountsControl = new OptionsAccountsControl();
			mNetworkSettingsDeploymentModeControl = new NetworkSettingsDeploymentModeControl();
			mNetworkSettingsSqlSecurityControl = new NetworkSettingsSqlSecurityControl();
			mNetworkSettingsAdvancedDbControl = new NetworkSettingsAdvancedDbControl();
			mNetworkSettingsSecurityRolesControl = new NetworkSettingsSecurityRolesControl();
			mAttachmentSettingsControl = new AttachmentSettingsControl();
			mTimesheetWarehouseSettingsControl = new TimesheetWarehouseSettingsControl();
			mLicenseControl = new LicenseControl();
			mCurrencyControl = new CurrencySettingsControl();

			InitTree();

			btnOK.Click += new EventHandler(btnOk_Click);
			btnCancel.Click += new EventHandler(btnCancel_Click);
			btnRestoreAllDefaults.Click += new EventHandler(btnRestoreAllDefaults_Click);
			tvCategories.AfterSelect += new TreeViewEventHandler(tvCategories_AfterSelect);
			Name = "OptionsDialogEx";

            // GENERAL CONTROL EVENT HANDLERS //
            mOptionsFaxMailControl.chkIsFaxMail.CheckedChanged += new EventHandler(chkIsFaxMail_CheckedChanged);
            mOptionsGeneralControl.chkAutoSave.CheckedChanged += new EventHandler(chkAutoSave_CheckedChanged);
            mOptionsGeneralControl.cboLanguage.QueryPopUp += new CancelEventHandler(cboLanguage_QueryPopUp);
            // Lets the style drop-down show up to twenty entries before it scrolls.
            mOptionsGeneralControl.cboVisualStyle.Properties.DropDownRows = 20;
            mOptionsGeneralControl.cboVisualStyle.QueryPopUp += new CancelEventHandler(cboVisualStyle_QueryPopUp);
            mOptionsGeneralControl.cboVisualStyle.SelectedValueChanged += new EventHandler(cboVisualStyle_SelectedValueChanged);
			mOptionsGeneralControl.cboDefaultForm.QueryPopUp += new CancelEventHandler(cboDefaultForm_QueryPopUp);
			// The three general combos start with no items. Their lists are filled on first popup
			// by the QueryPopUp handlers; LoadData only sets their displayed text.
			Utility.ConfigureComboBox(null, mOptionsGeneralControl.cboLanguage.Properties, new object[0], false, false);
			Utility.ConfigureComboBox(null, mOptionsGeneralControl.cboVisualStyle.Properties, new object[0], false, false);
			Utility.ConfigureComboBox(null, mOptionsGeneralControl.cboDefaultForm.Properties, new object[0], false, false);

			//DEPLOYMENT CONTROL EVENT HANDLERS //
			mNetworkSettingsDeploymentModeControl.rdbStandalone.Click += new EventHandler(HandleModeChanged);
			mNetworkSettingsDeploymentModeControl.rdbNetwork.Click += new EventHandler(HandleModeChanged);

			//DATABASE LOGIN CONTROL EVENT HANDLERS //
			mNetworkSettingsSqlSecurityControl.rbWindowsAuthentication.Click += new EventHandler(HandleAuthenticationChanged);
			mNetworkSettingsSqlSecurityControl.rbSQLLogin.Click += new EventHandler(HandleAuthenticationChanged);

			//DATABASE PATHS CONTROL EVENT HANDLERS //
			mNetworkSettingsAdvancedDbControl.btnBrowseServerDataPath.Click += new EventHandler(HandleBrowseDataPath);
			mNetworkSettingsAdvancedDbControl.btnBrowseLocalDataPath.Click += new EventHandler(HandleBrowseDataPath);
			mNetworkSettingsAdvancedDbControl.btnBrowseServerLogPath.Click += new EventHandler(HandleBrowseLogPath);
			mNetworkSettingsAdvancedDbControl.btnBrowseLocalLogPath.Click += new EventHandler(HandleBrowseLogPath);

			//ATTACHMENTS PATHS CONTROL EVENT HANDLERS //
			mAttachmentSettingsControl.btnBrowseAttachments.Click += new EventHandler(HandleBrowseAttachmentsPath);
			mAttachmentSettingsControl.rbAttachmentsEnabled.Click += new EventHandler(HandleAttachmentsEnabledChanged);
			mAttachmentSettingsControl.rbAttachmentsLinkOnly.Click += new EventHandler(HandleAttachmentsEnabledChanged);
			mAttachmentSettingsControl.txtAttachmentsPath.Validated += new EventHandler(this.txtAttachmentsPath_Validated);

			//LICENSES CONTROL EVENT HANDLERS //
			mLicenseControl.lvwLicenses.DoubleClick += new EventHandler(lvwLicenses_DoubleClick);
			mLicenseControl.lvwLicenses.SelectedIndexChanged += new EventHandler(lvwLicenses_SelectedIndexChanged);
			mLicenseControl.lvwBorrowed.SelectedIndexChanged += new EventHandler(lvwBorrowed_SelectedIndexChanged);
			mLicenseControl.nudDays.Validating += new CancelEventHandler(nudDays_Validating);
			mLicenseControl.btnBorrow.Click += new EventHandler(HandleBorrow);
			mLicenseControl.btnReturn.Click += new EventHandler(HandleReturn);
			mLicenseControl.btnRefresh.Click += new EventHandler(HandleRefresh);
			mLicenseControl.btnReactivate.Click += new EventHandler(HandleReactivate);

            // BASE CURRENCY CONTROL EVENT HANDLERS
			mCurrencyControl.cboBaseCurrency.QueryPopUp += HandleBaseCurrencyQueryPopUp;

			// Seeds both the panels and the public properties from configuration. Sections the
			// user never touches therefore keep their configured values in the properties after
			// OK.
			LoadData();

			// attach this event handler after loading data, so that when
			// data is loaded from user prefs, the language won't change.
            // warning dialog will do nothing and it will be ambiguous to
            // the user if the language in the combo changed and it reverted
            // back to the original.
			mOptionsGeneralControl.cboLanguage.EditValueChanging += new ChangingEventHandler(HandleCboLanguageEditValueChanging);

			// Runs last. It attaches TextChanged only after LoadData has filled the group boxes,
			// and it seeds the cache with null entries so the loaded names are accepted without a
			// directory lookup.
			AttachSecurityEventHandlers();
		}

		/// <summary>
		/// Prompts before the language combo value changes; answering No cancels the edit, so the
		/// old value stays. When both sides give the same text, including both being null, there is
		/// no prompt.
		/// </summary>
		private void HandleCboLanguageEditValueChanging(object sender, ChangingEventArgs e)
		{
			if (e.NewValue?.ToString() == e.OldValue?.ToString())
			{
				return;
			}

			if (DialogResult.No == Utility.MessageBoxShow(this, UIContent.WarningLanguageChanged, UIContent.Attention, MessageBoxButtons.YesNo))
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Applies the chosen style at once as a preview. OnClosing reverts it unless the dialog
		/// closes with OK, and ProcessOptions saves the style name to preferences.
		/// </summary>
		private void cboVisualStyle_SelectedValueChanged(object sender, EventArgs e)
		{
			var styleName = this.mOptionsGeneralControl.cboVisualStyle.SelectedItem as VisualStyleHelper.VisualStyleName;

			if (styleName != null)
			{
				VisualStyleHelper.SetVisualStyle(styleName);
			}
		}

		#endregion

		#region Options

		/// <summary>
		/// LoadData seeds these dialog results from configuration, and the Process methods
		/// overwrite them on OK. Nothing in this class copies them back into AppConfiguration.
		/// </summary>
		public string Language { get; private set; }
		public bool UseWindowsAuthentication { get; private set; }
		public string LoginName { get; private set; }
		public string LoginPassword { get; private set; }
		public string UsersGroup { get; private set; }
		public string AdminsGroup { get; private set; }
		public string JobDeletersGroup { get; private set; }
		public bool UseRoles { get; private set; }
		public string AttachmentsPath {get; private set;}
		public bool AttachmentsEnabled {get; private set;}

		/// <summary>
		/// Stored as the DayOfWeek whose number equals the week-start combo index; for example,
		/// index 1 is Monday.
		/// </summary>
		public DayOfWeek WeekStartDay { get; private set; }

		/// <summary>
		/// Holds a format string, not a rendered date. It is one of the four choices built in
		/// LoadData, or the configured value if none of them matched.
		/// </summary>
		public string DateFormat { get; private set; }

		/// <summary>
		/// Loaded from the database in LoadData. ValidateAccountCodeSeparator compares the text box
		/// against it to detect a change.
		/// </summary>
		public string AccountHierarchySeparator { get; private set; }

		// Network Settings
		public AppConfiguration.DeploymentMode DeploymentMode { get; private set; }
		/// <summary>
		/// Set through GetDbHost, so a blank entry becomes "(local)".
		/// </summary>
		public string DbHost { get; private set; }
		public string DbInstance { get; private set; }
		public string DatabaseServerDatabasesPath { get; private set; }
		public string DatabaseServerDatabaseLogsPath { get; private set; }
		public string LocalDatabasesPath { get; private set; }
		public string LocalDatabaseLogsPath { get; private set; }

		/// <summary>
		/// Folder picker for the two data-path boxes; the sender decides which box gets the result.
		/// The path is normalised to backslashes with one trailing backslash, and a null result
		/// leaves both boxes unchanged.
		/// </summary>
		private void HandleBrowseDataPath(object sender, EventArgs e)
		{
			// browse
			string selectedPath = null;

			selectedPath = Utility.PromptFolderPath(this, UIContent.OptionsDialogExBrowseDataPath, null);
			
			if (selectedPath != null)
			{
				if (sender == mNetworkSettingsAdvancedDbControl.btnBrowseServerDataPath)
				{
					// Example: a picked D:/Sql/Data is stored as D:\Sql\Data\ .
					mNetworkSettingsAdvancedDbControl.txtDatabaseServerDatabasesPath.Text = AdjustPath(selectedPath, SlashType.Back, true);
				}
				else if (sender == mNetworkSettingsAdvancedDbControl.btnBrowseLocalDataPath)
				{
					mNetworkSettingsAdvancedDbControl.txtLocalDatabasesPath.Text = AdjustPath(selectedPath, SlashType.Back, true);
				}
			}
		}

		/// <summary>
		/// Works like HandleBrowseDataPath, but fills the two log-path boxes and uses its own
		/// prompt text.
		/// </summary>
		private void HandleBrowseLogPath(object sender, EventArgs e)
		{
			// browse
			string selectedPath = null;

			selectedPath = Utility.PromptFolderPath(this, UIContent.OptionsDialogExBrowseLogPath, null);

			if (selectedPath != null)
			{
				if (sender == mNetworkSettingsAdvancedDbControl.btnBrowseServerLogPath)
				{
					mNetworkSettingsAdvancedDbControl.txtDatabaseServerDatabaseLogsPath.Text = AdjustPath(selectedPath, SlashType.Back, true);
				}
				else if (sender == mNetworkSettingsAdvancedDbControl.btnBrowseLocalLogPath)
				{
					mNetworkSettingsAdvancedDbControl.txtLocalDatabaseLogsPath.Text = AdjustPath(selectedPath, SlashType.Back, true);
				}
			}
		}

		/// <summary>
		/// Must run only once per dialog: a second run would throw, because Dictionary.Add rejects
		/// a box that is already a key.
		/// </summary>
		private void AttachSecurityEventHandlers()
		{
			mNetworkSettingsSecurityRolesControl.chkUseRoles.CheckedChanged += new EventHandler(chkUseRoles_CheckedChanged);
			mNetworkSettingsSecurityRolesControl.btnBrowseUsers.Click += new EventHandler(HandleBrowseUsers);
			mNetworkSettingsSecurityRolesControl.btnBrowseAdministrators.Click += new EventHandler(HandleBrowseAdministrators);
			mNetworkSettingsSecurityRolesControl.btnBrowseDeleters.Click += new EventHandler(HandleBrowseDeleters);
			mNetworkSettingsSecurityRolesControl.txtUsersGroup.Validating += new CancelEventHandler(HandleSecurityGroupValidating);
			mNetworkSettingsSecurityRolesControl.txtAdminsGroup.Validating += new CancelEventHandler(HandleSecurityGroupValidating);
			mNetworkSettingsSecurityRolesControl.txtJobDeletersGroup.Validating += new CancelEventHandler(HandleSecurityGroupValidating);
			mNetworkSettingsSecurityRolesControl.txtUsersGroup.TextChanged += new EventHandler(HandleSecurityGroupTextChanged);
			mNetworkSettingsSecurityRolesControl.txtAdminsGroup.TextChanged += new EventHandler(HandleSecurityGroupTextChanged);
			mNetworkSettingsSecurityRolesControl.txtJobDeletersGroup.TextChanged += new EventHandler(HandleSecurityGroupTextChanged);
			// The null values mark the loaded texts as accepted. Validating skips the lookup while
			// a key exists, and CheckSecurityGroupMembership treats a null entry as valid.
			mSecurityGroups.Add(mNetworkSettingsSecurityRolesControl.txtUsersGroup, null);
			mSecurityGroups.Add(mNetworkSettingsSecurityRolesControl.txtAdminsGroup, null);
			mSecurityGroups.Add(mNetworkSettingsSecurityRolesControl.txtJobDeletersGroup, null);
			// Syncs the role controls with the loaded checkbox. The dialog is not yet visible at
			// this point, so no authentication prompt appears.
			chkUseRoles_CheckedChanged(null, null);
		}

		#endregion

		#region OptionsDialogEx event handlers
		/// <summary>
		/// Fills the language list on the first popup only; later popups find a non-empty list and
		/// return at once.
		/// </summary>
		private void cboLanguage_QueryPopUp(object sender, CancelEventArgs e)
		{
			if(mOptionsGeneralControl.cboLanguage.Properties.Items.Count > 0)
			{
				return;
			}

			List<object> newList = new List<object>();
			newList.AddRange(LanguageUtility.GetLanguageChoices());
			mOptionsGeneralControl.cboLanguage.Properties.Items.Clear();
			mOptionsGeneralControl.cboLanguage.Properties.Items.AddRange(newList);
		}

		/// <summary>
		/// Same lazy fill as the language combo, using the known visual style names.
		/// </summary>
		private void cboVisualStyle_QueryPopUp(object sender, CancelEventArgs e)
		{
			if (mOptionsGeneralControl.cboVisualStyle.Properties.Items.Count > 0)
			{
				return;
			}

			List<object> newList = new List<object>(VisualStyleHelper.VisualStyleNames);
			
			mOptionsGeneralControl.cboVisualStyle.Properties.Items.Clear();
			mOptionsGeneralControl.cboVisualStyle.Properties.Items.AddRange(newList);
		}
		#endregion

		#region OptionsDialogEx helper methods

		/// <summary>
		/// Same lazy fill, using the default-form choices.
		/// </summary>
		private void cboDefaultForm_QueryPopUp(object sender, CancelEventArgs e)
		{
			if(mOptionsGeneralControl.cboDefaultForm.Properties.Items.Count > 0)
			{
				return;
			}

			List<object> newList = new List<object>();
			newList.AddRange(DefaultFormPreference.DefaultFormOptions);
			mOptionsGeneralControl.cboDefaultForm.Properties.Items.Clear();
			mOptionsGeneralControl.cboDefaultForm.Properties.Items.AddRange(newList);
		}

		#endregion

		#region Option event handlers

		#region Base Currency Combo

        /// <summary>
        /// Rebuilding the list on every popup keeps it current with the library table while
        /// preserving the selection.
        /// </summary>
        private void HandleBaseCurrencyQueryPopUp(object sender, CancelEventArgs e)
		{
			this.RefreshCurrencyComboBox();
		}

		/// <summary>
		/// Rebuilds the currency list and keeps the current choice. The choice is the selected name
		/// or, when nothing is selected yet, the configured base currency. It is located by binary
		/// search in the sorted names and falls back to index 0 when missing. Example: with names
		/// CAD, EUR, USD and EUR selected, the index is 1; a stored GBP gives a negative search
		/// result and so index 0.
		/// </summary>
		private void RefreshCurrencyComboBox()
		{
			string selecteCurrencyName = (string)this.mCurrencyControl.cboBaseCurrency.SelectedItem;

			// if combo not intialized, try to get default currency name
			if (string.IsNullOrEmpty(selecteCurrencyName))
			{
				CurrencyInfo defaultBaseCurrency = Utility.BaseCurrencyInfo;
				if (defaultBaseCurrency != null)
				{
					selecteCurrencyName = defaultBaseCurrency.Name;
				}
			}

			int selectedIndex = 0; // default to this

			string[] currencyNames = this.GetLibraryCurrencyNames();
			if (!string.IsNullOrEmpty(selecteCurrencyName))
			{
				// Binary search gives a correct index only because GetLibraryCurrencyNames sorts
				// the array with the same default comparer.
				selectedIndex = Array.BinarySearch(currencyNames, selecteCurrencyName);
				if (selectedIndex < 0)
				{
					selectedIndex = 0;
				}
			}

			this.mCurrencyControl.cboBaseCurrency.Properties.Items.Clear();
			this.mCurrencyControl.cboBaseCurrency.Properties.Items.AddRange(currencyNames);
            this.mCurrencyControl.cboBaseCurrency.SelectedIndex = selectedIndex;
		}

		/// <summary>
		/// Reads currency names from the library table, ordered by the table query and then sorted
		/// again in memory. Any exception is swallowed, so callers get whatever names were
		/// collected, possibly none.
		/// </summary>
		private string[] GetLibraryCurrencyNames()
		{
			List<string> currencyNames = new List<string>();

			try
			{
				// load all currencies from library
				DataTable currencyTable = DataAccessManager.LoadTable("HDLibrary", "Currencies");
				if (currencyTable != null)
				{
					DataRow[] currenciesRows = currencyTable.Select(
						string.Empty,
						"Name ASC");

					foreach (DataRow row in currenciesRows)
					{
						currencyNames.Add(DataAccessManager.GetSafeDbString(row["Name"]));
					}

					// List.Sort makes the order match the comparer Array.BinarySearch uses in
					// RefreshCurrencyComboBox; the DataTable ordering need not match it.
					currencyNames.Sort();
				}
			}
			catch
			{
			}

			return currencyNames.ToArray();
		}

		#endregion

		#region Library Currencies list

		/// <summary>
		/// Attachment settings can be changed only when the program was not started with
		/// command-line options, the deployment is a network one and this machine is the server.
		/// With showPrompt the panel's explanation message is hidden or shown to match; without it
		/// only the answer is returned.
		/// </summary>
		private bool CanDoAttachments(bool showPrompt)
		{
			if (!AppConfiguration.IsLaunchedWithCommandLineOptions)
			{
				if (AppConfiguration.Instance.IsNetworkDeployment)
				{
					if (Configuration.NetApiWrapper.CheckIsServer())
					{
						if (showPrompt)
						{
							mAttachmentSettingsControl.pnlNetMsg.Visible = false;
						}
						return true;
					}
				}
			}

			if (showPrompt)
			{
				var errorMessage = string.Format(UIContent.OptionsDialogExErrorAttachmentSettingsUnavailable, CommonStrings.Tokens.Components.ProductNameEstimate);
				mAttachmentSettingsControl.lblNetMsg.Text = errorMessage;
				mAttachmentSettingsControl.pnlNetMsg.Visible = true;
			}

			return false;
		}

		#endregion

		#region Opertions Tree View
		/// <summary>
		/// Switches the right-hand pane to the panel in the node's Tag. Group nodes have no Tag and
		/// are ignored, so the previous panel stays visible. A panel is added to the pane on its
		/// first selection and reused afterwards.
		/// </summary>
		private void tvCategories_AfterSelect(object sender, TreeViewEventArgs e)
		{
			if (e.Node != null)
			{
				TreeNode node = e.Node;
				if (node.Tag != null)
				{
					foreach (Control control in pnlSplitter.Panel2.Controls)
					{
						control.Visible = false;
					}

					// select right appropriate control
					UserControl targetControl = (UserControl)node.Tag;
					if(!pnlSplitter.Panel2.Controls.Contains(targetControl))
					{
						pnlSplitter.Panel2.Controls.Add(targetControl);
					}

					targetControl.Visible = true;
					targetControl.BringToFront();
					targetControl.Dock = DockStyle.Fill;

					// Refreshes the attachments availability message every time that panel is
					// shown.
					if (targetControl == this.mAttachmentSettingsControl)
					{
						CanDoAttachments(true);
					}

					// The bubble help needs the license list on screen, which becomes true only
					// once the panel has been made visible above.
					if (targetControl == this.mLicenseControl && this.mLicenseControl.Visible)
					{
						this.ShowLicensesInUseBubbleHelp();
					}
				}
			}
		}
		#endregion

		#region Options Tree
		/// <summary>
		/// Builds the category tree. Cloud deployments get only General and Decimal Precision. The
		/// Network group appears in standalone deployments or when the program was not started with
		/// command-line options. Example: standalone with command-line options gives SQL Security,
		/// Advanced Database and Security Roles, but no Deployment Mode.
		/// </summary>
		private void InitTree()
		{
			tnOptions = tvCategories.Nodes.Add(UIContent.OptionsDialogExTreeNodeOptions);
			tnOptions.Name = "tnOptions";

			tnGeneral = tnOptions.Nodes.Add(UIContent.OptionsDialogExTreeNodeGeneral);
			tnGeneral.Name = "tnGeneral";
			tnGeneral.Tag = mOptionsGeneralControl;

			tnDecimalPrecision = tnOptions.Nodes.Add(UIContent.OptionsDialogExTreeNodeDecimalPrecision);
			tnDecimalPrecision.Name = "tnDecimalPrecision";
			tnDecimalPrecision.Tag = mOptionsDecimalPrecisionControl;

			if (!Configuration.AppConfiguration.Instance.IsCloudDeployment)
			{
				tnFaxMail = tnOptions.Nodes.Add(UIContent.OptionsDialogExTreeNodeFaxMail);
				tnFaxMail.Name = "tnFaxMail";
				tnFaxMail.Tag = mOptionsFaxMailControl;

				tnAccounts = tnOptions.Nodes.Add(UIContent.OptionsDialogExTreeNodeAccounts);
				tnAccounts.Name = "tnAccounts";
				tnAccounts.Tag = mOptionsAccountsControl;

                // A network deployment started with command-line options gets no Network group at
                // all.
                if (AppConfiguration.Instance.IsStandaloneDeployment || !AppConfiguration.IsLaunchedWithCommandLineOptions)
                {
                    tnNetwork = tvCategories.Nodes.Add(UIContent.OptionsDialogExTreeNodeNetwork);
                    tnNetwork.Name = "tnNetwork";

                    // Network Settings
                    if (!AppConfiguration.IsLaunchedWithCommandLineOptions)
                    {
                        tnDeploymentMode = tnNetwork.Nodes.Add(UIContent.OptionsDialogExTreeNodeDeploymentMode);
                        tnDeploymentMode.Name = "tnDeploymentMode";
                        tnDeploymentMode.Tag = mNetworkSettingsDeploymentModeControl;
                    }

                    tnSqlSecurity = tnNetwork.Nodes.Add(UIContent.OptionsDialogExTreeNodeSqlSecurity);
                    tnSqlSecurity.Name = "tnSqlSecurity";
                    tnSqlSecurity.Tag = mNetworkSettingsSqlSecurityControl;

                    // This condition must match LoadData and ProcessNetworkSettings, which read
                    // and write the advanced panel only in this same case.
                    if (AppConfiguration.Instance.IsStandaloneDeployment && AppConfiguration.IsLaunchedWithCommandLineOptions)
                    {
                        tnAdvancedDatabaseSettings = tnNetwork.Nodes.Add(UIContent.OptionsDialogExTreeNodeAdvancedDbSettings);
                        tnAdvancedDatabaseSettings.Name = "tnAdvancedDatabaseSettings";
                        tnAdvancedDatabaseSettings.Tag = mNetworkSettingsAdvancedDbControl;
                    }

                    tnSqlRoles = tnNetwork.Nodes.Add(UIContent.OptionsDialogExTreeNodeSecurityRoles);
                    tnSqlRoles.Name = "tnSqlRoles";
                    tnSqlRoles.Tag = mNetworkSettingsSecurityRolesControl;
                }

				// Attachments Settings
				tnAttachments = tvCategories.Nodes.Add(UIContent.OptionsDialogExTreeNodeAttachments);
				tnAttachments.Name = "tnAttachments";
				tnAttachments.Tag = mAttachmentSettingsControl;

				// Timesheet Warehouse Settings
				tnTimesheets = tvCategories.Nodes.Add(UIContent.OptionsDialogExTreeNodeTimesheetWarehouse);
				tnTimesheets.Name = "tnTimesheets";
				tnTimesheets.Tag = mTimesheetWarehouseSettingsControl;

				// License Settings
				tnLicenses = tvCategories.Nodes.Add(UIContent.OptionsDialogExTreeNodeLicenses);
				tnLicenses.Name = "tnLicenses";
				tnLicenses.Tag = mLicenseControl;

				//Currency Settings
				tnCurrency = tvCategories.Nodes.Add(UIContent.OptionsDialogExTreeNodeCurrency);
				tnCurrency.Name = "tnCurrency";
				tnCurrency.Tag = mCurrencyControl;
			}

			// Keeps the selected node highlighted while focus is in a settings panel.
			tvCategories.HideSelection = false;
		}
		#endregion

		#region overriden
		/// <summary>
		/// Runs on every visibility change, including hiding. It hides all panels, then selects the
		/// first node that carries a panel, which shows that panel through AfterSelect. With no
		/// such node, the no-access message replaces the dialog body. Example: in the usual tree
		/// the Options group has no Tag, so its first child, General, is selected.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			foreach(Control ctrl in pnlSplitter.Panel2.Controls)
			{
				ctrl.Visible = false;
			}

			tvCategories.ExpandAll();

			if (this.tvCategories.Nodes == null || this.tvCategories.Nodes.Count == 0)
			{
                // User has no options to display
                ShowSecurityMessage();
            }
			else
			{
                TreeNode actionableNode = GetFirstActionableNode(this.tvCategories.Nodes);

                if (actionableNode == null)
                {
                    // User has no options to display
                    ShowSecurityMessage();
                }
                else
                {
				    tvCategories.SelectedNode = actionableNode;
                }
			}

			// Refreshes the attachments message whichever panel ends up shown.
			this.CanDoAttachments(true);

			base.OnVisibleChanged(e);
		}

        /// <summary>
        /// Replaces the dialog body with a centred no-access label. The tree side collapses and OK
        /// and Restore are hidden, so Cancel is the way out.
        /// </summary>
        private void ShowSecurityMessage()
        {
            Label label = new Label();
            label.TextAlign = ContentAlignment.MiddleCenter;
            label.Text = UIContent.OptionsDialogExErrorNoAccess;
            pnlSplitter.Panel1Collapsed = true;
            pnlSplitter.Panel2.Controls.Add(label);
            label.Dock = DockStyle.Fill;

            btnOK.Visible = false;
            btnRestoreAllDefaults.Visible = false;
        }

        /// <summary>
        /// Depth-first, pre-order search for the first node with a Tag; a parent with a Tag is
        /// returned before its children. Returns null for a null or empty collection, or when no
        /// node in the subtree has a Tag.
        /// </summary>
        private TreeNode GetFirstActionableNode(TreeNodeCollection nodes)
        {
            if (nodes == null || nodes.Count == 0)
            {
                return null;
            }

            foreach (TreeNode node in nodes)
            {
                if (node.Tag != null)
                {
                    return node;
                }

                TreeNode foundNode = GetFirstActionableNode(node.Nodes);
                if (foundNode != null)
                {
                    return foundNode;
                }
            }

            return null;
        }
		#endregion

		#region button handlers

		/// <summary>
		/// The three validators run in order and stop at the first failure, because &amp;&amp;
		/// short-circuits; later validators then show no messages. Only when all pass are settings
		/// processed and DialogResult set to OK, which closes the modal dialog. On failure the
		/// dialog stays open.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			bool validation = false;

			if (ValidateOptionsFields()
				&& ValidateAttachmentFields()
				&& ValidateSecurityFields())
			{
				ProcessOptions();
				ProcessAttachmentSettings();
				ProcessNetworkSettings();
				this.ProcessTimesheets();

				// Currency is handled last. A failed currency check only skips the currency change
				// and does not keep the dialog open.
				if (this.ValidateCurrency())
				{
					this.ProcessCurrency();
				}
				
				validation = true;
			}

			if (validation)
			{
				this.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Any close without OK, including Cancel or the title-bar button, reloads the saved visual
		/// style so a live preview is undone.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			// when closing with DialogResult != OK we should dissmiss all changes to themes
			if (this.DialogResult != DialogResult.OK)
			{
				VisualStyleHelper.SetVisualStyleFromUserPreferences();
			}
			
			base.OnClosing(e);
		}

		/// <summary>
		/// Passes at once when attachment settings cannot be changed here. With attachments enabled
		/// and a failed path check, it selects the Attachments node so the problem is in view.
		/// Link-only mode skips the path check entirely.
		/// </summary>
		private bool ValidateAttachmentFields()
		{
			if (!CanDoAttachments(false))
			{
				// We aren't allowed to set these options, so don't fail
				return true;
			}

			bool isValid = true;
			if (mAttachmentSettingsControl.rbAttachmentsEnabled.Checked && !ValidateAttachmentsPath())
			{
				isValid = false;
				// Only top-level nodes are searched; that is enough because InitTree adds
				// Attachments at the root.
				foreach (TreeNode node in tvCategories.Nodes)
				{
					if (node.Tag == mAttachmentSettingsControl)
					{
						tvCategories.SelectedNode = node;
					}
				}
			}

			return isValid;
		}

		/// <summary>
		/// Returns true when the currency may be processed: either unchanged, or changed while no
		/// jobs are loaded. Returns false without a message when the database is unreachable or no
		/// base currency is configured. ProcessCurrency relies on this check for a non-null base
		/// currency.
		/// </summary>
		private bool ValidateCurrency()
		{
			if (!DataAccessManager.IsNetworkAlive)
			{
				return false;
			}

			// no changes
			CurrencyInfo originalBaseCurrency = Utility.BaseCurrencyInfo;
			if (originalBaseCurrency == null)
			{
				return false;
			}

			string originalBaseCurrencyName = originalBaseCurrency.Name;
			if ((string)this.mCurrencyControl.cboBaseCurrency.SelectedItem == originalBaseCurrencyName)
			{
				return true;
			}

			// can't change base currency when jobs open
			if (JobFactory.GetFactory().GetLoadedJobs().Length > 0)
			{
				string message = UIContent.OptionsDialogExErrorBaseCurrencyCloseAllJobs;
				ErrorHandler.Instance.ShowError(message, null);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true when the separator may be stored. False means skip: silently when there is
		/// no database or the group was disabled, or with an error when the text differs from the
		/// loaded separator while jobs are open. An unchanged separator passes even with jobs open.
		/// </summary>
		private bool ValidateAccountCodeSeparator()
		{
			if (!DataAccessManager.IsNetworkAlive)
			{
                // If the database isn't available, we don't want to put any changes to the database, So return.
				return false;
			}

			if (!mOptionsAccountsControl.grpAccountCodeSettings.Enabled)
			{
                // The form is, for some reason, not enabled, so skip this process.
				return false;
			}

            if (this.AccountHierarchySeparator != this.mOptionsAccountsControl.txtAccountCodeSeparator.Text
				&& JobFactory.GetFactory().GetLoadedJobs().Length > 0)
			{
				string message = UIContent.OptionsDialogExErrorAccountHierarchySeparatorCloseAllJobs;
				ErrorHandler.Instance.ShowError(message, null);
				return false;
			}

			return true;
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Copies configuration, preferences and license state into the panels and public
		/// properties. It runs from the constructor and again from RestoreAllDefaults after
		/// defaults are written, so each run overwrites what the controls show.
		/// </summary>
		private void LoadData()
		{
			mOptionsGeneralControl.chkAutoSave.Checked = AppConfiguration.Instance.IsAutoSave;
			mOptionsGeneralControl.udIntervalMinutes.Value = AppConfiguration.Instance.AutoSaveIntervalMinutes;
			// Called directly because assigning Checked its current value raises no
			// CheckedChanged, which would leave the interval box in the wrong enabled state.
			chkAutoSave_CheckedChanged(null, null);

			mOptionsGeneralControl.chkLiveRegisterScrolling.Checked = AppConfiguration.Instance.LiveScrolling;

            mOptionsGeneralControl.chkAlignMatchColumns.Checked = AppConfiguration.Instance.AlignColumns;
			mOptionsGeneralControl.chkEmployedAssembliesCollapsed.Checked = AppConfiguration.Instance.EmployedAssembliesCollapsed;

			// Grid detail rows
			mOptionsGeneralControl.udDetailViewRowCount.Value = AppConfiguration.Instance.DetailViewRowCount;

            // Group Summaries in Group Rows
            this.mOptionsGeneralControl.cbGroupSummaryInGroupRow.Checked = UserPreferences.GroupSummaryInGroupRow;

			// find selected language
			LanguageInfo selectedLangInfo = LanguageUtility.GetLanguageInfo(AppConfiguration.Instance.Language);
			// An unknown language id leaves Language and the combo text as they were.
			if (selectedLangInfo != null)
			{
				Language = selectedLangInfo.Id;
				mOptionsGeneralControl.cboLanguage.Text = selectedLangInfo.Name;
			}

			// find selected visual style 
			var selectedStyle = VisualStyleHelper.ActiveStyle;
			if (selectedStyle != null)
			{
				mOptionsGeneralControl.cboVisualStyle.Text = selectedStyle.ToString();
			}

			// find default job form
			DefaultForm initialDefaultForm = DefaultFormPreference.GetDefaultForm();

			foreach (DefaultFormPreference.DefaultFormInfo defaultForm in DefaultFormPreference.DefaultFormOptions)
			{
				if (defaultForm.Id == DefaultFormPreference.InitialDefaultForm && string.IsNullOrWhiteSpace(mOptionsGeneralControl.cboDefaultForm.Text))
				{
					mOptionsGeneralControl.cboDefaultForm.Text = defaultForm.DisplayName;
				}

				if (defaultForm.Id == initialDefaultForm)
				{
					mOptionsGeneralControl.cboDefaultForm.Text = defaultForm.DisplayName;
					break;
				}
			}

			// find title bar settings
			byte[] titleSettings = UserPreferences.GetBinaryUserPreference(UserPreferences.UserPreferenceTitleBars);
			if (titleSettings != null)
			{
				UserPreferences.FormCaptions captions = (UserPreferences.FormCaptions)titleSettings[0];

				mOptionsGeneralControl.rbJobCode.Checked = captions == UserPreferences.FormCaptions.CodeOnly;
				mOptionsGeneralControl.rbShowDescription.Checked = captions == UserPreferences.FormCaptions.DescriptionOnly;
				mOptionsGeneralControl.rbShowCodeAndDescription.Checked = captions == UserPreferences.FormCaptions.CodeAndDescription;
			}
			else
			{
				mOptionsGeneralControl.rbJobCode.Checked = true;
			}

			// Navigator Tab and Focus options
			mOptionsGeneralControl.rbNavOpenedBy.Checked = UserPreferences.NavigatorTabFocusOnRecordCloseIsOpenedBy;
			// The two navigator radios are set as opposites, so exactly one is checked.
			mOptionsGeneralControl.rbNavMostRecent.Checked = !mOptionsGeneralControl.rbNavOpenedBy.Checked;

			// Decimal precision
			this.mOptionsDecimalPrecisionControl.txtCostSummaryPrecision.Text = AppConfiguration.Instance.CostSummaryPrecision.ToString();
			this.mOptionsDecimalPrecisionControl.txtUnitCostPrecision.Text = AppConfiguration.Instance.UnitCostPrecision.ToString();
			this.mOptionsDecimalPrecisionControl.txtQuantityPrecision.Text = AppConfiguration.Instance.QuantityPrecision.ToString();
			this.mOptionsDecimalPrecisionControl.txtShortPercentPrecision.Text = AppConfiguration.Instance.ShortPercentPrecision.ToString();
			this.mOptionsDecimalPrecisionControl.txtLongPercentPrecision.Text = AppConfiguration.Instance.LongPercentPrecision.ToString();
			this.mOptionsDecimalPrecisionControl.txtCurrencyRatePrecision.Text = AppConfiguration.Instance.CurrencyRatePrecision.ToString();

			// Fax/Mail Prefix Options
			this.mOptionsFaxMailControl.chkIsFaxMail.Checked = AppConfiguration.Instance.IsFaxMail;
			this.mOptionsFaxMailControl.txtFaxMailPrefix.Text = AppConfiguration.Instance.FaxMailPrefix;
			this.chkIsFaxMail_CheckedChanged(null, null);

			// Account Hierarchies options
			if (!DataAccessManager.IsNetworkAlive)
			{
				this.mOptionsAccountsControl.grpAccountCodeSettings.Enabled = false;
			}
			else
			{
				this.AccountHierarchySeparator = Utility.AccountHierarchySeparator;
				this.mOptionsAccountsControl.txtAccountCodeSeparator.Text = AccountHierarchySeparator;
			}

			// Windows authentication is assumed when no database user is configured, or when the
			// user is the literal name compared here.
			UseWindowsAuthentication = string.IsNullOrEmpty(AppConfiguration.Instance.DatabaseUser) || AppConfiguration.Instance.DatabaseUser == "developer";
			DeploymentMode = AppConfiguration.Instance.CurrentDeploymentMode;
            LoginName = AppConfiguration.Instance.DatabaseUser;
            LoginPassword = AppConfiguration.Instance.DatabasePassword;
			UsersGroup = AppConfiguration.Instance.UsersGroup;
			AdminsGroup = AppConfiguration.Instance.AdminsGroup;
			JobDeletersGroup = AppConfiguration.Instance.JobDeletersGroup;
			UseRoles = AppConfiguration.Instance.UseRoles;
			DbHost = AppConfiguration.Instance.DBHost;
			DbInstance = AppConfiguration.Instance.DBInstanceName;

			DatabaseServerDatabasesPath = AppConfiguration.Instance.DatabaseServerDatabasesPath;
			DatabaseServerDatabaseLogsPath = AppConfiguration.Instance.DatabaseServerDatabaseLogsPath;
			LocalDatabasesPath = AppConfiguration.Instance.LocalDatabasesPath;
			LocalDatabaseLogsPath = AppConfiguration.Instance.LocalDatabaseLogsPath;

			// Deployment-mode controls are filled only when their node can exist, matching
			// InitTree.
			if (!AppConfiguration.IsLaunchedWithCommandLineOptions)
			{
				var isStandalone = AppConfiguration.Instance.IsStandaloneDeployment;
				this.mNetworkSettingsDeploymentModeControl.rdbStandalone.Checked = isStandalone;
				this.mNetworkSettingsDeploymentModeControl.rdbNetwork.Checked = !isStandalone;
				this.mNetworkSettingsDeploymentModeControl.txtAddress.Text = AppConfiguration.Instance.BidServerHost;
				this.SetControlEnabled(this.mNetworkSettingsDeploymentModeControl.txtAddress, !isStandalone);
			}

			// Both radios are set first; HandleAuthenticationChanged then fills or clears the
			// login boxes to match.
			this.mNetworkSettingsSqlSecurityControl.rbWindowsAuthentication.Checked = this.UseWindowsAuthentication;
			this.mNetworkSettingsSqlSecurityControl.rbSQLLogin.Checked = !this.UseWindowsAuthentication;

			this.HandleAuthenticationChanged(null, null);

			// Same condition as the Advanced Database node in InitTree.
			if (AppConfiguration.Instance.IsStandaloneDeployment && AppConfiguration.IsLaunchedWithCommandLineOptions)
			{
				this.mNetworkSettingsAdvancedDbControl.txtDbHost.Text = AppConfiguration.Instance.DBHost;
				this.mNetworkSettingsAdvancedDbControl.txtDbInstance.Text = AppConfiguration.Instance.DBInstanceName;
				this.mNetworkSettingsAdvancedDbControl.txtDatabaseServerDatabasesPath.Text = AppConfiguration.Instance.DatabaseServerDatabasesPath;
				this.mNetworkSettingsAdvancedDbControl.txtLocalDatabasesPath.Text = AppConfiguration.Instance.LocalDatabasesPath;
				this.mNetworkSettingsAdvancedDbControl.txtDatabaseServerDatabaseLogsPath.Text = AppConfiguration.Instance.DatabaseServerDatabaseLogsPath;
				this.mNetworkSettingsAdvancedDbControl.txtLocalDatabaseLogsPath.Text = AppConfiguration.Instance.LocalDatabaseLogsPath;
			}

			// These assignments happen before TextChanged is attached in
			// AttachSecurityEventHandlers, so they leave the group cache alone.
			this.mNetworkSettingsSecurityRolesControl.chkUseRoles.Checked = AppConfiguration.Instance.UseRoles;
			this.mNetworkSettingsSecurityRolesControl.txtUsersGroup.Text = AppConfiguration.Instance.UsersGroup;
			this.mNetworkSettingsSecurityRolesControl.txtAdminsGroup.Text = AppConfiguration.Instance.AdminsGroup;
			this.mNetworkSettingsSecurityRolesControl.txtJobDeletersGroup.Text = AppConfiguration.Instance.JobDeletersGroup;

			this.mAttachmentSettingsControl.txtAttachmentsPath.Text = AppConfiguration.Instance.AttachmentsPath;
			this.mAttachmentSettingsControl.rbAttachmentsEnabled.Checked = AppConfiguration.Instance.AttachmentsEnabled;
			this.mAttachmentSettingsControl.rbAttachmentsLinkOnly.Checked = !this.mAttachmentSettingsControl.rbAttachmentsEnabled.Checked;
			this.SetControlEnabled(this.mAttachmentSettingsControl.txtAttachmentsPath, this.mAttachmentSettingsControl.rbAttachmentsEnabled.Checked);

			// Timesheets start day of week.
			WeekStartDay = Utility.TimesheetsWeekStartDay;
			// The combo index equals the DayOfWeek number, because GetLocalizableWeekdayNames
			// returns names in enum value order, Sunday first.
			string[] weekdayNames = GetLocalizableWeekdayNames();
			Utility.ConfigureComboBox(
				null,
				this.mTimesheetWarehouseSettingsControl.cboWeekStartDay.Properties,
				weekdayNames,
				false,
				false);
			this.mTimesheetWarehouseSettingsControl.cboWeekStartDay.SelectedIndex = (int)WeekStartDay;

			//Timesheets date format
			this.DateFormat = AppConfiguration.Instance.TimesheetsDateFormat;
			// Each item displays today's date in its format through DateFormatInfo.ToString, while
			// Format holds the string that gets saved.
			var dateFormats = new[]
			{
				new DateFormatInfo("d"), // Cultural short format
				new DateFormatInfo("dd-MMM-yyyy"),
				new DateFormatInfo("ddd M/d/yyyy"),
				new DateFormatInfo("D") // Cultural long format
			};
			Utility.ConfigureComboBox(
				null,
				this.mTimesheetWarehouseSettingsControl.cboDateFormat.Properties,
				dateFormats,
				false,
				false);
			// A stored format that matches none of the four leaves the combo with no selection;
			// ProcessTimesheets then keeps the loaded DateFormat.
			foreach (var dateFormat in dateFormats)
			{
				if (dateFormat.Format == this.DateFormat)
				{
					this.mTimesheetWarehouseSettingsControl.cboDateFormat.SelectedItem = dateFormat;
					break;
				}
			}

            // Timesheet settings are editable outside a network deployment, or within one only on
            // the server machine.
            mTimesheetWarehouseSettingsControl.groupBox2.Enabled = !AppConfiguration.Instance.IsNetworkDeployment || Configuration.NetApiWrapper.CheckIsServer();

			// Created before RefreshLicenses below, which reads their Sorting state.
			this.sbcLicenses = new SortByColumn(
				mLicenseControl.lvwLicenses,
				new ColumnHeader[] { mLicenseControl.colLicenses, mLicenseControl.colAvailable },
				null);

			this.sbcBorrowed = new SortByColumn(
				mLicenseControl.lvwBorrowed,
				new ColumnHeader[] { mLicenseControl.colBorrowDaysRemaining },
				new ColumnHeader[] { mLicenseControl.colExpiration });

			// Licensing Settings
			this.RefreshLicenses();

            // Without a database the currency panel is disabled and the combo is not filled here.
            if (!DataAccessManager.IsNetworkAlive)
            {
                this.mCurrencyControl.grpMain.Enabled = false;
            }
            else
            {
			    // Base Currency
			    this.RefreshCurrencyComboBox();
			}
		}

		/// <summary>
		/// Restores only the categories ticked in the sub-dialog; cancelling the sub-dialog changes
		/// nothing.
		/// </summary>
		private void btnRestoreAllDefaults_Click(object sender, EventArgs e)
		{
			using (RestoreDefaultsDialog dlg = new RestoreDefaultsDialog())
			{
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					this.RestoreAllDefaults(
						dlg.ClearSavedViews,
						dlg.ClearAskShowResponses,
						dlg.ClearApplicationPrompts,
						dlg.ClearOptionsDialogSettings);
				}
			}
		}

		/// <summary>
		/// Writes defaults directly to configuration and preferences, so they take effect at once
		/// even if this dialog is later cancelled. Each change flag is taken before its setting is
		/// reset, so only grid settings that actually move are pushed to open forms. Example: if
		/// detail rows were already 15, changeDetailViewRowCount stays false and that walk is
		/// skipped.
		/// </summary>
		private void RestoreAllDefaults(bool clearSavedViews, bool clearAskShowResponses, bool clearApplicationPrompts, bool clearOptionsDialogSettings)
		{
			bool changeAlignColumns = false;
			bool changeDetailViewRowCount = false;
			bool changeEmployedAssembliesCollapsed = false;

			if (clearOptionsDialogSettings)
			{
				AppConfiguration.Instance.IsAutoSave = false;
				// The default interval of 5 minutes is also the lowest value ValidateOptionsFields
				// accepts.
				AppConfiguration.Instance.AutoSaveIntervalMinutes = 5;
				AppConfiguration.Instance.IsFaxMail = false;
				AppConfiguration.Instance.FaxMailPrefix = string.Empty;
				AppConfiguration.Instance.LiveScrolling = true;

				changeAlignColumns = !AppConfiguration.Instance.AlignColumns;
				AppConfiguration.Instance.AlignColumns = true;

				changeEmployedAssembliesCollapsed = AppConfiguration.Instance.EmployedAssembliesCollapsed;
				AppConfiguration.Instance.EmployedAssembliesCollapsed = false;

				changeDetailViewRowCount = AppConfiguration.Instance.DetailViewRowCount != 15;
				AppConfiguration.Instance.DetailViewRowCount = 15;

				// Every decimal precision returns to 2.
				AppConfiguration.Instance.CostSummaryPrecision = 2;
				AppConfiguration.Instance.UnitCostPrecision = 2;
				AppConfiguration.Instance.QuantityPrecision = 2;
				AppConfiguration.Instance.ShortPercentPrecision = 2;
				AppConfiguration.Instance.LongPercentPrecision = 2;
				AppConfiguration.Instance.CurrencyRatePrecision = 2;

				AppConfiguration.Instance.AttachmentsEnabled = true;
				// The default path is the Attachments folder under InstallPath, built by plain
				// string concatenation.
				AppConfiguration.Instance.AttachmentsPath = AppConfiguration.Instance.InstallPath + "Attachments\\";

				// Timesheets settings: default to short international format 
				AppConfiguration.Instance.TimesheetsDateFormat = "d";
				Utility.TimesheetsWeekStartDay = DayOfWeek.Sunday;

				// Autosave is stopped to match IsAutoSave now being false.
				AutoSaveController.Instance.Stop();

				// Stores a single zero byte as the title-bar preference; LoadData reads it back as
				// the caption value for the radios.
				UserPreferences.SaveBinaryUserPreference(UserPreferences.UserPreferenceTitleBars, new byte[1]);

				// Load Data After Clearing all above
				this.LoadData();
			}

			if (clearSavedViews)
			{
				Utility.ClearGridLayouts();
			}

			if (clearApplicationPrompts)
			{
				UserPreferences.ClearUserPreferences();
			}

			if (clearAskShowResponses)
			{
				UserPreferences.ClearUserResponses();
			}

			// Update CostDetails
			if (changeAlignColumns || changeDetailViewRowCount || changeEmployedAssembliesCollapsed)
			{
				bool alignColumns = AppConfiguration.Instance.AlignColumns;
				int detailViewRowCount = AppConfiguration.Instance.DetailViewRowCount;
				bool employedAssembliesCollapsed = AppConfiguration.Instance.EmployedAssembliesCollapsed;

				using (new WaitCursor())
				{
					foreach (Form form in GuiThreadInvoker.GetMainDialogs())
					{
						foreach (Form child in form.MdiChildren)
						{
							if (changeAlignColumns)
							{
								this.RecurseSetAlignColumns(child, alignColumns);
							}

							if (changeDetailViewRowCount)
							{
								this.RecurseSetDetailViewRowCount(child, detailViewRowCount);
							}

							if (changeEmployedAssembliesCollapsed)
							{
								// Employed-assembly grids are only searched for in cost item
								// record forms.
								if (child is CostItemRecordForm)
								{
									this.RecurseSetEmployedAssembliesCollapsed(child, employedAssembliesCollapsed);
								}
							}
						}
					}
				}
			}
		}
	
		/// <summary>
		/// Parses every field, checks its range and collects all failures in one ValidationResult,
		/// shown as one message. A field that fails to parse yields 0, which passes the range
		/// check, so it gets one parse error rather than two. Example: "abc" for unit cost gives
		/// one parse error; "16" parses but exceeds PrecisionUpperLimit.
		/// </summary>
		private bool ValidateOptionsFields()
		{
			ValidationResult result = new ValidationResult();

			CostSummaryPrecision = ParseValue(this.mOptionsDecimalPrecisionControl.txtCostSummaryPrecision.Text.Trim(), result, "CostSummaryPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionCostSummary);
			UnitCostPrecision = ParseValue(this.mOptionsDecimalPrecisionControl.txtUnitCostPrecision.Text.Trim(), result, "UnitCostPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionUnitCost);
			QuantityPrecision = ParseValue(this.mOptionsDecimalPrecisionControl.txtQuantityPrecision.Text.Trim(), result, "QuantityPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionQuantity);
			ShortPercentPrecision = ParseValue(this.mOptionsDecimalPrecisionControl.txtShortPercentPrecision.Text.Trim(), result, "ShortPercentPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionShortPercent);
			LongPercentPrecision = ParseValue(this.mOptionsDecimalPrecisionControl.txtLongPercentPrecision.Text.Trim(), result, "LongPercentPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionLongPercent);
			CurrencyRatePrecision = ParseValue(this.mOptionsDecimalPrecisionControl.txtCurrencyRatePrecision.Text.Trim(), result, "CurrencyRatePrecision", UIContent.OptionsDialogExValidateDecimalPrecisionCurrency);
			// The interval comes from the up-down control as an int, so this parse always succeeds
			// and only the minimum check below can fail.
			mAutoSaveIntervalMinutes = ParseValue(AutoSaveIntervalMinutes.ToString(), result, "AutoSaveIntervalMinutes", UIContent.OptionsDialogExValidateAutoSaveIntervalMinutes);

			if (CostSummaryPrecision < 0 || CostSummaryPrecision > PrecisionUpperLimit)
			{
				result.AddError("CostSummaryPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionCostSummary, string.Format(UIContent.ErrorPrecisionInvalid));
				// Focus moves to each invalid box in turn, so the last invalid one keeps it.
				this.mOptionsDecimalPrecisionControl.txtCostSummaryPrecision.Focus();
			}
			if (UnitCostPrecision < 0 || UnitCostPrecision > PrecisionUpperLimit)
			{
				result.AddError("UnitCostPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionUnitCost, string.Format(UIContent.ErrorPrecisionInvalid));
				this.mOptionsDecimalPrecisionControl.txtUnitCostPrecision.Focus();
			}
			if (QuantityPrecision < 0 || QuantityPrecision > PrecisionUpperLimit)
			{
				result.AddError("QuantityPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionQuantity, string.Format(UIContent.ErrorPrecisionInvalid));
				this.mOptionsDecimalPrecisionControl.txtQuantityPrecision.Focus();
			}
			if (ShortPercentPrecision < 0 || ShortPercentPrecision > PrecisionUpperLimit)
			{
				result.AddError("ShortPercentPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionShortPercent, string.Format(UIContent.ErrorPrecisionInvalid));
				this.mOptionsDecimalPrecisionControl.txtShortPercentPrecision.Focus();
			}
			if (LongPercentPrecision < 0 || LongPercentPrecision > PrecisionUpperLimit)
			{
				result.AddError("LongPercentPrecision", UIContent.OptionsDialogExValidateDecimalPrecisionLongPercent, string.Format(UIContent.ErrorPrecisionInvalid));
				this.mOptionsDecimalPrecisionControl.txtLongPercentPrecision.Focus();
			}
			if (CurrencyRatePrecision < 0 || CurrencyRatePrecision > PrecisionUpperLimit)
			{
				result.AddError("CurrencyRatePrecision", UIContent.OptionsDialogExValidateDecimalPrecisionCurrency, string.Format(UIContent.ErrorPrecisionInvalid));
				this.mOptionsDecimalPrecisionControl.txtCurrencyRatePrecision.Focus();
			}
			// The interval must be at least 5 minutes even when autosave is off.
			if (mAutoSaveIntervalMinutes < 5)
			{
				result.AddError("AutoSaveIntervalMinutes", UIContent.OptionsDialogExValidateAutoSaveIntervalMinutes, string.Format(UIContent.ErrorAutoIntervalInvalid));
			}
			// The detail row count must be 1 through 50 inclusive.
			if (DetailViewRowCount < 1 || DetailViewRowCount > 50)
			{
				result.AddError("DetailViewRowCount", UIContent.OptionsDialogExValidateDetailViewRowCount, string.Format(UIContent.ErrorDetailViewRowCountInvalid));
			}

			if (result.ContainsErrors)
			{
				ErrorHandler.Instance.ShowValidationError(result);
			}

			return !result.ContainsErrors;
		}

		/// <summary>
		/// Returns the parsed integer, or 0 after recording an error when the text is not an
		/// integer or is outside the int range. Only FormatException and OverflowException become
		/// validation errors; other exceptions propagate.
		/// </summary>
		private int ParseValue(string textValue, ValidationResult result, string propertyName, string humanReadablePropertyName)
		{
			int value = 0;
			try
			{
				value = int.Parse(textValue);
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException)
			{
				result.AddError(propertyName, humanReadablePropertyName, string.Format(UIContent.ValidateNumericNegative));
			}
			return value;
		}

		private bool IsAutoSave
		{
			get
			{
				return this.mOptionsGeneralControl.chkAutoSave.Checked;
			}
		}

		private int AutoSaveIntervalMinutes
		{
			get
			{
				return (int)this.mOptionsGeneralControl.udIntervalMinutes.Value;
			}
		}

		private int DetailViewRowCount
		{
			get
			{
				return (int)this.mOptionsGeneralControl.udDetailViewRowCount.Value;
			}
		}

		/// <summary>
		/// Writes general, precision and fax/mail options to configuration, then preferences,
		/// default form, separator, autosave state and captions. Each change flag is computed
		/// before its setting is overwritten, and only changed grid settings are pushed to open
		/// forms.
		/// </summary>
		private void ProcessOptions()
		{
			bool changeAlignColumns = false;
			bool changeEmployedAssembliesCollapsed = false;
			bool changeDetailViewRowCount = false;

			try
			{
				// The try/finally pairs ResumeSave with SuspendSave even if a setter throws, so
				// saving is not left suspended.
				AppConfiguration.Instance.SuspendSave();

				AppConfiguration.Instance.SetDecimalPrecision(CostSummaryPrecision, UnitCostPrecision, QuantityPrecision, ShortPercentPrecision, LongPercentPrecision, CurrencyRatePrecision);
				AppConfiguration.Instance.LiveScrolling = this.mOptionsGeneralControl.chkLiveRegisterScrolling.Checked;

				changeAlignColumns = AppConfiguration.Instance.AlignColumns != this.mOptionsGeneralControl.chkAlignMatchColumns.Checked;
				AppConfiguration.Instance.AlignColumns = this.mOptionsGeneralControl.chkAlignMatchColumns.Checked;

				AppConfiguration.Instance.IsAutoSave = IsAutoSave;
				AppConfiguration.Instance.AutoSaveIntervalMinutes = AutoSaveIntervalMinutes;

				changeEmployedAssembliesCollapsed = AppConfiguration.Instance.EmployedAssembliesCollapsed != this.mOptionsGeneralControl.chkEmployedAssembliesCollapsed.Checked;
				AppConfiguration.Instance.EmployedAssembliesCollapsed = this.mOptionsGeneralControl.chkEmployedAssembliesCollapsed.Checked;

				changeDetailViewRowCount = AppConfiguration.Instance.DetailViewRowCount != DetailViewRowCount;
				AppConfiguration.Instance.DetailViewRowCount = DetailViewRowCount;

				// Fax/Mail Prefix Options
				AppConfiguration.Instance.IsFaxMail = this.mOptionsFaxMailControl.chkIsFaxMail.Checked;
				AppConfiguration.Instance.FaxMailPrefix = this.mOptionsFaxMailControl.txtFaxMailPrefix.Text.Trim();
			}
			finally
			{
				AppConfiguration.Instance.ResumeSave();
			}

            // Group summaries in group rows
            UserPreferences.GroupSummaryInGroupRow = this.mOptionsGeneralControl.cbGroupSummaryInGroupRow.Checked;
            // Grids are notified after the group-summary preference is stored, so they see the new
            // value.
            GridControlEx.RaiseGridOptionsChanged();

			// Language
			LanguageInfo selectedLangInfo = mOptionsGeneralControl.cboLanguage.SelectedItem as LanguageInfo;
			if (selectedLangInfo != null)
			{
				Language = selectedLangInfo.Id;
			}

			// Visual Style
			var selectedStyle = this.mOptionsGeneralControl.cboVisualStyle.SelectedItem as VisualStyleHelper.VisualStyleName;
			if (selectedStyle != null)
			{
				// persist new name
				UserPreferences.VisualStyleName = selectedStyle.Name;
			}

			// Default Form
			DefaultFormPreference.DefaultFormInfo selectedFormInfo = mOptionsGeneralControl.cboDefaultForm.SelectedItem as DefaultFormPreference.DefaultFormInfo;
			if (selectedFormInfo != null)
			{
				DefaultFormPreference.SetDefaultForm(selectedFormInfo.Id);
			}

			// Account Hierarchies - Separator
			if (this.ValidateAccountCodeSeparator())
			{
                // Only the property changes here; this class has no code that writes the separator
                // to the database.
                this.AccountHierarchySeparator = mOptionsAccountsControl.txtAccountCodeSeparator.Text;
			}

			// Starts or stops the autosave controller to match the flag just saved.
			if (IsAutoSave)
			{
				AutoSaveController.Instance.Start();
			}
			else
			{
				AutoSaveController.Instance.Stop();
			}

			//Update open Registers, etc. if changes were made
			if (changeAlignColumns || changeDetailViewRowCount || changeEmployedAssembliesCollapsed)
			{
				bool alignColumns = AppConfiguration.Instance.AlignColumns;
				int detailViewRowCount = AppConfiguration.Instance.DetailViewRowCount;
				bool employedAssembliesCollapsed = AppConfiguration.Instance.EmployedAssembliesCollapsed;

				// Only children of the active MDI parent are updated here.
				foreach (Form child in DialogManager.Instance.ActiveMdiParent.MdiChildren)
				{
					if (changeAlignColumns)
					{
						this.RecurseSetAlignColumns(child, alignColumns);
					}

					if (changeDetailViewRowCount)
					{
						this.RecurseSetDetailViewRowCount(child, detailViewRowCount);
					}

					if (changeEmployedAssembliesCollapsed)
					{
						if (child is CostItemRecordForm)
						{
							this.RecurseSetEmployedAssembliesCollapsed(child, employedAssembliesCollapsed);
						}
					}
				}
			}

			// Code and description is the fallback when neither of the other radios is checked.
			UserPreferences.FormCaptions captions = UserPreferences.FormCaptions.CodeAndDescription;
			if (mOptionsGeneralControl.rbJobCode.Checked)
			{
				captions = UserPreferences.FormCaptions.CodeOnly;
			}
			else if (mOptionsGeneralControl.rbShowDescription.Checked)
			{
				captions = UserPreferences.FormCaptions.DescriptionOnly;
			}

			// Stored as one byte, the layout LoadData reads back.
			byte[] titleSettings = new byte[] { (byte)captions };
			UserPreferences.SaveBinaryUserPreference(UserPreferences.UserPreferenceTitleBars, titleSettings);

			// Navigator Tab and Focus options
			UserPreferences.NavigatorTabFocusOnRecordCloseIsOpenedBy = mOptionsGeneralControl.rbNavOpenedBy.Checked;
			
			UserPreferences.SaveBooleanSetting(true, "NavBarStatus", true);
		}

		/// <summary>
		/// Walks the control tree depth-first and expands or collapses the details of grids named
		/// gridEmployment. Descent stops at any GridControlEx, so grids nested inside a grid are
		/// not visited. Null or disposed controls are skipped.
		/// </summary>
		private void RecurseSetEmployedAssembliesCollapsed(Control c, bool collapse)
		{
			if (c != null
				&& !c.IsDisposed)
			{
				if (c is GridControlEx)
				{
					if (c.Name == "gridEmployment")
					{
						if (collapse)
						{
							((GridControlEx)c).CollapseAllDetails();
						}
						else
						{
							((GridControlEx)c).ExpandAllDetails();
						}
					}
				}
				else if (c.Controls.Count > 0)
				{
					foreach (Control child in c.Controls)
					{
						this.RecurseSetEmployedAssembliesCollapsed(child, collapse);
					}
				}
			}
		}

		/// <summary>
		/// Same walk as RecurseSetEmployedAssembliesCollapsed, setting KeepDetailsInSync on every
		/// grid it reaches.
		/// </summary>
		private void RecurseSetAlignColumns(Control c, bool align)
		{
			if (c != null
				&& !c.IsDisposed)
			{
				if (c is GridControlEx)
				{
					((GridControlEx)c).KeepDetailsInSync = align;
				}
				else if (c.Controls.Count > 0)
				{
					foreach (Control child in c.Controls)
					{
						this.RecurseSetAlignColumns(child, align);
					}
				}
			}
		}

		/// <summary>
		/// Same walk, applying the row count to detail views reached two ways: by index through
		/// GetDetailView, and through the Views collection.
		/// </summary>
		private void RecurseSetDetailViewRowCount(Control c, int rowcount)
		{
			if (c != null
				&& !c.IsDisposed)
			{
				if (c is GridControlEx)
				{
					for (int i = 0; i < ((GridControlEx)c).DetailViewCount; i++)
					{
						GridViewEx detailView = ((GridControlEx)c).GetDetailView(i);
						if (detailView.IsDetailView)
						{
							detailView.DetailViewVisibleRowCount = rowcount;
						}
					}

					foreach (GridViewEx gridViewEx in ((GridControlEx)c).Views)
					{
						// Only details of details, not first level details, b/c first level details not representive in top level views collection.
						if (gridViewEx.IsDetailView)
						{
							gridViewEx.DetailViewVisibleRowCount = rowcount;
						}
					}
				}
				else if (c.Controls.Count > 0)
				{
					foreach (Control child in c.Controls)
					{
						this.RecurseSetDetailViewRowCount(child, rowcount);
					}
				}
			}
		}

		#region Do not display fax mail prefix checkbox event

		/// <summary>
		/// Enables the prefix box only while fax/mail is on. LoadData calls this directly to set
		/// the initial state.
		/// </summary>
		private void chkIsFaxMail_CheckedChanged(object sender, EventArgs e)
		{
			this.SetControlEnabled(this.mOptionsFaxMailControl.txtFaxMailPrefix, this.mOptionsFaxMailControl.chkIsFaxMail.Checked);
		}

		/// <summary>
		/// Enables the interval box only while autosave is on.
		/// </summary>
		private void chkAutoSave_CheckedChanged(object sender, EventArgs e)
		{
			this.SetControlEnabled(this.mOptionsGeneralControl.udIntervalMinutes, this.mOptionsGeneralControl.chkAutoSave.Checked);
		}

		#endregion
		#endregion
		#endregion

		#region Security Event Handlers

		/// <summary>
		/// The three browse handlers differ only in the box whose groups are extended.
		/// </summary>
		private void HandleBrowseUsers(object sender, EventArgs e)
		{
			this.BrowseActiveDirectory(this.mNetworkSettingsSecurityRolesControl.txtUsersGroup);
		}

		private void HandleBrowseAdministrators(object sender, EventArgs e)
		{
			this.BrowseActiveDirectory(this.mNetworkSettingsSecurityRolesControl.txtAdminsGroup);
		}

		private void HandleBrowseDeleters(object sender, EventArgs e)
		{
			this.BrowseActiveDirectory(mNetworkSettingsSecurityRolesControl.txtJobDeletersGroup);
		}

		/// <summary>
		/// Merges groups picked in the directory browser with the box's current groups. Current
		/// groups come from the cache or, if uncached, from a lookup of the box text; a failed
		/// lookup just starts from the picked groups. Duplicates are dropped by ObjectSID, keeping
		/// the existing order. Example: existing A, B plus picked B, C gives A;B;C.
		/// </summary>
		private void BrowseActiveDirectory(TextBox groupTextBox)
		{
			DirectoryEntryInfo[] promptedEntries = null;

			try
			{
				promptedEntries = ActiveDirectoryUtility.PromptForDirectoryObjects(
					this,
					true /* multiSelect */,
					true /* showGroups */,
					false /* showUsers */);
			}
			catch (Exception ex)
			{
				ErrorHandler.Instance.ShowError(ex.Message, null);
			}

			// A failed or empty browse leaves the box and cache unchanged.
			if (promptedEntries == null || promptedEntries.Length == 0)
			{
				return;
			}

			DirectoryEntryInfo[] existing = null;

			try
			{
				if (!mSecurityGroups.TryGetValue(groupTextBox, out existing) ||
					existing == null)
				{
					existing = ActiveDirectoryUtility.CheckIfGroupExists(groupTextBox.Text, true);
				}
			}
			catch
			{
				// text entry must be invalid
			}

			List<DirectoryEntryInfo> result = new List<DirectoryEntryInfo>();

			if (existing != null)
			{
				result.AddRange(existing);
			}

			foreach (DirectoryEntryInfo selectedEntry in promptedEntries)
			{
				if (result.Find(delegate(DirectoryEntryInfo info) { return info.ObjectSID == selectedEntry.ObjectSID; }) == null)
				{
					result.Add(selectedEntry);
				}
			}

			DirectoryEntryInfo[] combined = result.ToArray();
			// Setting Text raises TextChanged, which removes the cache entry; the assignment below
			// must follow it, or the resolved groups would be lost.
			groupTextBox.Text = this.GetEntryNames(combined);

			mSecurityGroups[groupTextBox] = combined;
		}

		/// <summary>
		/// Enables the role controls with the checkbox. Turning roles on while the dialog is
		/// visible requires authentication. On failure the box is unchecked, which re-enters this
		/// handler with false and disables the controls.
		/// </summary>
		private void chkUseRoles_CheckedChanged(object sender, EventArgs e)
		{
			bool checkState = mNetworkSettingsSecurityRolesControl.chkUseRoles.Checked;
			mNetworkSettingsSecurityRolesControl.SetRoleSelectionEnabled(this, checkState);

			if (checkState && Visible && !Authenticate())
			{
				mNetworkSettingsSecurityRolesControl.chkUseRoles.Checked = false;
			}
		}

		/// <summary>
		/// Looks groups up only for uncached text, meaning text typed since the last resolve or
		/// browse.
		/// </summary>
		private void HandleSecurityGroupValidating(object sender, CancelEventArgs args)
		{
			TextBox textBox = (TextBox)sender;
			if (!mSecurityGroups.ContainsKey(textBox))
			{
				ValidateSecurityGroup(textBox, args);
			}
		}

		/// <summary>
		/// Any edit invalidates the resolved groups for that box.
		/// </summary>
		private void HandleSecurityGroupTextChanged(object sender, EventArgs e)
		{
			mSecurityGroups.Remove((TextBox)sender);
		}

		/// <summary>
		/// Cancel is set first so any lookup failure keeps focus in the box; it is cleared only
		/// after the groups resolve. On success the text becomes the resolved names, which drops
		/// the cache key through TextChanged, and the key is then set again.
		/// </summary>
		private void ValidateSecurityGroup(TextBox textBox, CancelEventArgs args)
		{
			args.Cancel = true;
			string groupName = GetText(textBox);

			try
			{
				using (new WaitCursor())
				{
					DirectoryEntryInfo[] entries = ActiveDirectoryUtility.CheckIfGroupExists(groupName);
					textBox.Text = this.GetEntryNames(entries);
					mSecurityGroups[textBox] = entries;
					args.Cancel = false;
				}
			}
			catch (Exception ex)
			{
				ErrorHandler.Instance.ShowError(ex.Message, null);
			}
		}

		/// <summary>
		/// Joins entry names with semicolons; null or empty input gives an empty string.
		/// </summary>
		private string GetEntryNames(DirectoryEntryInfo[] entries)
		{
			List<string> names = new List<string>();

			if (entries != null)
			{
				foreach (DirectoryEntryInfo info in entries)
				{
					names.Add(info.Name);
				}
			}

			return string.Join(";", names.ToArray());
		}

		/// <summary>
		/// Returns true only for a successful, non-local authentication. A local account is turned
		/// into an exception so both failure kinds share the same error display.
		/// </summary>
		private bool Authenticate()
		{
			bool success = false;
			try
			{
				if (BusinessObjectFactory.Authenticate(this, true).IsLocalAccount)
				{
					throw new ApplicationException(UIContent.OptionsDialogExErrorRoleBasedSecurityRequiresAuthentication);
				}
				success = true;
			}
			catch (Exception ex)
			{
				ErrorHandler.Instance.ShowError(ex.Message, null);
			}

			return success;
		}

		/// <summary>
		/// Checked only when roles are on. Each cached group set must include the current user, and
		/// the first failing set stops the loop, so at most one message shows. Boxes without a
		/// cache entry are not checked.
		/// </summary>
		private bool ValidateSecurityFields()
		{
			if (!mNetworkSettingsSecurityRolesControl.chkUseRoles.Checked)
			{
				return true;
			}
			foreach (DirectoryEntryInfo[] infos in mSecurityGroups.Values)
			{
				if (!CheckSecurityGroupMembership(infos))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// A null or empty set passes. Otherwise the current user must belong to at least one
		/// listed group. If not, an error names all the groups, with singular or plural wording by
		/// count.
		/// </summary>
		private bool CheckSecurityGroupMembership(DirectoryEntryInfo[] entries)
		{
			bool isValid = true;

			if (entries != null &&
				entries.Length > 0)
			{
				isValid = false;

				foreach (DirectoryEntryInfo entry in entries)
				{
					if (DirectoryEntryInfo.IsCurrentUserMemberOf(entry.ObjectSID))
					{
						isValid = true;
						break;
					}
				}

				if (!isValid)
				{
					string title = UIContent.OptionsDialogExErrorSecurityGroupMembershipTitle;
					string text = string.Format(
						UIContent.OptionsDialogExErrorSecurityGroupMembershipText,
						entries.Length == 1
						? UIContent.OptionsDialogExErrorSecurityGroupMembershipSingular
						: UIContent.OptionsDialogExErrorSecurityGroupMembershipPlural,
						this.GetEntryNames(entries));

					ErrorHandler.Instance.ShowError(title, text, null);
				}
			}

			return isValid;
		}

		#endregion

		#region Network Settings Helper Methods

		/// <summary>
		/// Enables the server address only in network mode. Choosing network also refills the
		/// address from configuration and shows a warning bubble.
		/// </summary>
		private void HandleModeChanged(object sender, EventArgs args)
		{
			bool network = mNetworkSettingsDeploymentModeControl.rdbNetwork.Checked;
			SetControlEnabled(mNetworkSettingsDeploymentModeControl.txtAddress, network);

			if (network)
			{
				mNetworkSettingsDeploymentModeControl.txtAddress.Text = AppConfiguration.Instance.GetBidServerHost(false);
				BubbleHelp.Show("NetworkInterruptionWarning", UIContent.NetworkInterruptionWarning, this);
			}
		}

		/// <summary>
		/// Reads the Windows radio, then sets both radios so exactly one is checked, even when
		/// called with a null sender from LoadData. Windows authentication clears and disables the
		/// login boxes. SQL login refills them from configuration, so values typed before switching
		/// away are lost.
		/// </summary>
		private void HandleAuthenticationChanged(object sender, EventArgs args)
		{
			UseWindowsAuthentication = this.mNetworkSettingsSqlSecurityControl.rbWindowsAuthentication.Checked;

			this.mNetworkSettingsSqlSecurityControl.rbWindowsAuthentication.Checked = UseWindowsAuthentication;
			this.mNetworkSettingsSqlSecurityControl.rbSQLLogin.Checked = !UseWindowsAuthentication;

			if (UseWindowsAuthentication)
			{
				this.mNetworkSettingsSqlSecurityControl.txtLoginName.Text = string.Empty;
				this.SetControlEnabled(this.mNetworkSettingsSqlSecurityControl.txtLoginName, false);
				this.mNetworkSettingsSqlSecurityControl.txtLoginPassword.Text = string.Empty;
				this.SetControlEnabled(this.mNetworkSettingsSqlSecurityControl.txtLoginPassword, false);
			}
			else
			{
				this.mNetworkSettingsSqlSecurityControl.txtLoginName.Text = AppConfiguration.Instance.DatabaseUser;
				this.SetControlEnabled(this.mNetworkSettingsSqlSecurityControl.txtLoginName, true);
				this.mNetworkSettingsSqlSecurityControl.txtLoginPassword.Text = AppConfiguration.Instance.DatabasePassword;
				this.SetControlEnabled(this.mNetworkSettingsSqlSecurityControl.txtLoginPassword, true);
			}
		}

		/// <summary>
		/// Copies the network panels into the public properties. In network mode DbHost comes from
		/// the address box. When standalone and started with command-line options, it comes from
		/// the advanced panel instead, along with the instance and the four paths.
		/// </summary>
		private void ProcessNetworkSettings()
		{
			if (!AppConfiguration.IsLaunchedWithCommandLineOptions)
			{
				if (this.mNetworkSettingsDeploymentModeControl.rdbStandalone.Checked)
				{
					this.DeploymentMode = AppConfiguration.DeploymentMode.Standalone;
				}
				else
				{
					this.DeploymentMode = AppConfiguration.DeploymentMode.LocalAreaNetwork;
					this.DbHost = this.GetDbHost(this.mNetworkSettingsDeploymentModeControl.txtAddress);
				}
			}

			// Windows authentication clears the stored login name and password.
			if (this.mNetworkSettingsSqlSecurityControl.rbWindowsAuthentication.Checked)
			{
				this.UseWindowsAuthentication = true;
				this.LoginName = string.Empty;
				this.LoginPassword = string.Empty;
			}
			else
			{
				this.UseWindowsAuthentication = false;
				this.LoginName = this.GetText(this.mNetworkSettingsSqlSecurityControl.txtLoginName);
				this.LoginPassword = this.GetText(this.mNetworkSettingsSqlSecurityControl.txtLoginPassword);
			}

			this.UsersGroup = this.GetText(this.mNetworkSettingsSecurityRolesControl.txtUsersGroup);
			this.AdminsGroup = this.GetText(this.mNetworkSettingsSecurityRolesControl.txtAdminsGroup);
			this.JobDeletersGroup = this.GetText(this.mNetworkSettingsSecurityRolesControl.txtJobDeletersGroup);
			this.UseRoles = this.mNetworkSettingsSecurityRolesControl.chkUseRoles.Checked;
			
			if (AppConfiguration.Instance.IsStandaloneDeployment && AppConfiguration.IsLaunchedWithCommandLineOptions)
			{
				this.DbHost = this.GetDbHost(this.mNetworkSettingsAdvancedDbControl.txtDbHost);
				this.DbInstance = this.GetText(this.mNetworkSettingsAdvancedDbControl.txtDbInstance);

				this.DatabaseServerDatabasesPath = this.GetText(this.mNetworkSettingsAdvancedDbControl.txtDatabaseServerDatabasesPath);
				this.DatabaseServerDatabaseLogsPath = this.GetText(this.mNetworkSettingsAdvancedDbControl.txtDatabaseServerDatabaseLogsPath);

				this.LocalDatabasesPath = this.GetText(this.mNetworkSettingsAdvancedDbControl.txtLocalDatabasesPath);
				this.LocalDatabaseLogsPath = this.GetText(this.mNetworkSettingsAdvancedDbControl.txtLocalDatabaseLogsPath);
			}
		}

		/// <summary>
		/// Example: a blank or whitespace-only box gives "(local)", and " srv " gives "srv".
		/// </summary>
		private string GetDbHost(TextBox txtBox)
		{
			string host = this.GetText(txtBox);
			if (!string.IsNullOrEmpty(host))
			{
				return host;
			}
			return "(local)";
		}

		#endregion

		#region Attachments Settings Event Handlers

		/// <summary>
		/// Checks the attachments path and rewrites it into a canonical form. The path must be
		/// non-blank, existing, rooted and not the install, database or log folder, compared
		/// case-insensitively. A non-UNC path must either be converted to UNC from a mapped drive
		/// or be shared on this machine. The rewritten path goes back into the box, where
		/// ProcessAttachmentSettings reads it.
		/// </summary>
		private bool ValidateAttachmentsPath()
		{
			var copyErrorMessage = string.Format(
				UIContent.OptionsDialogExValidateAttachmentPathNotShared,
				CommonStrings.Tokens.Components.ProductNameEstimate);

			string path = GetText(mAttachmentSettingsControl.txtAttachmentsPath);
			// A blank path returns false without a message; txtAttachmentsPath_Validated handles
			// blank text.
			if (path.Length == 0)
			{
				return false;
			}

			if (!Directory.Exists(path))
			{
				Utility.MessageBoxShow(copyErrorMessage);
				return false;
			}

			// The backslash is added before the folder comparisons, so configured paths match only
			// in their trailing-backslash form.
			if (!path.EndsWith("\\"))
			{
				path += "\\";
			}

			if (!Path.IsPathRooted(path))
			{
				Utility.MessageBoxShow(UIContent.OptionsDialogExValidateAttachmentPathNotQualified);
				return false;
			}

			if (string.Compare(path, AppConfiguration.Instance.InstallPath, true) == 0)
			{
				Utility.MessageBoxShow(string.Format(
					UIContent.OptionsDialogExValidateAttachmentPathNotInstall,
					CommonStrings.Tokens.Components.ProductNameEstimate));
				return false;
			}

			if (string.Compare(path, AppConfiguration.Instance.LocalDatabasesPath, true) == 0)
			{
				Utility.MessageBoxShow(string.Format(
					UIContent.OptionsDialogExValidateAttachmentPathNotDatabase,
					CommonStrings.Tokens.Components.ProductNameEstimate));
				return false;
			}

			if (string.Compare(path, AppConfiguration.Instance.LocalDatabaseLogsPath, true) == 0)
			{
				Utility.MessageBoxShow(string.Format(
					UIContent.OptionsDialogExValidateAttachmentPathNotLog,
					CommonStrings.Tokens.Components.ProductNameEstimate));
				return false;
			}

			// UNC paths skip both share checks. For a mapped drive the UNC form replaces the
			// drive-letter path; any other local path must be shared, or the not-shared message is
			// shown.
			if (!path.StartsWith(@"\\"))
			{
				// This must be a valid local path, so check if it resides under a mapped drive
				string root = Directory.GetDirectoryRoot(path);
				if (Configuration.NetApiWrapper.IsNetworkDrive(root))
				{
					string uncPath = Configuration.NetApiWrapper.GetUncPath(path);
					if (uncPath != null && uncPath.Length > 0)
					{
						path = uncPath;
					}
					else
					{
						Utility.MessageBoxShow(string.Format(UIContent.OptionsDialogExValidateAttachmentPathNotUNC, path));
						return false;
					}
					if (!path.EndsWith("\\"))
					{
						path += "\\";
					}
				}
				else
				{
					string shareName = null;
					try
					{
						shareName = Configuration.NetApiWrapper.GetShareName(Environment.MachineName, path);
					}
					catch
					{
						// Not shared
					}
					if (shareName == null)
					{
						Utility.MessageBoxShow(copyErrorMessage);
						return false;
					}
				}
			}

			// our formatted path goes back to the textbox
			mAttachmentSettingsControl.txtAttachmentsPath.Text = path;

			return true;
		}

		/// <summary>
		/// Browses from the current path, only while the box is enabled, and keeps the box
		/// unchanged when the picker returns null.
		/// </summary>
		private void HandleBrowseAttachmentsPath(object sender, EventArgs e)
		{
			string path = null;
			if (mAttachmentSettingsControl.txtAttachmentsPath.Enabled)
			{
				path = GetText(mAttachmentSettingsControl.txtAttachmentsPath);
				path = Utility.PromptFolderPath(this, UIContent.OptionsDialogExBrowseDataPath, path);
				if (path != null)
				{
					mAttachmentSettingsControl.txtAttachmentsPath.Text = path;
				}
			}
		}

		/// <summary>
		/// The path box is editable only when attachments are enabled, not in link-only mode.
		/// </summary>
		private void HandleAttachmentsEnabledChanged(object sender, EventArgs e)
		{
			bool enable = mAttachmentSettingsControl.rbAttachmentsEnabled.Checked;
			SetControlEnabled(mAttachmentSettingsControl.txtAttachmentsPath, enable);
		}

		/// <summary>
		/// Blank text after editing is rejected with a message and replaced by the configured path.
		/// </summary>
		private void txtAttachmentsPath_Validated(object sender, EventArgs e)
		{
			if (mAttachmentSettingsControl.txtAttachmentsPath.Text == null || mAttachmentSettingsControl.txtAttachmentsPath.Text.Trim().Length == 0)
			{
				Utility.MessageBoxShow(UIContent.OptionsDialogExValidateAttachmentPathNotBlank);
				mAttachmentSettingsControl.txtAttachmentsPath.Text = AppConfiguration.Instance.AttachmentsPath;
			}
		}

		/// <summary>
		/// Decides whether attachments must move. The answer is false unless the old path is
		/// non-blank, rooted and existing. The old path is put in UNC form (mapped-drive
		/// conversion, else this machine's share, else left local), given a trailing backslash and
		/// compared case-insensitively with newPath. Example: old C:\Att shared as Att on HOST
		/// becomes \\HOST\Att\, which equals a new \\host\att\, so no copy is needed.
		/// </summary>
		public static bool CheckNeedToCopy(string oldPath, string newPath)
		{
			bool needCopy = oldPath != null && oldPath.Trim().Length > 0;
			needCopy = needCopy && Path.IsPathRooted(oldPath);
			needCopy = needCopy && Directory.Exists(oldPath);

			// needCopy checks that we already have a non-default Attachments Path
			// Convert oldPath to UNC path before comparing
			if (needCopy)
			{
				string uncOldPath = Configuration.NetApiWrapper.GetUncPath(oldPath);
				
				if (uncOldPath == null || uncOldPath.Length == 0)
				{
					try
					{
						// oldPath is already UNC.  Compare this to the newPath, comparing UNC path works in this instance.
						uncOldPath = @"\\" + Environment.MachineName + @"\" + Configuration.NetApiWrapper.GetShareName(Environment.MachineName, oldPath);
					}
					catch
					{
						// Not shared, so compare local path to be thorough.
						uncOldPath = oldPath;
					}
				}
				if (!uncOldPath.EndsWith("\\"))
				{
					uncOldPath += "\\";
				}

				needCopy = string.Compare(uncOldPath, newPath, true) != 0;
			}

			return needCopy;
		}

		/// <summary>
		/// Asks whether to move attachments. Yes copies them and, only if the copy succeeded,
		/// deletes the old subfolders. No does nothing. Returns true for Cancel or a failed copy.
		/// Files directly inside the old folder are not deleted, only its subfolders.
		/// </summary>
		public static bool CopyFiles(string oldPath, string newPath)
		{
			bool cancel = false;
			DialogResult dr = Utility.MessageBoxShow(
				string.Format(UIContent.OptionsDialogExPromptAttachmentsMove,
					CommonStrings.Tokens.Components.ProductNameEstimate),
				UIContent.Attention,
				MessageBoxButtons.YesNoCancel);
			if (dr == DialogResult.Yes)
			{
				try
				{
					AttachedFileFactory.CopyAttachments(oldPath, newPath);
				}
				catch (Exception ex)
				{
					cancel = true;
					Configuration.LogManager.Log(ex);
					string mesg = UIContent.OptionsDialogExErrorAttachmentsCopy;
					ErrorHandler.Instance.ShowError(UIContent.Error, mesg, ex.Message);
				}

				// Delete old file tree
				if (!cancel)
				{
					try
					{
						foreach (string subDir in Directory.GetDirectories(oldPath))
						{
							// Don't delete anything under the new directory
							if (!newPath.ToLower().StartsWith(subDir.ToLower()))
							{
								Directory.Delete(subDir, true);
							}
						}
					}
					catch (Exception ex)
					{
						Configuration.LogManager.Log(ex);
						string mesg = UIContent.OptionsDialogExErrorAttachmentsMove;
						ErrorHandler.Instance.ShowError(UIContent.Error, mesg, ex.Message);
					}
				}
			}
			else
			{
				cancel = dr == DialogResult.Cancel;
			}

			return cancel;
		}

		/// <summary>
		/// Reads the path after ValidateAttachmentsPath has rewritten it during the OK click.
		/// </summary>
		private void ProcessAttachmentSettings()
		{
			AttachmentsPath = GetText(mAttachmentSettingsControl.txtAttachmentsPath);
			AttachmentsEnabled = mAttachmentSettingsControl.rbAttachmentsEnabled.Checked;
		}

		#endregion

		#region Licensing settings
		/// <summary>
		/// Rebuilds the whole license tab from the security manager under a wait cursor. The
		/// enterprise module is found first so every row can take its availability from it, and the
		/// enterprise entry itself is never listed. It ends by refreshing button states and action
		/// availability.
		/// </summary>
		private void RefreshLicenses()
		{
			using (new WaitCursor())
			{
				mEnterpriseModuleInfo = null;
				if (SecurityManager.Instance.IsLockedToStandaloneMode)
				{
					this.mLicenseControl.lblLicenseType.Text = UIContent.OptionsDialogExLicenseStandaloneOnly;
				}
				else
				{
					this.mLicenseControl.lblLicenseType.Text = SecurityManager.Instance.HasModule(SecurityServices.ModuleFlags.Enterprise)
						? UIContent.OptionsDialogExLicenseEnterprise
						: UIContent.OptionsDialogExLicenseWorkgroup;
				}

				this.mLicenseControl.lblCompanyName.Text = SecurityManager.Instance.CompanyName;
				this.mLicenseControl.lblUserName.Text = SecurityManager.Instance.UserName;
				this.mLicenseControl.lblSerialNumber.Text = SecurityManager.Instance.SerialNumber;
				this.mLicenseControl.lblExpiration.Text = SecurityManager.Instance.ExpirationDate.ToLongDateString();

				this.mLicenseControl.grpLicenses.Text = UIContent.OptionsDialogExLicenseListTitle + (!SecurityManager.Instance.IsNetworkLicense ? string.Empty : string.Format(" ({0})", UIContent.OptionsDialogExLicenseViewUsers));

				this.ShowLicensesInUseBubbleHelp();

				this.mLicenseControl.lvwLicenses.Items.Clear();
				this.mLicenseControl.lvwBorrowed.Items.Clear();

				ModuleInfo[] infos = SecurityManager.Instance.GetModuleInfos(true);
				if (infos != null)
				{
					foreach (ModuleInfo info in infos)
					{
						if (info.Module == SecurityServices.ModuleFlags.Enterprise)
						{
							mEnterpriseModuleInfo = info;
						}
					}

					foreach (ModuleInfo info in infos)
					{
						// Only show things that we can
						if ((Enum.IsDefined(typeof(SecurityServices.ModuleFlags), info.Module))
							&& info.Module != SecurityServices.ModuleFlags.Enterprise)
						{
							// The timesheet collector keeps its own availability even under an
							// enterprise license.
							mLicenseControl.lvwLicenses.Items.Add(new ModuleListViewItem(info, info.Module == SecurityServices.ModuleFlags.TimesheetCollector ? null : mEnterpriseModuleInfo));
						}
					}
				}

				BorrowedModuleInfo[] borrowed = SecurityManager.Instance.GetBorrowedModuleInfos();
				if (borrowed != null)
				{
					foreach (BorrowedModuleInfo info in borrowed)
					{
						if (info.Module != SecurityServices.ModuleFlags.Enterprise)
						{
							mLicenseControl.lvwBorrowed.Items.Add(new ModuleListViewItem(info));
						}
					}
				}

				// The default borrow days, used when the box holds 0, is 14, or half the limit
				// rounded down when the limit is below 14. Example: a limit of 30 gives 14, and a
				// limit of 9 gives 4.
				mLicenseControl.nudDays.Maximum = SecurityManager.Instance.BorrowDaysLimit;
				if (mLicenseControl.nudDays.Value == 0)
				{
					mLicenseControl.nudDays.Value = (14 > mLicenseControl.nudDays.Maximum) ? (int)(mLicenseControl.nudDays.Maximum / 2) : 14;
				}
				mLicenseControl.lblBorrowLimit.Text = string.Format(UIContent.OptionsDialogExLicenseBorrowLimit, SecurityManager.Instance.BorrowDaysLimit);

				mLicenseControl.lblDemo.Visible = SecurityManager.Instance.IsDemo;

				// Ascending sort is applied only when no order is set yet; later refreshes keep
				// any order the user chose.
				if (sbcLicenses.Sorting == SortOrder.None)
				{
					sbcLicenses.Sorting = SortOrder.Ascending;
					mLicenseControl.lvwLicenses.Sort();
				}

				if (sbcBorrowed.Sorting == SortOrder.None)
				{
					sbcBorrowed.Sorting = SortOrder.Ascending;
					mLicenseControl.lvwBorrowed.Sort();
				}

				// The language combo is usable only with the language module.
				mOptionsGeneralControl.cboLanguage.Enabled = SecurityManager.Instance.HasModule(SecurityServices.ModuleFlags.Language);

				lvwLicenses_SelectedIndexChanged(null, null);
				lvwBorrowed_SelectedIndexChanged(null, null);

				base.ActionManager.UpdateActionAvailability();
			}
		}

		/// <summary>
		/// One-time flag: the licenses-in-use bubble appears at most once per dialog.
		/// </summary>
		private bool mShowBubbleHelp = true;

		/// <summary>
		/// Shows the hint only when the license panel is on screen and a license server is
		/// connected. Calls made while the panel is hidden, such as from the constructor, leave the
		/// flag set for later.
		/// </summary>
		private void ShowLicensesInUseBubbleHelp()
		{
			if (this.mLicenseControl.IsHandleCreated && this.mLicenseControl.Visible)
			{
                if (this.mShowBubbleHelp && SecurityManager.Instance.IsConnectedToLicenseServer)
				{
					this.mShowBubbleHelp = false;
					BubbleHelp.Show("NDBHLicensesInUseAreBold",
						string.Format(UIContent.OptionsDialogExLicenseInUseBubbleHelp, CommonStrings.Tokens.Components.ProductNameEstimate),
						this.mLicenseControl.lvwLicenses,
						false,
						true);
                }
            }
        }

		/// <summary>
		/// Enables Borrow when borrowing and returning are possible at all, some considered row
		/// allows borrowing, and some considered row is available or already checked out. With an
		/// enterprise license all rows are considered, otherwise only selected ones. The two
		/// conditions may be met by different rows. The days box follows the button.
		/// </summary>
		private void lvwLicenses_SelectedIndexChanged(object sender, EventArgs e)
		{
			bool enable = false;
			if (SecurityManager.Instance.CanBorrowAndReturn)
			{
				ICollection options = (mEnterpriseModuleInfo != null) ? mLicenseControl.lvwLicenses.Items : mLicenseControl.lvwLicenses.SelectedItems;

				bool borrowAllowed = false;
				foreach (ModuleListViewItem item in options)
				{
					if (LicenseUtils.IsBorrowingAllowed(item.Module.Module))
					{
						borrowAllowed = true;
						break;
					}
				}
				if (borrowAllowed)
				{
					foreach (ModuleListViewItem item in options)
					{
						if (item.Module.NumberAvailable > 0 ||
							SecurityManager.Instance.IsCheckedOut(item.Module.ModuleName))
						{
							enable = true;
							break;
						}
					}
				}
			}

			this.mLicenseControl.btnBorrow.Enabled = enable;
			this.SetControlEnabled(this.mLicenseControl.nudDays, this.mLicenseControl.btnBorrow.Enabled);
		}

		/// <summary>
		/// With an enterprise license, Return is enabled whenever anything is borrowed; otherwise
		/// it needs a selected row.
		/// </summary>
		private void lvwBorrowed_SelectedIndexChanged(object sender, EventArgs e)
		{
			ICollection options = (mEnterpriseModuleInfo != null) ? mLicenseControl.lvwBorrowed.Items : mLicenseControl.lvwBorrowed.SelectedItems;

			this.mLicenseControl.btnReturn.Enabled = options.Count > 0;
		}

		/// <summary>
		/// Network licenses are re-read first; the view is rebuilt in every case.
		/// </summary>
		private void HandleRefresh(object sender, EventArgs e)
		{
			if (SecurityManager.Instance.IsNetworkLicense)
			{
				SecurityManager.Instance.RefreshLicense();
			}
			RefreshLicenses();
		}

		/// <summary>
		/// Without an enterprise license, returns the selected rows' module names in selection
		/// order. With one, selection is ignored: it returns every module from the security
		/// manager, keeping only borrowable ones when asked for the licenses list.
		/// </summary>
		private string[] GetSelectedModuleNames(ListView lvw)
		{
			if (mEnterpriseModuleInfo == null)
			{
				string[] itemArray = new string[lvw.SelectedItems.Count];
				for (int i = 0; i < lvw.SelectedItems.Count; i++)
				{
					itemArray[i] = ((ModuleListViewItem)lvw.SelectedItems[i]).Module.ModuleName;
				}
				return itemArray;
			}
			else
			{
				ModuleInfo[] infos = SecurityManager.Instance.GetModuleInfos(false);
				System.Collections.ArrayList list = new System.Collections.ArrayList();
				for (int i = 0; i < infos.Length; i++)
				{
					if (lvw != this.mLicenseControl.lvwLicenses || LicenseUtils.IsBorrowingAllowed(infos[i].Module))
					{
						list.Add(infos[i].ModuleName);
					}
				}
				return (string[])list.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Borrowing works only in standalone deployment; otherwise a message explains why. An
		/// empty message from Borrow counts as success and shows a note about borrowed licenses in
		/// network mode.
		/// </summary>
		private void HandleBorrow(object sender, EventArgs e)
		{
			if (Configuration.AppConfiguration.Instance.IsStandaloneDeployment)
			{
				string message = null;
				using (new WaitCursor())
				{
					int days = (int)mLicenseControl.nudDays.Value;
					string[] items = GetSelectedModuleNames(mLicenseControl.lvwLicenses);
					SecurityManager.Instance.Borrow(items, days, out message);
				}

				if (!string.IsNullOrEmpty(message))
				{
					ErrorHandler.Instance.ShowError(
						string.Format(UIContent.OptionsDialogExErrorLicenseBorrow,
							CommonStrings.Tokens.Components.ProductNameEstimate),
						message);
				}
				else
				{
					BubbleHelp.Show("BorrowedLicensesNotAvailableInNetworkMode",
						string.Format(UIContent.OptionsDialogExBorrowedLicensesNotAvailableInNetworkMode, CommonStrings.Tokens.Components.ProductNameEstimate),
						mLicenseControl.lvwBorrowed);
				}

				RefreshLicenses();
			}
			else
			{
				ErrorHandler.Instance.ShowMessage(string.Format(UIContent.OptionsDialogExErrorLicenseBorrowInNetworkMode,
					CommonStrings.Tokens.Components.ProductNameEstimate));
			}
		}

		/// <summary>
		/// Returns the modules, shows any failure and always refreshes the tab.
		/// </summary>
		private void HandleReturn(object sender, EventArgs e)
		{
			string message;
			string[] modules = GetSelectedModuleNames(mLicenseControl.lvwBorrowed);
			if (!SecurityManager.Instance.Return(modules, out message))
			{
				ErrorHandler.Instance.ShowError(
					string.Format(UIContent.OptionsDialogExErrorLicenseReturn,
						CommonStrings.Tokens.Components.ProductNameEstimate),
					message);
			}

			RefreshLicenses();
		}

		/// <summary>
		/// The prompt defaults to No. When borrowed info is non-null, even an empty array, the
		/// prompt mentions returning it and all borrowed modules are returned first. The borrowed
		/// list clears only when that return succeeds.
		/// </summary>
		private void HandleReactivate(object sender, EventArgs e)
		{
			// reactivate when there are no licenses, or when the user confirms
			bool returnBorrowed = SecurityManager.Instance.GetBorrowedModuleInfos() != null;
			string message = string.Empty;
			if (returnBorrowed)
			{
				message += string.Format("{0} ", UIContent.OptionsDialogExLicenseReactivateReturnBorrowed);
			}
			message += UIContent.OptionsDialogExLicenseReactivatePromptText;
			if (mLicenseControl.lvwLicenses.Items.Count == 0 ||
				DialogResult.Yes == Utility.MessageBoxShow(
				this,
				message,
				UIContent.OptionsDialogExLicenseReactivatePromptTitle,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Exclamation,
				MessageBoxDefaultButton.Button2))
			{
				if (returnBorrowed)
				{
					//return all borrowed licenses
					BorrowedModuleInfo[] borrowedInfos = SecurityManager.Instance.GetBorrowedModuleInfos();
					string[] names = new string[borrowedInfos.Length];
					for (int i = 0; i < borrowedInfos.Length; ++i)
					{
						names[i] = borrowedInfos[i].ModuleName;
					}
					string message2;
					if (SecurityManager.Instance.Return(names, out message2))
					{
						mLicenseControl.lvwBorrowed.Items.Clear();
					}
				}

				//reactivate license
				ActivationServices.ActivationController.ShowActivationDialog(this, false);
				RefreshLicenses();
			}
		}

		/// <summary>
		/// Rejects a value above the borrow limit; a cancelled Validating keeps focus in the box.
		/// </summary>
		private void nudDays_Validating(object sender, CancelEventArgs e)
		{
			e.Cancel = mLicenseControl.nudDays.Value > mLicenseControl.nudDays.Maximum;
		}

		/// <summary>
		/// Shows who holds licenses, for network licenses only. With an enterprise license, unless
		/// the sole selection is the timesheet collector, it lists the enterprise users; otherwise
		/// it lists users per selected row. Example: two rows selected where only the first has
		/// users gives the plural heading, then that row's name in quotes, then one indented user
		/// per line.
		/// </summary>
		private void lvwLicenses_DoubleClick(object sender, EventArgs e)
		{
			if (SecurityManager.Instance.IsNetworkLicense)
			{
				string title = UIContent.OptionsDialogExLicenseUsersTitle;
				string message = null;

				StringBuilder users = new StringBuilder();

				if (mEnterpriseModuleInfo == null || this.IsTimesheetCollectorOnlySelectedLicense)
				{
					if (mLicenseControl.lvwLicenses.SelectedItems.Count > 0)
					{
						bool plural = (mLicenseControl.lvwLicenses.SelectedItems.Count > 1);
						foreach (ModuleListViewItem item in mLicenseControl.lvwLicenses.SelectedItems)
						{
							if (item.Module.UserNames != null &&
								item.Module.UserNames.Length > 0)
							{
								if (message == null)
								{
									message = plural
										? UIContent.OptionsDialogExLicenseUsersDetailPlural
										: string.Format(UIContent.OptionsDialogExLicenseUsersDetailSingular, item.Module.ReadableName);
								}
								if (users.Length > 0)
								{
									users.Append('\n');
								}
								if (plural)
								{
									users.Append("'").Append(item.Module.ReadableName).Append("'\n");
								}
								foreach (string name in item.Module.UserNames)
								{
									users.Append(' ').Append(name).Append('\n');
								}
							}
						}
						// No selected row had users, so a not-in-use message is used. With nothing
						// selected, message stays null and no dialog appears.
						if (message == null)
						{
							message = string.Format(
								plural
									? UIContent.OptionsDialogExLicenseNotInUsePlural
									: UIContent.OptionsDialogExLicenseNotInUseSingular,
								CommonStrings.Tokens.Components.ProductNameEstimate);
						}
					}
				}
				else
				{
					message = string.Format(UIContent.OptionsDialogExLicenseUsersEnterpriseShowDetails, CommonStrings.Tokens.Components.ProductNameEstimate);
					foreach (string name in mEnterpriseModuleInfo.UserNames)
					{
						users.Append(' ').Append(name).Append('\n');
					}
				}

				if (message != null)
				{
					ErrorHandler.Instance.ShowError(title, message, users.Length == 0 ? null : users.ToString());
				}
			}
		}

		/// <summary>
		/// True only when exactly one row is selected and it is the timesheet collector.
		/// </summary>
		private bool IsTimesheetCollectorOnlySelectedLicense
		{
			get
			{
				return mLicenseControl.lvwLicenses.SelectedItems.Count == 1
					&& ((ModuleListViewItem)mLicenseControl.lvwLicenses.SelectedItems[0]).Module.Module == SecurityServices.ModuleFlags.TimesheetCollector;
			}
		}

		/// <summary>
		/// Row for either list. For licenses, the columns are total and available, in bold on
		/// network licenses when enterprise or checked out. For borrowed modules, the columns are
		/// expiration date and days left. Module keeps the info for the handlers.
		/// </summary>
		private class ModuleListViewItem : ListViewItem
		{
			public ModuleInfo Module;
			public ModuleListViewItem(ModuleInfo module, ModuleInfo enterpriseModuleInfo) : base(module.ReadableName)
			{
				Module = module;
				// Example: a module with 3 available under an enterprise license with 10 available
				// shows 10.
				int available = (enterpriseModuleInfo == null) ? Module.NumberAvailable : enterpriseModuleInfo.NumberAvailable;
				SubItems.AddRange(new string[] { Module.NumberOfLicenses.ToString(), available.ToString() });
                if (SecurityManager.Instance.IsNetworkLicense)
				{
                    if (enterpriseModuleInfo != null || SecurityManager.Instance.IsCheckedOut(module.ModuleName))
					{
						Font = new Font(Font, FontStyle.Bold);
					}
				}
			}

			public ModuleListViewItem(BorrowedModuleInfo module) : base(module.ReadableName)
			{
				Module = module;
				SubItems.AddRange(new string[] { module.ExpirationDate.ToShortDateString(), module.DaysUntilExpiration.ToString() });
			}
		}

		#endregion

		#region Timesheet Warehouse Settings

		/// <summary>
		/// Index-to-DayOfWeek relies on the combo order set in LoadData. With no selected format,
		/// the loaded DateFormat is kept.
		/// </summary>
		private void ProcessTimesheets()
		{
			this.WeekStartDay = (DayOfWeek)this.mTimesheetWarehouseSettingsControl.cboWeekStartDay.SelectedIndex;
			var selectedDateFormat = this.mTimesheetWarehouseSettingsControl.cboDateFormat.SelectedItem as DateFormatInfo;
			if (selectedDateFormat != null)
			{
				this.DateFormat = selectedDateFormat.Format;
			}
		}

		/// <summary>
		/// This custom format class is meant to display DateTime.Today in a combobox provide a canonical format string that can be saved.
		/// </summary>
		private class DateFormatInfo
		{
			public string Format;
			public DateFormatInfo(string format)
			{
				this.Format = format;
			}

			/// <summary>
			/// Renders today's date, so the displayed text changes from day to day while Format
			/// stays fixed.
			/// </summary>
			public override string ToString()
			{
				return DateTime.Today.ToString(Format);
			}
		}

		#endregion

		#region Base Currency

		/// <summary>
		/// Changes the base currency when a different name is selected and the library has that
		/// currency. The conversion dialog must be confirmed; cancelling drops the change. The main
		/// window is refreshed either way. Relies on ValidateCurrency having confirmed that a base
		/// currency exists.
		/// </summary>
		private void ProcessCurrency()
		{
			CurrencyInfo baseCurrency = Utility.BaseCurrencyInfo;
			string currencyName = baseCurrency.Name;

			string selectedCurrencyName = (string)this.mCurrencyControl.cboBaseCurrency.SelectedItem;

			if (selectedCurrencyName != currencyName)
			{
				baseCurrency = CurrencyUtils.GetLibraryCurrency(selectedCurrencyName);

				if (baseCurrency != null)
				{
					using (BaseCurrencyConversionFactorForm dialog = new BaseCurrencyConversionFactorForm(null, currencyName, selectedCurrencyName, true))
					{
						if (dialog.ShowDialog(this) == DialogResult.OK)
						{
							baseCurrency.ConversionRate = -dialog.Factor;
						}
						else
						{
							baseCurrency = null;
						}
					}

					DialogManager.Instance.RefreshMainMdiWindow();

					if (baseCurrency != null)
					{
						JobFactory.GetFactory().UpdateSystemBaseCurrency(baseCurrency);
					}
				}
			}
		}

		#endregion

		#region Helper methods
		/// <summary>
		/// Target separator for AdjustPath.
		/// </summary>
		private enum SlashType
		{
			Forward,
			Back
		}

		/// <summary>
		/// Trims the path, converts every slash to the chosen kind, and adds or removes one
		/// trailing separator. Null, empty or whitespace-only input gives an empty string. Example:
		/// " D:/Db/Logs " with Back and trailing gives D:\Db\Logs\ ; C:\a\ with Forward and no
		/// trailing gives C:/a.
		/// </summary>
		private static string AdjustPath(string path, SlashType slashType, bool includeTrailingSlash)
		{
			if (!string.IsNullOrEmpty(path))
			{
				var slash = slashType == SlashType.Forward ? "\\" : "/";
				var replacement = slashType == SlashType.Back ? "\\" : "/";

				path = path.Trim();
				if (!string.IsNullOrEmpty(path))
				{
					path = path.Replace(slash, replacement);
					if (path.EndsWith(replacement) && !includeTrailingSlash)
					{
						path = path.Substring(0, path.Length - 1);
					}
					else if (!(path.EndsWith(replacement)) & includeTrailingSlash)
					{
						path = path + replacement;
					}
				}

				return path;
			}

			return string.Empty;
		}

		/// <summary>
		/// Trimmed text of a box, with null treated as empty.
		/// </summary>
		private string GetText(TextBox textBox)
		{
			string text = textBox.Text;
			return (text ?? string.Empty).Trim();
		}

		/// <summary>
		/// Resource keys are DayOfWeek plus the enum name, in enum value order. A missing resource
		/// gives a null entry.
		/// </summary>
		private static string[] GetLocalizableWeekdayNames()
		{
			return Enum.GetNames(typeof(DayOfWeek))
				.Select(x => UIContent.ResourceManager.GetString("DayOfWeek" + x))
				.ToArray();
		}

		#endregion
	}
}
