/*
 * Maps one published currency record to its database columns, exposing each column as a typed
 * property that reads through the BusinessObject column getters and writes through
 * SetColumnValueDirect. As an ICurrency it carries a name, conversion rate, code and
 * number-formatting settings, and it refers to its published job by both PublishedJobCode and
 * PublishedJobUID.
 */
using System;
using System.Data;

using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	public class PublishedCurrency : BusinessObject, ICurrency
	{
		#region constructors
		protected internal PublishedCurrency() : base() { }
		/// <summary>
		/// All constructors are protected internal and two take a PublishedCurrencyFactory, which
		/// is handed on to the base class; the columnValues overload passes an array of column
		/// values to the base.
		/// </summary>
		protected internal PublishedCurrency(Job job, PublishedCurrencyFactory factory) : base(job, factory) { }
		protected internal PublishedCurrency(Job job, object[] columnValues, PublishedCurrencyFactory factory) : base(job, columnValues, factory) { }
		#endregion

		/// <summary>
		/// Returns null, so no record dialog type is supplied for this object.
		/// </summary>
		public override Type GetRecordDialogType() { return null; }
		#region fields
		/// <summary>
		/// Empty override, so creating a currency sets no column values of its own.
		/// </summary>
		protected override void SetDefaultValues() { }
		#endregion

		#region properties
		[DatabaseColumn("PublishedJobCode", SqlDbType.NVarChar, 200)]
		public string PublishedJobCode
		{
			get { return GetColumnString("PublishedJobCode"); }
			set { SetColumnValueDirect("PublishedJobCode", value); }
		}
		[DatabaseColumn("PublishedJobUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid PublishedJobUID
		{
			get { return GetColumnGuid("PublishedJobUID"); }
			// The Guid is passed through ConvertGuid before storage, whereas the other setters
			// store the value exactly as given.
			set { SetColumnValueDirect("PublishedJobUID", ConvertGuid(value)); }
		}
		[DatabaseColumn("Name", SqlDbType.NVarChar, 400, IsDisplayField = true)]
		public string Name
		{
			get { return GetColumnString("Name"); }
			set { SetColumnValueDirect("Name", value); }
		}

		[DatabaseColumn("ConversionRate", SqlDbType.Float, 8, DecimalPrecision = UserInterface.DecimalPrecision.CostSummary)]
		public double ConversionRate
		{
			get { return GetColumnDouble("ConversionRate"); }
			set { SetColumnValueDirect("ConversionRate", value); }
		}
		/// <summary>
		/// Code allows at most three characters and is the only column here declared with
		/// IsNullAllowed = false.
		/// </summary>
		[DatabaseColumn("Code", SqlDbType.NVarChar, 3, IsNullAllowed = false)]
		public string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}

		[DatabaseColumn("PositiveValuePattern", SqlDbType.Int, 4)]
		public int PositiveValuePattern
		{
			get { return GetColumnInt("PositiveValuePattern"); }
			set { SetColumnValueDirect("PositiveValuePattern", value); }
		}
		[DatabaseColumn("NegativeValuePattern", SqlDbType.Int, 4)]
		public int NegativeValuePattern
		{
			get { return GetColumnInt("NegativeValuePattern"); }
			set { SetColumnValueDirect("NegativeValuePattern", value); }
		}
		/// <summary>
		/// Both separator columns are declared one character long but set SkipLengthCheck.
		/// </summary>
		[DatabaseColumn("DecimalSeparator", SqlDbType.NVarChar, 1, SkipLengthCheck = true)]
		public string DecimalSeparator
		{
			get { return GetColumnString("DecimalSeparator"); }
			set { SetColumnValueDirect("DecimalSeparator", value); }
		}
		[DatabaseColumn("DigitGroupingSeparator", SqlDbType.NVarChar, 1, SkipLengthCheck = true)]
		public string DigitGroupingSeparator
		{
			get { return GetColumnString("DigitGroupingSeparator"); }
			set { SetColumnValueDirect("DigitGroupingSeparator", value); }
		}
		[DatabaseColumn("DigitGroupSize", SqlDbType.Int, 4)]
		public int DigitGroupSize
		{
			get { return GetColumnInt("DigitGroupSize"); }
			set { SetColumnValueDirect("DigitGroupSize", value); }
		}
		#endregion
	}
}
