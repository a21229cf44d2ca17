using System;
using System.Collections.Generic;
using System.Linq;
using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Toolkit;

namespace Obvifen.Loyalty.Core.Business.Membership
{
    /// <summary>
    /// Customers Collection Object for Loyalty.
    /// Contains additional Loyalty-specific sorting options.
    /// </summary>
    public class Customers : Obvifen.MLM.Vault.Core.Business.Membership.Customers
    {
        #region Methods

        //------------------------------------------------------------------
        /// <summary>
        /// Method to load the collection
        /// </summary>
        public override void Load()
        {
            //  declare our variables for use.
            SqlAccessor sqlClient;
            //  our routine declaration
            string routine = "";

            try
            {
                //  initialize the properties to prepare for the procedure.
                loaded = false;
                messageNumber = 0;
                messageText = "";
                messageCode = "";

                messageParams.Clear();

                // The collection is emptied first so repeated loads don't accumulate items.
                Clear();

                routine = "Creating object instance";
                var parameters = new System.Collections.ArrayList();
                var procedure = filter.GetProcedureParameters(ref parameters);
                // A filter error is copied to this collection with messageNumber 1000, and no
                // query runs. loaded stays false.
                if (filter.MessageNumber != 0)
                {
                    // something went wrong in building the filters
                    messageNumber = 1000;
                    messageText = filter.MessageText;
                    messageCode = filter.MessageCode;
                    messageParams = filter.MessageParams;
                    return;
                }

                sqlClient = new SqlAccessor();

                //  Get our readers
                routine = "Getting the data reader for the current filter.";
                // The using block disposes the reader even if Fill throws.
                using (var reader = sqlClient.RunSPReturnDataReader(procedure, ref parameters))
                {
                    routine = "Looping thru the DataReader object.";
                    Fill(reader);
                }
                // Fill may set MessageNumber. In that case, loaded stays false and no not-found
                // message is set.
                if (MessageNumber != 0)
                {
                    //  Something didn't work.
                    return;
                }

                routine = "Checking the item count of the collection to determine if the collection is loaded.";
                // An empty result is not an error. It is reported as 1010 with loaded left false.
                if (List.Count == 0)
                {
                    //  this message is set and changed to for us to know that there was no error,
                    //  just no results from the filter.
                    messageNumber = 1010;
                    messageText = "No customer matches the current selection.";
                    messageCode = "Business.Membership.Customers.Load.CustomerNotFound";
                }
                else
                {
                    //  if we made it out of that procedure, then set that we loaded successfully
                    loaded = true;
                }
            }
                //    CATCH any exceptions so we can throw to the caller.
            catch (Exception caught)
            {
                throw new VaultException(caught, "", routine);
            }
        }


        public IList<Obvifen.Loyalty.Core.Business.Membership.Customer> ToList()
        {
            // Customer here resolves to the Loyalty type. ToArray throws InvalidCastException if
            // any item is another type, and an empty collection gives an empty list.
            var array = InnerList.ToArray(typeof(Customer)) as Customer[];
            return array.ToList();
        }

        #endregion

        #region Inner Classes
        public enum SortOptions
        {
            LastNameAsc = 1,
            LastNameDesc = 2,
            FirstNameAsc = 3,
            FirstNameDesc = 4,
            PostalCodeAsc = 5,
            PostalCodeDesc = 6,
            CardTypeAsc = 7,
            CardTypeDesc = 8,
            OpenDateAsc = 9,
            OpenDateDesc = 10
        }

        /// <summary>
        /// Comparer function for sorting an Customers collection by the current sort options. 
        /// </summary>
        /// <param name="x">First object to compare.</param>
        /// <param name="y">Second object to compare.</param>
        /// <returns>An integer that indicates the relative order of the comparands. The return value is negative if x is less than y, zero if x equals y, and positive if x is greater than y.</returns>
        public override int Compare(object x, object y)
        {
            //  our placeholder for the routine we are in.
            string routine = "";
            //  Our return value, default to 0.
            int returnValue = 0;

            try
            {
                routine = "Looping through sort options";
                // Options apply in list order, and the first one that tells the items apart
                // decides. For example, with LastNameAsc then FirstNameAsc, two customers named
                // Smith are ordered by first name.
                foreach (Customers.SortOptions opt in sortOptions)
                {
                    switch (opt)
                    {
                        case Customers.SortOptions.LastNameAsc:
                            // A null LastName, FirstName or Address throws here, and the error
                            // surfaces as a VaultException.
                            returnValue = ((Customer)x).LastName.CompareTo(((Customer)y).LastName);
                            break;
                        case Customers.SortOptions.LastNameDesc:
                            // The Desc cases swap the operands instead of negating the result.
                            returnValue = ((Customer)y).LastName.CompareTo(((Customer)x).LastName);
                            break;
                        case Customers.SortOptions.FirstNameAsc:
                            returnValue = ((Customer)x).FirstName.CompareTo(((Customer)y).FirstName);
                            break;
                        case Customers.SortOptions.FirstNameDesc:
                            returnValue = ((Customer)y).FirstName.CompareTo(((Customer)x).FirstName);
                            break;
                        case Customers.SortOptions.PostalCodeAsc:
                            returnValue = ((Customer)x).Address.PostalCode.CompareTo(((Customer)y).Address.PostalCode);
                            break;
                        case Customers.SortOptions.PostalCodeDesc:
                            returnValue = ((Customer)y).Address.PostalCode.CompareTo(((Customer)x).Address.PostalCode);
                            break;
                    }
                    if (returnValue != 0)
                    {
                        break;
                    }
                }
                return returnValue;
            }
                //  Catch any exception so we can throw to the caller.
            catch (Exception caught)
            {
                throw new VaultException(caught, "", routine);
            }
        }

        #endregion
    }
}
