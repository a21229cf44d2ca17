/*
 * Each fact loads accounts from seeded rows and checks what the loyalty Account reports, with some
 * facts writing changes and reloading to see what was stored. Accounts come either from the
 * LoadAccount helper of Host or from VB.Factory.CurrentFactory.CreateAccount cast to the loyalty
 * Account, and the cast only succeeds when the current factory makes that subclass.
 * ResetActivation, SaveValues and the login facts change stored rows. The Histories helper counts
 * history rows through a filtered AccountHistories collection, so a reset can be checked to add
 * exactly one row.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using Xunit;
using Obvifen.Loyalty.Core.Business.Membership;
using VB = Obvifen.MLM.Vault.Core.Business.Membership;

namespace Loyalty.Tests
{
    /// <summary>
    /// The account: loading, points, customers, segment values, redemption vehicles, activation, custom attributes and logins.
    /// </summary>
    public class AccountTests : Host
    {
        [Fact]
        public void LoadsAnAccount()
        {
            Account account = LoadAccount(1);
            // Comparing tuples checks both members in one assertion and shows both values when
            // either differs.
            Assert.Equal(("ACME", "100200300"), (account.ProgramCd, account.AccountNumber));
            Assert.Equal(35.50m, account.StatementCreditYTD);
            // The flag is compared element by element as five characters, the last a space, so
            // padding in the stored value must match too.
            Assert.Equal(new[] { 'A', 'C', 'L', 'U', ' ' }, account.RecPointsFactorMULTICUST);
            // The expected text uses ToShortDateString in the current culture, so the check holds
            // only while the property formats dates the same way.
            Assert.Equal(new DateTime(2020, 5, 17).ToShortDateString(), account.HireDateForjQuery);

            // Load by number and then Load by id run on the same factory-made object.
            var byNumber = (Account)VB.Factory.CurrentFactory.CreateAccount();
            byNumber.Load("100200400");
            Assert.Equal((2, "100200400"), (byNumber.AccountId, byNumber.AccountNumber));
            // Reloading by id must replace what the earlier load by number set: account 1 gives
            // 35.50.
            byNumber.Load(1);
            Assert.Equal(35.50m, byNumber.StatementCreditYTD);
        }

        [Fact]
        public void UnknownAccountGivesNotFoundMessage()
        {
            // Both the helper and Load on a factory-made account must give the same not-found code
            // for an id without a row.
            Account account = LoadAccount(999);
            Assert.Equal("Business.Membership.Account.Load.AccountNotFoundForAccountId", account.MessageCode);
            account = (Account)VB.Factory.CurrentFactory.CreateAccount();
            account.Load(999);
            Assert.Equal("Business.Membership.Account.Load.AccountNotFoundForAccountId", account.MessageCode);
        }

        [Fact]
        public void ProgramCdOfAnAccountWithoutId()
        {
            // An account that is never loaded is expected to report ANONYMOUS, and ACMEANON once
            // UseHost switches the host name.
            Assert.Equal("ANONYMOUS", ((Account)VB.Factory.CurrentFactory.CreateAccount()).ProgramCd);
            UseHost("loyalty.example.com");
            Assert.Equal("ACMEANON", ((Account)VB.Factory.CurrentFactory.CreateAccount()).ProgramCd);
        }

        [Fact]
        public void PointsFromTheDatabase()
        {
            // ExpiredDec31 is already 40 straight after loading, before any points method runs,
            // and LoadPointsOld leaves it at 40.
            Assert.Equal(40m, LoadAccount(1).ExpiredDec31);
            Account account = LoadAccount(1);
            account.LoadPointsOld();
            Assert.Equal((5800m, 1200m, 300m, 100m, 250m), (account.EarnedPoints, account.RedeemedPoints, account.ExpiredPoints, account.TransferedPoints, account.BonusPoints));
            Assert.Equal(40m, account.ExpiredDec31);

            // Loading by point type replaces the totals: type 1 gives 5000 earned and type 2 gives
            // 800, which together make the 5800 of all types.
            account.LoadPointsByPointType(1);
            Assert.Equal((5000m, 50m, 100m), (account.EarnedPoints, account.AdjustedPoints, account.TransferedPoints));
            account.LoadPointsByPointType(2);
            Assert.Equal((800m, 40m), (account.EarnedPoints, account.ExpiredDec31));

            // Both are passed as null by reference; the Commit and Close that follow only work if
            // LoadPoints hands back an open connection and transaction, which the test must then
            // end.
            SqlConnection conn = null;
            SqlTransaction trans = null;
            account.LoadPoints(ref conn, ref trans);
            trans.Commit();
            conn.Close();
            // Over all types the earned total is 5800 again, while adjusted stays 50, the value
            // type 1 gave.
            Assert.Equal((5800m, 50m), (account.EarnedPoints, account.AdjustedPoints));
        }

        [Fact]
        public void CustomersOfTheAccount()
        {
            Account account = LoadAccount(1);
            account.LoadCustomers();
            Assert.True(account.CustomersLoaded);
            Assert.True(account.HasMultipleCustomers);
            // Account 1 has customers 1 and 2 in that order, and the first is current and primary
            // until the second is made current.
            Assert.Equal(new[] { 1, 2 }, account.Customers.ToList().Select(c => c.CustomerId));
            Assert.Equal(1, account.CurrentCustomer.CustomerId);
            Assert.True(account.IsCurrentCustomerThePrimary);
            account.CurrentCustomer = account.Customers[1];
            Assert.False(account.IsCurrentCustomerThePrimary);
        }

        [Fact]
        public void GroupsAndSegmentValues()
        {
            Account account = LoadAccount(1);
            // Groups are read as Vault SegmentValue objects and compared by Code alone.
            Assert.Equal(new[] { "GOLD" }, account.Groups.Cast<VB.SegmentValue>().Select(v => v.Code));
            // The entries of SegmentValues cast to the loyalty SegmentValue, which carries the
            // account number.
            Assert.Equal("100200300", ((SegmentValue)account.SegmentValues[0]).AccountNumber);
        }

        [Fact]
        public void RedemptionVehiclesJoinedToPointBankAccounts()
        {
            Account account = LoadAccount(1);
            // Assert.Single fails unless there is exactly one association, and returns that one.
            var association = Assert.Single(account.RedemptionVehiclePointBankAccountAssociations.Cast<VB.RedemptionVehiclePointBankAccountAssociation>());
            Assert.Equal(("PB-1002", "LoyaltyHQ Account", false), (association.ABSAccountNumber, association.RedemptionVehicleDisplayName, association.PrimaryFl));
            // Account 1 gives product segment value 4, while account 2 gives 0.
            Assert.Equal(4, account.GetProductSegmentValueID());
            Assert.Equal(0, LoadAccount(2).GetProductSegmentValueID());
        }

        [Fact]
        public void ResetActivation()
        {
            Account account = LoadAccount(2);
            // The count is taken before the reset, so the later check can require exactly one new
            // history row.
            int histories = Histories(2);
            account.ResetActivation();
            Assert.Equal(0, account.MessageNumber);
            // The account is reloaded so the checks see stored values and not the object in
            // memory.
            account = LoadAccount(2);
            Assert.False(account.AcceptTermsConditionsFl);
            Assert.Equal(DateTime.MinValue, account.ActiveDate);
            Assert.Equal(histories + 1, Histories(2));
        }

        [Fact]
        public void ResetActivationRollsBackWhenItsHistoryFails()
        {
            Account account = LoadAccount(1);
            // A current customer with id 9999 is meant to make the history insert fail; the reset
            // must then report 1000 and leave account 1 still accepting terms, so its own change
            // is undone too.
            account.CurrentCustomer = VB.Factory.CurrentFactory.CreateCustomer(9999);
            account.ResetActivation();
            Assert.Equal(1000, account.MessageNumber);
            Assert.True(LoadAccount(1).AcceptTermsConditionsFl);
        }

        private static int Histories(int accountId)
        {
            // The collection is filtered on AccountID, and Count gives the rows that Load read.
            var histories = VB.Factory.CurrentFactory.CreateAccountHistories();
            histories.Filter.Add(VB.AccountHistories.Filters.AccountID, accountId);
            histories.Load();
            return histories.Count;
        }

        [Fact]
        public void CustomAttributes()
        {
            Account account = LoadAccount(1);
            Assert.Equal(new Dictionary<string, string> { { "CostCenter", "CC-42" }, { "Region", "West" } }, account.CustomAttributesList);
            Assert.Equal("100200300:CC-42", account.ClientInvoiceFilter);
            var definitions = CustomAttributeHelper.GetCustomAttributeList("jdoe");
            Assert.Equal(new[] { "CostCenter", "Region" }, definitions.Select(d => d.CustomAttributeName));
            Assert.Empty(CustomAttributeHelper.GetCustomAttributeList("nobody"));
        }

        [Fact]
        public void SaveValues()
        {
            // The result of LoadAccount(2) is dropped, so the helper, which is given no account,
            // relies on this call for which account to change.
            LoadAccount(2);
            // FirstName is expected on the current customer, SecurityCode on the account, and Tier
            // in the custom attributes XML.
            var values = new Dictionary<string, string> { { "FirstName", "Robert" }, { "SecurityCode", "SC9" }, { "Tier", "Gold" } };
            Assert.True(new CustomAttributeHelper(values).SaveValues());
            Account account = LoadAccount(2);
            Assert.Equal(("Robert", "SC9"), (account.CurrentCustomer.FirstName, account.SecurityCode));
            Assert.Equal("Gold", account.CustomAttributes.DocumentElement["Tier"].InnerText);

            // A HireDate that does not parse as a date makes SaveValues return false.
            Assert.False(new CustomAttributeHelper(new Dictionary<string, string> { { "HireDate", "not a date" } }).SaveValues());
        }

        [Fact]
        public void LoginCredentialsAndAuthorizedUsers()
        {
            Account account = LoadAccount(2);
            // Afterwards customer 3 is expected to have an empty user name.
            account.RemoveCurrentUserLoginCredentials();
            var customer = VB.Factory.CurrentFactory.CreateCustomer(3);
            customer.Load();
            Assert.Equal(string.Empty, customer.UserName);

            LoadAccount(1).DeactivateAuthorizedUsers();
            var authorized = (Customers)VB.Factory.CurrentFactory.CreateCustomers();
            // This asks for active authorized users of account 1 after the deactivation above, and
            // the load is expected to report message 1010.
            authorized.Filter.Add(Customers.Filters.ActiveAuthorizedOnlyPERACCOUNT, 1);
            authorized.Load();
            Assert.Equal(1010, authorized.MessageNumber);
        }
    }
}
