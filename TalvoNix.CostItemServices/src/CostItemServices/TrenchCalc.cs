/*
 * Defines a trench-calculator record as a BusinessObject that belongs to a cost item and keeps its
 * values in named columns. Each property reads and writes one column through the base class, and
 * the DatabaseColumn attributes describe the storage type, display order, lookup factory and
 * constraints. The record holds trench and pipe dimensions, four bedding layers with their
 * resources, conversion and compaction values, and computed quantities. When
 * TrenchCalcFactory.IsMetricDisplay is set, two overrides show PipeDiameter in centimeters and
 * lock it against editing. GetLikeInstance asks the factory that created the record for a record
 * with the same Code in another job.
 */
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using System;

namespace TalvoNix.CostItemServices
{
    public class TrenchCalc : BusinessObject
    {
        public const string PreviousTrenchName = @"<Previous Trench>";

        /// <summary>
        /// Takes no job or factory. The implicit base() call runs instead of the job/factory base
        /// constructors that the other constructors use.
        /// </summary>
        protected internal TrenchCalc()
        {
        }

        /// <summary>
        /// Returns true unconditionally, so this type is always reported as displayable in a
        /// record.
        /// </summary>
        public override bool CanBeDisplayedInRecord { get { return true; } }

        /// <summary>
        /// Returns null instead of a dialog type, so callers receive no dialog type from this
        /// object.
        /// </summary>
        public override Type GetRecordDialogType()
        {
            return null;
        }

        /// <summary>
        /// The base constructor runs first with the job and factory, then the code is written
        /// straight into the Code column with the same writer the Code setter uses.
        /// </summary>
        protected internal TrenchCalc(Job job, string code, TrenchCalcFactory factory) : base(job, factory)
        {
            SetColumnValueDirect("Code", code);
        }

        /// <summary>
        /// Rebuilds a record from an already loaded array of column values by passing them to the
        /// base constructor without changes.
        /// </summary>
        protected internal TrenchCalc(Job job, object[] columnValues, TrenchCalcFactory factory) : base(job, columnValues, factory) { }
        /// <summary>
        /// Creates an empty record tied to a job and factory. Code is left unset here.
        /// </summary>
        protected internal TrenchCalc(Job job, TrenchCalcFactory factory) : base(job, factory) { }

        #region Data Access Methods

        #region Factory Routines

        /// <summary>
        /// Get a like instance from the factory.  This routine should be implimented to properly return your business object type.
        /// </summary>
        /// <param name="job">The job that the like instance will be placed in.</param>
        /// <param name="parent">The parent business object this like instance to</param>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            // Casts mFactory to TrenchCalcFactory, so a factory of any other type throws
            // InvalidCastException. The match is found by this record's Code within the target
            // job, and the parent argument is not used.
            return ((TrenchCalcFactory) mFactory).GetTrenchCalc(job, Code);
        }

        #endregion

        #endregion
        #region Column Property Overriden Routines

        /// <summary>
        /// Intercepts two columns for display only and leaves the stored values untouched. Every
        /// other column, and any case that does not match, falls through to the base display value.
        /// </summary>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            // This branch applies only when metric display is on. In inch mode PipeDiameter
            // reaches the base call at the end unchanged.
            if (columnName == "PipeDiameter" && TrenchCalcFactory.IsMetricDisplay)
            {
                object value = base.GetDisplayColumnValueEx(info, columnName);
                // A value that is not a double skips the conversion and falls through to a second
                // base call for the same column.
                if (value is double)
                {
                    // Converts the stored inch figure to centimeters. For example, a stored 10 is
                    // shown as about 25.4. The float literal is widened to double before the
                    // multiply.
                    value = (double) value * 2.54f;
                    return value;
                }
            } else if (columnName == "UnitOfMeasureText")
            {
                if (!TrenchCalcFactory.IsMetricDisplay)
                {
                    return UIContent.TrenchCalculatorUnitInputInches;
                }
                return UIContent.TrenchCalculatorUnitInputCentimeters;
            }

