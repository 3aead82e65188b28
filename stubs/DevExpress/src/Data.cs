// Stand-in for the DevExpress library, written for this project: DevExpress.Data types the code uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace DevExpress.Data
{
    /// <summary>
    /// Stub of DevExpress.Data types: enums, summary and selection event arguments, the
    /// master-detail list interface and the error marker for unbound expressions.
    /// </summary>
    public enum ColumnSortOrder { None, Ascending, Descending }
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
    public enum CustomSummaryProcess { Start, Calculate, Finalize }
    public enum UnboundColumnType { Bound, Integer, Decimal, DateTime, String, Boolean, Object }

    public delegate void CustomSummaryEventHandler(object sender, CustomSummaryEventArgs e);

    /// <summary>Passed three times per summary: Start, once per row (Calculate), and Finalize.</summary>
    public class CustomSummaryEventArgs : EventArgs
    {
        public CustomSummaryEventArgs() { }
        public CustomSummaryEventArgs(int rowHandle, object fieldValue, CustomSummaryProcess process, object item, int groupLevel)
        {
            RowHandle = rowHandle; FieldValue = fieldValue; SummaryProcess = process; Item = item; GroupLevel = groupLevel;
        }
        public int RowHandle { get; set; }
        public object FieldValue { get; set; }
        public CustomSummaryProcess SummaryProcess { get; set; }
        public object Item { get; set; }
        public object TotalValue { get; set; }
        public bool TotalValueReady { get; set; }
        public int GroupLevel { get; set; }
        public int GroupRowHandle { get; set; }
        public bool IsTotalSummary => GroupRowHandle == 0 && GroupLevel < 0;
        public bool IsGroupSummary => !IsTotalSummary;
        public object Row { get; set; }
        public object GetValue(string fieldName) => ValueGetter?.Invoke(fieldName);
        internal Func<string, object> ValueGetter;
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs() : this(CollectionChangeAction.Refresh, -1) { }
        public SelectionChangedEventArgs(CollectionChangeAction action, int controllerRow) { Action = action; ControllerRow = controllerRow; }
        public CollectionChangeAction Action { get; }
        public int ControllerRow { get; }
    }

    /// <summary>A list of rows whose rows can own detail lists (master-detail).</summary>
    public interface IRelationList
    {
        int RelationCount { get; }
        string GetRelationName(int index, int relationIndex);
        bool IsMasterRowEmpty(int index, int relationIndex);
        IList GetDetailList(int index, int relationIndex);
    }

    /// <summary>Value shown where an unbound expression fails to evaluate.</summary>
    public class UnboundErrorObject
    {
        public static readonly UnboundErrorObject Value = new UnboundErrorObject();
        public static string DisplayText = "#Err";
        public override string ToString() => DisplayText;
    }
}
