using System.ComponentModel;
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
	/// <summary>
	/// Wire name is "TrackingItemDetailExpense". Each reference below has a matching optional
	/// sub-object, and all members are left out when null.
	/// </summary>
	[DataContract(Name = "TrackingItemDetailExpense")]
	[ApiType("TalvoNix.ServiceProviders.Api.TrackingDetailExpenseData, ServiceProvidersApi")]
	public class TrackingItemDetailExpenseData : DataContractObject
	{
		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a UnitOfMeasure sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("Alternate Unit Of Measure")]
		[HDRefColumn("AlternateUnitOfMeasureUID")]
		[RefType(typeof(UnitOfMeasureData))]
		public ObjectReference AlternateUnitOfMeasureRef { get; set; }
		/// <summary>
		/// Full unit object for AlternateUnitOfMeasureRef, required when the referenced unit does
		/// not exist.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UnitOfMeasureData AlternateUnitOfMeasure { get; set; }

		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a UnitOfMeasure sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("Unit Of Measure")]
		[HDRefColumn("UnitOfMeasureUID")]
		[RefType(typeof(UnitOfMeasureData))]
		public ObjectReference UnitOfMeasureRef { get; set; }
		/// <summary>
		/// Full unit object for UnitOfMeasureRef; it is separate from the alternate unit even
		/// though both use UnitOfMeasureData.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UnitOfMeasureData UnitOfMeasure { get; set; }

		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a currency sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("Currency")]
		[HDRefColumn("CurrencyUID")]
		[RefType(typeof(CurrencyData))]
		public ObjectReference CurrencyRef { get; set; }
		/// <summary>
		/// Expense currency is its own reference and is not tied to the parent detail's CurrencyRef
		/// by anything in this contract.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public CurrencyData Currency { get; set; }

		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a resource sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("Resource")]
		[HDRefColumn("ResourceUID")]
		[RefType(typeof(ResourceData))]
		public ObjectReference ResourceRef { get; set; }
		/// <summary>
		/// Full resource object for ResourceRef, needed when the resource does not exist.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public ResourceData Resource { get; set; }

		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a Contact sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("Contact")]
		[HDRefColumn("ContactUID")]
		[RefType(typeof(ContactData))]
		public ObjectReference ContactRef { get; set; }
		/// <summary>
		/// Full contact object for ContactRef, needed when the contact does not exist.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public ContactData Contact { get; set; }

		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a UserTag sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("User Tag1")]
		[HDRefColumn("UserTag1UID")]
		[RefType(typeof(UserTagData))]
		public ObjectReference UserTag1Ref { get; set; }
		/// <summary>
		/// Sub-object for UserTag1Ref. Expenses have three tag slots, bound to UserTag1UID through
		/// UserTag3UID.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UserTagData UserTag1 { get; set; }

		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a UserTag sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("User Tag2")]
		[HDRefColumn("UserTag2UID")]
		[RefType(typeof(UserTagData))]
		public ObjectReference UserTag2Ref { get; set; }
		/// <summary>
		/// Sub-object for UserTag2Ref, bound through UserTag2UID.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UserTagData UserTag2 { get; set; }

		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a UserTag sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("User Tag3")]
		[HDRefColumn("UserTag3UID")]
		[RefType(typeof(UserTagData))]
		public ObjectReference UserTag3Ref { get; set; }
		/// <summary>
		/// Sub-object for UserTag3Ref, bound through UserTag3UID.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UserTagData UserTag3 { get; set; }

		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a TrackingItemDetail sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("Tracking Item Detail")]
		[HDRefColumn("ProgressItemDetailUID")]
		[RefType(typeof(TrackingItemDetailData))]
		public ObjectReference TrackingItemDetailRef { get; set; }
		/// <summary>
		/// Back-reference to the owning detail; it is bound through ProgressItemDetailUID, so
		/// "Progress" and "Tracking" name the same entity. Filling this in while it also sits
		/// inside the parent's Expenses list makes the graph cyclic.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public TrackingItemDetailData TrackingItemDetail { get; set; }

		// [TrackingItemDetailExpenseModel] This sets the reference value. If the object does not exist you must also include a commitment sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("Commitment")]
		[HDRefColumn("CommitmentUID")]
		[RefType(typeof(CommitmentData))]
		public ObjectReference CommitmentRef { get; set; }
		/// <summary>
		/// Full commitment object for CommitmentRef, needed when the commitment does not exist.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public CommitmentData Commitment { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Add-ons")]
		public double? AddOnTotal { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Charge Rate 1")]
		public double? ChargeRate1 { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Charge Rate 2")]
		public double? ChargeRate2 { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Charge Rate 3")]
		public double? ChargeRate3 { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Description")]
		public string Description { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Employee Machine")]
		public TrackingItemDetailExpenseEmployeeMachine EmployeeMachine { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Expense Type")]
		public string ExpenseType { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("ST / Run")]
		public double? Hours { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("OT / Idle")]
		public double? Hours2 { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("DT / Op")]
		public double? Hours3 { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Always Include")]
		public bool? IgnoreAccrual { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Is Ad Hoc Expense")]
		public bool? IsAdHocExpense { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Billable")]
		public bool? IsBillable { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Is Cost Item Or Account Expense")]
		public bool? IsCostItemOrAccountExpense { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Is Delta")]
		public bool? IsDelta { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Is Employee Machine Expense")]
		public bool? IsEmployeeMachineExpense { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Is Resource Expense")]
		public bool? IsResourceExpense { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Is Suspended")]
		public bool? IsSuspended { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Note")]
		public string Note { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Quantity")]
		public double? Quantity { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Resource Description")]
		public string ResourceDescription { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Row Number")]
		public int? RowNumber { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Timesheet Number")]
		public double? TimesheetNumber { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Total Expense")]
		public double? TotalCost { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Unit Cost")]
		public double? UnitCost { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Unit Of Measure Factor")]
		public double? UnitOfMeasureFactor { get; set; }

		// [TrackingItemDetailExpenseModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Costs")]
		public Costs Costs { get; set; }
	}

	/// <summary>
	/// Embedded value with no reference or ApiType, so it travels inline within the expense and has
	/// no separate identity in this contract.
	/// </summary>
	[DataContract]
	public class TrackingItemDetailExpenseEmployeeMachine
	{
		// [EmplMachRefModel]
		[DataMember(EmitDefaultValue = false)]
		public string Name { get; set; }

		// [EmplMachRefModel]
		[DataMember(EmitDefaultValue = false)]
		public string ID { get; set; }

		// [EmplMachRefModel]
		[DataMember(EmitDefaultValue = false)]
		public string Description { get; set; }
	}
}
