using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace TalvoNix.WebServices
{
	/// <summary>
	/// Contract name on the wire is "TrackingItemDetail", not the class name, so renaming the class
	/// leaves clients unaffected but changing Name breaks them. Every member omits itself when
	/// null, so an absent element and an explicit null cannot be told apart on receipt.
	/// </summary>
	[DataContract(Name = "TrackingItemDetail")]
	[ApiType("TalvoNix.ServiceProviders.Api.TrackingDetailData, ServiceProvidersApi")]
	public class TrackingItemDetailData : DataContractObject
	{
		/// <summary>
		/// ExpenseRefs and Expenses are separate lists with no shown rule tying them together; a
		/// detail may carry references only, full expense objects only, or both, and either list
		/// may be null rather than empty.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public List<ObjectReference> ExpenseRefs { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public List<TrackingItemDetailExpenseData> Expenses { get; set; }

		// [CurrencyModel] This sets the reference value. If the object does not exist you must also include a currency sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("Currency")]
		[HDRefColumn("CurrencyUID")]
		[RefType(typeof(CurrencyData))]
		public ObjectReference CurrencyRef { get; set; }
		/// <summary>
		/// Full currency object sent alongside CurrencyRef; per the reference comment above, it is
		/// needed only when the referenced currency does not yet exist.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public CurrencyData Currency { get; set; }

		// [ProgressItemModel] This sets the reference value. If the object does not exist you must also include a Tracking Item sub-object.
		[DataMember(EmitDefaultValue = false)]
		[Description("Tracking Item")]
		[HDRefColumn("ProgressItemUID")]
		[RefType(typeof(TrackingItemData))]
		public ObjectReference TrackingItemRef { get; set; }
		/// <summary>
		/// Full tracking item that goes with TrackingItemRef, needed when the referenced item does
		/// not exist. Expenses can point back to a detail, so object graphs may nest in both
		/// directions.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public TrackingItemData TrackingItem { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Detail Number")]
		public int? DetailNumber { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Detail Type")]
		public TrackingDetailType? DetailType { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Duration")]
		public double? Duration { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Entry")]
		public string Entry { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Equip-Hours Expended")]
		public double? EquipHours { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Foreman")]
		public string Foreman { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Hidden Sort")]
		public System.DateTime? HiddenSort { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Work Hours Per Shift")]
		public double? HoursPerShift { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Is Delta")]
		public bool? IsDelta { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Is Suspended")]
		public bool? IsSuspended { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Item Type")]
		public int? ItemType { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Last Changed")]
		public System.DateTime? LastChanged { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Last Changed By")]
		public string LastChangedBy { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Man-Hours Expended")]
		public double? ManHours { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Note")]
		public string Note { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Period End")]
		public System.DateTime? PeriodEnd { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Period Start")]
		public System.DateTime? PeriodStart { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Prepared By")]
		public string PreparedBy { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Prepared On")]
		public System.DateTime? PreparedOn { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("QuantityComplete")]
		public TrackingDetailQuantityCompleted QuantityCompleted { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Quantity Planned")]
		public double? QuantityPlanned { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Shifts Per Day")]
		public double? ShiftsPerDay { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Timesheet Number")]
		public double? TimesheetNumber { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("TimesheetUID")]
		public Guid? TimesheetUID { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Total Cost")]
		public double? TotalCost { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Unit Cost")]
		public double? UnitCost { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Unit Of Measure Factor")]
		public double? UnitOfMeasureFactor { get; set; }

		// [UserTagModel] This sets the reference value. If the object does not exist you must also include a UserTag sub-object.
		[DataMember(EmitDefaultValue = false)]
		[HDRefColumn("UserTag1UID")]
		[RefType(typeof(UserTagData))]
		public ObjectReference UserTag1Ref { get; set; }
		/// <summary>
		/// Pairs with UserTag1Ref; the Ref/object pairs for tags 1 to 5 follow the same pattern and
		/// differ only in the HDRefColumn they bind to.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UserTagData UserTag1 { get; set; }

		// [UserTagModel] This sets the reference value. If the object does not exist you must also include a UserTag sub-object.
		[DataMember(EmitDefaultValue = false)]
		[HDRefColumn("UserTag2UID")]
		[RefType(typeof(UserTagData))]
		public ObjectReference UserTag2Ref { get; set; }
		/// <summary>
		/// Sub-object for UserTag2Ref, bound through UserTag2UID.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UserTagData UserTag2 { get; set; }

		// [UserTagModel] This sets the reference value. If the object does not exist you must also include a UserTag sub-object.
		[DataMember(EmitDefaultValue = false)]
		[HDRefColumn("UserTag3UID")]
		[RefType(typeof(UserTagData))]
		public ObjectReference UserTag3Ref { get; set; }
		/// <summary>
		/// Sub-object for UserTag3Ref, bound through UserTag3UID.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UserTagData UserTag3 { get; set; }

		// [UserTagModel] This sets the reference value. If the object does not exist you must also include a UserTag sub-object.
		[DataMember(EmitDefaultValue = false)]
		[HDRefColumn("UserTag4UID")]
		[RefType(typeof(UserTagData))]
		public ObjectReference UserTag4Ref { get; set; }
		/// <summary>
		/// Sub-object for UserTag4Ref, bound through UserTag4UID.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UserTagData UserTag4 { get; set; }

		// [UserTagModel] This sets the reference value. If the object does not exist you must also include a UserTag sub-object.
		[DataMember(EmitDefaultValue = false)]
		[HDRefColumn("UserTag5UID")]
		[RefType(typeof(UserTagData))]
		public ObjectReference UserTag5Ref { get; set; }
		/// <summary>
		/// Sub-object for UserTag5Ref. Details carry five tag slots while expenses carry only
		/// three.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public UserTagData UserTag5 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined1 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined2 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined3 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined4 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined5 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined6 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined7 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined8 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined9 { get; set; }

		// [TrackingItemDetailModel]
		[DataMember(EmitDefaultValue = false)]
		public string UserDefined10 { get; set; }
	}

	/// <summary>
	/// Groups the four completed-quantity figures under one member; with all four null it
	/// serializes as an empty element, whereas a null object is omitted entirely. The members are
	/// independent nullable values and nothing here keeps ToDate, Period, Remaining and Percent
	/// consistent with each other.
	/// </summary>
	[DataContract]
	public class TrackingDetailQuantityCompleted
	{
		// [QuantityModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Percent Complete")]
		public double? Percent { get; set; }

		// [QuantityModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Period Quantity Completed")]
		public double? Period { get; set; }

		// [QuantityModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("To-Date Quantity Completed")]
		public double? ToDate { get; set; }

		// [QuantityModel]
		[DataMember(EmitDefaultValue = false)]
		[Description("Quantity Remaining")]
		public double? Remaining { get; set; }
	}
}
