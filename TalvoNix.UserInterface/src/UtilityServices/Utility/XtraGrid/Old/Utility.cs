/*
 * Converts a grid filter string into a Filter holding a single condition taken from the parsed
 * First comparison. The property's brackets are stripped, the operator is mapped to a
 * Condition.OperatorType, and the condition is joined with AND. A null or empty string yields an
 * empty Filter.
 */
using System;


namespace TalvoNix.UtilityServices.Utility.XtraGrid.Old {
    using TalvoNix.DataAccess;
	using DevExpress.XtraGrid.Columns;

    public static class Utility {

		/// <summary>
		/// Only parser.First is read, and Second and ExpressionsOperator are ignored, so "[A] = 1
		/// AND [B] = 2" produces just the A = 1 condition.
		/// </summary>
		public static TalvoNix.DataAccess.Filter ParseFilterExpression(string expression) {
			TalvoNix.DataAccess.Filter destination = new TalvoNix.DataAccess.Filter();

			if (!string.IsNullOrEmpty(expression)) {
				Parser parser = new Parser(expression);
				string name = parser.First.Property;

                // remove the [ ] marks..
                name = name.Replace("[", "");
                name = name.Replace("]", "");

				TalvoNix.DataAccess.Condition.OperatorType op = Utility.GetOpType(parser.First.ExpressionOperator);
				// The constant arrives with its surrounding ' or # quotes already removed by
				// ExpressionParser, so 'abc' is stored as abc.
				destination.AddCondition(name, op, TalvoNix.DataAccess.Condition.BooleanType.AND, parser.First.Constant);
			}
			return destination;
		}


		/// <summary>
		/// Maps each ExpressionOperators value to its matching OperatorType, for example NotLike to
		/// NOT_LIKE. The EQUAL starting value is returned for any value outside the listed ones.
		/// </summary>
		private static TalvoNix.DataAccess.Condition.OperatorType GetOpType(ExpressionOperators devExpressOp) {
			TalvoNix.DataAccess.Condition.OperatorType finalOp = TalvoNix.DataAccess.Condition.OperatorType.EQUAL;
			if (devExpressOp == ExpressionOperators.Blanks) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.BLANK;
			} else if (devExpressOp == ExpressionOperators.Equals) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.EQUAL;
			} else if (devExpressOp == ExpressionOperators.Greater) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.GREATER_THAN;
			} else if (devExpressOp == ExpressionOperators.GreaterOrEqual) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.GREATER_THAN_EQUAL;
			} else if (devExpressOp == ExpressionOperators.Less) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.LESS_THAN;
			} else if (devExpressOp == ExpressionOperators.LessOrEqual) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.LESS_THAN_EQUAL;
			} else if (devExpressOp == ExpressionOperators.Like) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.LIKE;
			} else if (devExpressOp == ExpressionOperators.Match) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.MATCH;
			} else if (devExpressOp == ExpressionOperators.NonBlanks) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.NOT_BLANK;
			} else if (devExpressOp == ExpressionOperators.NotEquals) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.NOT_EQUAL;
			} else if (devExpressOp == ExpressionOperators.NotLike) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.NOT_LIKE;
			} else if (devExpressOp == ExpressionOperators.NotMatch) {
				finalOp = TalvoNix.DataAccess.Condition.OperatorType.NOT_MATCH;
			}

			return finalOp;
		}
	}
}
