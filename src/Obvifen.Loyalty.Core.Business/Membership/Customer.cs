using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Core.Business.Membership;
using Obvifen.MLM.Vault.Core.Business.Security;
using Obvifen.MLM.Vault.Toolkit;

namespace Obvifen.Loyalty.Core.Business.Membership
{
    public class Customer : Obvifen.MLM.Vault.Core.Business.Membership.Customer
    {
        private string externalCustomer;
        public string ExternalCustomer
        {
            get { return externalCustomer; }
            set { externalCustomer = value; }
        }
        private string segmentValueCode;
        /// <summary>
        /// The index assigned by the business manager for this segment value.  
        /// Since this is set differently for every customer, it is only used by the biz manager for reporting purposes.  
        /// The valueCode is the key property used by the apps.
        /// </summary>
        public string SegmentValueCode
        {
            get { return segmentValueCode; }
            set { segmentValueCode = value; }
        }
        private string segmentValueDescription;
        /// <summary>
        /// The index description for this segment value.  
        /// Since this is set differently for every customer, it is only used by the biz manager for reporting purposes.  
        /// The value description is the key property used by the apps.
        /// </summary>
        public string SegmentValueDescription
        {
            get { return segmentValueDescription; }
            set { segmentValueDescription = value; }
        }

        private string last4Identifier;
        /// <summary>
        /// Last 4-digit of the customer's SSN - used for validation purposes.
        /// </summary>
        public string Last4Identifier
        {
            get { return last4Identifier; }
            set { last4Identifier = value; }
        }

        private string last4CreditCard;
        /// <summary>
        /// Last 4-digit of the customer's credit card - used for validation purposes.
        /// </summary>
        public string Last4CreditCard
        {
            get { return last4CreditCard; }
            set { last4CreditCard = value; }
        }

        protected virtual string SP_GETBYEXTERNALCUSTOMER
        {
            get { return "GetCustomerByExternalCustomer"; }
        }

        protected virtual string SP_UPDATEPRIMARYCUSTOMER
        {
            get { return "UpdatePrimaryCustomer"; }
        }

        public Customer(int customerID)
        {
            base.customerId = customerID;
        }

        public Customer() {}
        #region Business logic

        /// <summary>
        /// Loads the customer record by external customer id.
        /// </summary>
        public void LoadCustomerByExternalCustomer()
        {
            SqlDataReader reader = null;
            SqlAccessor sqlClient;
            string routine = "";
            SqlConnection connection = null;
            SqlTransaction transaction = null;
            try
            {
                // An unset key falls back to "VaultConnectionString".
                if (string.IsNullOrEmpty(ConnectionStringKey))
                {
                    ConnectionStringKey = "VaultConnectionString";
                }
                // Open Connection
                sqlClient = new SqlAccessor(ConnectionStringKey);
                string connectionString = string.Empty;
                // If the connection string Key is specifically specified, try to get it from there
                connectionString = sqlClient.GetConnectionString(sqlClient.ConnectionStringKey);
                // If the accessor yields no connection string for the key, the appSettings entry
                // of the same name is used instead.
                if (string.IsNullOrEmpty(connectionString))
                {
                    connectionString = ConfigurationSettings.AppSettings[ConnectionStringKey];
                }
                connection = new SqlConnection(connectionString);
                connection.Open();

                // Message state from an earlier call is cleared first, so a stale result is never
                // reported for this load.
                messageText = "";
                messageCode = "";
                messageParams.Clear();

                messageNumber = 0;
                ArrayList parameters = new ArrayList();

                routine = "Adding parameters";
                parameters.Add(new SqlAccessor.Parameter("@ExternalCustomer", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, ExternalCustomer, 35));

                //  Specify the routine, and query database for results.
                routine = $"Retrieving Customer: {ExternalCustomer}";
                reader = sqlClient.RunSPReturnDataReader(SP_GETBYEXTERNALCUSTOMER, ref parameters, ref connection, ref transaction);

                //  if a "row" was returned...then...
                if (reader.Read())
                {
                    SetValues(reader);
                }
                else
                {
                    //  No Record Returned: Set our flags to indicate the procedure failed.
                    messageNumber = 1000;
                    messageText = "Customer not found.";
                    messageCode = "Business.Membership.Customer.Load.CustomerNotFound";
                }
            }
                //  Catch any exception and throw it back to the caller.
            catch (Exception caught)
            {
                // routine names the step that was running when the exception was raised.
                throw new VaultException(caught, "", routine);
            }
            finally
            {
                // The reader is closed first because it reads through the connection that is
                // closed below.
                if (reader != null) reader.Close();
                if (transaction != null)
                    transaction.Dispose();
                if (connection != null)
                    if (connection.State == ConnectionState.Open) connection.Close();
            }
        }

