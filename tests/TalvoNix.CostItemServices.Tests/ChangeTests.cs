using System.Collections;
using System.Linq;
using System.Reflection;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.Budget;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The budget and contract changes of a job are numbered 1 to n, and their list runs from the
	/// highest ID down.
	/// </summary>
	public class ChangeTests
	{
		private static Job LoadChangeJob(string code, params string[] descriptions)
		{
			Start();
			lock (typeof(ChangeTests))
			{
				if (ChangeFactory.GetFactory().TableName == null)
				{
					CompositeChangeDetailFactory.Initialize();
					ChangeFactory.Initialize();
				}
			}
			ChangeFactory factory = ChangeFactory.GetFactory();
			Job job = LoadJob(code, new Hashtable
			{
				{ "Changes", descriptions.Select((description, i) =>
					{
						object[] row = NewRow(factory, System.Guid.NewGuid());
						Set(factory, row, "ChangeID", i + 1);
						Set(factory, row, "Description", description);
						return row;
					}).ToArray() },
			});
			// The state the load (Job.LoadWork) leaves the job in, in which batches start.
			typeof(Job).GetField("mJobState", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(job, Job.JobState.Loaded);
			return job;
		}

		private static string[] DescriptionsInListOrder(Job job)
		{
			return ChangeFactory.GetFactory().GetChanges(job, descending: true).Select(c => c.ChangeID + " " + c.Description).ToArray();
		}

		[Fact]
		public void AChangeGivenAnIdTakesThatPlaceAndTheOthersKeepTheirOrder()
		{
			Job job = LoadChangeJob("Change-1", "Moved", "Widened", "Paved");
			Change paved = ChangeFactory.GetFactory().GetChange(job, 3);

			// As the register's cell edit: the ID is set on the business object thread.
			BusinessObjectRequestManager.RequestWork(job, paved, "set_ChangeID", null, 1);

			Assert.Equal(new[] { "3 Widened", "2 Moved", "1 Paved" }, DescriptionsInListOrder(job));
		}

		[Fact]
		public void ANewChangeIsNumberedAfterTheLastOne()
		{
			Job job = LoadChangeJob("Change-2", "Moved", "Widened");

			Change added = (Change)BusinessObjectRequestManager.RequestWork(job, ChangeFactory.GetFactory(), "CreateChange", null, job, Change.DefaultChangeID);

			Assert.Equal(3, added.ChangeID);
		}
	}
}
