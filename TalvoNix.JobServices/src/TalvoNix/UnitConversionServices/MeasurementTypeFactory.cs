/*
 * Keeps one shared factory for MeasurementType records and builds, loads and looks them up for a
 * Job. Initialize hands the base factory a prototype object and the table name "MeasurementType",
 * and registers localized display texts for the stored Name values. The create methods pair a
 * CreateCommand with a GetCommand keyed on Name, so asking for a named type yields the stored one
 * when it exists rather than failing. Lookups go by Name or UID, and UpgradeData plus
 * UpgradedColumnNames adjust rows and column naming when older data is opened.
 */
using System;
using System.Collections;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UnitConversionServices.GUI;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UnitConversionServices
{
    ///<summary>
    /// <para>MeasurementTypeFactory</para>
    ///</summary>
    public class MeasurementTypeFactory : BusinessObjectFactory, IStaticFactory, IBareBonesFactory, ILockedFactory
    {
        private static readonly MeasurementTypeFactory mInstance = new MeasurementTypeFactory();

        public static void Initialize()
        {
            mInstance.Init(new MeasurementType(), "MeasurementType");
            // The array is read in pairs, a stored Name value followed by its UIContent text,
            // giving nine pairs from "Torque" to "Depth Length"; keep the entries even in number
            // and in that order when adding a type.
            mInstance.AddLocalizedColumnValues("Name",
                new string[]
                    {
                        "Torque", UIContent.MeasurementTypeTorque, "Weight", UIContent.MeasurementTypeWeight, "Area",
                        UIContent.MeasurementTypeArea, "Length", UIContent.MeasurementTypeLength, "Unit",
                        UIContent.MeasurementTypeUnit, "Volume", UIContent.MeasurementTypeVolume, "Liquid Volume",
                        UIContent.MeasurementTypeLiquidVolume, "Power", UIContent.MeasurementTypePower, "Depth Length",
                        UIContent.MeasurementTypeDepthLength,
                    });
        }

        ///<summary>
        /// <para>MeasurementTypeFactory - the default constructor</para>
        ///</summary>
        private MeasurementTypeFactory()
        {
        }

        public static MeasurementTypeFactory GetFactory()
        {
            return mInstance;
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // The base factory calls this when it needs a default object, so it takes the same
            // unnamed path as CreateMeasurementType(job).
            return CreateMeasurementType(job);
        }

        public MeasurementType CreateMeasurementType(Job job)
        {
            // Both commands get a null name, so the created object comes from the MeasurementType
            // constructor that takes no name and the get side looks for a null Name.
            return CreateBusinessObject(job, new CreateCommand(job, null), new GetCommand(null)) as MeasurementType;
        }

        public MeasurementType CreateMeasurementType(Job job, String name)
        {
            // The GetCommand carries the same name as the CreateCommand, so the base factory can
            // match an existing row by Name; together with AlreadyExistsExceptionMessage returning
            // null this acts as get-or-create.
            return
                CreateBusinessObject(job, new CreateCommand(job, name), new GetCommand(name)) as MeasurementType;
        }

        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(String name)
            {
                // Name is the only column value set, so it alone is the key the base factory uses
                // to find an existing record.
                mColumnValues["Name"] = name;
            }
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private String mName;
            private Job mJob;


            public CreateCommand(Job job, String name)
            {
                mJob = job;
                mName = name;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                // A null name picks the constructor without a name; any other value, including an
                // empty string, is passed on to the named constructor.
                if (mName == null)
                    return new MeasurementType(mJob, factory as MeasurementTypeFactory);

                return new MeasurementType(mJob, mName, factory as MeasurementTypeFactory);
            }

            public override String AlreadyExistsExceptionMessage(BusinessObject businessObject)
            {
                /* In the case of MeasurementType we are using the call as a way to Get
                 * the MeasurementType as opposed to create a "new" one.  We need to ignore the already
                 * exists error returned by the factory */

                return null;
            }
        }

        public MeasurementType GetMeasurementType(Job job, String name)
        {
            return GetBusinessObject(job, "Name", name) as MeasurementType;
        }

        public MeasurementType GetMeasurementType(Job job, Guid UID)
        {
            return GetBusinessObject(job, UID) as MeasurementType;
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new MeasurementType(job, columnValues, this);
        }

        protected override void UpgradeData(Job job, String originalVersionNumber, bool isInternalRelease,
                                            DataTable table)
        {
            // Only data saved by a version older than "2005.1" is touched. For each row, one
            // trailing lowercase "s" is cut from the trimmed BaseName, so "Pounds" becomes "Pound"
            // while "Feet" stays as it is.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.1"))
            {
                foreach (DataRow row in table.Rows)
                {
                    String baseName = DataAccessManager.GetSafeDbString(row["BaseName"]).Trim();

                    if (baseName.EndsWith("s"))
                        row["BaseName"] = baseName.Remove(baseName.Length - 1, 1);
                }
            }
        }

        protected override Hashtable UpgradedColumnNames
        {
            // Returns a new table on every read that pairs the column Name with the column name
            // MeasureType, for the base factory's upgrade handling.
            get { return new Hashtable { { "Name", "MeasureType" } }; }
        }
    }
}
