/*
 * Builds per-row snapshots for the bid wizard from DataRows: pay items, cost items and cost item
 * substitutions, plus a small result class with two flags. The pay item constructor also reads the
 * global BidWizard.Instance.Options when it runs, so which columns it reads depends on that state
 * at construction time. Each info class implements IComparable so that an element can be compared
 * with another info of the same kind or with a bare Guid UID. A cost item info points to its pay
 * item info through its PayItem field.
 */
using TalvoNix.DataAccess;
using System;
using System.Data;

namespace TalvoNix.PayItemServices.ImportExport
{
    [Serializable]
    public class BidWizardPayItemImportInfo : IComparable
    {
        public BidWizardPayItemImportInfo(Guid uid) { this.UID = uid; }

        public BidWizardPayItemImportInfo(DataRow row)
        {
            this.UID = (Guid)row["UID"];

            // The source columns are read only when importing from a file. Otherwise
            // SourcePayItemJobCode stays null and SourcePayItemUID stays Guid.Empty. When the flag
            // is set, both columns must exist and hold values, because the hard casts throw on
            // DBNull.
            if (BidWizard.Instance.Options.ImportPayItemsFromFile)
            {
                if (!Convert.IsDBNull(row["PayItemImportInfo"]))
                    this.ImportInfo = (PayItemImportInfo)row["PayItemImportInfo"];

                this.SourcePayItemJobCode = (string)row["SourcePayItemJobCode"];
                this.SourcePayItemUID = (Guid)row["SourcePayItemUID"];
            }

            // A DBNull ParentUID leaves the field at Guid.Empty.
            object o = row["ParentUID"];
            if (!(o is DBNull))
            {
                this.ParentUID = (Guid)o;
            }
            // PositionCode and HiddenSort use hard casts, so a DBNull there throws. LineID and
            // Description use 'as', so a DBNull becomes null.
            this.PositionCode = (string)row["PositionCode"];
            this.HiddenSort = (string)row["HiddenSort"];
            this.LineID = row["LineID"] as string;
            this.Description = row["Description"] as string;
            // The quantity columns must hold boxed doubles. A DBNull or another numeric type
            // throws InvalidCastException.
            this.OriginalPayQuantity = (double)row["OriginalPayQuantity"];
            this.OriginalForecastQuantity = (double)row["OriginalForecastQuantity"];
            // Every row read from the database starts as included.
            this.IsIncluded = true;
        }

        /// <summary>
        /// When compared with a PayItemImportInfo, the result comes from this item's ImportInfo,
        /// and an item without one sorts first (-1). When compared with another wrapper, ImportInfo
        /// is used if this item has one, otherwise the UID is used. A Guid is compared with the
        /// UID. Any other type yields -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is PayItemImportInfo)
            {
                if (this.ImportInfo == null)
                    return -1;
                return this.ImportInfo.CompareTo(obj);
            }
            else if (obj is BidWizardPayItemImportInfo)
            {
                if (this.ImportInfo != null)
                    return this.ImportInfo.CompareTo(((BidWizardPayItemImportInfo)obj).ImportInfo);
                return this.UID.CompareTo(((BidWizardPayItemImportInfo)obj).UID);
            }
            else if (obj is Guid)
            {
                return this.UID.CompareTo(obj);
            }
            else
                return -1;
        }

        public Guid UID;
        public Guid ParentUID;
        public double OriginalPayQuantity;
        public double OriginalForecastQuantity;
        public string PositionCode;
        public string HiddenSort;
        public string LineID;
        public string Description;
        public PayItemImportInfo ImportInfo;

        public string SourcePayItemJobCode;
        public Guid SourcePayItemUID;
        public bool IsIncluded;
    }

    [Serializable]
    public class BidWizardCostItemImportInfo : IComparable
    {
        /// <summary>
        /// Unlike the pay item constructor, every column here is a hard cast. A DBNull in UID,
        /// ParentUID, TakeOffQuantity or HiddenSort throws.
        /// </summary>
        public BidWizardCostItemImportInfo(DataRow row)
        {
            this.UID = (Guid)row["UID"];
            this.ParentUID = (Guid)row["ParentUID"];
            this.TakeOffQuantity = (double)row["TakeOffQuantity"];
            this.HiddenSort = (string)row["HiddenSort"];
            this.IsIncluded = true;
        }

        /// <summary>
        /// Ordering is by UID only. Both a Guid and another cost item info work as the comparand,
        /// and any other type yields -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            int result = -1;
            if (obj is BidWizardCostItemImportInfo)
            {
                result = this.UID.CompareTo(((BidWizardCostItemImportInfo)obj).UID);
            }
            else if (obj is Guid)
            {
                result = this.UID.CompareTo(obj);
            }

            return result;
        }

        public Guid UID;
        public Guid ParentUID;
        public double TakeOffQuantity;
        /// <summary>
        /// The constructor does not set this field, so it stays null until something assigns the
        /// owning pay item info.
        /// </summary>
        public BidWizardPayItemImportInfo PayItem;
        public string HiddenSort;
        public bool IsIncluded;
    }

    [Serializable]
    public class BidWizardCostItemSubInfo : IComparable
    {
        /// <summary>
        /// A null row leaves every field at its default. Otherwise the values are read through
        /// DataAccessManager's GetSafeDb helpers rather than casts. Quantity comes from the
        /// TakeOffQuantity column.
        /// </summary>
        public BidWizardCostItemSubInfo(DataRow row)
        {
            if (row != null)
            {
                this.UID = DataAccessManager.GetSafeDbGuid(row["UID"]);
                this.Quantity = DataAccessManager.GetSafeDbDouble(row["TakeOffQuantity"]);
                this.SourceJobCode = DataAccessManager.GetSafeDbString(row["SourceJobCode"]);
                this.SourceWbsCode = DataAccessManager.GetSafeDbString(row["SourceWbsCode"]);
                this.SourceDescription = DataAccessManager.GetSafeDbString(row["SourceDescription"]);
                this.SourceUID = DataAccessManager.GetSafeDbGuid(row["SourceUID"]);
                this.SourceQuantity = DataAccessManager.GetSafeDbDouble(row["SourceQuantity"]);
                this.SourceUnitOfMeasure = DataAccessManager.GetSafeDbString(row["SourceUnitOfMeasure"]);
                this.SourceCode = DataAccessManager.GetSafeDbString(row["SourceCode"]);
            }
        }

        public int CompareTo(object obj)
        {
            if (obj is BidWizardCostItemSubInfo)
            {
                return this.UID.CompareTo(((BidWizardCostItemSubInfo)obj).UID);
            }
            else if (obj is Guid)
            {
                return this.UID.CompareTo(obj);
            }
            else
                return -1;
        }

        public Guid UID;
        public double Quantity;
        public string SourceJobCode;
        public string SourceWbsCode;
        public string SourceDescription;
        public Guid SourceUID;
        public double SourceQuantity;
        public string SourceUnitOfMeasure;
        public string SourceCode;
    }

    [Serializable]
    public class BidWizardResult
    {
        public bool AnyPayItemsNotAddedBecauseOfBudget { get; set; }
        public bool AnyCustomDependentAssignmentsNotReproduced { get; set; }
    }
}
