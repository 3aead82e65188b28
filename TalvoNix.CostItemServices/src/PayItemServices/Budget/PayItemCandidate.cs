using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.PayItemServices.Budget.GUI;

namespace TalvoNix.PayItemServices.Budget
{
	/// <summary>
	/// This class describes a Pay Item Candidate.
	/// This is an alternative candidate object to a Pay Item and is identical in nature.
	/// It is used purely to hold information about Pay Items which need human intervention before
	/// completing the pending pay item process.  Pay Item Candidates have all the same features as
	/// a pay item: Links, LinkPaths, and is affected by budget transactions.
	/// However, pay item candidates added to the job have no linked pay items directly.  The user
	/// must create the pay item by interacting with the user interface.
	/// </summary>
	public class PayItemCandidate : BusinessObject, IPayItem
	{
		#region Constructors
		//*******************************************************************************
		/// <summary>
		/// Internal construct that should never be accessed in pubic solutions.
		/// </summary>
		//*******************************************************************************
		internal PayItemCandidate()
			:
			base()
		{
		}

		//*******************************************************************************
		/// <summary>
		/// Internal constructor for the <see cref="PayItemCandidate"/> class,
		/// this constructor should never be used outside this assembly.
		/// <note>
		/// Because pay items are used within Dataview archive iterations, we
		/// need to ensure that this object be constructed with minimal overhead.
		/// In order to achieve this we have derived a new factory class which will only
		/// return a pay item and not its car in order to minimize overhead.
		/// </note>
		/// </summary>
		/// <param name="job">The job this pay item is for.</param>
		/// <param name="factory">The factory that was used to create this object.</param>
		//*******************************************************************************
		internal PayItemCandidate(Job job, PayItemCandidateFactory factory)
			:
			base(job, factory)
		{
		}

		//*******************************************************************************
		/// <summary>
		/// Internal constructor for the <see cref="PayItemCandidate"/> class,
		/// this constructor should never be used outside this assembly.
		/// <note>
		/// Because pay items are used within Dataview archive iterations, we
		/// need to ensure that this object be constructed with minimal overhead.
		/// In order to achieve this we have derived a new factory class which will only
		/// return a pay item and not its car in order to minimize overhead.
		/// </note>
		/// </summary>
		/// <param name="job">The job this pay item is for.</param>
		/// <param name="columnValues">
		/// The initial column values to use for the pay item being created.
		/// </param>
		/// <param name="factory">The factory that was used to create this object.</param>
		//*******************************************************************************
		internal PayItemCandidate(Job job, object[] columnValues, PayItemCandidateFactory factory)
			:
			base(job, columnValues, factory)
		{
		}
		#endregion

		#region	IPayItem implementation...

		#region IPayItem methods...

		/// <summary>
		/// Converts and copies all of the values(excluding id info) from the given object into
		/// this object.
		/// <note>
		/// aActHours and aEstToComDate are not copied as solutions are not supposed to
		/// launch computations.
		/// </note>
		/// </summary>
		/// <param name="source">
		/// the source IPayItem from which to copy column values into this object
		/// </param>
		//*********************************************************************************
		public void CopyValuesFrom(IPayItem source)
		{
			// Only a PayItem source is copied; any other IPayItem, including another candidate,
			// leaves this object unchanged.
			if (source is PayItem)
			{
				// All the sets below share one batch.
				using (new BatchHelper(mJob, mFactory))
				{
					// payItem details...
					this.PayItemID = source.PayItemID;
					// PositionCode, HiddenSort and BudgetItemUID are not copied, so the candidate
					// keeps its own code and budget link.
					this.LineID = source.LineID;
					this.Description = source.Description;
					this.Notes = source.Notes;

					this.UnitOfMeasureUID = source.UnitOfMeasureUID;
					this.AlternateUnitOfMeasureUID = source.AlternateUnitOfMeasureUID;
					this.CurrencyUID = source.CurrencyUID;

					// This setter re-rounds the current unit price and recomputes the total, but
					// both are overwritten from the source at the end of this block.
					this.RoundingPrecision = source.RoundingPrecision;
					this.PriceLocked = source.PriceLocked;
					this.QuantityLocked = source.QuantityLocked;
					this.PaymentMethodUID = source.PaymentMethodUID;
					// The Margin setter stores the value rounded to three decimals.
					this.Margin = source.Margin;
					// Min is set before Max because ValidateAlertJobMax compares the new maximum
					// with the stored AlertJobMin.
					this.AlertJobMin = source.AlertJobMin;
					this.AlertJobMax = source.AlertJobMax;
					// A zero limit takes the shared ZeroUnitQuantityObject; otherwise a new
					// UnitQuantity bound to this object is built from the source value.
					this.AlertPriceMin = BusinessObject.IsZero(source.AlertPriceMin)
						? this.ZeroUnitQuantityObject
						: new UnitQuantity(this, source.AlertPriceMin);
					this.AlertPriceMax = BusinessObject.IsZero(source.AlertPriceMax)
						? this.ZeroUnitQuantityObject
						: new UnitQuantity(this, source.AlertPriceMax);

					this.AccountUID = source.AccountUID;
					this.UserTag1UID = source.UserTag1UID;
					this.UserTag2UID = source.UserTag2UID;
					this.UserTag3UID = source.UserTag3UID;
					this.UserTag4UID = source.UserTag4UID;
					this.UserTag5UID = source.UserTag5UID;
					this.UserTag6UID = source.UserTag6UID;
					this.UserTag7UID = source.UserTag7UID;
					this.UserTag8UID = source.UserTag8UID;
					this.UserTag9UID = source.UserTag9UID;
					this.UserTag10UID = source.UserTag10UID;
					this.UserDefined1 = source.UserDefined1;
					this.UserDefined2 = source.UserDefined2;
					this.UserDefined3 = source.UserDefined3;
					this.UserDefined4 = source.UserDefined4;
					this.UserDefined5 = source.UserDefined5;
					this.UserDefined6 = source.UserDefined6;
					this.UserDefined7 = source.UserDefined7;
					this.UserDefined8 = source.UserDefined8;
					this.UserDefined9 = source.UserDefined9;
					this.UserDefined10 = source.UserDefined10;
					this.ProposalSubtotal = source.ProposalSubtotal;
					this.ProposalSubtotalDescription = source.ProposalSubtotalDescription;

					// Quantities are written directly, bypassing the setters, so no total is
					// recomputed and the forecast is not replaced by the pay quantity.
					this.SetColumnValueDirect(
						"OriginalPayQuantity",
						new Quantity(this, source.OriginalPayQuantity));
					this.SetColumnValueDirect(
						"OriginalForecastQuantity",
						new Quantity(this, source.OriginalForecastQuantity));
					// This call is needed because the direct writes skip the setters that would
					// refresh the variance.
					this.UpdateQtyVariance();
					// The unit price is stored without rounding to this object's precision, and
					// the total is taken as is, so both match the source exactly.
					this.SetColumnValueDirect("UnitPrice", new UnitQuantity(this, source.UnitPrice));
					this.SetColumnValueDirect("TotalPrice", source.TotalPrice);
				}
			}
		}

