/*
 * A business object whose single unique, read-only Name column identifies a measurement system,
 * with flags that compare that name to the English, Metric and Both constants. Instances come from
 * MeasurementSystemFactory, which GetLikeInstance also uses to find the same-named system for
 * another job.
 */
using System;
using System.Data;
using TalvoNix.JobServices;

namespace TalvoNix.UnitConversionServices
{
    public class MeasurementSystem : BusinessObject
    {
        public const string ColumnNameName = "Name";

        public const string English = "English";
        public const string Metric = "Metric";
        public const string Both = "Both";
		
        protected internal MeasurementSystem() : base() {}
		
        protected internal MeasurementSystem(Job job, MeasurementSystemFactory factory)
            : base(job, factory)
        {}
		
        protected internal MeasurementSystem(Job job, string name, MeasurementSystemFactory factory)
            : base(job, factory)
        {
            // Sets the column through the same call the Name setter uses.
            SetColumnValueDirect("Name", name);
        }
		
        protected internal MeasurementSystem(Job job, object[] columnValues, MeasurementSystemFactory factory)
            : base(job, columnValues, factory)
        {}
		
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            // The parent argument is ignored, and the match rests on Name alone, which the column
            // marks as unique.
            return MeasurementSystemFactory.GetFactory().GetMeasurementSystem(job, Name);
        }
		
        #region Columns
		
        [DatabaseColumn("Name", SqlDbType.NVarChar, 50,
			 IsReadOnly = true, HumanReadableIndex = 0, IsDisplayField = true,
			 IsUnique = true, IsLocalized = true)]
        public string Name
        {
            get { return GetColumnString("Name"); }
            set { SetColumnValueDirect("Name", value); }
        }
        #endregion Columns
		
        /// <summary>
        /// This is an exact, case-sensitive comparison, so any other spelling or casing gives
        /// false.
        /// </summary>
        public bool IsEnglish { get { return Name == English; } }
		
        public bool IsMetric { get { return Name == Metric; } }
		
        public bool IsBoth { get { return Name == Both; } }

        public override Type GetRecordDialogType()
        {
            // No record dialog type is supplied.
            return null;
        }
    }
}
