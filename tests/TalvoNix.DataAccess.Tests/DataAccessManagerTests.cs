/*
 * Checks DataAccessManager's static helpers against fixed inputs without a SQL Server: value
 * conversion with fallbacks and error text, the empty values that stand for database null, SQL
 * literal quoting, trimming dates to the second, reading streams and finding connection contexts.
 * The constructor runs TestEnvironment.Start before each test, so the configuration and the
 * TestDatabaseServer are in place. Tests that read the static InvalidColumnValueError format set
 * it to a known pattern and restore the previous value in a finally block. Culture-dependent
 * parsing runs under en-US through InCulture, so the expected numbers and dates do not depend on
 * the machine's culture.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

namespace TalvoNix.DataAccess.Tests
{
	public class DataAccessManagerTests
	{
		/// <summary>
		/// xUnit makes a new instance for every test, so this runs before each one; Start returns
		/// at once after the first successful call.
		/// </summary>
		public DataAccessManagerTests()
		{
			TestEnvironment.Start();
		}

		/// <summary>
		/// Runs work under the named culture and restores the saved one even if work throws, so the
		/// shared test thread is not left in another culture; under "en-US", for example,
		/// "$1,234.50" parses with that culture's currency sign and group separator.
		/// </summary>
		private static T InCulture<T>(string culture, Func<T> work)
		{
			CultureInfo saved = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
			try { return work(); }
			finally { Thread.CurrentThread.CurrentCulture = saved; }
		}

		[Fact]
		public void ConvertColumnValue_GivesTheStatedValues()
		{
			// InvalidColumnValueError is static and shared, so it is saved here and put back in
			// finally for the other tests.
			string saved = DataAccessManager.InvalidColumnValueError;
			// With this pattern the error text is the input followed by the kind of value
			// expected, e.g. 'abc' is no numeric value.
			DataAccessManager.InvalidColumnValueError = "'{0}' is no {1}";
			try
			{
				string error;
				// Under en-US the currency sign and the thousands separator are accepted:
				// "$1,234.50" becomes 1234.5.
				Assert.Equal(1234.5, InCulture("en-US", () => DataAccessManager.ConvertColumnValue("$1,234.50", typeof(double), out error)));
				Assert.Equal(12, DataAccessManager.ConvertColumnValue("12", typeof(int)));
				Assert.Equal("3", DataAccessManager.ConvertColumnValue(3, typeof(string)));
				Guid guid = Guid.NewGuid();
				Assert.Equal(guid, DataAccessManager.ConvertColumnValue(guid.ToString(), typeof(Guid)));
				string text = guid.ToString();
				// Assert.Same: a string that already has the target type comes back as the same
				// instance.
				Assert.Same(text, DataAccessManager.ConvertColumnValue(text, typeof(string)));
				// A null input gives null, not the default of the target type.
				Assert.Null(DataAccessManager.ConvertColumnValue(null, typeof(int)));
				// Per this assertion, the text "true" does not convert to bool and gives null.
				Assert.Null(DataAccessManager.ConvertColumnValue("true", typeof(bool)));

				// The empty date is let through although it is older than 1753.
				object empty = InCulture("en-US", () => DataAccessManager.ConvertColumnValue("10/12/1582", typeof(DateTime), out error));
				// In en-US, 10/12/1582 is month/day, the same date GetEmptyObject gives for
				// SqlDbType.DateTime in EmptyValues_StandForDatabaseNull.
				Assert.Equal(DataAccessManager.EmptyDateTime, empty);
			}
			finally
			{
				DataAccessManager.InvalidColumnValueError = saved;
			}
		}

		[Fact]
		public void ConvertColumnValue_FailuresGiveFallbacksAndErrorText()
		{
			string saved = DataAccessManager.InvalidColumnValueError;
			DataAccessManager.InvalidColumnValueError = "'{0}' is no {1}";
			try
			{
				string error;
				// On failure the overload with out error gives the type's fallback (0.0 for
				// double, 0 for int) and fills error from InvalidColumnValueError.
				Assert.Equal(0.0, DataAccessManager.ConvertColumnValue("abc", typeof(double), out error));
				Assert.Equal("'abc' is no numeric value", error);
				// "1.5" is not rounded to an int; it fails and falls back to 0.
				Assert.Equal(0, DataAccessManager.ConvertColumnValue("1.5", typeof(int), out error));
				Assert.Equal("'1.5' is no numeric value", error);

				// A date too early that is not the empty date falls back to the current time, so
				// the result must lie between the times read before and after the call.
				DateTime before = DateTime.Now;
				object date = InCulture("en-US", () => DataAccessManager.ConvertColumnValue("1/1/1700", typeof(DateTime), out error));
				Assert.Equal("'1/1/1700' is no date time", error);
				Assert.InRange((DateTime)date, before, DateTime.Now);

				// The overload without out error lets the Guid parse failure escape as
				// FormatException instead of giving a fallback.
				Assert.Throws<FormatException>(() => DataAccessManager.ConvertColumnValue("no guid", typeof(Guid)));
			}
			finally
			{
				DataAccessManager.InvalidColumnValueError = saved;
			}
		}

		[Fact]
		public void EmptyValues_StandForDatabaseNull()
		{
			// Each SQL type has one empty value: null for text, 0.0, false, the 1582-10-12 date
			// and Guid.Empty; a type without one, such as Xml, throws ArgumentException.
			Assert.Null(DataAccessManager.GetEmptyObject(SqlDbType.NVarChar));
			Assert.Equal(0.0, DataAccessManager.GetEmptyObject(SqlDbType.Float));
			Assert.Equal(false, DataAccessManager.GetEmptyObject(SqlDbType.Bit));
			Assert.Equal(new DateTime(1582, 10, 12), DataAccessManager.GetEmptyObject(SqlDbType.DateTime));
			Assert.Equal(Guid.Empty, DataAccessManager.GetEmptyObject(SqlDbType.UniqueIdentifier));
			Assert.Throws<ArgumentException>(() => DataAccessManager.GetEmptyObject(SqlDbType.Xml));

			// DBNull and null both map to the empty value of the SQL type, and other values are
			// converted to its .NET type, so the int 5 comes back as the double 5.0 for Float.
			Assert.Equal(false, DataAccessManager.GetNetValueFromSqlValue(SqlDbType.Bit, DBNull.Value));
			Assert.Equal(0, DataAccessManager.GetNetValueFromSqlValue(SqlDbType.Int, null));
			Assert.Null(DataAccessManager.GetNetValueFromSqlValue(SqlDbType.NVarChar, DBNull.Value));
			Assert.Equal(5.0, DataAccessManager.GetNetValueFromSqlValue(SqlDbType.Float, 5));
			Assert.Equal(DataAccessManager.EmptyDateTime, DataAccessManager.GetSafeDbDateTime(DBNull.Value, true));

			// The text "TRUE" and the number 2 both read as true, while "yes" reads as false.
			Assert.True(DataAccessManager.GetSafeDbBool("TRUE"));
			Assert.True(DataAccessManager.GetSafeDbBool(2));
			Assert.False(DataAccessManager.GetSafeDbBool("yes"));
			// ConvertGuid writes Guid.Empty as DBNull, the reverse of the UniqueIdentifier empty
			// value above.
			Assert.Equal(DBNull.Value, DataAccessManager.ConvertGuid(Guid.Empty));

			// Both type maps are partial: Variant and float have no counterpart and throw
			// ArgumentException.
			Assert.Equal(typeof(byte[]), DataAccessManager.GetNetTypeFromSqlType(SqlDbType.Image));
			Assert.Equal(SqlDbType.NVarChar, DataAccessManager.GetSqlTypeFromNetType(typeof(string)));
			Assert.Throws<ArgumentException>(() => DataAccessManager.GetNetTypeFromSqlType(SqlDbType.Variant));
			Assert.Throws<ArgumentException>(() => DataAccessManager.GetSqlTypeFromNetType(typeof(float)));
		}

		[Fact]
		public void PrepForSql_QuotesLiterals()
		{
			// The text is trimmed, each single quote doubled and the whole wrapped in single
			// quotes; null becomes the empty literal ''.
			Assert.Equal("'O''Neil'", DataAccessManager.PrepForSql(" O'Neil "));
			Assert.Equal("''", DataAccessManager.PrepForSql((string)null));
			// Arrays become comma-joined literals, and an empty array gives an empty string rather
			// than ''.
			Assert.Equal("'a','b''c'", DataAccessManager.PrepForSql(new[] { "a", "b'c" }));
			Assert.Equal(string.Empty, DataAccessManager.PrepForSql(new string[0]));
			Guid guid = Guid.NewGuid();
			Assert.Equal("'" + guid + "'", DataAccessManager.PrepForSql(guid));
			// Dates are quoted to the second; the 500 ms are dropped.
			Assert.Equal("'01/02/2020 13:04:05'", DataAccessManager.PrepForSql(new DateTime(2020, 1, 2, 13, 4, 5, 500)));
			Assert.Equal("'1'", DataAccessManager.BoolToSqlString(true));
			// PrepForAccessSql uses double quotes, doubles embedded double quotes, trims, and
			// writes blank or whitespace-only text as null.
			Assert.Equal("null", DataAccessManager.PrepForAccessSql("  "));
			Assert.Equal("\"a\"\"b\",null", DataAccessManager.PrepForAccessSql(new[] { " a\"b", "" }));
		}

		[Fact]
		public void TrimToSeconds_DropsFractions()
		{
			// TrimToSeconds drops the 750 ms but keeps the Kind, so a Local time stays Local.
			var local = new DateTime(2020, 1, 2, 12, 0, 5, 750, DateTimeKind.Local);
			DateTime trimmed = DataAccessManager.TrimToSeconds(local);
			Assert.Equal(new DateTime(2020, 1, 2, 12, 0, 5), trimmed);
			Assert.Equal(DateTimeKind.Local, trimmed.Kind);

			// The table overload trims each DateTime cell in place and leaves DBNull cells as they
			// are.
			var table = new DataTable();
			table.Columns.Add("When", typeof(DateTime));
			table.Rows.Add(local);
			table.Rows.Add(DBNull.Value);
			DataAccessManager.TrimToSeconds(table);
			Assert.Equal(trimmed, table.Rows[0]["When"]);
			Assert.Equal(DBNull.Value, table.Rows[1]["When"]);
		}

		[Fact]
		public void ReadStream_FillsBufferOrThrows()
		{
			// ReadStream fills exactly buffer.Length bytes: from five bytes it takes the first
			// four, and a stream shorter than the buffer throws EndOfStreamException.
			var buffer = new byte[4];
			DataAccessManager.ReadStream(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }), buffer);
			Assert.Equal(new byte[] { 1, 2, 3, 4 }, buffer);
			Assert.Throws<EndOfStreamException>(() => DataAccessManager.ReadStream(new MemoryStream(new byte[] { 1 }), new byte[2]));
			// The Guid file name keeps the path from matching an existing file; ReadFile then
			// returns null instead of throwing.
			Assert.Null(DataAccessManager.ReadFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".none")));
		}

		[Fact]
		public void Connections_PrefixOtherDatabases_AndFailWithoutServer()
		{
			// The connection string starts with Server= and names the given database as its
			// Initial Catalog.
			string cs = DataAccessManager.GetConnectionString("J1");
			Assert.StartsWith("Server=", cs);
			Assert.Contains("Initial Catalog=J1", cs);

			// The connection is only constructed, never opened, so these context checks need no
			// server.
			using (var connection = new SqlConnection("Server=127.0.0.1;Initial Catalog=J1"))
			{
				// The connection's own catalog, matched without regard to case (j1 against J1),
				// needs no prefix; another database gets a [name].dbo. prefix and reuses the same
				// connection.
				Assert.Equal(string.Empty, DataAccessManager.GetConnectionContext("j1", connection, null).TablePrefix);
				ConnectionContext other = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, connection, null);
				Assert.Equal("[BidMaster].dbo.", other.TablePrefix);
				Assert.Same(connection, other.Connection);
			}

			// No server: the open fails, the attach retry fails, and no connection is handed out.
			Assert.Null(DataAccessManager.GetDatabaseConnection("J1", false));
		}
	}
}
