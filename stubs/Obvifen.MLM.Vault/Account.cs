// Stand-in for the Obvifen MLM Vault framework: the account, loaded and saved through stored procedures.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Toolkit;

namespace Obvifen.MLM.Vault.Core.Business.Membership
{
    public class Account : VaultObjectBase
    {
        public static string SP_GETACCOUNTPOINTSNAME = "GetAccountPoints";

        #region Fields

        protected int accountId;
        protected bool pointsLoaded;
        protected decimal earnedPoints;
        protected decimal expiredPoints;
        protected decimal redeemedPoints;
        protected decimal adjustedPoints;
        protected decimal committedPoints;
        protected decimal bonusPoints;
        protected decimal returnedPoints;
        protected decimal escrowedPoints;
        protected decimal transferedPoints;
        protected List<ExpiredPoints> expiredPointsDetail = new List<ExpiredPoints>();
        protected PointBankAccounts pointBankAccounts = new PointBankAccounts();
        protected RedemptionVehicles redemptionVehicles = new RedemptionVehicles();
        protected SegmentValues segmentValues = Factory.CurrentFactory.CreateSegmentValues();
        protected Customer currentCustomer;
        protected Customer primaryCustomer;
        protected int primaryCustomerId;
        protected bool acceptTermsConditionsFl;
        protected DateTime activeDate;
        protected string enrollmentChannelCD = string.Empty;
        protected string sourceCode = string.Empty;
        private DateTime hireDate;
        private string securityCode = string.Empty;
        private string last4Identifier = string.Empty;
        private readonly Enrollment enrollment = new Enrollment();
        private readonly XmlDocument customAttributes = new XmlDocument();

        #endregion

        public Account() { }

        internal Account(int accountId)
        {
            this.accountId = accountId;
        }

        #region Properties

        public int AccountId { get { return accountId; } }

        public Customer CurrentCustomer
        {
            get { return currentCustomer; }
            set { currentCustomer = value; }
        }

        public PointBankAccounts PointBankAccounts { get { return pointBankAccounts; } }

        public RedemptionVehicles RedemptionVehicles { get { return redemptionVehicles; } }

        public virtual SegmentValues SegmentValues
        {
            get { return segmentValues; }
            set { segmentValues = value; }
        }

        public virtual decimal AvailablePoints
        {
            get { return earnedPoints + adjustedPoints + bonusPoints + returnedPoints - redeemedPoints - expiredPoints; }
        }

        public decimal EarnedPoints { get { return earnedPoints; } }

        public decimal ExpiredPoints { get { return expiredPoints; } }

        public decimal RedeemedPoints { get { return redeemedPoints; } }

        public decimal AdjustedPoints { get { return adjustedPoints; } }

        public decimal TransferedPoints { get { return transferedPoints; } }

        public decimal BonusPoints { get { return bonusPoints; } }

        public List<ExpiredPoints> ExpiredPointsDetail { get { return expiredPointsDetail; } }

        public bool AcceptTermsConditionsFl { get { return acceptTermsConditionsFl; } }

        public DateTime ActiveDate { get { return activeDate; } }

        public DateTime HireDate
        {
            get { return hireDate; }
            set { hireDate = value; }
        }

        public string SecurityCode
        {
            get { return securityCode; }
            set { securityCode = value; }
        }

        public string Last4Identifier
        {
            get { return last4Identifier; }
            set { last4Identifier = value; }
        }

        public Enrollment Enrollment { get { return enrollment; } }

        public XmlDocument CustomAttributes { get { return customAttributes; } }

        #endregion

        #region Load

        public virtual void Load()
        {
            LoadAccount(accountId, null);
        }

        public virtual void Load(int accountId)
        {
            LoadAccount(accountId, null);
        }

        public virtual void Load(string accountNumber)
        {
            LoadAccount(0, accountNumber);
        }

