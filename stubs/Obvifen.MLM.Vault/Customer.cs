// Stand-in for the Obvifen MLM Vault framework: the customer, its login and its credentials.
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Toolkit;

namespace Obvifen.MLM.Vault.Core.Business.Membership
{
    public class Customer : VaultObjectBase
    {
        protected int customerId;
        protected bool suspendedFlag;
        protected bool isLoggedIn;
        protected bool isFirstLogin;
        protected DateTime logonDate;
        protected string userName = string.Empty;
        private readonly Addresses addresses = new Addresses();

        public Customer() { }

        internal Customer(int customerId)
        {
            this.customerId = customerId;
        }

        public int CustomerId { get { return customerId; } }

        public string FirstName { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        public string MI { get; set; } = string.Empty;

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public bool IsLoggedIn { get { return isLoggedIn; } }

        public bool IsFirstLogin { get { return isFirstLogin; } }

        public DateTime LogonDate { get { return logonDate; } }

        public Addresses Addresses { get { return addresses; } }

        /// <summary>
        /// The customer's first address.
        /// </summary>
        public Address Address
        {
            get { return addresses.Count > 0 ? addresses[0] : new Address(); }
        }

        #region Methods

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
            customerId = SqlAccessor.ToInt(field("CustomerID"));
            FirstName = SqlAccessor.ToStr(field("FirstName"));
            LastName = SqlAccessor.ToStr(field("LastName"));
            MI = SqlAccessor.ToStr(field("MI"));
            userName = SqlAccessor.ToStr(field("UserName"));
            suspendedFlag = SqlAccessor.ToBool(field("SuspendedFl"));
            logonDate = SqlAccessor.ToDate(field("LogonDate"));
        }

        /// <summary>
        /// Loads the customer by its id; 1000 when not found.
        /// </summary>
        public void Load()
        {
            var parameters = Parameters();
            using (SqlDataReader reader = new SqlAccessor(ConnectionStringKey).RunSPReturnDataReader("GetCustomer", ref parameters))
            {
                if (reader.Read())
                {
                    SetMessage(0, string.Empty, string.Empty);
                    SetValues(reader);
                }
                else
                    SetMessage(1000, "Customer not found.", "Business.Membership.Customer.Load.CustomerNotFound");
            }
        }

        /// <summary>
        /// Counts a failed login attempt, suspending the customer at the limit, or clears the count on success.
        /// </summary>
        public void ProcessLoginAttempt(bool success, string source, ref SqlConnection conn, ref SqlTransaction trans)
        {
            var parameters = Parameters();
            parameters.Add(new SqlAccessor.Parameter("@SuccessFl", SqlAccessor.DataTypes.Bit, SqlAccessor.ParamDirections.Input, success, 1));
            new SqlAccessor(ConnectionStringKey).RunSP("ProcessLoginAttempt", parameters, ref conn, ref trans);
            SetMessage(0, string.Empty, string.Empty);
        }

        public void SetLogonDate(DateTime date, int customerId, ref SqlConnection conn, ref SqlTransaction trans)
        {
            var parameters = new ArrayList
            {
                new SqlAccessor.Parameter("@CustomerID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, customerId, 4),
                new SqlAccessor.Parameter("@LogonDate", SqlAccessor.DataTypes.DATETIME, SqlAccessor.ParamDirections.Input, date, 8)
            };
            new SqlAccessor(ConnectionStringKey).RunSP("SetLogonDate", parameters, ref conn, ref trans);
        }

        public void RemoveLoginCredentials()
        {
            var parameters = Parameters();
            new SqlAccessor(ConnectionStringKey).RunSP("RemoveLoginCredentials", ref parameters);
            userName = string.Empty;
        }

        public void InactivateAuthorizedUser()
        {
            var parameters = Parameters();
            new SqlAccessor(ConnectionStringKey).RunSP("InactivateAuthorizedUser", ref parameters);
        }

        internal void Save(ref SqlConnection conn, ref SqlTransaction trans)
        {
            var parameters = Parameters();
            parameters.Add(new SqlAccessor.Parameter("@FirstName", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, FirstName, 50));
            parameters.Add(new SqlAccessor.Parameter("@LastName", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, LastName, 50));
            parameters.Add(new SqlAccessor.Parameter("@MI", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, MI, 1));
            new SqlAccessor(ConnectionStringKey).RunSP("SaveCustomer", parameters, ref conn, ref trans);
        }

        private ArrayList Parameters()
        {
            return new ArrayList { new SqlAccessor.Parameter("@CustomerID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, customerId, 4) };
        }

        #endregion
    }
}
