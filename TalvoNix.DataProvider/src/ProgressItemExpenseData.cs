/*
 * Declares one expense row of a progress item detail, whose Expenses list holds these rows. It
 * carries resource and employee or machine fields, hours, charge rates, quantity and costs, plus
 * its category costs as repeated ExpenseCost elements without a wrapper. Every bool and every
 * double except UnitCost and TotalCost pairs with an XmlIgnore'd Specified flag that XmlSerializer
 * matches by name, so none of those values is written until its flag is set true.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace TalvoNix.DataProvider
{
  /// <summary>
  /// The table is tagged only with PreliminaryActuals, the same single flag as
  /// ProgressItemDetailData, the type that holds these rows.
  /// </summary>
  [MappedTable("ProgressItemExpense", Entities = EntityFlags.PreliminaryActuals, IsPublic = true)]
  public class ProgressItemExpenseData : BusinessObjectData
  {
    /// <summary>
    /// The string fields need no Specified flag, since XmlSerializer leaves a null string out on
    /// its own. Resource maps from the source name ResourceUID, while its XML element stays
    /// Resource.
    /// </summary>
    [MappedProperty(IsNullable = false)]
    public string UID { get; set; }

    /// <summary>
    /// "ResourceUID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "ResourceUID")]
    public string Resource { get; set; }

    /// <summary>
    /// "ResourceDescription"
    /// </summary>
    [MappedProperty()]
    public string ResourceDescription { get; set; }

    /// <summary>
    /// "Currency"
    /// </summary>
    [MappedProperty(SourcePropertyName = "CurrencyUID")]
    public string Currency { get; set; }

    /// <summary>
    /// "UnitOfMeasureUID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "UnitOfMeasureUID")]
    public string UnitOfMeasure { get; set; }

    /// <summary>
    /// "CommitmentUID"
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public string CommitmentUID { get; set; }

    /// <summary>
    /// "EmployeeMachineName"
    /// </summary>
    [MappedProperty()]
    public string EmployeeMachineName { get; set; }

    /// <summary>
    /// "EmployeeMachineID"
    /// </summary>
    [MappedProperty()]
    public string EmployeeMachineID { get; set; }

    /// <summary>
    /// "Description"
    /// </summary>
    [MappedProperty()]
    public string EmployeeMachineDescription { get; set; }

    /// <summary>
    /// "IsEmployeeMachineExpense"
    /// </summary>
    [MappedProperty()]
    public bool IsEmployeeMachineExpense { get; set; }

    /// <summary>
    /// "IsAdHocExpense"
    /// </summary>
    [MappedProperty()]
    public bool IsAdHocExpense { get; set; }

    /// <summary>
    /// "IsCostItemOrAccountExpense"
    /// </summary>
    [MappedProperty()]
    public bool IsCostItemOrAccountExpense { get; set; }
    /// <summary>
    /// "IsResourceExpense"
    /// </summary>
    [MappedProperty()]
    public bool IsResourceExpense { get; set; }

    /// <summary>
    /// "IsLaborExpense"
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public bool IsLaborExpense { get; set; }

    /// <summary>
    /// "IsEquipExpense"
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public bool IsEquipExpense { get; set; }

    /// <summary>
    /// "IsBillable"
    /// </summary>
    [MappedProperty()]
    public bool IsBillable { get; set; }

    /// <summary>
    /// "Hours"
    /// </summary>
    [MappedProperty()]
    public double Hours { get; set; }

    /// <summary>
    /// "Hours2"
    /// </summary>
    [MappedProperty()]
    public double Hours2 { get; set; }

    /// <summary>
    /// "Hours3"
    /// </summary>
    [MappedProperty()]
    public double Hours3 { get; set; }

    /// <summary>
    /// "ChargeRate1"
    /// </summary>
    [MappedProperty()]
    public double ChargeRate1 { get; set; }

    /// <summary>
    /// "ChargeRate2"
    /// </summary>
    [MappedProperty()]
    public double ChargeRate2 { get; set; }

    /// <summary>
    /// "ChargeRate3"
    /// </summary>
    [MappedProperty()]
    public double ChargeRate3 { get; set; }

    /// <summary>
    /// "Quantity"
    /// </summary>
    [MappedProperty()]
    public double Quantity { get; set; }

    /// <summary>
    /// "TotalCost"
    /// </summary>
    [MappedProperty()]
    public double TotalCost { get; set; }

    /// <summary>
    /// "UnitCost"
    /// </summary>
    [MappedProperty()]
    public double UnitCost { get; set; }

    /// <summary>
    /// "ExpenseCost"
    /// </summary>
    [XmlElement(ElementName = "ExpenseCost")]
    public List<CategoryCostData> ExpenseCosts { get; set; }

    /// <summary>
    /// Each expense-kind bool has its own flag, so a row can state IsAdHocExpense = false
    /// explicitly yet say nothing about IsResourceExpense. While its flag is false, even a true
    /// value is left out.
    /// </summary>
    [XmlIgnore]
    public bool IsEmployeeMachineExpenseSpecified { get; set; }
    [XmlIgnore]
    public bool IsAdHocExpenseSpecified { get; set; }
    [XmlIgnore]
    public bool IsCostItemOrAccountExpenseSpecified { get; set; }
    [XmlIgnore]
    public bool IsResourceExpenseSpecified { get; set; }
    /// <summary>
    /// IsLaborExpense and IsEquipExpense pass SetFromSource = false to the mapping attribute, yet
    /// their XML output is still gated by these flags.
    /// </summary>
    [XmlIgnore]
    public bool IsLaborExpenseSpecified { get; set; }
    [XmlIgnore]
    public bool IsEquipExpenseSpecified { get; set; }
    [XmlIgnore]
    public bool IsBillableSpecified { get; set; }
    /// <summary>
    /// Each hour field and each charge rate is gated separately. For example, Hours = 8 with
    /// HoursSpecified true but ChargeRate1Specified false writes the Hours element and no
    /// ChargeRate1.
    /// </summary>
    [XmlIgnore]
    public bool HoursSpecified { get; set; }
    [XmlIgnore]
    public bool Hours2Specified { get; set; }
    [XmlIgnore]
    public bool Hours3Specified { get; set; }
    /// <summary>
    /// On read, a missing Quantity leaves this flag false and Quantity at 0, which separates a
    /// quantity that was never sent from a real zero.
    /// </summary>
    [XmlIgnore]
    public bool QuantitySpecified { get; set; }
    [XmlIgnore]
    public bool ChargeRate1Specified { get; set; }
    [XmlIgnore]
    public bool ChargeRate2Specified { get; set; }
    [XmlIgnore]
    public bool ChargeRate3Specified { get; set; }
  }
}
