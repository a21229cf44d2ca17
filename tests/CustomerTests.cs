/*
 * Checks that the Vault factory, made current by Host for each test instance, builds the Loyalty
 * subclasses, and that customer, account-history and gift-code loads report their outcome through
 * MessageNumber and MessageText instead of throwing. The expected names, codes and tokens come
 * from seeded data, so the tests depend on it. UpdatePrimaryCustomer and the logins write to that
 * data, so the tests only pass when it matches what they expect.
 */
using System.Linq;
using Xunit;
using Obvifen.Loyalty.Core.Business.Membership;
using VB = Obvifen.MLM.Vault.Core.Business.Membership;

namespace Loyalty.Tests
{
    /// <summary>
    /// The factory, customers, single sign-on, account histories and gift codes.
    /// </summary>
    public class CustomerTests : Host
    {
        /// <summary>
        /// Reads CurrentFactory on every use, so it always returns the Factory that Host's
        /// constructor installed for this test instance.
        /// </summary>
        private static VB.Factory Vault => VB.Factory.CurrentFactory;

        [Fact]
        public void FactoryCreatesLoyaltyClasses()
        {
            Assert.IsType<Customer>(Vault.CreateCustomer());
            // The id overload only sets CustomerId. Nothing is loaded here.
            Assert.Equal(3, ((Customer)Vault.CreateCustomer(3)).CustomerId);
            Assert.IsType<Customers>(Vault.CreateCustomers());
            Assert.IsType<Account>(Vault.CreateAccount());
            Assert.IsType<AccountHistories>(Vault.CreateAccountHistories());
            Assert.IsType<SegmentValue>(Vault.CreateSegmentValue());
            Assert.IsType<GiftCode>(Vault.CreateGiftCode());
            Account account = LoadAccount(1);
            // Customers is checked only after LoadCustomers has filled it.
            account.LoadCustomers();
            Assert.All(account.Customers.Cast<object>(), item => Assert.IsType<Customer>(item));
            Assert.All(account.SegmentValues.Cast<object>(), item => Assert.IsType<SegmentValue>(item));
        }

        [Fact]
        public void CustomerByExternalCustomer()
        {
            var customer = (Customer)Vault.CreateCustomer();
            customer.ExternalCustomer = "EXT-1001";
            customer.LoadCustomerByExternalCustomer();
            // Zero means the lookup matched. The tuple asserts then check fields filled from the
            // customer, its segment value and its address.
            Assert.Equal(0, customer.MessageNumber);
            Assert.Equal(("Jane", "ACME", "Acme Rewards"), (customer.FirstName, customer.SegmentValueCode, customer.SegmentValueDescription));
            Assert.Equal(("1234", "9876", "62701"), (customer.Last4Identifier, customer.Last4CreditCard, customer.Address.PostalCode));

            // The same object is reused, so the failed lookup below must replace the earlier
            // message with 1000 instead of throwing.
            customer.ExternalCustomer = "EXT-NONE";
            customer.LoadCustomerByExternalCustomer();
            Assert.Equal((1000, "Customer not found."), (customer.MessageNumber, customer.MessageText));
        }

        [Fact]
        public void UpdatePrimaryCustomer()
        {
            var customer = (Customer)Vault.CreateCustomer();
            // The unloaded customer only carries the call. The argument names the account's new
            // primary, which reloading account 1 then shows as CurrentCustomer.
            customer.UpdatePrimaryCustomer(2);
            Assert.Equal(2, LoadAccount(1).CurrentCustomer.CustomerId);
            // Sets customer 1 back as primary, so the shared data ends in the state asserted here.
            customer.UpdatePrimaryCustomer(1);
            Assert.Equal(1, LoadAccount(1).CurrentCustomer.CustomerId);
        }

        [Fact]
        public void SsoLoginLogsInAndFlagsFirstLogin()
        {
            var customer = (Customer)Vault.CreateCustomer(3);
            customer.Load();
            // SSOLogin returns an access-history id. The second login must return a larger one, so
            // each call records a new entry.
            int accessHistoryId = customer.SSOLogin("CIN-3", "3", "SSO");
            Assert.True(accessHistoryId > 0);
            Assert.True(customer.IsLoggedIn);
            Assert.True(customer.IsFirstLogin);
            // Reloading reads LogonDate back from storage, which shows the login was persisted and
            // not only set in memory.
            customer.Load();
            Assert.NotEqual(System.DateTime.MinValue, customer.LogonDate);
            Assert.True(customer.SSOLogin("CIN-3", "3", "SSO") > accessHistoryId);
        }

        [Fact]
        public void SsoLoginRefusesUnknownAndSuspended()
        {
            var unknown = (Customer)Vault.CreateCustomer();
            // A refused login still returns a positive history id, so failed attempts are recorded
            // too. 1010 marks an unknown user and 2001 a suspended one.
            Assert.True(unknown.SSOLogin("NOBODY", "", "SSO") > 0);
            Assert.Equal(1010, unknown.MessageNumber);
            Assert.False(unknown.IsLoggedIn);

            var suspended = (Customer)Vault.CreateCustomer(2);
            suspended.Load();
            Assert.True(suspended.SSOLogin("CIN-2", "2", "SSO") > 0);
            Assert.Equal(2001, suspended.MessageNumber);
            Assert.False(suspended.IsLoggedIn);
        }

