/*
 * Exports the rows of a register grid view to an .xlsx workbook with two sheets. The first sheet
 * is formatted: it has column widths, a styled header, outline groups that follow the grid's
 * grouping with a subtotal row after each group, a grand total row and an autofilter. The second
 * sheet holds the same rows flat and unstyled. HandleExport sets mView and mJob, calls Export, and
 * clears both fields afterwards. Export fills the remaining per-export fields, which the cell,
 * subtotal and total writers all read. Data cells must be written before summary cells, because
 * GetCellFormat caches per-column number formats that UpdateSummaryCell reuses.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Export.Xl;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using Action = TalvoNix.SecurityServices.Action;
using ICurrency = TalvoNix.UtilityServices.Configuration.ICurrency;

#endregion

namespace TalvoNix.JobServices
{
    /// <summary>
    /// All export state lives in instance fields that each export overwrites, and the class exposes
    /// one shared Instance, so one export has to finish before the next one starts on the same
    /// object.
    /// </summary>
    public class ExcelRegisterExport : IActionConsumer
    {
        /// <summary>
        /// Converts the RTF stored in rich-text memo columns to plain text; the same server is
        /// reused for every such cell.
        /// </summary>
        private DevExpress.XtraRichEdit.RichEditDocumentServer mRichServer =
            new DevExpress.XtraRichEdit.RichEditDocumentServer();

        /// <summary>
        /// Underlying column types that SetCellValueAndFormat treats as numbers; Nullable wrappers
        /// are stripped before this lookup.
        /// </summary>
        private readonly Type[] mNumericTypes =
        {
            typeof(byte),
            typeof(decimal),
            typeof(double),
            typeof(short),
            typeof(int),
            typeof(long),
            typeof(sbyte),
            typeof(float),
            typeof(ushort),
            typeof(uint),
            typeof(ulong)
        };

        /// <summary>
        /// Currency style lets double.Parse accept a currency symbol, thousands separators and
        /// parenthesised negatives, which can appear in summary display texts.
        /// </summary>
        private readonly NumberStyles mNumberStyles = NumberStyles.Currency;

        /// <summary>
        /// Maps a field name to the plain Excel number format built for its data cells, without any
        /// currency symbol; only the first format seen per field is kept. Cleared at the start of
        /// each export.
        /// </summary>
        private Dictionary<string, string> mFormatsByColumns = new Dictionary<string, string>();
        /// <summary>
        /// Grouped columns in grouping order, collected only for the formatted sheet; CreateColumns
        /// places them first, and subtotal rows skip them when writing summary cells.
        /// </summary>
        private List<GridColumn> mGroupedColumnsList = new List<GridColumn>();
        public static readonly ExcelRegisterExport Instance = new ExcelRegisterExport();
        /// <summary>
        /// Lower bound, in characters, for formatted-sheet column widths.
        /// </summary>
        private const int MinCellWidth = 12;
        /// <summary>
        /// Thousands-separated integer format; GetCellFormat also uses it as the base and appends
        /// decimals, e.g. precision 2 gives "#,##0.00".
        /// </summary>
        public const string IntegerCellFormat = "#,##0";
        /// <summary>
        /// This and the next two are .NET standard format strings, converted by
        /// XlCellFormatting.FromNetFormat.
        /// </summary>
        public const string DateCellFormat = "d";
        public const string TimeCellFormat = "t";
        public const string DateTimeCellFormat = "g";

        /// <summary>
        /// Rebuilt at the start of each Export and shared by every int-typed data cell.
        /// </summary>
        private static XlCellFormatting mIntegerCellFormatting;

        /// <summary>
        /// Primary view of the grid being exported; set by HandleExport and reset to null after the
        /// export.
        /// </summary>
        private GridViewEx mView;
        private BusinessObjectFactory mFactory;
        private IExcelExportFormatProvider mFormatProvider;
        /// <summary>
        /// Precision sources for numeric columns without factory column info; the form's controller
        /// is consulted before the register controller's.
        /// </summary>
        private DecimalPrecisionController mDpControllerFromForm;
        private DecimalPrecisionController mDpControllerFromRegController;
        /// <summary>
        /// Display currency of the job, used as the fallback when no row- or summary-level currency
        /// is found.
        /// </summary>
        private TalvoNix.UnitConversionServices.Currency mJobCurrency;

        /// <summary>
        /// Наряд сметных работ, из которого инициирован экспорт
        /// </summary>
        private Job mJob;

        /// <summary>
        /// установлен подитог Колличество
        /// </summary>
        private bool mIsCountSet;

        /// <summary>
        /// индекс колонки Count для подытогов
        /// </summary>
        private int mCountColumnIndex;

        /// <summary>
        /// массив подитогов для колонок
        /// </summary>
        private int[] mSubTotals;

        #region IActionConsumer properties

        /// <summary>
        /// Returns false, so the export action does not require this consumer to hold focus.
        /// </summary>
        public bool IsFocusRequired
        {
            get { return false; }
        }

        public bool IsActionAvailable(Action action)
        {
            return true;
        }

        public bool IsActionVisible(Action action, ActionEventArgs e)
        {
            return true;
        }

        /// <summary>
        /// Parent actions, which only group child actions, are always enabled; otherwise the cast
        /// assumes the event args carry a view, and the action is enabled only when that view is
        /// present.
        /// </summary>
        public bool IsActionEnabled(Action action, ActionEventArgs e)
        {
            return action.IsParent || ((BusinessObjectActionEventArgs) e).View != null;
        }

        /// <summary>
        /// Returns null, so no destination dialog is associated with the action.
        /// </summary>
        public Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Fallback when the event args carry no job: reads a private instance field named mJob
        /// from the form hosting the grid by reflection.
        /// </summary>
        private Job FindJob(BusinessObjectActionEventArgs e)
        {
            Form parentForm = e.Grid.FindForm();
            FieldInfo field = parentForm.GetType().GetField("mJob", BindingFlags.Instance | BindingFlags.NonPublic);
            // A form without that field yields null, and HandleExport then skips the export.
            return field == null ? null : (Job) field.GetValue(parentForm);
        }

        /// <summary>
        /// Обработчик команды, которая запускает стандартное диалоговое 
        /// окно "Сохранить как", а после этого вызывает метод экспорта 
        /// в Excel.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleExport(object sender, BusinessObjectActionEventArgs e)
        {
            // Nothing happens without a view or a resolvable job.
            if (e.View != null)
            {
                mJob = e.Job ?? FindJob(e);
                if (mJob != null)
                {
                    try
                    {
                        // The primary view of the grid control is exported, not necessarily the
                        // view that raised the action.
                        mView = e.View.GridControlEx.PrimaryView;
                        Export(e.Controller);
                    }
                    finally
                    {
                        // Cleared in finally, so the shared instance keeps no view or job even if
                        // the export throws.
                        mView = null;
                        mJob = null;
                    }
                }
            }
        }

        /// <summary>
        /// Выгрузка в Excel
        /// </summary>
        public void Export(RegisterController controller)
        {
            // Precondition: mView and mJob are already set. An empty view shows a message before
            // any dialog opens.
            if (mView.DataRowCount == 0)
            {
                ErrorHandler.Instance.ShowError(UIContent.ExcelRegisterExportErrorNoData);
                return;
            }

            SaveFileDialog dialog = new SaveFileDialog();

            // Offers .xlsx first and all files second; the exporter always writes Xlsx whatever
            // name is chosen.
            dialog.Filter = string.Format("{0} (*.xlsx)|*.xlsx|{1} (*.*)|*.*",
                UIContent.FileDescriptionExcelSpreadsheets, UIContent.FileDescriptionAllFiles);
            dialog.Title = UIContent.ExportSpreadsheet;
            if (dialog.ShowDialog(mView.GridControl) != DialogResult.OK)
            {
                return;
            }

            // Either controller may be null; GetCellFormat then falls back to the other one, or to
            // zero decimals.
            mDpControllerFromForm = (mView.GridControl.FindForm() as HDBaseForm)?.DecimalPrecisionController;
            mDpControllerFromRegController = controller?.DecimalPrecisionController;
            mJobCurrency = UnitConversionServices.CurrencyFactory.GetFactory().GetDisplayCurrency(mJob, true);

            // The factory supplies column info (precision, date-only or time-only flags) only when
            // the grid is bound to a BusinessObjectView.
            mFactory = (mView.GridControl.DataSource as BusinessObjectView)?.Factory;
            // The hosting form may override currencies and Excel formats per cell; if it does not
            // implement the interface, these lookups are skipped.
            mFormatProvider = mView.GridControl.FindForm() as IExcelExportFormatProvider;
            mIntegerCellFormatting = new XlCellFormatting();
            mIntegerCellFormatting.Font = XlFont.BodyFont();
            mIntegerCellFormatting.NumberFormat = IntegerCellFormat;

            // Cached data
            mIsCountSet = CheckRowsCount;

            // Set only after both sheets are fully written; the finally block opens the file only
            // in that case.
            var exportIsSuccessful = false;

            using (new WaitCursor())
            {
                // Clears the grouped-column list and format cache left from a previous export.
                mGroupedColumnsList.Clear();
                mFormatsByColumns.Clear();

                // Для того чтобы сумма в группе гарантированно была в строчке с заголовком группы.
                DefaultBoolean defaultAlign = mView.OptionsBehavior.AlignGroupSummaryInGroupRow;
                mView.OptionsBehavior.AlignGroupSummaryInGroupRow = DefaultBoolean.False;

                // Writes straight to the output stream; nothing is buffered apart from the column
                // caches above.
                IXlExporter exporter = XlExport.CreateExporter(XlDocumentFormat.Xlsx);

                FileStream stream = null;
                try
                {
                    // FileMode.Create truncates an existing file. A file locked by another program
                    // raises IOException, which shows a message and returns after restoring the
                    // grid option.
                    stream = new FileStream(dialog.FileName, FileMode.Create, FileAccess.ReadWrite);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    // Restored here as well, because this early return bypasses the finally block
                    // below.
                    mView.OptionsBehavior.AlignGroupSummaryInGroupRow = defaultAlign;

                    ErrorHandler.Instance.ShowError(UIContent.ExcelRegisterExportErrorFileIsOpen);
                    return;
                }

                // Any exception inside the document still disposes the stream and restores the
                // grid option; the exception then propagates and the file is not opened.
                try
                {
                    using (IXlDocument document = exporter.CreateDocument(stream))
                    {
                        // Number and date formats in the document are interpreted with the current
                        // culture.
                        document.Options.Culture = CultureInfo.CurrentCulture;

                        using (IXlSheet sheet = document.CreateSheet())
                        {
                            sheet.Name = UIContent.ExcelRegisterExportWorksheetFormattedData;
                        
                            // The grouped columns have to be collected before CreateColumns, which
                            // lays them out first.
                            if (mView.GroupCount > 0)
                            {
                                // Puts outline summary rows below their details, matching the
                                // subtotal rows written after each group's rows.
                                sheet.OutlineProperties.SummaryBelow = true;
                                
                                foreach (GridColumn item in mView.GroupedColumns)
                                {
                                    mGroupedColumnsList.Add(item);
                                }
                            }
                            // Formatted sheet: each column width comes from scanning every data
                            // row.
                            CreateColumns(sheet, true);
                            CreateHeaderRow(sheet, true);
                            // Without grouping, data rows are written flat; otherwise the group
                            // tree is walked.
                            if (mView.GroupCount == 0)
                            {
                                AddNormalDataRows(sheet);
                            }
                            else
                            {
                                // One running row-count slot per grouping level plus one, used by
                                // CreateSubTotalRow when no visible column has a Count summary.
                                mSubTotals = new int[mView.GroupCount + 1];
                                mCountColumnIndex = 0;
                                
                                //обходим записи верхнего уровня
                                for (var rowHandle = -1; mView.IsValidRowHandle(rowHandle); rowHandle--)
                                {
                                    // Group rows have negative handles, so the loop walks -1, -2,
                                    // … until a handle is invalid; only top-level groups are
                                    // handled here, and nested groups are reached through
                                    // recursion.
                                    if (mView.GetRowLevel(rowHandle) == 0) //если нашли группировку первого уровня
                                    {
                                        AddGroupedDataRows(sheet, rowHandle); //рекурсивно построчно добавляем записи
                                        CreateSubTotalRow(sheet, rowHandle, mView.GetChildRowCount(rowHandle)); //добавляем строку итогов для группировки
                                    }
                                }
                            }
                            // Written for both grouped and ungrouped exports; it relies on
                            // mCountColumnIndex, which only subtotal rows change.
                            CreateGrandTotalRow(sheet); //добавляем строку итогов
                            
                            // Установка автофильтра
                            sheet.AutoFilterRange = sheet.DataRange;
                        }

                        // Raw sheet: default widths, an unstyled header and flat rows that ignore
                        // grouping.
                        using (IXlSheet sheet = document.CreateSheet())
                        {
                            sheet.Name = UIContent.ExcelRegisterExportWorksheetRawData;
                            CreateColumns(sheet);
                            CreateHeaderRow(sheet);
                            AddNormalDataRows(sheet);
                        }
                    }

                    exportIsSuccessful = true;
                }
                finally
                {
                    // Runs after the document's using block has finished writing to the stream.
                    stream.Dispose();

                    mView.OptionsBehavior.AlignGroupSummaryInGroupRow = defaultAlign;

                    if (exportIsSuccessful)
                    {
                        // Opens the saved file with its associated application.
                        Process.Start(dialog.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Сгенерировать колонки
        /// </summary>
        /// <param name="sheet"></param>
        private void CreateColumns(IXlSheet sheet, bool formattedData = false)
        {
            // Grouped columns are created first and the remaining visible columns after them, so
            // the sheet's column order differs from the grid's when grouping is on.
            if (mView.GroupCount > 0)
            {
                foreach (var col in mGroupedColumnsList)
                {
                    using (var column = sheet.CreateColumn())
                    {
                        if (formattedData)
                        {
                            // The character width is rounded up, then truncated to int before
                            // being stored as float.
                            column.WidthInCharacters = (float) (int) Math.Ceiling(GetMaxColWidth(col));
                        }
                    }
                }
            }
            // Grouped columns already created above are skipped here so none appears twice.
            foreach (GridColumn col in mView.VisibleColumns)
            {
                if (!mGroupedColumnsList.Contains(col))
                {
                    using (var column = sheet.CreateColumn())
                    {
                        if (formattedData)
                        {
                            column.WidthInCharacters = (float) (int) Math.Ceiling(GetMaxColWidth(col));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the type not null underlying type.
        /// </summary>
        /// <param name="type">Nullable or not nullable type.</param>
        /// <returns>Not nullable type.</returns>
        private Type GetUnderlyingType(Type type)
        {
            return Nullable.GetUnderlyingType(type) ?? type;
        }

        /// <summary>
        /// Replaces every line break with a single space so captions stay on one line; null becomes
        /// empty. CRLF is replaced first so "a\r\nb" gives "a b", not "a  b".
        /// </summary>
        private string PrepareString(string val)
        {
            StringBuilder strBld = new StringBuilder(val ?? "");
            strBld.Replace("\r\n", " ");
            strBld.Replace("\r", " ");
            strBld.Replace("\n", " ");
            return strBld.ToString();
        }

        /// <summary>
        /// Width in characters is the longest of the caption and every data row's raw ToString
        /// value, with MinCellWidth as the minimum. Example: caption "Qty" (3) with longest value
        /// "1234.5" (6) gives 12; a 20-character caption gives 20.
        /// </summary>
        private double GetMaxColWidth(GridColumn column)
        {
            string cellValue;
            double lengthvalue = 0.0;
            Type cellType = GetUnderlyingType(column.ColumnType);
            double colwidth = PrepareString(column.Caption).Length;
            ColumnInfo colInfo = (mFactory != null) ? mFactory.GetColumnInfo(column.FieldName) : null;

            // Row indices 0..DataRowCount-1 are used as data row handles; group rows are not
            // visited.
            for (int i = 0; i <= mView.DataRowCount - 1; i++)
            {
                object value = mView.GetRowCellValue(i, column);
                cellValue = value == null ? string.Empty : value.ToString();

                if (cellValue != string.Empty)
                {
                    lengthvalue = (double) cellValue.Length;
                    if (colwidth < lengthvalue)
                    {
                        colwidth = lengthvalue;
                    }
                }
            }

            return (colwidth < MinCellWidth) ? (double) MinCellWidth : colwidth;
        }

        /// <summary>
        /// Сгенерировать заголовок
        /// </summary>
        /// <param name="sheet"></param>
        private void CreateHeaderRow(IXlSheet sheet, bool formattedData = false)
        {
            // Header cells are bold and wrapped on a theme fill, but only on the formatted sheet;
            // the raw sheet gets unstyled caption text.
            var stringValFormat = new XlCellFormatting();
            stringValFormat.Font = XlFont.BodyFont();
            stringValFormat.Font.Bold = true;
            stringValFormat.Alignment = new XlCellAlignment {WrapText = true};
            stringValFormat.Fill = XlFill.SolidFill(XlColor.FromTheme(XlThemeColor.Light2, 0.0));

            using (IXlRow headerRow = sheet.CreateRow())
            {
                if (formattedData)
                {
                    // A fixed height leaves room for wrapped captions.
                    headerRow.HeightInPixels = 40;
                }

                foreach (GridColumn column in mView.VisibleColumns)
                {
                    using (IXlCell cell = headerRow.CreateCell())
                    {
                        cell.Value = PrepareString(column.Caption);
                        if (formattedData)
                        {
                            cell.ApplyFormatting(stringValFormat);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one sheet row per data row in view order, with one cell for each visible column.
        /// </summary>
        private void AddNormalDataRows(IXlSheet sheet)
        {
            for (int rowIndex = 0; rowIndex <= mView.DataRowCount - 1; rowIndex++)
            {
                using (IXlRow dataRow = sheet.CreateRow())
                {
                    foreach (GridColumn column in mView.VisibleColumns)
                    {
                        using (IXlCell cell = dataRow.CreateCell())
                        {
                            SetCellValueAndFormat(column, rowIndex, cell);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Рекурсивный метод, создающий построчно сгруппированные записи 
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="groupRowHandle">Хэндл записи с группировкой</param>
        private void AddGroupedDataRows(IXlSheet sheet, int groupRowHandle)
        {
            // Children of a group can be nested group rows or data rows. Each nested group's
            // subtotal row comes after that group's EndGroup, so it lies inside the parent's
            // outline group; Export adds the top-level subtotal itself.
            int childRowsCount = mView.GetChildRowCount(groupRowHandle); //получаем количество строк в данной группировке
            // The outline group for this level opens here. A nested group row's recursive call
            // opens its own group, so each level sits one outline step deeper than its caller.
            sheet.BeginGroup(false); //начинаем группировку (билд-в функция)

            for (int i = 0; i < childRowsCount; i++)
            {
                // i is the child's position within this group; the returned handle is negative for
                // group rows.
                int childRowHandle = mView.GetChildRowHandle(groupRowHandle, i); //получаем хэндл для дочерней записи

                if (mView.IsGroupRow(childRowHandle)) //если запись - это семейство построчно сгруппированной записи
                {
                    AddGroupedDataRows(sheet, childRowHandle); //рекурсивно построчно добавляем записи для текущей
                    CreateSubTotalRow(sheet, childRowHandle,
                        mView.GetChildRowCount(childRowHandle)); //добавляем строку итогов для сгруппированной записи
                }
                else
                {
                    using (IXlRow dataRow = sheet.CreateRow())
                    {
                        foreach (GridColumn column in mView.VisibleColumns)
                        {
                            using (IXlCell cell = dataRow.CreateCell())
                            {
                                SetCellValueAndFormat(column, childRowHandle, cell);
                            }
                        }
                    }
                }
            }

            // Must balance the BeginGroup above, or later rows would sit at the wrong outline
            // level.
            sheet.EndGroup(); //заканчиваем группировку
        }

        /// <summary>
        /// Генерация строки промежуточных итогов
        /// </summary>
        /// <param name="sheet"></param>
        /// <param name="rowHandle">Хэндл строки, для которой помечено состояние</param>
        /// <param name="rowsCount">Количество записей в строке итогов</param>
        private void CreateSubTotalRow(IXlSheet sheet, int rowHandle, int rowsCount)
        {
            // Level 0 is the outermost grouping. Cells are laid out as blanks up to the grouped
            // column, then the caption "display text Total", then blanks up to GroupCount, then
            // one cell per non-grouped visible column.
            int rowLevel = mView.GetRowLevel(rowHandle); //получаем уровень записи
            int groupRowCells = 0; //счетчик ячеек

            // Grouping levels lead the sort info, so the row level indexes the grouped field's
            // sort entry.
            DataColumnSortInfo si = mView.DataController.SortInfo[rowLevel];
            string groupedFieldName = si.ColumnInfo.Name;
            int level = 0;
            // Multi-level group names split into a field name and a level number; this level only
            // indents the caption and can suppress the row.
            Tuple<string, int> parts = MultiLevelGroupUtil.GetParts(si.ColumnInfo.Name);
            if (parts != null)
            {
                groupedFieldName = parts.Item1;
                int gLevel = parts.Item2;
                // Below the first multi-level level, a group with an empty value gets no subtotal
                // row at all.
                if (gLevel > 1)
                {
                    object gValue = mView.DataController.GetGroupRowValue(rowHandle);
                    if (string.IsNullOrEmpty(gValue?.ToString()))
                    {
                        return;
                    }
                }

                // Indentation is 3 spaces per level past the first, e.g. level 3 gives 6 leading
                // spaces.
                level = gLevel - 1;
            }


            // If no grouped column matches, the index is -1, no leading blanks are written, and
            // the caption lands in the first cell.
            var groupedColumn = mView.GroupedColumns.Where(col => col.FieldName == groupedFieldName).FirstOrDefault();
            int groupedColumnIndex = mView.GroupedColumns.IndexOf(groupedColumn); //получаем индекс в коллекции группировки

            var boldTotalCellFormat = new XlCellFormatting();
            boldTotalCellFormat.Font = XlFont.BodyFont();
            boldTotalCellFormat.Font.Bold = true;
            ApplySubTotalCellBackColor(boldTotalCellFormat, rowLevel);

            using (IXlRow subTotalRow = sheet.CreateRow())
            {
                for (int i = 0; i < groupedColumnIndex; i++) //цикл по ячейкам вплоть до группируемой колонки
                {
                    using (IXlCell cell = subTotalRow.CreateCell())
                    {
                        cell.ApplyFormatting(boldTotalCellFormat);
                        groupRowCells++;
                    }
                }

                using (IXlCell groupValueCell = subTotalRow.CreateCell())
                {
                    // The caption sits in the grouped column's own position.
                    groupValueCell.Value = "".PadRight(3 * level) + mView.GetGroupRowDisplayText(rowHandle) + " " +
                                           UIContent.ExcelRegisterExportTotal; //отдельно обрабатывается колонка группировки
                    groupValueCell.ApplyFormatting(boldTotalCellFormat);
                    groupRowCells++;
                }

                // Row counts are tracked only when no visible column has a Count summary. After
                // the caption, groupRowCells is the grouped index plus 1, and each group reads
                // slot (its index + 1).
                if (!mIsCountSet)
                {
                    bool applyAdd = true;
                    // A shallower group than the last one recorded: its count is the running total
                    // held in its slot. Example: with two levels, subgroups of 3 and 2 rows each
                    // add to slots 0..2, so the parent at index 0 reads slot 1 = 5.
                    if (groupRowCells < mCountColumnIndex)
                    {
                        // The slot is reset so the next sibling group starts counting from zero.
                        rowsCount = mSubTotals[groupRowCells];
                        mSubTotals[groupRowCells] = 0;
                        applyAdd = false;
                        // Pads blank cells up to the recorded count position so the row's later
                        // cells line up with deeper subtotal rows.
                        for (int i = groupRowCells; i <= mCountColumnIndex - 1; i++) //цикл по ячейкам вплоть до группируемой колонки
                        {
                            using (IXlCell cell = subTotalRow.CreateCell())
                            {
                                cell.ApplyFormatting(boldTotalCellFormat);
                                groupRowCells++;
                            }
                        }
                    }

                    // The first subtotal written, always an innermost one, fixes this position;
                    // the grand total row uses it as the column index for its count.
                    mCountColumnIndex = groupRowCells;

                    // Only rows that did not read a slot add their direct child count to every
                    // slot up to their position, so outer groups accumulate the data rows beneath
                    // them.
                    if (applyAdd)
                    {
                        for (int i = 0; i <= groupRowCells; i++)
                        {
                            mSubTotals[i] += rowsCount;
                        }
                    }
                }

                // Pads to GroupCount cells so the summary cells start at the first non-grouped
                // column, matching CreateColumns.
                for (int i = groupRowCells; i <= mView.GroupCount - 1; i++) //цикл по ячейкам после группируемой колонки
                {
                    using (IXlCell cell = subTotalRow.CreateCell())
                    {
                        cell.ApplyFormatting(boldTotalCellFormat);
                    }
                }

                // The generated count goes into the first non-grouped column that has no group
                // summary.
                bool isNumberOfRowsAdded = false;
                foreach (GridColumn column in mView.VisibleColumns)
                {
                    if (!mGroupedColumnsList.Contains(column))
                    {
                        // A non-null key means a group summary item applies to this column for
                        // this group.
                        DictionaryEntry summaryItem = mView.GetRowSummaryItem(rowHandle, column);
                        //если есть итог, который заработал для данного поля 
                        if (summaryItem.Key != null)
                        {
                            GridGroupSummaryItem groupItem = (GridGroupSummaryItem) summaryItem.Key;

                            // If a summary text cannot be parsed as a number, the catch writes
                            // the display text into the same cell.
                            var summaryCellFormat = new XlCellFormatting();
                            summaryCellFormat.Font = XlFont.BodyFont();
                            summaryCellFormat.Font.Bold = true;
                            ApplySubTotalCellBackColor(summaryCellFormat, rowLevel);
                            using (IXlCell groupValueCell = subTotalRow.CreateCell())
                            {
                                try
                                {
                                    if (summaryItem.Value != null)
                                    {
                                        UpdateSummaryCell(groupValueCell, summaryCellFormat, rowHandle,
                                            groupItem.GetDisplayText(summaryItem.Value, true), column, true);
                                    }

                                    ApplySubTotalCellBackColor(summaryCellFormat, rowLevel);
                                    groupValueCell.ApplyFormatting(summaryCellFormat);
                                }
                                catch
                                {
                                    groupValueCell.Value = groupItem.GetDisplayText(summaryItem.Value, true);
                                    groupValueCell.ApplyFormatting(summaryCellFormat);
                                }
                            }
                        }
                        else
                        {
                            using (IXlCell groupValueCell = subTotalRow.CreateCell())
                            {
                                // Columns without a summary get an empty bold cell apart from the
                                // single count cell.
                                if (!mIsCountSet && !isNumberOfRowsAdded)
                                {
                                    groupValueCell.Value = rowsCount; //добавляем количество записей в строке
                                    isNumberOfRowsAdded = true;
                                }

                                groupValueCell.ApplyFormatting(boldTotalCellFormat);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Рзскарска строки промежуточных итогов
        /// </summary>
        /// <param name="cellFormat"></param>
        /// <param name="level"></param>
        private void ApplySubTotalCellBackColor(XlCellFormatting cellFormat, int level)
        {
            // Font is always black; levels 0 to 6 each get their own solid fill, and deeper levels
            // keep whatever fill the formatting already has.
            cellFormat.Font.Color = XlColor.FromArgb(0, 0, 0);
            
            switch (level)
            {
                case 0:
                    cellFormat.Fill = XlFill.SolidFill(XlColor.FromArgb((102), (178), (255)));
                    break;
                case 1:
                    cellFormat.Fill = XlFill.SolidFill(XlColor.FromArgb((153), (255), (255)));
                    break;
                case 2:
                    cellFormat.Fill = XlFill.SolidFill(XlColor.FromArgb((153), (255), (204)));
                    break;
                case 3:
                    cellFormat.Fill = XlFill.SolidFill(XlColor.FromArgb((153), (204), (255)));
                    break;
                case 4:
                    cellFormat.Fill = XlFill.SolidFill(XlColor.FromArgb((204), (153), (255)));
                    break;
                case 5:
                    cellFormat.Fill = XlFill.SolidFill(XlColor.FromArgb((255), (153), (255)));
                    break;
                case 6:
                    cellFormat.Fill = XlFill.SolidFill(XlColor.FromArgb((255), (153), (204)));
                    break;
            }
        }

        /// <summary>
        /// Выставление значения и форматирование ячейки
        /// </summary>
        /// <param name="gridColumn">Грид-колонка</param>
        /// <param name="rowIndex">Хэндл строки</param>
        /// <param name="cell">Ячейка</param>
        private void SetCellValueAndFormat(GridColumn gridColumn, int rowIndex, IXlCell cell)
        {
            // Row handles and data row indices are interchangeable here, so both sheets and the
            // grouped walk can call this.
            Type cellType = GetUnderlyingType(gridColumn.ColumnType);
            object cellValue = mView.GetRowCellValue(rowIndex, gridColumn);

            // Null or database-null values become empty cells.
            if (DataAccessManager.IsNullValue(cellValue))
            {
                cell.Value = (string) null;
                return;
            }

            // Rich-text columns are written as their plain text, never as RTF markup.
            if (gridColumn.ColumnEdit is RepositoryItemRichTextMemoEdit)
            {
                mRichServer.RtfText = cellValue.ToString();
                cellValue = mRichServer.Text;
            }

            // Numeric type alone is not enough: the value's string form must also parse as double
            // in the current culture, otherwise it falls through to the later branches.
            var isNumericType = mNumericTypes.Contains(cellType);
            // Guids are written as the grid's display text.
            if (cellValue is Guid)
            {
                cell.Value = mView.GetRowCellDisplayText(rowIndex, gridColumn);
            }
            else if (isNumericType && double.TryParse(cellValue.ToString(), out double val))
            {
                // int cells share the prebuilt "#,##0" format and never call GetCellFormat, so
                // they add no entry to mFormatsByColumns.
                if (cellType == typeof(int))
                {
                    cell.Formatting = mIntegerCellFormatting;
                }
                else
                {
                    cell.Formatting = GetCellFormat(mView.GetRow(rowIndex), gridColumn);
                }

                // Every numeric value is stored as double.
                cell.Value = Convert.ToDouble(val);
            }
            else if (cellType == typeof(DateTime))
            {
                cell.Formatting = GetCellFormat(mView.GetRow(rowIndex), gridColumn);
                cell.Value = (DateTime) cellValue;
            }
            else
            {
                // Other types, including numbers that failed to parse, are written as ToString
                // text.
                cell.Value = cellValue.ToString();
            }
        }

        /// <summary>
        /// Builds formatting for DateTime and for double or int columns; any other type returns
        /// body font with no number format.
        /// </summary>
        private XlCellFormatting GetCellFormat(object rowObj, GridColumn gridColumn)
        {
            string cellFormat = null;
            var format = new XlCellFormatting();
            format.Font = XlFont.BodyFont();
            
            var colInfo = mFactory != null ? mFactory.GetColumnInfo(gridColumn.FieldName) : null;
            var cellType = GetUnderlyingType(gridColumn.ColumnType);

            // Column info chooses date-only, time-only or date and time; without info, date and
            // time is used.
            if (cellType == typeof(DateTime))
            {
                if (colInfo != null)
                {
                    if (colInfo.IsDateOnly)
                    {
                        cellFormat = DateCellFormat;
                    }
                    else if (colInfo.IsTimeOnly)
                    {
                        cellFormat = TimeCellFormat;
                    }
                    else
                    {
                        cellFormat = DateTimeCellFormat;
                    }
                }
                else
                {
                    cellFormat = DateTimeCellFormat;
                }

                // Replaces the body-font formatting created above.
                format = XlCellFormatting.FromNetFormat(cellFormat, true);
            }
            else if (cellType == typeof(double) || cellType == typeof(int))
            {
                // Precision stays 0, giving "#,##0", when neither column info nor a precision
                // controller is available.
                FieldFormat gridFieldFormat = default(FieldFormat);
                int precision = 0;
                if (colInfo != null)
                {
                    precision = DecimalPrecisionController.FormatInfo.GetPrecision(colInfo.DecimalPrecision,
                        colInfo.FieldFormat, out gridFieldFormat);
                }
                else
                {
                    // The form's controller takes priority; the register controller is used only
                    // when the form provides no format info.
                    var formatInfo =
                        mDpControllerFromForm?.GetFormatInfo(mView.Columns[gridColumn.FieldName]) ??
                        mDpControllerFromRegController?.GetFormatInfo(mView.Columns[gridColumn.FieldName]);

                    if (formatInfo != null)
                    {
                        precision = DecimalPrecisionController.FormatInfo.GetPrecision(formatInfo.DecimalPrecision,
                            formatInfo.FieldFormat, out gridFieldFormat);
                    }
                }

                // The format is "#,##0" plus a decimal point and one zero per decimal place, e.g.
                // precision 3 gives "#,##0.000".
                var value = new StringBuilder(IntegerCellFormat);

                if (precision > 0)
                {
                    value.Append(".");
                }

                for (int i = 0; i < precision; i++)
                {
                    value.Append("0");
                }

                cellFormat = value.ToString();
                
                // Only the first row's plain format is cached for the field; later rows with other
                // precisions do not replace it.
                if (!mFormatsByColumns.ContainsKey(gridColumn.FieldName))
                {
                    mFormatsByColumns.Add(gridColumn.FieldName, value.ToString());
                }

                // Only this field format gets a currency symbol added.
                if (gridFieldFormat == FieldFormat.Number) //перекрывающие настройки надо обрабатывать иначе
                {
                    // If the form supplies an Excel format for this cell, the plain numeric format
                    // is kept.
                    if (mFormatProvider?.GetExcelFormat(mView, rowObj, gridColumn.FieldName) == null)
                    {
                        // Currency lookup order: the form provider, then the business object, then
                        // the row's CurrencyString column for DataRowView rows, then the job
                        // currency.
                        var cur = mFormatProvider?.GetDisplayCurrency(mView, rowObj, gridColumn.FieldName) ??
                                    (rowObj as BusinessObject)?.GetDisplayedCurrency(gridColumn.FieldName) ?? 
                                    (rowObj is DataRowView 
                                        ? UnitConversionServices.CurrencyFactory.GetFactory()
                                        .GetCurrency(mJob, Convert.ToString((rowObj as DataRowView)?["CurrencyString"])) 
                                        : null);
                        cellFormat = GetCustomNumberFormat(cur ?? mJobCurrency, value);
                    }
                }
                
                format.NumberFormat = cellFormat;
            }

            return format;
        }

        /// <summary>
        /// One cell per visible column, with no leading cells for grouped columns. Cells whose
        /// total summary has a value are parsed through UpdateSummaryCell.
        /// </summary>
        private void CreateGrandTotalRow(IXlSheet sheet)
        {
            string groupItemText = null;

            int i = 0;
            using (IXlRow footerRow = sheet.CreateRow())
            {
                // Uses the array snapshot so the index i follows visible-column order.
                foreach (GridColumn column in ViewVisibleColumns)
                {
                    using (IXlCell groupValueCell = footerRow.CreateCell())
                    {
                        var cf = new XlCellFormatting();
                        // A summary value that cannot be parsed as a number is written as plain
                        // text by the catch below.
                        if (column.SummaryItem != null && column.SummaryItem.SummaryType != SummaryItemType.None &&
                            column.SummaryItem.SummaryValue != null)
                        {
                            groupItemText = column.SummaryItem.SummaryValue.ToString();
                            try
                            {
                                // The summary item's index is passed where UpdateSummaryCell
                                // expects a row handle; it reaches only the format provider's
                                // currency lookup.
                                UpdateSummaryCell(groupValueCell, cf, column.SummaryItem.Index, groupItemText, column,
                                    false);
                                ApplyGrandTotalCellFormat(cf);
                                groupValueCell.ApplyFormatting(cf);
                            }
                            catch
                            {
                                groupValueCell.Value = groupItemText;
                                ApplyGrandTotalCellFormat(cf);
                                groupValueCell.ApplyFormatting(cf);
                            }
                        }
                        else if (!mIsCountSet && mCountColumnIndex == i)
                        {
                            // When no column has a Count summary, the column at mCountColumnIndex
                            // shows the total number of data rows.
                            groupValueCell.Value = mView.DataRowCount;
                        }
                        else
                        {
                            groupValueCell.Value = (string) null;
                        }

                        // Reapplying font and fill leaves the number format chosen by
                        // UpdateSummaryCell unchanged.
                        ApplyGrandTotalCellFormat(cf);
                        groupValueCell.ApplyFormatting(cf);
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// White bold text on a solid fill; this resets font and fill only, not the number format.
        /// </summary>
        private void ApplyGrandTotalCellFormat(XlCellFormatting cellFormatting)
        {
            cellFormatting.Font = XlFont.BodyFont();
            cellFormatting.Font.Bold = true;
            cellFormatting.Font.Color = XlColor.FromArgb((255), (255), (255));
            cellFormatting.Fill = XlFill.SolidFill(XlColor.FromArgb((102), (102), (255)));
        }

        /// <summary>
        /// Array copy of the visible columns, built on each access.
        /// </summary>
        private GridColumn[] ViewVisibleColumns => mView.VisibleColumns.ToArray();
        
        /// <summary>
        /// Метод проверяет, находится ли среди визуальных столбцов Колличество
        /// </summary>
        /// <returns></returns>
        private bool CheckRowsCount => ViewVisibleColumns.Any(vc => vc.SummaryItem.SummaryType == SummaryItemType.Count);

        /// <summary>
        /// Метод обновления ячейки суммы
        /// </summary>
        /// <param name="cell"> Ячейка для обновления</param>
        /// <param name="cellFormat"> Форматирование ячейки </param>
        /// <param name="rowHandle"> Конкретное просуммированное значение колонки</param>
        /// <param name="cellValue"> Отображаемое значение ячейки</param>
        /// <param name="column"> Колонка сетки </param>
        /// <param name="isGroupSummary"> Значение итога - true для подитога, false - значение всей колонки</param>
        private void UpdateSummaryCell(IXlCell cell, XlCellFormatting cellFormat, int rowHandle, string cellValue, 
            GridColumn column, bool isGroupSummary)
        {
            // Parses the summary's display text into a double, then picks a number format. Parse
            // errors (FormatException) propagate to the callers, which fall back to text.
            ICurrency cur = null;
            // Without the custom calculator, the text is parsed with currency styles in the
            // current culture.
            CustomGridSummaryCalculator calc = mView.CustomSummaryCalculator as CustomGridSummaryCalculator;
            SummaryInfoItem item = null;
            if (calc != null)
            {
                SummaryInfo info = calc.GetSummaryInfo(column.FieldName);
                // A field the calculator does not track is parsed with default styles, so a
                // currency symbol in its text would fail.
                if (info == null)
                {
                    cell.Value = double.Parse(cellValue);
                }
                else
                {
                    // Group summaries are looked up by the group row handle; totals need no
                    // handle.
                    if (isGroupSummary)
                    {
                        item = info.GetGroupSummary(rowHandle);
                    }
                    else
                    {
                        item = info.GetTotalSummary();
                    }

                    // The item's currency supplies the format provider, so its own symbol and
                    // separators parse correctly.
                    cur = item.GetSummaryCurrency(mJob);
                    var provider = CurrencyUtils.CreateCurrencyFormatProvider(cur);
                    
                    if (item.IsCurrencyDependent)
                    {
                        cell.Value = double.Parse(cellValue, mNumberStyles, provider);
                    }
                    else
                    {
                        cell.Value = double.Parse(cellValue);
                    }
                }
            }
            else
            {
                cell.Value = double.Parse(cellValue, mNumberStyles);
            }

            // A field with no cached format (for example int or decimal columns, or numeric
            // columns whose data cells never parsed) falls back to "#,##0".
            if (mFormatsByColumns.Keys.OfType<string>().Where(k => k == column.FieldName).Count() == 0)
            {
                cellFormat.NumberFormat = IntegerCellFormat;
                return;
            }

            // Currency-dependent summaries show the summary's currency, or the job's if none,
            // around the cached format.
            if (item != null && item.IsCurrencyDependent)
            {
                cellFormat.NumberFormat =
                    GetCustomNumberFormat(cur ?? mJobCurrency, mFormatsByColumns[column.FieldName]);
                return;
            }

            // Otherwise the cached plain format is used, unless the form provider names a currency
            // for the summary.
            cellFormat.NumberFormat = mFormatsByColumns[column.FieldName];
            
            ICurrency standardCurrency = mFormatProvider?.GetDisplayCurrency(column.View as GridViewEx, rowHandle,
                column.FieldName, summaryItem: true);
            if (standardCurrency != null)
            {
                cellFormat.NumberFormat =
                    GetCustomNumberFormat(standardCurrency, mFormatsByColumns[column.FieldName]);
            }
        }

        /// <summary>
        /// Wraps a number format with the currency symbol for Excel. format is turned into a string
        /// by interpolation, so a StringBuilder works too.
        /// </summary>
        public static string GetCustomNumberFormat(ICurrency currency, object format)
        {
            // True here means the symbol goes after the number, since it negates the "symbol
            // before" check.
            var patternBefore = !CurrencyUtils.IsPositiveValuePatternSymbolBefore(currency.PositiveValuePattern);

            string symbol;
            // US dollars use Excel's bracketed currency token instead of a quoted literal.
            if (currency.Code == CurrencyUtils.USDollar.Code)
            {
                symbol = "[$$-409]";
                if (patternBefore)
                {
                    return $"{format}{symbol}";
                }
                return $"{symbol}{format}";
            }

            // Other symbols are quoted so Excel shows them as literal text, e.g. symbol S after
            // "#,##0.00" gives #,##0.00"S".
            string csym = CurrencyUtils.GetCurrencySymbol(currency.Code);
            if (patternBefore)
            {
                return $"{format}\"{csym}\"";
            }

            return $"\"{csym}\"{format}";
        }
    }
}
