// Stand-in for the Obvifen MLM Vault framework: the small business objects of an account.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Toolkit;

namespace Obvifen.MLM.Vault.Core.Business.Membership
{
    public class Address
    {
        public enum FilterKeys { CustomerId }

        public Address() { }

        internal Address(SqlDataReader reader)
        {
            Address1 = SqlAccessor.GetStringValue(reader, "Address1");
            Address2 = SqlAccessor.GetStringValue(reader, "Address2");
            City = SqlAccessor.GetStringValue(reader, "City");
            StateProv = SqlAccessor.GetStringValue(reader, "StateProv");
            PostalCode = SqlAccessor.GetStringValue(reader, "PostalCode");
            CountryCode = SqlAccessor.GetStringValue(reader, "CountryCode");
            EmailAddress = SqlAccessor.GetStringValue(reader, "EmailAddress");
            PrimaryPhone = SqlAccessor.GetStringValue(reader, "PrimaryPhone");
        }

        public string Address1 { get; set; } = string.Empty;
        public string Address2 { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string StateProv { get; set; } = string.Empty;
        public string PostalCode { get; set; } = string.Empty;
        public string CountryCode { get; set; } = string.Empty;
        public string EmailAddress { get; set; } = string.Empty;
        public string PrimaryPhone { get; set; } = string.Empty;
    }

    public class SegmentValue : VaultObjectBase
    {
        private int segmentValueId;
        private string segmentCode = string.Empty;
        private string code = string.Empty;

        public int SegmentValueId { get { return segmentValueId; } }

        public string SegmentCode { get { return segmentCode; } }

        public string Code { get { return code; } }

        public virtual void SetValues(DataRowView row)
        {
            Read(name => SqlAccessor.Field(row, name));
        }

        public virtual void SetValues(SqlDataReader reader)
        {
            Read(name => SqlAccessor.Field(reader, name));
        }

        private void Read(Func<string, object> field)
        {
            segmentValueId = SqlAccessor.ToInt(field("SegmentValueID"));
            segmentCode = SqlAccessor.ToStr(field("SegmentCode"));
            code = SqlAccessor.ToStr(field("Code"));
        }
    }

    public class AccountHistory : VaultObjectBase
    {
        private int accountHistoryId;
        private readonly int accountId;
        private readonly int customerId;
        private readonly bool verificationFl;
        private readonly string historyText;
        private string sourceCode = string.Empty;

        internal AccountHistory(string user, bool verificationFl, string historyText, int customerId, int accountId, string source)
        {
            logonUser = user;
            this.verificationFl = verificationFl;
            this.historyText = historyText;
            this.customerId = customerId;
            this.accountId = accountId;
            sourceCode = source;
        }

        internal AccountHistory(SqlDataReader reader)
        {
            accountHistoryId = SqlAccessor.GetIntValue(reader, "AccountHistoryID");
            customerId = SqlAccessor.GetIntValue(reader, "CustomerID");
            verificationFl = SqlAccessor.GetBoolValue(reader, "VerificationFl");
            historyText = SqlAccessor.GetStringValue(reader, "HistoryText");
            sourceCode = SqlAccessor.GetStringValue(reader, "SourceCode");
        }

        public int AccountHistoryId { get { return accountHistoryId; } }

        public string HistoryText { get { return historyText; } }

        public string SourceCode
        {
            get { return sourceCode; }
            set { sourceCode = value; }
        }

