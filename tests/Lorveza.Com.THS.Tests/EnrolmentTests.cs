using Lorveza.Com.THS.Models;
using Lorveza.Com.THS.Host;
using Lorveza.Com.THS.Settings;
using Xunit;

namespace Lorveza.Com.THS.Tests
{
    public class EnrolmentTests
    {
        [Fact]
        public void NewUserEnrolsAsOwner()
        {
            var owner = TestSetup.EnrolOwner("Chaltu");
            var onServer = HeadlessHost.Run(() => DbMembers.Instance.GetMemberByIdAsync(AppSettings.HostMemberId));
            Assert.Equal("Chaltu", onServer.FirstName);
            Assert.Equal(owner.MemberId, onServer.MemberId);
            Assert.InRange(onServer.MemberId, 300000001, 999999999);
        }
    }
}
