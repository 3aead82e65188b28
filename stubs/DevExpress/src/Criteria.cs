// Stand-in for the DevExpress library, written for this project: DevExpress.Data.Filtering — the
// criteria (expression) language: CriteriaOperator.Parse reads an expression such as
// "[Qty] * [Price] > 100 And Iif([Kind] = 'A', 1, 0) = 1", Evaluate computes it for a row, and
// custom functions (ICustomFunctionOperator) can be registered.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DevExpress.Data.Filtering
{
    /// <summary>
    /// Criteria-language stub: a recursive-descent parser builds a tree of internal node classes
    /// from the expression text, and each node evaluates itself against a field-lookup function,
    /// sharing one static helper for comparison, arithmetic, Like and built-in functions. Custom
    /// functions live in a static, case-insensitive, lock-guarded registry that FunctionOperator
    /// checks after Iif and before the built-in list.
    /// </summary>
    public enum FunctionCategory { DateTime, Logical, Math, Text, All }

    public interface ICustomFunctionOperator
    {
        string Name { get; }
        object Evaluate(params object[] operands);
        Type ResultType(params Type[] operands);
    }

    public interface ICustomFunctionOperatorBrowsable : ICustomFunctionOperator
    {
        FunctionCategory Category { get; }
        string Description { get; }
        int MaxOperandCount { get; }
        int MinOperandCount { get; }
        bool IsValidOperandCount(int count);
        bool IsValidOperandType(int operandIndex, int operandCount, Type type);
    }

    /// <summary>A parsed expression: a tree of nodes evaluated against named values.</summary>
    public abstract class CriteriaOperator
    {
        static readonly Dictionary<string, ICustomFunctionOperator> customFunctions = new Dictionary<string, ICustomFunctionOperator>(StringComparer.OrdinalIgnoreCase);
        string text;

        public static void RegisterCustomFunction(ICustomFunctionOperator function) { lock (customFunctions) customFunctions[function.Name] = function; }
        public static bool UnregisterCustomFunction(ICustomFunctionOperator function) { lock (customFunctions) return customFunctions.Remove(function.Name); }
        public static ICustomFunctionOperator GetCustomFunction(string name) { lock (customFunctions) return customFunctions.TryGetValue(name, out var f) ? f : null; }

        /// <summary>Parses an expression; null or blank text gives null.</summary>
        public static CriteriaOperator Parse(string criteria, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(criteria)) return null;
            var op = new Parser(criteria, parameters).ParseAll();
            op.text = criteria;
            return op;
        }

        public static string ToString(CriteriaOperator op) => op?.ToString();
        /// <summary>
        /// After Parse, ToString here returns the original text exactly as written, unlike
        /// DevExpress, which rebuilds a normalized string from the tree.
        /// </summary>
        public override string ToString() => text ?? Describe();
        internal abstract string Describe();

        /// <summary>Computes the value; getField returns the value of a [Field].</summary>
        public abstract object Evaluate(Func<string, object> getField);
        internal bool Fits(Func<string, object> getField) => Evaluator.ToBool(Evaluate(getField));
        internal abstract void CollectFields(ICollection<string> fields);
        public IEnumerable<string> GetFieldNames() { var l = new List<string>(); CollectFields(l); return l; }

        public static bool operator ==(CriteriaOperator a, CriteriaOperator b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.ToString() == b.ToString());
        public static bool operator !=(CriteriaOperator a, CriteriaOperator b) => !(a == b);
        public override bool Equals(object obj) => obj is CriteriaOperator c && this == c;
        public override int GetHashCode() => ToString().GetHashCode();
    }

    /// <summary>
    /// The node classes are internal here, while DevExpress exposes OperandValue, OperandProperty,
    /// BinaryOperator, UnaryOperator, FunctionOperator and InOperator as public types.
    /// </summary>
    sealed class OperandValue : CriteriaOperator
    {
        public OperandValue(object value) { Value = value; }
        public object Value { get; }
        public override object Evaluate(Func<string, object> getField) => Value;
        internal override void CollectFields(ICollection<string> fields) { }
        internal override string Describe() => Value is string s ? "'" + s.Replace("'", "''") + "'" : Value == null ? "null" : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    sealed class OperandProperty : CriteriaOperator
    {
        public OperandProperty(string name) { PropertyName = name; }
        public string PropertyName { get; }
        public override object Evaluate(Func<string, object> getField) => getField == null ? null : getField(PropertyName);
        internal override void CollectFields(ICollection<string> fields) => fields.Add(PropertyName);
        internal override string Describe() => "[" + PropertyName + "]";
    }

    sealed class UnaryOperator : CriteriaOperator
    {
        public UnaryOperator(string op, CriteriaOperator operand) { Op = op; Operand = operand; }
        public string Op { get; }
        public CriteriaOperator Operand { get; }
        public override object Evaluate(Func<string, object> getField)
        {
            var v = Operand.Evaluate(getField);
            switch (Op)
            {
                case "not": return !Evaluator.ToBool(v);
                case "-": return v == null ? null : Evaluator.Arith("-", 0, v);
                case "isnull": return v == null || v is DBNull;
                default: return v;
            }
        }
        internal override void CollectFields(ICollection<string> fields) => Operand.CollectFields(fields);
        internal override string Describe() => Op == "isnull" ? "IsNull(" + Operand.Describe() + ")" : (Op == "not" ? "Not " : Op) + Operand.Describe();
    }

    /// <summary>
    /// Op is a lowercase string here, where DevExpress uses the BinaryOperatorType enum.
    /// </summary>
    sealed class BinaryOperator : CriteriaOperator
    {
        public BinaryOperator(string op, CriteriaOperator left, CriteriaOperator right) { Op = op; Left = left; Right = right; }
        public BinaryOperator(string propertyName, object value) : this("=", new OperandProperty(propertyName), new OperandValue(value)) { }
        public string Op { get; }
        public CriteriaOperator Left { get; }
        public CriteriaOperator Right { get; }
        public override object Evaluate(Func<string, object> getField)
        {
            if (Op == "and") return Evaluator.ToBool(Left.Evaluate(getField)) && Evaluator.ToBool(Right.Evaluate(getField));
            if (Op == "or") return Evaluator.ToBool(Left.Evaluate(getField)) || Evaluator.ToBool(Right.Evaluate(getField));
            var a = Left.Evaluate(getField); var b = Right.Evaluate(getField);
            switch (Op)
            {
                case "=": return Evaluator.Compare(a, b) == 0;
                case "<>": return Evaluator.Compare(a, b) != 0;
                case "<": return a != null && b != null && Evaluator.Compare(a, b) < 0;
                case ">": return a != null && b != null && Evaluator.Compare(a, b) > 0;
                case "<=": return a != null && b != null && Evaluator.Compare(a, b) <= 0;
                case ">=": return a != null && b != null && Evaluator.Compare(a, b) >= 0;
                case "like": return Evaluator.Like(a, b);
                default: return Evaluator.Arith(Op, a, b);
            }
        }
        internal override void CollectFields(ICollection<string> fields) { Left.CollectFields(fields); Right.CollectFields(fields); }
        internal override string Describe() => "(" + Left.Describe() + " " + (Op == "and" ? "And" : Op == "or" ? "Or" : Op == "like" ? "Like" : Op) + " " + Right.Describe() + ")";
    }

    sealed class FunctionOperator : CriteriaOperator
    {
        public FunctionOperator(string name, IList<CriteriaOperator> operands) { Name = name; Operands = operands; }
        public string Name { get; }
        public IList<CriteriaOperator> Operands { get; }
        public override object Evaluate(Func<string, object> getField)
        {
            if (string.Equals(Name, "Iif", StringComparison.OrdinalIgnoreCase))
            {
                for (int i = 0; i + 1 < Operands.Count; i += 2) if (Evaluator.ToBool(Operands[i].Evaluate(getField))) return Operands[i + 1].Evaluate(getField);
                return Operands.Count % 2 == 1 ? Operands[Operands.Count - 1].Evaluate(getField) : null;
            }
            var args = new object[Operands.Count];
            for (int i = 0; i < args.Length; i++) args[i] = Operands[i].Evaluate(getField);
            var custom = GetCustomFunction(Name);
            if (custom != null) return custom.Evaluate(args);
            return Evaluator.Function(Name, args);
        }
        internal override void CollectFields(ICollection<string> fields) { foreach (var o in Operands) o.CollectFields(fields); }
        internal override string Describe() { var sb = new StringBuilder(Name).Append('('); for (int i = 0; i < Operands.Count; i++) { if (i > 0) sb.Append(", "); sb.Append(Operands[i].Describe()); } return sb.Append(')').ToString(); }
    }

    sealed class InOperator : CriteriaOperator
    {
        public InOperator(CriteriaOperator left, IList<CriteriaOperator> values) { Left = left; Values = values; }
        public CriteriaOperator Left { get; }
        public IList<CriteriaOperator> Values { get; }
        public override object Evaluate(Func<string, object> getField) { var a = Left.Evaluate(getField); foreach (var v in Values) if (Evaluator.Compare(a, v.Evaluate(getField)) == 0) return true; return false; }
        internal override void CollectFields(ICollection<string> fields) { Left.CollectFields(fields); foreach (var v in Values) v.CollectFields(fields); }
        internal override string Describe() => Left.Describe() + " In (...)";
    }

    public class CriteriaParserException : Exception { public CriteriaParserException(string message) : base(message) { } }

    static class Evaluator
    {
        internal static bool ToBool(object v) => v is bool b ? b : v != null && !(v is DBNull) && (IsNum(v) ? Convert.ToDouble(v) != 0 : v is string s ? s.Length > 0 : true);
        internal static bool IsNum(object v) => v is int || v is long || v is short || v is byte || v is double || v is float || v is decimal || v is uint || v is ulong;

        internal static int Compare(object a, object b)
        {
            if (a is DBNull) a = null; if (b is DBNull) b = null;
            if (a == null || b == null) return a == null && b == null ? 0 : a == null ? -1 : 1;
            if (IsNum(a) && IsNum(b)) return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b));
            if (IsNum(a) && b is string sb && decimal.TryParse(sb, NumberStyles.Any, CultureInfo.InvariantCulture, out var db)) return Convert.ToDecimal(a).CompareTo(db);
            if (IsNum(b) && a is string sa && decimal.TryParse(sa, NumberStyles.Any, CultureInfo.InvariantCulture, out var da)) return da.CompareTo(Convert.ToDecimal(b));
            if (a is bool x && b is bool y) return x.CompareTo(y);
            if (a is DateTime d1 && b is DateTime d2) return d1.CompareTo(d2);
            if (a.GetType().IsEnum || b.GetType().IsEnum) return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase) == 0 ? 0 : Convert.ToInt64(a).CompareTo(Convert.ToInt64(b));
            if (a is IComparable ca && a.GetType() == b.GetType()) return ca.CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }

        internal static object Arith(string op, object a, object b)
        {
            if (a is DBNull) a = null; if (b is DBNull) b = null;
            if (a == null || b == null) return null;
            if (op == "+" && (a is string || b is string)) return Convert.ToString(a) + Convert.ToString(b);
            if (a is DateTime da && b is TimeSpan tb) return op == "-" ? da - tb : da + tb;
            if (a is DateTime d1 && b is DateTime d2 && op == "-") return d1 - d2;
            if (a is bool ba) a = ba ? 1 : 0; if (b is bool bb) b = bb ? 1 : 0;
            if (a is decimal || b is decimal)
            {
                decimal x = Convert.ToDecimal(a, CultureInfo.InvariantCulture), y = Convert.ToDecimal(b, CultureInfo.InvariantCulture);
                switch (op) { case "+": return x + y; case "-": return x - y; case "*": return x * y; case "/": return x / y; case "%": return x % y; }
            }
            if ((a is int || a is long || a is short) && (b is int || b is long || b is short) && op != "/")
            {
                long x = Convert.ToInt64(a), y = Convert.ToInt64(b);
                switch (op) { case "+": return x + y; case "-": return x - y; case "*": return x * y; case "%": return x % y; }
            }
            double p = Convert.ToDouble(a, CultureInfo.InvariantCulture), q = Convert.ToDouble(b, CultureInfo.InvariantCulture);
            switch (op) { case "+": return p + q; case "-": return p - q; case "*": return p * q; case "/": return p / q; case "%": return p % q; }
            throw new InvalidOperationException("Unknown operator " + op);
        }

        internal static bool Like(object a, object pattern)
        {
            if (a == null || pattern == null) return false;
            var rx = "^" + System.Text.RegularExpressions.Regex.Escape(pattern.ToString()).Replace("%", ".*").Replace("_", ".") + "$";
            return System.Text.RegularExpressions.Regex.IsMatch(a.ToString(), rx, System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        static double D(object v) => v == null || v is DBNull ? 0 : Convert.ToDouble(v, CultureInfo.InvariantCulture);
        static string S(object v) => v == null || v is DBNull ? "" : Convert.ToString(v, CultureInfo.CurrentCulture);

        /// <summary>
        /// Only the names in this switch are known; other DevExpress functions, such as AddMonths
        /// or GetHour, throw InvalidOperationException here.
        /// </summary>
        internal static object Function(string name, object[] a)
        {
            switch (name.ToLowerInvariant())
            {
                case "isnull": return a.Length == 1 ? (object)(a[0] == null || a[0] is DBNull) : (a[0] == null || a[0] is DBNull ? a[1] : a[0]);
                case "isnullorempty": return a[0] == null || a[0] is DBNull || S(a[0]).Length == 0;
                case "abs": return Math.Abs(D(a[0]));
                case "sqr": case "sqrt": return Math.Sqrt(D(a[0]));
                case "power": return Math.Pow(D(a[0]), D(a[1]));
                case "exp": return Math.Exp(D(a[0]));
                case "log": return a.Length > 1 ? Math.Log(D(a[0]), D(a[1])) : Math.Log(D(a[0]));
                case "log10": return Math.Log10(D(a[0]));
                case "sin": return Math.Sin(D(a[0]));
                case "cos": return Math.Cos(D(a[0]));
                case "tan": return Math.Tan(D(a[0]));
                case "asin": return Math.Asin(D(a[0]));
                case "acos": return Math.Acos(D(a[0]));
                case "atn": case "atan": return Math.Atan(D(a[0]));
                case "atn2": return Math.Atan2(D(a[0]), D(a[1]));
                case "round": return a.Length > 1 ? Math.Round(D(a[0]), (int)D(a[1]), MidpointRounding.AwayFromZero) : Math.Round(D(a[0]), MidpointRounding.AwayFromZero);
                case "floor": return Math.Floor(D(a[0]));
                case "ceiling": return Math.Ceiling(D(a[0]));
                case "sign": return Math.Sign(D(a[0]));
                case "max": return Compare(a[0], a[1]) >= 0 ? a[0] : a[1];
                case "min": return Compare(a[0], a[1]) <= 0 ? a[0] : a[1];
                case "toint": return (int)D(a[0]);
                case "tolong": return (long)D(a[0]);
                case "todouble": return D(a[0]);
                case "tofloat": return (float)D(a[0]);
                case "todecimal": return Convert.ToDecimal(D(a[0]));
                case "tostr": return S(a[0]);
                case "len": return S(a[0]).Length;
                case "upper": return S(a[0]).ToUpper();
                case "lower": return S(a[0]).ToLower();
                case "trim": return S(a[0]).Trim();
                case "concat": { var sb = new StringBuilder(); foreach (var x in a) sb.Append(S(x)); return sb.ToString(); }
                case "substring": return a.Length > 2 ? S(a[0]).Substring((int)D(a[1]), (int)D(a[2])) : S(a[0]).Substring((int)D(a[1]));
                case "contains": return S(a[0]).IndexOf(S(a[1]), StringComparison.CurrentCultureIgnoreCase) >= 0;
                case "startswith": return S(a[0]).StartsWith(S(a[1]), StringComparison.CurrentCultureIgnoreCase);
                case "endswith": return S(a[0]).EndsWith(S(a[1]), StringComparison.CurrentCultureIgnoreCase);
                case "replace": return S(a[0]).Replace(S(a[1]), S(a[2]));
                case "charindex": return S(a[1]).IndexOf(S(a[0]), StringComparison.CurrentCulture);
                case "now": return DateTime.Now;
                case "today": return DateTime.Today;
                case "getyear": return ((DateTime)a[0]).Year;
                case "getmonth": return ((DateTime)a[0]).Month;
                case "getday": return ((DateTime)a[0]).Day;
                case "adddays": return ((DateTime)a[0]).AddDays(D(a[1]));
            }
            throw new InvalidOperationException("Unknown function: " + name);
        }
    }

    /// <summary>Recursive-descent parser of the criteria language.</summary>
    sealed class Parser
    {
        readonly string s; readonly object[] parameters; int pos, paramIndex;
        public Parser(string s, object[] parameters) { this.s = s; this.parameters = parameters ?? new object[0]; }

        public CriteriaOperator ParseAll() { var e = Or(); Ws(); if (pos < s.Length) throw new CriteriaParserException("Unexpected '" + s.Substring(pos) + "'"); return e; }

        void Ws() { while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++; }
        bool Word(string w)
        {
            Ws();
            if (string.Compare(s, pos, w, 0, w.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
            int end = pos + w.Length;
            if (char.IsLetter(w[0]) && end < s.Length && (char.IsLetterOrDigit(s[end]) || s[end] == '_')) return false;
            pos = end; return true;
        }
        bool Sym(string w) { Ws(); if (string.CompareOrdinal(s, pos, w, 0, w.Length) != 0) return false; pos += w.Length; return true; }

        CriteriaOperator Or() { var l = And(); while (Word("or") || Sym("||")) l = new BinaryOperator("or", l, And()); return l; }
        CriteriaOperator And() { var l = Not(); while (Word("and") || Sym("&&")) l = new BinaryOperator("and", l, Not()); return l; }
        CriteriaOperator Not() { if (Word("not") || (Peek('!') && !PeekStr("!="))) { if (s[pos] == '!') pos++; return new UnaryOperator("not", Not()); } return Cmp(); }
        bool Peek(char c) { Ws(); return pos < s.Length && s[pos] == c; }
        bool PeekStr(string w) { Ws(); return string.CompareOrdinal(s, pos, w, 0, w.Length) == 0; }

        /// <summary>
        /// Between is rewritten into an And of &gt;= and &lt;= on the same left node, where
        /// DevExpress keeps a BetweenOperator node.
        /// </summary>
        CriteriaOperator Cmp()
        {
            var l = Add();
            while (true)
            {
                if (Sym("==") || Sym("=")) l = new BinaryOperator("=", l, Add());
                else if (Sym("<>") || Sym("!=")) l = new BinaryOperator("<>", l, Add());
                else if (Sym("<=")) l = new BinaryOperator("<=", l, Add());
                else if (Sym(">=")) l = new BinaryOperator(">=", l, Add());
                else if (Sym("<")) l = new BinaryOperator("<", l, Add());
                else if (Sym(">")) l = new BinaryOperator(">", l, Add());
                else if (Word("like")) l = new BinaryOperator("like", l, Add());
                else if (Word("is")) { bool neg = Word("not"); if (!Word("null")) throw new CriteriaParserException("null expected"); CriteriaOperator u = new UnaryOperator("isnull", l); l = neg ? new UnaryOperator("not", u) : u; }
                else if (Word("in")) { if (!Sym("(")) throw new CriteriaParserException("( expected"); var vals = new List<CriteriaOperator>(); if (!Sym(")")) { do vals.Add(Or()); while (Sym(",")); if (!Sym(")")) throw new CriteriaParserException(") expected"); } l = new InOperator(l, vals); }
                else if (Word("between")) { if (!Sym("(")) throw new CriteriaParserException("( expected"); var lo = Or(); Sym(","); var hi = Or(); Sym(")"); l = new BinaryOperator("and", new BinaryOperator(">=", l, lo), new BinaryOperator("<=", l, hi)); }
                else return l;
            }
        }
        CriteriaOperator Add() { var l = Mul(); while (true) { if (Sym("+")) l = new BinaryOperator("+", l, Mul()); else if (Sym("-")) l = new BinaryOperator("-", l, Mul()); else return l; } }
        CriteriaOperator Mul() { var l = Unary(); while (true) { if (Sym("*")) l = new BinaryOperator("*", l, Unary()); else if (Sym("/")) l = new BinaryOperator("/", l, Unary()); else if (Sym("%")) l = new BinaryOperator("%", l, Unary()); else return l; } }
        CriteriaOperator Unary() { if (Sym("-")) return new UnaryOperator("-", Unary()); if (Sym("+")) return Unary(); return Primary(); }

        CriteriaOperator Primary()
        {
            Ws();
            if (pos >= s.Length) throw new CriteriaParserException("Unexpected end of expression");
            char c = s[pos];
            if (c == '(') { pos++; var e = Or(); if (!Sym(")")) throw new CriteriaParserException(") expected"); return e; }
            if (c == '[') { int end = s.IndexOf(']', pos); if (end < 0) throw new CriteriaParserException("] expected"); var name = s.Substring(pos + 1, end - pos - 1); pos = end + 1; return new OperandProperty(name); }
            if (c == '\'') { var sb = new StringBuilder(); pos++; while (true) { if (pos >= s.Length) throw new CriteriaParserException("' expected"); if (s[pos] == '\'') { if (pos + 1 < s.Length && s[pos + 1] == '\'') { sb.Append('\''); pos += 2; continue; } pos++; break; } sb.Append(s[pos++]); } return new OperandValue(sb.Length == 1 && false ? (object)sb[0] : sb.ToString()); }
            if (c == '#') { int end = s.IndexOf('#', pos + 1); var d = DateTime.Parse(s.Substring(pos + 1, end - pos - 1), CultureInfo.InvariantCulture); pos = end + 1; return new OperandValue(d); }
            if (c == '?') { pos++; return new OperandValue(paramIndex < parameters.Length ? parameters[paramIndex++] : null); }
            if (char.IsDigit(c) || c == '.')
            {
                int start = pos;
                while (pos < s.Length && (char.IsDigit(s[pos]) || s[pos] == '.' || s[pos] == 'e' || s[pos] == 'E' || ((s[pos] == '-' || s[pos] == '+') && (s[pos - 1] == 'e' || s[pos - 1] == 'E')))) pos++;
                var num = s.Substring(start, pos - start);
                char suffix = pos < s.Length ? char.ToLowerInvariant(s[pos]) : '\0';
                if (suffix == 'm') { pos++; return new OperandValue(decimal.Parse(num, CultureInfo.InvariantCulture)); }
                if (suffix == 'f') { pos++; return new OperandValue(float.Parse(num, CultureInfo.InvariantCulture)); }
                if (num.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && int.TryParse(num, NumberStyles.Integer, CultureInfo.InvariantCulture, out var iv)) return new OperandValue(iv);
                return new OperandValue(double.Parse(num, CultureInfo.InvariantCulture));
            }
            if (char.IsLetter(c) || c == '_')
            {
                int start = pos;
                while (pos < s.Length && (char.IsLetterOrDigit(s[pos]) || s[pos] == '_' || s[pos] == '.')) pos++;
                var id = s.Substring(start, pos - start);
                if (string.Equals(id, "true", StringComparison.OrdinalIgnoreCase)) return new OperandValue(true);
                if (string.Equals(id, "false", StringComparison.OrdinalIgnoreCase)) return new OperandValue(false);
                if (string.Equals(id, "null", StringComparison.OrdinalIgnoreCase)) return new OperandValue(null);
                if (Sym("("))
                {
                    var args = new List<CriteriaOperator>();
                    if (!Sym(")")) { do args.Add(Or()); while (Sym(",")); if (!Sym(")")) throw new CriteriaParserException(") expected"); }
                    return new FunctionOperator(id, args);
                }
                return new OperandProperty(id);
            }
            throw new CriteriaParserException("Unexpected '" + c + "'");
        }
    }
}
