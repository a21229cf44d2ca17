using Xunit;
namespace Loyalty.Tests
{
    public class SmokeTests : Host
    {
        [Fact]
        public void Loads()
        {
            var account = LoadAccount(1);
            Assert.Equal("ACME", account.ProgramCd);
            Assert.Equal(35.50m, account.StatementCreditYTD);
        }
    }
}
