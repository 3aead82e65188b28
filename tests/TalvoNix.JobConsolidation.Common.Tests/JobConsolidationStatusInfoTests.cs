/*
 * Checks the sort order of JobConsolidationStatusInfo. The order compares the job GUID first, then
 * whether the item is included, then auto-update, then status; code, sync status and last update
 * play no part.
 */
using System;
using System.Collections.Generic;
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

        [Fact]
        public void OrderIsJobThenInclusionThenAutoUpdateThenStatus()
        {
            // Only item a uses the larger GUID, so it sorts last whatever its other values.
            Guid first = new Guid("00000000-0000-0000-0000-000000000001");
            Guid second = new Guid("00000000-0000-0000-0000-000000000002");
            var a = new JobConsolidationStatusInfo(second, "A");
            var b = new JobConsolidationStatusInfo(first, "B") { IsIncluded = true, Status = JobConsolidationStatus.Removing };
            var c = new JobConsolidationStatusInfo(first, "C") { IsIncluded = true, IsAutoUpdate = true };
            var d = new JobConsolidationStatusInfo(first, "D") { IsIncluded = true, Status = JobConsolidationStatus.InQueue };
            var e = new JobConsolidationStatusInfo(first, "E") { Status = JobConsolidationStatus.Removing };
            var list = new List<JobConsolidationStatusInfo> { a, b, c, d, e };

            list.Sort();

            // Among the items with the first GUID: e is not included, so it comes first. Of the
            // included ones, d and b have no auto-update and come before c. InQueue d comes before
            // Removing b.
            Assert.Equal(new[] { e, d, b, c, a }, list);
            // code, sync status and last update take no part in the order
            Assert.Equal(0, d.CompareTo(new JobConsolidationStatusInfo(first, "other") { IsIncluded = true, Status = JobConsolidationStatus.InQueue, ODSSyncStatus = ODSSyncStatus.Failed }));
        }
    }
}
