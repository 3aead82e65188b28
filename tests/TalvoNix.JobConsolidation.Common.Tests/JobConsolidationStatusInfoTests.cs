using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.JobConsolidation.Common.Tests
{
    public class JobConsolidationStatusInfoTests
    {
        // The data layer (its empty date) reads the application configuration, as in every process using it.
        public JobConsolidationStatusInfoTests()
        {
            bool isNewVersion;
            AppConfiguration.Initialize(LicenseUsage.None, false, "JobConsolidationTests", out isNewVersion);
        }

        private static object RoundTrip(object value)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void StatusCrossesAProcessBoundaryWithItsValues()
        {
            var info = new JobConsolidationStatusInfo(Guid.NewGuid(), "J-100") { Status = JobConsolidationStatus.Updating, ODSSyncStatus = ODSSyncStatus.Pending, IsIncluded = true, LastUpdate = new DateTime(2020, 5, 1) };

            var copy = (JobConsolidationStatusInfo)RoundTrip(info);

            Assert.Equal(info.JobUID, copy.JobUID);
            Assert.Equal("J-100", copy.JobCode);
            Assert.Equal(JobConsolidationStatus.Updating, copy.Status);
            Assert.Equal(ODSSyncStatus.Pending, copy.ODSSyncStatus);
            Assert.Equal(new DateTime(2020, 5, 1), copy.LastUpdate);
            Assert.Equal(DataAccessManager.EmptyDateTime, new JobConsolidationStatusInfo(Guid.Empty, "J").LastUpdate);

            var warning = (ApplicationWarningException)RoundTrip(new ApplicationWarningException("job is locked"));
            Assert.Equal("job is locked", warning.Message);
        }

        [Fact]
        public void OrderIsJobThenInclusionThenAutoUpdateThenStatus()
        {
            Guid first = new Guid("00000000-0000-0000-0000-000000000001");
            Guid second = new Guid("00000000-0000-0000-0000-000000000002");
            var a = new JobConsolidationStatusInfo(second, "A");
            var b = new JobConsolidationStatusInfo(first, "B") { IsIncluded = true, Status = JobConsolidationStatus.Removing };
            var c = new JobConsolidationStatusInfo(first, "C") { IsIncluded = true, IsAutoUpdate = true };
            var d = new JobConsolidationStatusInfo(first, "D") { IsIncluded = true, Status = JobConsolidationStatus.InQueue };
            var e = new JobConsolidationStatusInfo(first, "E") { Status = JobConsolidationStatus.Removing };
            var list = new List<JobConsolidationStatusInfo> { a, b, c, d, e };

            list.Sort();

            Assert.Equal(new[] { e, d, b, c, a }, list);
            // code, sync status and last update take no part in the order
            Assert.Equal(0, d.CompareTo(new JobConsolidationStatusInfo(first, "other") { IsIncluded = true, Status = JobConsolidationStatus.InQueue, ODSSyncStatus = ODSSyncStatus.Failed }));
        }
    }
}
