using System;
using System.Linq;
using System.Threading.Tasks;
using Lorveza.Com.THS.Constants;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Storage;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class BackendTests
    {
        [Fact]
        public void SavedMemberComesBackByIdAndByEmail()
        {
            var id = UniqueIdGenerator.Instance.NextId("ths-members");
            var email = $"m{id}@example.org";
            Assert.True(HeadlessHost.Run(() => DbMembers.Instance.SaveMemberAsync(new Member { MemberId = id, FirstName = "Lensa", Email = email }, true)));

            Assert.Equal("Lensa", HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(id)).FirstName);
            Assert.Equal(id, HeadlessHost.Run(() => DbMembers.Instance.GetMemberByEmailAsync(email)).member.MemberId);
            Assert.Equal((null, true), HeadlessHost.Run(() => DbMembers.Instance.GetMemberByEmailAsync("nobody" + email)));

            Assert.True(HeadlessHost.Run(() => CustomCommands.Instance.MemberIdExistsAsync(id)));
            Assert.False(HeadlessHost.Run(() => CustomCommands.Instance.MemberIdExistsAsync(id + 1000000)));
        }

        [Fact]
        public void TwoGeneratorsSharingAScopeHandOutDistinctIncreasingIds()
        {
            var scope = "test-" + Guid.NewGuid().ToString("N");
            var other = new UniqueIdGenerator(new BlobOptimisticDataStore(CONSTANT.BlobStorageConnString, "ths-unique-ids", "300000001"));
            var ids = Enumerable.Range(0, 30).Select(i => (i % 3 == 0 ? other : UniqueIdGenerator.Instance).NextId(scope)).ToList();

            Assert.Equal(300000001, ids.Min());
            Assert.Equal(ids.Count, ids.Distinct().Count());
            // Each generator's own ids increase.
            Assert.Equal(ids.Where((_, i) => i % 3 == 0).OrderBy(x => x), ids.Where((_, i) => i % 3 == 0));
            Assert.Equal(ids.Where((_, i) => i % 3 != 0).OrderBy(x => x), ids.Where((_, i) => i % 3 != 0));
        }

        [Fact]
        public void WindowsLicenceLookUpsAlwaysRefuse()
        {
            Assert.NotNull(TestSetup.App);
            Assert.False(HeadlessHost.Run(() => DbWinLicenses.Instance.IsWindowsLicenseExistsAsync(1001)));
            Assert.False(HeadlessHost.Run(() => CustomCommands.Instance.CheckForWinLicense()).IsSuccess);
        }
    }
}