		#endregion // IPayItem methods...

		#region IPayItem properties
		
		/// <summary>
		/// Indicates whether this IPayItem object is still pending.
		/// Always true for pay item candidates.
		/// </summary>
		//*******************************************************************************
		public bool IsPending
		{
			get
			{
				// This is constant: a candidate never stops being pending, and a real pay item is
				// made through the user interface instead.
				return true;
			}
		}
		#endregion
		#endregion		

		#region Budget
		/// <summary>
		/// Chains the Budgete-Item UID to the Budget-Item Business Object
		/// </summary>
		/// <value></value>
		public PayItemBudgetItem BudgetItem
		{
			get
			{
				// The budget item is refetched when nothing is cached or the cached item no longer
				// matches BudgetItemUID.
				if (mBudgetItem == null || !mBudgetItem.UID.Equals(BudgetItemUID))
				{
					mBudgetItem = PayItemBudgetItemFactory.GetFactory().GetBudgetItem(mJob, this);
				}

				// A deleted budget item is dropped and reported as null; the next get fetches
				// again.
				if (null != mBudgetItem &&	mBudgetItem.IsDeleted)
				{
					mBudgetItem = null;
				}
				return mBudgetItem;
			}
			set
			{
				// Clearing the cache makes the next get fetch by the new UID. A null value stores
				// Guid.Empty.
				mBudgetItem = null;
				BudgetItemUID = (value != null) ? value.UID : System.Guid.Empty;

			}
		}
		#endregion
		#region Overriden methods

		/// <summary>
		/// Standard clean up all this class references.
		/// </summary>
		//*******************************************************************************
		protected override void Dispose()
		{
			// The cached budget item is released before base clean-up.
			mBudgetItem = null;
			base.Dispose();
		}


		//*******************************************************************************
		/// <summary>
		/// Called after a new pay item has been created, this will setup the default values
		/// for the pay item.
		/// </summary>
		//*******************************************************************************
		protected override void SetDefaultValues()
		{
			//note that this object needs to be editable so set it now.
			this.BeginEdit();

			//only if we are new do we need to initialize...
			mAreQuantitiesLinked = this.IsNew;

			// The unit from GetEachUM is preferred; GetLumpSumUM is used only when that returns
			// null.
			UnitOfMeasure lum = UnitOfMeasureFactory.GetFactory().GetEachUM(mJob);
			if (lum == null)
			{
				lum = UnitOfMeasureFactory.GetFactory().GetLumpSumUM(mJob);
			}
			this.UnitOfMeasure = lum;
			this.Currency = CurrencyFactory.GetFactory().GetDefaultCurrency(mJob);

			int pricePrecision = mJob.PricePrecision;

			// Defaults go straight into the columns, bypassing the setters, so no price
			// derivation, rounding or forecast copy runs yet. Both quantities start at 1, and the
			// prices and margin at 0.
			this.SetColumnValueDirect("OriginalPayQuantity", 1);
			this.SetColumnValueDirect("OriginalForecastQuantity", 1);
			this.SetColumnValueDirect("UnitPrice", 0);
			this.SetColumnValueDirect("TotalPrice", 0);
			// RoundingPrecision starts at the job's PricePrecision, the highest value
			// ValidateRoundingPrecision accepts.
			this.SetColumnValueDirect("RoundingPrecision", pricePrecision);
			this.SetColumnValueDirect("Margin", 0);

			// This is filled only when empty, so a payment method already present in the initial
			// column values is kept.
			if (this.PaymentMethodUID.Equals(Guid.Empty))
			{
				this.PaymentMethodUID = PaymentMethodFactory.GetFactory().GetUnitCostPaymentMethod(mJob).UID;
			}

			// This must run before the LineID default below, which copies PositionCode.
			this.SetPositionCode();

			// A null, empty or whitespace-only LineID is replaced by PositionCode, since LineID
			// does not allow null.
			if (this.LineID == null || this.LineID.Trim().Length == 0)
			{
				this.LineID = this.PositionCode;
			}

#pragma warning disable 0642
			this.PriceLocked = this.PriceLocked;// pump out the message.  this enforces that the column is locked properly.
			this.QuantityLocked = this.QuantityLocked;// pump out the message.  this enforces that the column is locked properly.
#pragma warning restore 0642

			base.SetDefaultValues();

			// We need to update the quantity variance.
			UpdateQtyVariance();
			// With both quantities at the default 1, the variance just computed is 0, "Even Run"
			// and 0%. The edit begun at the top of this method ends here.
			this.EndEdit();
		}

		//*******************************************************************************
		/// <summary>
		/// Get the objects that are related to the current object that a unit of measure
		/// is being changed on.
		/// </summary>
		/// <returns>Returns an array of the related objects.</returns>
		//*******************************************************************************
		protected override ArrayList GetUnitOfMeasureLinkedObjects()
		{
			// Return a collection that contains this object and all of its change details.
			// NOTE: Test that we have a bud item (can be null when creating a new pay item)
			if (this.BudgetItem != null)
			{
				// The budget item comes first, then its details, so they change together with this
				// object's unit. Without a budget item the base list is used.
				ArrayList ar = new ArrayList();
				ar.Add(this.BudgetItem);
				ar.AddRange(this.BudgetItem.Details.ToArray());
				return ar;
			}
			else
			{
				return base.GetUnitOfMeasureLinkedObjects();
			}
		}

		//*******************************************************************************
		/// <summary>
		/// Get the objects that are related to the current object that a currency is
		/// being changed on.
		/// </summary>
		/// <returns>Returns an array of the related objects.</returns>
		//*******************************************************************************
		protected override ArrayList GetCurrencyLinkedObjects()
		{
			// Return a collection that contains this object and all of its change details.
			// NOTE: Test that we have a bud item (can be null when creating a new pay item)
			if (this.BudgetItem != null)
			{
				// This is the same set as for a unit of measure change: the budget item, then its
				// details.
				ArrayList ar = new ArrayList();
				ar.Add(this.BudgetItem);
				ar.AddRange(this.BudgetItem.Details.ToArray());
				return ar;
			}
			else
			{
				return base.GetCurrencyLinkedObjects();
			}
		}

