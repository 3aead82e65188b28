using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.JobServices.Tests
{
	public class JobTests
	{
		[Fact]
		public void JobStoredByAnOlderVersionNeedsUpgradeAndIsReadOnlyUntilThen()
		{
			Job oldJob = JobTestEnvironment.CreateLoadedJob("10.0.0.0");
			Job currentJob = JobTestEnvironment.CreateLoadedJob(AppConfiguration.CurrentVersion);

			Assert.True(oldJob.IsUpgradeNeeded);
			// Columns stay read-only for normal input while an upgrade is needed.
			Assert.True(oldJob.IsColumnReadOnly("Description", InputSource.Normal));
			Assert.False(currentJob.IsUpgradeNeeded);
			Assert.False(JobTestEnvironment.CreateLoadedJob("99.0.0.0").IsUpgradeNeeded);
		}

		[Fact]
		public void LoadedJobIsCleanUntilAColumnIsMarkedDirty()
		{
			Job job = JobTestEnvironment.CreateLoadedJob(AppConfiguration.CurrentVersion);

			Assert.False(job.IsNew);
			Assert.False(job.IsDirty);

			job.SetDirty("Description");

			Assert.True(job.IsDirty);
			// Marking a column dirty does not make a loaded job new.
			Assert.False(job.IsNew);
		}

		[Fact]
		public void QuantityWithoutOwnerSurvivesSerialization()
		{
			JobTestEnvironment.Start();
			BinaryFormatter formatter = new BinaryFormatter();
			using (MemoryStream stream = new MemoryStream())
			{
				// A Quantity with no owner must still serialize and keep its stored value.
				formatter.Serialize(stream, new Quantity(null, 12.5, ViewDependentValueType.Stored));
				stream.Position = 0;

				Assert.Equal(12.5, ((Quantity)formatter.Deserialize(stream)).StoredValue);
			}
		}
	}
}
