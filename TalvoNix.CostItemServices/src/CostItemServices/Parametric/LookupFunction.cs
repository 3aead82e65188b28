/*
 * Lookup is a singleton expression function that takes a table code, a key value and a column
 * name, and returns the matching cell of an assembly table. Callers bind an assembly to the
 * current thread with SetAssemblyToEvaluate before evaluating and remove it with
 * ClearAssemblyToEvaluate afterwards. Evaluate reads that binding under a lock, converts the key
 * to suit the table's key column, finds the row by key and returns the named cell. Any missing
 * input, table, row or conversion gives null.
 */
using DevExpress.Data.Filtering;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace TalvoNix.CostItemServices.Parametric
{
	/// <summary>
	/// Summary description for the LookupFunction class.
	/// </summary>
	class LookupFunction : ICustomFunctionOperatorBrowsable
	{
		public static readonly LookupFunction Instance = new LookupFunction();
		public const string LookupFunctionName = "Lookup";

		private const int OperandCount = 3;
		private const int OperandIndexTableCode = 0;
		private const int OperandIndexKeyValue = 1;
		private const int OperandIndexReturnColumnName = 2;		

		/// <summary>
		/// Keyed by thread so that evaluations running on different threads each use their own
		/// assembly; every read and write locks this dictionary.
		/// </summary>
		private Dictionary<Thread, ICostItemAssembly> mAssemblyToEvaluateByThread = new Dictionary<Thread, ICostItemAssembly>();

		private LookupFunction()
		{
		}

		internal void SetAssemblyToEvaluate(ICostItemAssembly assembly)
		{
			lock (this.mAssemblyToEvaluateByThread)
			{
				this.mAssemblyToEvaluateByThread[Thread.CurrentThread] = assembly;
			}
		}

		internal void ClearAssemblyToEvaluate()
		{
			lock (this.mAssemblyToEvaluateByThread)
			{
				this.mAssemblyToEvaluateByThread.Remove(Thread.CurrentThread);
			}
		}

		#region ICustomFunctionOperatorBrowsable Members

		FunctionCategory ICustomFunctionOperatorBrowsable.Category
		{
			get
			{
				return FunctionCategory.Math;
			}
		}

		string ICustomFunctionOperatorBrowsable.Description
		{
			get
			{
				return UIContent.ExpressionCustomFunctionDescriptionLookup;
			}
		}

		int ICustomFunctionOperatorBrowsable.MaxOperandCount
		{
			get
			{
				return OperandCount;
			}
		}

		int ICustomFunctionOperatorBrowsable.MinOperandCount
		{
			get
			{
				return OperandCount;
			}
		}

		#endregion

		#region ICustomFunctionOperator Members

		string ICustomFunctionOperator.Name
		{
			get
			{
				return LookupFunctionName;
			}
		}

		object ICustomFunctionOperator.Evaluate(params object[] operands)
		{
			object returnValue = null;

			string tableCode = operands[OperandIndexTableCode] as string;
			object keyValue = operands[OperandIndexKeyValue];
			string columnNameResult = operands[OperandIndexReturnColumnName] as string;

			ICostItemAssembly item;
			bool found;
			lock (this.mAssemblyToEvaluateByThread)
			{
				found = this.mAssemblyToEvaluateByThread.TryGetValue(Thread.CurrentThread, out item);
			}
			// With no assembly bound to this thread, or a null or non-string operand, the function
			// returns null rather than throwing.
			if (found && tableCode != null && columnNameResult != null && keyValue != null)
			{
				// The table code is upper-cased first, so "wall" and "WALL" request the same
				// table.
				CostItemAssemblyTable table = CostItemAssemblyTableFactory.GetFactory().GetCostItemAssemblyTable(item.JobAttachedTo, item.GetCostItemAssembly(), tableCode.ToUpper());	
				if (table != null)
				{
					var convertedKeyValue = ConvertKeyValue(table, keyValue);
					
					if (convertedKeyValue != null)
					{
						CostItemAssemblyTableRow tableRow = table.GetRowByKey(convertedKeyValue);
						// A key with no matching row yields null through the null-conditional
						// call.
						returnValue = tableRow?.GetCellValue(columnNameResult);						
					}
				}
			}

			return returnValue;
		}

		private object ConvertKeyValue(CostItemAssemblyTable table, object keyValue)
		{
			object convertedValue = null;

			var keyType = table?.GetKeyColumn().ColumnTypeID;
			// A key column type ID of 0 takes the numeric path; any other ID compares keys as
			// text, so a key of 12 becomes "12".
			if (keyType != 0)
			{
				convertedValue = keyValue.ToString();
			}
			else
			{
				// A value that cannot become a double, such as "abc", is logged and leaves null,
				// and Evaluate then returns null.
				try
				{
					convertedValue = Convert.ToDouble(keyValue);
				}
				catch (Exception ex)
				{
					LogManager.Log(Level.Error, ex);
				}
			}

			return convertedValue;
		}

		bool ICustomFunctionOperatorBrowsable.IsValidOperandCount(int count)
		{
			// For each Lookup function there must be exactly three operands.
			return count == OperandCount;
		}

		bool ICustomFunctionOperatorBrowsable.IsValidOperandType(int operandIndex, int operandCount, Type type)
		{
			// Every operand may be a string; only the key operand may also be a double.
			return type == typeof(string) || (operandIndex == OperandIndexKeyValue && type == typeof(double));
		}

		Type ICustomFunctionOperator.ResultType(params Type[] operands)
		{
			// This function always returns a string.
			return typeof(string);
		}

		#endregion
	}
}
