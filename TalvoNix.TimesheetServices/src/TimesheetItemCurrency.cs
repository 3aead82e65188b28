/*
 * A stored business object that holds one currency's display and conversion settings, tied to a
 * job code and a job UID. Each property reads or writes the database column named in its
 * DatabaseColumn attribute through the base class's column accessors. Refresh copies all ten
 * values from a PublishedCurrency inside one batch operation on the factory. The constructor that
 * takes a PublishedCurrency does the same when it is given one.
 */
using System;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices
{
	public class TimesheetItemCurrency : BusinessObject, ICurrency
	{
		#region Constructors (4)

		protected internal TimesheetItemCurrency()
		{
		}

		protected internal TimesheetItemCurrency(Job job, TimesheetItemCurrencyFactory factory)
			: base(job, factory)
		{
		}

		/// <summary>
		/// Copies the published currency's values only when pc is not null; otherwise the columns
		/// keep whatever the base constructor gives them.
		/// </summary>
		protected internal TimesheetItemCurrency(Job job, PublishedCurrency pc, TimesheetItemCurrencyFactory factory)
			: base(job, factory)
		{
			if (pc != null)
			{
				Refresh(pc);
			}
		}

		/// <summary>
		/// Builds the object from column values that were already read, as the factory does for
		/// existing rows.
		/// </summary>
		protected internal TimesheetItemCurrency(Job job, object[] columnValues, TimesheetItemCurrencyFactory factory)
			: base(job, columnValues, factory)
		{
		}
		#endregion Constructors

		#region Methods (4)

		// Public Methods (2) 

		public override System.Type GetRecordDialogType()
		{
			return null;
		}


		/// <summary>
		/// Empty, so a newly created currency gets no default column values from this class.
		/// </summary>
		protected override void SetDefaultValues()
		{
		}


		/// <summary>
		/// pc must not be null, because each of its properties is read. Its PublishedJobCode and
		/// PublishedJobUID are stored as JobCode and JobUID.
		/// </summary>
		public void Refresh(PublishedCurrency pc)
		{
			SetValues(
                 pc.PublishedJobCode,
				 pc.PublishedJobUID,
				 pc.Name,
				 pc.ConversionRate,
				 pc.Code,
				 pc.DecimalSeparator,
				 pc.DigitGroupingSeparator,
				 pc.PositiveValuePattern,
				 pc.NegativeValuePattern,
				 pc.DigitGroupSize
				 );
		}

		// Private Methods (1) 

		private void SetValues(
            string jobCode,
            Guid jobUID,
			string name,
			double conversionRate,
			string code,
			string decimalSeparator,
            string digitGroupSeparator,
			int positiveValuePattern,
			int negativeValuePattern,
			int digitGroupSize
			)
		{
			// The ten writes are wrapped in a batch on the factory for this job. The finally block
			// ends the batch even if a write throws, so a failed copy does not leave the batch
			// open.
			try
			{
				mFactory.BeginBatchOperation(mJob);
                SetColumnValueDirect("JobCode", jobCode);
                SetColumnValueDirect("JobUID", jobUID);
				SetColumnValueDirect("Name", name);
				SetColumnValueDirect("ConversionRate", conversionRate);
				SetColumnValueDirect("Code", code);
				SetColumnValueDirect("DecimalSeparator", decimalSeparator);
				SetColumnValueDirect("DigitGroupingSeparator", digitGroupSeparator);
				SetColumnValueDirect("PositiveValuePattern", positiveValuePattern);
				SetColumnValueDirect("NegativeValuePattern", negativeValuePattern);
				SetColumnValueDirect("DigitGroupSize", digitGroupSize);
			}
			finally
			{
				mFactory.EndBatchOperation(mJob);
			}
		}

		#endregion Methods

		#region Properties (10)

		//------------------------------
		// Public Properties 
		//------------------------------

		[DatabaseColumn("JobCode", SqlDbType.NVarChar, 200)]
		public string JobCode
		{
			get
			{
				return GetColumnString("JobCode");
			}
			set
			{
                SetColumnValueDirect("JobCode", value);
			}
		}

		[DatabaseColumn("JobUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid JobUID
		{
			get
			{
				return GetColumnGuid("JobUID");
			}
			set
			{
				SetColumnValueDirect("JobUID", value);
			}
		}

		[DatabaseColumn("Name", SqlDbType.NVarChar, 50, IsDisplayField = true)]
		public string Name
		{
			get
			{
				return GetColumnString("Name");
			}
			set
			{
				SetColumnValueDirect("Name", value);
			}
		}

		[DatabaseColumn("ConversionRate", SqlDbType.Float, 8,
			DecimalPrecision = DecimalPrecision.Conversion)]
		public double ConversionRate
		{
			get
			{
				return GetColumnDouble("ConversionRate");
			}
			set
			{
                SetColumnValueDirect("ConversionRate", value);
			}
		}

		/// <summary>
		/// At most three characters, and null is not allowed.
		/// </summary>
		[DatabaseColumn("Code", SqlDbType.NVarChar, 3, IsNullAllowed = false)]
		public string Code
		{
			get
			{
				return GetColumnString("Code");
			}
			set
			{
                SetColumnValueDirect("Code", value);
			}
		}

		[DatabaseColumn("PositiveValuePattern", SqlDbType.Int, 4)]
		public int PositiveValuePattern
		{
			get
			{
				return GetColumnInt("PositiveValuePattern");
			}
			set
			{
                SetColumnValueDirect("PositiveValuePattern", value);
			}
		}

		[DatabaseColumn("NegativeValuePattern", SqlDbType.Int, 4)]
		public int NegativeValuePattern
		{
			get
			{
				return GetColumnInt("NegativeValuePattern");
			}
			set
			{
                SetColumnValueDirect("NegativeValuePattern", value);
			}
		}

		/// <summary>
		/// Declared one character long, with the length check skipped.
		/// </summary>
		[DatabaseColumn("DecimalSeparator", SqlDbType.NVarChar, 1,
			SkipLengthCheck = true)]
		public string DecimalSeparator
		{
			get
			{
				return GetColumnString("DecimalSeparator");
			}
			set
			{
                SetColumnValueDirect("DecimalSeparator", value);
			}
		}

		[DatabaseColumn("DigitGroupingSeparator", SqlDbType.NVarChar, 1,
			SkipLengthCheck = true)]
		public string DigitGroupingSeparator
		{
			get
			{
				return GetColumnString("DigitGroupingSeparator");
			}
			set
			{
                SetColumnValueDirect("DigitGroupingSeparator", value);
			}
		}

		[DatabaseColumn("DigitGroupSize", SqlDbType.Int, 4)]
		public int DigitGroupSize
		{
			get
			{
				return GetColumnInt("DigitGroupSize");
			}
			set
			{
                SetColumnValueDirect("DigitGroupSize", value);
			}
		}

		#endregion Properties
	}
}
