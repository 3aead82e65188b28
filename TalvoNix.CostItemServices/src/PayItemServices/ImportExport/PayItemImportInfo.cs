using System;
using System.Collections.Generic;

namespace TalvoNix.PayItemServices.ImportExport
{
    /// <summary>
    /// Provides access for XO pay item import used in import dialog.  
    /// These objects are marshalled across application domains, 
    /// hence they must be serializable.
    /// </summary>
    [Serializable]
    public class PayItemImportInfo : IComparable
    {
        public string mItemCode;
        public string mDescription;
        public double mQuantity;
        public string mUnitOfMeasure;
        public string mLineNumber;
        public string mAltCode;
        public double mUnitPrice;
        public bool ExtraFields;
        public string mDescriptionAbbreviation;
        public double mForecastQuantity;
        public bool mSubtotalAfter;
        public string mSubtotalDescription;
        public bool mFixedFinalPay;
        public double mAlertJobMin;
        public double mAlertJobMax;
        public double mAlertUnitPriceMin;
        public double mAlertUnitPriceMax;
        public string mAccountCode;
        public string mNotes;
        public SortedDictionary<string, Tuple<string, string>> mTagValues;
        public SortedDictionary<string, string> mUdfValues;
        public string mErrorMessage;
        public Guid ExistingUID = Guid.Empty;

        public PayItemImportInfo(string itemCode, string description, double quantity, string unitOfMeasure,
            string lineNumber, string altCode, double unitPrice)
        {
            mItemCode = itemCode;

            // Need empty string constants for null descriptions since we want to use
            // BrowseCompareArrayListPreConverter when viewing this info in browse compares.
            mDescription = (description == null) ? "" : description;
            mQuantity = quantity;
            mUnitOfMeasure = unitOfMeasure;

            mLineNumber = lineNumber == null ? "" : lineNumber;
            mAltCode = altCode;
            mUnitPrice = unitPrice;
            mTagValues = new SortedDictionary<string, Tuple<string, string>>();
            mUdfValues = new SortedDictionary<string, string>();
        }

        /// <summary>
        /// Used to compare a current XO pay item with one that came from import file.
        /// Needed in PayItemImport.Merge().
        /// </summary>
        /// <param name="payItem"></param>
        public PayItemImportInfo(PayItem payItem)
        {
            mItemCode = payItem.PayItemID;
            mDescription = payItem.Description;
            // Built from a stored item, so only the fields the merge compares are filled; tag and
            // UDF dictionaries stay null.
            mQuantity = payItem.OriginalPayQuantity.DisplayValue;
            mUnitOfMeasure = payItem.DisplayedUnitOfMeasure.Name;
            mLineNumber = payItem.LineID;
            mAltCode = null;
            mUnitPrice = payItem.UnitPrice.DisplayValue;
            ExistingUID = payItem.UID;
        }

        public int CompareTo(object obj)
        {
            // assume this object is not equal to other object
            int ret = -1;

            if (obj is PayItemImportInfo)
            {
                PayItemImportInfo @object = (PayItemImportInfo) obj;
                ret = GetKey().CompareTo(@object.GetKey());
            }
            return ret;
        }

        /// <summary>
        /// This method creates a unique key that will be used for the comparisons.
        /// </summary>
        /// <returns></returns>
        private string GetKey()
        {
            // Unit price is formatted with the current culture, so keys from the same data can
            // differ between cultures.
            return $"{mItemCode}|{mDescription}|{mUnitOfMeasure}|{mLineNumber}|{mAltCode}|{mUnitPrice}";
        }
    }
}
