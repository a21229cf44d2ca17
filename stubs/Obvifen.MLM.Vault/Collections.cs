// Stand-in for the Obvifen MLM Vault framework: the collections that load through a filter's stored procedure.
using System;
using System.Collections;
using System.Data.SqlClient;
using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Toolkit;

namespace Obvifen.MLM.Vault.Core.Business.Membership
{
    /// <summary>
    /// A collection loaded by its filter's procedure, sorted by its sort options.
    /// </summary>
    public abstract class VaultCollection : CollectionBase, IComparer
    {
        protected bool loaded;
        protected int messageNumber;
        protected string messageText = string.Empty;
        protected string messageCode = string.Empty;
        protected ArrayList messageParams = new ArrayList();
        protected ArrayList sortOptions = new ArrayList();
        protected Filter filter;
        private string connectionStringKey = "VaultConnectionString";

        protected VaultCollection(string procedure, Type filters)
        {
            filter = new Filter(procedure, filters);
        }

        public Filter Filter { get { return filter; } }

        public bool Loaded { get { return loaded; } }

        public int MessageNumber { get { return messageNumber; } }

        public string MessageText { get { return messageText; } }

        public string MessageCode { get { return messageCode; } }

        public ArrayList MessageParams { get { return messageParams; } }

        public string ConnectionStringKey
        {
            get { return connectionStringKey; }
            set { connectionStringKey = value; }
        }

        /// <summary>
        /// Loads the items that the filter selects; 1010 when none.
        /// </summary>
        public virtual void Load()
        {
            loaded = false;
            messageNumber = 0;
            messageText = string.Empty;
            messageCode = string.Empty;
            messageParams.Clear();
            Clear();
            var parameters = new ArrayList();
            string procedure = filter.GetProcedureParameters(ref parameters);
            if (filter.MessageNumber != 0)
            {
                messageNumber = 1000;
                messageText = filter.MessageText;
                messageCode = filter.MessageCode;
                return;
            }
            using (SqlDataReader reader = new SqlAccessor(connectionStringKey).RunSPReturnDataReader(procedure, ref parameters))
                Fill(reader);
            if (List.Count == 0)
            {
                messageNumber = 1010;
                messageText = "No items match the current selection.";
                messageCode = "Business.Membership." + GetType().Name + ".Load.NotFound";
            }
            else
                loaded = true;
        }

        public virtual void Fill(SqlDataReader reader)
        {
            while (reader.Read())
                List.Add(NewItem(reader));
        }

        protected abstract object NewItem(SqlDataReader reader);

        public void AddSort(Enum sortOption)
        {
            sortOptions.Add(sortOption);
        }

        public void Sort()
        {
            InnerList.Sort(this);
        }

        public virtual int Compare(object x, object y)
        {
            return 0;
        }
    }

    public class Customers : VaultCollection
    {
        public enum Filters { AccountId, ProgramUrn, ActiveAuthorizedOnlyPERACCOUNT }

        public Customers() : base("GetCustomers", typeof(Filters)) { }

        public Customer this[int index] { get { return (Customer)List[index]; } }

        protected override object NewItem(SqlDataReader reader)
        {
            Customer customer = Factory.CurrentFactory.CreateCustomer();
            customer.SetValues(reader);
            return customer;
        }
    }

    public class Addresses : VaultCollection
    {
        public Addresses() : base("GetAddresses", typeof(Address.FilterKeys)) { }

        public Address this[int index] { get { return (Address)List[index]; } }

        protected override object NewItem(SqlDataReader reader)
        {
            return new Address(reader);
        }
    }

    public class SegmentValues : VaultCollection
    {
        public enum Filters { AccountID, CurrentGroupType, ProgramOnly }

        public SegmentValues() : base("GetSegmentValues", typeof(Filters)) { }

        public SegmentValue this[int index] { get { return (SegmentValue)List[index]; } }

        protected override object NewItem(SqlDataReader reader)
        {
            SegmentValue segmentValue = Factory.CurrentFactory.CreateSegmentValue();
            segmentValue.SetValues(reader);
            return segmentValue;
        }
    }

    public class AccountHistories : VaultCollection
    {
        public enum Filters { AccountID, OnlyVerificationFl }

        public enum SortOptions { AccountHistoryID }

        public AccountHistories() : base("GetAccountHistories", typeof(Filters)) { }

        public AccountHistory this[int index] { get { return (AccountHistory)List[index]; } }

        protected override object NewItem(SqlDataReader reader)
        {
            return new AccountHistory(reader);
        }

        public override int Compare(object x, object y)
        {
            return ((AccountHistory)x).AccountHistoryId.CompareTo(((AccountHistory)y).AccountHistoryId);
        }
    }

    public class RedemptionVehicles : VaultCollection
    {
        public enum Filters { AccountId }

        public RedemptionVehicles() : base("GetRedemptionVehicles", typeof(Filters)) { }

        protected override object NewItem(SqlDataReader reader)
        {
            return new RedemptionVehicle(reader);
        }
    }

    public class PointBankAccounts : VaultCollection
    {
        public enum Filters { AccountID }

        public PointBankAccounts() : base("GetPointBankAccounts", typeof(Filters)) { }

        public PointBankAccount this[int index] { get { return (PointBankAccount)List[index]; } }

        protected override object NewItem(SqlDataReader reader)
        {
            return new PointBankAccount(reader);
        }

        public PointBankAccounts GetPointBankAccountsByPrimaryFl(bool primaryFl)
        {
            return Select(account => account.PrimaryFl == primaryFl);
        }

        public PointBankAccounts GetPointBankAccountsByClientProductID(int clientProductId)
        {
            return Select(account => account.ClientProductID == clientProductId);
        }

        private PointBankAccounts Select(Predicate<PointBankAccount> match)
        {
            var selected = new PointBankAccounts();
            foreach (PointBankAccount account in List)
                if (match(account))
                    selected.List.Add(account);
            return selected;
        }
    }

    public class RedemptionVehiclePointBankAccountAssociations : CollectionBase
    {
        public RedemptionVehiclePointBankAccountAssociation this[int index]
        {
            get { return (RedemptionVehiclePointBankAccountAssociation)List[index]; }
        }

        public void Add(RedemptionVehiclePointBankAccountAssociation association)
        {
            List.Add(association);
        }

        public RedemptionVehiclePointBankAccountAssociations GetAssociationsByTypeCode(string typeCode)
        {
            var selected = new RedemptionVehiclePointBankAccountAssociations();
            foreach (RedemptionVehiclePointBankAccountAssociation association in List)
                if (string.Equals(association.RedemptionVehicleTypeCode, typeCode, StringComparison.OrdinalIgnoreCase))
                    selected.Add(association);
            return selected;
        }
    }
}
