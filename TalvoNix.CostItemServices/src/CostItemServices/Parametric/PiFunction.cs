using DevExpress.Data.Filtering;
using TalvoNix.CostItemServices;
using TalvoNix.UserInterface;
using System;

namespace TalvoNix.CostItemServices.Parametric
{
	/// <summary>
	/// Summary description for the PiFunction class.
	/// </summary>
	class PiFunction :
		ICustomFunctionOperatorBrowsable
	{
		#region ICustomFunctionOperatorBrowsable Members

		/// <summary>
		/// Listed under every category.
		/// </summary>
		public FunctionCategory Category
		{
			get
			{
				return FunctionCategory.All;
			}
		}

		public string Description
		{
			get
			{
				return UIContent.ExpressionCustomFunctionDescriptionPi;
			}
		}

		public int MaxOperandCount
		{
			get
			{
				return NumberConstants.Zero;
			}
		}

		public int MinOperandCount
		{
			get
			{
				return NumberConstants.Zero;
			}
		}

		#endregion

		#region ICustomFunctionOperator Members

		public string Name
		{
			get
			{
				return "Pi";
			}
		}

		/// <summary>
		/// Operands are ignored; the operand count is fixed at zero.
		/// </summary>
		public object Evaluate(params object[] operands)
		{
			return Math.PI;
		}

		public bool IsValidOperandCount(int count)
		{
			// For each Pi function there are never any operands.
			return count == NumberConstants.Zero;
		}

		public bool IsValidOperandType(int operandIndex, int operandCount, Type type)
		{
			return true; // There are no operands so the exact operand type does not matter.
		}

		public Type ResultType(params Type[] operands)
		{
			// This function always returns a Double.
			return typeof(Double);
		}

		#endregion
	}
}
