using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Base of every window of the program. It owns the window's decimal precision controller and
	/// command manager, keeps the window's size and place between sessions (LoadLayout/SaveLayout,
	/// under the form's Name), and runs HDDispose once when the window is disposed: AboutToDispose
	/// is raised first, then IsHDDisposing is true while HDDispose runs, then IsHDDisposed.
	/// </summary>
	public partial class HDBaseForm : Form
	{
		private const string LayoutPreferencePrefix = "FormLayout.";

		private DecimalPrecisionController mDecimalPrecisionController;
		private bool mLayoutLoaded;

		public event EventHandler AboutToDispose;

		public HDBaseForm()
		{
			AutoScaleMode = AutoScaleMode.Font;
			StartPosition = FormStartPosition.CenterParent;
			MainToolBar = new ToolStrip { Name = "MainToolBar", Visible = false };
			Controls.Add(MainToolBar);
			Controls.Add(MenuControlEx);
			ActionManager = ActionManagerCreator?.Invoke(this);
		}

		/// <summary>
		/// The window's tool bar; hidden until a command manager puts buttons on it.
		/// </summary>
		public ToolStrip MainToolBar { get; }

		public IActionManager ActionManager { get; set; }

		/// <summary>
		/// Whether the window shows the commands of its command manager (classic menu or ribbon);
		/// every window does unless it is told otherwise (windows bind their ribbon items on Load).
		/// </summary>
		public bool ShowMenus { get; set; } = true;

		/// <summary>
		/// The classic menu, filled by the command manager; hidden until it is used.
		/// </summary>
		public MenuStrip MenuControlEx { get; } = new MenuStrip { Name = "MenuControlEx", Visible = false };

		private RibbonControlEx mRibbon;

		/// <summary>
		/// The window's ribbon, made on first use and put on the window by SetRibbonVisibility.
		/// </summary>
		public RibbonControlEx RibbonEx
		{
			get
			{
				if (mRibbon == null)
					mRibbon = new RibbonControlEx { Name = "Ribbon", Visible = false };
				return mRibbon;
			}
		}

		public DevExpress.XtraBars.Ribbon.RibbonControl Ribbon
		{
			get { return RibbonEx; }
		}

		/// <summary>
		/// Shows the ribbon at the top of the window, or hides it.
		/// </summary>
		public void SetRibbonVisibility(bool visible)
		{
			if (visible && RibbonEx.Parent != this)
			{
				Controls.Add(RibbonEx);
				RibbonEx.SendToBack();
			}
			RibbonEx.Visible = visible;
		}

		public DecimalPrecisionController DecimalPrecisionController
		{
			get
			{
				if (mDecimalPrecisionController == null)
					mDecimalPrecisionController = new DecimalPrecisionController();
				return mDecimalPrecisionController;
			}
		}

		public bool IsHDDisposing { get; private set; }

		public bool IsHDDisposed { get; private set; }

		/// <summary>
		/// False once the window is being disposed or is gone.
		/// </summary>
		public bool IsAlive
		{
			get { return !IsDisposed && !Disposing && !IsHDDisposing && !IsHDDisposed; }
		}

		public virtual bool CanShowMenu
		{
			get { return true; }
		}

		/// <summary>
		/// Called once the window's menus are built.
		/// </summary>
		public virtual void PostInitMenu()
		{
		}

		/// <summary>
		/// Releases what the window holds; overrides call the base last.
		/// </summary>
		public virtual void HDDispose()
		{
			if (mRibbon != null)
			{
				mRibbon.Dispose();
				mRibbon = null;
			}
			if (mDecimalPrecisionController != null)
			{
				mDecimalPrecisionController.Dispose();
				mDecimalPrecisionController = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsHDDisposed && !IsHDDisposing)
			{
				AboutToDispose?.Invoke(this, EventArgs.Empty);
				IsHDDisposing = true;
				try
				{
					HDDispose();
				}
				finally
				{
					IsHDDisposing = false;
					IsHDDisposed = true;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The layout is loaded after the Load handlers, whose state a window's LoadLayout may read
		/// (CostItemRegisterDialog's tree filter mode preference).
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			LoadLayout();
			mLayoutLoaded = true;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (mLayoutLoaded)
				SaveLayout();
			base.OnFormClosed(e);
		}

		private string LayoutPreferenceName
		{
			get { return LayoutPreferencePrefix + (string.IsNullOrEmpty(Name) ? GetType().Name : Name); }
		}

		/// <summary>
		/// Puts a sizable window back where the user left it ("x|y|width|height").
		/// </summary>
		protected virtual void LoadLayout()
		{
			if (FormBorderStyle != FormBorderStyle.Sizable && FormBorderStyle != FormBorderStyle.SizableToolWindow)
				return;
			string bounds = UserPreferences.GetUserPreference(LayoutPreferenceName);
			if (string.IsNullOrEmpty(bounds))
				return;
			string[] parts = bounds.Split('|');
			Rectangle rectangle = new Rectangle(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));
			if (Screen.AllScreens.Length > 0 && Array.Exists(Screen.AllScreens, s => s.WorkingArea.IntersectsWith(rectangle)))
			{
				StartPosition = FormStartPosition.Manual;
				Bounds = rectangle;
			}
		}

		protected virtual void SaveLayout()
		{
			if (FormBorderStyle != FormBorderStyle.Sizable && FormBorderStyle != FormBorderStyle.SizableToolWindow)
				return;
			Rectangle bounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
			UserPreferences.SaveUserPreference(LayoutPreferenceName,
				string.Join("|", bounds.X, bounds.Y, bounds.Width, bounds.Height));
		}

		/// <summary>
		/// Forgets the saved size and place, so the window opens as designed next time.
		/// </summary>
		public virtual void RestoreDefaultLayout()
		{
			UserPreferences.SaveUserPreference(LayoutPreferenceName, null);
		}

		/// <summary>
		/// Called when the user picks another visual style.
		/// </summary>
		protected virtual void HandleVisualStyleChanged()
		{
		}

		public void SetControlEnabled(Control control, bool enabled)
		{
			control.Enabled = enabled;
		}

		public void SetControlsEnabled(bool enabled, params Control[] controls)
		{
			foreach (Control control in controls)
				SetControlEnabled(control, enabled);
		}

		/// <summary>
		/// Ends editing in every grid of the window; false when a grid kept its editor open
		/// because the value entered is not valid.
		/// </summary>
		public bool RecurseCloseEditors()
		{
			return RecurseCloseEditors(this);
		}

		private static bool RecurseCloseEditors(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				GridControlEx grid = control as GridControlEx;
				if (grid != null && !grid.CloseEditors())
					return false;
				if (!RecurseCloseEditors(control))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Makes every editor of the window read-only: text boxes, editors and the views of
		/// its grids.
		/// </summary>
		public void RecurseSetReadOnly()
		{
			IsReadOnly = true;
			RecurseSetReadOnly(this);
		}

		/// <summary>Whether the window was made read-only (RecurseSetReadOnly).</summary>
		public bool IsReadOnly { get; private set; }

		private static void RecurseSetReadOnly(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				if (control is TextBoxBase textBox)
					textBox.ReadOnly = true;
				else if (control is DevExpress.XtraEditors.BaseEdit edit)
					edit.Properties.ReadOnly = true;
				else if (control is GridControlEx grid)
				{
					foreach (DevExpress.XtraGrid.Views.Grid.GridView view in grid.Views.OfType<DevExpress.XtraGrid.Views.Grid.GridView>())
						view.OptionsBehavior.Editable = false;
				}
				RecurseSetReadOnly(control);
			}
		}

		/// <summary>
		/// Shows the numbers of every text box in the control (and its children) at the same
		/// precision, two decimals.
		/// </summary>
		protected void RecurseSetDecimalPrecision(Control parent)
		{
			foreach (Control control in parent.Controls)
			{
				if (control is TextBoxBase)
					DecimalPrecisionController.AddControl(control, DecimalPrecision.Two, FieldFormat.Number);
				else
					RecurseSetDecimalPrecision(control);
			}
		}

		/// <summary>
		/// The main window this window belongs to: its MDI parent or owner chain up to a window
		/// registered with GuiThreadInvoker, else the active main window.
		/// </summary>
		public Form FindMainDialog()
		{
			Form[] mainDialogs = GuiThreadInvoker.GetMainDialogs();
			for (Form form = this; form != null; form = form.MdiParent ?? form.Owner)
			{
				if (Array.IndexOf(mainDialogs, form) >= 0)
					return form;
			}
			return GuiThreadInvoker.ActiveMainDialog;
		}

		/// <summary>
		/// The innermost control that has the focus, or null.
		/// </summary>
		public Control FindFocusedControl()
		{
			return FindFocusedControl(this);
		}

		/// <summary>
		/// The innermost control inside the parent that has the focus, or null.
		/// </summary>
		public static Control FindFocusedControl(Control parent)
		{
			Control control = parent;
			ContainerControl container = control as ContainerControl;
			while (container != null && container.ActiveControl != null)
			{
				control = container.ActiveControl;
				container = control as ContainerControl;
			}
			return control == parent ? null : control;
		}

		/// <summary>
		/// Tells the user, beside the control, that its list is filtered and how to show all rows.
		/// </summary>
		public static void ShowFilterHelp(Control control)
		{
			BubbleHelp.Show("FilterHelp", UIContent.FilterHelp, control, true);
		}

		/// <summary>
		/// Shows the tab page of that name (on whichever tab control of the window holds it).
		/// </summary>
		public bool SelectTab(string tabPageName)
		{
			foreach (Control found in Controls.Find(tabPageName, true))
			{
				TabPage page = found as TabPage;
				if (page != null && page.Parent is TabControl)
				{
					((TabControl)page.Parent).SelectedTab = page;
					return true;
				}
			}
			return false;
		}

		public void SelectAllText()
		{
			Control focused = FindFocusedControl();
			if (focused != null)
				SelectAllText(focused);
		}

		public static void SelectAllText(Control control)
		{
			TextBoxBase textBox = control as TextBoxBase;
			if (textBox != null)
				textBox.SelectAll();
		}
	}
}
