/*
 * Base for pay item importers, plus a static helper that loads an Excel sheet into a DataSet using
 * ClosedXML. Subclasses implement Open, Next and Close and store the current item's values in the
 * protected fields. GetPayItemImportInfo then packages whatever those fields hold at the time of
 * the call.
 */
using System;
using System.Linq;
using System.Data;
using ClosedXML.Excel;

namespace TalvoNix.PayItemServices.ImportExport
{
    public abstract class ImportEngine
    {
        /// <summary>
        /// -1 stands for "count not set" until a subclass assigns a value.
        /// </summary>
        protected int mCount = -1;

        protected string mItemCode;
        protected string mDescription;
        protected double mQuantity;
        protected string mUnitOfMeasure;
        protected string mLineNumber;
        protected string mAltCode;
        protected double mUnitPrice;
        protected string mDescriptionAbbreviation;
        protected double mForecastQuantity;
        protected bool mSubtotalAfter;
        protected string mSubtotalDescription;
        protected bool mFixedFinalPay;
        protected double mAlertJobMin;
        protected double mAlertJobMax;
        protected double mAlertUnitPriceMin;
        protected double mAlertUnitPriceMax;
        protected string mAccountCode;
        protected string mErrorMessage;

        #region Public methods

        /// <summary>
        /// Each comma-separated name, trimmed, becomes a table column. For every row the worksheet
        /// yields, cells 1 through N are copied, where N is the number of names. Header rows are
        /// included. Example: "Code, Desc" gives columns "Code" and "Desc" filled from columns A
        /// and B. A null sheetName selects the first worksheet.
        /// </summary>
        public static DataSet GetDataFromWorksheet(string importFile, string sheetName, string columns)
        {
            DataSet dataSet = new DataSet();
            DataTable table = new DataTable();
            string[] aCols = columns.Split(new char[] { ',' });
            foreach (string col in aCols)
                table.Columns.Add(col.Trim());

            using (var currentWorkbook = new XLWorkbook(importFile))
            {
                IXLWorksheet currentWorksheet = sheetName != null
                                                    ? currentWorkbook.Worksheet(sheetName)
                                                    : currentWorkbook.Worksheet(1);
                var currentRows = from r in currentWorksheet.Rows()
                                  select r;

                foreach (var row in currentRows)
                {
                    var colNo = 0;
                    DataRow rs = table.NewRow();
                    foreach (var cell in row.Cells(1, aCols.Count()))
                    {
                        // Concatenating with "" turns a null cached value into an empty string and
                        // any other value into its string form.
                        rs[colNo] = "" + cell.CachedValue;
                        colNo = colNo + 1;
                    }
                    table.Rows.Add(rs);
                }
            }
            dataSet.Tables.Add(table);
            return dataSet;
        }

        public abstract void Open(string inputFile);
        public abstract void Close();
        public abstract bool Next();
        /// <summary>
        /// Only FixedFinalPay and ErrorMessage are copied in addition to the constructor arguments.
        /// Forecast quantity, subtotal, alert, abbreviation and account code values are not carried
        /// over unless a subclass overrides this method.
        /// </summary>
        public virtual PayItemImportInfo GetPayItemImportInfo()
        {
            PayItemImportInfo info = new PayItemImportInfo(mItemCode, mDescription, mQuantity, mUnitOfMeasure, mLineNumber, mAltCode, mUnitPrice);
            info.mFixedFinalPay = mFixedFinalPay;
            info.mErrorMessage = mErrorMessage;
            return info;
        }

        public int Count
        {
            get { return mCount; }
        }

        public string ItemCode { get { return mItemCode; } }

        #endregion
    }
}