        /// <summary>
        /// Loads the account row, then its segment values, point bank accounts, redemption vehicles and primary customer.
        /// </summary>
        private void LoadAccount(int id, string accountNumber)
        {
            SetMessage(0, string.Empty, string.Empty);
            var parameters = new ArrayList
            {
                new SqlAccessor.Parameter("@AccountID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, id, 4),
                new SqlAccessor.Parameter("@AccountNumber", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, accountNumber, 24)
            };
            using (SqlDataReader reader = new SqlAccessor(ConnectionStringKey).RunSPReturnDataReader("GetAccount", ref parameters))
            {
                if (!reader.Read())
                {
                    SetMessage(1000, "Account not found.", "Business.Membership.Account.Load.AccountNotFoundForAccountId");
                    return;
                }
                SetValues(reader);
            }
            segmentValues.Filter.Add(SegmentValues.Filters.AccountID, accountId);
            segmentValues.Load();
            pointBankAccounts.Filter.Add(PointBankAccounts.Filters.AccountID, accountId);
            pointBankAccounts.Load();
            redemptionVehicles.Filter.Add(RedemptionVehicles.Filters.AccountId, accountId);
            redemptionVehicles.Load();
            primaryCustomer = Factory.CurrentFactory.CreateCustomer(primaryCustomerId);
            primaryCustomer.Load();
            currentCustomer = primaryCustomer;
        }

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
            accountId = SqlAccessor.ToInt(field("AccountID"));
            primaryCustomerId = SqlAccessor.ToInt(field("PrimaryCustomerID"));
            acceptTermsConditionsFl = SqlAccessor.ToBool(field("AcceptTermsConditionsFl"));
            activeDate = SqlAccessor.ToDate(field("ActiveDate"));
            enrollmentChannelCD = SqlAccessor.ToStr(field("EnrollmentChannelCD"));
            enrollment.EnrollmentStatusCode = SqlAccessor.ToStr(field("EnrollmentStatusCode"));
            hireDate = SqlAccessor.ToDate(field("HireDate"));
            securityCode = SqlAccessor.ToStr(field("SecurityCode"));
            last4Identifier = SqlAccessor.ToStr(field("Last4Identifier"));
            sourceCode = SqlAccessor.ToStr(field("SourceCode"));
            string xml = SqlAccessor.ToStr(field("CustomAttributes"));
            customAttributes.LoadXml(xml.Length == 0 ? "<customattributes/>" : xml);
        }

        public virtual void LoadPoints() { }

        public virtual void LoadPoints(ref SqlConnection conn, ref SqlTransaction trans) { }

        public bool IsValidAccountId()
        {
            return accountId > 0;
        }

        #endregion

        #region Save

        protected virtual void BuildSaveExistingParameters(ref ArrayList parameters)
        {
            parameters.Add(new SqlAccessor.Parameter("@AccountID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, accountId, 4));
            parameters.Add(new SqlAccessor.Parameter("@AcceptTermsConditionsFl", SqlAccessor.DataTypes.Bit, SqlAccessor.ParamDirections.Input, acceptTermsConditionsFl, 1));
            parameters.Add(new SqlAccessor.Parameter("@ActiveDate", SqlAccessor.DataTypes.DATETIME, SqlAccessor.ParamDirections.Input, activeDate, 8));
            parameters.Add(new SqlAccessor.Parameter("@EnrollmentChannelCD", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, enrollmentChannelCD, 24));
            parameters.Add(new SqlAccessor.Parameter("@HireDate", SqlAccessor.DataTypes.DATETIME, SqlAccessor.ParamDirections.Input, hireDate, 8));
            parameters.Add(new SqlAccessor.Parameter("@SecurityCode", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, securityCode, 24));
            parameters.Add(new SqlAccessor.Parameter("@Last4Identifier", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, last4Identifier, 4));
            parameters.Add(new SqlAccessor.Parameter("@CustomAttributes", SqlAccessor.DataTypes.NVARCHAR, SqlAccessor.ParamDirections.Input, customAttributes.OuterXml, 4000));
        }

        /// <summary>
        /// Saves the account and its current customer in one transaction.
        /// </summary>
        public void Save()
        {
            SqlConnection conn = null;
            SqlTransaction trans = null;
            var accessor = new SqlAccessor(ConnectionStringKey);
            bool saved = false;
            try
            {
                Save(ref conn, ref trans);
                saved = true;
            }
            finally
            {
                if (trans != null)
                    accessor.FinalizeTransaction(ref trans, saved);
                if (conn != null)
                    accessor.FinalizeConnection(ref conn);
            }
        }

        public void Save(ref SqlConnection conn, ref SqlTransaction trans)
        {
            var parameters = new ArrayList();
            BuildSaveExistingParameters(ref parameters);
            new SqlAccessor(ConnectionStringKey).RunSP("SaveAccount", parameters, ref conn, ref trans);
            if (currentCustomer != null)
                currentCustomer.Save(ref conn, ref trans);
            SetMessage(0, string.Empty, string.Empty);
        }

        #endregion
    }
}
