/*
 * Copies grid content to the clipboard for the copy action through one shared instance. When a
 * text editor other than a lookup editor is active, only that editor's own copy runs. Otherwise
 * the handler gathers columns and rows, from the block selection or from the visible columns and
 * selected rows, and builds a table of string arrays. It places that table on the clipboard both
 * as CSV and as tab-separated Unicode text. The consumer members keep the action available and
 * enabled, but hide it in selection mode or when the right click hit a column.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;

using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices
{
	/// <summary> A controller to add copy ability to a GridView. </summary>
	public class GridClipboardHelper : IActionConsumer
	{
		/// <summary>
		/// The constructor is private, so this field holds the only instance.
		/// </summary>
		public static readonly GridClipboardHelper Instance = new GridClipboardHelper();

		private GridClipboardHelper()
		{
		}

		/// <summary> Clipboard copy. </summary>
		private void HandleActionCopy(object sender, BusinessObjectActionEventArgs e)
		{
			if (e.View == null)
			{
				return;
			}

			TextEdit te = e.View.ActiveEditor as TextEdit;
			if (te != null && !(te is LookUpEdit))
			{
				// Should not be a LookUpEdit because need to copy 
				// all selected cells from the grid.
				te.Copy();
				return;
			}

			// Aggregate visible columns and selected rows.
			ArrayList columns = new ArrayList();
			ArrayList rows = new ArrayList();
			TalvoNix.UserInterface.GridViewEx view = e.ActualView;
			// In block mode each entry's first string is looked up as a column field name, and
			// columns that are not found or are hidden (VisibleIndex below zero) are skipped.
			if (e.Grid.IsBlockSelectEnabled)
			{
				// Columns.
				List<string[]> tailedKeys = view.BlockSelector.GetColumns();
				if (tailedKeys != null)
				{
					foreach (string[] cols in tailedKeys)
					{
						GridColumn col = view.Columns[cols[0]];
						if (col != null && col.VisibleIndex >= 0)
						{
							columns.Add(col);
						}
					}
				}

				//Rows.
				int y1 = view.BlockSelector.Block.Y1;
				int y2 = view.BlockSelector.Block.Y2;
				// The block's corners may come in either order. For example, Y1 = 7 and Y2 = 3
				// walk handles 3 through 7, and only rows that IsValidRow accepts are kept.
				int lesser = y1 <= y2 ? y1 : y2;
				int greater = y1 <= y2 ? y2 : y1;
				for (int rowHandle = lesser; rowHandle <= greater; rowHandle++)
				{
					if (GridControlEx.IsValidRow(view, rowHandle))
					{
						rows.Add(rowHandle);
					}
				}
			}
			else
			{
				// Columns.
				columns.AddRange(view.VisibleColumns);

				// Rows.
				int[] rowHandles = view.GetSelectedRows();
				if (rowHandles != null)
				{
					rows.AddRange(rowHandles);
				}
			}

			ArrayList table = new ArrayList();
			foreach (int rowHandle in rows)
			{
				string[] rowValues = new string[columns.Count];
				for (int i = 0; i < columns.Count; i++)
				{
					GridColumn col = (GridColumn)columns[i];
					// Numeric columns copy the raw cell value rather than the formatted text, and
					// a null cell gives a null entry. Other columns copy the display text as
					// shown.
					if (col.DisplayFormat.FormatType == FormatType.Numeric)
					{
						rowValues[i] = view.GetRowCellValue(rowHandle, col)?.ToString();
					}
					else
					{
						rowValues[i] = view.GetRowCellDisplayText(rowHandle, col);
					}
				}

				table.Add(rowValues);
			}

			DataObject dataObject = new DataObject();
			dataObject.SetData(DataFormats.CommaSeparatedValue, BusinessObjectManager.Instance.GetCsvStreamFromBusinessObjects(table));
			dataObject.SetData(DataFormats.UnicodeText, BusinessObjectManager.Instance.GetTabularStringFromBusinessObjects(table));

			Clipboard.SetDataObject(dataObject);
		}

		public bool IsFocusRequired
		{
			get { return true; }
		}

		public bool IsActionAvailable(Action action)
		{
			return true;
		}

		public bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			return true;
		}

		public bool IsActionVisible(Action action, ActionEventArgs e)
		{
			bool actionVisibility = action.IsVisible;

			SelectionRegister sr = e.ParentForm as SelectionRegister;
			if (sr != null && sr.IsSelectionModeActive)
			{
				return false;
			}

			// The cast throws unless the caller passes BusinessObjectActionEventArgs. When the
			// grid or its hit info is null, the action stays as visible as the action itself says.
			GridHitInfo hitInfo = ((BusinessObjectActionEventArgs)e).Grid?.RightMouseHitInfo;
			if (hitInfo?.InColumn == true)
			{
				return false;
			}

			return actionVisibility;
		}

		public System.Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
		{
			return action.DestinationDialogType;
		}
	}
}