		//*******************************************************************************
		/// <summary>
		/// Gets the string format for the PayItems' PayItemID.
		/// </summary>
		/// <returns>A string representation of the PayItem.</returns>
		//*******************************************************************************
		public override string ToString()
		{
			// This is also the record label in every validation error this class adds, e.g.
			// "<name> 12 'A-100'".
			return string.Format("{0} {1} '{2}'", this.ReadableName, this.PositionCode, this.PayItemID);
		}

		//*******************************************************************************
		/// <summary>
		/// special feature to load up a case dialog (user interface) for the given job solution.
		/// </summary>
		/// <returns>A specialized dialog to create/edit pay items.</returns>
		//*******************************************************************************
		public override Type GetRecordDialogType()
		{
			return typeof(PayItemCandidateRecordDialog);
		}

		//*******************************************************************************
		/// <summary>
		/// Overrides the default column value mechanism.
		/// </summary>
		/// <param name="info">column info</param>
		/// <param name="columnName">the columns name to get (passed in above if needed)</param>
		/// <returns>The value or actual value to display on the screen.</returns>
		//*******************************************************************************
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			// The ProposalSubtotalDescription is valid only when ProposalSubtotal is true.
			if (columnName == "ProposalSubtotalDescription" && !this.ProposalSubtotal)
			{
				// Only the display is blanked; the stored description is kept and shows again once
				// ProposalSubtotal is set.
				return null;
			}

			return base.GetDisplayColumnValueEx(info, columnName);
		}


		//*******************************************************************************
		/// <summary>
		/// If the user has opted to lock the quantites it will lock the column and disable it
		/// otherwise, it relys on the default base call.
		/// </summary>
		/// <param name="columnName">the column to check for readonlyness</param>
		/// <param name="inputSource"></param>
		/// <returns>true to disable; false to enable</returns>
		//*******************************************************************************
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// A price lock also locks both quantities and the rounding precision, since each of
			// them changes TotalPrice or UnitPrice.
			if (this.PriceLocked &&
				(columnName == "UnitPrice" ||
				columnName == "TotalPrice" ||
				columnName == "Margin" ||
				columnName == "OriginalPayQuantity" ||
				columnName == "OriginalForecastQuantity" ||
				columnName == "RoundingPrecision"))
			{
				return true;
			}

			// A quantity lock affects only the two quantities; prices stay editable.
			if (this.QuantityLocked &&
				(columnName == "OriginalPayQuantity" ||
				columnName == "OriginalForecastQuantity"))
			{
				return true;
			}

			// The ProposalSubtotalDescription is valid only when ProposalSubtotal is true.
			if (columnName == "ProposalSubtotalDescription" && !this.ProposalSubtotal)
			{
				return true;
			}