        public override void SetValues(DataRowView row)
        {
            //  Set the different properties of this object based on the results of the stored procedure.
            //  The property we're setting.
            string routine = "";

            try
            {
                // Base fields are set first. routine stays empty while the base call runs, so an
                // error there carries no step name.
                base.SetValues(row);
                routine = "Set SegmentValueCode";
                SegmentValueCode = SqlAccessor.GetStringValue(row, "SegmentValueCode");
                routine = "Set SegmentValueDescription";
                SegmentValueDescription = SqlAccessor.GetStringValue(row, "SegmentValueDescription");
                routine = "Set Last4Identifier";
                Last4Identifier = SqlAccessor.GetStringValue(row, "Last4Identifier");
                routine = "Set Last4CreditCard";
                Last4CreditCard = SqlAccessor.GetStringValue(row, "Last4CreditCard");
            }
                //  Catch any exception and throw it back to the caller.
            catch (Exception caught)
            {
                throw new VaultException(caught, "", routine);
            }
        }

        public override void SetValues(SqlDataReader reader)
        {
            //  Set the different properties of this object based on the results of the stored procedure.
            //  The property we're setting.
            string routine = "";

            try
            {
                base.SetValues(reader);

                try
                {
                    // GetOrdinal throws IndexOutOfRangeException when a column is absent. The four
                    // columns are read in this order, and the first missing one ends the block, so
                    // any later columns keep their previous values even if the reader has them.
                    reader.GetOrdinal("SegmentValueCode");
                    routine = "Set SegmentValueCode";
                    SegmentValueCode = SqlAccessor.GetStringValue(reader, "SegmentValueCode");
                    reader.GetOrdinal("SegmentValueDescription");
                    routine = "Set SegmentValueDescription";
                    SegmentValueDescription = SqlAccessor.GetStringValue(reader, "SegmentValueDescription");
                    reader.GetOrdinal("Last4Identifier");
                    routine = "Set Last4Identifier";
                    Last4Identifier = SqlAccessor.GetStringValue(reader, "Last4Identifier");
                    reader.GetOrdinal("Last4CreditCard");
                    routine = "Set Last4CreditCard";
                    Last4CreditCard = SqlAccessor.GetStringValue(reader, "Last4CreditCard");
                }
                catch (IndexOutOfRangeException)
                {
                    // The stored procedure doesn't return these columns, so they are skipped.
                }
                // Load Addresses
                Addresses.Filter.Add(Address.FilterKeys.CustomerId, CustomerId);
                Addresses.Load();
            }
                //  Catch any exception and throw it back to the caller.
            catch (Exception caught)
            {
                throw new VaultException(caught, "", routine);
            }
        }

