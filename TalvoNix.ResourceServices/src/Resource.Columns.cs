/*
 * Maps the stored columns of a resource onto typed properties. Each getter reads its column
 * through the GetColumn reader for its type, and each setter writes through SetColumnValueDirect,
 * both by the same name string the DatabaseColumn attribute gives, so renaming a column means
 * changing all three together. The attributes carry the SQL type and size plus flags such as
 * IsReadOnly, IsCloneable and FactoryName. ViewDependentColumn marks values that depend on unit of
 * measure or currency. Every property is virtual except AlternateUnitOfMeasureUID, which overrides
 * a base member.
 */
using System;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// The stored columns of a resource (table Resources). Per-scale values are named with the
	/// scale at the end (ChargeRate1..3, BillingRate1..3, ...), as ResourceCost and ResourceEmployment
	/// read them.
	/// </summary>
	public partial class Resource
	{
		/// <summary>
		/// Code is the only column here marked non-null, unique and unique descriptor, the same
		/// flags OrganizationalCategory puts on the Description it matches across jobs by; its
		/// width is 50 characters against Description's 1000.
		/// </summary>
		[DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsNullAllowed = false, IsUnique = true, IsDisplayField = true, IsUniqueDescriptor = true)]
		public virtual string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}

		/// <summary>
		/// HumanReadableIndex is a float, so a column can take a value between two others: 0.5 here
		/// falls between Code's 0 and ResourceFileUID's 0.6, while the 1000.x values sit far above
		/// UnitCost's 1.
		/// </summary>
		[DatabaseColumn("Description", SqlDbType.NVarChar, 1000, HumanReadableIndex = 0.5f)]
		public virtual string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		/// <summary>
		/// Marked IsReadOnly, yet the setter still writes through SetColumnValueDirect; the
		/// LaborResource and RentedEquipmentResource constructors pass their resourceType on to the
		/// Resource base.
		/// </summary>
		[DatabaseColumn("ResourceType", SqlDbType.Int, 4, IsReadOnly = true)]
		public virtual int ResourceType
		{
			get { return GetColumnInt("ResourceType"); }
			set { SetColumnValueDirect("ResourceType", value); }
		}

		/// <summary>
		/// LaborResource.ApplyWageScaleFactors loops while scale &lt;= NumberOfScales and scale
		/// &lt;= 3, so with NumberOfScales 2 only scale 2 gets a derived base wage, and with 1 none
		/// does; LaborResource reports a DefaultNumberOfScales of 3.
		/// </summary>
		[DatabaseColumn("NumberOfScales", SqlDbType.Int, 4, HumanReadableIndex = 0.9f)]
		public virtual int NumberOfScales
		{
			get { return GetColumnInt("NumberOfScales"); }
			set { SetColumnValueDirect("NumberOfScales", value); }
		}

		[DatabaseColumn("ResourceFileUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.6f, FactoryName = "TalvoNix.ResourceServices.ResourceFileFactory")]
		public virtual Guid ResourceFileUID
		{
			get { return GetColumnGuid("ResourceFileUID"); }
			set { SetColumnValueDirect("ResourceFileUID", value); }
		}

		/// <summary>
		/// The FactoryName string here equals
		/// OrganizationalCategoryFactory.ASSEMBLY_AND_CLASS_NAME, so a rename of that class would
		/// have to be repeated in this attribute.
		/// </summary>
		[DatabaseColumn("OrganizationalCategoryUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.71f, FactoryName = "TalvoNix.ResourceServices.OrganizationalCategoryFactory")]
		public virtual Guid OrganizationalCategoryUID
		{
			get { return GetColumnGuid("OrganizationalCategoryUID"); }
			set { SetColumnValueDirect("OrganizationalCategoryUID", value); }
		}

		[DatabaseColumn("GeographicAreaUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.72f, FactoryName = "TalvoNix.ResourceServices.GeographicAreaFactory")]
		public virtual Guid GeographicAreaUID
		{
			get { return GetColumnGuid("GeographicAreaUID"); }
			set { SetColumnValueDirect("GeographicAreaUID", value); }
		}

		[DatabaseColumn("WageZoneUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.73f, FactoryName = "TalvoNix.ResourceServices.WageZoneFactory")]
		public virtual Guid WageZoneUID
		{
			get { return GetColumnGuid("WageZoneUID"); }
			set { SetColumnValueDirect("WageZoneUID", value); }
		}

		/// <summary>
		/// QuoteGroupUID at 0.731 and QuotedCompanyName at 0.732 fit between WageZoneUID's 0.73 and
		/// AccountUID's 0.7391 without renumbering either.
		/// </summary>
		[DatabaseColumn("QuoteGroupUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.731f, FactoryName = "TalvoNix.JobServices.QuoteGroupTagFactory")]
		public virtual Guid QuoteGroupUID
		{
			get { return GetColumnGuid("QuoteGroupUID"); }
			set { SetColumnValueDirect("QuoteGroupUID", value); }
		}

		/// <summary>
		/// AccountUID and FuelAccountUID name the same AccountFactory in DataFoundationServices, so
		/// one resource can point to two accounts at once.
		/// </summary>
		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.7391f, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory")]
		public virtual Guid AccountUID
		{
			get { return GetColumnGuid("AccountUID"); }
			set { SetColumnValueDirect("AccountUID", value); }
		}

		/// <summary>
		/// CostDriverUID and CostCurveUID name factories in this namespace and take indices 0.7392
		/// and 0.7393, right after AccountUID's 0.7391.
		/// </summary>
		[DatabaseColumn("CostDriverUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.7392f, FactoryName = "TalvoNix.ResourceServices.CostDriverFactory")]
		public virtual Guid CostDriverUID
		{
			get { return GetColumnGuid("CostDriverUID"); }
			set { SetColumnValueDirect("CostDriverUID", value); }
		}

		[DatabaseColumn("CostCurveUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.7393f, FactoryName = "TalvoNix.ResourceServices.CostCurveFactory")]
		public virtual Guid CostCurveUID
		{
			get { return GetColumnGuid("CostCurveUID"); }
			set { SetColumnValueDirect("CostCurveUID", value); }
		}

		/// <summary>
		/// Tag1UID, Tag2UID and Tag3UID all name UserTagFactory and differ only in column name and
		/// index (0.74, 0.75, 0.76).
		/// </summary>
		[DatabaseColumn("Tag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.74f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public virtual Guid Tag1UID
		{
			get { return GetColumnGuid("Tag1UID"); }
			set { SetColumnValueDirect("Tag1UID", value); }
		}

		[DatabaseColumn("Tag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.75f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public virtual Guid Tag2UID
		{
			get { return GetColumnGuid("Tag2UID"); }
			set { SetColumnValueDirect("Tag2UID", value); }
		}

		[DatabaseColumn("Tag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.76f, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public virtual Guid Tag3UID
		{
			get { return GetColumnGuid("Tag3UID"); }
			set { SetColumnValueDirect("Tag3UID", value); }
		}

		/// <summary>
		/// QuantityRollUpUID has no HumanReadableIndex, unlike the UID columns around it.
		/// </summary>
		[DatabaseColumn("QuantityRollUpUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.DataFoundationServices.QuantityRollUpFactory")]
		public virtual Guid QuantityRollUpUID
		{
			get { return GetColumnGuid("QuantityRollUpUID"); }
			set { SetColumnValueDirect("QuantityRollUpUID", value); }
		}

		/// <summary>
		/// The fuel columns live on the Resource base, so every resource type has them, labor
		/// included; equipment types add fuel behavior through overrides such as
		/// RentedEquipmentResource.CostDataFuelFieldName.
		/// </summary>
		[DatabaseColumn("FuelCostUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.77f, FactoryName = "TalvoNix.ResourceServices.FuelCostFactory")]
		public virtual Guid FuelCostUID
		{
			get { return GetColumnGuid("FuelCostUID"); }
			set { SetColumnValueDirect("FuelCostUID", value); }
		}

		/// <summary>
		/// FuelConsumption is a Quantity marked as depending on the unit of measure, unlike plain
		/// double columns such as WastePercent.
		/// </summary>
		[DatabaseColumn("FuelConsumption", SqlDbType.Float, 8, HumanReadableIndex = 0.78f)]
		[ViewDependentColumn("FuelConsumption", ViewDependency.UnitOfMeasure)]
		public virtual Quantity FuelConsumption
		{
			get { return GetColumnQuantity("FuelConsumption"); }
			set { SetColumnValueDirect("FuelConsumption", value); }
		}

		[DatabaseColumn("FuelAccountUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 0.7901f, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory")]
		public virtual Guid FuelAccountUID
		{
			get { return GetColumnGuid("FuelAccountUID"); }
			set { SetColumnValueDirect("FuelAccountUID", value); }
		}

		/// <summary>
		/// This is the only override in this file: the base type already declares
		/// AlternateUnitOfMeasureUID, and this part backs it with its own column.
		/// </summary>
		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public override Guid AlternateUnitOfMeasureUID
		{
			get { return GetColumnGuid("AlternateUnitOfMeasureUID"); }
			set { SetColumnValueDirect("AlternateUnitOfMeasureUID", value); }
		}

		/// <summary>
		/// DefaultQuantity, WastePercent and ProductivityFactor form the 1000.1x index group, with
		/// two, three and two decimal places. RentedEquipmentResource returns true from
		/// CanHaveProductivityFactor, and every resource stores this column.
		/// </summary>
		[DatabaseColumn("DefaultQuantity", SqlDbType.Float, 8, HumanReadableIndex = 1000.1f, DecimalPrecision = DecimalPrecision.Two)]
		[ViewDependentColumn("DefaultQuantity", ViewDependency.UnitOfMeasure)]
		public virtual Quantity DefaultQuantity
		{
			get { return GetColumnQuantity("DefaultQuantity"); }
			set { SetColumnValueDirect("DefaultQuantity", value); }
		}

		[DatabaseColumn("WastePercent", SqlDbType.Float, 8, HumanReadableIndex = 1000.12f, DecimalPrecision = DecimalPrecision.Three)]
		public virtual double WastePercent
		{
			get { return GetColumnDouble("WastePercent"); }
			set { SetColumnValueDirect("WastePercent", value); }
		}

		[DatabaseColumn("ProductivityFactor", SqlDbType.Float, 8, HumanReadableIndex = 1000.13f, DecimalPrecision = DecimalPrecision.Two)]
		public virtual double ProductivityFactor
		{
			get { return GetColumnDouble("ProductivityFactor"); }
			set { SetColumnValueDirect("ProductivityFactor", value); }
		}

		/// <summary>
		/// UnitCost is a read-only UnitQuantity marked IsUnitValue and dependent on both unit of
		/// measure and currency; its setter still writes directly.
		/// </summary>
		[DatabaseColumn("UnitCost", SqlDbType.Float, 8, HumanReadableIndex = 1, IsReadOnly = true, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("UnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity UnitCost
		{
			get { return GetColumnUnitQuantity("UnitCost"); }
			set { SetColumnValueDirect("UnitCost", value); }
		}

		/// <summary>
		/// Columns exist for three scales whatever NumberOfScales holds, so a resource with
		/// NumberOfScales 1 still stores ChargeRate2 and ChargeRate3. None of the per-scale rate
		/// columns shows in look-up edits.
		/// </summary>
		[DatabaseColumn("ChargeRate1", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("ChargeRate1", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity ChargeRate1
		{
			get { return GetColumnUnitQuantity("ChargeRate1"); }
			set { SetColumnValueDirect("ChargeRate1", value); }
		}

		[DatabaseColumn("ChargeRate2", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("ChargeRate2", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity ChargeRate2
		{
			get { return GetColumnUnitQuantity("ChargeRate2"); }
			set { SetColumnValueDirect("ChargeRate2", value); }
		}

		[DatabaseColumn("ChargeRate3", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("ChargeRate3", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity ChargeRate3
		{
			get { return GetColumnUnitQuantity("ChargeRate3"); }
			set { SetColumnValueDirect("ChargeRate3", value); }
		}

		/// <summary>
		/// Each billing scale has four columns: a rate and a markup as currency UnitQuantity
		/// values, a markup percent to three decimal places, and an integer driver marked
		/// IsEnumeration.
		/// </summary>
		[DatabaseColumn("BillingRate1", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRate1", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity BillingRate1
		{
			get { return GetColumnUnitQuantity("BillingRate1"); }
			set { SetColumnValueDirect("BillingRate1", value); }
		}

		[DatabaseColumn("BillingRateMarkup1", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRateMarkup1", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity BillingRateMarkup1
		{
			get { return GetColumnUnitQuantity("BillingRateMarkup1"); }
			set { SetColumnValueDirect("BillingRateMarkup1", value); }
		}

		[DatabaseColumn("BillingRateMarkupPercent1", SqlDbType.Float, 8, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Three)]
		public virtual double BillingRateMarkupPercent1
		{
			get { return GetColumnDouble("BillingRateMarkupPercent1"); }
			set { SetColumnValueDirect("BillingRateMarkupPercent1", value); }
		}

		/// <summary>
		/// Stored as a plain Int; IsEnumeration marks it as taking enumerated values.
		/// </summary>
		[DatabaseColumn("BillingInfoDriver1", SqlDbType.Int, 4, IsEnumeration = true)]
		public virtual int BillingInfoDriver1
		{
			get { return GetColumnInt("BillingInfoDriver1"); }
			set { SetColumnValueDirect("BillingInfoDriver1", value); }
		}

		[DatabaseColumn("BillingRate2", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRate2", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity BillingRate2
		{
			get { return GetColumnUnitQuantity("BillingRate2"); }
			set { SetColumnValueDirect("BillingRate2", value); }
		}

		[DatabaseColumn("BillingRateMarkup2", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRateMarkup2", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity BillingRateMarkup2
		{
			get { return GetColumnUnitQuantity("BillingRateMarkup2"); }
			set { SetColumnValueDirect("BillingRateMarkup2", value); }
		}

		[DatabaseColumn("BillingRateMarkupPercent2", SqlDbType.Float, 8, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Three)]
		public virtual double BillingRateMarkupPercent2
		{
			get { return GetColumnDouble("BillingRateMarkupPercent2"); }
			set { SetColumnValueDirect("BillingRateMarkupPercent2", value); }
		}

		[DatabaseColumn("BillingInfoDriver2", SqlDbType.Int, 4, IsEnumeration = true)]
		public virtual int BillingInfoDriver2
		{
			get { return GetColumnInt("BillingInfoDriver2"); }
			set { SetColumnValueDirect("BillingInfoDriver2", value); }
		}

		[DatabaseColumn("BillingRate3", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRate3", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity BillingRate3
		{
			get { return GetColumnUnitQuantity("BillingRate3"); }
			set { SetColumnValueDirect("BillingRate3", value); }
		}

		[DatabaseColumn("BillingRateMarkup3", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRateMarkup3", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity BillingRateMarkup3
		{
			get { return GetColumnUnitQuantity("BillingRateMarkup3"); }
			set { SetColumnValueDirect("BillingRateMarkup3", value); }
		}

		[DatabaseColumn("BillingRateMarkupPercent3", SqlDbType.Float, 8, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Three)]
		public virtual double BillingRateMarkupPercent3
		{
			get { return GetColumnDouble("BillingRateMarkupPercent3"); }
			set { SetColumnValueDirect("BillingRateMarkupPercent3", value); }
		}

		[DatabaseColumn("BillingInfoDriver3", SqlDbType.Int, 4, IsEnumeration = true)]
		public virtual int BillingInfoDriver3
		{
			get { return GetColumnInt("BillingInfoDriver3"); }
			set { SetColumnValueDirect("BillingInfoDriver3", value); }
		}

		/// <summary>
		/// These three columns drive LaborResource.ApplyWageScaleFactors. While
		/// IsUsingWageScaleFactors is false, nothing is derived. When it is true, scale n's Labor
		/// Base cost is scale 1's times that scale's factor. Example: a base wage of 30 with
		/// WageScale2Factor 1.5 and WageScale3Factor 2 gives 45 and 60.
		/// </summary>
		[DatabaseColumn("IsUsingWageScaleFactors", SqlDbType.Bit, 1)]
		public virtual bool IsUsingWageScaleFactors
		{
			get { return GetColumnBool("IsUsingWageScaleFactors"); }
			set { SetColumnValueDirect("IsUsingWageScaleFactors", value); }
		}

		/// <summary>
		/// The factor multiplies the scale 1 wage with no range check, so a factor of 0 sets that
		/// scale's base wage to 0 and a factor of 1 copies it unchanged.
		/// </summary>
		[DatabaseColumn("WageScale2Factor", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Three)]
		public virtual double WageScale2Factor
		{
			get { return GetColumnDouble("WageScale2Factor"); }
			set { SetColumnValueDirect("WageScale2Factor", value); }
		}

		[DatabaseColumn("WageScale3Factor", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Three)]
		public virtual double WageScale3Factor
		{
			get { return GetColumnDouble("WageScale3Factor"); }
			set { SetColumnValueDirect("WageScale3Factor", value); }
		}

		[DatabaseColumn("IsQuoteable", SqlDbType.Bit, 1)]
		public virtual bool IsQuoteable
		{
			get { return GetColumnBool("IsQuoteable"); }
			set { SetColumnValueDirect("IsQuoteable", value); }
		}

		/// <summary>
		/// QuotedPrice through AwardeeUID, eight columns in all, are the ones marked IsCloneable =
		/// false; QuotedCompanyName further down does not carry that flag.
		/// </summary>
		[DatabaseColumn("QuotedPrice", SqlDbType.Float, 8, IsCloneable = false, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("QuotedPrice", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity QuotedPrice
		{
			get { return GetColumnUnitQuantity("QuotedPrice"); }
			set { SetColumnValueDirect("QuotedPrice", value); }
		}
		[DatabaseColumn("QuotedBond", SqlDbType.Float, 8, IsCloneable = false, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("QuotedBond", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity QuotedBond
		{
			get { return GetColumnUnitQuantity("QuotedBond"); }
			set { SetColumnValueDirect("QuotedBond", value); }
		}
		[DatabaseColumn("QuotedTaxes", SqlDbType.Float, 8, IsCloneable = false, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("QuotedTaxes", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity QuotedTaxes
		{
			get { return GetColumnUnitQuantity("QuotedTaxes"); }
			set { SetColumnValueDirect("QuotedTaxes", value); }
		}
		[DatabaseColumn("QuotedConditions", SqlDbType.Float, 8, IsCloneable = false, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("QuotedConditions", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity QuotedConditions
		{
			get { return GetColumnUnitQuantity("QuotedConditions"); }
			set { SetColumnValueDirect("QuotedConditions", value); }
		}
		/// <summary>
		/// QuotedTotal is its own stored column; nothing in these properties sums Price, Bond,
		/// Taxes and Conditions into it.
		/// </summary>
		[DatabaseColumn("QuotedTotal", SqlDbType.Float, 8, IsCloneable = false, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("QuotedTotal", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public virtual UnitQuantity QuotedTotal
		{
			get { return GetColumnUnitQuantity("QuotedTotal"); }
			set { SetColumnValueDirect("QuotedTotal", value); }
		}
		[DatabaseColumn("QuotedContactName", SqlDbType.NVarChar, 100, IsCloneable = false)]
		public virtual string QuotedContactName
		{
			get { return GetColumnString("QuotedContactName"); }
			set { SetColumnValueDirect("QuotedContactName", value); }
		}
		[DatabaseColumn("QuotedBusinessPhoneNumber", SqlDbType.NVarChar, 50, IsCloneable = false)]
		public virtual string QuotedBusinessPhoneNumber
		{
			get { return GetColumnString("QuotedBusinessPhoneNumber"); }
			set { SetColumnValueDirect("QuotedBusinessPhoneNumber", value); }
		}
		/// <summary>
		/// AwardeeUID names no factory, unlike the other UID columns here except MemberUID-style
		/// references.
		/// </summary>
		[DatabaseColumn("AwardeeUID", SqlDbType.UniqueIdentifier, 16, IsCloneable = false)]
		public virtual Guid AwardeeUID
		{
			get { return GetColumnGuid("AwardeeUID"); }
			set { SetColumnValueDirect("AwardeeUID", value); }
		}
		/// <summary>
		/// CostSourceUID names CostSourceFactory in JobServices, the namespace that also holds
		/// QuoteGroupTagFactory and UserTagFactory.
		/// </summary>
		[DatabaseColumn("CostSourceUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.CostSourceFactory")]
		public virtual Guid CostSourceUID
		{
			get { return GetColumnGuid("CostSourceUID"); }
			set { SetColumnValueDirect("CostSourceUID", value); }
		}
		/// <summary>
		/// OriginalCurrencyUID names CurrencyFactory in UnitConversionServices, the same namespace
		/// as the UnitOfMeasureFactory that AlternateUnitOfMeasureUID names.
		/// </summary>
		[DatabaseColumn("OriginalCurrencyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory")]
		public virtual Guid OriginalCurrencyUID
		{
			get { return GetColumnGuid("OriginalCurrencyUID"); }
			set { SetColumnValueDirect("OriginalCurrencyUID", value); }
		}
		[DatabaseColumn("IsLocked", SqlDbType.Bit, 1)]
		public virtual bool IsLocked
		{
			get { return GetColumnBool("IsLocked"); }
			set { SetColumnValueDirect("IsLocked", value); }
		}

		/// <summary>
		/// At 550 characters it is wider than the other quoted text columns, which are 100 and 50.
		/// </summary>
		[DatabaseColumn("QuotedCompanyName", SqlDbType.NVarChar, 550, HumanReadableIndex = 0.732f)]
		public virtual string QuotedCompanyName
		{
			get { return GetColumnString("QuotedCompanyName"); }
			set { SetColumnValueDirect("QuotedCompanyName", value); }
		}

		/// <summary>
		/// AwardeeDBEType is a plain Int without IsEnumeration, unlike the BillingInfoDriver
		/// columns.
		/// </summary>
		[DatabaseColumn("AwardeeDBEType", SqlDbType.Int, 4)]
		public virtual int AwardeeDBEType
		{
			get { return GetColumnInt("AwardeeDBEType"); }
			set { SetColumnValueDirect("AwardeeDBEType", value); }
		}

		/// <summary>
		/// MinorityGoalAllowance is a plain double with no DecimalPrecision set, unlike
		/// SalesTaxRate just below.
		/// </summary>
		[DatabaseColumn("MinorityGoalAllowance", SqlDbType.Float, 8, HumanReadableIndex = 1000.21f)]
		public virtual double MinorityGoalAllowance
		{
			get { return GetColumnDouble("MinorityGoalAllowance"); }
			set { SetColumnValueDirect("MinorityGoalAllowance", value); }
		}

		[DatabaseColumn("IsTaxStandard", SqlDbType.Bit, 1, HumanReadableIndex = 1000.3f)]
		public virtual bool IsTaxStandard
		{
			get { return GetColumnBool("IsTaxStandard"); }
			set { SetColumnValueDirect("IsTaxStandard", value); }
		}

		/// <summary>
		/// SalesTaxRate keeps three decimal places and is stored beside the IsTaxStandard flag;
		/// neither property reads the other.
		/// </summary>
		[DatabaseColumn("SalesTaxRate", SqlDbType.Float, 8, HumanReadableIndex = 1000.4f, DecimalPrecision = DecimalPrecision.Three)]
		public virtual double SalesTaxRate
		{
			get { return GetColumnDouble("SalesTaxRate"); }
			set { SetColumnValueDirect("SalesTaxRate", value); }
		}

		/// <summary>
		/// IsSuspended is read-only by attribute; its setter still writes the column directly.
		/// </summary>
		[DatabaseColumn("IsSuspended", SqlDbType.Bit, 1, IsReadOnly = true)]
		public virtual bool IsSuspended
		{
			get { return GetColumnBool("IsSuspended"); }
			set { SetColumnValueDirect("IsSuspended", value); }
		}

		/// <summary>
		/// The maintenance columns hold an editable factor, read-only man-hours, two flags and
		/// MaintenanceLaborAssemblyUID, which names ResourceAssemblyFactory.
		/// </summary>
		[DatabaseColumn("MaintenanceManHourFactor", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Three)]
		public virtual double MaintenanceManHourFactor
		{
			get { return GetColumnDouble("MaintenanceManHourFactor"); }
			set { SetColumnValueDirect("MaintenanceManHourFactor", value); }
		}

		[DatabaseColumn("MaintenanceManHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public virtual double MaintenanceManHours
		{
			get { return GetColumnDouble("MaintenanceManHours"); }
			set { SetColumnValueDirect("MaintenanceManHours", value); }
		}

		[DatabaseColumn("AutoCalcMaintenanceLaborManHours", SqlDbType.Bit, 1)]
		public virtual bool AutoCalcMaintenanceLaborManHours
		{
			get { return GetColumnBool("AutoCalcMaintenanceLaborManHours"); }
			set { SetColumnValueDirect("AutoCalcMaintenanceLaborManHours", value); }
		}

		/// <summary>
		/// UseDefaultMaintenanceLaborAssembly and MaintenanceLaborAssemblyUID are stored
		/// independently; setting one here never clears the other.
		/// </summary>
		[DatabaseColumn("UseDefaultMaintenanceLaborAssembly", SqlDbType.Bit, 1)]
		public virtual bool UseDefaultMaintenanceLaborAssembly
		{
			get { return GetColumnBool("UseDefaultMaintenanceLaborAssembly"); }
			set { SetColumnValueDirect("UseDefaultMaintenanceLaborAssembly", value); }
		}

		[DatabaseColumn("MaintenanceLaborAssemblyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.ResourceAssemblyFactory")]
		public virtual Guid MaintenanceLaborAssemblyUID
		{
			get { return GetColumnGuid("MaintenanceLaborAssemblyUID"); }
			set { SetColumnValueDirect("MaintenanceLaborAssemblyUID", value); }
		}

		/// <summary>
		/// The period columns hold a flag, a free-text PeriodType of up to 50 characters, hours per
		/// period to two decimals, and a currency amount per period. RentedEquipmentResource
		/// decides per cost category, through IsPeriodTypeAwareCategory, which categories are
		/// period aware.
		/// </summary>
		[DatabaseColumn("IsNonHourlyPeriodEnabled", SqlDbType.Bit, 1)]
		public virtual bool IsNonHourlyPeriodEnabled
		{
			get { return GetColumnBool("IsNonHourlyPeriodEnabled"); }
			set { SetColumnValueDirect("IsNonHourlyPeriodEnabled", value); }
		}

		[DatabaseColumn("PeriodType", SqlDbType.NVarChar, 50)]
		public virtual string PeriodType
		{
			get { return GetColumnString("PeriodType"); }
			set { SetColumnValueDirect("PeriodType", value); }
		}

		[DatabaseColumn("HoursPerPeriod", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
		public virtual double HoursPerPeriod
		{
			get { return GetColumnDouble("HoursPerPeriod"); }
			set { SetColumnValueDirect("HoursPerPeriod", value); }
		}

		[DatabaseColumn("AmountPerPeriod", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency)]
		public virtual double AmountPerPeriod
		{
			get { return GetColumnDouble("AmountPerPeriod"); }
			set { SetColumnValueDirect("AmountPerPeriod", value); }
		}

		/// <summary>
		/// UtilizationCount and UtilizationCountFromDependents are read-only Quantity values tied
		/// to the unit of measure; only UtilizationCount has a HumanReadableIndex.
		/// </summary>
		[DatabaseColumn("UtilizationCount", SqlDbType.Float, 8, HumanReadableIndex = 0.7905f, IsReadOnly = true)]
		[ViewDependentColumn("UtilizationCount", ViewDependency.UnitOfMeasure)]
		public virtual Quantity UtilizationCount
		{
			get { return GetColumnQuantity("UtilizationCount"); }
			set { SetColumnValueDirect("UtilizationCount", value); }
		}

		[DatabaseColumn("UtilizationCountFromDependents", SqlDbType.Float, 8, IsReadOnly = true)]
		[ViewDependentColumn("UtilizationCountFromDependents", ViewDependency.UnitOfMeasure)]
		public virtual Quantity UtilizationCountFromDependents
		{
			get { return GetColumnQuantity("UtilizationCountFromDependents"); }
			set { SetColumnValueDirect("UtilizationCountFromDependents", value); }
		}

		/// <summary>
		/// UtilizedDays, Weeks, Months and Years are four separate read-only columns at .791 to
		/// .794; none is computed from another in these properties.
		/// </summary>
		[DatabaseColumn("UtilizedDays", SqlDbType.Float, 8, HumanReadableIndex = .791f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public virtual double UtilizedDays
		{
			get { return GetColumnDouble("UtilizedDays"); }
			set { SetColumnValueDirect("UtilizedDays", value); }
		}

		[DatabaseColumn("UtilizedWeeks", SqlDbType.Float, 8, HumanReadableIndex = .792f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public virtual double UtilizedWeeks
		{
			get { return GetColumnDouble("UtilizedWeeks"); }
			set { SetColumnValueDirect("UtilizedWeeks", value); }
		}

		[DatabaseColumn("UtilizedMonths", SqlDbType.Float, 8, HumanReadableIndex = .793f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public virtual double UtilizedMonths
		{
			get { return GetColumnDouble("UtilizedMonths"); }
			set { SetColumnValueDirect("UtilizedMonths", value); }
		}

		[DatabaseColumn("UtilizedYears", SqlDbType.Float, 8, HumanReadableIndex = .794f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public virtual double UtilizedYears
		{
			get { return GetColumnDouble("UtilizedYears"); }
			set { SetColumnValueDirect("UtilizedYears", value); }
		}

		/// <summary>
		/// UserField1 to UserField10 are ten free-text columns of 50 characters each, at indices
		/// .801 to .810, and all allow hyperlinks.
		/// </summary>
		[DatabaseColumn("UserField1", SqlDbType.NVarChar, 50, HumanReadableIndex = .801f, IsHyperlinkingAllowed = true)]
		public virtual string UserField1
		{
			get { return GetColumnString("UserField1"); }
			set { SetColumnValueDirect("UserField1", value); }
		}

		[DatabaseColumn("UserField2", SqlDbType.NVarChar, 50, HumanReadableIndex = .802f, IsHyperlinkingAllowed = true)]
		public virtual string UserField2
		{
			get { return GetColumnString("UserField2"); }
			set { SetColumnValueDirect("UserField2", value); }
		}

		[DatabaseColumn("UserField3", SqlDbType.NVarChar, 50, HumanReadableIndex = .803f, IsHyperlinkingAllowed = true)]
		public virtual string UserField3
		{
			get { return GetColumnString("UserField3"); }
			set { SetColumnValueDirect("UserField3", value); }
		}

		[DatabaseColumn("UserField4", SqlDbType.NVarChar, 50, HumanReadableIndex = .804f, IsHyperlinkingAllowed = true)]
		public virtual string UserField4
		{
			get { return GetColumnString("UserField4"); }
			set { SetColumnValueDirect("UserField4", value); }
		}

		[DatabaseColumn("UserField5", SqlDbType.NVarChar, 50, HumanReadableIndex = .805f, IsHyperlinkingAllowed = true)]
		public virtual string UserField5
		{
			get { return GetColumnString("UserField5"); }
			set { SetColumnValueDirect("UserField5", value); }
		}

		[DatabaseColumn("UserField6", SqlDbType.NVarChar, 50, HumanReadableIndex = .806f, IsHyperlinkingAllowed = true)]
		public virtual string UserField6
		{
			get { return GetColumnString("UserField6"); }
			set { SetColumnValueDirect("UserField6", value); }
		}

		[DatabaseColumn("UserField7", SqlDbType.NVarChar, 50, HumanReadableIndex = .807f, IsHyperlinkingAllowed = true)]
		public virtual string UserField7
		{
			get { return GetColumnString("UserField7"); }
			set { SetColumnValueDirect("UserField7", value); }
		}

		[DatabaseColumn("UserField8", SqlDbType.NVarChar, 50, HumanReadableIndex = .808f, IsHyperlinkingAllowed = true)]
		public virtual string UserField8
		{
			get { return GetColumnString("UserField8"); }
			set { SetColumnValueDirect("UserField8", value); }
		}

		[DatabaseColumn("UserField9", SqlDbType.NVarChar, 50, HumanReadableIndex = .809f, IsHyperlinkingAllowed = true)]
		public virtual string UserField9
		{
			get { return GetColumnString("UserField9"); }
			set { SetColumnValueDirect("UserField9", value); }
		}

		[DatabaseColumn("UserField10", SqlDbType.NVarChar, 50, HumanReadableIndex = .810f, IsHyperlinkingAllowed = true)]
		public virtual string UserField10
		{
			get { return GetColumnString("UserField10"); }
			set { SetColumnValueDirect("UserField10", value); }
		}

		/// <summary>
		/// Notes holds up to 4000 characters, the widest column in this file.
		/// </summary>
		[DatabaseColumn("Notes", SqlDbType.NVarChar, 4000, HumanReadableIndex = .811f)]
		public virtual string Notes
		{
			get { return GetColumnString("Notes"); }
			set { SetColumnValueDirect("Notes", value); }
		}

		/// <summary>
		/// SourceJobCode is 200 characters wide, the same as
		/// PublishedJobActualResourceAssignment.JobCode.
		/// </summary>
		[DatabaseColumn("SourceJobCode", SqlDbType.NVarChar, 200, HumanReadableIndex = .812f)]
		public virtual string SourceJobCode
		{
			get { return GetColumnString("SourceJobCode"); }
			set { SetColumnValueDirect("SourceJobCode", value); }
		}

		[DatabaseColumn("SourceSystemName", SqlDbType.NVarChar, 200, HumanReadableIndex = .813f)]
		public virtual string SourceSystemName
		{
			get { return GetColumnString("SourceSystemName"); }
			set { SetColumnValueDirect("SourceSystemName", value); }
		}

		/// <summary>
		/// LastChanged and LastChangedBy are read-only by attribute, yet both have setters that
		/// write the column directly.
		/// </summary>
		[DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, HumanReadableIndex = .814f, IsReadOnly = true)]
		public virtual DateTime LastChanged
		{
			get { return GetColumnDateTime("LastChanged"); }
			set { SetColumnValueDirect("LastChanged", value); }
		}

		[DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50, HumanReadableIndex = .815f, IsReadOnly = true)]
		public virtual string LastChangedBy
		{
			get { return GetColumnString("LastChangedBy"); }
			set { SetColumnValueDirect("LastChangedBy", value); }
		}
	}
}