			// Base rules apply only when none of the locks above made the column read-only.
			return base.IsColumnReadOnly(columnName, inputSource);
		}

		//*******************************************************************************
		/// <summary>
		/// Whether or not we want the user to be asked if they are sure before changing
		/// our unit of measure.
		/// </summary>
		/// <returns>boolean value indicating whether or not we want to ask</returns>
		//*******************************************************************************
		public override bool IsOkToAskWhenChangingUnitOfMeasure
		{
			get
			{
				// The user is asked only when a nonzero unit price is affected; with a zero price
				// the change goes ahead without asking.
				return !BusinessObject.IsZero(this.UnitPrice);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// Whether or not we want the user to be asked if they are sure before changing
		/// our currency.
		/// </summary>
		/// <returns>boolean value indicating whether or not we want to ask</returns>
		//*******************************************************************************
		public override bool IsOkToAskWhenChangingCurrency
		{
			get
			{
				// The same rule applies to a currency change.
				return !BusinessObject.IsZero(this.UnitPrice);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// returns whether the specified column value needs conversion based on unit of measure context
		/// </summary>
		/// <param name="info">the column info</param>
		/// <param name="currencyProvider">the object to go to for units...</param>
		/// <returns>whether this column should convert its value or not...</returns>
		//*******************************************************************************
		protected override bool IsConvertCurrencyValueRequiredInternal(ColumnInfo info, BusinessObject currencyProvider)
		{
			// Convert all the monetary columns
			return (info.mColumnName == "TotalPrice" || info.mColumnName == "UnitPrice");
		}

		//*******************************************************************************
		/// <summary>
		/// This functions allows the validation of the data before being passed to the database.
		/// </summary>
		/// <param name="columnName">name of column</param>
		/// <param name="inputSource">where the data came from</param>
		/// <param name="proposedValue">new value that will be set for this column</param>
		/// <param name="validationResult">passed to be filled in by this routine.</param>
		/// <returns>
		/// indicating whether the new value should be allowed assignment or not
		/// </returns>
		//*******************************************************************************
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource,
			ref object proposedValue, ref ValidationResult validationResult)
		{
			// Each column gets its own check. The first failure returns false, and the base is
			// then not asked.
			if (columnName.Equals("PositionCode"))
			{
				if (!this.ValidatePositionCode(proposedValue as string, validationResult))
				{
					return false;
				}
			}
			else if (columnName.Equals("OriginalPayQuantity"))
			{
				// proposedValue must be a Quantity: the as-cast gives null for any other type, and
				// the validator reads newValue.Value.
				if (!this.ValidateOriginalPayQuantity(proposedValue as Quantity, validationResult))
				{
					return false;
				}
			}
			else if (columnName.Equals("OriginalForecastQuantity"))
			{
				if (!this.ValidateOriginalForecastQuantity(proposedValue as Quantity, validationResult))
				{
					return false;
				}
			}
			else if (columnName.Equals("AlertJobMin"))
			{
				// The unbox cast requires a boxed double; a boxed int or float throws
				// InvalidCastException. The same holds for AlertJobMax and Margin, and
				// RoundingPrecision requires a boxed int.
				if (!this.ValidateAlertJobMin((double)proposedValue, validationResult))
				{
					return false;
				}
			}
			else if (columnName.Equals("AlertJobMax"))
			{
				if (!this.ValidateAlertJobMax((double)proposedValue, validationResult))
				{
					return false;
				}
			}
			else if (columnName.Equals("AlertPriceMin"))
			{
				// proposedValue must be a UnitQuantity, since the validator reads newValue.Value.
				if (!this.ValidateAlertPriceMin(proposedValue as UnitQuantity, validationResult))
				{
					return false;
				}
			}
			else if (columnName.Equals("AlertPriceMax"))
			{
				if (!this.ValidateAlertPriceMax(proposedValue as UnitQuantity, validationResult))
				{
					return false;
				}
			}
			else if (columnName.Equals("RoundingPrecision"))
			{
				if (!this.ValidateRoundingPrecision((int)proposedValue, validationResult))
				{
					return false;
				}
			}
			else if (columnName.Equals("Margin"))
			{
				if (!this.ValidateMarginPercentage((double)proposedValue, validationResult))
				{
					return false;
				}
			}

			// Base validation runs only after this class's check for the column has passed.
			return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
		}

		//*******************************************************************************
		/// <summary>
		/// perform extra validation for this specific object
		/// </summary>
		/// <param name="result">object to place warning/error information</param>
		//*******************************************************************************
		public override void Validate(ValidationResult result)
		{
			// Base checks run first, then every column check. Each failure adds its own error, so
			// one call can report several, and the return values are ignored.
			base.Validate(result);
			this.ValidatePositionCode(this.PositionCode, result);
			this.ValidateOriginalPayQuantity(this.OriginalPayQuantity, result);
			this.ValidateOriginalForecastQuantity(this.OriginalForecastQuantity, result);
			this.ValidateAlertJobMin(this.AlertJobMin, result);
			this.ValidateAlertJobMax(this.AlertJobMax, result);
			this.ValidateAlertPriceMin(this.AlertPriceMin, result);
			this.ValidateAlertPriceMax(this.AlertPriceMax, result);
			this.ValidateRoundingPrecision(this.RoundingPrecision, result);
			this.ValidateMarginPercentage(this.Margin, result);
		}

		#endregion //Overridden methods


		#region Validation
		/// <summary>
		/// Every value is accepted, including null or empty.
		/// </summary>
		private bool ValidatePositionCode(string newValue, ValidationResult result)
		{
			return true;
		}

		private bool ValidateOriginalPayQuantity(Quantity newValue, ValidationResult result)
		{
			// Zero is allowed; only negative quantities are rejected.
			string message = this.ValidateNegativeValue(newValue.Value);
			if (null != message)
			{
				// OriginalPayQuantity cannot be negative
				result.AddError(
					"OriginalPayQuantity",
					this.ToString(),
					this.mFactory.GetColumnInfo("OriginalPayQuantity").CleanCaption,
					message);

				return false;
			}

			return true;
		}

		private bool ValidateOriginalForecastQuantity(Quantity newValue, ValidationResult result)
		{
			string message = this.ValidateNegativeValue(newValue.Value);
			if (null != message)
			{
				if (null != result)
				{
					// OriginalForecastQuantity cannot be negative
					result.AddError(
						"OriginalForecastQuantity",
						this.ToString(),
						this.mFactory.GetColumnInfo("OriginalForecastQuantity").CleanCaption,
						message);
				}

				return false;
			}

			return true;
		}

		private bool ValidateAlertJobMin(double newValue, ValidationResult result)
		{
			// Only the sign is checked here. An AlertJobMin above AlertJobMax is reported against
			// AlertJobMax.
			string message = this.ValidateNegativeValue(newValue);
			if (null != message)
			{
				// AlertJobMin cannot be negative
				result.AddError(
					"AlertJobMin",
					this.ToString(),
					this.mFactory.GetColumnInfo("AlertJobMin").CleanCaption,
					message);

				return false;
			}

			return true;
		}

		private bool ValidateAlertJobMax(double newValue, ValidationResult result)
		{
			string message = this.ValidateNegativeValue(newValue);
			// The interval is checked only for a non-negative maximum, so a negative value yields
			// only the negative message. Equal limits pass: min 5 with max 5 is accepted, max 4 is
			// not.
			if (null == message)
			{
				message = this.ValidateDoubleInterval(
					this.mFactory.GetColumnInfo("AlertJobMin").CleanCaption,
					this.AlertJobMin,
					this.mFactory.GetColumnInfo("AlertJobMax").CleanCaption,
					newValue);
			}

			if (null != message)
			{
				// AlertJobMax cannot be negative or AlertJobMax must be greater than or equal to
				// AlertJobMin
				result.AddError(
					"AlertJobMax",
					this.ToString(),
					this.mFactory.GetColumnInfo("AlertJobMax").CleanCaption,
					message);

				return false;
			}

			return true;
		}

		private bool ValidateAlertPriceMin(UnitQuantity newValue, ValidationResult result)
		{
			// Only the sign is checked here; an inverted pair is reported on AlertPriceMax.
			string message = this.ValidateNegativeValue(newValue.Value);
			if (null != message)
			{
				// AlertPriceMin cannot be negative
				result.AddError(
					"AlertPriceMin",
					this.ToString(),
					this.mFactory.GetColumnInfo("AlertPriceMin").CleanCaption,
					message);

				return false;
			}

			return true;
		}

		private bool ValidateAlertPriceMax(UnitQuantity newValue, ValidationResult result)
		{
			string message = this.ValidateNegativeValue(newValue.Value);
			// The same rule as AlertJobMax applies, compared on the Value of the unit quantities.
			if (null == message)
			{
				message = this.ValidateDoubleInterval(
					this.mFactory.GetColumnInfo("AlertPriceMin").CleanCaption,
					this.AlertPriceMin.Value,
					this.mFactory.GetColumnInfo("AlertPriceMax").CleanCaption,
					newValue.Value);
			}

			if (null != message)
			{
				// AlertPriceMax cannot be negative or AlertPriceMax must be greater than or equal to
				// AlertPriceMin
				result.AddError(
					"AlertPriceMax",
					this.ToString(),
					this.mFactory.GetColumnInfo("AlertPriceMax").CleanCaption,
					message);

				return false;
			}

			return true;
		}

		//*******************************************************************************
		/// <summary>
		/// Checks to see if the string is empty or null
		/// </summary>
		/// <param name="newValue">text to check</param>
		/// <returns>
		/// the error message or null
		/// </returns>
		//*******************************************************************************
		private string ValidateEmptyValue(string newValue)
		{
			if (string.IsNullOrEmpty(newValue))
			{
				return UIContent.ValidateStringEmpty;
			}
			return null;

		}

		//*******************************************************************************
		/// <summary>
		/// validate that the given value is not negative or zero
		/// <para> no error if newValue is more than zero</para>
		/// </summary>
		/// <param name="newValue">value to validate</param>
		/// <returns>
		/// the error message or null
		/// </returns>
		//*******************************************************************************
		private string ValidateZeroNegativeValue(double newValue)
		{
			string message = this.ValidateZeroValue(newValue);
			if (message == null)
			{
				message = this.ValidateNegativeValue(newValue);
			}

			return message;
		}

		//*******************************************************************************
		/// <summary>
		/// validate that the given value is not negative
		/// <para> no error if newValue is zero or more</para> 
		/// </summary>
		/// <param name="newValue">value to validate</param>
		/// <returns>the error message or null
		/// </returns>
		//*******************************************************************************
		private string ValidateNegativeValue(double newValue)
		{
			// Zero passes, and so does NaN, because any comparison with NaN is false.
			if (newValue < 0)
			{
				return UIContent.ValidateNumericNegative;
			}

			return null;
		}

		//*******************************************************************************
		/// <summary>
		/// validate that the given value is not zero
		/// <para> no error if newValue is more or less</para>
		/// </summary>
		/// <param name="newValue">value to validate</param>
		/// <returns>
		/// the error message or null
		/// </returns>
		//*******************************************************************************
		private string ValidateZeroValue(double newValue)
		{
			if (newValue == 0)
			{
				return UIContent.ValidateNumericZero;
			}

			return null;
		}

		//*******************************************************************************
		/// <summary>
		/// validates a double for min and max interval range values
		/// </summary>
		/// <param name="minColumnName">column name of the min double</param>
		/// <param name="minValue">min double value</param>
		/// <param name="maxColumnName">column name of the max double</param>
		/// <param name="maxValue">max double value</param>
		/// <returns> the error message or null</returns>
		//*******************************************************************************
		private string ValidateDoubleInterval(string minColumnName, double minValue,
			string maxColumnName, double maxValue)
		{
			// Equal values pass. The message names the maximum first, then the minimum.
			if (maxValue < minValue)
			{
				return string.Format(
					UIContent.ValidateNumericComparitive,
					maxColumnName,
					minColumnName);
			}

			return null;
		}

		//*******************************************************************************
		/// <summary>
		/// Validates the RoundingPrecision value.
		/// </summary>
		/// <param name="newValue">The RoundingPrecision value to validated.</param>
		/// <param name="result">The validation result to update if a problem is found.</param>
		/// <returns>Returns true if the RoundingPrecision value is valid;
		/// otherwise, returns false.</returns>
		//*******************************************************************************
		private bool ValidateRoundingPrecision(int newValue, ValidationResult result)
		{
			string message = null;
			// The allowed range is -15 up to the job's PricePrecision, both ends inclusive. With a
			// job precision of 2, the values 2 and -15 pass, while 3 and -16 fail. The upper bound
			// is checked first.
			if (newValue > mJob.PricePrecision)
			{
				message = string.Format(
					UIContent.PayItemValidatePricePrecisionJobMax,
					mJob.PricePrecision);
			}
			else if (newValue < -15)
			{
				message = string.Format(UIContent.ValidateNumericMin, -15);
			}

			if (null != message)
			{
				// RoundingPrecision cannot be greater than the Job's Price Precision or
				// RoundingPrecision cannot be less than -15.
				result.AddError(
					"RoundingPrecision",
					this.ToString(),
					this.mFactory.GetColumnInfo("RoundingPrecision").CleanCaption,
					message);

				return false;
			}

			return true;
		}

		//*******************************************************************************
		/// <summary>
		/// Validates the Margin value.
		/// </summary>
		/// <param name="newValue">The Margin value to validated.</param>
		/// <param name="result">The validation result to update if a problem is found.</param>
		/// <returns>Returns true if the Margin value is valid;
		/// otherwise, returns false.</returns>
		//*******************************************************************************
		private bool ValidateMarginPercentage(double newValue, ValidationResult result)
		{
			// The limit is inclusive: a margin of 93 passes and 93.001 fails. The message shows
			// the limit as the fraction 0.93. Negative margins are not rejected here.
			if (newValue > 93)
			{
				string marginText = this.mFactory.GetColumnInfo("Margin").CleanCaption;
				result.AddError(
					"Margin",
					this.ToString(),
					marginText,
					string.Format(
						UIContent.PayItemValidateMarginMax,
						marginText,
						0.93));

				return false;
			}

			return true;
		}
		#endregion

		/// <summary>
		/// This is the re-entry guard for UpdatePrices. It is a plain field, not synchronized
		/// across threads.
		/// </summary>
		private bool mIsUpdatingPrices = false;
		/// <summary>
		/// This starts true only for objects that were new when SetDefaultValues ran. While it is
		/// true, pay quantity changes are copied into the forecast.
		/// </summary>
		private bool mAreQuantitiesLinked = false;
		private PayItemBudgetItem mBudgetItem;

		#region Properties

		//*******************************************************************************
		/// <summary>
		/// The human readable pay item position code
		/// <note>
		/// (This is the Unique Identifier and Unique Descriptor)
		/// </note>
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("PositionCode", SqlDbType.NVarChar, 100,
			IsUnique = true, IsUniqueDescriptor = true,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string PositionCode
		{
			get
			{
				return this.GetColumnString("PositionCode");
			}
			set
			{
				// HiddenSort follows PositionCode only when the set returns true. This keeps the
				// ordering used by SetPositionCode in step with the codes.
				if (this.SetColumnValueDirect("PositionCode", value))
				{
					// update the HiddenSort whenever the PositionCode is set.
					this.HiddenSort = HiddenSortHelper.GetSortableCode(value);
				}
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The HiddenSort used for treelistviws.
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100)]
		public string HiddenSort
		{
			get
			{
				return this.GetColumnString("HiddenSort");
			}
			set
			{
				this.SetColumnValueDirect("HiddenSort", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The line item id for this pay item.
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("LineID", SqlDbType.NVarChar, 100, IsNullAllowed = false,
  		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string LineID
		{
			get
			{
				return this.GetColumnString("LineID");
			}
			set
			{
				this.SetColumnValueDirect("LineID", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The text user readable identifier given to the pay item by the contractor for
		/// partial and final payment acceptance [See Also PositionCode]
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("PayItemID", SqlDbType.NVarChar, 100, IsNullAllowed = false, IsDisplayField = true,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string PayItemID
		{
			get
			{
				return this.GetColumnString("PayItemID");
			}
			set
			{
				this.SetColumnValueDirect("PayItemID", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// a brief description of the service/work provided by the contractor
		/// <note> description is required for usability; it is also used to automatically
		/// identify the pay item part of proposals and estimate templates.</note>
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("Description", SqlDbType.NVarChar, 5000,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string Description
		{
			get
			{
				return this.GetColumnString("Description");
			}
			set
			{
				this.SetColumnValueDirect("Description", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The notes related to this pay item
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("Notes", SqlDbType.NVarChar, 4000,
			HumanReadableIndex = 9999999,
			IsDisplayedInLookUpEdit = false,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string Notes
		{
			get
			{
				return this.GetColumnString("Notes");
			}
			set
			{
				this.SetColumnValueDirect("Notes", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The margin you would like the bid to have per pay item
		/// - this overrides the one that the Proposal or Estimate object has provided
		/// - setting this forces other updates :
		/// o if the pay item is not part of a pending order (proposal) : 
		/// the total prices & unit prices become derived through the margin
		/// o if any of these are set, then the margin automatically becomes derived
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("Margin", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Four, FieldFormat = FieldFormat.None,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public double Margin
		{
			get
			{
				return this.GetColumnDouble("Margin");
			}
			set
			{
				// Convert the value from percentage to decimal.
				// Note that a value of 0 only converts 0.
				if (value == 0)
				{
					this.SetMargin(0);
				}
				else
				{
					// Together with SetMargin, the value is divided by 100 here and multiplied by
					// 100 there. The stored margin is therefore the entered percentage rounded to
					// three decimals, e.g. 12.34567 is stored as 12.346. Zero stays 0.
					this.SetMargin(value / 100);
				}
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The forecast quantity for this pay item.
		/// <note>this is originally a copy of the pay quantity; unless you unlock the fields
		/// <para>they are however different underlying columns to allow for an exact representation
		/// of the proposal.</para> </note>
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("OriginalForecastQuantity", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		[ViewDependentColumn("OriginalForecastQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity OriginalForecastQuantity
		{
			get
			{
				return this.GetColumnQuantity("OriginalForecastQuantity");
			}
			set
			{
				if (this.SetColumnValueDirect("OriginalForecastQuantity", value))
				{
					// Setting the forecast directly unlinks it, so later pay quantity changes no
					// longer overwrite it.
					mAreQuantitiesLinked = false;
					this.UpdateQtyVariance();
				}
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The quantity that the contractor says you should pay him for.
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("OriginalPayQuantity", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		[ViewDependentColumn("OriginalPayQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity OriginalPayQuantity
		{
			get
			{
				return this.GetColumnQuantity("OriginalPayQuantity");
			}
			set
			{
				if (this.SetColumnValueDirect("OriginalPayQuantity", value))
				{
					// Prices are updated before the forecast copy and the variance, so the total
					// follows the new pay quantity whether or not the quantities are linked.
					this.UpdatePrices("OriginalPayQuantity", this.OriginalPayQuantity);
					if (mAreQuantitiesLinked)
					{
						// While linked, the forecast is replaced by a copy of the pay quantity
						// bound to this object. The copy goes through the OriginalForecastQuantity
						// setter, which also refreshes the variance.
						this.OriginalForecastQuantity = (Quantity)this.OriginalPayQuantity.Clone(this, true);
					}

					// The variance is recomputed last so it sees both the new pay quantity and, if
					// linked, the copied forecast.
					this.UpdateQtyVariance();
				}
			}
		}

		//*******************************************************************************
		/// <summary>
		/// derived qty variance between original and forecast quantities.
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("QtyVariance", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		[ViewDependentColumn("QtyVariance", ViewDependency.UnitOfMeasure)]
		public Quantity QtyVariance
		{
			get
			{
				return this.GetColumnQuantity("QtyVariance");
			}
			set
			{
				this.SetColumnValueDirect("QtyVariance", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// derived percentage of variance between original and forecast quantities
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("QtyVariancePercentage", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Four,
			FieldFormat = FieldFormat.None)]
		public double QtyVariancePercentage
		{
			get
			{
				return this.GetColumnDouble("QtyVariancePercentage");
			}
			set
			{
				this.SetColumnValueDirect("QtyVariancePercentage", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The variance group for the qty variance.
		/// <note>will always be computed - overriding will have no effect</note>
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("QtyVarianceGroup", SqlDbType.NVarChar, 10, IsReadOnly = true, IsLocalized = true,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string QtyVarianceGroup
		{
			get
			{
				return this.GetColumnString("QtyVarianceGroup");
			}
			set
			{
				this.SetColumnValueDirect("QtyVarianceGroup", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// How the bug contractor says he would like to be paid for the work - defaulted to unit or hardcost
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("PaymentMethodUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.PayItemServices.PaymentMethodFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid PaymentMethodUID
		{
			get
			{
				return this.GetColumnGuid("PaymentMethodUID");
			}
			set
			{
				this.SetColumnValueDirect("PaymentMethodUID", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// whether or not this pay item's unit price can't be modified by the end user
		/// </summary>		
		/// <value>
		/// <b>true</b> if the unit price can't be modified, otherwise
		/// <b>false</b>
		/// </value>
		//*******************************************************************************
		[DatabaseColumn("PriceLocked", SqlDbType.Bit, 1,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public bool PriceLocked
		{
			get
			{
				return this.GetColumnBool("PriceLocked");
			}
			set
			{
				this.SetColumnValueDirect("PriceLocked", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// whether or not this pay item's quantites can't be modified by the end user
		/// </summary>		
		/// <value>
		/// <b>true</b> if the quantities can't be modified, otherwise
		/// <b>false</b>
		/// </value>
		//*******************************************************************************
		[DatabaseColumn("QuantityLocked", SqlDbType.Bit, 1,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public bool QuantityLocked
		{
			get
			{
				return this.GetColumnBool("QuantityLocked");
			}
			set
			{
				this.SetColumnValueDirect("QuantityLocked", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The value to round to denote the percision to round pricing for this pay item.
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("RoundingPrecision", SqlDbType.Int, 4,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public int RoundingPrecision
		{
			get
			{
				return this.GetColumnInt("RoundingPrecision");
			}
			set
			{
				using (new BatchHelper(mJob, mFactory))
				{
					// The precision has to be stored before UnitPrice is reassigned, because
					// RoundUnitPrice reads RoundingPrecision. Reassigning the price then re-rounds
					// it with the new precision and recomputes TotalPrice, all within this batch.
					this.SetColumnValueDirect("RoundingPrecision", value);
					//confusing...in this object - it forces the round to be applied to total price...
					this.UnitPrice = this.UnitPrice;
				}
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The total amount of money the contractor is proposing is needed to do
		/// the job
		/// <note> see also PaymentMethod and UnitPrice </note>
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("TotalPrice", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Number,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		[ViewDependentColumn("TotalPrice", ViewDependency.Currency)]
		public double TotalPrice
		{
			get
			{
				return this.GetColumnDouble("TotalPrice");
			}
			set
			{
				using (new BatchHelper(mJob, mFactory))
				{
					// Price derivation runs only when the column set returns true.
					if (this.SetColumnValueDirect("TotalPrice", value))
					{
						this.UpdatePrices("TotalPrice", value);
					}
				}
			}
		}

		//*******************************************************************************
		/// <summary>
		/// How much the subcontractor says this amount of work will cost
		/// - this represents the derived price for the given quantities and payment method
		/// <note>the service code will force a recalculation of this field based on rules</note>
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UnitPrice", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Number)]
		[ViewDependentColumn("UnitPrice", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity UnitPrice
		{
			get
			{
				return this.GetColumnUnitQuantity("UnitPrice");
			}
			set
			{
				// we need to round the pay item's cost... adjust it based on the round precision value...
				using (new BatchHelper(mJob, mFactory))
				{
					// Every assignment is rounded to RoundingPrecision before the total is derived
					// and the price stored.
					this.RoundUnitPrice(value);
				}
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The Unit of Measure for this object (like LF, EA, CY, %, LS, etc.)
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory",
			EnablingProperty = "IsUnitOfMeasureUIDEnabled",
			IsNullAllowed = false,
			IsUnitOfMeasureColumn = true,
  		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public override Guid UnitOfMeasureUID
		{
			get
			{
				return this.GetColumnGuid("UnitOfMeasureUID");
			}
			set
			{
				this.SetColumnValueDirect("UnitOfMeasureUID", value);
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The alternate unit of measure (AUM) for this object (like LF, CY, MI, etc.)
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public override Guid AlternateUnitOfMeasureUID
		{
			get
			{
				return this.GetColumnGuid("AlternateUnitOfMeasureUID");
			}
			set
			{
				this.SetColumnValueDirect("AlternateUnitOfMeasureUID", this.ConvertGuid(value));
			}
		}

		//*******************************************************************************
		/// <summary>
		/// The currency of this object
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
			IsNullAllowed = false,
			EnablingProperty = "IsCurrencyUIDEnabled",
			IsCurrencyColumn = true,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public override Guid CurrencyUID
		{
			get
			{
				return this.GetColumnGuid("CurrencyUID");
			}
			set
			{
				this.SetColumnValueDirect("CurrencyUID", value);
			}
		}
		#endregion

		#region Budget Column Handlers

		//*******************************************************************************
		/// <summary>
		/// returns the Columns UID for the related Budget
		/// 
		/// if absent, defaults to an empty GUID
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("BudgetItemUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false,
		   FactoryName = "TalvoNix.PayItemServices.Budget.PayItemBudgetItemFactory",
		   IsOwner = true)]
		public Guid BudgetItemUID
		{
			get
			{
				return this.GetColumnGuid("BudgetItemUID");
			}
			set
			{
				this.SetColumnValueDirect("BudgetItemUID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("AlertJobMin", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Four, FieldFormat = FieldFormat.Number,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public double AlertJobMin
		{
			get
			{
				return this.GetColumnDouble("AlertJobMin");
			}
			set
			{
				this.SetColumnValueDirect("AlertJobMin", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("AlertJobMax", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Four, FieldFormat = FieldFormat.Number,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public double AlertJobMax
		{
			get
			{
				return this.GetColumnDouble("AlertJobMax");
			}
			set
			{
				this.SetColumnValueDirect("AlertJobMax", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("AlertPriceMin", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Number,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		[ViewDependentColumn("AlertPriceMin", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity AlertPriceMin
		{
			get
			{
				return this.GetColumnUnitQuantity("AlertPriceMin");
			}
			set
			{
				this.SetColumnValueDirect("AlertPriceMin", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("AlertPriceMax", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Number,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		[ViewDependentColumn("AlertPriceMax", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity AlertPriceMax
		{
			get
			{
				return this.GetColumnUnitQuantity("AlertPriceMax");
			}
			set
			{
				this.SetColumnValueDirect("AlertPriceMax", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory",
			PickRegisterImageName = "FoundationSetupData.svg", IsPickSettingColumnValue = true,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid AccountUID
		{
			get
			{
				return this.GetColumnGuid("AccountUID");
			}
			set
			{
				this.SetColumnValueDirect("AccountUID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 1f,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag1UID
		{
			get
			{
				return this.GetColumnGuid("UserTag1UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag1UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2f,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag2UID
		{
			get
			{
				return this.GetColumnGuid("UserTag2UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag2UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 3f,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag3UID
		{
			get
			{
				return this.GetColumnGuid("UserTag3UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag3UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag4UID
		{
			get
			{
				return this.GetColumnGuid("UserTag4UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag4UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag5UID
		{
			get
			{
				return this.GetColumnGuid("UserTag5UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag5UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag6UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag6UID
		{
			get
			{
				return this.GetColumnGuid("UserTag6UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag6UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag7UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag7UID
		{
			get
			{
				return this.GetColumnGuid("UserTag7UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag7UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag8UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag8UID
		{
			get
			{
				return this.GetColumnGuid("UserTag8UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag8UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag9UID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.JobServices.UserTagFactory",
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag9UID
		{
			get
			{
				return this.GetColumnGuid("UserTag9UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag9UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserTag10UID", SqlDbType.UniqueIdentifier, 16,
						FactoryName = "TalvoNix.JobServices.UserTagFactory",
						CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public Guid UserTag10UID
		{
			get
			{
				return this.GetColumnGuid("UserTag10UID");
			}
			set
			{
				this.SetColumnValueDirect("UserTag10UID", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined1
		{
			get
			{
				return this.GetColumnString("UserDefined1");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined1", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined2
		{
			get
			{
				return this.GetColumnString("UserDefined2");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined2", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined3
		{
			get
			{
				return this.GetColumnString("UserDefined3");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined3", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined4", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined4
		{
			get
			{
				return this.GetColumnString("UserDefined4");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined4", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined5", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined5
		{
			get
			{
				return this.GetColumnString("UserDefined5");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined5", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined6", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined6
		{
			get
			{
				return this.GetColumnString("UserDefined6");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined6", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined7", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined7
		{
			get
			{
				return this.GetColumnString("UserDefined7");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined7", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined8", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined8
		{
			get
			{
				return this.GetColumnString("UserDefined8");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined8", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined9", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined9
		{
			get
			{
				return this.GetColumnString("UserDefined9");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined9", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("UserDefined10", SqlDbType.NVarChar, 250,
		IsHyperlinkingAllowed = true,
		IsDisplayedInLookUpEdit = false,
		CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string UserDefined10
		{
			get
			{
				return this.GetColumnString("UserDefined10");
			}
			set
			{
				this.SetColumnValueDirect("UserDefined10", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("ProposalSubtotal", SqlDbType.Bit, 1, IsExcelLinkingAllowed = false,
		  CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public bool ProposalSubtotal
		{
			get
			{
				return this.GetColumnBool("ProposalSubtotal");
			}
			set
			{
				this.SetColumnValueDirect("ProposalSubtotal", value);
			}
		}

		/// <summary>
		/// Expanded due to IPayItem interface requirements
		/// </summary>
		//*******************************************************************************
		[DatabaseColumn("ProposalSubtotalDescription", SqlDbType.NVarChar, 100,
			CaptionFactoryName = "TalvoNix.PayItemServices.PayItemFactory")]
		public string ProposalSubtotalDescription
		{
			get
			{
				return this.GetColumnString("ProposalSubtotalDescription");
			}
			set
			{
				this.SetColumnValueDirect("ProposalSubtotalDescription", value);
			}
		}

		#endregion

		#region Private Methods.

		private void SetMargin(double value)
		{
			// Rounding happens after scaling back, so the three decimals are those of the
			// percentage, not of the fraction.
			this.SetColumnValueDirect("Margin", System.Math.Round(value * 100, 3));
		}
		//*******************************************************************************
		/// <summary>
		/// helper function to run the rounding routine for a unit price...
		/// </summary>
		/// <param name="tempUnitPrice"></param>
		//*******************************************************************************
		private void RoundUnitPrice(UnitQuantity tempUnitPrice)
		{
			// The order here must hold: round first, derive the total from the rounded price, and
			// only then store the price, because UpdatePrices works from the passed value. When
			// this is reached from the TotalPrice branch of UpdatePrices the guard is already set,
			// so only the rounding and the store take effect.
			tempUnitPrice = PayItemFactory.GetFactory().Round(tempUnitPrice, this.RoundingPrecision);
			this.UpdatePrices("UnitPrice", tempUnitPrice);
			this.SetColumnValueDirect("UnitPrice", tempUnitPrice);
		}

		//*******************************************************************************
		/// <summary>
		/// updates the pay item with the new price information
		/// </summary>
		/// <param name="fieldName"></param>
		/// <param name="newValue"></param>
		//*******************************************************************************
		private void UpdatePrices(string fieldName, object newValue)
		{
			//if we are not already updating - and are accessing one of the prices
			//note that this is NOT atomic since if multiple threads have acccess to the
			//same object the part between the if and the the value is set to true - might have
			//context switched in the middle
			if (!mIsUpdatingPrices)
			{
				// The flag stops the re-entry loop. Setting UnitPrice or TotalPrice inside this
				// block calls back into UpdatePrices, which returns at once while the flag is set,
				// so each change is derived only once. The flag is set inside the try so the
				// finally clears it even when a setter throws.
				try
				{
					mIsUpdatingPrices = true;
					using (new BatchHelper(mJob, mFactory))
					{
						//pay quantity changed
						if (fieldName.Equals("OriginalPayQuantity"))
						{
							this.TotalPrice = (Quantity)newValue * UnitPrice;
						}
						else if (fieldName.Equals("UnitPrice"))
						{
							// This uses the incoming, already rounded price rather than the stored
							// one, because RoundUnitPrice calls this before it stores UnitPrice.
							// E.g. quantity 10 at 2.5 gives a total of 25.
							this.TotalPrice = this.OriginalPayQuantity * (UnitQuantity)newValue;
						}
						else if (fieldName.Equals("TotalPrice"))
						{
							//default back the unit price based on the total price
							this.UnitPrice = mFactory.GetGoodValue((double)newValue / this.OriginalPayQuantity);
							// For a typed total, the unit price is derived first through the
							// UnitPrice setter, which rounds it with RoundingPrecision. The total
							// is then rebuilt from that rounded price, so the stored total can
							// differ from what was typed. E.g. total 1000 over quantity 3 gives
							// 333.333…; if rounding keeps 333.33, the total becomes 999.99.
							this.TotalPrice = this.UnitPrice * this.OriginalPayQuantity;
						}
					}
				}
				finally
				{
					//finish up the Qty Update...
					mIsUpdatingPrices = false;
				}
			}
		}

		//*******************************************************************************
		/// <summary>
		/// Update the quantity variance and group for the original quantities.
		/// </summary>
		//*******************************************************************************
		private void UpdateQtyVariance()
		{
			// Variance is forecast minus pay. Pay 100 with forecast 120 gives +20, "Over Run" and
			// 20%; pay 100 with forecast 80 gives -20, "Under Run" and -20%.
			this.QtyVariance = this.OriginalForecastQuantity - this.OriginalPayQuantity;
			// Zero is tested with the IsZero tolerance on Value, while the sign below is read from
			// StoredValue, so a difference inside that tolerance counts as "Even Run".
			if (BusinessObject.IsZero(this.QtyVariance.Value))
			{
				this.QtyVarianceGroup = "Even Run";
			}
			else if (this.QtyVariance.StoredValue < 0)
			{
				this.QtyVarianceGroup = "Under Run";
			}
			else
			{
				this.QtyVarianceGroup = "Over Run";
			}

			// With a zero pay quantity the percentage is set to 0 instead of dividing, whatever
			// the forecast.
			if (BusinessObject.IsZero(this.OriginalPayQuantity.Value))
			{
				this.QtyVariancePercentage = 0;
			}
			else
			{
				this.QtyVariancePercentage = this.QtyVariance / this.OriginalPayQuantity * 100;
			}
		}

		//*******************************************************************************
		/// <summary>
		/// sets the position code based on the highest existing position code
		/// <note>
		/// The new position code is the last numeric position code incremented by one,
		/// or "1" if none can be found.
		/// </note>
		/// </summary>
		//*******************************************************************************
		private void SetPositionCode()
		{
			//don't change the position code if it's set...
			if (string.IsNullOrEmpty(this.PositionCode))
			{
				string strLastPositionCode = null;
				//get all the pay items and find the one that has
				//the highest position code then format that position
				//code and use it for this pay item...
				var factories =
					new BusinessObjectFactory[] { this.mFactory, PayItemFactory.GetFactory()};
				// Candidates are searched before real pay items. The first factory whose last
				// entry by HiddenSort is not this object supplies the code, and the second factory
				// is then not consulted. An empty factory, or one whose last entry is this object,
				// falls through to the next.
				foreach (var factory in factories)
				{
					PayItemFactory payItemFactory = factory as PayItemFactory;
					// The last entry by HiddenSort is taken, not the largest number. OrderBy
					// compares the strings with the default, culture-sensitive string comparer.
					IPayItem payItem = (payItemFactory != null
						? payItemFactory.GetPayItems(mJob, null)
						: factory.GetBusinessObjects(mJob))
						.OfType<IPayItem>()
						.OrderBy(pi => pi.HiddenSort)
						.LastOrDefault();

					// ReferenceEquals skips this object when it is itself the last entry.
					if (payItem != null && !object.ReferenceEquals(payItem, this))
					{
						strLastPositionCode = payItem.PositionCode;
						break;
					}
				}

				int intLastPositionCode;
				string strNewPositionCode;
				// A missing code, a non-integer, or one outside the int range restarts at "1".
				// E.g. "41" gives "42", while "A-7" gives "1".
				if (string.IsNullOrEmpty(strLastPositionCode) ||
					!int.TryParse(strLastPositionCode, out intLastPositionCode))
				{
					strNewPositionCode = "1";
				}
				else
				{
					strNewPositionCode = (++intLastPositionCode).ToString();
				}

				this.PositionCode = strNewPositionCode;
			}
		}
		#endregion
	}
}
