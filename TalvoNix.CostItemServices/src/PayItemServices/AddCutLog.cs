/*
 * Records one change to a job's data as a row: who made it and when, which table, row and property
 * changed, the old and new values as text, and old and new figures for target price, man hours and
 * equipment hours, plus optional CBS tags. Stored columns are read and written through the base
 * class with the GetColumn methods and SetColumnValueDirect, while columns marked IsDatabaseColumn
 * = false are computed on each read. Most computed money columns read a companion cost record that
 * the logging constructor creates and that the Cost property fetches from AddCutLogCostFactory on
 * every access. Every Diff column subtracts the old figure from the new one. The cost record
 * follows this entry through currency linking and deletion, and the choices for the assignment and
 * status columns are limited by a filter built from the job's registered factory and field.
 */
using System;
using System.Collections;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices
{
	/// <summary>
	/// Business object class for the AddCutLog.
	/// </summary>	
	public class AddCutLog : BusinessObject
	{
		//constructors 
		protected internal AddCutLog(){//default constructor.
		}

		/// <summary>
		/// Rebuilds an entry from column values already loaded for the job.
		/// </summary>
		protected internal AddCutLog(Job job, object[] columnValues, AddCutLogFactory factory)
			: base(job, columnValues, factory) {
		}

		/// <summary>
		/// Builds a new log entry for one change. Every column is filled from the arguments before
		/// the cost record is created, so the cost factory sees a fully populated entry when it
		/// receives this object.
		/// </summary>
		protected internal AddCutLog(Job job, int changeNumber,
			string username, DateTime time, string table, string descriptor, string property, AddCutLogFactory.ChangeInfo oldInfo,
			AddCutLogFactory.ChangeInfo newInfo, string notes, AddCutLogFactory.CBSTags cbsTags, AddCutLogFactory factory)
			: base(job, factory) {

			// The change number is stored as given, with no check here. It is the second part of
			// the HiddenSort key, so it only decides the order between entries that share the same
			// ChangedAt time.
			SetColumnValueDirect("ChangeNumber", changeNumber);
			// The user name goes into an NVarChar column declared with length 50 by its attribute.
			// Nothing in this constructor trims or checks the length before storing it.
			SetColumnValueDirect("ChangedBy", username);
			// The time is stored with its full tick value, not just the date, and HiddenSort reads
			// those ticks. Two changes made a moment apart therefore keep their order even within
			// the same day.
			SetColumnValueDirect("ChangedAt", time);
			// The table is kept as plain text in an NVarChar column of length 50, so the entry
			// holds a name rather than a link to the table's records.
			SetColumnValueDirect("TableName", table);
			// The descriptor is stored as text of up to 400 characters by its attribute. No lookup
			// or validation is made against the record it describes.
			SetColumnValueDirect("UniqueDescriptor", descriptor);
			// The property argument is stored as text as well, so TableName, UniqueDescriptor and
			// Property are all plain strings that a reader can show without loading the changed
			// object.
			SetColumnValueDirect("Property", property);
			// The old and new values are stored as text, so any type of property fits the same
			// NVarChar column.
			SetColumnValueDirect("OldPropertyValue", ConvertPropertyValue(oldInfo.mColumnValue));
			// The new value goes through the same conversion as the old one. Both columns
			// therefore share one text form, and a null or empty date on either side becomes
			// DBNull in the same way.
			SetColumnValueDirect("NewPropertyValue", ConvertPropertyValue(newInfo.mColumnValue));
			// Only the old target price is scaled by the old info's factor for the job; the new
			// price is stored as given. For example, an old price of 1000 with a factor of 1.1 is
			// stored as 1100. Keep this in mind before comparing the two columns or changing
			// either side.
			SetColumnValueDirect("OldTargetPrice", oldInfo.mTargetPrice * oldInfo.GetFactor(mJob));
			// The new target price is copied straight from newInfo; GetFactor is not called for
			// this side. DiffTargetPrice subtracts the stored old price from this value as they
			// stand.
			SetColumnValueDirect("NewTargetPrice", newInfo.mTargetPrice);
			// The man hours on both sides are copied unchanged. DiffManHours and the total man
			// hours columns later compute from these stored values, not from the cost record.
			SetColumnValueDirect("OldManHours", oldInfo.mManHours);
			// Stored for the new side in the same way; a caller passing 0 here stores 0, which
			// then counts in the totals like any other number.
			SetColumnValueDirect("NewManHours", newInfo.mManHours);
			// Maintenance man hours are kept apart from the regular hours. OldTotalManHours adds
			// the two old columns together when it is read.
			SetColumnValueDirect("OldManHoursMaintenance", oldInfo.mManHoursMaintenance);
			// The new maintenance hours feed NewTotalManHours and DiffManHoursMaintenance.
			SetColumnValueDirect("NewManHoursMaintenance", newInfo.mManHoursMaintenance);
			// Equipment hours are stored for the old side and are not added to any man hours
			// total.
			SetColumnValueDirect("OldEquipHours", oldInfo.mEquipHours);
			// The new equipment hours are stored as given, and DiffEquipHours subtracts the old
			// value from them.
			SetColumnValueDirect("NewEquipHours", newInfo.mEquipHours);
			// Notes are copied from the argument. The Notes column has no IsReadOnly flag in its
			// attribute, so the text can be edited after the entry is made.
			SetColumnValueDirect("Notes", notes);
			// The job status is always taken from the old side of the change.
			SetColumnValueDirect("JobStatus", oldInfo.mJobStatus);
			// Flagged as a cost item change when either the old or the new side is one, so a
			// change from or to a cost item is caught both ways.
			SetColumnValueDirect("IsCostItemChange", oldInfo.mIsCostItemChange || newInfo.mIsCostItemChange);

			// The cost record is created here, after the change columns are set and before the CBS
			// tags. Every cost, profit and billing property below reads from this record through
			// the Cost property. DeleteEx removes it again.
			AddCutLogCostFactory.GetFactory().CreateAddCutLogCost(job, this, oldInfo, newInfo);
			// With no tags supplied, all CBS tag and user-defined columns are left unset rather
			// than cleared.
			if (cbsTags != null) {
				// Each of the 25 tag fields is copied to the column with the same number, tag 1 to
				// CBSUserTag1 up to tag 25 to CBSUserTag25.
				SetColumnValueDirect("CBSUserTag1", cbsTags.mTag1);
				SetColumnValueDirect("CBSUserTag2", cbsTags.mTag2);
				SetColumnValueDirect("CBSUserTag3", cbsTags.mTag3);
				SetColumnValueDirect("CBSUserTag4", cbsTags.mTag4);
				SetColumnValueDirect("CBSUserTag5", cbsTags.mTag5);
				SetColumnValueDirect("CBSUserTag6", cbsTags.mTag6);
				SetColumnValueDirect("CBSUserTag7", cbsTags.mTag7);
				SetColumnValueDirect("CBSUserTag8", cbsTags.mTag8);
				SetColumnValueDirect("CBSUserTag9", cbsTags.mTag9);
				SetColumnValueDirect("CBSUserTag10", cbsTags.mTag10);
				SetColumnValueDirect("CBSUserTag11", cbsTags.mTag11);
				SetColumnValueDirect("CBSUserTag12", cbsTags.mTag12);
				SetColumnValueDirect("CBSUserTag13", cbsTags.mTag13);
				SetColumnValueDirect("CBSUserTag14", cbsTags.mTag14);
				SetColumnValueDirect("CBSUserTag15", cbsTags.mTag15);
				SetColumnValueDirect("CBSUserTag16", cbsTags.mTag16);
				SetColumnValueDirect("CBSUserTag17", cbsTags.mTag17);
				SetColumnValueDirect("CBSUserTag18", cbsTags.mTag18);
				SetColumnValueDirect("CBSUserTag19", cbsTags.mTag19);
				SetColumnValueDirect("CBSUserTag20", cbsTags.mTag20);
				SetColumnValueDirect("CBSUserTag21", cbsTags.mTag21);
				SetColumnValueDirect("CBSUserTag22", cbsTags.mTag22);
				SetColumnValueDirect("CBSUserTag23", cbsTags.mTag23);
				SetColumnValueDirect("CBSUserTag24", cbsTags.mTag24);
				SetColumnValueDirect("CBSUserTag25", cbsTags.mTag25);
				// The 15 user-defined fields are copied one to one by number in the same way,
				// after all tag columns are set.
				SetColumnValueDirect("CBSUserDefined1", cbsTags.mUserDefined1);
				SetColumnValueDirect("CBSUserDefined2", cbsTags.mUserDefined2);
				SetColumnValueDirect("CBSUserDefined3", cbsTags.mUserDefined3);
				SetColumnValueDirect("CBSUserDefined4", cbsTags.mUserDefined4);
				SetColumnValueDirect("CBSUserDefined5", cbsTags.mUserDefined5);
				SetColumnValueDirect("CBSUserDefined6", cbsTags.mUserDefined6);
				SetColumnValueDirect("CBSUserDefined7", cbsTags.mUserDefined7);
				SetColumnValueDirect("CBSUserDefined8", cbsTags.mUserDefined8);
				SetColumnValueDirect("CBSUserDefined9", cbsTags.mUserDefined9);
				SetColumnValueDirect("CBSUserDefined10", cbsTags.mUserDefined10);
				SetColumnValueDirect("CBSUserDefined11", cbsTags.mUserDefined11);
				SetColumnValueDirect("CBSUserDefined12", cbsTags.mUserDefined12);
				SetColumnValueDirect("CBSUserDefined13", cbsTags.mUserDefined13);
				SetColumnValueDirect("CBSUserDefined14", cbsTags.mUserDefined14);
				SetColumnValueDirect("CBSUserDefined15", cbsTags.mUserDefined15);
			}
		}

		/// <summary>
		/// Turns a property value into the text stored in the old and new value columns. Null and
		/// the data layer's empty date both become DBNull, so an unset date shows as empty instead
		/// of as a formatted sentinel date. Any other value is stored through its own ToString,
		/// which formats dates and numbers using the current culture.
		/// </summary>
		private object ConvertPropertyValue(object propertyValue)
		{
			// The null test runs first, so Equals is never called on a null reference. Equals then
			// compares by value, so a boxed date equal to the data layer's empty date matches even
			// though it is a different object.
			if(propertyValue == null || propertyValue.Equals(DataAccessManager.EmptyDateTime)) {
				// DBNull is the value the data layer uses for an empty column, so the value column
				// is left empty instead of holding text.
				return Convert.DBNull;
			}
			else {
				// The returned text is stored in an NVarChar column declared with length 400.
				// Nothing here shortens longer text before it is stored.
				return propertyValue.ToString();
			}
		}
		/// <summary>
		/// Names the dialog type used to show one log entry. Only the type is returned; no dialog
		/// object is created here.
		/// </summary>
		public override Type GetRecordDialogType()
		{
			// The type is referred to by its full name, including the GUI namespace.
			return typeof(TalvoNix.PayItemServices.GUI.AddCutLogRecordDialog);
		}

		/// <summary>
		/// The job's default currency is assigned before the base defaults run.
		/// </summary>
		protected override void SetDefaultValues()
		{
			// The default currency comes from this entry's job and is cast to ICurrency. An
			// explicit cast like this throws InvalidCastException if the factory returns an object
			// of another type.
			Currency = (ICurrency)CurrencyFactory.GetFactory().GetDefaultCurrency(mJob);

			// Because the base call runs last, any value the base defaults set would win over the
			// currency assigned above.
			base.SetDefaultValues();
		}

		/// <summary>
		/// The cost record is linked for currency, so that a currency change on this entry also
		/// applies to its cost figures.
		/// </summary>
		protected override System.Collections.ArrayList GetCurrencyLinkedObjects()
		{
			// The cost record is the only linked object.
			return new System.Collections.ArrayList(new BusinessObject[] { Cost });
		}

		/// <summary>
		/// Deleting an entry also deletes its cost record, passing this entry as the caller. The
		/// null check covers entries that have no cost record.
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			// The Cost property runs a factory lookup each time it is read, so the record is
			// looked up twice here: once for the null test and once for the Delete call.
			if(Cost != null)
				Cost.Delete(this, true);

			// Nothing further is returned to the caller of the delete.
			return null;
		}

		/// <summary>
		/// The attribute marks ChangedBy as read-only, but the property still has a public setter
		/// that writes the column directly through SetColumnValueDirect.
		/// </summary>
		[DatabaseColumn("ChangedBy", SqlDbType.NVarChar, 50, HumanReadableIndex = (float)0.5, IsReadOnly = true)]
		public string ChangedBy {
			get {
				// Returns the stored user name as read from the column by the base class.
				return GetColumnString("ChangedBy");
			}
			set {
				// Writes the value straight into the column without any conversion, unlike the
				// user tag UID setters further down.
				SetColumnValueDirect("ChangedBy", value);
			}
		}


		/// <summary>
		/// ChangedAt is a stored DateTime column and, through HiddenSort, the main sort key of the
		/// log.
		/// </summary>
		[DatabaseColumn("ChangedAt", SqlDbType.DateTime, 8, HumanReadableIndex = 1.0F, IsReadOnly = true)]
		public DateTime ChangedAt {
			get {
				// The base class returns the stored time, including its time of day, which
				// HiddenSort relies on.
				return GetColumnDateTime("ChangedAt");
			}
			set {
				// Changing this value also changes the HiddenSort key on its next read, since that
				// key is not stored.
				SetColumnValueDirect("ChangedAt", value);
			}
		}


		/// <summary>
		/// Read-only text column of length 50 holding the table named by the logging constructor.
		/// </summary>
		[DatabaseColumn("TableName", SqlDbType.NVarChar, 50, HumanReadableIndex = 2.0F, IsReadOnly = true)]
		public string TableName {
			get {
				// Returns the stored table name.
				return GetColumnString("TableName");
			}
			set {
				SetColumnValueDirect("TableName", value);
			}
		}


		/// <summary>
		/// Stored text column of length 400 for the descriptor passed to the logging constructor.
		/// </summary>
		[DatabaseColumn("UniqueDescriptor", SqlDbType.NVarChar, 400, HumanReadableIndex = 3.0F, IsReadOnly = true)]
		public string UniqueDescriptor {
			get {
				// Returns the stored descriptor as text.
				return GetColumnString("UniqueDescriptor");
			}
			set {
				SetColumnValueDirect("UniqueDescriptor", value);
			}
		}


		/// <summary>
		/// Stored text column of length 400 for the name of the changed property.
		/// </summary>
		[DatabaseColumn("Property", SqlDbType.NVarChar, 400, HumanReadableIndex = 4.0F, IsReadOnly = true)]
		public string Property {
			get {
				// Returns the stored property name.
				return GetColumnString("Property");
			}
			set {
				SetColumnValueDirect("Property", value);
			}
		}


		/// <summary>
		/// Holds the text produced by ConvertPropertyValue, or DBNull when the old value was null
		/// or the empty date. What a DBNull column reads back as is decided by GetColumnString in
		/// the base class.
		/// </summary>
		[DatabaseColumn("OldPropertyValue", SqlDbType.NVarChar, 400, HumanReadableIndex = 5.0F, IsReadOnly = true)]
		public string OldPropertyValue {
			get {
				// Returns the stored old value as a string; the original type of the value is not
				// kept.
				return GetColumnString("OldPropertyValue");
			}
			set {
				SetColumnValueDirect("OldPropertyValue", value);
			}
		}


		/// <summary>
		/// Holds the new value in the same text form and with the same DBNull rule as
		/// OldPropertyValue.
		/// </summary>
		[DatabaseColumn("NewPropertyValue", SqlDbType.NVarChar, 400, HumanReadableIndex = 6.0F, IsReadOnly = true)]
		public string NewPropertyValue {
			get {
				// Returns the stored new value as a string.
				return GetColumnString("NewPropertyValue");
			}
			set {
				SetColumnValueDirect("NewPropertyValue", value);
			}
		}

		/// <summary>
		/// Currency is required on every entry. Its editor is enabled through the
		/// IsCurrencyUIDEnabled property.
		/// </summary>
		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 6.1F, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsNullAllowed = false, EnablingProperty = "IsCurrencyUIDEnabled", IsCurrencyColumn = true, IsReadOnly = true)]
		public override Guid CurrencyUID {
			// Returns the currency key. The money columns in this class carry ViewDependentColumn
			// with ViewDependency.Currency, and this column is the one the attribute flags with
			// IsCurrencyColumn.
			get {
				return GetColumnGuid("CurrencyUID");
			}
			set {
				// Writes the key directly. GetCurrencyLinkedObjects names the cost record as
				// linked, so currency changes on this entry are meant to carry to it through the
				// base class.
				SetColumnValueDirect("CurrencyUID", value);
			}
		}

		/// <summary>
		/// OldTargetPrice is a stored column, unlike most money columns below it, which set
		/// IsDatabaseColumn = false and are computed from the cost record.
		/// </summary>
		[DatabaseColumn("OldTargetPrice", SqlDbType.Float, 8, HumanReadableIndex = 19.0F, IsReadOnly = true, IsCaptionDynamic = true,DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldTargetPrice", ViewDependency.Currency)]
		public double OldTargetPrice {
			get {
				// Returns the stored old price, which already includes the factor applied by the
				// logging constructor.
				return GetColumnDouble("OldTargetPrice");
			}
			set {
				SetColumnValueDirect("OldTargetPrice", value);
			}
		}


		/// <summary>
		/// NewTargetPrice is also stored, and its HumanReadableIndex of 19.01 places it just after
		/// the old price at 19.0.
		/// </summary>
		[DatabaseColumn("NewTargetPrice", SqlDbType.Float, 8, HumanReadableIndex = 19.01F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewTargetPrice", ViewDependency.Currency)]
		public double NewTargetPrice {
			get {
				// Returns the new price as stored by the logging constructor.
				return GetColumnDouble("NewTargetPrice");
			}
			set {
				SetColumnValueDirect("NewTargetPrice", value);
			}
		}
		/// <summary>
		/// Computed, not stored, because IsDatabaseColumn is false. Its SummaryFormat {0:C} formats
		/// a summary of the column as currency.
		/// </summary>
		[DatabaseColumn("DiffTargetPrice", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.02F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffTargetPrice", ViewDependency.Currency)]
		public double DiffTargetPrice {
			get {
				// New minus old, so an increase is positive. For example, an old price of 1000 and
				// a new price of 1200 give 200.
				return NewTargetPrice - OldTargetPrice;
			}
		}
		/// <summary>
		/// The cost record is looked up from the factory on every access. This class keeps no
		/// cached reference, so each derived getter below repeats the lookup.
		/// </summary>
		public AddCutLogCost Cost {
			// GetAddCutLogCost receives the job and this entry. If it returns null, every property
			// below that reads a value from Cost throws NullReferenceException, while DeleteEx
			// checks for null first.
			get {
				return AddCutLogCostFactory.GetFactory().GetAddCutLogCost(mJob, this);
			}
		}

		/// <summary>
		/// Computed money column. Reading it calls OldDirectCost and OldIndirectCost, each of which
		/// makes its own cost record lookup.
		/// </summary>
		[DatabaseColumn("OldTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.1F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldTotalCost", ViewDependency.Currency)]
		public double OldTotalCost {
			get {
				// Total cost is direct plus indirect cost. Profit is kept out of this sum.
				return OldDirectCost + OldIndirectCost;
			}
		}

		/// <summary>
		/// Computed money column for the new side, placed after the old total by HumanReadableIndex
		/// 19.2.
		/// </summary>
		[DatabaseColumn("NewTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.2F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewTotalCost", ViewDependency.Currency)]
		public double NewTotalCost {
			get {
				// Same sum as the old total but on the new side. For example, a direct cost of 500
				// and an indirect cost of 200 give 700.
				return NewDirectCost + NewIndirectCost;
			}
		}

		/// <summary>
		/// Computed from the two totals, and through them from four cost record reads.
		/// </summary>
		[DatabaseColumn("DiffTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.21F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffTotalCost", ViewDependency.Currency)]
		public double DiffTotalCost {
			// For example, an old total of 600 + 300 = 900 and a new total of 700 + 250 = 950 give
			// 950 - 900 = 50.
			get {
				// Positive when the change raised the total cost.
				return NewTotalCost - OldTotalCost;
			}
		}

		/// <summary>
		/// Computed column that only reads the old direct cost from the cost record.
		/// </summary>
		[DatabaseColumn("OldDirectCost", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.3F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldDirectCost", ViewDependency.Currency)]
		public double OldDirectCost {
			get {
				// Passes the value through unchanged. No rounding is applied here;
				// DecimalPrecision in the attribute is declared for the column.
				return this.Cost.OldDirectCost;
			}
		}

		/// <summary>
		/// Computed column that reads the new direct cost from the cost record.
		/// </summary>
		[DatabaseColumn("NewDirectCost", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.4F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewDirectCost", ViewDependency.Currency)]
		public double NewDirectCost {
			get {
				// Passes the cost record's value through unchanged.
				return this.Cost.NewDirectCost;
			}
		}

		/// <summary>
		/// Reading this column makes two cost record lookups, one through each direct cost
		/// property.
		/// </summary>
		[DatabaseColumn("DiffDirectCost", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.41F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffDirectCost", ViewDependency.Currency)]
		public double DiffDirectCost {
			get {
				// New minus old direct cost.
				return NewDirectCost - OldDirectCost;
			}
		}

		/// <summary>
		/// Computed column that reads the old indirect cost from the cost record.
		/// </summary>
		[DatabaseColumn("OldIndirectCost", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.5F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldIndirectCost", ViewDependency.Currency)]
		public double OldIndirectCost {
			get {
				// Passes the value through unchanged. This figure is one of the two parts of
				// OldTotalCost.
				return this.Cost.OldIndirectCost;
			}
		}

		/// <summary>
		/// Computed column that reads the new indirect cost from the cost record.
		/// </summary>
		[DatabaseColumn("NewIndirectCost", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.6F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewIndirectCost", ViewDependency.Currency)]
		public double NewIndirectCost {
			get {
				// Passes the value through; it is one of the two parts of NewTotalCost.
				return this.Cost.NewIndirectCost;
			}
		}

		/// <summary>
		/// For example, an old indirect cost of 300 and a new one of 250 give -50, a drop.
		/// </summary>
		[DatabaseColumn("DiffIndirectCost", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.61F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffIndirectCost", ViewDependency.Currency)]
		public double DiffIndirectCost {
			get {
				// New minus old indirect cost.
				return NewIndirectCost - OldIndirectCost;
			}
		}

		/// <summary>
		/// Computed column for the old profit. Profit is shown on its own and is not part of
		/// OldTotalCost.
		/// </summary>
		[DatabaseColumn("OldProfit", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.7F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldProfit", ViewDependency.Currency)]
		public double OldProfit {
			get {
				// Passes the cost record's old profit through unchanged.
				return this.Cost.OldProfit;
			}
		}

		/// <summary>
		/// Computed column for the new profit, read from the cost record.
		/// </summary>
		[DatabaseColumn("NewProfit", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.8F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewProfit", ViewDependency.Currency)]
		public double NewProfit {
			get {
				// Passes the cost record's new profit through unchanged.
				return this.Cost.NewProfit;
			}
		}

		/// <summary>
		/// For example, an old profit of 100 and a new profit of 150 give 50.
		/// </summary>
		[DatabaseColumn("DiffProfit", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 19.81F, IsReadOnly = true, IsCaptionDynamic = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffProfit", ViewDependency.Currency)]
		public double DiffProfit {
			get {
				// New minus old profit.
				return NewProfit - OldProfit;
			}
		}

		/// <summary>
		/// Billing money columns set no IsCaptionDynamic, unlike the non-billing price and cost
		/// columns above, which set it to true.
		/// </summary>
		[DatabaseColumn("OldTargetPriceBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.0F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldTargetPriceBilling", ViewDependency.Currency)]
		public double OldTargetPriceBilling {
			get {
				// The billing target price is the sum of direct cost, indirect cost and profit at
				// billing figures. For example, 600 + 300 + 100 = 1000. It reads the cost record
				// three times.
				return this.Cost.OldDirectCostBilling + this.Cost.OldIndirectCostBilling + this.Cost.OldProfitBilling;
			}
		}

		/// <summary>
		/// Computed column for the new billing target price, placed after the old one by
		/// HumanReadableIndex 20.01.
		/// </summary>
		[DatabaseColumn("NewTargetPriceBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.01F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewTargetPriceBilling", ViewDependency.Currency)]
		public double NewTargetPriceBilling {
			get {
				// Uses the same sum as the old billing price, applied to the new figures, so the
				// two stay comparable.
				return this.Cost.NewDirectCostBilling + this.Cost.NewIndirectCostBilling + this.Cost.NewProfitBilling;
			}
		}

		/// <summary>
		/// For example, an old billing price of 1000 and a new one of 1100 give 100. Reading it
		/// makes six cost record lookups, three for each side.
		/// </summary>
		[DatabaseColumn("DiffTargetPriceBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.02F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffTargetPriceBilling", ViewDependency.Currency)]
		public double DiffTargetPriceBilling {
			get {
				// New minus old billing target price.
				return NewTargetPriceBilling - OldTargetPriceBilling;
			}
		}

		/// <summary>
		/// Computed column for the old billing total cost.
		/// </summary>
		[DatabaseColumn("OldTotalCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.1F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldTotalCostBilling", ViewDependency.Currency)]
		public double OldTotalCostBilling {
			get {
				// The billing total cost excludes billing profit, the same way the plain total
				// cost excludes profit.
				return OldDirectCostBilling + OldIndirectCostBilling;
			}
		}

		/// <summary>
		/// Computed column for the new billing total cost.
		/// </summary>
		[DatabaseColumn("NewTotalCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.2F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewTotalCostBilling", ViewDependency.Currency)]
		public double NewTotalCostBilling {
			get {
				// Same two-part sum as the old billing total, on the new side. For example, 650 +
				// 320 = 970.
				return NewDirectCostBilling + NewIndirectCostBilling;
			}
		}

		/// <summary>
		/// Reading it goes through both billing totals, and through them four cost record lookups.
		/// </summary>
		[DatabaseColumn("DiffTotalCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.21F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffTotalCostBilling", ViewDependency.Currency)]
		public double DiffTotalCostBilling {
			get {
				// New minus old billing total cost.
				return NewTotalCostBilling - OldTotalCostBilling;
			}
		}

		/// <summary>
		/// Computed column that reads the old billing direct cost from the cost record.
		/// </summary>
		[DatabaseColumn("OldDirectCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.3F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldDirectCostBilling", ViewDependency.Currency)]
		public double OldDirectCostBilling {
			get {
				// Passes the value through unchanged; it is also one of the three parts of
				// OldTargetPriceBilling.
				return this.Cost.OldDirectCostBilling;
			}
		}

		/// <summary>
		/// Computed column that reads the new billing direct cost from the cost record.
		/// </summary>
		[DatabaseColumn("NewDirectCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.4F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewDirectCostBilling", ViewDependency.Currency)]
		public double NewDirectCostBilling {
			get {
				// Passes the value through unchanged.
				return this.Cost.NewDirectCostBilling;
			}
		}

		/// <summary>
		/// New minus old billing direct cost, for example 650 - 600 = 50.
		/// </summary>
		[DatabaseColumn("DiffDirectCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.41F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffDirectCostBilling", ViewDependency.Currency)]
		public double DiffDirectCostBilling {
			get {
				// New minus old billing direct cost.
				return NewDirectCostBilling - OldDirectCostBilling;
			}
		}

		/// <summary>
		/// Computed column that reads the old billing indirect cost from the cost record.
		/// </summary>
		[DatabaseColumn("OldIndirectCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.5F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldIndirectCostBilling", ViewDependency.Currency)]
		public double OldIndirectCostBilling {
			get {
				// Passes the value through unchanged.
				return this.Cost.OldIndirectCostBilling;
			}
		}

		/// <summary>
		/// Computed column that reads the new billing indirect cost from the cost record.
		/// </summary>
		[DatabaseColumn("NewIndirectCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.6F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewIndirectCostBilling", ViewDependency.Currency)]
		public double NewIndirectCostBilling {
			get {
				// Passes the value through unchanged.
				return this.Cost.NewIndirectCostBilling;
			}
		}

		/// <summary>
		/// For example, an old billing indirect cost of 300 and a new one of 320 give 20.
		/// </summary>
		[DatabaseColumn("DiffIndirectCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.61F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffIndirectCostBilling", ViewDependency.Currency)]
		public double DiffIndirectCostBilling {
			get {
				// New minus old billing indirect cost.
				return NewIndirectCostBilling - OldIndirectCostBilling;
			}
		}

		/// <summary>
		/// Computed column for the old billing profit, which is left out of OldTotalCostBilling.
		/// </summary>
		[DatabaseColumn("OldProfitBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.7F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OldProfitBilling", ViewDependency.Currency)]
		public double OldProfitBilling {
			get {
				// Passes the value through unchanged.
				return this.Cost.OldProfitBilling;
			}
		}

		/// <summary>
		/// Computed column for the new billing profit.
		/// </summary>
		[DatabaseColumn("NewProfitBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.8F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("NewProfitBilling", ViewDependency.Currency)]
		public double NewProfitBilling {
			get {
				// Passes the value through unchanged.
				return this.Cost.NewProfitBilling;
			}
		}

		/// <summary>
		/// For example, an old billing profit of 100 and a new one of 130 give 30.
		/// </summary>
		[DatabaseColumn("DiffProfitBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 20.81F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("DiffProfitBilling", ViewDependency.Currency)]
		public double DiffProfitBilling {
			get {
				// New minus old billing profit.
				return NewProfitBilling - OldProfitBilling;
			}
		}

		/// <summary>
		/// Per-index job total cost. The attribute declares 11 indices. The index is passed
		/// straight to the cost record, and this class does not check it.
		/// </summary>
		[DatabaseColumn("_JobOldTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 23.0F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_JobOldTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetJobOldTotalCost(int index) {
			// Both attributes on this method declare NumberOfIndices = 11, and the column name
			// ends in @ like every other indexed column in this class.
			return this.Cost.GetJobOldTotalCost(index);
		}

		/// <summary>
		/// Indexed column for the new side, with the same 11 declared indices as the old one.
		/// </summary>
		[DatabaseColumn("_JobNewTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 24.0F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_JobNewTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetJobNewTotalCost(int index) {
			// The index is forwarded unchanged to the cost record.
			return this.Cost.GetJobNewTotalCost(index);
		}

		/// <summary>
		/// Indexed difference column with a currency SummaryFormat, like the plain Diff money
		/// columns.
		/// </summary>
		[DatabaseColumn("_JobDiffTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 24.5F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("_JobDiffTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetJobDiffTotalCost(int index) {
			// Difference for the same index, new minus old.
			return GetJobNewTotalCost(index) - GetJobOldTotalCost(index);
		}

		/// <summary>
		/// Indexed billing total cost for the old side, with 11 declared indices.
		/// </summary>
		[DatabaseColumn("_JobOldTotalCostBilling@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 24.6F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_JobOldTotalCostBilling@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetJobOldTotalCostBilling(int index) {
			// The index is forwarded unchanged to the cost record.
			return this.Cost.GetJobOldTotalCostBilling(index);
		}

		/// <summary>
		/// Indexed billing total cost for the new side.
		/// </summary>
		[DatabaseColumn("_JobNewTotalCostBilling@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 24.7F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_JobNewTotalCostBilling@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetJobNewTotalCostBilling(int index) {
			// The index is forwarded unchanged to the cost record.
			return this.Cost.GetJobNewTotalCostBilling(index);
		}

		/// <summary>
		/// Indexed billing difference column with a currency SummaryFormat.
		/// </summary>
		[DatabaseColumn("_JobDiffTotalCostBilling@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 24.8F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("_JobDiffTotalCostBilling@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetJobDiffTotalCostBilling(int index) {
			// Difference in billing total cost for the same index, new minus old.
			return GetJobNewTotalCostBilling(index) - GetJobOldTotalCostBilling(index);
		}

		/// <summary>
		/// Read-only flag with no setter. It is set only by the logging constructor.
		/// </summary>
		[DatabaseColumn("IsCostItemChange", SqlDbType.Bit, 1, IsReadOnly = true)]
		public bool IsCostItemChange {
			// Returns the stored flag, which the logging constructor sets to true when either side
			// of the change is a cost item.
			get {
				return GetColumnBool("IsCostItemChange");
			}
		}

		/// <summary>
		/// Per-index charge-rate total cost for cost items. The attribute declares 11 indices, and
		/// the index is passed to the cost record unchecked.
		/// </summary>
		[DatabaseColumn("_CostItemOldChargeRateTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 25.0F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_CostItemOldChargeRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetCostItemOldChargeRateTotalCost(int index) {
			// The index is forwarded unchanged to the cost record.
			return this.Cost.GetCostItemOldChargeRateTotalCost(index);
		}

		/// <summary>
		/// Indexed charge-rate total for the new side, with the same 11 declared indices.
		/// </summary>
		[DatabaseColumn("_CostItemNewChargeRateTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 26.0F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_CostItemNewChargeRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetCostItemNewChargeRateTotalCost(int index) {
			// The index is forwarded unchanged to the cost record.
			return this.Cost.GetCostItemNewChargeRateTotalCost(index);
		}

		/// <summary>
		/// For example, at one index an old charge-rate total of 200 and a new one of 260 give 60.
		/// </summary>
		[DatabaseColumn("_CostItemDiffChargeRateTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 26.5F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("_CostItemDiffChargeRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetCostItemDiffChargeRateTotalCost(int index) {
			// New minus old charge-rate total for the given index.
			return GetCostItemNewChargeRateTotalCost(index) - GetCostItemOldChargeRateTotalCost(index);
		}

		/// <summary>
		/// Indexed billing-rate total for the old side, with 11 declared indices.
		/// </summary>
		[DatabaseColumn("_CostItemOldBillingRateTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 27.0F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_CostItemOldBillingRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetCostItemOldBillingRateTotalCost(int index) {
			// The index is forwarded unchanged to the cost record.
			return this.Cost.GetCostItemOldBillingRateTotalCost(index);
		}

		/// <summary>
		/// Indexed billing-rate total for the new side.
		/// </summary>
		[DatabaseColumn("_CostItemNewBillingRateTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 28.0F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_CostItemNewBillingRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetCostItemNewBillingRateTotalCost(int index) {
			// The index is forwarded unchanged to the cost record.
			return this.Cost.GetCostItemNewBillingRateTotalCost(index);
		}

		/// <summary>
		/// Indexed billing-rate difference column with a currency SummaryFormat.
		/// </summary>
		[DatabaseColumn("_CostItemDiffBillingRateTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = 11, HumanReadableIndex = 28.5F, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("_CostItemDiffBillingRateTotalCost@", ViewDependency.Currency, NumberOfIndices = 11)]
		public double GetCostItemDiffBillingRateTotalCost(int index) {
			// New minus old billing-rate total for the given index.
			return GetCostItemNewBillingRateTotalCost(index) - GetCostItemOldBillingRateTotalCost(index);
		}

		/// <summary>
		/// Stored hours column with three decimal places declared; it is not a money column, so it
		/// has no currency dependency.
		/// </summary>
		[DatabaseColumn("OldManHours", SqlDbType.Float, 8, HumanReadableIndex = 50.0F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double OldManHours {
			get {
				// Returns the stored old man hours.
				return GetColumnDouble("OldManHours");
			}
			set {
				SetColumnValueDirect("OldManHours", value);
			}
		}

		/// <summary>
		/// Stored new man hours, placed just after the old value by HumanReadableIndex 50.01.
		/// </summary>
		[DatabaseColumn("NewManHours", SqlDbType.Float, 8, HumanReadableIndex = 50.01F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double NewManHours {
			get {
				// Returns the stored new man hours.
				return GetColumnDouble("NewManHours");
			}
			set {
				SetColumnValueDirect("NewManHours", value);
			}
		}

		/// <summary>
		/// Computed column. Its SummaryFormat {0:n} formats a summary as a plain number rather than
		/// as currency.
		/// </summary>
		[DatabaseColumn("DiffManHours", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 50.02F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three, SummaryFormat = "{0:n}")]
		public double DiffManHours {
			get {
				// New minus old man hours.
				return NewManHours - OldManHours;
			}
		}

		/// <summary>
		/// Stored maintenance man hours for the old side, with three decimal places declared.
		/// </summary>
		[DatabaseColumn("OldManHoursMaintenance", SqlDbType.Float, 8, HumanReadableIndex = 51.0F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double OldManHoursMaintenance {
			get {
				// Returns the stored old maintenance hours.
				return GetColumnDouble("OldManHoursMaintenance");
			}
			set {
				SetColumnValueDirect("OldManHoursMaintenance", value);
			}
		}

		/// <summary>
		/// Stored maintenance man hours for the new side.
		/// </summary>
		[DatabaseColumn("NewManHoursMaintenance", SqlDbType.Float, 8, HumanReadableIndex = 51.01F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double NewManHoursMaintenance {
			get {
				// Returns the stored new maintenance hours.
				return GetColumnDouble("NewManHoursMaintenance");
			}
			set {
				SetColumnValueDirect("NewManHoursMaintenance", value);
			}
		}

		/// <summary>
		/// For example, 8 old maintenance hours and 10 new ones give 2.
		/// </summary>
		[DatabaseColumn("DiffManHoursMaintenance", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 51.02F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three, SummaryFormat = "{0:n}")]
		public double DiffManHoursMaintenance {
			get {
				// New minus old maintenance man hours.
				return NewManHoursMaintenance - OldManHoursMaintenance;
			}
		}

		/// <summary>
		/// Computed column built from two stored hour columns, so reading it makes no cost record
		/// lookup.
		/// </summary>
		[DatabaseColumn("OldTotalManHours", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 52.0F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double OldTotalManHours {
			get {
				// Total man hours are the regular hours plus the maintenance hours. For example,
				// 40 + 8 = 48.
				return OldManHours + OldManHoursMaintenance;
			}
		}

		/// <summary>
		/// Computed total of the new regular and maintenance hours.
		/// </summary>
		[DatabaseColumn("NewTotalManHours", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 52.01F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double NewTotalManHours {
			get {
				// Same sum as the old total on the new side. For example, 42 + 10 = 52.
				return NewManHours + NewManHoursMaintenance;
			}
		}

		/// <summary>
		/// For example, an old total of 48 and a new total of 52 give 4.
		/// </summary>
		[DatabaseColumn("DiffTotalManHours", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 52.02F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three, SummaryFormat = "{0:n}")]
		public double DiffTotalManHours {
			get {
				// Positive when the change added hours.
				return NewTotalManHours - OldTotalManHours;
			}
		}

		/// <summary>
		/// Stored equipment hours for the old side. They are not part of either total man hours
		/// column.
		/// </summary>
		[DatabaseColumn("OldEquipHours", SqlDbType.Float, 8, HumanReadableIndex = 53.0F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double OldEquipHours {
			get {
				// Returns the stored old equipment hours.
				return GetColumnDouble("OldEquipHours");
			}
			set {
				SetColumnValueDirect("OldEquipHours", value);
			}
		}

		/// <summary>
		/// Stored equipment hours for the new side.
		/// </summary>
		[DatabaseColumn("NewEquipHours", SqlDbType.Float, 8, HumanReadableIndex = 53.01F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three)]
		public double NewEquipHours {
			get {
				// Returns the stored new equipment hours.
				return GetColumnDouble("NewEquipHours");
			}
			set {
				SetColumnValueDirect("NewEquipHours", value);
			}
		}

		/// <summary>
		/// For example, 12 old equipment hours and 9 new ones give -3.
		/// </summary>
		[DatabaseColumn("DiffEquipHours", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 53.02F, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three, SummaryFormat = "{0:n}")]
		public double DiffEquipHours {
			get {
				// New minus old equipment hours.
				return NewEquipHours - OldEquipHours;
			}
		}

		/// <summary>
		/// Notes sets no IsReadOnly flag, like ChangeOrderNumber, the three date columns,
		/// ApprovedAmount and the UID columns below.
		/// </summary>
		[DatabaseColumn("Notes", SqlDbType.NVarChar, 2000, HumanReadableIndex = 99.0F)]
		public string Notes {
			get {
				// Returns the stored notes text, declared with length 2000.
				return GetColumnString("Notes");
			}
			set {
				SetColumnValueDirect("Notes", value);
			}
		}

		/// <summary>
		/// Second part of the sort key used by HiddenSort.
		/// </summary>
		[DatabaseColumn("ChangeNumber", SqlDbType.Int, 4)]
		public int ChangeNumber {
			// Returns the stored change number. The attribute sets no HumanReadableIndex, unlike
			// the displayed columns around it.
			get {
				return GetColumnInt("ChangeNumber");
			}
			set {
				// Changing the number changes the HiddenSort key on its next read.
				SetColumnValueDirect("ChangeNumber", value);
			}
		}

		/// <summary>
		/// This column is not stored in the database. It is computed on every read.
		/// </summary>
		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 50, IsDatabaseColumn = false)]
		public string HiddenSort {
			get {
				// Builds a sort key that orders entries by time, then by change number, when
				// compared as strings. Ticks are padded to 20 digits, which covers every DateTime
				// tick value (at most 19 digits). The change number is padded to 10 digits, which
				// covers every non-negative int. For example, ticks 5 and change 42 give
				// "00000000000000000005" followed by "0000000042". A negative change number would
				// carry a minus sign and break the ordering.
				return ChangedAt.Ticks.ToString("D20") + ChangeNumber.ToString("D10");
			}
		}

		/// <summary>
		/// Change order number is optional, and it is the default column used for searches.
		/// </summary>
		[DatabaseColumn("ChangeOrderNumber", SqlDbType.NVarChar, 30, HumanReadableIndex = 1.5F, IsNullAllowed = true, IsDefaultSearchColumn = true)]
		public string ChangeOrderNumber {
			// Returns the stored change order number, which may be null by its attribute.
			get {
				return GetColumnString("ChangeOrderNumber");
			}
			set {
				// Written directly with no format check; the attribute declares length 30.
				SetColumnValueDirect("ChangeOrderNumber", value);
			}
		}

		/// <summary>
		/// Stored job status text, declared with length 200. The logging constructor takes it from
		/// the old side of the change.
		/// </summary>
		[DatabaseColumn("JobStatus", SqlDbType.NVarChar, 200, HumanReadableIndex = 9.0F, IsReadOnly = true)]
		public string JobStatus {
			get {
				// Returns the stored job status.
				return GetColumnString("JobStatus");
			}
			set {
				SetColumnValueDirect("JobStatus", value);
			}
		}

		/// <summary>
		/// Defaults to the current date. Only the date part is edited.
		/// </summary>
		[DatabaseColumn("ChangeDate", SqlDbType.DateTime, 8, HumanReadableIndex = 10.0F, UseDateTimeEditor = true, IsDateOnly = true, IsDateDefaultNow = true)]
		public DateTime ChangeDate {
			// Returns the stored change date. IsDateDefaultNow in the attribute marks it to
			// default to the current date.
			get {
				return GetColumnDateTime("ChangeDate");
			}
			set {
				SetColumnValueDirect("ChangeDate", value);
			}
		}

		/// <summary>
		/// RequestDate sets no IsDateDefaultNow, so unlike ChangeDate it gets no default from its
		/// attribute.
		/// </summary>
		[DatabaseColumn("RequestDate", SqlDbType.DateTime, 8, HumanReadableIndex = 11.0F, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime RequestDate {
			get {
				// Returns the stored request date.
				return GetColumnDateTime("RequestDate");
			}
			set {
				SetColumnValueDirect("RequestDate", value);
			}
		}

		/// <summary>
		/// AnswerDate is date-only and has no default from its attribute, like RequestDate.
		/// </summary>
		[DatabaseColumn("AnswerDate", SqlDbType.DateTime, 8, HumanReadableIndex = 12.0F, UseDateTimeEditor = true, IsDateOnly = true)]
		public DateTime AnswerDate {
			get {
				// Returns the stored answer date.
				return GetColumnDateTime("AnswerDate");
			}
			set {
				SetColumnValueDirect("AnswerDate", value);
			}
		}

		/// <summary>
		/// Unlike the computed price columns, the approved amount is stored and can be edited. It
		/// is kept to cents.
		/// </summary>
		[DatabaseColumn("ApprovedAmount", SqlDbType.Float, 8, HumanReadableIndex = 13.0F, DecimalPrecision = DecimalPrecision.Two, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
		[ViewDependentColumn("ApprovedAmount", ViewDependency.Currency)]
		public double ApprovedAmount {
			// Returns the stored approved amount; it is not read from the cost record.
			get {
				return GetColumnDouble("ApprovedAmount");
			}
			set {
				// Written directly, with no rounding here; the two decimal places are declared by
				// the attribute.
				SetColumnValueDirect("ApprovedAmount", value);
			}
		}

		/// <summary>
		/// Builds the filter for the valid choices of a column. Only ChangeAssignmentUID and
		/// ChangeStatusUID get the filter built here; every other column, including the user tag
		/// UID columns, goes to the base.
		/// </summary>
		public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
		{
			// The filter stays null unless one of the two branches below assigns it.
			Filter filter = null;
			// For the assignment and status columns, the choices are limited to user tags
			// registered for this table's factory and for the matching field. If either the
			// factory or the field cannot be found, the filter stays null and no restriction is
			// applied.
			if(columnInfo.mColumnName == "ChangeAssignmentUID" || columnInfo.mColumnName == "ChangeStatusUID") {
				// The factory is looked up by the table name of this entry's own factory, so the
				// choices are those registered for this log table.
				Factory factory = FactoryFactory.GetFactory().GetFactory(mJob, mFactory.TableName);
				// The field lookup is skipped when the factory is missing, because reading
				// factory.UID on null would throw.
				Field field = factory != null ? FieldFactory.GetFactory().GetField(mJob, factory.UID, columnInfo.mColumnName) : null;
				// Both lookups must succeed before a filter is made; the check on factory repeats
				// the one above because field is null in that case anyway.
				if(factory != null && field != null) {
					filter = new Filter();

					// Both conditions are joined with And and marked literal, so a choice must
					// match the register and the field UID exactly.
					Condition condition = new Condition(filter, "RegisterUID", Condition.OperatorType.EQUAL, factory.UID);
					condition.BooleanOp = Condition.BooleanType.AND;
					condition.IsLiteral = true;
					filter.AddCondition(condition);

					// The second condition uses the UID of the field found for the column being
					// edited, for example ChangeStatusUID.
					condition = new Condition(filter, "FieldUID", Condition.OperatorType.EQUAL, field.UID);
					condition.BooleanOp = Condition.BooleanType.AND;
					condition.IsLiteral = true;
					filter.AddCondition(condition);
				}
			}
			else {
				// All other columns use the base class's filtering.
				filter = base.GetValidChoicesFilter(columnInfo);
			}
            // Returns null when no restriction applies, or the filter built above.
            return filter;
  }


		/// <summary>
		/// The choices for this column come from UserTagFactory and are limited by
		/// GetValidChoicesFilter.
		/// </summary>
		[DatabaseColumn("ChangeAssignmentUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 14.0F, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid ChangeAssignmentUID {
			get {
				// Returns the stored tag key.
				return GetColumnGuid("ChangeAssignmentUID");
			}
			set {
				// The value passes through ConvertGuid before it is stored, like the other user
				// tag columns in this class.
				SetColumnValueDirect("ChangeAssignmentUID", ConvertGuid(value));
			}
		}

		/// <summary>
		/// The choices for this column are limited by GetValidChoicesFilter in the same way as for
		/// ChangeAssignmentUID.
		/// </summary>
		[DatabaseColumn("ChangeStatusUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 15.0F, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid ChangeStatusUID {
			get {
				// Returns the stored status key.
				return GetColumnGuid("ChangeStatusUID");
			}
			set {
				// ConvertGuid runs before the value is stored, as in the assignment setter.
				SetColumnValueDirect("ChangeStatusUID", ConvertGuid(value));
			}
		}

		/// <summary>
		/// UserTag1UID is not part of the GetValidChoicesFilter branch, so its choices come from
		/// the base filter.
		/// </summary>
		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.0F, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag1UID {
			get {
				// Returns the stored tag key.
				return GetColumnGuid("UserTag1UID");
			}
			set {
				// The value passes through ConvertGuid before it is stored.
				SetColumnValueDirect("UserTag1UID", ConvertGuid(value));
			}
		}

		/// <summary>
		/// Same as UserTag1UID: the base filter decides its choices.
		/// </summary>
		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 17.0F, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag2UID {
			get {
				return GetColumnGuid("UserTag2UID");
			}
			set {
				// The value passes through ConvertGuid before it is stored.
				SetColumnValueDirect("UserTag2UID", ConvertGuid(value));
			}
		}

		/// <summary>
		/// Same as UserTag1UID: the base filter decides its choices.
		/// </summary>
		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 18.0F, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid UserTag3UID {
			get {
				return GetColumnGuid("UserTag3UID");
			}
			set {
				// The value passes through ConvertGuid before it is stored.
				SetColumnValueDirect("UserTag3UID", ConvertGuid(value));
			}
		}

		/// <summary>
		/// CBS tag columns are read-only and may be null. They are filled only by the constructor,
		/// when tags are supplied.
		/// </summary>
		[DatabaseColumn("CBSUserTag1", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.01F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag1 {
			get {
				return GetColumnString("CBSUserTag1");
			}
			set {
				SetColumnValueDirect("CBSUserTag1", value);
			}
		}

		/// <summary>
		/// The CBS tag columns run in number order, with HumanReadableIndex from 70.01 for tag 1 to
		/// 70.25 for tag 25.
		/// </summary>
		[DatabaseColumn("CBSUserTag2", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.02F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag2 {
			get {
				return GetColumnString("CBSUserTag2");
			}
			set {
				SetColumnValueDirect("CBSUserTag2", value);
			}
		}

		[DatabaseColumn("CBSUserTag3", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.03F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag3 {
			get {
				return GetColumnString("CBSUserTag3");
			}
			set {
				SetColumnValueDirect("CBSUserTag3", value);
			}
		}

		[DatabaseColumn("CBSUserTag4", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.04F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag4 {
			get {
				return GetColumnString("CBSUserTag4");
			}
			set {
				SetColumnValueDirect("CBSUserTag4", value);
			}
		}

		[DatabaseColumn("CBSUserTag5", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.05F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag5 {
			get {
				return GetColumnString("CBSUserTag5");
			}
			set {
				SetColumnValueDirect("CBSUserTag5", value);
			}
		}

		[DatabaseColumn("CBSUserTag6", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.06F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag6 {
			get {
				return GetColumnString("CBSUserTag6");
			}
			set {
				SetColumnValueDirect("CBSUserTag6", value);
			}
		}

		[DatabaseColumn("CBSUserTag7", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.07F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag7 {
			get {
				return GetColumnString("CBSUserTag7");
			}
			set {
				SetColumnValueDirect("CBSUserTag7", value);
			}
		}

		[DatabaseColumn("CBSUserTag8", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.08F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag8 {
			get {
				return GetColumnString("CBSUserTag8");
			}
			set {
				SetColumnValueDirect("CBSUserTag8", value);
			}
		}

		[DatabaseColumn("CBSUserTag9", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.09F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag9 {
			get {
				return GetColumnString("CBSUserTag9");
			}
			set {
				SetColumnValueDirect("CBSUserTag9", value);
			}
		}

		/// <summary>
		/// The index 70.10 is written with a trailing zero but is the same value as 70.1; it still
		/// sorts after 70.09 and before 70.11.
		/// </summary>
		[DatabaseColumn("CBSUserTag10", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.10F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag10 {
			get {
				return GetColumnString("CBSUserTag10");
			}
			set {
				SetColumnValueDirect("CBSUserTag10", value);
			}
		}

		[DatabaseColumn("CBSUserTag11", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.11F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag11 {
			get {
				return GetColumnString("CBSUserTag11");
			}
			set {
				SetColumnValueDirect("CBSUserTag11", value);
			}
		}

		[DatabaseColumn("CBSUserTag12", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.12F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag12 {
			get {
				return GetColumnString("CBSUserTag12");
			}
			set {
				SetColumnValueDirect("CBSUserTag12", value);
			}
		}

		[DatabaseColumn("CBSUserTag13", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.13F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag13 {
			get {
				return GetColumnString("CBSUserTag13");
			}
			set {
				SetColumnValueDirect("CBSUserTag13", value);
			}
		}

		[DatabaseColumn("CBSUserTag14", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.14F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag14 {
			get {
				return GetColumnString("CBSUserTag14");
			}
			set {
				SetColumnValueDirect("CBSUserTag14", value);
			}
		}

		[DatabaseColumn("CBSUserTag15", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.15F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag15 {
			get {
				return GetColumnString("CBSUserTag15");
			}
			set {
				SetColumnValueDirect("CBSUserTag15", value);
			}
		}

		[DatabaseColumn("CBSUserTag16", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.16F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag16 {
			get {
				return GetColumnString("CBSUserTag16");
			}
			set {
				SetColumnValueDirect("CBSUserTag16", value);
			}
		}

		[DatabaseColumn("CBSUserTag17", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.17F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag17 {
			get {
				return GetColumnString("CBSUserTag17");
			}
			set {
				SetColumnValueDirect("CBSUserTag17", value);
			}
		}

		[DatabaseColumn("CBSUserTag18", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.18F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag18 {
			get {
				return GetColumnString("CBSUserTag18");
			}
			set {
				SetColumnValueDirect("CBSUserTag18", value);
			}
		}

		[DatabaseColumn("CBSUserTag19", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.19F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag19 {
			get {
				return GetColumnString("CBSUserTag19");
			}
			set {
				SetColumnValueDirect("CBSUserTag19", value);
			}
		}

		[DatabaseColumn("CBSUserTag20", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.20F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag20 {
			get {
				return GetColumnString("CBSUserTag20");
			}
			set {
				SetColumnValueDirect("CBSUserTag20", value);
			}
		}

		[DatabaseColumn("CBSUserTag21", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.21F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag21 {
			get {
				return GetColumnString("CBSUserTag21");
			}
			set {
				SetColumnValueDirect("CBSUserTag21", value);
			}
		}

		[DatabaseColumn("CBSUserTag22", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.22F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag22 {
			get {
				return GetColumnString("CBSUserTag22");
			}
			set {
				SetColumnValueDirect("CBSUserTag22", value);
			}
		}

		[DatabaseColumn("CBSUserTag23", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.23F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag23 {
			get {
				return GetColumnString("CBSUserTag23");
			}
			set {
				SetColumnValueDirect("CBSUserTag23", value);
			}
		}

		[DatabaseColumn("CBSUserTag24", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.24F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag24 {
			get {
				return GetColumnString("CBSUserTag24");
			}
			set {
				SetColumnValueDirect("CBSUserTag24", value);
			}
		}

		/// <summary>
		/// Last of the 25 CBS tag columns; the logging constructor fills it from mTag25 when tags
		/// are supplied.
		/// </summary>
		[DatabaseColumn("CBSUserTag25", SqlDbType.NVarChar, 250, IsReadOnly = true, IsNullAllowed=true, HumanReadableIndex = 70.25F, IsDisplayedInLookUpEdit = false)]
		public string CBSUserTag25 {
			get {
				return GetColumnString("CBSUserTag25");
			}
			set {
				SetColumnValueDirect("CBSUserTag25", value);
			}
		}

		/// <summary>
		/// User-defined CBS columns are read-only, allow hyperlinks, and are filled only by the
		/// constructor, when tags are supplied.
		/// </summary>
		[DatabaseColumn("CBSUserDefined1", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.21F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined1 {
			get {
				return GetColumnString("CBSUserDefined1");
			}
			set {
				SetColumnValueDirect("CBSUserDefined1", value);
			}
		}

		/// <summary>
		/// Unlike the CBS tag columns, the user-defined columns do not set IsNullAllowed in their
		/// attributes.
		/// </summary>
		[DatabaseColumn("CBSUserDefined2", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.22F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined2 {
			get {
				return GetColumnString("CBSUserDefined2");
			}
			set {
				SetColumnValueDirect("CBSUserDefined2", value);
			}
		}

		[DatabaseColumn("CBSUserDefined3", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.23F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined3 {
			get {
				return GetColumnString("CBSUserDefined3");
			}
			set {
				SetColumnValueDirect("CBSUserDefined3", value);
			}
		}

		[DatabaseColumn("CBSUserDefined4", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.24F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined4 {
			get {
				return GetColumnString("CBSUserDefined4");
			}
			set {
				SetColumnValueDirect("CBSUserDefined4", value);
			}
		}

		[DatabaseColumn("CBSUserDefined5", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.25F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined5 {
			get {
				return GetColumnString("CBSUserDefined5");
			}
			set {
				SetColumnValueDirect("CBSUserDefined5", value);
			}
		}

		[DatabaseColumn("CBSUserDefined6", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.26F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined6 {
			get {
				return GetColumnString("CBSUserDefined6");
			}
			set {
				SetColumnValueDirect("CBSUserDefined6", value);
			}
		}

		[DatabaseColumn("CBSUserDefined7", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.27F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined7 {
			get {
				return GetColumnString("CBSUserDefined7");
			}
			set {
				SetColumnValueDirect("CBSUserDefined7", value);
			}
		}

		[DatabaseColumn("CBSUserDefined8", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.28F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined8 {
			get {
				return GetColumnString("CBSUserDefined8");
			}
			set {
				SetColumnValueDirect("CBSUserDefined8", value);
			}
		}

		[DatabaseColumn("CBSUserDefined9", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.29F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined9 {
			get {
				return GetColumnString("CBSUserDefined9");
			}
			set {
				SetColumnValueDirect("CBSUserDefined9", value);
			}
		}

		[DatabaseColumn("CBSUserDefined10", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.30F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined10 {
			get {
				return GetColumnString("CBSUserDefined10");
			}
			set {
				SetColumnValueDirect("CBSUserDefined10", value);
			}
		}

		[DatabaseColumn("CBSUserDefined11", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.31F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined11 {
			get {
				return GetColumnString("CBSUserDefined11");
			}
			set {
				SetColumnValueDirect("CBSUserDefined11", value);
			}
		}

		[DatabaseColumn("CBSUserDefined12", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.32F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined12 {
			get {
				return GetColumnString("CBSUserDefined12");
			}
			set {
				SetColumnValueDirect("CBSUserDefined12", value);
			}
		}

		[DatabaseColumn("CBSUserDefined13", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.33F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined13 {
			get {
				return GetColumnString("CBSUserDefined13");
			}
			set {
				SetColumnValueDirect("CBSUserDefined13", value);
			}
		}

		[DatabaseColumn("CBSUserDefined14", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.34F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined14 {
			get {
				return GetColumnString("CBSUserDefined14");
			}
			set {
				SetColumnValueDirect("CBSUserDefined14", value);
			}
		}

		/// <summary>
		/// Last of the 15 user-defined columns, whose HumanReadableIndex runs from 75.21 to 75.35
		/// in number order.
		/// </summary>
		[DatabaseColumn("CBSUserDefined15", SqlDbType.NVarChar, 250, IsReadOnly = true, HumanReadableIndex = 75.35F, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
		public string CBSUserDefined15 {
			get {
				return GetColumnString("CBSUserDefined15");
			}
			set {
				SetColumnValueDirect("CBSUserDefined15", value);
			}
		}
	}
}
