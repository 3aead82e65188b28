/*
 * Saves and restores the timesheet record dialog's layout as an XML file, and handles the menu
 * actions that change that layout at run time. LoadSavedLayout parses the file into two stores:
 * flag fields set by reflection, and saved splitter positions and column widths, which RestoreAll
 * later applies to the controls. SaveLayout writes the same element names and attribute order, so
 * the writer and the reader must change together. The toggle handlers flip a flag, update the
 * action's check state and rebuild or refresh the grids. Nested comparers order timesheet rows,
 * expenses and cost item progress entries.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using System.Reflection;
using System.Text;
using System.IO;

using System.Windows.Forms;

using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.CommonStrings;

namespace TalvoNix.TimesheetServices.GUI
{
	#region TimesheetRecordDialog
	public partial class TimesheetRecordDialog :
		TalvoNix.UserInterface.TimesheetRecordForm,
		TalvoNix.JobServices.IRecordDialog,
		TalvoNix.JobServices.INavigableRecord
	{
		#region SyncGridColumnPanelRowHeights
		/// <summary>
		/// Runs the column panel row height handler for the employee and expense grids as if their
		/// primary views had raised it, so both grids are brought up to date together.
		/// </summary>
		private void SyncGridColumnPanelRowHeights()
		{
			if (IsAlive)
			{
				HandleColumnPanelRowHeightChanged(gridEmployees.PrimaryView, System.EventArgs.Empty);
				HandleColumnPanelRowHeightChanged(gridExpenses.PrimaryView, System.EventArgs.Empty);
			}
		}
		#endregion

		#region Layout
		#region RestoreAll
		/// <summary>
		/// Applies the stored layout in order: grid visibility first, then the splitters from
		/// mSplitterDistances, then the totals and expense panes and the cost labels, then a grid
		/// rebuild and tab selection. Focus and action availability are updated only after
		/// ResumeLayout, once the controls have been laid out.
		/// </summary>
		private void RestoreAll()
		{
			if (IsAlive)
			{
				try
				{
					// Turn on SuspendLayout to avoid stack overflow from Forms.Layout messes on Vista
					this.SuspendLayout();

					// Every grid shares the one CanShowGrids value, so the grids are either all
					// shown or all hidden.
					gridCostItems.Visible = gridCostItemTotals.Visible = gridEmployees.Visible = gridEmployeeTimes.Visible = gridEmployeeTotals.Visible = gridExpenses.Visible = gridExpenseDetails.Visible = CanShowGrids;

					RestoreVerticalSplitContainers();
					RestoreHorizontalSplitContainers();

					ShowHideTotalsView();
					ShowHideExpensesView();
					UpdateCostLabels();

					RebuildAll();

					// Null arguments make the tracking item tab handler run for whatever tab is
					// current.
					HandleTrackingItemTabSelected(null, null);

					// When grids cannot be shown, the employee/machine and expense tabs are
					// removed and the diary tab is forced, so no tab is left that holds only
					// hidden grids.
					if (!CanShowGrids)
					{
						tabControl1.TabPages.Remove(tabPageEmplMach);
						tabControl1.TabPages.Remove(tabPageExpenses);
						ForceTabPage(tabPageDiary);
					}
					else
					{
						ForceTabPage(tabPageEmplMach);
					}

					// Turn off SuspendLayout to avoid stack overflow from Forms.Layout messes on Vista
					this.ResumeLayout(false);

					mRecordDialogController.FocusFirstControl();
					ActionManager.UpdateActionAvailability();
					Refresh();
				}
				catch (System.Exception ex)
				{
					// The exception is logged and rethrown only while the dialog is alive; if the
					// dialog has gone away during the restore, the error is dropped.
					if (this.IsAlive)
					{
						LogManager.Log(ex);
						throw;
					}
				}
			}
		}
		#endregion

		#region Restore Default Layout Methods

		private void StoreDefaultSplitterPositions()
		{
		}

		#endregion

		#region Restore Vertical Splitters
		/// <summary>
		/// Only the three named vertical containers are restored, and only those whose splitter can
		/// move and that have a three-element entry {collapsed, fromTop, distance}. Two-element
		/// horizontal entries fail the length test and are skipped here.
		/// </summary>
		private void RestoreVerticalSplitContainers()
		{
			try
			{
				// Turn on SuspendLayout to avoid stack overflow from Forms.Layout messes on Vista
				this.SuspendLayout();
				// Restore splitters
				foreach (SplitContainer sc in new SplitContainer[] { splitContVertNotes, splitContVertMain, splitContVertRight })
				{
					object[] data;
					if (!sc.IsSplitterFixed && mSplitterDistances.TryGetValue(sc.Name, out data) && data != null && data.Length >= 3)
					{
						bool collapsed = (bool)data[0];
						bool fromTop = (bool)data[1];
						int distance = (int)data[2];
						// A right-edge distance is turned back into a left offset for the current
						// width. Example: saved 200 with fromTop false on a container now 1000
						// wide gives SplitterDistance 800, so the right panel stays 200 wide.
						if (!fromTop) distance = sc.Width - distance;
						try
						{
							sc.SuspendLayout(); // Controls.Move messes with layout on Vista
							// The steps are ordered so the distance is always set while Panel2 is
							// shown: before collapsing, or after expanding. A distance of zero or
							// less leaves the current position alone.
							if (collapsed)
							{
								if (distance > 0)
									sc.SplitterDistance = distance;

								sc.Panel2Collapsed = true;
							}
							else
							{
								sc.Panel2Collapsed = false;

								if (distance > 0)
									sc.SplitterDistance = distance;
							}
						}
						catch
						{
						}
						finally
						{
							sc.ResumeLayout(false);
						}
					}
				}
			}
			finally
			{
				// Turn off SuspendLayout to avoid stack overflow from Forms.Layout messes on Vista
				this.ResumeLayout(false);
			}
		}
		#endregion

		#region Restore Horizontal Splitters
		/// <summary>
		/// Applies one distance taken from the horizontal containers' entries, {fromTop, distance}.
		/// The first container whose entry gives a positive distance sets it through
		/// SetHorizontalSplitterDistance and ends the loop. If no entry gives a positive value,
		/// nothing changes.
		/// </summary>
		private void RestoreHorizontalSplitContainers()
		{
			int distance = -1;
			foreach (SplitContainer sc in HorizontalSplitContainers)
			{
				object[] data;
				if (mSplitterDistances.TryGetValue(sc.Name, out data) && data != null && data.Length >= 2)
				{
					bool fromTop = (bool)data[0];
					distance = (int)data[1];
					// A bottom-edge value is converted against the current height. Example: saved
					// 150 with a height of 600 gives 450.
					if (!fromTop) distance = sc.Height - distance;
				}

				if (distance > 0)
				{
					SetHorizontalSplitterDistance(distance);
					break;
				}
			}
		}
		#endregion
		#endregion
		#region Layout Management
		#region LoadSavedLayout
		/// <summary>
		/// Returns true when the file was opened and read, even if the root element was wrong and
		/// only logged. Returns false only when the file is missing. Other I/O or parse errors
		/// reach the caller.
		/// </summary>
		private bool LoadSavedLayout(string filePath)
		{
			bool fileExists = false;
			try
			{
				using (FileStream instream = new FileStream(filePath, FileMode.Open))
				{
					using (XmlTextReader xmlIn = new XmlTextReader(instream))
					{
						// With a null resolver the reader does not load external resources that
						// the file refers to.
						xmlIn.XmlResolver = null;
						xmlIn.WhitespaceHandling = WhitespaceHandling.None;
						xmlIn.MoveToContent();

						if (xmlIn.Name != "TimesheetRecordLayout")
						{
							LogManager.Log(Level.Critical, string.Format("Cannot load saved timesheet record layout from '{0}'. The root element expected: 'TimesheetRecordLayout' found: '{1}'", mLayoutFilePath, xmlIn.Name));
						}
						else
						{
							xmlIn.GetAttribute(0);
							// Attributes are read by position: SaveLayout writes AppVersion first
							// and ColumnCount second, so index 1 is the column count.
							int columnCount = Convert.ToInt32(xmlIn.GetAttribute(1));
							// Each element is sent by name to its restore method. Unknown elements
							// are passed over, and reading stops at the root end tag.
							while ((!xmlIn.EOF) && (xmlIn.Read()))
							{
								if (xmlIn.NodeType == XmlNodeType.EndElement && xmlIn.Name == "TimesheetRecordLayout")
									break;

								if (xmlIn.Name == "Flag")
								{
									RestoreFlag(xmlIn);
								}
								else if (xmlIn.Name == "VerticalSplitContainer")
								{
									RestoreVerticalSplitContainer(xmlIn);
								}
								else if (xmlIn.Name == "HorizontalSplitContainer")
								{
									RestoreHorizontalSplitContainer(xmlIn);
								}
								else if (xmlIn.Name == "GridColumn")
								{
									RestoreGridColumn(xmlIn, columnCount);
								}
							}
						}
					}
					fileExists = true;
				}
			}
			catch (System.IO.FileNotFoundException)
			{
				// ignore if there's no saved layout
			}

			return fileExists;
		}
		#endregion

		#region LoadLayout Event Handlers
		#region RestoreFlag
		/// <summary>
		/// Sets the instance field named by the first attribute to the boolean in the second. The
		/// saved names must therefore match the field names written by SaveLayout exactly. An
		/// element with fewer than two attributes is ignored.
		/// </summary>
		private void RestoreFlag(XmlTextReader xmlIn)
		{
			if (xmlIn.AttributeCount >= 2)
			{
				string name = xmlIn.GetAttribute(0);
				bool val = Convert.ToBoolean(xmlIn.GetAttribute(1));
				this.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(this, val);
			}
		}
		#endregion
		#region RestoreVerticalSplitContainer
		/// <summary>
		/// Only records the values, keyed by container name, for RestoreVerticalSplitContainers to
		/// apply later. A later element with the same name replaces the earlier one.
		/// </summary>
		private void RestoreVerticalSplitContainer(XmlTextReader xmlIn)
		{
			if (xmlIn.AttributeCount >= 4)
			{
				string name = xmlIn.GetAttribute(0);
				bool collapsed = Convert.ToBoolean(xmlIn.GetAttribute(1));
				bool fromTop = Convert.ToBoolean(xmlIn.GetAttribute(2));
				int distance = Convert.ToInt32(xmlIn.GetAttribute(3));

				mSplitterDistances[name] = new object[] { collapsed, fromTop, distance };
			}
		}
		#endregion
		#region RestoreHorizontalSplitContainer
		/// <summary>
		/// Stores a two-element {fromTop, distance} entry, which is the shape
		/// RestoreHorizontalSplitContainers expects.
		/// </summary>
		private void RestoreHorizontalSplitContainer(XmlTextReader xmlIn)
		{
			if (xmlIn.AttributeCount >= 3)
			{
				string name = xmlIn.GetAttribute(0);
				bool fromTop = Convert.ToBoolean(xmlIn.GetAttribute(1));
				int distance = Convert.ToInt32(xmlIn.GetAttribute(2));

				mSplitterDistances[name] = new object[] { fromTop, distance };
			}
		}
		#endregion
		#region RestoreGridColumn
		/// <summary>
		/// Sends a saved width to the width manager for the element's item mode: "Tabs" goes to the
		/// tab-view manager; "Columns" or a missing fifth attribute goes to the column-view
		/// manager. Widths are recorded only when the root's ColumnCount is above zero.
		/// </summary>
		private void RestoreGridColumn(XmlTextReader xmlIn, int columnCount)
		{
			if (xmlIn.AttributeCount >= 4)
			{
				string gridName = xmlIn.GetAttribute(0);
				string columnPrefix = xmlIn.GetAttribute(1);
				int visibleIndex = Convert.ToInt32(xmlIn.GetAttribute(2));
				int width = Convert.ToInt32(xmlIn.GetAttribute(3));

				string mode = null;
				if (xmlIn.AttributeCount >= 5)
				{
					mode = xmlIn.GetAttribute(4);
				}

				if (columnCount > 0)
				{
					// The name "gridEmployeesTime" is mapped to "gridEmployeeTime" before the
					// width is stored, so both spellings end up under the same key.
					if (gridName == "gridEmployeesTime") gridName = "gridEmployeeTime";

					GridColumnWidthManager manager = (mode == "Tabs") ? mTabViewWidthManager : mColumnViewWidthManager;
					SaveColumnWidth(manager, gridName, visibleIndex, columnPrefix, width);
				}
			}
		}
		#endregion
		#endregion
		#region SaveLayout
		/// <summary>
		/// FileMode.Create overwrites any existing file. The output is UTF-16 because of
		/// Encoding.Unicode. The flag names written below are field names that RestoreFlag sets
		/// back by reflection.
		/// </summary>
		private void SaveLayout()
		{
			using (FileStream outputStream = new FileStream(mLayoutFilePath, FileMode.Create))
			{
				using (XmlTextWriter xmlOut = new XmlTextWriter(outputStream, Encoding.Unicode))
				{
					xmlOut.Formatting = Formatting.Indented;
					xmlOut.WriteStartDocument();

					// Save in header
					xmlOut.WriteComment(" " + CommonStrings.Tokens.Branding.CompanyName + " ");
					xmlOut.WriteComment(" Modifying this generated file will probably render it invalid ");
					xmlOut.WriteComment(string.Format(" {0} ", DateTime.Now));

					// Write root element
					xmlOut.WriteStartElement("TimesheetRecordLayout");
					xmlOut.WriteAttributeString("AppVersion", AppConfiguration.DisplayVersion);
					// ColumnCount comes from the cost items grid alone. A count of zero makes the
					// loader skip every GridColumn element.
					xmlOut.WriteAttributeString("ColumnCount", gridCostItems.PrimaryView.Columns.Count.ToString());

					xmlOut.WriteStartElement("Flag");
					xmlOut.WriteAttributeString("Name", "mShowExpenses");
					xmlOut.WriteAttributeString("Value", mShowExpenses.ToString());
					xmlOut.WriteEndElement();

					xmlOut.WriteStartElement("Flag");
					xmlOut.WriteAttributeString("Name", "mShowTotals");
					xmlOut.WriteAttributeString("Value", mShowTotals.ToString());
					xmlOut.WriteEndElement();

					xmlOut.WriteStartElement("Flag");
					xmlOut.WriteAttributeString("Name", "mShowOvertimeColumn");
					xmlOut.WriteAttributeString("Value", mShowOvertimeColumn.ToString());
					xmlOut.WriteEndElement();

					xmlOut.WriteStartElement("Flag");
					xmlOut.WriteAttributeString("Name", "mShowDoubleTimeColumn");
					xmlOut.WriteAttributeString("Value", mShowDoubleTimeColumn.ToString());
					xmlOut.WriteEndElement();

					xmlOut.WriteStartElement("Flag");
					xmlOut.WriteAttributeString("Name", "mShowBillableColumn");
					xmlOut.WriteAttributeString("Value", mShowBillableColumn.ToString());
					xmlOut.WriteEndElement();

					xmlOut.WriteStartElement("Flag");
					xmlOut.WriteAttributeString("Name", "mIsDisplayTotalCosts");
					xmlOut.WriteAttributeString("Value", mIsDisplayTotalCosts.ToString());
					xmlOut.WriteEndElement();

					xmlOut.WriteStartElement("Flag");
					xmlOut.WriteAttributeString("Name", "mUseTrackingCodeColumnView");
					xmlOut.WriteAttributeString("Value", mUseTrackingCodeColumnView.ToString());
					xmlOut.WriteEndElement();		

					// The notes and right splitters are stored as distances from the right edge
					// and the main splitter as a distance from the left, so each keeps that side's
					// panel width when the dialog is resized.
					SaveVerticalSplitterLayout(splitContVertNotes, xmlOut, false);
					SaveVerticalSplitterLayout(splitContVertMain, xmlOut, true);
					SaveVerticalSplitterLayout(splitContVertRight, xmlOut, false);
					SaveHorizontalSplitterLayout(splitContHorLeft, xmlOut, true);
					SaveGridColumnLayout(gridCostItems, xmlOut);
					SaveGridColumnLayout(gridEmployeeTimes, xmlOut);
					SaveGridColumnLayout(gridExpenseDetails, xmlOut);

					xmlOut.WriteEndElement();
					xmlOut.WriteEndDocument();
				}
			}
		}
		#region SaveVerticalSplitterLayout
		/// <summary>
		/// Skipped for containers with no parent or with a fixed splitter. The finally block closes
		/// the element even when an attribute write throws, which keeps the XML well formed.
		/// </summary>
		private void SaveVerticalSplitterLayout(SplitContainer splitContainer, XmlTextWriter xmlOut, bool distanceFromLeftEdge)
		{
			if (splitContainer.Parent != null && !splitContainer.IsSplitterFixed)
			{
				try
				{
					xmlOut.WriteStartElement("VerticalSplitContainer");
					xmlOut.WriteAttributeString("Name", splitContainer.Name);
					xmlOut.WriteAttributeString("Collapsed", splitContainer.Panel2Collapsed.ToString());
					xmlOut.WriteAttributeString("DistanceFromLeft", distanceFromLeftEdge.ToString());

					// Example: width 800 and SplitterDistance 600 measured from the right gives
					// 200.
					int distance = distanceFromLeftEdge ? splitContainer.SplitterDistance : splitContainer.Width - splitContainer.SplitterDistance;

					xmlOut.WriteAttributeString("Distance", distance.ToString());
				}
				catch (Exception ex)
				{
					LogManager.Log(ex);
				}
				finally
				{
					xmlOut.WriteEndElement();
				}
			}
		}
		#endregion
		#region SaveHorizontalSplitterLayout
		private void SaveHorizontalSplitterLayout(SplitContainer splitContainer, XmlTextWriter xmlOut, bool distanceFromTopEdge)
		{
			if (splitContainer.Parent != null && !splitContainer.IsSplitterFixed)
			{
				try
				{
					xmlOut.WriteStartElement("HorizontalSplitContainer");
					xmlOut.WriteAttributeString("Name", splitContainer.Name);
					xmlOut.WriteAttributeString("DistanceFromTop", distanceFromTopEdge.ToString());

					int distance = distanceFromTopEdge ? splitContainer.SplitterDistance : splitContainer.Height - splitContainer.SplitterDistance;

					xmlOut.WriteAttributeString("Distance", distance.ToString());
				}
				catch (Exception ex)
				{
					LogManager.Log(ex);
				}
				finally
				{
					xmlOut.WriteEndElement();
				}
			}
		}
		#endregion
		#region SaveGridColumnLayout
		/// <summary>
		/// Lets the manager for the current mode write its own saved widths. It then writes the
		/// grid's live column widths, tagged with the other mode's token, so on load they go to the
		/// other manager.
		/// </summary>
		private void SaveGridColumnLayout(GridControlEx grid, XmlTextWriter xmlOut)
		{
			GridColumnWidthManager manager = mUseTrackingCodeColumnView ? mTabViewWidthManager : mColumnViewWidthManager;
			string singleTokenMode = mUseTrackingCodeColumnView ? "Tabs" : "Columns";
			manager.SaveGridColumnLayout(grid, xmlOut, singleTokenMode);
			singleTokenMode = mUseTrackingCodeColumnView ? "Columns" : "Tabs";

			foreach (GridColumn column in grid.PrimaryView.Columns)
			{
				string prefix = null;
				int index = -1;
				try
				{
					// Cost item columns use their own visible index with an empty prefix. Other
					// grids' columns are keyed by the first two characters of the field name plus
					// the visible index of the cost item column whose field name is the rest. For
					// example, "E1Cost" gives prefix "E1" and the index of the cost item column
					// "Cost".
					if (grid == gridCostItems)
					{
						prefix = string.Empty;
						index = column.VisibleIndex;
					}
					else
					{
						prefix = column.FieldName.Substring(0, 2);
						// Attempt to get the index from the non-restricter 'CostItem' column view
						GridColumn cic = gridCostItems.PrimaryView.Columns.ColumnByFieldName(column.FieldName.Substring(2));
						if (cic != null)
						{
							index = cic.VisibleIndex;
						}
					}
					// A column with no matching cost item column keeps index -1 and writes no
					// element. A field name shorter than two characters throws before prefix is
					// set, so it is logged and also writes nothing.
					if (prefix != null && index >= 0)
					{
						xmlOut.WriteStartElement("GridColumn");
						xmlOut.WriteAttributeString("Grid", grid.Name);
						xmlOut.WriteAttributeString("ColumnPrefix", prefix);
						xmlOut.WriteAttributeString("VisibleIndex", index.ToString());
						xmlOut.WriteAttributeString("Width", column.Width.ToString());
						xmlOut.WriteAttributeString("ItemMode", singleTokenMode);
					}
				}
				catch (Exception ex)
				{
					LogManager.Log(ex);
				}
				finally
				{
					// The same test as the start decides the end tag, so an element started before
					// an attribute write failed is still closed.
					if (prefix != null && index >= 0)
					{
						xmlOut.WriteEndElement();
					}
				}
			}
		}
		#endregion
		#endregion
		#endregion

		#region Event Handlers

		/// <summary>
		/// The unit and total actions act as a pair of radio items: the state flips only when the
		/// chosen action differs from the current mode, and clicking the active one does nothing.
		/// </summary>
		private void mnuToggleUnitTotal_Click(object sender, ActionEventArgs e)
		{
			BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs)e;
			if (
				(e.Action.Identifier == "ViewUnitCosts" && mIsDisplayTotalCosts) ||
				(e.Action.Identifier == "ViewTotalCosts" && !mIsDisplayTotalCosts)
				)
			{
				bool displayTotalCosts = !mIsDisplayTotalCosts;
				ActionManager.SetCheckStatus(e.Action.Identifier, displayTotalCosts);

				mIsDisplayTotalCosts = displayTotalCosts;
				UpdateCostLabels();

				IList<CostItemProgress> sortedCostItemProgresses = SortedCostItemProgresses;

				// Decrementing i after RemoveAt checks again the entry that moved into the slot.
				// Example: [empty, empty, full] removes both empties and keeps the full entry.
				for (int i = 0; i < sortedCostItemProgresses.Count; i++)
				{
					if (sortedCostItemProgresses[i].IsEmpty)
					{
						sortedCostItemProgresses.RemoveAt(i--);
					}
				}

				UpdateCostItemColumns(sortedCostItemProgresses);
				RefreshCostItemTotalsTable();
				ActionManager.UpdateActionAvailability();
			}
		}

		private void mnuToggleExpensesView_Click(object sender, ActionEventArgs e)
		{
			BusinessObjectActionEventArgs bEvent = (BusinessObjectActionEventArgs)e;
			bool checkStatus = !mShowExpenses;

			ActionManager.SetCheckStatus(e.Action.Identifier, checkStatus);

			mShowExpenses = checkStatus;
			ShowHideExpensesView();
			ActionManager.UpdateActionAvailability();

			// The refresh is queued through BeginInvoke, so it runs after this handler returns
			// rather than inside it.
			GuiThreadInvoker.BeginInvoke(new MethodInvoker(Refresh));
		}

		private void mnuToggleTotalsView_Click(object sender, ActionEventArgs e)
		{
			BusinessObjectActionEventArgs bEvent = (BusinessObjectActionEventArgs)e;
			bool checkStatus = !mShowTotals;

			ActionManager.SetCheckStatus(e.Action.Identifier, checkStatus);

			mShowTotals = checkStatus;
			ShowHideTotalsView();
			ActionManager.UpdateActionAvailability();

			GuiThreadInvoker.BeginInvoke(new MethodInvoker(Refresh));
		}

		/// <summary>
		/// Like the cost toggle, this only acts when the chosen view differs from the current one.
		/// The current widths are saved before the mode changes, so each mode keeps its own widths.
		/// </summary>
		private void mnuToggleTrackingCodeView_Click(object sender, ActionEventArgs e)
		{
			BusinessObjectActionEventArgs bEvent = (BusinessObjectActionEventArgs)e;

			if (
				(e.Action.Identifier == "UseColumnView" && !mUseTrackingCodeColumnView) ||
				(e.Action.Identifier == "UseTabView" && mUseTrackingCodeColumnView)
				)
			{
				SaveCurrentColumnWidths();
				bool checkStatus = !mUseTrackingCodeColumnView;

				ActionManager.SetCheckStatus(e.Action.Identifier, checkStatus);

				mUseTrackingCodeColumnView = checkStatus;
				BuildTrackingItemTabs();

				// Entering column view clears the selected item and resets every column's
				// VisibleIndex in collection order. BeginUpdate and EndUpdate bracket the changes
				// for each grid. Leaving column view reselects the current tracking item tab
				// instead.
				if (mUseTrackingCodeColumnView)
				{
					mCurrentItemUid = Guid.Empty;

					GridControlEx[] grids = new GridControlEx[] { gridCostItems, gridEmployeeTimes, gridExpenseDetails };
					foreach (GridControlEx g in grids)
					{
						g.BeginUpdate();

						foreach (object col in g.PrimaryView.Columns)
						{
							((GridColumn)col).Visible = false;
						}

						int idx = 0;
						foreach (GridColumn col in g.PrimaryView.Columns)
						{
							col.VisibleIndex = idx++;
						}

						g.EndUpdate();
					}
				}
				else
				{
					HandleTrackingItemTabSelected(null, null);
				}

				RestoreColumnWidths();
				ActionManager.UpdateActionAvailability();
			}
		}

		/// <summary>
		/// One handler serves three actions, and each identifier is tested on its own. Any
		/// identifier, matched or not, still leads to a queued full rebuild.
		/// </summary>
		private void HandleToggleColumnView(object sender, ActionEventArgs e)
		{
			BusinessObjectActionEventArgs bEvent = (BusinessObjectActionEventArgs)e;
			bool checkStatus;

			if (e.Action.Identifier == "ToggleOvertimeColumn")
			{
				checkStatus = !mShowOvertimeColumn;
				ActionManager.SetCheckStatus(e.Action.Identifier, checkStatus);
				mShowOvertimeColumn = checkStatus;
			}

			if (e.Action.Identifier == "ToggleDoubleTimeColumn")
			{
				checkStatus = !mShowDoubleTimeColumn;
				ActionManager.SetCheckStatus(e.Action.Identifier, checkStatus);
				mShowDoubleTimeColumn = checkStatus;
			}

			if (e.Action.Identifier == "ToggleBillableColumn")
			{
				checkStatus = !mShowBillableColumn;
				ActionManager.SetCheckStatus(e.Action.Identifier, checkStatus);
				mShowBillableColumn = checkStatus;
			}

			ActionManager.UpdateActionAvailability();
			GuiThreadInvoker.BeginInvoke(new MethodInvoker(RebuildAll));
		}

		/// <summary>
		/// Overwrites the saved layout file with the default file and then loads it, so the default
		/// becomes the saved layout as well.
		/// </summary>
		private void HandleRestoreDefaultLayout(object sender, EventArgs e)
		{
			File.Copy(mDefaultLayoutFilePath, mLayoutFilePath, true);
			LoadLayout();
		}
		#endregion

		/// <summary>
		/// Both labels use the same word, Total or Unit, taken from mIsDisplayTotalCosts.
		/// </summary>
		private void UpdateCostLabels()
		{
			lblPlannedTotalCost.Text = string.Format(
				UIContent.TimesheetRecordLabelPlannedTotalCost,
				(mIsDisplayTotalCosts
					? UIContent.TimesheetRecordLabelTotal
					: UIContent.TimesheetRecordLabelUnit));
			lblPeriodTotalCost.Text = string.Format(
				UIContent.TimesheetRecordLabelPeriodTotalCost,
				(mIsDisplayTotalCosts
					? UIContent.TimesheetRecordLabelTotal
					: UIContent.TimesheetRecordLabelUnit));
		}

		#region Tab Updates

		/// <summary>
		/// The build count is raised around the three grid builds and lowered afterwards, marking a
		/// rebuild in progress for code that checks it.
		/// </summary>
		private void RebuildAll()
		{
			if (IsAlive)
			{
				IncrementGridBuildCount();
				BuildCostItemsGrid();
				BuildEmployeeTimeGrid();
				BuildExpenseDetailsGrid();
				DecrementGridBuildCount();
			}
		}

		private void RefreshTotals()
		{
			if (IsAlive)
			{
				// When called off the GUI thread, it re-posts itself to that thread and returns.
				// The try/finally makes sure the build count is lowered even if a totals refresh
				// throws.
				if (GuiThreadInvoker.InvokeRequired)
				{
					GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshTotals));
				}
				else
				{
					IncrementGridBuildCount();
					try
					{
						RefreshCostItemTotalsTable();
						RefreshEmployeeTotals();
						RefreshExpenseTotals();
					}
					finally
					{
						DecrementGridBuildCount();
					}
				}
			}
		}
		#endregion

		#region MasterList ListChanged Event Handling
		#region DetachMasterListChangedEventHandler
		/// <summary>
		/// Detaching is reference counted for each grid: every call removes the handler and adds
		/// one to the grid's pending count, with a negative count clamped to zero first. Grids that
		/// are not keys in the count dictionary are ignored.
		/// </summary>
		private void DetachMasterListChangedEventHandler(GridControlEx grid)
		{
			if (IsAlive && mDetachMasterListPendingCounts.ContainsKey(grid))
			{
				if (mMasterListChangedHandler == null)
				{
					mMasterListChangedHandler = new ListChangedEventHandler(HandleMasterListChanged);
				}
				IHDObjectView view = grid.DataSource as IHDObjectView;
				if (view != null && mMasterListChangedHandler != null)
				{
					view.ListChanged -= mMasterListChangedHandler;
				}

				int pendingCount = mDetachMasterListPendingCounts[grid];
				if (pendingCount < 0) pendingCount = 0;
				mDetachMasterListPendingCounts[grid] = ++pendingCount;
			}
		}
		#endregion
		#region AttachMasterListChangedEventHandler
		/// <summary>
		/// Reattaches only when the count drops to zero. Example: detach, detach, attach leaves a
		/// count of 1 and the handler still off; a second attach brings it to 0 and subscribes
		/// again. Extra attaches stay at zero.
		/// </summary>
		private void AttachMasterListChangedEventHandler(GridControlEx grid)
		{
			if (IsAlive && mDetachMasterListPendingCounts.ContainsKey(grid))
			{
				int pendingCount = mDetachMasterListPendingCounts[grid] - 1;
				if (pendingCount < 0) pendingCount = 0;
				if (pendingCount == 0)
				{
					if (mMasterListChangedHandler == null)
					{
						mMasterListChangedHandler = new ListChangedEventHandler(HandleMasterListChanged);
					}
					IHDObjectView view = grid.DataSource as IHDObjectView;
					if (view != null)
					{
						view.ListChanged += mMasterListChangedHandler;
					}
				}
				mDetachMasterListPendingCounts[grid] = pendingCount;
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Orders timesheet details by RowNumber. A null sorts before any instance, and the same
		/// reference, including two nulls, compares equal. A single shared instance is used through
		/// Instance.
		/// </summary>
		public class TimesheetDetailComparer : IComparer<TimesheetDetail>
		{
			public static readonly TimesheetDetailComparer Instance = new TimesheetDetailComparer();

			private TimesheetDetailComparer()
			{
			}

			#region IComparer Members

			int System.Collections.Generic.IComparer<TalvoNix.TimesheetServices.TimesheetDetail>.Compare(TimesheetDetail a, TimesheetDetail b)
			{
				int ret = 0;

				if (!ReferenceEquals(a, b))
				{
					if (a == null)
					{
						ret = -1;
					}
					else if (b == null)
					{
						ret = 1;
					}
					else
					{
						ret = a.RowNumber.CompareTo(b.RowNumber);
					}
				}

				return ret;
			}

			#endregion
		}
		/// <summary>
		/// Same rules as the detail comparer: nulls first, then RowNumber.
		/// </summary>
		public class TimesheetExpenseComparer : IComparer<TimesheetExpense>
		{
			public static readonly TimesheetExpenseComparer Instance = new TimesheetExpenseComparer();

			private TimesheetExpenseComparer()
			{
			}

			#region IComparer Members

			int System.Collections.Generic.IComparer<TalvoNix.TimesheetServices.TimesheetExpense>.Compare(TimesheetExpense a, TimesheetExpense b)
			{
				int ret = 0;

				if (!ReferenceEquals(a, b))
				{
					if (a == null)
					{
						ret = -1;
					}
					else if (b == null)
					{
						ret = 1;
					}
					else
					{
						ret = a.RowNumber.CompareTo(b.RowNumber);
					}
				}

				return ret;
			}

			#endregion
		}
		/// <summary>
		/// Orders by JobCode, then by PhaseCode. When both entries are cost items, their phase
		/// codes are compared through HiddenSortHelper.GetSortableCode rather than as raw text.
		/// string.Compare here uses the current culture.
		/// </summary>
		public class CostItemProgressComparer : IComparer<CostItemProgress>, IComparer
		{
			public static readonly CostItemProgressComparer Instance = new CostItemProgressComparer();

			private CostItemProgressComparer()
			{
			}

			#region IComparer Members

			int System.Collections.Generic.IComparer<TalvoNix.TimesheetServices.CostItemProgress>.Compare(CostItemProgress a, CostItemProgress b)
			{
				int ret = 0;

				if (!ReferenceEquals(a, b))
				{
					if (a == null)
					{
						ret = -1;
					}
					else if (b == null)
					{
						ret = 1;
					}
					else
					{
						ret = string.Compare(a.JobCode, b.JobCode);
						if (ret == 0)
						{
							if (a.IsCostItem && b.IsCostItem)
							{
								string sortableA = HiddenSortHelper.GetSortableCode(a.PhaseCode);
								string sortableB = HiddenSortHelper.GetSortableCode(b.PhaseCode);
								ret = string.Compare(sortableA, sortableB);
							}
							else
							{
								ret = string.Compare(a.PhaseCode, b.PhaseCode);
							}
						}
					}
				}

				return ret;
			}

			/// <summary>
			/// The non-generic form casts with "as", so an argument that is not a CostItemProgress
			/// counts as null and sorts first.
			/// </summary>
			int System.Collections.IComparer.Compare(object x, object y)
			{
				return ((IComparer<CostItemProgress>)this).Compare(x as CostItemProgress, y as CostItemProgress);
			}

			#endregion
		}

		/// <summary>
		/// Links the undo request to the request's UID before running anything. The request is
		/// executed only when requestWork is true. The undo request is pushed onto the undo stack
		/// even if there is no request.
		/// </summary>
		private void RequestWork(IRequest request, IRequest undoRequest, bool requestWork)
		{
			if (request != null && undoRequest != null)
			{
				((IBusinessObjectRequestData)undoRequest.Data).UndoOfRequestUID = request.UID;
			}

			if (request != null && requestWork)
			{
				BusinessObjectFactory.RequestWorkCommon(request);
			}

			if (undoRequest != null)
			{
				mRecordDialogController.UndoController.Push(undoRequest);
			}
		}
		/// <summary>
		/// Uses the dialog's job array; the static overload sends fixed options to the factory.
		/// </summary>
		private IRequest GetWorkRequest(object instance, string memberName, string taskName, object[] args)
		{
			return GetWorkRequest(mJobArray, instance, memberName, taskName, args);
		}
		private static IRequest GetWorkRequest(Job[] jobs, object instance, string memberName, string taskName, object[] args)
		{
			return BusinessObjectFactory.GetWorkRequest(jobs, instance, memberName, false, true, true, false, taskName, null, args);
		}
		/// <summary>
		/// Runs the named method through the factory against the dialog's job array and returns the
		/// factory's result.
		/// </summary>
		private object RequestWork(object instanceOrType, string methodName, string taskName, params object[] args)
		{
			return BusinessObjectFactory.RequestWork(mJobArray, instanceOrType, methodName, true, true, taskName, BusinessObjectFactory.ImpossibleType.Instance, args);
		}
		private abstract partial class DetailGridBuilder : IDisposable
		{
			/// <summary>
			/// Back-reference to the owning dialog, used by subclasses when filling detail rows and
			/// refreshing totals.
			/// </summary>
			protected TimesheetRecordDialog mDialog;

			protected DetailGridBuilder(TimesheetRecordDialog dialog)
			{
				mDialog = dialog;
			}
			public abstract void RefreshTotalsCallback();

			protected abstract void FillDetailDataRow(DataRow row, CostItemProgress progress, BusinessObject parent);
			protected abstract void RefreshTotalsCore(DataTable detailTable, ICollection view);
		}

		#region Report handlers
		/// <summary>
		/// Prints the dialog's timesheets through the main dialog that the action event supplies.
		/// </summary>
		public void HandlePrint(object sender, BusinessObjectActionEventArgs e)
		{
			GenerateTimesheetRecordReport(Timesheets, ((IMainDialog)e.GetMainDialog()));
		}

		/// <summary>
		/// Does nothing for a null or empty list. Otherwise it first asks the timesheet factory to
		/// load the timesheets' children, then calls the main dialog's non-public
		/// HandlePrintTimesheetRecord by reflection, looked up on the dialog's run-time type.
		/// </summary>
		public static void GenerateTimesheetRecordReport(System.Collections.ArrayList timesheets, TalvoNix.JobServices.GUI.IMainDialog mainDialog)
		{
			if (timesheets != null && timesheets.Count > 0)
			{
				BusinessObjectFactory.RequestWork(null, TimesheetFactory.GetFactory(), "LoadTimesheetChildren", true, true, new object[] { timesheets });
				mainDialog.GetType().GetMethod("HandlePrintTimesheetRecord", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(mainDialog, new object[] { timesheets });
			}
		}
		#endregion
	}
	#endregion
}
