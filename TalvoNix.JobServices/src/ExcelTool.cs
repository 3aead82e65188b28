/*
 * Wraps one hidden Excel instance, started by the constructor with alerts off, so callers can
 * build or edit workbooks through row and column numbers or A1 references. Callers first check
 * Success, then call CreateNew or Open, which set the working workbook and point the working sheet
 * at sheet 1; SelectSheet can change that sheet. All cell, range, row and column methods act on
 * that one shared worksheet, turning numbers into A1 text through GetLetter and GetA1StyleRef.
 * Save or SaveAs, then Close, then Quit end a session, and Quit drops every reference and forces
 * garbage collection.
 */
using System;
using System.IO;
using System.Reflection;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using Excel = Microsoft.Office.Interop.Excel;
using EXCELUTILS_LOGLEVEL = TalvoNix.UtilityServices.Configuration.Level;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// ExcelTool is a class that assists in the loading/saving of Excel Workbooks and
	/// data.  The class is tied tightly with the Excel object model, but for simple
	/// uses the object model should not be needed.  For GUI usage the ExcelTool is
	/// a little clunky due to dependencies with Screen Updating, and Display Alerts
	/// being uncomfortable with these setting on by default.
	///				
	/// </summary>
	public class ExcelTool
	{

		/// <summary>
		/// The hidden Excel instance started by the constructor; it is null when startup failed or
		/// after Quit or ClearReferences, and Success reports exactly that.
		/// </summary>
		private Excel.Application mApp;
		/// <summary>
		/// Workbooks collection taken once in the constructor; CreateNew and Open add to it, so
		/// both need a constructor that succeeded.
		/// </summary>
		private Excel.Workbooks mWorkbooks;
		/// <summary>
		/// Workbook set by CreateNew or Open; Close leaves this reference in place and only
		/// ClearReferences drops it.
		/// </summary>
		private Excel.Workbook mWorkbook;
		/// <summary>
		/// Sheet that every cell, range, row and column method acts on. While it is null those
		/// setters and edit methods do nothing, GetValue returns null and GetDateValue returns
		/// DateTime.MinValue.
		/// </summary>
		private Excel.Worksheet mWorksheet;

		/// <summary>
		/// Returns the alpha representation of an integer column number
		/// </summary>
		/// <param name="col">An integer greater than zero</param>
		/// <returns></returns>
		public static string GetLetter(int col)
		{
			// Zero or negative input throws instead of producing a character that sorts before
			// 'A'.
			if (col <= 0) // Excel columns start at 1
			{
				throw new Exception("Excel column number < 1");
			}

			string retVal = "";

			if (col <= 26)
			{
				// Single letter: column 1 gives 'A' and column 26 gives 'Z'.
				retVal += ((char)('A' + col - 1)).ToString();
			}
			else
			{
				// Two letters from the base-26 digits of col - 1; for col 28, (27 % 26) + 1 = 2
				// gives 'B' and 27 / 26 = 1 gives 'A', so "AB". Column 52 gives "AZ" and 702 gives
				// "ZZ".
				int letter2 = (((col - 1) % 26) + 1);
				int letter1 = ((col - 1) / 26);

				retVal += ((char)('A' + letter1 - 1)).ToString();
				retVal += ((char)('A' + letter2 - 1)).ToString();
			}

			return retVal;
		}

		/// <summary>
		/// Given a row and column return the A1 Style reference
		/// </summary>
		/// <param name="row"></param>
		/// <param name="column"></param>
		/// <returns></returns>
		public static string GetA1StyleRef(int row, int column)
		{
			// Column letters followed by the row number, e.g. row 5, column 28 gives "AB5".
			return ExcelTool.GetLetter(column) + row.ToString();
		}


		public ExcelTool()
		{
			try
			{
				// Starts a new Excel process; alerts are switched off so later Open, SaveAs and
				// Close calls do not raise dialogs, and the window stays hidden.
				this.mApp = new Excel.ApplicationClass();
				this.mApp.DisplayAlerts = false;
				this.mWorkbooks = this.mApp.Workbooks;
				this.mApp.Visible = false;
				LogManager.Log(EXCELUTILS_LOGLEVEL.Information, "Excel version: " + this.mApp.Version);
			}
			catch (Exception excep)
			{
				// Failure is logged and shown to the user rather than thrown; callers must check
				// Success because mApp stays null and mWorkbooks is never set.
				LogManager.Log(excep);
				ErrorHandler.Instance.ShowError(UIContent.ExcelToolErrorCannotOpenExcel, excep.ToString());
				this.mApp = null;
			}
		}
		public void SetDisplayAlerts(bool displayAlerts)
		{
			if (this.mApp != null)
			{
				this.mApp.DisplayAlerts = displayAlerts;
			}
		}
		public void SetVisible(bool isVisible)
		{
			if (null != this.mApp)
			{
				this.mApp.Visible = isVisible;
			}
		}

		public bool Success
		{
			get { return (this.mApp != null); }
		}

		public bool GetVisible()
		{
			return this.mApp.Visible;
		}

		public bool CreateNew()
		{
			// Type.Missing lets Excel create a default blank workbook; the result is true only
			// when both the workbook and its first sheet were obtained.
			this.mWorkbook = this.mWorkbooks.Add(Type.Missing);
			if (this.mWorkbook != null)
				this.mWorksheet = (Excel.Worksheet)this.mWorkbook.Worksheets.get_Item(1);
			return (this.mWorkbook != null && this.mWorksheet != null);

		}

		public bool Open(string path)
		{
			return Open(path, false);
		}

		public bool Open(string path, bool editable)
		{
			/*
			 * Added for exception proofing.
			 * 
			 * In earlier versions of Excel we have gotten an exception thrown by 
			 * Excel when a file does not exist.  This should prevent said exception from
			 * being thrown
			 */
			if (!File.Exists(path))
			{
				LogManager.Log(EXCELUTILS_LOGLEVEL.Warning, "ExcelTool attempted to open a file that does not exist.");
				return false;
			}

			// Opens read-only exactly when editable is false, with links not updated, the
			// read-only recommendation ignored and the file not added to the recent list.
			this.mWorkbook = this.mWorkbooks.Open
				(
					path, 0, !editable, 5, "", "", true,
					Excel.XlPlatform.xlWindows, Type.Missing, false, false,
					Type.Missing, false, Type.Missing, Type.Missing
				);
			if (null == this.mWorkbook)
			{
				LogManager.Log(EXCELUTILS_LOGLEVEL.Warning,
					"ExcelTool mWorkbook = null");
			}
			if (null != this.mWorkbook)
			{
				// Excel can still open the file read-only; the whole Excel instance is then shut
				// down and the method returns false, so this ExcelTool cannot be used again.
				if (editable && this.mWorkbook.ReadOnly)
				{
					LogManager.Log(EXCELUTILS_LOGLEVEL.Warning,
						"ExcelTool opened file as read-only, needed editable.");
					Close();
					Quit();
				}
				else
				{
					// The first sheet becomes the working sheet, as in CreateNew.
					this.mWorksheet = (Excel.Worksheet)this.mWorkbook.Worksheets.get_Item(1);
					if (null == this.mWorksheet)
					{
						LogManager.Log(EXCELUTILS_LOGLEVEL.Warning,
							"ExcelTool mWorksheet = null");
					}
				}
			}
			// True only when the workbook opened and a working sheet was chosen.
			return (this.mWorkbook != null && this.mWorksheet != null);
		}

		public void Save()
		{
			// Saves to the workbook's current path; does nothing when no workbook is held.
			if (this.mWorkbook != null)
				this.mWorkbook.Save();
		}
		public void SaveAs(string path)
		{
			// Writes the workbook to path; with alerts off Excel shows no prompts, and local
			// changes win any save conflict.
			if (this.mWorkbook != null)
				this.mWorkbook.SaveAs(
								path, Type.Missing, "", "",
								false, false, Excel.XlSaveAsAccessMode.xlNoChange,
								Excel.XlSaveConflictResolution.xlLocalSessionChanges,
								false, Type.Missing, Type.Missing, Type.Missing
				);
		}

		public void Close()
		{
			// Closes without saving, so unsaved edits are lost; the fields still point at the
			// closed workbook and sheet until Quit.
			if (this.mWorkbook != null)
				this.mWorkbook.Close(false, Type.Missing, false);
		}

		public void Quit()
		{
			// Quit ends the Excel instance, and the references are then dropped so the COM
			// wrappers can be released.
			if (this.mApp != null)
				this.mApp.Quit();
			this.ClearReferences();
		}

		public void ClearReferences()
		{
			this.mWorksheet = null;
			this.mWorkbook = null;
			this.mWorkbooks = null;
			this.mApp = null;

			// garbage collect to make sure any
			// com objects are destroyed.  this is not what
			// the MS examples say w/ vsto coding but empirical
			// evidence suggests this is appropriate for this case

			System.GC.Collect();
			// The wait lets the finalizers of the dropped COM wrappers run, and the second Collect
			// reclaims what those finalizers freed.
			System.GC.WaitForPendingFinalizers();
			System.GC.Collect();
		}

		/// <summary>
		/// Chooses the default sheet to be used for any editing, viewing operations.
		/// </summary>
		/// <param name="sheet"></param>
		/// <returns></returns>
		public bool SelectSheet(int sheet)
		{
			// Sheet indexes start at 1 as in Excel; with no workbook the previous working sheet is
			// kept and still reported as selected.
			if (this.mWorkbook != null)
				this.mWorksheet = (Excel.Worksheet)this.mWorkbook.Worksheets.get_Item(sheet);
			return (mWorksheet != null);
		}

		public Excel.Workbook CurrentWorkbook
		{
			get { return this.mWorkbook; }
		}

		public Excel.Worksheet CurrentWorksheet
		{
			get { return this.mWorksheet; }
		}

		public Excel.Application Application
		{
			get { return this.mApp; }
		}

		public string GetValue(string a1StyleRef)
		{
			if (this.mWorksheet != null)
				return Convert.ToString(this.mWorksheet.get_Range(a1StyleRef, Type.Missing).Value2);
			return null;
		}
		public DateTime GetDateValue(string a1StyleRef)
		{
			try
			{
				// Parses the cell's displayed text rather than its value, so the result depends on
				// the cell's number format and the current culture. Any failure, including having
				// no working sheet, yields DateTime.MinValue.
				return DateTime.Parse((string)this.mWorksheet.get_Range(a1StyleRef, Type.Missing).Text);
			}
			catch // nasty but i don't know all the cases that can cause this to fail
			{
				return DateTime.MinValue;
			}
		}
		public string GetValue(int row, int column)
		{
			return GetValue(GetA1StyleRef(row, column));
		}
		public DateTime GetDateValue(int row, int column)
		{
			return GetDateValue(GetA1StyleRef(row, column));
		}

		public void SetValue(string a1StyleRef1, string a1StyleRef2,
			object cellValue)
		{
			SetValue(a1StyleRef1, a1StyleRef2, cellValue, null);
		}
		public void SetValue(string a1StyleRef1, string a1StyleRef2,
			object cellValue, string format)
		{
			if (this.mWorksheet != null)
			{
				// The two references are opposite corners, and the single cellValue is written to
				// every cell between them.
				Excel.Range range = this.mWorksheet.get_Range(a1StyleRef1, a1StyleRef2);
				range.Value2 = cellValue;
				// A null format leaves the existing number format untouched.
				if (format != null)
				{
					range.NumberFormat = format;
				}
			}
		}
		public void SetValue(string a1StyleRef, object cellValue)
		{
			SetValue(a1StyleRef, a1StyleRef, cellValue);
		}
		public void SetValue(int row1, int column1, int row2, int column2,
			object cellValue)
		{
			SetValue(ExcelTool.GetA1StyleRef(row1, column1), ExcelTool.GetA1StyleRef(row2, column2), cellValue);
		}
		public void SetValue(int row, int column,
			object cellValue)
		{
			SetValue(row, column, cellValue, null);
		}
		public void SetValue(int row, int column,
			object cellValue, string format)
		{
			string a1StyleRef = ExcelTool.GetA1StyleRef(row, column);
			SetValue(a1StyleRef, a1StyleRef, cellValue, format);
		}
		public void SetRow(int row, int firstColumn, object[] cellValues)
		{
			if (this.mWorksheet != null)
			{
				// The range runs from firstColumn across cellValues.Length cells and the array
				// fills it left to right; row 3, firstColumn 2 and three values give B3:D3.
				this.mWorksheet.get_Range(
					ExcelTool.GetA1StyleRef(row, firstColumn),
					ExcelTool.GetA1StyleRef(row, firstColumn + cellValues.Length - 1))
					.Value2 = cellValues;
			}
		}
		public static string GetCurrencyFormat(ICurrency currency, int precision)
		{
			// Thousand separators and no decimals by default; precision 2 pads "." to ".00",
			// giving "#,##0.00" before the currency is applied.
			string format = "#,##0";

			if (precision > 0)
				format += ".".PadRight(precision + 1, '0');

			return ExcelRegisterExport.GetCustomNumberFormat(currency, format);
		}

		public void SetColor(string a1StyleRef1, string a1StyleRef2, int colorIndex)
		{
			if (this.mWorksheet != null)
				this.mWorksheet.get_Range(a1StyleRef1, a1StyleRef2).Interior.ColorIndex = colorIndex;
		}
		public void SetColor(string a1StyleRef, int colorIndex)
		{
			SetColor(a1StyleRef, a1StyleRef, colorIndex);
		}
		public void SetColor(
			int row1, int column1, int row2, int column2, int colorIndex)
		{
			SetColor(ExcelTool.GetA1StyleRef(row1, column1), ExcelTool.GetA1StyleRef(row2, column2), colorIndex);
		}
		public void SetColor(int row, int column, int colorIndex)
		{
			SetColor(row, column, row, column, colorIndex);
		}

		public void SetFont(string a1StyleRef1, string a1StyleRef2,
			string name, string style, double size)
		{
			if (this.mWorksheet != null)
			{
				// Name, style and size are all written on every call, so each overload replaces
				// all three.
				Excel.Font font = this.mWorksheet.get_Range(a1StyleRef1, a1StyleRef2).Font;
				font.Name = name;
				font.FontStyle = style;
				font.Size = size;
			}
		}
		public void SetFont(string a1StyleRef, string name, string style, double size)
		{
			SetFont(a1StyleRef, a1StyleRef, name, style, size);
		}
		public void SetFont(int row1, int column1, int row2, int column2,
			string name, string style, double size)
		{
			SetFont(ExcelTool.GetA1StyleRef(row1, column1), ExcelTool.GetA1StyleRef(row2, column2),
				name, style, size);
		}
		public void SetFont(int row, int column,
			string name, string style, double size)
		{
			SetFont(row, column, row, column, name, style, size);
		}

		public void SetColumnWidth(string a1StyleColumn1, string a1StyleColumn2,
			double width)
		{
			if (this.mWorksheet != null)
				this.mWorksheet.get_Range(a1StyleColumn1, a1StyleColumn2).ColumnWidth = width;
		}
		public void SetColumnWidth(string a1StyleColumn, double width)
		{
			if (this.mWorksheet != null)
				this.mWorksheet.get_Range(a1StyleColumn, Type.Missing).Columns.ColumnWidth = width;
		}
		public void SetColumnWidth(int column1, int column2, double width)
		{
			this.SetColumnWidth(
				ExcelTool.GetLetter(column1) + ":" + ExcelTool.GetLetter(column2), width);
		}
		public void SetColumnWidth(int column, double width)
		{
			SetColumnWidth(column, column, width);
		}
		public void InsertRow(string a1StyleRow, int count)
		{
			if (this.mWorksheet != null)
			{
				for (int i = 0; i < count; i++)
				{
					// The range is looked up again on each pass, and inserting on a whole-row
					// reference such as "5:5" pushes that row down, so count new rows end up above
					// the original row.
					this.mWorksheet.get_Range(a1StyleRow, Type.Missing).Insert(Type.Missing, Type.Missing);
				}
			}
		}
		public void InsertRow(int row, int count)
		{
			// Builds a whole-row reference, e.g. row 5 gives "5:5".
			InsertRow(row.ToString() + ":" + row.ToString(), count);
		}

		public void Delete(string a1StyleRef1, string a1StyleRef2, int direction)
		{
			if (this.mWorksheet != null)
			{
				Excel.Range range = this.mWorksheet.get_Range(a1StyleRef1, a1StyleRef2);
				// Direction 0 shifts cells up and 1 shifts them left; any other value deletes
				// nothing.
				switch (direction)
				{
					case 0:
						range.Delete(Excel.XlDeleteShiftDirection.xlShiftUp);
						break;
					case 1:
						range.Delete(Excel.XlDeleteShiftDirection.xlShiftToLeft);
						break;
				}
			}
		}
		public void Delete(int row1, int column1, int row2, int column2, int direction)
		{
			Delete(ExcelTool.GetA1StyleRef(row1, column1), ExcelTool.GetA1StyleRef(row2, column2), direction);
		}

		public void Insert(string a1StyleRef1, string a1StyleRef2, int direction)
		{
			if (this.mWorksheet != null)
			{
				Excel.Range range = this.mWorksheet.get_Range(a1StyleRef1, a1StyleRef2);
				// Direction 0 shifts existing cells down and 1 shifts them to the right; any other
				// value inserts nothing.
				switch (direction)
				{
					case 0:
						range.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Type.Missing);
						break;
					case 1:
						range.Insert(Excel.XlInsertShiftDirection.xlShiftToRight, Type.Missing);
						break;
				}
			}
		}
		public void Insert(int row1, int column1, int row2, int column2, int direction)
		{
			Insert(ExcelTool.GetA1StyleRef(row1, column1), ExcelTool.GetA1StyleRef(row2, column2), direction);
		}

		public void Copy(string a1StyleRef1, string a1StyleRef2)
		{
			// With no destination the range goes to the clipboard, and Paste then places it.
			// Nothing happens without a working sheet.
			this.mWorksheet?.get_Range(a1StyleRef1, a1StyleRef2).Copy(Type.Missing);
		}
		public void Copy(int row1, int column1, int row2, int column2)
		{
			Copy(ExcelTool.GetA1StyleRef(row1, column1),
				ExcelTool.GetA1StyleRef(row2, column2));
		}

		public void Paste(string a1StyleRef)
		{
			if (this.mWorksheet != null)
			{
				Excel.Range range = this.mWorksheet.get_Range(a1StyleRef, a1StyleRef);
				// Pastes the clipboard with its top-left corner at the given cell, without
				// linking, so it depends on an earlier Copy or Cut.
				this.mWorksheet.Paste(range, false);
			}
		}
		public void Paste(int row, int column)
		{
			Paste(ExcelTool.GetA1StyleRef(row, column));
		}

		public void Cut(string a1StyleRef1, string a1StyleRef2)
		{
			// Cut marks the range for moving, so the following Paste moves the cells rather than
			// duplicating them.
			this.mWorksheet?.get_Range(a1StyleRef1, a1StyleRef2).Cut(Type.Missing);
		}
		public void Cut(int row1, int column1, int row2, int column2)
		{
			Cut(ExcelTool.GetA1StyleRef(row1, column1), ExcelTool.GetA1StyleRef(row2, column2));
		}

		public void InsertRow(int row)
		{
			InsertRows(row, 1);
		}
		public void InsertRows(int row, int count)
		{
			if (this.mWorksheet != null)
			{
				string a1RowRef = row.ToString() + ":" + row.ToString();
				Excel.Range range = this.mWorksheet.get_Range(a1RowRef, Type.Missing);

				for (int i = 0; i < count; ++i)
				{
					// Each pass inserts one whole row at this position, so count new rows come
					// before the original row's contents.
					range.Insert(Excel.XlInsertShiftDirection.xlShiftDown, Type.Missing);
				}
			}
		}
		public void DeleteRows(int row, int count)
		{
			if (this.mWorksheet != null)
			{
				// Covers count whole rows starting at row, e.g. row 4 and count 3 give "4:6"; the
				// rows below move up.
				string a1RowRef = (row).ToString() + ":" + (row + count - 1).ToString();
				this.mWorksheet.get_Range(a1RowRef, Type.Missing).Delete(Type.Missing);
			}
		}
		public void CopyRows(int row, int count)
		{
			if (this.mWorksheet != null)
			{
				string a1RowRef = (row).ToString() + ":" + (row + count - 1).ToString();
				// Same row span as DeleteRows, copied to the clipboard for PasteRows.
				this.mWorksheet.get_Range(a1RowRef, Type.Missing).Copy(Type.Missing);
			}
		}
		public void PasteRows(int row)
		{
			if (this.mWorksheet != null)
			{
				string a1RowRef = (row).ToString() + ":" + row.ToString();
				Excel.Range range = this.mWorksheet.get_Range(a1RowRef, Type.Missing);

				// The copied rows are pasted starting at this row and overwrite as many rows below
				// it as the copy holds.
				this.mWorksheet.Paste(range, false);
			}
		}

		public void InsertColumn(int column)
		{
			InsertColumns(column, 1);
		}
		public void InsertColumns(int column, int count)
		{
			if (this.mWorksheet != null)
			{
				string letter = ExcelTool.GetLetter(column);
				string a1ColRef = letter + ":" + letter;
				Excel.Range range = this.mWorksheet.get_Range(a1ColRef, Type.Missing);

				for (int i = 0; i < count; ++i)
				{
					// Each pass inserts a whole column at column and shifts the rest right, so
					// count new columns appear there.
					range.Insert(Excel.XlInsertShiftDirection.xlShiftToRight, Type.Missing);
				}
			}
		}
		public void DeleteColumns(int column, int count)
		{
			if (this.mWorksheet != null)
			{
				// Spans count columns starting at column, e.g. column 3 and count 2 give "C:D".
				string a1RowRef = ExcelTool.GetLetter(column) + ":" +
					ExcelTool.GetLetter(column + count - 1);
				this.mWorksheet.get_Range(a1RowRef, Type.Missing).Delete(Type.Missing);
			}
		}

		/// <summary>
		/// This is just a scratchpad type method used to test closing an 
		/// Excel.Application in .Net through Interop.
		/// </summary>
		public static void TestClose()
		{
			// Starts and quits a separate Excel instance that uses no ExcelTool state, then forces
			// one collection so its wrapper can be reclaimed.
			Excel.Application app = new Excel.ApplicationClass();
			app.Quit();




			System.GC.Collect();
		}
	}
}
