// Stand-in for the Office Excel interop assembly (Microsoft.Office.Interop.Excel): the members the
// job services call, working on .xlsx files through ClosedXML instead of a running Excel. There is
// no Excel window: Visible, Hwnd and the workbook windows only keep state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
	public enum XlInsertShiftDirection { xlShiftToRight = -4161, xlShiftDown = -4121 }
	public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }
	public enum XlSaveConflictResolution { xlUserResolution = 1, xlLocalSessionChanges = 2, xlOtherSessionChanges = 3 }
	public enum XlSaveAsAccessMode { xlNoChange = 1, xlShared = 2, xlExclusive = 3 }
	public enum XlPlatform { xlMacintosh = 1, xlWindows = 2, xlMSDOS = 3 }
	public enum XlReferenceStyle { xlA1 = 1, xlR1C1 = -4150 }

	public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
	public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
	public delegate void AppEvents_WorkbookBeforeSaveEventHandler(Workbook Wb, bool SaveAsUI, ref bool Cancel);

	public interface _Workbook
	{
		void Activate();
	}

	public interface _Worksheet
	{
		int Index { get; }
		string Name { get; }
		void Activate();
	}

	/// <summary>The spreadsheet application: its open workbooks and the active workbook and cell.</summary>
	public class Application
	{
		public Application()
		{
			Workbooks = new Workbooks(this);
		}

		public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
		public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
		public event AppEvents_WorkbookBeforeSaveEventHandler WorkbookBeforeSave;

		public Workbooks Workbooks { get; }
		public bool Visible { get; set; }
		public bool DisplayAlerts { get; set; } = true;
		public bool EnableSound { get; set; }
		/// <summary>
		/// This is always 0 in this stub, whereas Excel gives the handle of its main window.
		/// </summary>
		public int Hwnd { get { return 0; } }
		public Workbook ActiveWorkbook { get; internal set; }
		public Range ActiveCell { get; internal set; }
		public AddIns AddIns { get; } = new AddIns();
		public Microsoft.Office.Core.CommandBars CommandBars { get; } = new Microsoft.Office.Core.CommandBars();

		/// <summary>The version of the spreadsheet library that does the work.</summary>
		public string Version
		{
			// This gives the ClosedXML assembly version rather than the Excel version number that
			// Excel reports.
			get { return typeof(XLWorkbook).Assembly.GetName().Version.ToString(); }
		}

		public void Quit()
		{
			// This closes every workbook without saving and leaves the object usable, whereas
			// Excel's Quit ends the Excel process.
			Workbooks.Close();
		}

		internal void OnActivate(Workbook workbook)
		{
			ActiveWorkbook = workbook;
			WorkbookActivate?.Invoke(workbook);
		}

		internal bool OnBeforeClose(Workbook workbook)
		{
			bool cancel = false;
			WorkbookBeforeClose?.Invoke(workbook, ref cancel);
			return cancel;
		}

		internal bool OnBeforeSave(Workbook workbook, bool saveAsUi)
		{
			bool cancel = false;
			WorkbookBeforeSave?.Invoke(workbook, saveAsUi, ref cancel);
			return cancel;
		}
	}

	public class ApplicationClass : Application
	{
	}

	public class AddIn
	{
		public string Name { get; set; }
		public bool Installed { get; set; }
	}

	/// <summary>Add-ins of the application; the stand-in loads none.</summary>
	public class AddIns : IEnumerable
	{
		private readonly List<AddIn> mAddIns = new List<AddIn>();
		public int Count { get { return mAddIns.Count; } }
		public IEnumerator GetEnumerator() { return mAddIns.GetEnumerator(); }
	}

	public class Workbooks : IEnumerable
	{
		private readonly Application mApplication;
		private readonly List<Workbook> mWorkbooks = new List<Workbook>();

		internal Workbooks(Application application)
		{
			mApplication = application;
		}

		public int Count { get { return mWorkbooks.Count; } }

		public IEnumerator GetEnumerator() { return mWorkbooks.ToList().GetEnumerator(); }

		/// <summary>A new workbook with one sheet, not yet saved to a file.</summary>
		public Workbook Add(object template)
		{
			// The template argument is ignored, and the new workbook always has exactly one sheet
			// and the name Book, unlike Excel, which numbers new workbooks Book1, Book2 and so on.
			XLWorkbook book = new XLWorkbook();
			book.Worksheets.Add("Sheet1");
			Workbook workbook = new Workbook(mApplication, book, null, false);
			mWorkbooks.Add(workbook);
			mApplication.OnActivate(workbook);
			return workbook;
		}

		/// <summary>Opens the workbook file (the other arguments of Excel's Open are not used).</summary>
		public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null, object Password = null,
			object WriteResPassword = null, object IgnoreReadOnlyRecommended = null, object Origin = null, object Delimiter = null,
			object Editable = null, object Notify = null, object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
		{
			string fullName = Path.GetFullPath(Filename);
			Workbook workbook = mWorkbooks.FirstOrDefault(w => string.Equals(w.FullName, fullName, StringComparison.OrdinalIgnoreCase));
			if (workbook == null)
			{
				bool readOnly = ReadOnly is bool && (bool)ReadOnly;
				workbook = new Workbook(mApplication, new XLWorkbook(fullName), fullName, readOnly);
				mWorkbooks.Add(workbook);
			}
			mApplication.OnActivate(workbook);
			return workbook;
		}

		/// <summary>Closes every workbook without saving.</summary>
		public void Close()
		{
			foreach (Workbook workbook in mWorkbooks.ToList())
				workbook.Close(false);
		}

		internal void Remove(Workbook workbook)
		{
			mWorkbooks.Remove(workbook);
			if (mApplication.ActiveWorkbook == workbook)
				mApplication.ActiveWorkbook = mWorkbooks.LastOrDefault();
		}
	}

	public class Workbook : _Workbook
	{
		private readonly Application mApplication;
		private readonly Dictionary<IXLWorksheet, Worksheet> mSheets = new Dictionary<IXLWorksheet, Worksheet>();

		internal Workbook(Application application, XLWorkbook book, string fullName, bool readOnly)
		{
			mApplication = application;
			Book = book;
			FullName = fullName;
			ReadOnly = readOnly;
			Saved = true;
			Names = new Names(this);
			Sheets = new Sheets(this);
			Windows = new Windows();
		}

		internal XLWorkbook Book { get; }

		public Application Application { get { return mApplication; } }
		public string FullName { get; private set; }
		public string Name { get { return FullName == null ? "Book" : Path.GetFileName(FullName); } }
		public bool ReadOnly { get; }
		public bool Saved { get; set; }
		public Names Names { get; }
		public Sheets Sheets { get; }
		public Sheets Worksheets { get { return Sheets; } }
		public Windows Windows { get; }
		public Worksheet ActiveSheet { get; internal set; }

		internal Worksheet GetSheet(IXLWorksheet sheet)
		{
			Worksheet worksheet;
			if (!mSheets.TryGetValue(sheet, out worksheet))
			{
				worksheet = new Worksheet(this, sheet);
				mSheets[sheet] = worksheet;
			}
			return worksheet;
		}

		public void Activate()
		{
			mApplication.OnActivate(this);
		}

		public void Save()
		{
			if (mApplication.OnBeforeSave(this, false))
				return;
			if (FullName == null || ReadOnly)
				throw new InvalidOperationException("The workbook has no file it may be saved to; use SaveAs.");
			Book.SaveAs(FullName);
			Saved = true;
		}

		public void SaveAs(object Filename, object FileFormat = null, object Password = null, object WriteResPassword = null,
			object ReadOnlyRecommended = null, object CreateBackup = null, XlSaveAsAccessMode AccessMode = XlSaveAsAccessMode.xlNoChange,
			object ConflictResolution = null, object AddToMru = null, object TextCodepage = null, object TextVisualLayout = null, object Local = null)
		{
			if (mApplication.OnBeforeSave(this, true))
				return;
			string path = Path.GetFullPath((string)Filename);
			Book.SaveAs(path);
			FullName = path;
			Saved = true;
		}

		public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
		{
			if (mApplication.OnBeforeClose(this))
				return;
			if (SaveChanges is bool && (bool)SaveChanges && !ReadOnly)
			{
				if (Filename is string)
					SaveAs(Filename);
				else
					Save();
			}
			mApplication.Workbooks.Remove(this);
			Book.Dispose();
		}
	}

	/// <summary>The windows of a workbook; the stand-in shows none.</summary>
	public class Windows
	{
		public int Count { get { return 0; } }
		public Window this[object index] { get { throw new ArgumentOutOfRangeException(nameof(index)); } }
	}

	public class Window
	{
		public int Hwnd { get { return 0; } }
	}

	public class Sheets : IEnumerable
	{
		private readonly Workbook mWorkbook;

		internal Sheets(Workbook workbook)
		{
			mWorkbook = workbook;
		}

		public int Count { get { return mWorkbook.Book.Worksheets.Count; } }

		/// <summary>The sheet by 1-based position or by name; null when there is none.</summary>
		public object this[object index]
		{
			get { return GetItem(index); }
		}

		private object GetItem(object index)
		{
			IXLWorksheet sheet;
			// A missing name or an out-of-range position gives null here, while Excel throws a
			// COMException for a bad index.
			if (index is string)
			{
				if (!mWorkbook.Book.Worksheets.TryGetWorksheet((string)index, out sheet))
					return null;
			}
			else
			{
				int position = Convert.ToInt32(index);
				if (position < 1 || position > mWorkbook.Book.Worksheets.Count)
					return null;
				sheet = mWorkbook.Book.Worksheet(position);
			}
			return mWorkbook.GetSheet(sheet);
		}

		public IEnumerator GetEnumerator()
		{
			return mWorkbook.Book.Worksheets.Select(s => mWorkbook.GetSheet(s)).ToList().GetEnumerator();
		}
	}

	public class Worksheet : _Worksheet
	{
		internal Worksheet(Workbook workbook, IXLWorksheet sheet)
		{
			Parent = workbook;
			Sheet = sheet;
			Cells = new Cells(this);
		}

		internal IXLWorksheet Sheet { get; }
		public Workbook Parent { get; }
		public string Name { get { return Sheet.Name; } }
		public int Index { get { return Sheet.Position; } }
		public Cells Cells { get; }

		public void Activate()
		{
			Parent.ActiveSheet = this;
			Parent.Activate();
		}

		public Range get_Range(object cell1, object cell2)
		{
			string address = cell2 == null || cell2 is System.Reflection.Missing || cell2 == Type.Missing ? (string)cell1 : cell1 + ":" + cell2;
			return new Range(this, Sheet.Range(address));
		}
	}

	/// <summary>The cells of a sheet, by row and column (number or letters), 1-based.</summary>
	public class Cells
	{
		private readonly Worksheet mWorksheet;

		internal Cells(Worksheet worksheet)
		{
			mWorksheet = worksheet;
		}

		public object this[object row, object column]
		{
			get
			{
				int rowNumber = Convert.ToInt32(row);
				IXLCell cell = column is string ? mWorksheet.Sheet.Cell(rowNumber, (string)column) : mWorksheet.Sheet.Cell(rowNumber, Convert.ToInt32(column));
				return new Range(mWorksheet, cell.AsRange());
			}
		}
	}

	public class Range
	{
		internal Range(Worksheet worksheet, IXLRange range)
		{
			Worksheet = worksheet;
			XLRange = range;
		}

		internal IXLRange XLRange { get; }
		public Worksheet Worksheet { get; }
		public int Row { get { return XLRange.RangeAddress.FirstAddress.RowNumber; } }
		public int Column { get { return XLRange.RangeAddress.FirstAddress.ColumnNumber; } }

		/// <summary>The value of the first cell (a number, text, bool or date as a number); null when empty.</summary>
		public object Value2
		{
			get
			{
				// Only the first cell is read here, whereas Excel returns a two-dimensional array
				// for a range of several cells.
				IXLCell cell = XLRange.FirstCell();
				if (cell.IsEmpty())
					return null;
				switch (cell.DataType)
				{
					case XLDataType.Number: return cell.GetDouble();
					case XLDataType.Boolean: return cell.GetBoolean();
					case XLDataType.DateTime: return cell.GetDateTime().ToOADate();
					default: return cell.GetString();
				}
			}
			set
			{
				foreach (IXLCell cell in XLRange.Cells())
					cell.Value = value;
				Worksheet.Parent.Saved = false;
			}
		}

		/// <summary>The defined name that refers to this range; an error when there is none.</summary>
		public object Name
		{
			get
			{
				Name name = Worksheet.Parent.Names.Cast<Name>().FirstOrDefault(n => n.RefersToRange != null && n.RefersToRange.Address == Address);
				// Excel reports this case with a COMException, not an InvalidOperationException.
				if (name == null)
					throw new InvalidOperationException("The range has no name.");
				return name;
			}
		}

		internal string Address
		{
			get { return Worksheet.Name + "!" + XLRange.RangeAddress.ToStringFixed(); }
		}

		/// <summary>The absolute A1 address without the sheet name, such as "$B$3" (the other arguments are not used).</summary>
		public string get_Address(object RowAbsolute, object ColumnAbsolute, XlReferenceStyle ReferenceStyle, object External, object RelativeTo)
		{
			return XLRange.RangeAddress.ToStringFixed();
		}

		public void Activate()
		{
			Worksheet.Activate();
			Worksheet.Parent.Application.ActiveCell = this;
		}

		public override string ToString()
		{
			return Address;
		}
	}

	/// <summary>The defined names of a workbook.</summary>
	public class Names : IEnumerable
	{
		private readonly Workbook mWorkbook;

		internal Names(Workbook workbook)
		{
			mWorkbook = workbook;
		}

		private List<IXLNamedRange> All
		{
			get { return mWorkbook.Book.NamedRanges.ToList(); }
		}

		public int Count { get { return All.Count; } }

		/// <summary>The name by 1-based position or by name (Index or IndexLocal); null when there is none.</summary>
		public Name Item(object Index, object IndexLocal, object RefersTo)
		{
			object key = Index is string || Index is int ? Index : IndexLocal;
			IXLNamedRange named = null;
			// An unknown name or position gives null here, whereas Excel throws a COMException.
			if (key is string)
				named = All.FirstOrDefault(n => string.Equals(n.Name, (string)key, StringComparison.OrdinalIgnoreCase));
			else if (key is int && (int)key >= 1 && (int)key <= All.Count)
				named = All[(int)key - 1];
			return named == null ? null : new NameClass(mWorkbook, named);
		}

		public IEnumerator GetEnumerator()
		{
			return All.Select(n => (Name)new NameClass(mWorkbook, n)).ToList().GetEnumerator();
		}
	}

	/// <summary>A defined name of a workbook.</summary>
	public interface Name
	{
		string Name { get; }
		object RefersTo { get; }
		Range RefersToRange { get; }
	}

	internal class NameClass : Name
	{
		private readonly Workbook mWorkbook;
		private readonly IXLNamedRange mNamed;

		internal NameClass(Workbook workbook, IXLNamedRange named)
		{
			mWorkbook = workbook;
			mNamed = named;
		}

		public string Name { get { return mNamed.Name; } }

		/// <summary>The formula the name stands for, e.g. "=Sheet1!$A$1" ("#REF!" when broken).</summary>
		public object RefersTo
		{
			get { return "=" + mNamed.RefersTo; }
		}

		public Range RefersToRange
		{
			get
			{
				IXLRange range = mNamed.Ranges.FirstOrDefault();
				if (range == null)
					return null;
				return new Range(mWorkbook.GetSheet(range.Worksheet), range);
			}
		}
	}

	public class Font
	{
		public bool Bold { get; set; }
		public bool Italic { get; set; }
		public object Color { get; set; }
	}
}
