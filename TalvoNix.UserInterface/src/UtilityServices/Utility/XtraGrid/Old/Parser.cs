/*
 * Turns a filter string into postfix tokens and then into at most two comparisons joined by AND or
 * OR. CreateSource cuts the text into operands and NOT, AND, OR and parenthesis tokens.
 * CreateDestination reorders these with an operator stack, and MainExpressionsParser builds First
 * and Second from the operands around the first AND or OR. NOT leaves no token of its own; instead
 * it marks operands with "!" and swaps AND with OR.
 */
using System;
using System.Collections;

namespace TalvoNix.UtilityServices.Utility.XtraGrid.Old {
	public class Parser {
		private string[] operators = { "NOT", "AND", "OR", "(", ")" };
		private int[] weights = { 1, 1, 1, 2, 2 };
		private string[] mainOperators = { "AND", "OR" };
		private string notSymbol = "!";
		private ArrayList source = new ArrayList();
		private ArrayList destination = new ArrayList();
		private ExpressionParser first;
		private ExpressionParser second;
		private bool expressionsOperator;
		private int expressionsCount;

		#region Access functions
		public ArrayList Destination {
			get { return destination; }
		}
		public ExpressionParser First {
			get { return first; }
		}
		public ExpressionParser Second {
			get { return second; }
		}
		public bool ExpressionsOperator {
			get { return expressionsOperator; }
		}
		public int ExpressionsCount {
			get { return expressionsCount; }
		}
		#endregion
		public Parser(string s) {
			CreateSource(DeleteSpareSpaces(s));
		}
		#region Main Processing
		/// <summary>
		/// After each added character, LexParser checks whether the buffer ends in a keyword; if
		/// so, the text before it becomes an operand. For example, "[A] = 1 AND [B] = 2" gives "[A]
		/// = 1", "AND", "[B] = 2".
		/// </summary>
		private void CreateSource(string s) {
			string ss = "";
			string ops = "";
			foreach (char c in s) {
				ss += c;
				ops = LexParser(ref ss);
				if (ops != "") {
					ss = ss.Trim();
					if (ss != "") {
						source.Add(ss);
						ss = "";
					}
					source.Add(ops);
					ops = "";
				}
			}//foreach
			if (ss != "") source.Add(ss.Trim());
			// A bare NOT gets "(" after it and ")" after the next token, so it covers just one
			// operand.
			for (int i = 0; i < source.Count; i++) {
				if (source[i].ToString() == operators[0] && source.Count - 1 > i && source[i + 1].ToString() != "(") {
					source.Insert(i + 1, "(");
					source.Insert(i + 3, ")");
				}
			}
			CreateDestination(source);
		}
		#endregion
		#region Utility Function
		public bool IsOperation(string s) {
			for (int i = 0; i < mainOperators.Length; i++)
				if (s == mainOperators.GetValue(i).ToString())
					return true;
			return false;
		}
		private int OperatorWeight(string s) {
			for (int i = 0; i < operators.Length; i++)
				if (s == operators.GetValue(i).ToString())
					return weights[i];
			return -1;
		}
		private void DestinationAdd(string s, int notToken) {
			if (notToken % 2 != 0) s = notSymbol + s;
			destination.Add(s);
		}
		private void StackAdd(ArrayList arr, string s, int notToken) {
			if (notToken % 2 != 0) s = s == mainOperators[0] ? mainOperators[1] : mainOperators[0];
			arr.Add(s);
		}
		private void AddStackToDestination(ArrayList arr) {
			string t = arr[arr.Count - 1].ToString();
			arr.RemoveAt(arr.Count - 1);
			destination.Add(t);
		}
		#endregion
		#region Parse Processing
		private void CreateDestination(ArrayList arr) {
			ArrayList Op = new ArrayList();
			string s = "";
			// notToken counts open NOTs, and each ")" lowers it down to zero; odd values negate
			// whatever follows.
			int notToken = 0;
			for (int i = 0; i < arr.Count; i++) {
				s = arr[i].ToString();
				if (IsOperation(s)) {
					// Equal weights pop an earlier AND or OR before a later one is pushed, while
					// "(" (weight 2) stops the loop. The example above ends as "[A] = 1", "[B] =
					// 2", "AND".
					while (Op.Count > 0 && OperatorWeight(s) >= OperatorWeight(Op[Op.Count - 1].ToString()))
						AddStackToDestination(Op);
					StackAdd(Op, s, notToken);
				} else if (s == "(") Op.Add(s);
				else if (s == ")") {
					if (notToken != 0) notToken--;
					while (Op[Op.Count - 1].ToString() != "(")
						AddStackToDestination(Op);
					Op.RemoveAt(Op.Count - 1);
				} else if (s == operators[0]) notToken++;
				else DestinationAdd(s, notToken);
			}
			if (Op.Count > 0 && !Op[0].Equals("(") && !Op[0].Equals(")"))
				destination.Add(Op[0]);
			MainExpressionsParser(destination);
		}
		#endregion
		#region Expressions Processing
		private void MainExpressionsParser(ArrayList arr) {
			string s;
			string s1 = "";
			string s2 = "";
			// At the first AND or OR, the swap leaves s2 as the left operand and s1 as the right,
			// giving First [A] = 1 and Second [B] = 2; ExpressionsOperator is true for AND.
			for (int i = 0; i < destination.Count; i++) {
				s = destination[i].ToString();
				if (!IsOperation(s)) {
					s2 = s;
					if (i > 0)
						s1 = destination[i - 1].ToString();
				} else {
					expressionsOperator = s == mainOperators[0];
					s = s2;
					s2 = s1;
					s1 = s;
					break;
				}//else
			}//for i
			CreateMainExpressions(ref first, s2);
			CreateMainExpressions(ref second, s1);
		}
		public void CreateExpression(ref ExpressionParser exParser, string s) {
			CreateMainExpressions(ref exParser, s);
			exParser.Property = exParser.Property.Substring(1, exParser.Property.Length - 2);
		}
		private void CreateMainExpressions(ref ExpressionParser exParser, string s) {
			bool notToken = false;
			// Strings of four characters or fewer build no parser. A leading "!" is removed and
			// passed on as notToken.
			if (s != null && s.Length > 4) {
				expressionsCount++;
				if (s[0].ToString() == notSymbol) {
					notToken = true;
					s = s.Substring(1, s.Length - 1);
				}
				exParser = new ExpressionParser(s, notToken);
			}
		}
		#endregion
		#region Lex Parse
		private string LexParser(ref string s) {
			string outOpIsNot = "IS NOT";
			// Keywords are cut only while brackets balance and single quotes are even, so an AND
			// inside [..] or '..' stays in the operand.
			if (CorrectQuote(s)) {
				foreach (string op in operators) {
					if (s.Length >= op.Length && op == s.Substring(s.Length - op.Length, op.Length).ToUpper())
						if (op.Length != s.Length && s.Substring(s.Length - op.Length - 1, 1) == " " || op.Length == 1 || op.Length == s.Length) {
							if (!(s.Length >= outOpIsNot.Length && outOpIsNot == s.Substring(s.Length - outOpIsNot.Length, outOpIsNot.Length).ToUpper())) {
								s = s.Substring(0, s.Length - op.Length);
								return op;
							}
						} //if				
				}//foreach
			}
			return "";
		}

		private bool CorrectQuote(string s) {
			bool correct = true;
			if (DifferentQuotesCount(s, '[', ']') != 0) correct = false;
			if (DifferentQuotesCount(s, '\'', '\'') % 2 != 0) correct = false;
			return correct;
		}

		private int DifferentQuotesCount(string s, char quote1, char quote2) {
			int count = 0;
			foreach (char c in s) {
				if (c == quote1) count++;
				else if (c == quote2) count--;
			}
			return count;
		}
		#endregion
		private string DeleteSpareSpaces(string s) {
			return s;
		}
	}//class Parser
}
