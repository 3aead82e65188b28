using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.UserInterface;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// The alternates of a job with pay items.
	/// </summary>
	public class AlternateTests
	{
		/// <summary>
		/// A user who answered No to the activate-alternate question and asked not to be asked again
		/// keeps the alternate inactive when activating it.
		/// </summary>
		[Fact]
		public void ActivatingAnAlternateAfterARememberedNoLeavesItInactive()
		{
			CostItemTestJob stored = new CostItemTestJob();
			Guid alternate = Guid.NewGuid();
			stored.Rows["Alternates"] = ((object[][])stored.Rows["Alternates"]).Append(Row(AlternateFactory.GetFactory(), alternate, "Code", "A1")).ToArray();
			stored.Rows[PayItemFactory.GetFactory().TableName] = new[] { Row(PayItemFactory.GetFactory(), Guid.NewGuid(), "PositionCode", "1") };
			Job job = stored.Load("AlternateActivate-1", true);
			Alternate a1 = AlternateFactory.GetFactory().GetAlternate(job, alternate);
			string preferences = UserPreferences.FilePath;
			UserPreferences.FilePath = Path.Combine(Path.GetTempPath(), "TalvoNix.CostItemServices.Tests", "UserPreferences.xml");
			UserPreferences.SaveUserResponse("PromptActivateAlternateScenario", false);
			try
			{
				AlternateFactory.GetFactory().ProcessDataColumnEvent(a1, Alternate.IS_ACTIVE_COLUMN, true, InputSource.Normal, out bool _);

				// Read on the business object thread, after the change request.
				Assert.DoesNotContain(a1, (ICollection<Alternate>)BusinessObjectRequestManager.RequestLocalWork(new[] { job }, AlternateFactory.GetFactory(), false,
					"GetActiveAlternates", null, job));
			}
			finally
			{
				UserPreferences.ClearUserResponse("PromptActivateAlternateScenario");
				UserPreferences.FilePath = preferences;
			}
		}
	}
}