        /// <summary>
        /// Inserts the history row in the caller's transaction; a database error is left in the messages.
        /// </summary>
        public void Save(ref SqlConnection conn, ref SqlTransaction trans)
        {
            var parameters = new ArrayList
            {
                new SqlAccessor.Parameter("@AccountID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, accountId, 4),
                new SqlAccessor.Parameter("@CustomerID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, customerId, 4),
                new SqlAccessor.Parameter("@LogonUser", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, logonUser, 24),
                new SqlAccessor.Parameter("@VerificationFl", SqlAccessor.DataTypes.Bit, SqlAccessor.ParamDirections.Input, verificationFl, 1),
                new SqlAccessor.Parameter("@HistoryText", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, historyText, 255),
                new SqlAccessor.Parameter("@SourceCode", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, sourceCode, 24),
                new SqlAccessor.Parameter("@AccountHistoryID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Output, 0, 4)
            };
            try
            {
                new SqlAccessor(ConnectionStringKey).RunSP("InsertAccountHistory", parameters, ref conn, ref trans);
                accountHistoryId = SqlAccessor.ToInt(((SqlAccessor.Parameter)parameters[6]).Value);
                SetMessage(0, string.Empty, string.Empty);
            }
            catch (SqlException e)
            {
                SetMessage(1000, e.Message, "Business.Membership.AccountHistory.Save.Failed");
            }
        }
    }

    public class GiftCode : VaultObjectBase
    {
        private string code = string.Empty;
        private int customerId;
        private int promoSegmentValueId;

        public string Code { get { return code; } }

        public int CustomerId { get { return customerId; } }

        public virtual void SetValues(SqlDataReader reader)
        {
            code = SqlAccessor.GetStringValue(reader, "GiftCode");
            customerId = SqlAccessor.GetIntValue(reader, "CustomerID");
            promoSegmentValueId = SqlAccessor.GetIntValue(reader, "PromoSegmentValueID");
        }

        /// <summary>
        /// Whether the gift code carries a promotion segment value.
        /// </summary>
        public virtual bool IsValidPromoSegmentValueID()
        {
            return promoSegmentValueId > 0;
        }
    }

    public class RedemptionVehicle
    {
        public enum RedemptionVehicleTypes { Account }

        internal RedemptionVehicle(SqlDataReader reader)
        {
            RedemptionVehicleID = SqlAccessor.GetIntValue(reader, "RedemptionVehicleID");
            TypeCode = SqlAccessor.GetStringValue(reader, "TypeCode");
            ProductSegmentValueID = SqlAccessor.GetIntValue(reader, "ProductSegmentValueID");
            ClientProductID = SqlAccessor.GetIntValue(reader, "ClientProductID");
            DisplayName = SqlAccessor.GetStringValue(reader, "DisplayName");
        }

        public int RedemptionVehicleID { get; private set; }
        public string TypeCode { get; private set; }
        public int ProductSegmentValueID { get; private set; }
        public int ClientProductID { get; private set; }
        public string DisplayName { get; private set; }
    }

    public class RedemptionVehiclePointBankAccountAssociation
    {
        public int PointBankAccountID { get; set; }
        public string ABSAccountNumber { get; set; }
        public string RedemptionVehicleTypeCode { get; set; }
        public int RedemptionVehicleID { get; set; }
        public string RedemptionVehicleDisplayName { get; set; }
        public bool PrimaryFl { get; set; }
    }

    public class PointBankAccount
    {
        private string createdBy = string.Empty;
        private int customerId;

        public PointBankAccount() { }

        internal PointBankAccount(SqlDataReader reader)
        {
            PointBankAccountID = SqlAccessor.GetIntValue(reader, "PointBankAccountID");
            AccountNumber = SqlAccessor.GetStringValue(reader, "AccountNumber");
            ClientProductID = SqlAccessor.GetIntValue(reader, "ClientProductID");
            ProductName = SqlAccessor.GetStringValue(reader, "ProductName");
            PrimaryFl = SqlAccessor.GetBoolValue(reader, "PrimaryFl");
        }

        public int PointBankAccountID { get; private set; }
        public string AccountNumber { get; set; }
        public int ClientProductID { get; set; }
        public string ProductName { get; private set; }
        public bool PrimaryFl { get; private set; }
        public int CustomerID { set { customerId = value; } }
        public string CreatedBy { set { createdBy = value; } }

        /// <summary>
        /// Saves the point bank account of the customer's account for its client product.
        /// </summary>
        public void Save()
        {
            var parameters = new ArrayList
            {
                new SqlAccessor.Parameter("@AccountNumber", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, AccountNumber, 24),
                new SqlAccessor.Parameter("@ClientProductID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, ClientProductID, 4),
                new SqlAccessor.Parameter("@CustomerID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, customerId, 4),
                new SqlAccessor.Parameter("@CreatedBy", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, createdBy, 24)
            };
            new SqlAccessor().RunSP("SavePointBankAccount", ref parameters);
        }
    }

    public class ExpiredPoints
    {
        public DateTime ExpirationDate { get; set; }
        public decimal PointBalance { get; set; }
    }

    public class Enrollment
    {
        public string EnrollmentStatusCode { get; set; } = string.Empty;
    }
}
