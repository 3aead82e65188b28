/*
 * Represents a unit of measure stored per Job: a localized name, a measurement type, a measurement
 * system, a conversion factor and a default alternate unit of the same type. Four cached flags
 * (hour, each, lump sum, unit type) come from the name and the measurement type; SetFlags
 * refreshes them after loading, construction, a Name or type change, and cloning. A unit whose
 * type is a "unit" type is pinned to factor 1, the "Both" system and itself as alternate, and
 * IsControlEnabled turns off the columns that name it as their EnablingProperty. A unit that
 * cannot be deleted turns every column read-only except Agency and the UserDefined columns.
 * Related objects are resolved through their factories by UID each time they are read.
 */
using System;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices.GUI;
using TalvoNix.UserInterface;

namespace TalvoNix.UnitConversionServices
{
    ///<summary>
    /// <para>UnitOfMeasure</para>
    ///</summary>
    [Serializable]
    public class UnitOfMeasure : BusinessObject
    {
        /// <summary>
        /// IsNameLumpSum compares a name against every entry ignoring case, so "ls" or "lump sum"
        /// count as lump sum but "LS " with a trailing space does not.
        /// </summary>
        public static readonly String[] LumpSumTexts = { "Lump Sum", "LS", "L S", "L SUM", "L.S", "L.S.", "LP SUM", "LSQ", "LSUM", "LUMP" };
        public const String BaseNameAcre = "Acre";
        public const String BaseNameCubicMeter = "Cubic Meter";
        public const String BaseNameCubicYard = "Cubic Yard";
        public const String BaseNameEach = "Each";
        public const String BaseNameGallon = "Gallon";
        public const String BaseNameGram = "Gram";
        public const String BaseNameHectares = "Hectares";
        public const String BaseNameHorsepower = "Horsepower";
        public const String BaseNameHour = "Hour";
        public const String BaseNameInchFeet = "Inch Feet";
        public const String BaseNameKilogram = "Kilogram";
        public const String BaseNameKiloliter = "Kiloliter";
        public const String BaseNameKilometer = "Kilometer";
        public const String BaseNameKilowatt = "Kilowatt";
        public const String BaseNameLinearFeet = "Linear Feet";
        public const String BaseNameLumpSum = "Lump Sum";
        public const String BaseNameMeter = "Meter";
        public const String BaseNameMile = "Mile";
        public const String BaseNameMillimeterMeter = "Millimeter Meter";
        public const String BaseNameMonth = "Month";
        public const String BaseNameNotAvailable = "NA";
        public const String BaseNameOunce = "Ounce";
        public const String BaseNamePound = "Pound";
        public const String BaseNameSquareFeet = "Square Feet";
        public const String BaseNameSquareMeter = "Square Meter";
        public const String BaseNameSquareYard = "Square Yard";
        public const String BaseNameTon = "Ton";
        public const String BaseNameYard = "Yard";

        /// <summary>
        /// The MeasurementTypeUID getter reads the column by this index instead of by column name.
        /// </summary>
        internal static int mMeasurementTypeUIDColumnIndex = -1;

        /// <summary>
        /// Cached by SetFlags; the Name setter reads these before refreshing them, so the checks
        /// there use the state from before the rename.
        /// </summary>
        private bool mIsHourUM;
        private bool mIsEachUM;
        private bool mIsLumpSumUM;
        private bool mIsUnitMeasurementType;

        ///<summary>
        /// <para>UnitOfMeasure - the default constructor</para>
        ///</summary>
        protected internal UnitOfMeasure()
        {
        }