        public virtual void UpdatePrimaryCustomer(int customerID)
        {
            string routine = "";

            try
            {
                routine = "Creating instances of objects";
                var sqlClient = new SqlAccessor(ConnectionStringKey);

                var parameters = new ArrayList();

                routine = "Adding parameters";
                parameters.Add(new SqlAccessor.Parameter("@CustomerID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, customerID, 4));

                routine = "Retrieving data";
                // The procedure receives only the customer id, and nothing is read back from it.
                sqlClient.RunSP(SP_UPDATEPRIMARYCUSTOMER, ref parameters);
            }
                //  Catch any exception and throw it back to the caller.
            catch (Exception caught)
            {
                throw new VaultException(caught, "", routine);
            }
        }

        public int SSOLogin(string CIN, string customerId, string sourceCode)
        {
            string routine = "";
            SqlAccessor sqlClient = null;
            SqlConnection connection = null;
            SqlTransaction transaction = null;
            bool returnStatus = true;

            try
            {
                sqlClient = new SqlAccessor(ConnectionStringKey);

                int accessHistoryID;
                //  Login if the customer ID was found
                if (!customerId.Equals(string.Empty))
                {
                    //  Setup Values
                    LogonUser = CIN.Length > 24 ? CIN.Substring(0, 24) : CIN;

                    routine = "Checking Suspended Flag";
                    if (suspendedFlag)
                    {
                        isLoggedIn = false;

                        routine = "Inserting access history for Suspended Account";
                        accessHistoryID = Audit.InsertAccessHistory(ref connection, ref transaction, "Attempt to login while suspended", false, CIN, customerId, Audit.AccessTypes.Login, this.customerId, sourceCode);
                        ProcessLoginAttempt(false, sourceCode, ref connection, ref transaction);
                        // A nonzero messageNumber from ProcessLoginAttempt sets returnStatus to
                        // false for the finally block. The number is then overwritten with 2001,
                        // so the caller sees the suspension rather than that result.
                        if (messageNumber != 0)
                            returnStatus = false;
                        messageNumber = 2001;
                        messageText = "The User has been suspended";
                        messageCode = "Business.Membership.Customer.Login.UserSuspended";
                    }
                    else
                    {
                        //  No previous logon date means this is the first login.
                        if (logonDate == DateTime.MinValue)
                        {
                            isFirstLogin = true;
                        }

                        routine = "Successful login, updating logs";
                        accessHistoryID = Audit.InsertAccessHistory(ref connection, ref transaction, "Successful Login", true, CIN, customerId, Audit.AccessTypes.Login, this.customerId, sourceCode);
                        ProcessLoginAttempt(true, sourceCode, ref connection, ref transaction);
                        // Each step runs only if the previous one left messageNumber at 0. Any
                        // failure leaves isLoggedIn unset and makes returnStatus false.
                        if (messageNumber == 0)
                        {
                            logonDate = DateTime.Now;
                            SetLogonDate(logonDate, this.customerId, ref connection, ref transaction);
                            if (messageNumber == 0)
                            {
                                messageNumber = 0;
                                isLoggedIn = true;
                                messageText = "";
                                messageCode = "";
                                messageParams.Clear();
                            }
                            else
                                returnStatus = false;
                        }
                        else
                            returnStatus = false;
                    }
                }
                else
                {
                    //  CIN didn't succeed we tried but still we have to store our history of login attempts
                    isLoggedIn = false;

                    routine = "Inserting history for unknown CIN";
                    accessHistoryID = Audit.InsertAccessHistory(ref connection, ref transaction, "Unknown CIN", false, CIN, "", Audit.AccessTypes.Login, 0, sourceCode);

                    ProcessLoginAttempt(false, sourceCode, ref connection, ref transaction);
                    if (messageNumber != 0)
                        returnStatus = false;

                    messageNumber = 1010;
                    messageText = "No record found for Provided CIN";
                    messageCode = "Business.Membership.Customer.SSOLog.UnknownCIN";

                }

                // The suspended and unknown-CIN paths also return an access-history id, so a
                // returned value does not mean the login succeeded. Check isLoggedIn and
                // messageNumber.
                return accessHistoryID;
            }
                // Catch our exception and throw it back to the caller.
            catch (Exception caught)
            {
                // This is set before rethrowing so that the finally block passes false to
                // FinalizeTransaction.
                returnStatus = false;
                throw new VaultException(caught, userName, routine);
            }
            finally
            {
                // The connection and transaction are non-null only if a call above opened them
                // through its ref arguments. The transaction is finalized before its connection.
                if (transaction != null)
                {
                    sqlClient.FinalizeTransaction(ref transaction, returnStatus);
                }

                if (connection != null)
                {
                    sqlClient.FinalizeConnection(ref connection);
                }
            }
        }

        #endregion
    }
}
