using System.Collections.Generic;
using System.Xml.Serialization;
using System;
namespace TalvoNix.DataProvider
{
  /// <summary>
  /// Timesheet detail row under a progress item, mapped to ProgressItemDetail for the
  /// PreliminaryActuals set only. It is serialized as ProgressItemDetail elements inside
  /// ProgressItemData.Details.
  /// </summary>
  [MappedTable("ProgressItemDetail", Entities = EntityFlags.PreliminaryActuals, IsPublic = true)]
  public class ProgressItemDetailData : BusinessObjectData
  {
    /// <summary>
    /// Key of the detail row; mapped as non-nullable, as is DetailType.
    /// </summary>
    [MappedProperty(IsNullable = false)]
    public string UID { get; set; }

    /// <summary>
    /// "DetailType"
    /// </summary>
    [MappedProperty(IsNullable = false)]
    public string DetailType { get; set; }

    /// <summary>
    /// "TimesheetNumber"
    /// </summary>
    [MappedProperty()]
    public double TimesheetNumber { get; set; }

    /// <summary>
    /// "PeriodStart"
    /// </summary>
    [MappedProperty(DataType = "date")]
    public DateTime PeriodStart { get; set; }

    /// <summary>
    /// "PeriodEnd"
    /// </summary>
    [MappedProperty(DataType = "date")]
    public DateTime PeriodEnd { get; set; }

    /// <summary>
    /// "Currency"
    /// </summary>
    [MappedProperty(SourcePropertyName = "CurrencyUID")]
    public string Currency { get; set; }

    /// <summary>
    /// "UnitOfMeasure", "UnitOfMeasureUID" 
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public string UnitOfMeasure { get; set; }

    /// <summary>
    /// "ManHours"
    /// </summary>
    [MappedProperty()]
    public double ManHours { get; set; }

    /// <summary>
    /// "EquipHours"
    /// </summary>
    [MappedProperty()]
    public double EquipHours { get; set; }

    /// <summary>
    /// "QuantityCompletePeriod"
    /// </summary>
    [MappedProperty()]
    public double QuantityCompletePeriod { get; set; }

    /// <summary>
    /// "Note"
    /// </summary>
    [MappedProperty()]
    public string Note { get; set; }

    /// <summary>
    /// "WbsCode"
    /// </summary>
    [MappedProperty(SetFromSource = false, IsNullable = false)]
    public string WbsCode { get; set; }

    /// <summary>
    /// "Foreman"
    /// </summary>
    [MappedProperty()]
    public string Foreman { get; set; }

    /// <summary>
    /// "Tag1" of type UserTagDescriptor, "Tag1UID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "UserTag1UID", SetFromSource = false)]
    public UserTagData Tag1 { get; set; }

    /// <summary>
    /// "Tag2" of type UserTagDescriptor, "Tag2UID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "UserTag2UID", SetFromSource = false)]
    public UserTagData Tag2 { get; set; }

    /// <summary>
    /// "Tag3" of type UserTagDescriptor, "Tag3UID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "UserTag3UID", SetFromSource = false)]
    public UserTagData Tag3 { get; set; }

    /// <summary>
    /// "Tag4" of type UserTagDescriptor, "Tag4UID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "UserTag4UID", SetFromSource = false)]
    public UserTagData Tag4 { get; set; }

    /// <summary>
    /// "Tag5" of type UserTagDescriptor, "Tag5UID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "UserTag5UID", SetFromSource = false)]
    public UserTagData Tag5 { get; set; }

    /// <summary>
    /// "UserDefined1"
    /// </summary>
    [MappedProperty()]
    public string UserDefined1 { get; set; }

    /// <summary>
    /// "UserDefined2"
    /// </summary>
    [MappedProperty()]
    public string UserDefined2 { get; set; }

    /// <summary>
    /// "UserDefined3"
    /// </summary>
    [MappedProperty()]
    public string UserDefined3 { get; set; }

    /// <summary>
    /// "UserDefined4"
    /// </summary>
    [MappedProperty()]
    public string UserDefined4 { get; set; }

    /// <summary>
    /// "UserDefined5"
    /// </summary>
    [MappedProperty()]
    public string UserDefined5 { get; set; }

    /// <summary>
    /// "UserDefined6"
    /// </summary>
    [MappedProperty()]
    public string UserDefined6 { get; set; }

    /// <summary>
    /// "UserDefined7"
    /// </summary>
    [MappedProperty()]
    public string UserDefined7 { get; set; }

    /// <summary>
    /// "UserDefined8"
    /// </summary>
    [MappedProperty()]
    public string UserDefined8 { get; set; }

    /// <summary>
    /// "UserDefined9"
    /// </summary>
    [MappedProperty()]
    public string UserDefined9 { get; set; }

    /// <summary>
    /// "UserDefined10"
    /// </summary>
    [MappedProperty()]
    public string UserDefined10 { get; set; }

    /// <summary>
    /// "PreparedBy"
    /// </summary>
    [MappedProperty()]
    public string PreparedBy { get; set; }

    /// <summary>
    /// "PreparedOn"
    /// </summary>
    [MappedProperty(DataType = "date")]
    public DateTime PreparedOn { get; set; }

    /// <summary>
    /// "Weather", "WeatherTagUID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "WeatherTagUID", SetFromSource = false)]
    public string Weather { get; set; }

    /// <summary>
    /// "LastChangedBy"
    /// </summary>
    [MappedProperty()]
    public string LastChangedBy { get; set; }

    /// <summary>
    /// "LastChanged"
    /// </summary>
    [MappedProperty(DataType = "date")]
    public DateTime LastChanged { get; set; }

    /// <summary>
    /// "DataSource"
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public string DataSource { get; set; }

    /// <summary>
    /// "Expense"
    /// </summary>
    [XmlElement(ElementName = "ProgressItemExpense")]
    public List<ProgressItemExpenseData> Expenses { get; set; }

    /// <summary>
    /// "Duration"
    /// </summary>
    [MappedProperty()]
    public double Duration { get; set; }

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
    /// XmlSerializer "Specified" flags: while false, the matching value is omitted on write, so an
    /// unset period date is not sent as DateTime.MinValue. Duration, TotalCost and UnitCost have no
    /// flag and are always written.
    /// </summary>
    [XmlIgnore]
    public bool TimesheetNumberSpecified { get; set; }
    [XmlIgnore]
    public bool PeriodStartSpecified { get; set; }
    [XmlIgnore]
    public bool PeriodEndSpecified { get; set; }
    /// <summary>
    /// ManHours and EquipHours are flagged separately, so a detail can report labor hours with no
    /// equipment hours, or the reverse.
    /// </summary>
    [XmlIgnore]
    public bool ManHoursSpecified { get; set; }
    [XmlIgnore]
    public bool EquipHoursSpecified { get; set; }
    [XmlIgnore]
    public bool QuantityCompletePeriodSpecified { get; set; }

  }
}