        /// <summary>
        /// MeasurementType is assigned first because its setter runs SetFlags, and IsControlEnabled
        /// in the next branch depends on the unit-type flag that call sets.
        /// </summary>
        protected internal UnitOfMeasure(Job job, String name, MeasurementSystem system, MeasurementType type, double factor, UnitOfMeasure defaultAlternate, UnitOfMeasureFactory factory, String agency) : base(job, factory)
        {
            MeasurementType = type;

            // For a unit-type measurement the factor, system and alternate arguments are ignored:
            // the factor becomes 1 and the unit is its own alternate.
            if (!IsControlEnabled)
            {
                Factor = 1;
                MeasurementSystemFactory.GetFactory().GetBothSystem(job);
                DefaultAlternate = this;
            }
            else
            {
                MeasurementSystem = system;
                Factor = factor;

                // A null defaultAlternate makes the unit its own alternate, so DefaultAlternateUID
                // is not left empty.
                if (defaultAlternate != null)
                    DefaultAlternate = defaultAlternate;
                else if (defaultAlternate == null)
                    DefaultAlternate = this;
            }

            // Name and Agency are written directly, bypassing the Name setter's rename guard; the
            // SetFlags call after them then computes the hour, each and lump sum flags from the
            // new name.
            SetColumnValueDirect("Name", name);
            SetColumnValueDirect("Agency", agency);
            SetFlags();
        }

        protected internal UnitOfMeasure(Job job, object[] columnValues, UnitOfMeasureFactory factory) : base(job, columnValues, factory)
        {
            // Loading from stored column values only refreshes the cached flags; no defaults are
            // applied.
            SetFlags();
        }

        protected override void SetDefaultValues()
        {
            // The Each unit is the fallback source for type and system when this unit has no type
            // or is of a unit type.
            UnitOfMeasure each = (mFactory as UnitOfMeasureFactory).GetEachUM(mJob);

            if (MeasurementTypeUID == Guid.Empty || IsUnitType)
            {
                SetColumnValueDirect("MeasurementTypeUID", each.MeasurementTypeUID);
                SetColumnValueDirect("MeasurementSystemUID", each.MeasurementSystemUID);
            }

            // If the system is still empty after the Each fallback, the English system is used.
            if (MeasurementSystemUID == Guid.Empty)
                SetColumnValueDirect("MeasurementSystemUID", MeasurementSystemFactory.GetFactory().GetEnglishSystem(mJob).UID);

            if (DefaultAlternateUID == Guid.Empty)
                SetColumnValueDirect("DefaultAlternateUID", UID);

            // BaseName always mirrors the measurement type's BaseName; the type is in place by now
            // because an empty type was filled from Each above.
            SetColumnValueDirect("BaseName", MeasurementType.BaseName);

            // A stored factor of 0 can only arise from direct column writes, since the Factor
            // setter already maps 0 to 1; this forces it to 1 as well.
            if (Factor == 0)
                Factor = 1;

            SetColumnValueDirect("CanBeDeleted", true);

            base.SetDefaultValues();
        }

        [DatabaseColumn("Name", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsDisplayField = true, IsUnique = true, IsUniqueDescriptor = true, IsLocalized = true)]
        public String Name
        {
            get { return GetColumnString("Name"); }

            set
            {
                String oldValue = Name;

                // The rename logic only runs when the set call returns true.
                if (SetColumnValueDirect("Name", value))
                {
                    // A unit named Hour or Each can never be renamed, not even to "HOUR"; a lump
                    // sum unit may only take another lump sum name, so "LS" to "L.S." is kept but
                    // "LS" to "Box" is reverted to "LS".
                    if (mIsHourUM || mIsEachUM ||
                        (mIsLumpSumUM && !IsNameLumpSum(value)))
                    {
                        SetColumnValueDirect("Name", oldValue);
                    }

                    SetFlags();
                }
            }
        }

        [DatabaseColumn("Agency", SqlDbType.NVarChar, 14, HumanReadableIndex = 5, IsUnique = false)]
        public String Agency
        {
            get { return GetColumnString("Agency"); }
            set { SetColumnValueDirect("Agency", value); }
        }

