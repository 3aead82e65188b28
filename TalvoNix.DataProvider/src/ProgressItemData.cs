/*
 * Declares one progress item as properties read by a mapping layer, through MappedTable and
 * MappedProperty, and by XmlSerializer, through its own attributes. Its forecast costs and details
 * serialize as child elements, and each detail holds its own expense rows, so one item becomes a
 * small XML tree. Most double and bool values are paired with an XmlIgnore'd Specified flag that
 * decides whether XmlSerializer writes that value. The flags start false, so code that fills a
 * value must also set its flag for the value to appear in the output.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Exec = System.Diagnostics.Debug;
using System;
namespace TalvoNix.DataProvider
{
  /// <summary>
  /// The Entities argument combines two EntityFlags values with a bitwise OR. Several properties
  /// below pass their own Entities value. The two lists further down use XmlElement, so
  /// XmlSerializer writes each ForecastCost and ProgressItemDetail entry as a repeated element
  /// directly inside the item, with no wrapper element, and a null list writes none.
  /// </summary>
  [MappedTable("ProgressItem", Entities = EntityFlags.Forecast | EntityFlags.PreliminaryActuals, IsPublic = true)]
  public class ProgressItemData : BusinessObjectData
  {
    /// <summary>
    /// UID needs no Specified flag: XmlSerializer leaves a null string out of the output on its
    /// own. Where a property passes SourcePropertyName, its mapped source name differs from the C#
    /// name. For example, ItemType maps from PredefinedID and HasAsBuiltEntries from HasDetails.
    /// The XML element name still follows the C# name, because no XmlElement overrides it.
    /// </summary>
    [MappedProperty(IsNullable = false)]
    public string UID { get; set; }

    /// <summary>
    /// "ItemType"
    /// </summary>
    [MappedProperty(SourcePropertyName = "PredefinedID")]
    public string ItemType { get; set; }

    /// <summary>
    /// "CostItem", "CostItemUID" 
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public CostItemDescriptor CostItem { get; set; }

    /// <summary>
    /// "Account", "AccountUID" 
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public AccountDescriptor Account { get; set; }

    /// <summary>
    /// "UnitOfMeasure", "UnitOfMeasureUID" 
    /// </summary>
    [MappedProperty(SourcePropertyName = "UnitOfMeasureUID")]
    public string UnitOfMeasure { get; set; }

    /// <summary>
    /// "Currency", "CurrencyUID"
    /// </summary>
    [MappedProperty(SourcePropertyName = "CurrencyUID")]
    public string Currency { get; set; }

    /// <summary>
    /// "DaysComplete"
    /// </summary>
    [MappedProperty()]
    public double DaysComplete { get; set; }

    /// <summary>
    /// "QuantityCompletePercent"
    /// </summary>
    [MappedProperty()]
    public double QuantityCompletePercent { get; set; }

    /// <summary>
    /// "QuantityComplete"
    /// </summary>
    [MappedProperty()]
    public double QuantityComplete { get; set; }

    /// <summary>
    /// "CurrentBudgetQuantityCompletePercent"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.CurrentBudget)]
    public double CurrentBudgetQuantityCompletePercent { get; set; }

    /// <summary>
    /// "IsForecastActive"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public bool IsForecastActive { get; set; }

    /// <summary>
    /// "ForecastMethod"
    /// </summary>
    [MappedProperty(SourcePropertyName = "ForecastMethodUID", Entities = EntityFlags.Forecast)]
    public string ForecastMethod { get; set; }

    /// <summary>
    /// "ForecastMethodChangeNotes"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public string ForecastMethodChangeNotes { get; set; }

    /// <summary>
    /// "DaysPerUMForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double DaysPerUMForecast { get; set; }

    /// <summary>
    /// "ShiftsPerUMForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double ShiftsPerUMForecast { get; set; }

    /// <summary>
    /// "HoursPerUMForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double HoursPerUMForecast { get; set; }

    /// <summary>
    /// "ManHoursPerUMForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double ManHoursPerUMForecast { get; set; }

    /// <summary>
    /// "EquipHoursPerUMForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double EquipHoursPerUMForecast { get; set; }

    /// <summary>
    /// "UMPerDayForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double UMPerDayForecast { get; set; }

    /// <summary>
    /// "UMPerShiftForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double UMPerShiftForecast { get; set; }

    /// <summary>
    /// "UMPerHourForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double UMPerHourForecast { get; set; }

    /// <summary>
    /// "UMPerManHourForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double UMPerManHourForecast { get; set; }

    /// <summary>
    /// "UMPerEquipHourForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double UMPerEquipHourForecast { get; set; }

    /// <summary>
    /// "ManHoursComplete"
    /// </summary>
    [MappedProperty()]
    public double ManHoursComplete { get; set; }

    /// <summary>
    /// "ManHoursForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double ManHoursForecast { get; set; }

    /// <summary>
    /// "ManHoursForecastVariance"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double ManHoursForecastVariance { get; set; }

    /// <summary>
    /// "ManHoursForecastVariancePercent"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double ManHoursForecastVariancePercent { get; set; }

    /// <summary>
    /// "EquipHoursForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double EquipHoursForecast { get; set; }

    /// <summary>
    /// "EquipHoursForecastVariance"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double EquipHoursForecastVariance { get; set; }

    /// <summary>
    /// "EquipHoursForecastVariancePercent"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double EquipHoursForecastVariancePercent { get; set; }

    /// <summary>
    /// "TotalCostForecast"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double TotalCostForecast { get; set; }

    /// <summary>
    /// "TotalCostForecastVariance"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double TotalCostForecastVariance { get; set; }

    /// <summary>
    /// "TotalCostForecastVariancePercent"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.Forecast)]
    public double TotalCostForecastVariancePercent { get; set; }

    /// <summary>
    /// "CurrentBudgetTotalCostForecastVariance"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.CurrentBudget | EntityFlags.Forecast)]
    public double CurrentBudgetTotalCostForecastVariance { get; set; }

    /// <summary>
    /// "CurrentBudgetTotalCostForecastVariancePercent"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.CurrentBudget | EntityFlags.Forecast)]
    public double CurrentBudgetTotalCostForecastVariancePercent { get; set; }

    /// <summary>
    /// "CurrentBudgetManHoursForecastVariance"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.CurrentBudget | EntityFlags.Forecast)]
    public double CurrentBudgetManHoursForecastVariance { get; set; }

    /// <summary>
    /// "CurrentBudgetManHoursForecastVariancePercent"
    /// </summary>
    [MappedProperty(Entities = EntityFlags.CurrentBudget | EntityFlags.Forecast)]
    public double CurrentBudgetManHoursForecastVariancePercent { get; set; }

    /// <summary>
    /// "HasAsBuiltEntries"
    /// </summary>
    [MappedProperty(SourcePropertyName = "HasDetails")]
    public bool HasAsBuiltEntries { get; set; }

    /// <summary>
    /// "StartActual"
    /// </summary>
    [MappedProperty(DataType = "date")]
    public DateTime StartActual { get; set; }

    /// <summary>
    /// "FinishActual"
    /// </summary>
    [MappedProperty(DataType = "date")]
    public DateTime FinishActual { get; set; }

    /// <summary>
    /// "ForecastCost"
    /// </summary>
    [XmlElement(ElementName = "ForecastCost")]
    public List<CategoryCostData> ForecastCosts { get; set; }

    /// <summary>
    /// "Detail"
    /// </summary>
    [XmlElement(ElementName = "ProgressItemDetail")]
    public List<ProgressItemDetailData> Details { get; set; }

    /// <summary>
    /// "QuantityRemaining"
    /// </summary>
    [MappedProperty()]
    public double QuantityRemaining { get; set; }

    /// <summary>
    /// "ManHoursForecastRemaining"
    /// </summary>
    [MappedProperty(SetFromSource = false)]
    public double ManHoursForecastRemaining { get; set; }

    /// <summary>
    /// XmlSerializer pairs a public bool named &lt;Member&gt;Specified with &lt;Member&gt; by name.
    /// When the flag is false it omits the element on write, and on read it sets the flag true once
    /// the element appears. For example, QuantityCompletePercent = 0 with this flag false writes
    /// nothing; with the flag true the output holds a QuantityCompletePercent element of 0, so a
    /// reader can tell an explicit zero from an absent value.
    /// </summary>
    [XmlIgnore]
    public bool QuantityCompletePercentSpecified { get; set; }
    /// <summary>
    /// The CurrentBudget percent needs its own flag, because QuantityCompletePercentSpecified does
    /// not cover it: pairing is by exact name.
    /// </summary>
    [XmlIgnore]
    public bool CurrentBudgetQuantityCompletePercentSpecified { get; set; }
    /// <summary>
    /// While this flag is false, IsForecastActive is left out of the output even when it is true,
    /// so code that turns forecasting on must also set the flag.
    /// </summary>
    [XmlIgnore]
    public bool IsForecastActiveSpecified { get; set; }
    /// <summary>
    /// The five per-unit-of-measure rates from here to EquipHoursPerUMForecastSpecified are gated
    /// independently. Writing DaysPerUMForecast = 2.5 needs only this flag set, and the other rates
    /// stay out of the output.
    /// </summary>
    [XmlIgnore]
    public bool DaysPerUMForecastSpecified { get; set; }
    [XmlIgnore]
    public bool ShiftsPerUMForecastSpecified { get; set; }
    [XmlIgnore]
    public bool HoursPerUMForecastSpecified { get; set; }
    [XmlIgnore]
    public bool ManHoursPerUMForecastSpecified { get; set; }
    [XmlIgnore]
    public bool EquipHoursPerUMForecastSpecified { get; set; }
    /// <summary>
    /// The five UM-per rates follow the same rule. If a reader gets UMPerDayForecast but not
    /// UMPerHourForecast, the latter's flag stays false and its value stays 0.
    /// </summary>
    [XmlIgnore]
    public bool UMPerDayForecastSpecified { get; set; }
    [XmlIgnore]
    public bool UMPerShiftForecastSpecified { get; set; }
    [XmlIgnore]
    public bool UMPerHourForecastSpecified { get; set; }
    [XmlIgnore]
    public bool UMPerManHourForecastSpecified { get; set; }
    [XmlIgnore]
    public bool UMPerEquipHourForecastSpecified { get; set; }
    /// <summary>
    /// Each forecast total, variance and variance percent has its own flag. For example,
    /// ManHoursForecast = 120 with this flag true and both variance flags false yields a single
    /// ManHoursForecast element.
    /// </summary>
    [XmlIgnore]
    public bool ManHoursForecastSpecified { get; set; }
    [XmlIgnore]
    public bool ManHoursForecastVarianceSpecified { get; set; }
    [XmlIgnore]
    public bool ManHoursForecastVariancePercentSpecified { get; set; }
    [XmlIgnore]
    public bool EquipHoursForecastSpecified { get; set; }
    [XmlIgnore]
    public bool EquipHoursForecastVarianceSpecified { get; set; }
    [XmlIgnore]
    public bool EquipHoursForecastVariancePercentSpecified { get; set; }
    /// <summary>
    /// None of the three cost forecast values appears in the output until the code that fills them
    /// also sets these flags.
    /// </summary>
    [XmlIgnore]
    public bool TotalCostForecastSpecified { get; set; }
    [XmlIgnore]
    public bool TotalCostForecastVarianceSpecified { get; set; }
    [XmlIgnore]
    public bool TotalCostForecastVariancePercentSpecified { get; set; }
    /// <summary>
    /// These flags match the properties tagged both CurrentBudget and Forecast. If a name stops
    /// matching exactly, XmlSerializer no longer treats the bool as a flag, and the paired value is
    /// written unconditionally.
    /// </summary>
    [XmlIgnore]
    public bool CurrentBudgetTotalCostForecastVarianceSpecified { get; set; }
    [XmlIgnore]
    public bool CurrentBudgetTotalCostForecastVariancePercentSpecified { get; set; }
    [XmlIgnore]
    public bool CurrentBudgetManHoursForecastVarianceSpecified { get; set; }
    [XmlIgnore]
    public bool CurrentBudgetManHoursForecastVariancePercentSpecified { get; set; }
    /// <summary>
    /// These two flags sit after the others, but their position has no effect, since pairing goes
    /// by name alone. DaysComplete, QuantityRemaining, ManHoursForecastRemaining, the two dates and
    /// HasAsBuiltEntries have no Specified flag here.
    /// </summary>
    [XmlIgnore]
    public bool QuantityCompleteSpecified { get; set; }
    /// <summary>
    /// Any ManHoursComplete value, including 0, is written only while this flag is true.
    /// </summary>
    [XmlIgnore]
    public bool ManHoursCompleteSpecified { get; set; }
  }
}
