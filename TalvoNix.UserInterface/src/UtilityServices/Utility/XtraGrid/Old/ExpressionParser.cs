/*
 * Splits one comparison such as [Qty] >= 5 into a bracketed property, an unquoted constant and an
 * ExpressionOperators value. The constructor finds the first entry of the operators table that
 * occurs in the text. It maps that entry's index through exOperators, or to the opposite operator
 * when notToken is set.
 */
using System;
using System.Windows.Forms;

namespace TalvoNix.UtilityServices.Utility.XtraGrid.Old {
	#region ExpressionOperators emulation
	public enum ExpressionOperators {
		Equals,
		NotEquals,
		Greater,
		GreaterOrEqual,
		Less,
		LessOrEqual,
		Blanks,
		NonBlanks,
		Like,
		NotLike,
		Match,
		NotMatch
	};
	#endregion
	public class ExpressionParser {
		#region Members
		/// <summary>
		/// Two-character operators come before "=", "&lt;" and "&gt;" so that "&gt;=" is not read
		/// as "&gt;". Each index pairs with the same index in exOperators.
		/// </summary>
		private string[] operators = { "<>", ">=", "<=", "IS NULL", "=", "<", ">", "IS NOT NULL", "LIKE", "LIKE", "MATCH", "MATCH" };
		private ExpressionOperators[] exOperators = { ExpressionOperators.NotEquals, ExpressionOperators.GreaterOrEqual,
			ExpressionOperators.LessOrEqual, ExpressionOperators.Blanks, ExpressionOperators.Equals, ExpressionOperators.Less,
			ExpressionOperators.Greater, ExpressionOperators.NonBlanks, ExpressionOperators.Like, ExpressionOperators.NotLike,
			ExpressionOperators.Match, ExpressionOperators.NotMatch};
		private ExpressionOperators expressionOperator;
		private string property = "";
		private string constant = "";
		#endregion
		#region Access functions
		public string Property {
			get { return property; }
			set { property = value; }
		}
		public string Constant {
			get { return constant; }
		}
		public ExpressionOperators ExpressionOperator {
			get { return expressionOperator; }
		}
		#endregion
		public ExpressionParser(string s, bool notToken) {
			CreateExpression(s, notToken);
		}
		/// <summary>
		/// With notToken, indices 0-3 move up four and 4-7 move down four to reach the opposite
		/// operator, and 8 and above move up one: "&gt;=" (1) gives Less and LIKE (8) gives
		/// NotLike.
		/// </summary>
		private ExpressionOperators CreateExpressionOperator(int i, bool notToken) {
			int o;
			if (notToken)
				if (i > 7) o = i + 1;
				else o = i < 4 ? i + 4 : i - 4;
			else o = i;
			return exOperators[o];
		}
		private void CreateExpression(string expression, bool notToken) {
			for (int i = 0; i < operators.Length; i++) {
				string op = operators[i];
				int n = expression.ToUpper().IndexOf(op);
				// The operator must start at position 2 or later. If no operator qualifies, the
				// fields keep their defaults: empty strings and Equals.
				if (n > 1) {
					property = CreateProperty(expression.Substring(0, n).Trim());
					constant = CreateConstant(expression.Substring(n + op.Length, expression.Length - n - op.Length).Trim());
					expressionOperator = CreateExpressionOperator(i, notToken);
					return;
				}//if n > 1
			}//for i
		}
		private string CreateProperty(string s) {
			if (s[0] != '[' || s[s.Length - 1] != ']') s = '[' + s + ']';
			return s;
		}
		/// <summary>
		/// Removes one matching pair of ' or # quotes, so 'abc' becomes abc.
		/// </summary>
		private string CreateConstant(string s) {
			char[] quote = { '\'', '#' };
			foreach (char c in quote) {
				if (s.Length > 1 && s[0] == c && s[s.Length - 1] == c) {
					s = s.Substring(1, s.Length - 2);
					break;
				}
			}
			return s;
		}
	}
}
