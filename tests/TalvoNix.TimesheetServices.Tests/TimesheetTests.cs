/*
 * Tests a timesheet filter's round trip and fallback values, the SQL built from a register filter,
 * the reader that streams deleted UIDs and the job state that carries them, and the download
 * options window. TestConfiguration.Start is the shared setup: the filter, query and window test
 * classes call it from their constructors, and it starts the configuration only on the first call.
 * The query tests also start the process-wide TimesheetFactory, which the record window tests may
 * already have started. The window test runs its body on its own STA thread and throws any failure
 * again on the test thread.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.TimesheetServices;
using TalvoNix.TimesheetServices.GUI;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.TimesheetServices.Tests
{
	/// <summary>
	/// Starts the configuration once, with default settings and no configuration file.
	/// </summary>
	internal static class TestConfiguration
	{
		/// <summary>
		/// The lock keeps two test classes built at once from both starting the configuration; once
		/// IsInitialized is true, later calls do nothing.
		/// </summary>
		private static readonly object mLock = new object();

		public static void Start()
		{
			lock (mLock)
			{
				if (!AppConfiguration.IsInitialized)
				{
					// The option is set before Initialize runs, so the start it makes is the one
					// without a configuration file.
					AppConfiguration.SetCommandLineOptions(new[] { "UseConfigFile=false" });
					AppConfiguration.Initialize(LicenseUsage.None, false, "TalvoNix.TimesheetServices.Tests.log", out bool _);
				}
			}
		}
	}

	public class TimesheetFilterTests
	{
		public TimesheetFilterTests()
		{
			TestConfiguration.Start();
		}

		[Fact]
		public void FilterSavedAsPreferenceReadsBackTheSame()
		{
			TimesheetFilterInfo info = new TimesheetFilterInfo
			{
				ShowLastNDays = false,
				DateStart = new DateTime(2026, 3, 1),
				DateEnd = new DateTime(2026, 3, 31),
				JobCodes = new[] { "J1", "J2" },
				MaxTimesheetCount = 250,
				ShowLatestRevision = true,
			};

			TimesheetFilterInfo read = TimesheetFilterInfo.Deserialize(info.Serialize());

			// Since ShowLastNDays is false, the period bounds come straight from DateStart and
			// DateEnd: 2026-03-01 and 2026-03-31.
			Assert.Equal(info, read);
			Assert.True(read.IsJobCodeFound("J2"));
			Assert.Equal(new DateTime(2026, 3, 1), read.PeriodStartMin);
			Assert.Equal(new DateTime(2026, 3, 31), read.PeriodStartMax);
		}

		[Fact]
		public void StoredCountsOutOfRangeFallBackToDefaults()
		{
			// Both stored values are out of range. The read gives 14 days in place of -3 and 2000
			// timesheets in place of 0, and the earliest period start is today minus those 14
			// days.
			TimesheetFilterInfo info = new TimesheetFilterInfo { NumOfDays = -3, MaxTimesheetCount = 0 };

			TimesheetFilterInfo read = TimesheetFilterInfo.Deserialize(info.Serialize());

			Assert.Equal(14, read.NumOfDays);
			Assert.Equal(2000, read.MaxTimesheetCount);
			Assert.Equal(DateTime.Now.Date.AddDays(-14), read.PeriodStartMin);
		}
	}

	public class TimesheetQueryTests
	{
		private static readonly object mLock = new object();
		private static bool mFactoryStarted;

		public TimesheetQueryTests()
		{
			TestConfiguration.Start();
			lock (mLock)
			{
				// The record window tests may have started it already.
				if (!mFactoryStarted && TimesheetFactory.GetFactory().TableName == null)
				{
					TimesheetFactory.Initialize();
					mFactoryStarted = true;
				}
			}
		}

		[Fact]
		public void RegisterFilterBecomesSqlOnTheTimesheetTable()
		{
			Filter filter = new Filter();
			// The time of day, 10:15:30, is dropped: the expected bound is 2026-05-04
			// 00:00:00.999.
			filter.AddCondition("PeriodStart", Condition.OperatorType.GREATER_THAN, new DateTime(2026, 5, 4, 10, 15, 30));
			filter.AddCondition("TimesheetNumber", Condition.OperatorType.GREATER_THAN_EQUAL, 3.0);

			using (TSQueryHelper query = new TSQueryHelper(TimesheetFactory.GetFactory(), "TimesheetNumber DESC", filter))
			{
				// PeriodStart holds dates only: "after" means after the whole day given.
				string after = DataAccessManager.PrepForSql(new DateTime(2026, 5, 4).AddMilliseconds(999));
				// Both sides of the number comparison are rounded to 2 places, and 3.0 is written
				// as 3.
				Assert.Equal("(t.[PeriodStart] > " + after + ") AND (round(t.[TimesheetNumber],2) >= round(3,2))", query.WhereClause);
				// The order column gets the table alias t.
				Assert.Equal("t.TimesheetNumber DESC", query.OrderBy);
			}
		}

		[Fact]
		public void MonthConditionComparesTheMonthNumber()
		{
			Filter filter = new Filter();
			filter.AddCondition("PeriodStart", Condition.OperatorType.GET_MONTH, 5);

			using (TSQueryHelper query = new TSQueryHelper(TimesheetFactory.GetFactory(), null, filter))
			{
				// The month, 5, is expected to be prepared for SQL as the string "5".
				Assert.Equal("(MONTH(t.[PeriodStart]) = " + DataAccessManager.PrepForSql("5") + ")", query.WhereClause);
			}
		}
	}

	public class DeletedTimesheetReaderTests
	{
		[Fact]
		public void DeletedUidsStreamAsBulkCopyRows()
		{
			Guid transaction = Guid.NewGuid();
			Guid uid = Guid.NewGuid();
			// The two UIDs give two rows, and Guid.Empty in the list comes out as DBNull in its
			// row.
			using (DeletedTSDataReader reader = new DeletedTSDataReader(new[] { uid, Guid.Empty }, transaction))
			{
				Assert.Equal(2, reader.FieldCount);
				// GetOrdinal matches names by case: the lower-case name gives -1 rather than an
				// exception.
				Assert.Equal(1, reader.GetOrdinal("TransactionUID"));
				Assert.Equal(-1, reader.GetOrdinal("transactionuid"));

				Assert.True(reader.Read());
				Assert.Equal(uid, reader.GetValue(0));
				Assert.Equal(transaction, reader["TransactionUID"]);

				Assert.True(reader.Read());
				object[] values = new object[1];
				// GetValues fills only as many columns as the array holds, here 1, and returns
				// that count.
				Assert.Equal(1, reader.GetValues(values));
				Assert.Equal(DBNull.Value, values[0]);
				Assert.True(reader.IsDBNull(0));

				Assert.False(reader.Read());
				reader.Close();
				Assert.True(reader.IsClosed);
				// Once the reader is closed, Read keeps returning false.
				Assert.False(reader.Read());
			}
		}

		[Fact]
		public void JobStateCarriesItsDeletedUidsAcrossARequest_AndRefusesOtherTypes()
		{
			Guid uid = Guid.NewGuid();
			TimesheetJobState state = new TimesheetJobState();
			state.SetDeletedObjectUids("Timesheets", new ArrayList { uid });
			Request request = new Request(Guid.Empty, "Test", false, null, null, null, null) { Data = state };

			// The request goes through a full serialize and deserialize, so the copy is a separate
			// object built from the bytes.
			TimesheetJobState copy = (TimesheetJobState)RequestSerializer.Deserialize(new MemoryStream(RequestSerializer.Serialize(request))).Data;
			Assert.Equal(uid, copy.GetDeletedBusinessObjectUids("Timesheets")[0]);

			// A Uri among the deleted UIDs makes deserialization fail: the
			// TargetInvocationException thrown has a SerializationException inside.
			state.SetDeletedObjectUids("Links", new ArrayList { new Uri("http://localhost/") });
			Assert.IsType<SerializationException>(Assert.Throws<TargetInvocationException>(
				() => RequestSerializer.Deserialize(new MemoryStream(RequestSerializer.Serialize(request)))).InnerException);
		}
	}

	public class TimesheetWindowTests
	{
		public TimesheetWindowTests()
		{
			TestConfiguration.Start();
		}

		/// <summary>
		/// Windows Forms controls need a single-threaded apartment, so the action runs on a new STA
		/// thread. The test waits for it with Join, then wraps any exception it caught so the test
		/// fails.
		/// </summary>
		private static void RunOnSta(Action action)
		{
			Exception error = null;
			Thread thread = new Thread(() =>
			{
				try { action(); }
				catch (Exception e) { error = e; }
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();
			if (error != null)
				throw new TargetInvocationException(error);
		}

		private static T Field<T>(object form, string name)
		{
			Type type = form.GetType();
			// The field may be declared on a base form, so the search goes up the base types until
			// a type has it.
			while (type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) == null)
				type = type.BaseType;
			return (T)type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		[Fact]
		public void DownloadOptionsOfferTheDateOnlyForSinceDate()
		{
			RunOnSta(() =>
			{
				DateTime since = new DateTime(2026, 5, 4, 12, 0, 0, DateTimeKind.Utc);
				using (TimesheetDownloadOptionsDialog dialog = new TimesheetDownloadOptionsDialog(null, since))
				{
					dialog.Show();
					DevExpress.XtraEditors.DateEdit date = Field<DevExpress.XtraEditors.DateEdit>(dialog, "dateEdit1");

					Assert.True(dialog.IsSinceLastDownload);
					Assert.False(date.Enabled);

					Field<RadioButton>(dialog, "rbSinceDate").Checked = true;

					Assert.True(dialog.IsSinceSelectedDate);
					Assert.True(date.Enabled);
					Assert.Equal(DateTimeKind.Utc, dialog.SelectedDate.Kind);
					// SelectedDate keeps the editor's date converted to UTC.
					Assert.Equal(date.DateTime.ToUniversalTime(), dialog.SelectedDate);

					Field<RadioButton>(dialog, "rbAll").Checked = true;

					Assert.True(dialog.IsGetAll);
					Assert.False(date.Enabled);
					// Getting everything gives the empty date rather than the date in the editor.
					Assert.Equal(TalvoNix.DataAccess.DataAccessManager.EmptyDateTime, dialog.SelectedDate);
				}
			});
		}
	}
}