        [DatabaseColumn("MeasurementTypeUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1, IsNullAllowed = false, FactoryName = "TalvoNix.UnitConversionServices.MeasurementTypeFactory")]
        public Guid MeasurementTypeUID
        {
            get { return GetColumnGuid(mMeasurementTypeUIDColumnIndex); }

            set
            {
                // The type change and the follow-up writes to factor, system, alternate and
                // BaseName sit between BeginBatchOperation and EndBatchOperation on the factory.
                mFactory.BeginBatchOperation(mJob);

                SetColumnValueDirect("MeasurementTypeUID", ConvertGuid(value));
                MeasurementType measurement = MeasurementType;

                if (measurement != null)
                {
                    // Switching to a unit type applies the same pinning as the constructor: factor
                    // 1, the "Both" system, and itself as alternate.
                    if (measurement.IsUnit)
                    {
                        Factor = 1;
                        MeasurementSystem = MeasurementSystemFactory.GetFactory().GetBothSystem(mJob);
                        DefaultAlternate = this;
                    }
                    else if (DefaultAlternate == null || !MeasurementType.Equals(DefaultAlternate.MeasurementType))
                        DefaultAlternate = this;

                    BaseName = measurement.BaseName;
                }

                // Flags are refreshed even when the type is null (empty UID), in which case the
                // unit-type flag becomes false.
                SetFlags();
                mFactory.EndBatchOperation(mJob);
            }
        }

        public MeasurementType MeasurementType
        {
            // No cached object: each read looks the type up in the factory by the current UID, and
            // MeasurementTypeUID's setter reads it again after writing.
            get { return MeasurementTypeFactory.GetFactory().GetMeasurementType(mJob, MeasurementTypeUID); }
            set { MeasurementTypeUID = (value == null ? Guid.Empty : value.UID); }
        }


        [DatabaseColumn("Factor", SqlDbType.Float, 8, HumanReadableIndex = 2, IsNullAllowed = false, IsNotFormatable = true, EnablingProperty = "IsControlEnabled")]
        public double Factor
        {
            get { return GetColumnDouble("Factor"); }
            set
            {
                // Don't let the factor be zero.
                SetColumnValueDirect("Factor", (value == 0 ? 1 : value));
            }
        }

        [DatabaseColumn("BaseName", SqlDbType.NVarChar, 50, HumanReadableIndex = 3, IsReadOnly = true, IsNullAllowed = true, IsLocalized = true)]
        public String BaseName
        {
            get { return GetColumnString("BaseName"); }
            set { SetColumnValueDirect("BaseName", value); }
        }

        [DatabaseColumn("MeasurementSystemUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 4, IsNullAllowed = false, FactoryName = "TalvoNix.UnitConversionServices.MeasurementSystemFactory", EnablingProperty = "IsControlEnabled")]
        public Guid MeasurementSystemUID
        {
            get { return GetColumnGuid("MeasurementSystemUID"); }
            set { SetColumnValueDirect("MeasurementSystemUID", ConvertGuid(value)); }
        }

        public MeasurementSystem MeasurementSystem
        {
            get
            {
                // An empty UID returns null without asking the factory.
                return (MeasurementSystemUID == Guid.Empty ? null : MeasurementSystemFactory.GetFactory().GetMeasurementSystem(mJob, MeasurementSystemUID));
            }
            set
            {
                MeasurementSystemUID = (value == null ? Guid.Empty : value.UID);
            }
        }

        [DatabaseColumn("DefaultAlternateUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 5, IsNullAllowed = false, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", EnablingProperty = "IsControlEnabled")]
        public Guid DefaultAlternateUID
        {
            get { return GetColumnGuid("DefaultAlternateUID"); }
            set { SetColumnValueDirect("DefaultAlternateUID", ConvertGuid(value)); }
        }

        public UnitOfMeasure DefaultAlternate
        {
            // Resolved through this unit's own factory on every read; an empty UID gives null.
            get { return (DefaultAlternateUID == Guid.Empty ? null : (mFactory as UnitOfMeasureFactory).GetUnitOfMeasure(mJob, DefaultAlternateUID)); }
            set { DefaultAlternateUID = (value == null ? Guid.Empty : value.UID); }
        }

        public UnitOfMeasure BaseUnitOfMeasure
        {
            // Asks the factory for the base unit of this unit's current measurement type; CloneTo
            // compares against it.
            get { return (mFactory as UnitOfMeasureFactory).GetBaseUnitOfMeasure(mJob, MeasurementType); }
        }

        ///<summary>
        /// <para>Defines whether or not this <see cref="T:BusinessObject"/> can be deleted.</para>
        ///</summary>
        ///<remarks>
        /// <para>Some <see cref="T:BusinessObject">BusinessObjects</see> such as <see cref="T:UOMTable"/> will not
        /// allow this <see cref="T:BusinessObject">s</see> to be deleted (more precisely to be <b>hard</b> deleted).
        /// Hence the presence of this Property.</para>
        /// <para>Also note that this Property returns the logical value from the database. Another Property called
        /// <see cref="P:JobServices.BusinessObject.IsDeletable"/> will also check to see if any other Objects are referencing this Object.</para>
        ///</remarks>
        /// <value>
        /// <para>True when this <see cref="T:BusinessObject"/> can be deleted.</para>
        /// </value> <c>false</c> false, if the record can't be deleted
        ///
        [DatabaseColumn("CanBeDeleted", SqlDbType.Bit, 1)]
        public override bool CanBeDeleted
        {
            // The stored bit alone is not enough: the factory's lock check must also pass, and
            // IsColumnReadOnly uses this result to lock columns.
            get { return (GetColumnBool("CanBeDeleted") && !UnitOfMeasureFactory.IsLocked(this)); }
        }

        [DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, HumanReadableIndex = 10)]
        public String UserDefined1
        {
            get { return GetColumnString("UserDefined1"); }
            set { SetColumnValueDirect("UserDefined1", value); }
        }

        [DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, HumanReadableIndex = 11)]
        public String UserDefined2
        {
            get { return GetColumnString("UserDefined2"); }
            set { SetColumnValueDirect("UserDefined2", value); }
        }

        [DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, HumanReadableIndex = 12)]
        public String UserDefined3
        {
            get { return GetColumnString("UserDefined3"); }
            set { SetColumnValueDirect("UserDefined3", value); }
        }

        #region Public Methods

        public override String ToString()
        {
            return Name;
        }
        #endregion

        // Validatable Overrides

        public override bool IsValidated
        {
            get
            {
                return mIsValidated;
            }
        }

        public override void Validate(ValidationResult result)
        {
            base.Validate(result);

            // Reports an error on DefaultAlternateUID when the alternate exists and its
            // measurement type differs from this unit's; an alternate of a different type cannot
            // be saved.
            if (DefaultAlternate != null && MeasurementType != null && !DefaultAlternate.MeasurementType.Equals(MeasurementType))
                result.AddError("DefaultAlternateUID", mFactory.GetColumnInfo("DefaultAlternateUID").CleanCaption, UIContent.UnitOfMeasureValidateDefaultAlternate);
        }

        public override bool IsColumnReadOnly(String columnName, InputSource inputSource)
        {
            bool readOnly = false;
            //If we can't delete it it's because it is locked down therefore 
            //Everything is readonly except for the Agency
            //Also columns that start with user-defined are for users and should not be readonly
            if (!CanBeDeleted && columnName != ("Agency") && !columnName.StartsWith("UserDefined"))
                readOnly = true;
            else
                readOnly = base.IsColumnReadOnly(columnName, inputSource);

            return readOnly;
        }

        // End Validatable Overrides

        /* Utility Methods */
        public override Type GetRecordDialogType()
        {
            return typeof(UnitOfMeasureRecordDialog);
        }

        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            // Within the same job the unit itself is returned; in another job the match is made by
            // Name, not by UID.
            return job != mJob ? (mFactory as UnitOfMeasureFactory).GetUnitOfMeasure(job, Name) : this;
        }

