using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the timesheet window (TimesheetRecordDialog). Three columns by two rows:
	/// on the left the timesheet's fields (top) and the employees and machines, expenses and diary
	/// tabs (bottom); in the middle the tracking items (cost items, as columns or one tab each)
	/// over the hours and expenses booked on them; on the right their totals. The rows of the
	/// left and middle columns share one splitter height; the totals and the expense rows can be
	/// hidden (mShowTotals, mShowExpenses), flags the dialog keeps in its saved layout.
	/// </summary>
	public class TimesheetRecordForm : HDBaseForm
	{
		/// <summary>
		/// Texts of the tracking item grid and menus.
		/// </summary>
		protected static class LocalizedStrings
		{
			/// <summary>
			/// The name of the new item's column: the all-zero "N" form of Guid.Empty, the tag of
			/// the new-item tab whose filter keeps the columns that end with it.
			/// </summary>
			public static string AddNewCostItem
			{
				get { return Guid.Empty.ToString("N"); }
			}

			public static string DeleteCostItemProgressTransactions
			{
				get { return UIContent.TimesheetRecordDeleteCostItemProgressTransactions; }
			}
		}

		// Flags saved in the layout file and set back by name (RestoreFlag).
		protected bool mShowExpenses = true;
		protected bool mShowTotals = true;
		protected bool mUseTrackingCodeColumnView = true;
		protected bool mIsForcedScrollInProgress;

		protected SplitContainer splitContVertMain;
		protected SplitContainer splitContVertRight;
		protected SplitContainer splitContVertNotes;
		protected SplitContainer splitContHorLeft;
		protected SplitContainer splitContHorCenter;
		private SplitContainer splitContVertLower;

		protected Panel pnlTopLeft;
		protected Panel pnlTopCenter;
		protected Label lblTimesheetNo;
		protected DateEdit datePeriodStart;
		protected DateEdit datePeriodEnd;
		protected TextBoxEx txtShiftStart;
		protected TextBoxEx txtShiftEnd;
		protected Label lblStatus;
		protected LookUpEditEx lkupForeman;
		protected Label lblPreparedBy;
		protected Label lblPublishedOn;
		protected Label lblWeather;
		protected LookUpEditEx lkupWeather;
		protected Label lblTag1, lblTag2, lblTag3, lblTag4, lblTag5, lblTag6, lblTag7, lblTag8, lblTag9, lblTag10, lblTag11, lblTag12, lblTag13, lblTag14, lblTag15;
		protected LookUpEditEx lkupTag1, lkupTag2, lkupTag3, lkupTag4, lkupTag5, lkupTag6, lkupTag7, lkupTag8, lkupTag9, lkupTag10, lkupTag11, lkupTag12, lkupTag13, lkupTag14, lkupTag15;

		protected TabControlEx tabControl1;
		protected TabPageEx tabPageEmplMach;
		protected TabPageEx tabPageExpenses;
		protected TabPageEx tabPageDiary;
		protected TextBoxEx txtComments;
		protected TextBoxEx txtStatusNotes;

		protected TimesheetItemTabControl tabControlItems;
		protected TabPageEx tabPageNewItem;
		protected Label lblPlannedTotalCost;
		protected Label lblPeriodTotalCost;
		protected ContextMenuStrip contextMenuStripItems;

		protected GridControlEx gridCostItems;
		protected GridControlEx gridCostItemTotals;
		protected GridControlEx gridEmployees;
		protected GridControlEx gridEmployeeTimes;
		protected GridControlEx gridEmployeeTotals;
		protected GridControlEx gridExpenses;
		protected GridControlEx gridExpenseDetails;
		protected GridControlEx gridExpenseTotals;

		protected Button btnPrev;
		protected Button btnNext;
		protected Button btnNew;

		public TimesheetRecordForm()
		{
			Name = "TimesheetRecordForm";
			ClientSize = new Size(1100, 720);
			SuspendLayout();

			// Timesheet fields, top left.
			pnlTopLeft = new Panel { Name = "pnlTopLeft", Dock = DockStyle.Fill, AutoScroll = true };
			int y = 6;
			lblTimesheetNo = AddField("Timesheet", new Label { Name = "lblTimesheetNo", AutoSize = true }, ref y);
			datePeriodStart = AddField("Period start", new DateEdit { Name = "datePeriodStart" }, ref y);
			datePeriodEnd = AddField("Period end", new DateEdit { Name = "datePeriodEnd" }, ref y);
			txtShiftStart = AddField("Shift start", new TextBoxEx { Name = "txtShiftStart" }, ref y);
			txtShiftEnd = AddField("Shift end", new TextBoxEx { Name = "txtShiftEnd" }, ref y);
			lblStatus = AddField("Status", new Label { Name = "lblStatus", AutoSize = true }, ref y);
			lkupForeman = AddField("Foreman", new LookUpEditEx { Name = "lkupForeman" }, ref y);
			lblPreparedBy = AddField("Prepared by", new Label { Name = "lblPreparedBy", AutoSize = true }, ref y);
			lblPublishedOn = AddField("Published on", new Label { Name = "lblPublishedOn", AutoSize = true }, ref y);
			lblWeather = new Label { Name = "lblWeather", Text = "Weather" };
			lkupWeather = AddField(lblWeather, new LookUpEditEx { Name = "lkupWeather" }, ref y);
			Label[] tagLabels = new Label[15];
			LookUpEditEx[] tagEditors = new LookUpEditEx[15];
			for (int i = 0; i < 15; i++)
			{
				tagLabels[i] = new Label { Name = "lblTag" + (i + 1), Text = "Tag " + (i + 1) };
				tagEditors[i] = AddField(tagLabels[i], new LookUpEditEx { Name = "lkupTag" + (i + 1) }, ref y);
			}
			lblTag1 = tagLabels[0]; lblTag2 = tagLabels[1]; lblTag3 = tagLabels[2]; lblTag4 = tagLabels[3]; lblTag5 = tagLabels[4];
			lblTag6 = tagLabels[5]; lblTag7 = tagLabels[6]; lblTag8 = tagLabels[7]; lblTag9 = tagLabels[8]; lblTag10 = tagLabels[9];
			lblTag11 = tagLabels[10]; lblTag12 = tagLabels[11]; lblTag13 = tagLabels[12]; lblTag14 = tagLabels[13]; lblTag15 = tagLabels[14];
			lkupTag1 = tagEditors[0]; lkupTag2 = tagEditors[1]; lkupTag3 = tagEditors[2]; lkupTag4 = tagEditors[3]; lkupTag5 = tagEditors[4];
			lkupTag6 = tagEditors[5]; lkupTag7 = tagEditors[6]; lkupTag8 = tagEditors[7]; lkupTag9 = tagEditors[8]; lkupTag10 = tagEditors[9];
			lkupTag11 = tagEditors[10]; lkupTag12 = tagEditors[11]; lkupTag13 = tagEditors[12]; lkupTag14 = tagEditors[13]; lkupTag15 = tagEditors[14];

			// Employees and machines, expenses and diary, bottom left.
			gridEmployees = new GridControlEx { Name = "gridEmployees", Dock = DockStyle.Fill };
			gridExpenses = new GridControlEx { Name = "gridExpenses", Dock = DockStyle.Fill };
			txtComments = new TextBoxEx { Name = "txtComments", Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
			txtStatusNotes = new TextBoxEx { Name = "txtStatusNotes", Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
			splitContVertNotes = new SplitContainer { Name = "splitContVertNotes", Dock = DockStyle.Fill };
			splitContVertNotes.Panel1.Controls.Add(txtComments);
			splitContVertNotes.Panel2.Controls.Add(txtStatusNotes);
			tabPageEmplMach = new TabPageEx("Employees / Machines") { Name = "tabPageEmplMach" };
			tabPageEmplMach.Controls.Add(gridEmployees);
			tabPageExpenses = new TabPageEx("Expenses") { Name = "tabPageExpenses" };
			tabPageExpenses.Controls.Add(gridExpenses);
			tabPageDiary = new TabPageEx("Diary") { Name = "tabPageDiary" };
			tabPageDiary.Controls.Add(splitContVertNotes);
			tabControl1 = new TabControlEx { Name = "tabControl1", Dock = DockStyle.Fill };
			tabControl1.TabPages.AddRange(new TabPage[] { tabPageEmplMach, tabPageExpenses, tabPageDiary });
			tabControl1.SelectedIndexChanged += (sender, e) => ForceTabPage(tabControl1.SelectedTabPage as TabPageEx);

			splitContHorLeft = new SplitContainer { Name = "splitContHorLeft", Orientation = Orientation.Horizontal, Dock = DockStyle.Fill };
			splitContHorLeft.Panel1.Controls.Add(pnlTopLeft);
			splitContHorLeft.Panel2.Controls.Add(tabControl1);

			// Tracking items and their totals, top middle and right.
			gridCostItems = new GridControlEx { Name = "gridCostItems", Dock = DockStyle.Fill };
			gridCostItemTotals = new GridControlEx { Name = "gridCostItemTotals", Dock = DockStyle.Fill };
			splitContVertRight = new SplitContainer { Name = "splitContVertRight", Dock = DockStyle.Fill };
			splitContVertRight.Panel1.Controls.Add(gridCostItems);
			splitContVertRight.Panel2.Controls.Add(gridCostItemTotals);
			tabControlItems = new TimesheetItemTabControl { Name = "tabControlItems", Dock = DockStyle.Top, Height = 24 };
			tabControlItems.MouseUp += HandleItemTabsMouseUp;
			// The last tab, chosen to add a new tracking item.
			tabPageNewItem = new TabPageEx(UIContent.TimesheetRecordAddNewCostItem) { Name = "tabPageNewItem" };
			lblPlannedTotalCost = new Label { Name = "lblPlannedTotalCost", AutoSize = true, Dock = DockStyle.Left };
			lblPeriodTotalCost = new Label { Name = "lblPeriodTotalCost", AutoSize = true, Dock = DockStyle.Right };
			Panel costs = new Panel { Dock = DockStyle.Bottom, Height = 20 };
			costs.Controls.Add(lblPlannedTotalCost);
			costs.Controls.Add(lblPeriodTotalCost);
			pnlTopCenter = new Panel { Name = "pnlTopCenter", Dock = DockStyle.Fill };
			pnlTopCenter.Controls.Add(splitContVertRight);
			pnlTopCenter.Controls.Add(tabControlItems);
			pnlTopCenter.Controls.Add(costs);
			contextMenuStripItems = new ContextMenuStrip { Name = "contextMenuStripItems" };

			// Hours and expenses booked on the tracking items, and their totals, bottom middle
			// and right; the pair shown follows the tab chosen on the left.
			gridEmployeeTimes = new GridControlEx { Name = "gridEmployeeTimes", Dock = DockStyle.Fill };
			gridExpenseDetails = new GridControlEx { Name = "gridExpenseDetails", Dock = DockStyle.Fill, Visible = false };
			gridEmployeeTotals = new GridControlEx { Name = "gridEmployeeTotals", Dock = DockStyle.Fill };
			gridExpenseTotals = new GridControlEx { Name = "gridExpenseTotals", Dock = DockStyle.Fill, Visible = false };
			splitContVertLower = new SplitContainer { Name = "splitContVertLower", Dock = DockStyle.Fill };
			splitContVertLower.Panel1.Controls.Add(gridEmployeeTimes);
			splitContVertLower.Panel1.Controls.Add(gridExpenseDetails);
			splitContVertLower.Panel2.Controls.Add(gridEmployeeTotals);
			splitContVertLower.Panel2.Controls.Add(gridExpenseTotals);
			splitContVertRight.SplitterMoved += (sender, e) => splitContVertLower.SplitterDistance = splitContVertRight.SplitterDistance;

			splitContHorCenter = new SplitContainer { Name = "splitContHorCenter", Orientation = Orientation.Horizontal, Dock = DockStyle.Fill };
			splitContHorCenter.Panel1.Controls.Add(pnlTopCenter);
			splitContHorCenter.Panel2.Controls.Add(splitContVertLower);

			splitContVertMain = new SplitContainer { Name = "splitContVertMain", Dock = DockStyle.Fill };
			splitContVertMain.Panel1.Controls.Add(splitContHorLeft);
			splitContVertMain.Panel2.Controls.Add(splitContHorCenter);
			splitContHorLeft.SplitterMoved += (sender, e) => SetHorizontalSplitterDistance(splitContHorLeft.SplitterDistance);
			splitContHorCenter.SplitterMoved += (sender, e) => SetHorizontalSplitterDistance(splitContHorCenter.SplitterDistance);

			// Previous, next and new record.
			Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 36 };
			btnPrev = new Button { Name = "btnPrev", Text = "<", Size = new Size(75, 23), Location = new Point(6, 6) };
			btnNext = new Button { Name = "btnNext", Text = ">", Size = new Size(75, 23), Location = new Point(87, 6) };
			btnNew = new Button { Name = "btnNew", Text = "+", Size = new Size(75, 23), Location = new Point(168, 6) };
			buttons.Controls.AddRange(new Control[] { btnPrev, btnNext, btnNew });

			Controls.Add(splitContVertMain);
			Controls.Add(buttons);
			splitContVertMain.BringToFront();
			ResumeLayout(false);
		}

		/// <summary>
		/// Whether the grids can be shown for what the window holds.
		/// </summary>
		protected virtual bool CanShowGrids
		{
			get { return true; }
		}

		/// <summary>
		/// The horizontal splitters of the left and middle columns; they keep one height.
		/// </summary>
		protected IEnumerable<SplitContainer> HorizontalSplitContainers
		{
			get { return new SplitContainer[] { splitContHorLeft, splitContHorCenter }; }
		}

		/// <summary>
		/// Puts the splitter of every horizontal split container at the given distance.
		/// </summary>
		protected void SetHorizontalSplitterDistance(int distance)
		{
			foreach (SplitContainer splitContainer in HorizontalSplitContainers)
			{
				if (distance > 0 && splitContainer.SplitterDistance != distance && distance < splitContainer.Height)
				{
					splitContainer.SplitterDistance = distance;
				}
			}
		}

		/// <summary>
		/// Scrolls the top panels of the other horizontal split containers to where the given one
		/// is scrolled.
		/// </summary>
		protected void ScrollHorizonalSplitterPanel(SplitterPanel panel)
		{
			mIsForcedScrollInProgress = true;
			try
			{
				Point position = panel.AutoScrollPosition;
				foreach (SplitContainer splitContainer in HorizontalSplitContainers)
				{
					if (splitContainer.Panel1 != panel)
					{
						splitContainer.Panel1.AutoScrollPosition = new Point(-position.X, -position.Y);
					}
				}
			}
			finally
			{
				mIsForcedScrollInProgress = false;
			}
		}

		/// <summary>
		/// Scrolls a panel so that the given display rectangle shows; the horizontal position is
		/// kept unless scrollHorizontally.
		/// </summary>
		protected void ScrollScrollableControl(ScrollableControl control, Rectangle displayRectangle, bool scrollHorizontally)
		{
			int x = scrollHorizontally ? -displayRectangle.X : -control.DisplayRectangle.X;
			control.AutoScrollPosition = new Point(x, -displayRectangle.Y);
		}

		/// <summary>
		/// Shows the given tab of the left column and the grids of the middle and right columns
		/// that belong to it: hours for employees and machines, expenses for expenses.
		/// </summary>
		protected void ForceTabPage(TabPageEx page)
		{
			if (page == null)
			{
				return;
			}
			if (page.Parent == tabControl1 && tabControl1.SelectedTabPage != page)
			{
				tabControl1.SelectedTabPage = page;
			}
			bool expenses = page == tabPageExpenses;
			gridEmployeeTimes.Visible = gridEmployeeTotals.Visible = !expenses && CanShowGrids;
			ShowHideExpensesView();
		}

		/// <summary>
		/// Shows or hides the expense rows of the middle and right columns (mShowExpenses).
		/// </summary>
		protected void ShowHideExpensesView()
		{
			bool show = mShowExpenses && CanShowGrids && tabControl1.SelectedTabPage == tabPageExpenses;
			gridExpenseDetails.Visible = gridExpenseTotals.Visible = show;
		}

		/// <summary>
		/// Shows or hides the totals column on the right (mShowTotals).
		/// </summary>
		protected void ShowHideTotalsView()
		{
			splitContVertRight.Panel2Collapsed = !mShowTotals;
			splitContVertLower.Panel2Collapsed = !mShowTotals;
		}

		/// <summary>
		/// Called when a tracking item tab is clicked, with the tab and the mouse button.
		/// </summary>
		protected virtual void ShowItemContextMenu(TabPageEx tabPage, MouseEventArgs e)
		{
		}

		private void HandleItemTabsMouseUp(object sender, MouseEventArgs e)
		{
			for (int i = 0; i < tabControlItems.TabCount; i++)
			{
				if (tabControlItems.GetTabRect(i).Contains(e.Location))
				{
					ShowItemContextMenu(tabControlItems.TabPages[i] as TabPageEx, e);
					break;
				}
			}
		}

		private T AddField<T>(string caption, T editor, ref int y) where T : Control
		{
			return AddField(new Label { Text = caption }, editor, ref y);
		}

		private T AddField<T>(Label label, T editor, ref int y) where T : Control
		{
			label.Location = new Point(6, y + 3);
			label.AutoSize = true;
			editor.Location = new Point(110, y);
			if (!(editor is Label))
			{
				editor.Width = 180;
			}
			pnlTopLeft.Controls.Add(label);
			pnlTopLeft.Controls.Add(editor);
			y += 26;
			return editor;
		}
	}
}
