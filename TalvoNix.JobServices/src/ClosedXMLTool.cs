using System;
using System.Linq;
using ClosedXML.Excel;
using TalvoNix.DataAccess;


namespace TalvoNix.JobServices {
  /// <summary>
  /// Implements a tool for creating and manipulating Excel 2007 documents, using the ClosedXML Library.
  /// </summary>
  public class ClosedXMLTool {
    /// <summary>
    /// Lower bound, in characters, on the width GetMaxColWidth returns.
    /// </summary>
    private const int MinCellWidth = 12;
    #region Create New Worksheet and Worksheet
    /// <summary>
    /// Create a new empty Excel 2007 workbook
    /// </summary>
    /// <returns>New XLWorkbook</returns>
    public XLWorkbook CreateNewWorkbook() {
      return new XLWorkbook();
    }

    /// <summary>
    /// Create a new Named Worksheet within the workbook
    /// </summary>
    /// <param name="workbook">Excel 2007 workbook</param>
    /// <param name="worksheetName">Name of the worksheet</param>
    /// <returns>New IXLWorksheet</returns>
    public IXLWorksheet CreateNewWorksheet(XLWorkbook workbook, string worksheetName) {
      return workbook.AddWorksheet(worksheetName);
    }
    #endregion

    /// <summary>
    /// Rebuilds the range on the given worksheet from the address, so a range taken from another
    /// sheet deletes the same address here.
    /// </summary>
    public void DeleteRange(IXLWorksheet worksheet, IXLRange range, XLShiftDeletedCells shiftDeletedCells) {
      worksheet.Range(range.RangeAddress).Delete(shiftDeletedCells);
    }

    #region Write Data Functions
    /// <summary>
    /// Write an object into an excel cell
    /// </summary>
    /// <param name="worksheet">Excel worksheet to put value</param>
    /// <param name="row">Row index</param>
    /// <param name="col">Column index</param>
    /// <param name="value">Value</param>
    public void WriteValueToCell(IXLWorksheet worksheet, int row, int col, object value) {

      // Row and column are 1-based, as ClosedXML cells are.
      worksheet.Cell(row, col).Value = value;
    }

    /// <summary>
    /// Write a typed value into an excel cell
    /// </summary>
    /// <param name="worksheet">Excel worksheet to be written to</param>
    /// <param name="row">Row index</param>
    /// <param name="col">Column index</param>
    /// <param name="value">Value</param>
    public void WriteValue<T>(IXLWorksheet worksheet, int row, int col, T value) {
      // Typed overload lets ClosedXML store the value by T rather than by the runtime type of an
      // object.
      worksheet.Cell(row, col).SetValue<T>(value);
    }

    #endregion

    #region Formatting Functions
    /// <summary>
    /// Format specified Excel cell with Bold Text Font
    /// </summary>
    /// <param name="worksheet">Excel worksheet to be format</param>
    /// <param name="row">Row index</param>
    /// <param name="col">Column index</param>
    public void FormatTextBold(IXLWorksheet worksheet, int row, int col) {
      worksheet.Cell(row, col).Style.Font.Bold = true;
    }
    public void FormatRowTextBold(IXLWorksheet worksheet, int row) {
      // Styles the whole row, including cells written later.
      worksheet.Row(row).Style.Font.Bold = true;
    }
    /// <summary>
    /// Format speciefied Excel cell with Background Color
    /// </summary>
    /// <param name="worksheet">Excel worksheet to be format</param>
    /// <param name="row">Row index</param>
    /// <param name="col">Column index</param>
    /// <param name="color">Background color to format</param>
    public void FormatTextBackColor(IXLWorksheet worksheet, int row, int col, XLColor color) {
      worksheet.Cell(row, col).Style.Fill.BackgroundColor = color;
    }

    /// <summary>
    /// Format specified Excel cell with Alignment Justify Right
    /// </summary>
    /// <param name="worksheet">Excel worksheet to be format</param>
    /// <param name="row">Row index</param>
    /// <param name="col">Column index</param>
    public void FormatTextJustifyRight(IXLWorksheet worksheet, int row, int col) {
      worksheet.Cell(row, col).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right;
    }

    /// <summary>
    /// Format the style of specified Excel cell
    /// </summary>
    /// <param name="worksheet">Excel worksheet to be format</param>
    /// <param name="row">Row index</param>
    /// <param name="col">Column index</param>
    /// <param name="format">Format string</param>
    public void FormatCells(IXLWorksheet worksheet, int row, int col, string format) {
      worksheet.Cell(row, col).Style.NumberFormat.Format = format;
    }
    #endregion

    #region Populate Data Functions
    /// <summary>
    /// Write values from an Array to cells on the current Row of a worksheet
    /// </summary>
    /// <param name="worksheet">Excel worksheet to be written to</param>
    /// <param name="row">Current Row index</param>
    /// <param name="values">Array of values</param>
    public void WriteValuesToCellsFromArray(IXLWorksheet worksheet, int row, object[] values) {
      // Array element 0 goes to column 1, so values are written from column A.
      int sheetCol = 1;
      foreach (object value in values) {
        WriteValueToCell(worksheet, row, sheetCol, value);
        sheetCol += 1;
      }
    }
    #endregion

    /// <summary>
    /// colIndex is 1-based to match worksheet columns, hence colIndex - 1 into each row array. Each
    /// element of values must itself be an object[], or the cast in the loop fails.
    /// </summary>
    public double GetMaxColWidth(string header, int colIndex, object[] values) {
      double len;
      // Width is measured in characters; the header counts as a candidate. Header "Qty" with
      // longest value "1234567890123456" gives 16.
      double result = header.Length;
      if (values != null) {
        foreach (object[] row in values) {
          // Null rows and null cells are skipped rather than counted as zero length.
          if (row != null && row[colIndex - 1] != null) {
            len = row[colIndex - 1].ToString().Length;
            if (result < len)
              result = len;
          }
        }
      }
      // Short columns are widened to the minimum, e.g. header "Qty" and values "12" give 12, not
      // 3.
      return ((result < MinCellWidth) ? MinCellWidth : result);
    }
  }
}
