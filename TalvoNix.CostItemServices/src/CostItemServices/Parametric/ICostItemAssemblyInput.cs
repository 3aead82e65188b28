/*
 * Describes one assembly input: a numeric value or, for table inputs, a table, row and value
 * column, plus a visibility condition and IsVisible flag.
 */
using System;

namespace TalvoNix.CostItemServices.Parametric
{
    public interface ICostItemAssemblyInput
    {
        String Name { get; }
        String Description { get; }
        Double NumericValue { get; }
        Int32 InputTypeID { get; }
        CostItemAssemblyTable GetTable();
        /// <summary>
        /// This overload also reports a problem through the out string.
        /// </summary>
        CostItemAssemblyTable GetTable(out string error);
        CostItemAssemblyTableRow GetTableRow();
        String TableReference { get; } 
        Boolean IsTableInput { get; }
        String VisibilityCondition { get; }
        Boolean IsVisible { get; set; }
        Guid CostItemSubAssemblyRelationshipUID { get; }
        String ValueColumnName { get; }
    }
}
