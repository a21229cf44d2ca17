using System;
using System.Data.SqlClient;
using Obvifen.Loyalty.Core.Business.Membership;
using Obvifen.MLM.Vault.Toolkit;
using VB = Obvifen.MLM.Vault.Core.Business.Membership;

namespace Obvifen.Loyalty.Core.Business.Membership
{
    /// <summary>
    /// Overrides each creation method so that callers asking the base factory for membership types
    /// receive this namespace's subclasses instead.
    /// </summary>
    public class Factory : VB.Factory
    {
        #region Methods

        #region Customer

        /// <summary>
        /// Creates an instance of the customer class
        /// </summary>
        public override VB.Customer CreateCustomer()
        {
            try
            {
                return new Customer();
            }
            catch (Exception ex)
            {
                // Any constructor failure is rethrown as a VaultException, keeping the original
                // exception as the cause and adding this type's full name to the message.
                throw new VaultException(ex, string.Empty, GetType().FullName + ": " +
                    "Creating Customer instance.");
            }
        }


        /// <summary>
        /// Creates an instance of the customer class, associated with a unique row in the system.
        /// </summary>
        /// <param name="customerId">The id of the customer to retrieve data for based on the unique customerid column</param>
        public override VB.Customer CreateCustomer(int customerId)
        {
            try
            {
                // Passing the id ties the new instance to that customer's unique row, so lookup
                // failures raised during construction surface as the VaultException below.
                return new Customer(customerId);
            }
            catch (Exception ex)
            {
                throw new VaultException(ex, string.Empty, GetType().FullName + ": " +
                    "Creating Customer instance with unique ID.");
            }
        }


        /// <summary>
        /// Creates an instance of the customers class
        /// </summary>
        public override VB.Customers CreateCustomers()
        {
            try
            {
                return new Customers();
            }
            catch (Exception ex)
            {
                throw new VaultException(ex, string.Empty, GetType().FullName + ": " +
                    "Creating Customers instance.");
            }
        }

        #endregion


        #region Account

        /// <summary>
        /// Creates an instance of the account class
        /// </summary>
        public override VB.Account CreateAccount()
        {
            try
            {
                return new Account();
            }
            catch (Exception ex)
            {
                throw new VaultException(ex, string.Empty, GetType().FullName + ": " +
                    "Creating Account instance.");
            }
        }


        /// <summary>
        /// Creates an instance of the account class, associated with a unique row in the system.
        /// </summary>
        /// <param name="accountId">The unique Id of the Account</param>
        public override VB.Account CreateAccount(int accountId)
        {
            try
            {
                // As with customers, the id ties the instance to one account row; construction
                // errors are wrapped the same way.
                return new Account(accountId);
            }
            catch (Exception ex)
            {
                throw new VaultException(ex, string.Empty, GetType().FullName + ": " +
                    "Creating Account instance with Account ID.");
            }
        }


        /// <summary>
        /// Creates an instance of the account histories class
        /// </summary>
        public override VB.AccountHistories CreateAccountHistories()
        {
            try
            {
                return new AccountHistories();
            }
            catch (Exception ex)
            {
                throw new VaultException(ex, string.Empty, GetType().FullName + ": " +
                    "Creating AccountHistories instance.");
            }
        }

        public override VB.SegmentValue CreateSegmentValue()
        {
            try
            {
                return new SegmentValue();
            }
            catch (Exception ex)
            {
                throw new VaultException(ex, string.Empty, GetType().FullName + ": " +
                    "Creating AccountHistories instance.");
            }
        }

        #endregion

        public override VB.GiftCode CreateGiftCode()
        {
            // Unlike the other creation methods, any exception from this constructor propagates
            // without being wrapped in a VaultException.
            return new GiftCode();
        }

        #endregion

    }
}
