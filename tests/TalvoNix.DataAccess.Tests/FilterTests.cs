/*
 * Tests for building SQL WHERE text from Filter and Condition, evaluating conditions against
 * in-memory rows, converting values to column types, round-tripping filters and composites through
 * byte images, and adding named command parameters. Row wraps a dictionary as an
 * IColumnDataContainer, so Evaluate reads column values without a database. MakeRow fills the
 * Code, Cost and Name columns. Each test builds its own filters, so tests share nothing beyond
 * what TestEnvironment.Start sets up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace TalvoNix.DataAccess.Tests
{
	public class FilterTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so TestEnvironment.Start runs before every
		/// test.
		/// </summary>
		public FilterTests()
		{
			TestEnvironment.Start();
		}

		private class Row : IColumnDataContainer
		{
			private readonly Dictionary<string, object> mValues;
			public Row(Dictionary<string, object> values) { mValues = values; }
			/// <summary>
			/// A column the row lacks reads as null instead of throwing, so a condition on an
			/// absent column sees null.
			/// </summary>
			public object GetFilterableColumnValue(string columnName) => mValues.TryGetValue(columnName, out object v) ? v : null;
			/// <summary>
			/// Convert.ToString turns a missing (null) value into an empty string.
			/// </summary>
			public string GetFilterableColumnString(string columnName) => Convert.ToString(GetFilterableColumnValue(columnName));
			/// <summary>
			/// The "name of " prefix keeps the display value of a foreign key distinct from its raw
			/// value.
			/// </summary>
			public object GetHumanReadableForeignKeyColumnValue(string columnName) => "name of " + GetFilterableColumnValue(columnName);
			public IViewContext ViewContext { get; set; }
		}

		private static Row MakeRow(string code, double cost, string name)
		{
			// Cost is stored as a double, so string filter values such as "100" must be converted
			// before they are compared with it.
			return new Row(new Dictionary<string, object> { { "Code", code }, { "Cost", cost }, { "Name", name } });
		}

		[Fact]
		public void Filter_BuildsWhereText()
		{
			var filter = new Filter();
			filter.AddCondition("Code", Condition.OperatorType.EQUAL, "A'1");
			filter.AddCondition("Cost", Condition.OperatorType.GREATER_THAN, Condition.BooleanType.OR, 2.5);
			filter.AddCondition("Name", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, "x");

			// The first condition's boolean is dropped and each later condition is prefixed with
			// its own, in order, with no regrouping. The quote in A'1 is doubled, and NOT_EQUAL
			// adds "IS NULL" so that null rows also match.
			Assert.Equal("([Code] = 'A''1') OR ([Cost] > 2.5) AND ([Name] <> 'x' OR [Name] IS NULL)", filter.ToSQLString());
			// With an alias, every column is qualified, as in [T].[Code].
			Assert.Equal("([T].[Code] = 'A''1') OR ([T].[Cost] > 2.5) AND ([T].[Name] <> 'x' OR [T].[Name] IS NULL)", filter.ToSQLString("T"));
		}

		[Fact]
		public void Filter_OrOfEqualStringsOnOneField_BecomesInList()
		{
			var filter = new Filter();
			filter.AddCondition("Code", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, "A");
			filter.AddCondition("Code", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, "B'");
			// Two OR-joined EQUAL string conditions on one field collapse into an IN list, with
			// each quote still doubled.
			Assert.Equal("[Code] IN ('A','B''')", filter.ToSQLString());

			// An AND among them keeps the plain form.
			filter.AddCondition("Code", Condition.OperatorType.EQUAL, Condition.BooleanType.AND, "C");
			// Once the AND condition is added, all three conditions are written out one by one.
			Assert.Equal("([Code] = 'A') OR ([Code] = 'B''') AND ([Code] = 'C')", filter.ToSQLString());
		}

		[Fact]
		public void Condition_SqlForms()
		{
			// A single condition still carries its leading "AND". The ']' in the column name is
			// doubled to keep the bracket quoting intact.
			string Sql(Condition.OperatorType op, object value) => new Condition(null, "F]x", op, value).ToSQLString();

			// BLANK ignores its value entirely.
			Assert.Equal("AND ([F]]x] IS NULL)", Sql(Condition.OperatorType.BLANK, "ignored"));
			Assert.Equal("AND ([F]]x] IS NOT NULL)", Sql(Condition.OperatorType.NOT_BLANK, null));
			// EQUAL and NOT_EQUAL with a null value become IS NULL and IS NOT NULL.
			Assert.Equal("AND ([F]]x] IS NULL)", Sql(Condition.OperatorType.EQUAL, null));
			Assert.Equal("AND ([F]]x] IS NOT NULL)", Sql(Condition.OperatorType.NOT_EQUAL, null));
			// STARTS_WITH appends '%', NOT_CONTAINS wraps the value in '%', and LIKE turns '*'
			// into '%'.
			Assert.Equal("AND ([F]]x] LIKE 'a''b%')", Sql(Condition.OperatorType.STARTS_WITH, "a'b"));
			Assert.Equal("AND ([F]]x] NOT LIKE '%z%')", Sql(Condition.OperatorType.NOT_CONTAINS, "z"));
			Assert.Equal("AND ([F]]x] LIKE 'A%')", Sql(Condition.OperatorType.LIKE, "A*"));
			Assert.Equal("AND ([F]]x] NOT LIKE 'A%' OR [F]]x] IS NULL)", Sql(Condition.OperatorType.NOT_LIKE, "A*"));
			Assert.Equal("AND ([F]]x] =  7)", Sql(Condition.OperatorType.EQUAL, 7));
			// A boolean true is written as 1.
			Assert.Equal("AND ([F]]x] = 1)", Sql(Condition.OperatorType.EQUAL, true));
			// A DateTime is written quoted, with seven fractional-second digits.
			Assert.Equal("AND ([F]]x] < '2020-01-02T03:04:05.0000000')", Sql(Condition.OperatorType.LESS_THAN, new DateTime(2020, 1, 2, 3, 4, 5)));
			// A filter with no conditions yields an empty string, not an empty pair of
			// parentheses.
			Assert.Equal(string.Empty, new Filter().ToSQLString());
		}

		[Fact]
		public void Condition_ValueIsConvertedToTheColumnTypeOfTheView()
		{
			var table = new DataTable();
			table.Columns.Add("Cost", typeof(double));
			var condition = new Condition(null, "Cost", Condition.OperatorType.GREATER_THAN_EQUAL, "varies");
			// The value is converted to the view's column type (double) before it is written. Here
			// "varies" gives NaN and the unparsable "abc" gives 0.
			Assert.Equal("AND ([Cost] >= NaN)", condition.ToSQLString(table.DefaultView));
			condition.FilterValue = "abc";
			Assert.Equal("AND ([Cost] >= 0)", condition.ToSQLString(table.DefaultView));
		}

		[Fact]
		public void Filter_EvaluatesRowsInMemory()
		{
			var filter = new Filter();
			filter.AddCondition("Code", Condition.OperatorType.LIKE, "A*.txt");
			filter.AddCondition("Cost", Condition.OperatorType.GREATER_THAN, Condition.BooleanType.OR, "100");

			// In-memory LIKE ignores case and lets '*' match any run, so "a1.TXT" matches
			// "A*.txt".
			Assert.True(filter.Evaluate(MakeRow("a1.TXT", 5, "n")));
			// "b.doc" fails the LIKE, but 150 > 100 satisfies the OR condition. The string "100"
			// is compared numerically.
			Assert.True(filter.Evaluate(MakeRow("b.doc", 150, "n")));
			// Neither condition holds here: the code does not match and 50 is not above 100.
			Assert.False(filter.Evaluate(MakeRow("b.doc", 50, "n")));
		}

		[Fact]
		public void Condition_BitwiseAnd_MatchesValuesSharingABit()
		{
			// 6 is binary 110. 2 (010) shares a bit with it and matches; 9 (1001) shares none and
			// does not.
			var condition = new Condition(null, "Cost", Condition.OperatorType.BitwiseAnd, 6);

			Assert.True(condition.Evaluate(MakeRow("x", 2, "n"), null));
			Assert.False(condition.Evaluate(MakeRow("x", 9, "n"), null));
			Assert.Equal("AND (([Cost] & 6) <> 0)", condition.ToSQLString());
		}

		[Fact]
		public void Condition_InvalidPatternOrValue_ThrowsFilterException()
		{
			var match = new Condition(null, "Code", Condition.OperatorType.MATCH, "([");
			// MATCH treats the value as a regular expression. The unparsable "([" surfaces as a
			// FilterException.
			Assert.Throws<FilterException>(() => match.Evaluate(MakeRow("x", 1, "n"), null));

			// An unparsable DateTime is wrapped in a FilterException, while a Guid lets
			// FormatException through. A nullable target converts to its underlying type.
			Assert.Throws<FilterException>(() => Condition.ChangeToTargetType("abc", typeof(DateTime)));
			Assert.Throws<FormatException>(() => Condition.ChangeToTargetType("abc", typeof(Guid)));
			Assert.Equal(12.5, Condition.ChangeToTargetType("12.5", typeof(double?)));
		}

		[Fact]
		public void FilterComposite_RequiresEveryColumnFilter_AndSurvivesItsImage()
		{
			var codeFilter = new Filter();
			codeFilter.AddCondition("Code", Condition.OperatorType.STARTS_WITH, "A");
			var costFilter = new Filter();
			costFilter.AddCondition("Cost", Condition.OperatorType.LESS_THAN, 10.0);
			costFilter.AddCondition("Code", Condition.OperatorType.NOT_BLANK, null);

			// The composite starts with the Code descriptor, and the indexer adds Cost.
			// ConditionFieldNames follows that order.
			var composite = new FilterComposite(new ColumnFilterDescriptor("Code", codeFilter, false));
			composite["Cost"] = new ColumnFilterDescriptor("Cost", costFilter, true);

			Assert.Equal(new[] { "Code", "Cost" }, composite.ConditionFieldNames);
			Assert.True(composite.HasColumnFilter);
			// A row must pass every column filter: "A1" starts with A, 5 < 10 and Code is not
			// blank.
			Assert.True(composite.Evaluate(MakeRow("A1", 5, "n")));
			// Cost 15 fails the Cost filter even though the Code filter passes.
			Assert.False(composite.Evaluate(MakeRow("A1", 15, "n")));
			Assert.False(composite.Evaluate(MakeRow("B1", 5, "n")));

			// The image round trip must keep both the SQL text and the in-memory evaluation of the
			// composite.
			FilterComposite copy = FilterComposite.ConstructFromImage(composite.GetImage());
			Assert.NotNull(copy);
			Assert.Equal(composite["Cost"].Filter.ToSQLString(), copy["Cost"].Filter.ToSQLString());
			Assert.True(copy.Evaluate(MakeRow("A1", 5, "n")));

			// Arbitrary bytes yield null rather than an exception.
			Assert.Null(FilterComposite.ConstructFromImage(new byte[] { 1, 2, 3 }));
		}

		[Fact]
		public void FilterImage_KeepsItsConditionValues_AndRefusesOtherTypes()
		{
			var filter = new Filter();
			// The image must keep a Guid, an enum and a nested filter holding a DateTime. The enum
			// reads back as DayOfWeek, not as its number.
			filter.AddCondition("UID", Condition.OperatorType.EQUAL, new Guid("0E8F5A52-3C7B-4D1E-9B39-6A0D2C7E41F3"));
			filter.AddCondition("Day", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, DayOfWeek.Monday);
			var dates = new Filter();
			dates.AddCondition("Start", Condition.OperatorType.GREATER_THAN, new DateTime(2026, 5, 4));
			filter.AddFilter(dates);

			Filter copy = Filter.ConstructFromImage(filter.GetImage());
			Assert.Equal(filter.ToString(), copy.ToString());
			Assert.Equal(DayOfWeek.Monday, ((Condition)copy.Conditions[1]).FilterValue);

			// A value of a type that no filter holds makes the image unreadable, as a damaged one is.
			filter.AddCondition("Link", Condition.OperatorType.EQUAL, new Uri("http://localhost/"));
			Assert.Null(Filter.ConstructFromImage(filter.GetImage()));
			// A composite that holds such a filter fails to read back in the same way.
			Assert.Null(FilterComposite.ConstructFromImage(new FilterComposite(filter).GetImage()));
		}

		[Fact]
		public void SqlParameterBuilder_AddsNamedParameters()
		{
			using (var builder = new SqlParameterBuilder())
			using (var command = new SqlCommand("SELECT 1 WHERE UID = @Uid"))
			{
				// A name given without '@' gets the prefix added; "@Count" is kept as given.
				builder.AddInputParameter("Uid", SqlDbType.UniqueIdentifier, 16, Guid.Empty);
				builder.AddOutputParameter("@Count", SqlDbType.Int, 4);
				// Parameters reach the command in the order they were added, which the index
				// checks below rely on.
				builder.AddToCommand(command);

				Assert.Equal("@Uid", command.Parameters[0].ParameterName);
				Assert.Equal(ParameterDirection.Input, command.Parameters[0].Direction);
				Assert.Equal(Guid.Empty, command.Parameters[0].Value);
				Assert.Equal("@Count", command.Parameters[1].ParameterName);
				Assert.Equal(ParameterDirection.Output, command.Parameters[1].Direction);
			}
		}
	}
}
