/*
 * Tests point bank queries on accounts loaded through Host.LoadAccount: balances and expired-point
 * detail, redemption points, and the demographic update. Seeded data makes account 1 known to the
 * point bank and account 2 unknown. A missing id or a false argument leaves points unloaded.
 */
using System.Linq;
using System.Text;
using Xunit;
using Obvifen.Loyalty.Core.Business.Membership;
using VB = Obvifen.MLM.Vault.Core.Business.Membership;

namespace Loyalty.Tests
{
    /// <summary>
    /// The point bank's services: point balances and the demographic update.
    /// </summary>
    public class PointBankTests : Host
    {
        [Fact]
        public void PointBalanceOfThePrimaryAccount()
        {
            Account account = LoadAccount(1);
            account.LoadPoints();
            Assert.Equal(PointServiceAvailabilityCode.Available, account.PointServiceAvailability);
            // Available is earned minus expired minus redeemed: 5000 − 500 − 1000 = 3500.
            Assert.Equal((5000m, 500m, 1000m, 3500m), (account.EarnedPoints, account.ExpiredPoints, account.RedeemedPoints, account.AvailablePoints));
            Assert.Equal(new[] { 2000m, 1500m }, account.ExpiredPointsDetail.Select(p => p.PointBalance));
            Assert.True(account.PointsLoaded);
        }

        [Fact]
        public void NoPointsWhenUnavailableOrNoAccount()
        {
            Account unknownToPointBank = LoadAccount(2);
            unknownToPointBank.LoadPoints();
            Assert.Equal(PointServiceAvailabilityCode.Unavailable, unknownToPointBank.PointServiceAvailability);
            Assert.Equal(0m, unknownToPointBank.AvailablePoints);

            Account account = LoadAccount(1);
            // Passing false skips the load, so PointsLoaded stays false.
            account.LoadPoints(false);
            Assert.False(account.PointsLoaded);
            // An account created without an id never loads points.
            var anonymous = (Account)VB.Factory.CurrentFactory.CreateAccount();
            anonymous.LoadPoints();
            Assert.False(anonymous.PointsLoaded);
        }

        [Fact]
        public void RedemptionPointsFromTheRedemptionAccount()
        {
            Account account = LoadAccount(1);
            account.LoadPoints();
            // Redemption points come from a separate redemption account. The expected 750 is
            // unrelated to the 3500 available balance.
            account.LoadRedemptionPoints();
            Assert.True(account.RedemptionPointsLoaded);
            Assert.Equal(750m, account.AvailablePointsForRedemption);
        }

        [Fact]
        public void DemographicUpdate()
        {
            Account account = LoadAccount(1);
            // An empty return means success. The reload then lists the account's point bank
            // account numbers in order.
            Assert.Equal(string.Empty, account.UpdatePointBankDemographicInformation(new StringBuilder(), "request-1"));
            Assert.Equal(new[] { "PB-1001", "PB-1002" }, LoadAccount(1).PointBankAccounts.Cast<VB.PointBankAccount>().Select(p => p.AccountNumber));

            Assert.Equal(string.Empty, LoadAccount(3).UpdatePointBankDemographicInformation(new StringBuilder(), "request-3"));
            // Account 2 returns non-empty text, which marks a failed update.
            Assert.Equal("Rewards Card:", LoadAccount(2).UpdatePointBankDemographicInformation(new StringBuilder(), "request-2"));
        }
    }
}