            return base.GetDisplayColumnValueEx(info, columnName);
        }

        /// <summary>
        /// PipeDiameter is read-only only while metric display is on. Every other column, and
        /// PipeDiameter in inch mode, uses the base rule for the given input source.
        /// </summary>
        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            // The value shown in metric mode is the converted one, and the setter stores whatever
            // it receives without converting back. Locking the column keeps a centimeter figure
            // from being written into the inch column.
            if (columnName == "PipeDiameter" && TrenchCalcFactory.IsMetricDisplay)
            {
                return true;
            }

            return base.IsColumnReadOnly(columnName, inputSource);
        }

        #endregion

        #region Column Properties

        /// <summary>
        /// Code is the unique, non-null descriptor and display field for the record, and it is the
        /// key GetLikeInstance uses to find a matching record in another job. HumanReadableIndex 0
        /// puts it first in display order.
        /// </summary>
        [DatabaseColumn("Code", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 0, Fixed = FixedColumn.OnSelectAndClear, IsNullAllowed = false, IsUnique = true, IsUniqueDescriptor = true, IsDisplayField = true, IsLocalized = true)]
        public string Code
        {
            // Every property below reads and writes its column by a string name, and that name
            // must match the name in the attribute above it. A mismatch would read or write a
            // different column or none at all.
            get { return GetColumnString("Code"); }
            set { SetColumnValueDirect("Code", value); }
        }

        /// <summary>
        /// Description is limited to 300 characters and is second in display order.
        /// </summary>
        [DatabaseColumn("Description", System.Data.SqlDbType.NVarChar, 300, HumanReadableIndex = 1, Fixed = FixedColumn.OnSelectAndClear)]
        public string Description
        {
            get { return GetColumnString("Description"); }
            set { SetColumnValueDirect("Description", value); }
        }

        /// <summary>
        /// The trench dimension columns are stored and returned as plain doubles. No unit
        /// conversion is applied to them in this class, unlike the PipeDiameter display.
        /// </summary>
        [DatabaseColumn("TrenchWidth", System.Data.SqlDbType.Float, 8)]
        public double TrenchWidth
        {
            get { return GetColumnDouble("TrenchWidth"); }
            set { SetColumnValueDirect("TrenchWidth", value); }
        }

        [DatabaseColumn("TrenchDepth", System.Data.SqlDbType.Float, 8)]
        public double TrenchDepth
        {
            get { return GetColumnDouble("TrenchDepth"); }
            set { SetColumnValueDirect("TrenchDepth", value); }
        }

        [DatabaseColumn("TrenchLength", System.Data.SqlDbType.Float, 8)]
        public double TrenchLength
        {
            get { return GetColumnDouble("TrenchLength"); }
            set { SetColumnValueDirect("TrenchLength", value); }
        }

        [DatabaseColumn("TrenchSlope", System.Data.SqlDbType.Float, 8)]
        public double TrenchSlope
        {
            get { return GetColumnDouble("TrenchSlope"); }
            set { SetColumnValueDirect("TrenchSlope", value); }
        }

        [DatabaseColumn("HingeHeight", System.Data.SqlDbType.Float, 8)]
        public double HingeHeight
        {
            get { return GetColumnDouble("HingeHeight"); }
            set { SetColumnValueDirect("HingeHeight", value); }
        }

        /// <summary>
        /// HumanReadableIndex 2 places the diameter directly before UnitOfMeasureText at 2.01, so
        /// the unit label appears next to the number.
        /// </summary>
        [DatabaseColumn("PipeDiameter", System.Data.SqlDbType.Float, 8, HumanReadableIndex = 2)]
        public double PipeDiameter
        {
            get { return GetColumnDouble("PipeDiameter"); }
            set { SetColumnValueDirect("PipeDiameter", value); }
        }

        /// <summary>
        /// IsDatabaseColumn is false, so this column is never stored. The getter returns null, and
        /// the visible text comes only from GetDisplayColumnValueEx.
        /// </summary>
        [DatabaseColumn("UnitOfMeasureText", System.Data.SqlDbType.NVarChar, 200, HumanReadableIndex = 2.01f, IsDatabaseColumn = false, IsReadOnly = true)]
        public string UnitOfMeasureText
        {
            get { return null; }
        }

        /// <summary>
        /// The pipe depth and the four bedding elevations are stored as plain doubles and read back
        /// unchanged.
        /// </summary>
        [DatabaseColumn("PipeDepth", System.Data.SqlDbType.Float, 8)]
        public double PipeDepth
        {
            get { return GetColumnDouble("PipeDepth"); }
            set { SetColumnValueDirect("PipeDepth", value); }
        }

        [DatabaseColumn("Bedding1Elevation", System.Data.SqlDbType.Float, 8)]
        public double Bedding1Elevation
        {
            get { return GetColumnDouble("Bedding1Elevation"); }
            set { SetColumnValueDirect("Bedding1Elevation", value); }
        }

        [DatabaseColumn("Bedding2Elevation", System.Data.SqlDbType.Float, 8)]
        public double Bedding2Elevation
        {
            get { return GetColumnDouble("Bedding2Elevation"); }
            set { SetColumnValueDirect("Bedding2Elevation", value); }
        }

        [DatabaseColumn("Bedding3Elevation", System.Data.SqlDbType.Float, 8)]
        public double Bedding3Elevation
        {
            get { return GetColumnDouble("Bedding3Elevation"); }
            set { SetColumnValueDirect("Bedding3Elevation", value); }
        }

        [DatabaseColumn("Bedding4Elevation", System.Data.SqlDbType.Float, 8)]
        public double Bedding4Elevation
        {
            get { return GetColumnDouble("Bedding4Elevation"); }
            set { SetColumnValueDirect("Bedding4Elevation", value); }
        }

        /// <summary>
        /// Length is a separate column from TrenchLength, and each is read and written on its own.
        /// </summary>
        [DatabaseColumn("Length", System.Data.SqlDbType.Float, 8)]
        public double Length
        {
            get { return GetColumnDouble("Length"); }
            set { SetColumnValueDirect("Length", value); }
        }

        /// <summary>
        /// The pipe and bedding resource links are written with SetColumnValueDirect. The tag, pipe
        /// type, pipe class and contact links further down use SetSafeDbGuidDirect instead.
        /// </summary>
        [DatabaseColumn("PipeResourceUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public Guid PipeResourceUID
        {
            get { return GetColumnGuid("PipeResourceUID"); }
            set { SetColumnValueDirect("PipeResourceUID", value); }
        }

        /// <summary>
        /// Each of the four bedding layers has a pair of resource links, one for volume and one for
        /// weight, numbered 1 to 4.
        /// </summary>
        [DatabaseColumn("Bedding1VolumeResourceUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public Guid Bedding1VolumeResourceUID
        {
            get { return GetColumnGuid("Bedding1VolumeResourceUID"); }
            set { SetColumnValueDirect("Bedding1VolumeResourceUID", value); }
        }

        [DatabaseColumn("Bedding1WeightResourceUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public Guid Bedding1WeightResourceUID
        {
            get { return GetColumnGuid("Bedding1WeightResourceUID"); }
            set { SetColumnValueDirect("Bedding1WeightResourceUID", value); }
        }

        [DatabaseColumn("Bedding2VolumeResourceUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public Guid Bedding2VolumeResourceUID
        {
            get { return GetColumnGuid("Bedding2VolumeResourceUID"); }
            set { SetColumnValueDirect("Bedding2VolumeResourceUID", value); }
        }

        [DatabaseColumn("Bedding2WeightResourceUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public Guid Bedding2WeightResourceUID
        {
            get { return GetColumnGuid("Bedding2WeightResourceUID"); }
            set { SetColumnValueDirect("Bedding2WeightResourceUID", value); }
        }

        [DatabaseColumn("Bedding3VolumeResourceUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public Guid Bedding3VolumeResourceUID
        {
            get { return GetColumnGuid("Bedding3VolumeResourceUID"); }
            set { SetColumnValueDirect("Bedding3VolumeResourceUID", value); }
        }

        [DatabaseColumn("Bedding3WeightResourceUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public Guid Bedding3WeightResourceUID
        {
            get { return GetColumnGuid("Bedding3WeightResourceUID"); }
            set { SetColumnValueDirect("Bedding3WeightResourceUID", value); }
        }

        [DatabaseColumn("Bedding4VolumeResourceUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public Guid Bedding4VolumeResourceUID
        {
            get { return GetColumnGuid("Bedding4VolumeResourceUID"); }
            set { SetColumnValueDirect("Bedding4VolumeResourceUID", value); }
        }

        [DatabaseColumn("Bedding4WeightResourceUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
        public Guid Bedding4WeightResourceUID
        {
            get { return GetColumnGuid("Bedding4WeightResourceUID"); }
            set { SetColumnValueDirect("Bedding4WeightResourceUID", value); }
        }

        /// <summary>
        /// SetCostItemQuantity and ScaleToFit are stored as bit columns and returned as bool.
        /// </summary>
        [DatabaseColumn("SetCostItemQuantity", System.Data.SqlDbType.Bit, 1)]
        public bool SetCostItemQuantity
        {
            get { return GetColumnBool("SetCostItemQuantity"); }
            set { SetColumnValueDirect("SetCostItemQuantity", value); }
        }

        [DatabaseColumn("ScaleToFit", System.Data.SqlDbType.Bit, 1)]
        public bool ScaleToFit
        {
            get { return GetColumnBool("ScaleToFit"); }
            set { SetColumnValueDirect("ScaleToFit", value); }
        }

        /// <summary>
        /// Each bedding layer 1 to 4 has its own Conversion and Compaction column, stored as a
        /// double.
        /// </summary>
        [DatabaseColumn("Bedding1Conversion", System.Data.SqlDbType.Float, 8)]
        public double Bedding1Conversion
        {
            get { return GetColumnDouble("Bedding1Conversion"); }
            set { SetColumnValueDirect("Bedding1Conversion", value); }
        }

        [DatabaseColumn("Bedding2Conversion", System.Data.SqlDbType.Float, 8)]
        public double Bedding2Conversion
        {
            get { return GetColumnDouble("Bedding2Conversion"); }
            set { SetColumnValueDirect("Bedding2Conversion", value); }
        }

        [DatabaseColumn("Bedding3Conversion", System.Data.SqlDbType.Float, 8)]
        public double Bedding3Conversion
        {
            get { return GetColumnDouble("Bedding3Conversion"); }
            set { SetColumnValueDirect("Bedding3Conversion", value); }
        }

        [DatabaseColumn("Bedding4Conversion", System.Data.SqlDbType.Float, 8)]
        public double Bedding4Conversion
        {
            get { return GetColumnDouble("Bedding4Conversion"); }
            set { SetColumnValueDirect("Bedding4Conversion", value); }
        }

        [DatabaseColumn("Bedding1Compaction", System.Data.SqlDbType.Float, 8)]
        public double Bedding1Compaction
        {
            get { return GetColumnDouble("Bedding1Compaction"); }
            set { SetColumnValueDirect("Bedding1Compaction", value); }
        }

        [DatabaseColumn("Bedding2Compaction", System.Data.SqlDbType.Float, 8)]
        public double Bedding2Compaction
        {
            get { return GetColumnDouble("Bedding2Compaction"); }
            set { SetColumnValueDirect("Bedding2Compaction", value); }
        }

        [DatabaseColumn("Bedding3Compaction", System.Data.SqlDbType.Float, 8)]
        public double Bedding3Compaction
        {
            get { return GetColumnDouble("Bedding3Compaction"); }
            set { SetColumnValueDirect("Bedding3Compaction", value); }
        }

        [DatabaseColumn("Bedding4Compaction", System.Data.SqlDbType.Float, 8)]
        public double Bedding4Compaction
        {
            get { return GetColumnDouble("Bedding4Compaction"); }
            set { SetColumnValueDirect("Bedding4Compaction", value); }
        }

        /// <summary>
        /// WasteFactor and SwellFactor are stored as doubles and are not applied to any quantity in
        /// this class.
        /// </summary>
        [DatabaseColumn("WasteFactor", System.Data.SqlDbType.Float, 8)]
        public double WasteFactor
        {
            get { return GetColumnDouble("WasteFactor"); }
            set { SetColumnValueDirect("WasteFactor", value); }
        }

        [DatabaseColumn("SwellFactor", System.Data.SqlDbType.Float, 8)]
        public double SwellFactor
        {
            get { return GetColumnDouble("SwellFactor"); }
            set { SetColumnValueDirect("SwellFactor", value); }
        }

        /// <summary>
        /// PipeTypeUID and PipeClassUID name UserTagFactory as their lookup factory, the same
        /// factory the five tag columns use.
        /// </summary>
        [DatabaseColumn("PipeTypeUID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 20)]
        public Guid PipeTypeUID
        {
            get { return GetColumnGuid("PipeTypeUID"); }
            // Uses SetSafeDbGuidDirect rather than SetColumnValueDirect. The tag, pipe class and
            // contact columns do the same.
            set { SetSafeDbGuidDirect("PipeTypeUID", value); }
        }

        [DatabaseColumn("PipeClassUID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 21)]
        public Guid PipeClassUID
        {
            get { return GetColumnGuid("PipeClassUID"); }
            set { SetSafeDbGuidDirect("PipeClassUID", value); }
        }

        /// <summary>
        /// The contact is picked through ContactFactory, and UseLibraryJobInPickRegister is set for
        /// that pick register.
        /// </summary>
        [DatabaseColumn("ContactUID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.ContactFactory", HumanReadableIndex = 22, PickRegisterImageName = "AddressBook.svg", UseLibraryJobInPickRegister = true, IsPickSettingColumnValue = true)]
        public Guid ContactUID
        {
            get { return GetColumnGuid("ContactUID"); }
            set { SetSafeDbGuidDirect("ContactUID", value); }
        }

        /// <summary>
        /// IsDateDefaultNow and IsReadOnly are set in the attribute, and HumanReadableIndex 23
        /// places this column ahead of LastChangedBy at 23.5.
        /// </summary>
        [DatabaseColumn("LastChanged", System.Data.SqlDbType.DateTime, 8, HumanReadableIndex = 23, IsDateDefaultNow = true, IsReadOnly = true)]
        public DateTime LastChanged
        {
            get { return GetColumnDateTime("LastChanged"); }
            // The setter stores the value in UTC. A Local or Unspecified DateTime is converted
            // from local time, and a Utc value is kept as is. The getter returns the stored value
            // without converting it back.
            set { SetColumnValueDirect("LastChanged", value.ToUniversalTime()); }
        }

        /// <summary>
        /// Display index 23.5 places the author column between LastChanged at 23 and Tag1UID at 24.
        /// </summary>
        [DatabaseColumn("LastChangedBy", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = 23.5f, IsReadOnly = true)]
        public string LastChangedBy
        {
            get { return GetColumnString("LastChangedBy"); }
            set { SetColumnValueDirect("LastChangedBy", value); }
        }

        /// <summary>
        /// Five tag columns follow, with display indexes 24 to 28, each resolved through
        /// UserTagFactory and written with SetSafeDbGuidDirect.
        /// </summary>
        [DatabaseColumn("Tag1UID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 24)]
        public Guid Tag1UID
        {
            get { return GetColumnGuid("Tag1UID"); }
            set { SetSafeDbGuidDirect("Tag1UID", value); }
        }

        [DatabaseColumn("Tag2UID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 25)]
        public Guid Tag2UID
        {
            get { return GetColumnGuid("Tag2UID"); }
            set { SetSafeDbGuidDirect("Tag2UID", value); }
        }

        [DatabaseColumn("Tag3UID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 26)]
        public Guid Tag3UID
        {
            get { return GetColumnGuid("Tag3UID"); }
            set { SetSafeDbGuidDirect("Tag3UID", value); }
        }

        [DatabaseColumn("Tag4UID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 27)]
        public Guid Tag4UID
        {
            get { return GetColumnGuid("Tag4UID"); }
            set { SetSafeDbGuidDirect("Tag4UID", value); }
        }

        [DatabaseColumn("Tag5UID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 28)]
        public Guid Tag5UID
        {
            get { return GetColumnGuid("Tag5UID"); }
            set { SetSafeDbGuidDirect("Tag5UID", value); }
        }

        /// <summary>
        /// IsOwner marks the cost item as the record's owner. The setter passes the value through
        /// ConvertGuid before storing it, unlike the other Guid setters.
        /// </summary>
        [DatabaseColumn("CostItemUID", System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
        public Guid CostItemUID
        {
            get { return GetColumnGuid("CostItemUID"); }
            set { SetColumnValueDirect("CostItemUID", ConvertGuid(value)); }
        }

        /// <summary>
        /// The Use flags and their quantities are separate columns. Nothing in this class checks
        /// the flag when the quantity is read or written.
        /// </summary>
        [DatabaseColumn("UseNeatLineQuantity", System.Data.SqlDbType.Bit, 1)]
        public bool UseNeatLineQuantity
        {
            get { return GetColumnBool("UseNeatLineQuantity"); }
            set { SetColumnValueDirect("UseNeatLineQuantity", value); }
        }

        [DatabaseColumn("NeatLineQuantity", System.Data.SqlDbType.Float, 8)]
        public double NeatLineQuantity
        {
            get { return GetColumnDouble("NeatLineQuantity"); }
            set { SetColumnValueDirect("NeatLineQuantity", value); }
        }

        [DatabaseColumn("UseWithSwellQuantity", System.Data.SqlDbType.Bit, 1)]
        public bool UseWithSwellQuantity
        {
            get { return GetColumnBool("UseWithSwellQuantity"); }
            set { SetColumnValueDirect("UseWithSwellQuantity", value); }
        }

        /// <summary>
        /// WithSwellQuantity is stored as given. Nothing in this class derives it from SwellFactor.
        /// </summary>
        [DatabaseColumn("WithSwellQuantity", System.Data.SqlDbType.Float, 8)]
        public double WithSwellQuantity
        {
            get { return GetColumnDouble("WithSwellQuantity"); }
            set { SetColumnValueDirect("WithSwellQuantity", value); }
        }

        /// <summary>
        /// The pipe quantity and the per-layer volume and weight quantities are plain stored
        /// doubles. Nothing in this class calculates them.
        /// </summary>
        [DatabaseColumn("PipeResourceQuantity", System.Data.SqlDbType.Float, 8)]
        public double PipeResourceQuantity
        {
            get { return GetColumnDouble("PipeResourceQuantity"); }
            set { SetColumnValueDirect("PipeResourceQuantity", value); }
        }

        [DatabaseColumn("Bedding1VolumeResourceQuantity", System.Data.SqlDbType.Float, 8)]
        public double Bedding1VolumeResourceQuantity
        {
            get { return GetColumnDouble("Bedding1VolumeResourceQuantity"); }
            set { SetColumnValueDirect("Bedding1VolumeResourceQuantity", value); }
        }

        [DatabaseColumn("Bedding2VolumeResourceQuantity", System.Data.SqlDbType.Float, 8)]
        public double Bedding2VolumeResourceQuantity
        {
            get { return GetColumnDouble("Bedding2VolumeResourceQuantity"); }
            set { SetColumnValueDirect("Bedding2VolumeResourceQuantity", value); }
        }

        [DatabaseColumn("Bedding3VolumeResourceQuantity", System.Data.SqlDbType.Float, 8)]
        public double Bedding3VolumeResourceQuantity
        {
            get { return GetColumnDouble("Bedding3VolumeResourceQuantity"); }
            set { SetColumnValueDirect("Bedding3VolumeResourceQuantity", value); }
        }

        [DatabaseColumn("Bedding4VolumeResourceQuantity", System.Data.SqlDbType.Float, 8)]
        public double Bedding4VolumeResourceQuantity
        {
            get { return GetColumnDouble("Bedding4VolumeResourceQuantity"); }
            set { SetColumnValueDirect("Bedding4VolumeResourceQuantity", value); }
        }

        /// <summary>
        /// The weight quantities mirror the volume quantities above, one for each bedding layer 1
        /// to 4.
        /// </summary>
        [DatabaseColumn("Bedding1WeightResourceQuantity", System.Data.SqlDbType.Float, 8)]
        public double Bedding1WeightResourceQuantity
        {
            get { return GetColumnDouble("Bedding1WeightResourceQuantity"); }
            set { SetColumnValueDirect("Bedding1WeightResourceQuantity", value); }
        }

        [DatabaseColumn("Bedding2WeightResourceQuantity", System.Data.SqlDbType.Float, 8)]
        public double Bedding2WeightResourceQuantity
        {
            get { return GetColumnDouble("Bedding2WeightResourceQuantity"); }
            set { SetColumnValueDirect("Bedding2WeightResourceQuantity", value); }
        }

        [DatabaseColumn("Bedding3WeightResourceQuantity", System.Data.SqlDbType.Float, 8)]
        public double Bedding3WeightResourceQuantity
        {
            get { return GetColumnDouble("Bedding3WeightResourceQuantity"); }
            set { SetColumnValueDirect("Bedding3WeightResourceQuantity", value); }
        }

        [DatabaseColumn("Bedding4WeightResourceQuantity", System.Data.SqlDbType.Float, 8)]
        public double Bedding4WeightResourceQuantity
        {
            get { return GetColumnDouble("Bedding4WeightResourceQuantity"); }
            set { SetColumnValueDirect("Bedding4WeightResourceQuantity", value); }
        }

        #endregion
    }
}
