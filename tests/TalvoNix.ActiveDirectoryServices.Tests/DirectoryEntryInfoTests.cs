using System;
using Xunit;

namespace TalvoNix.ActiveDirectoryServices.Tests
{
    public class DirectoryEntryInfoTests
    {
        private static DirectoryEntryInfo Entry(string name, string sid)
        {
            return new DirectoryEntryInfo(1L, name, null, null, null, "User", Guid.Empty, sid);
        }

        [Fact]
        public void UserIsMemberOfItsOwnSidAndNotOfAnEmptyOne()
        {
            DirectoryEntryInfo user = Entry("jdoe@corp", "S-1-5-21-1-2-3-1001");

            Assert.True(DirectoryEntryInfo.IsUserMemberOf(user, "S-1-5-21-1-2-3-1001"));
            Assert.False(DirectoryEntryInfo.IsUserMemberOf(user, null));
            Assert.False(DirectoryEntryInfo.IsUserMemberOf(null, "S-1-5-21-1-2-3-1001"));
        }

        [Fact]
        public void GroupCheckFailsClosedWhenNoListedGroupCanBeFound()
        {
            DirectoryEntryInfo user = Entry("jdoe@corp", "S-1-5-21-1-2-3-1001");

            // no restriction at all grants access
            Assert.True(ActiveDirectoryUtility.CheckGroupMembership(user, string.Empty, true));
            Assert.Null(ActiveDirectoryUtility.CheckIfGroupExists(null));

            // a directory that cannot be reached: an error when asked for, otherwise no access
            Assert.ThrowsAny<Exception>(() => ActiveDirectoryUtility.CheckGroupMembership(user, "Estimators@127.0.0.1:1", true));
            Assert.False(ActiveDirectoryUtility.CheckGroupMembership(user, "Estimators@127.0.0.1:1", false));
        }
    }
}