        [Fact]
        public void CustomersLoadAndSort()
        {
            var customers = (Customers)Vault.CreateCustomers();
            // The filter limits the load to one program. The sort option is added after Load and
            // takes effect only when Sort is called.
            customers.Filter.Add(Customers.Filters.ProgramUrn, ProgramUrn);
            customers.Load();
            customers.AddSort(Customers.SortOptions.LastNameAsc);
            customers.Sort();
            Assert.Equal(new[] { "Adams", "Brown", "Clark", "Doe", "Smith" }, customers.ToList().Select(c => c.LastName));

            customers = (Customers)Vault.CreateCustomers();
            customers.Filter.Add(Customers.Filters.AccountId, 2);
            customers.Load();
            customers.AddSort(Customers.SortOptions.PostalCodeDesc);
            customers.Sort();
            Assert.Equal(new[] { "97205", "97201" }, customers.ToList().Select(c => c.Address.PostalCode));
        }

        [Fact]
        public void CustomersFilterErrors()
        {
            var none = (Customers)Vault.CreateCustomers();
            // A program with no customers gives 1010. A load with no filter at all gives 1000, so
            // the two cases can be told apart.
            none.Filter.Add(Customers.Filters.ProgramUrn, "urn:obvifen:program:none");
            none.Load();
            Assert.Equal(1010, none.MessageNumber);

            var empty = (Customers)Vault.CreateCustomers();
            empty.Load();
            Assert.Equal(1000, empty.MessageNumber);
        }

        [Fact]
        public void AccountHistoriesByProgram()
        {
            var histories = (AccountHistories)Vault.CreateAccountHistories();
            // Each call reloads the same collection. With the flag set, only the one matching
            // entry is left.
            histories.LoadAllByProgram(false, "ACME");
            Assert.Contains(histories.Cast<VB.AccountHistory>(), h => h.HistoryText == "Enrolled");
            histories.LoadAllByProgram(true, "ACME");
            Assert.Equal(new[] { "Call back about the card" }, histories.Cast<VB.AccountHistory>().Select(h => h.HistoryText));
            histories.LoadAllByProgram(false, "NONE");
            Assert.Equal(1010, histories.MessageNumber);
        }

        [Fact]
        public void GiftCodeLogins()
        {
            var giftCode = (GiftCode)Vault.CreateGiftCode();
            // Two overloads exist: a token with a source, or a code with last name and postal
            // code. A positive return and MessageNumber 0 mark success.
            Assert.True(giftCode.Load("6f1c2d3e-0000-4000-8000-000000000001", "TEST") > 0);
            Assert.Equal((0, "GIFT-ACME-1", 1), (giftCode.MessageNumber, giftCode.Code, giftCode.CustomerId));
            Assert.True(giftCode.Load("GIFT-ACME-1", "Doe", "62701", "TEST") > 0);
            Assert.Equal(0, giftCode.MessageNumber);

            Assert.Equal(GiftCode.Messages.GiftCodeNotFound, Status(g => g.Load("no-such-token", "TEST")));
            Assert.Equal(GiftCode.Messages.UserAlreadySuspended, Status(g => g.Load("6f1c2d3e-0000-4000-8000-000000000002", "TEST")));
            // Order matters: the two wrong-detail attempts, then the one with postal code "1",
            // make three failures on GIFT-ACME-4. The third suspends it, so even correct details
            // are then refused as already suspended.
            Assert.Equal(GiftCode.Messages.LastNameOrPostalCodeInvalid, Status(g => g.Load("GIFT-ACME-4", "Brown", "00000", "TEST")));
            Assert.Equal(GiftCode.Messages.LastNameOrPostalCodeInvalid, Status(g => g.Load("GIFT-ACME-4", "Smith", "97205", "TEST")));
            Assert.Equal(GiftCode.Messages.UserSuspendedThisAttempt, Status(g => g.Load("GIFT-ACME-4", "Brown", "1", "TEST")));
            Assert.Equal(GiftCode.Messages.UserAlreadySuspended, Status(g => g.Load("GIFT-ACME-4", "Brown", "97205", "TEST")));
        }

        /// <summary>
        /// Each attempt gets a fresh GiftCode, so no state carries over between attempts. On every
        /// failure Code must stay empty, and the message number is returned for comparison.
        /// </summary>
        private static int Status(System.Action<GiftCode> login)
        {
            var giftCode = (GiftCode)VB.Factory.CurrentFactory.CreateGiftCode();
            login(giftCode);
            Assert.Equal(string.Empty, giftCode.Code);
            return giftCode.MessageNumber;
        }

        [Fact]
        public void GiftPortalEligibilityAndPromoSegment()
        {
            var giftCode = (GiftCode)Vault.CreateGiftCode();
            Assert.True(giftCode.Exists("100200300", ProgramUrn));
            Assert.False(giftCode.Exists("999999999", ProgramUrn));

            giftCode.Load("6f1c2d3e-0000-4000-8000-000000000003", "TEST");
            // This token's gift code is flagged for internal testing. Its promo segment check
            // fails until ValidatePromoSegment is turned off.
            Assert.True(giftCode.InternalTestingOnly);
            Assert.False(giftCode.IsValidPromoSegmentValueID());
            giftCode.ValidatePromoSegment = false;
            Assert.True(giftCode.IsValidPromoSegmentValueID());
        }
    }
}
