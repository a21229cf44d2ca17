// Stand-in for the Obvifen MLM Vault framework: the factory that creates its business objects; a host makes its own current.
namespace Obvifen.MLM.Vault.Core.Business.Membership
{
    public class Factory
    {
        private static Factory currentFactory = new Factory();

        public Factory() { }

        public static Factory CurrentFactory
        {
            get { return currentFactory; }
            set { currentFactory = value; }
        }

        public virtual Customer CreateCustomer() { return new Customer(); }

        public virtual Customer CreateCustomer(int customerId) { return new Customer(customerId); }

        public virtual Customers CreateCustomers() { return new Customers(); }

        public virtual Account CreateAccount() { return new Account(); }

        public virtual Account CreateAccount(int accountId) { return new Account(accountId); }

        public virtual AccountHistories CreateAccountHistories() { return new AccountHistories(); }

        public virtual SegmentValue CreateSegmentValue() { return new SegmentValue(); }

        public virtual GiftCode CreateGiftCode() { return new GiftCode(); }

        public virtual SegmentValues CreateSegmentValues() { return new SegmentValues(); }

        public virtual RedemptionVehiclePointBankAccountAssociations CreateRedemptionVehiclePointBankAccountAssociations()
        {
            return new RedemptionVehiclePointBankAccountAssociations();
        }

        public virtual RedemptionVehiclePointBankAccountAssociation CreateRedemptionVehiclePointBankAccountAssociation()
        {
            return new RedemptionVehiclePointBankAccountAssociation();
        }

        public virtual AccountHistory CreateAccountHistory(string user, bool verificationFl, string text, int customerId, int accountId, string source)
        {
            return new AccountHistory(user, verificationFl, text, customerId, accountId, source);
        }
    }
}
