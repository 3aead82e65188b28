using System;
using TalvoNix.JobServices;

namespace TalvoNix.UnitConversionServices {
	/// <summary>
	/// A kind of measurement that units of measure belong to
	/// </summary>
	public class MeasurementType : BusinessObject {
		#region Constants
		public const string Torque = "Torque";
		public const string Weight = "Weight";
		public const string Area = "Area";
		public const string Length = "Length";
		public const string Unit = "Unit";
		public const string Volume = "Volume";
		/// <summary>
		/// The stored value contains a space and differs from the constant's identifier. Match
		/// names against "Liquid Volume", not "LiquidVolume".
		/// </summary>
		public const string LiquidVolume = "Liquid Volume";
		public const string Power = "Power";
		public const string DepthLength = "Depth Length";

		#endregion

		#region Constructors
		/// <summary>
		/// This constructor is used by the business object factory to create instances
		/// </summary>
		protected internal MeasurementType() { }

		/// <summary>
		/// Creates a new record and inserts it into the database
		/// </summary>
		/// <param name="job">the job</param>
		/// <param name="factory">the factory</param>
		protected internal MeasurementType(Job job, MeasurementTypeFactory factory) : base(job, factory) { }

		/// <summary>
		/// Creates a new record and inserts it into the database
		/// </summary>
		/// <param name="job">the job</param>
		/// <param name="name">the name</param>
		/// <param name="factory">the factory</param>
		protected internal MeasurementType(Job job, string name, MeasurementTypeFactory factory) : base(job, factory) {
			// Name is declared read-only in its column attribute, so it is set directly here, when
			// the record is created.
			this.SetColumnValueDirect("Name", name);
		}

		/// <summary>
		/// Creates a new record and inserts it into the database
		/// </summary>
		/// <param name="job">the job</param>
		/// <param name="columnValues">The column values</param>
		/// <param name="factory">the factory</param>
		protected internal MeasurementType(Job job, object[] columnValues, MeasurementTypeFactory factory) : base(job, columnValues, factory) { }

		#endregion

		#region Public Methods
		/// <summary>
		/// Gets the type of the record dialog that corresponds to this business object type. If none, then returns null.
		/// </summary>
		/// <returns>the type of the record dialog that corresponds to this business object type</returns>
		public override Type GetRecordDialogType() {
			// Measurement types have no record dialog.
			return null;
		}

		/// <summary>
		/// Gets a business object of this type with the same natural key (or a new one if a matching instance does not already exist).
		/// </summary>
		/// <param name="job">the job of the business object instance to be returned (cross-job business objects workflow only, e.g., for getting a dev's table)</param>
		/// <param name="parent">the "parent"</param>
		/// <returns>a business object of this type with the same natural key</returns>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent) {
			// Name is the unique column, so it serves as the natural key when looking up the
			// matching measurement type in the given job. The parent is not consulted.
			return MeasurementTypeFactory.GetFactory().GetMeasurementType(job, this.Name);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets and sets the Name property
		/// </summary>
		[DatabaseColumn("Name", System.Data.SqlDbType.NVarChar, 50, IsReadOnly=true, HumanReadableIndex=0, IsDisplayField=true, IsUnique=true, IsLocalized=true)]
		public string Name {
			get {
				return GetColumnString("Name");
			}
			set {
				SetColumnValueDirect("Name", value);
			}
		}


		/// <summary>
		/// Gets and sets the Base Name property
		/// </summary>
		[DatabaseColumn("BaseName", System.Data.SqlDbType.NVarChar, 50, HumanReadableIndex = -1, IsNullAllowed = false)]
		public string BaseName {
			get {
				// The BaseName column does not allow null.
				return GetColumnString("BaseName");
			}
			set {
				SetColumnValueDirect("BaseName", value);
			}
		}

		/// <summary>
		/// Gets if this measurement type is a plain old unit
		/// </summary>
		public bool IsUnit {
			get {
				// The comparison ignores case, so a Name of "unit" or "UNIT" also counts as a
				// plain unit. A null Name compares as unequal and gives false.
				return string.Compare(Unit, this.Name, true) == 0;
			}
		}
		#endregion

	}
}
