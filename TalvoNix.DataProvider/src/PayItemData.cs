/*
 * Describes one pay item and, through its nested PayItems list, the pay items beneath it, so
 * XmlSerializer writes a tree of PayItem elements inside each other. Every mapped member becomes
 * an element named after the C# property. Differing source names such as LineID, PayItemID,
 * IsLeaf, UnitOfMeasureUID and CurrencyUID live only in the mapping attribute. The class has no
 * ...Specified flags, so every double and bool is always written, zero and false included.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
	/// <summary>
	/// Belongs to the CurrentEstimate, CurrentBudget, OriginalBudget, Changes and Schedule entity
	/// groups and, like JobData, is marked IsPublic.
	/// </summary>
	[MappedTable("PayItem", Entities=EntityFlags.CurrentEstimate | EntityFlags.CurrentBudget | EntityFlags.OriginalBudget | EntityFlags.Changes | EntityFlags.Schedule, IsPublic=true)]
	public class PayItemData : BusinessObjectData
	{
		[MappedProperty(IsNullable = false)]
		public string UID
		{ set; get; }

		[MappedProperty(SourcePropertyName="PositionCode")]
		public string PositionCode
		{ set; get; }

		[MappedProperty(SourcePropertyName="LineID")]
		public string LineNumber
		{ set; get; }

		[MappedProperty(SourcePropertyName="PayItemID")]
		public string Number
		{ set; get; }

		/// <summary>
		/// Filled from the source member IsLeaf under a different name.
		/// </summary>
		[MappedProperty(SourcePropertyName="IsLeaf")]
		public bool IsTerminal
		{ set; get; }

		[MappedProperty]
		public int HierarchyLevel
		{ set; get; }

		[MappedProperty]
		public string Description
		{ set; get; }

		[MappedProperty(SourcePropertyName="UnitOfMeasureUID")]
		public string UnitOfMeasure
		{ set; get; }

		/// <summary>
		/// Holds a descriptor object rather than a key string, and is flagged SetFromSource=false
		/// like the user tags. XmlSerializer leaves it out while null.
		/// </summary>
		[MappedProperty(SetFromSource=false)]
		public AccountDescriptor Account
		{ set; get; }

		[MappedProperty]
		public double UnitPrice
		{ set; get; }

		[MappedProperty(SetFromSource=false)] // Convert from WCF enum in backend
		public string PaymentMethod
		{ set; get; }

		[MappedProperty]
		public string UserDefined1
		{ set; get; }

		[MappedProperty]
		public string UserDefined2
		{ set; get; }

		[MappedProperty]
		public string UserDefined3
		{ set; get; }

		[MappedProperty]
		public string UserDefined4
		{ set; get; }

		[MappedProperty]
		public string UserDefined5
		{ set; get; }

		[MappedProperty]
		public string UserDefined6
		{ set; get; }

		[MappedProperty]
		public string UserDefined7
		{ set; get; }

		[MappedProperty]
		public string UserDefined8
		{ set; get; }

		[MappedProperty]
		public string UserDefined9
		{ set; get; }

		[MappedProperty]
		public string UserDefined10
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag1UID
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag2UID
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag3UID
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag4UID
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag5UID
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag6UID
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag7UID
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag8UID
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag9UID
		{ set; get; }

		// NOTE: NULL IS OK (no tag)
		[MappedProperty(SetFromSource=false)]
		public UserTagData UserTag10UID
		{ set; get; }

		/// <summary>
		/// The source member is OriginalPayQuantity, yet this value is flagged SetFromSource=false,
		/// and the XML element is named PayQuantity.
		/// </summary>
		[MappedProperty(SourcePropertyName="OriginalPayQuantity", SetFromSource=false)]
		public double PayQuantity
		{ set; get; }

		[MappedProperty(SourcePropertyName="CurrencyUID")]
		public string Currency
		{ set; get; }

		[MappedProperty]
		public double AssignedEarningsPercent
		{ set; get; }

		[MappedProperty]
		public double AssignedEarningsAmount
		{ set; get; }

		/// <summary>
		/// TotalPrice, CurrentBudgetTotalPrice and OriginalBudgetTotalPrice are stored side by
		/// side. Nothing in this class derives one from another or from UnitPrice.
		/// </summary>
		[MappedProperty]
		public double TotalPrice
		{ set; get; }

		[MappedProperty]
		public double CurrentBudgetTotalPrice
		{ set; get; }

		[MappedProperty]
		public double OriginalBudgetTotalPrice
		{ set; get; }

		[MappedProperty]
		public double OriginalForecastQuantity
		{ set; get; }

		[MappedProperty]
		public bool IsSuspended
		{ set; get; }

		[MappedProperty]
		public bool IsSuspendedByUser
		{ set; get; }

		/// <summary>
		/// This single string is flagged SetFromSource=false, while the two suspension bools above
		/// are read straight from the source.
		/// </summary>
		[MappedProperty(SetFromSource=false)]
		public string SuspendedReasons
		{ set; get; }

		[MappedProperty]
		public string Notes
		{ set; get; }

		/// <summary>
		/// Recursive list: each child is another PayItemData written as a nested PayItem element,
		/// and a null list writes no children.
		/// </summary>
		[XmlElement(ElementName="PayItem")] public List<PayItemData> PayItems
		{ set; get; }
	}
}