        public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, String parentColumnName, BusinessObject newParent)
        {
            UnitOfMeasure unitOfMeasure = base.CloneTo(job, isMove, out cloned, parentColumnName, newParent) as UnitOfMeasure;

            if (unitOfMeasure != null)
            {
                // Flags are refreshed first because the CanBeDeleted value below reads IsHour and
                // IsEach on the clone.
                unitOfMeasure.SetFlags();

                //This special switch is set for protecting the updator - it encodes special logic that is not needed elsewhere.
                unitOfMeasure.SetColumnValueDirect("CanBeDeleted", (!unitOfMeasure.IsHour && !unitOfMeasure.IsEach &&
                                                                   unitOfMeasure.Name != BaseNameLumpSum && unitOfMeasure != unitOfMeasure.BaseUnitOfMeasure));
            }
            return unitOfMeasure;
        }

        public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
        {
            Filter filter = null;

            // Only the DefaultAlternateUID column is filtered: its choices are limited to units
            // whose MeasurementTypeUID equals this unit's, which matches the rule in Validate.
            if (columnInfo.mColumnName == "DefaultAlternateUID")
            {
                filter = new Filter();
                Condition condition = new Condition(filter, "MeasurementTypeUID", Condition.OperatorType.EQUAL, MeasurementTypeUID);

                condition.IsLiteral = true;
                filter.AddCondition(condition);
            }
            else
                filter = base.GetValidChoicesFilter(columnInfo);

            return filter;
        }

