using System;
using System.Collections.Generic;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// One custom summary of a register (the total of a column, or its total in one group): the
	/// sum of the values and the currencies of the objects summed.
	/// </summary>
	public class SummaryInfoItem
	{
		private readonly HashSet<Guid> mCurrencyUids = new HashSet<Guid>();

		public double Sum { get; private set; }
		public int Count { get; private set; }

		/// <summary>Whether the summed column holds amounts in a currency.</summary>
		public bool IsCurrencyDependent { get; internal set; }

		internal void Reset()
		{
			Sum = 0;
			Count = 0;
			mCurrencyUids.Clear();
		}

		internal void Add(double value, BusinessObject businessObject)
		{
			Sum += value;
			Count++;
			ICurrency currency = businessObject?.Currency;
			Currency jobCurrency = currency as Currency;
			if (jobCurrency != null)
				mCurrencyUids.Add(jobCurrency.UID);
		}

		/// <summary>
		/// The currency the summed values share; the job's default currency when they are in
		/// several currencies or none.
		/// </summary>
		public ICurrency GetSummaryCurrency(Job job)
		{
			if (mCurrencyUids.Count == 1)
			{
				foreach (Guid uid in mCurrencyUids)
					return CurrencyFactory.GetFactory().GetCurrency(job, uid);
			}
			return CurrencyFactory.GetFactory().GetDefaultCurrency(job);
		}
	}

	/// <summary>The custom summaries of one column: its total and its group totals by group row.</summary>
	public class SummaryInfo
	{
		private readonly SummaryInfoItem mTotal = new SummaryInfoItem();
		private readonly Dictionary<int, SummaryInfoItem> mGroups = new Dictionary<int, SummaryInfoItem>();

		public SummaryInfoItem GetTotalSummary()
		{
			return mTotal;
		}

		public SummaryInfoItem GetGroupSummary(int groupRowHandle)
		{
			SummaryInfoItem item;
			if (!mGroups.TryGetValue(groupRowHandle, out item))
			{
				item = new SummaryInfoItem();
				mGroups[groupRowHandle] = item;
			}
			return item;
		}

		internal SummaryInfoItem GetItem(bool isGroup, int groupRowHandle)
		{
			return isGroup ? GetGroupSummary(groupRowHandle) : mTotal;
		}
	}

	/// <summary>
	/// Works out the custom summaries of a register view (the sums of its currency and number
	/// columns) from the business objects of its rows, keeping for each summary the currencies
	/// summed so the total can be shown in the right one.
	/// </summary>
	public class CustomGridSummaryCalculator
	{
		private readonly Job mJob;
		private readonly BusinessObjectFactory mFactory;
		private readonly Dictionary<string, SummaryInfo> mSummaryInfos = new Dictionary<string, SummaryInfo>();

		public CustomGridSummaryCalculator(Job job, BusinessObjectFactory factory, GridViewEx view)
		{
			mJob = job;
			mFactory = factory;
			view.CustomSummaryCalculator = this;
		}

		/// <summary>The summaries of the column; null when it has none yet.</summary>
		public SummaryInfo GetSummaryInfo(string fieldName)
		{
			SummaryInfo info;
			return fieldName != null && mSummaryInfos.TryGetValue(fieldName, out info) ? info : null;
		}

		/// <summary>
		/// One step of a custom summary whose rows are summed through the summary object the
		/// getter gives for each row (its value for the column as it reports it for summaries);
		/// a row with no object, or whose value is not ready, adds nothing.
		/// </summary>
		public static void Calculate(GridViewEx view, Func<GridViewEx, GridViewEx.CustomSummaryValueEventArgs, ICustomSummaryObject> getSummaryObject, GridViewEx.CustomSummaryValueEventArgs e)
		{
			GridColumn column = e.Column;
			if (column == null)
				return;

			switch (e.SummaryProcess)
			{
				case CustomSummaryProcess.Start:
					e.TotalValue = 0.0;
					break;
				case CustomSummaryProcess.Calculate:
					ICustomSummaryObject summaryObject = getSummaryObject(view, e);
					if (summaryObject == null)
						break;
					ColumnInfo info = summaryObject.Factory?.GetColumnInfo(column.FieldName) ?? new ColumnInfo { mColumnName = column.FieldName };
					if (!summaryObject.IsReadyForCustomSummary(column.FieldName, info.mIsUnitOfMeasureDependentColumn, false))
						break;
					object value = summaryObject.GetPropertyValueForCustomSummary(info, false);
					if (value != null && !(value is DBNull))
						e.TotalValue = Convert.ToDouble(e.TotalValue ?? 0.0) + (value is Quantity ? ((Quantity)value).DisplayValue : Convert.ToDouble(value));
					break;
				case CustomSummaryProcess.Finalize:
					e.TotalValueReady = true;
					break;
			}
		}

		/// <summary>One step of a custom summary: start, add the row's value, or give the total.</summary>
		public void Calculate(GridViewEx view, GridViewEx.CustomSummaryValueEventArgs e)
		{
			GridColumn column = e.Column;
			if (column == null)
				return;

			SummaryInfo info;
			if (!mSummaryInfos.TryGetValue(column.FieldName, out info))
			{
				info = new SummaryInfo();
				mSummaryInfos[column.FieldName] = info;
			}
			bool isGroup = e.GroupLevel >= 0 && e.GroupRowHandle != 0;
			SummaryInfoItem item = info.GetItem(isGroup, e.GroupRowHandle);
			ColumnInfo columnInfo = mFactory?.GetColumnInfo(column.FieldName);
			item.IsCurrencyDependent = columnInfo != null && columnInfo.mIsCurrencyDependentColumn;

			switch (e.SummaryProcess)
			{
				case CustomSummaryProcess.Start:
					item.Reset();
					break;
				case CustomSummaryProcess.Calculate:
					BusinessObject businessObject = view.GetRow(e.RowHandle) as BusinessObject;
					if (e.FieldValue != null && !(e.FieldValue is DBNull))
					{
						double value;
						if (e.FieldValue is Quantity)
							value = ((Quantity)e.FieldValue).DisplayValue;
						else
							value = Convert.ToDouble(e.FieldValue);
						item.Add(value, businessObject);
					}
					break;
				case CustomSummaryProcess.Finalize:
					e.TotalValue = item.Sum;
					e.TotalValueReady = true;
					break;
			}
		}
	}
}