        public bool IsControlEnabled
        {
            // Referenced as EnablingProperty by Factor, MeasurementSystemUID and
            // DefaultAlternateUID, so those columns are enabled only for units that are not of a
            // unit type.
            get { return !IsUnitType; }
        }

        public bool IsHour
        {
            get { return mIsHourUM; }
        }

        public bool IsEach
        {
            get { return mIsEachUM; }
        }

        public bool IsLumpSum
        {
            get { return mIsLumpSumUM; }
        }

        public bool IsUnitType
        {
            get { return mIsUnitMeasurementType; }
        }

        public bool IsConvertible(UnitOfMeasure other)
        {
            // True for the same object; otherwise the other unit's type must equal this unit's
            // type brought into the other unit's job via GetLikeInstance, and must not be a unit
            // type. Foot and Meter, both Length, are convertible; two distinct unit-type units
            // never are.
            return other != null && (other == this || (other.MeasurementType == (MeasurementType)MeasurementType.GetLikeInstance(other.JobAttachedTo, null) && !other.MeasurementType.IsUnit));
        }

        private void SetFlags()
        {
            // Hour and Each are exact matches ignoring case, so "HOUR" sets IsHour but "Hours"
            // does not; a null type leaves the unit-type flag false.
            mIsHourUM = (string.Compare(Name, BaseNameHour, true) == 0);
            mIsEachUM = (string.Compare(Name, BaseNameEach, true) == 0);
            mIsLumpSumUM = IsNameLumpSum(Name);
            mIsUnitMeasurementType = (MeasurementType == null ? false : MeasurementType.IsUnit);
        }

        /// <summary>
        /// Determines if a name is a Lump Sum like UnitOfMeasure Name
        /// </summary>
        /// <param name="name">Name to test.</param>
        /// <returns>True -- is a Lump Sum name, False -- Not a lump sum name</returns>
        public static bool IsNameLumpSum(String name)
        {
            // A null name matches no entry, because string.Compare with a null operand never
            // returns 0, so the result is false; the loop stops at the first match.
            bool retVal = false;

            foreach (String tmpLumpSum in LumpSumTexts)
            {
                if (string.Compare(name, tmpLumpSum, true) == 0)
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }
    }
}
