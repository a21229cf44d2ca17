using System;
using System.Collections;
using System.Data.SqlClient;

using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Toolkit;

namespace Obvifen.Loyalty.Core.Business.Membership
{
    public class AccountHistories : Obvifen.MLM.Vault.Core.Business.Membership.AccountHistories
    {
        /// <summary>
        /// Virtual so a derived class can run the same load against a different procedure name.
        /// </summary>
        protected virtual string SP_GETACCOUNTHISTORYLISTBYPROGRAM
        {
            get { return "GetAccountHistoryListByProgram"; }
        }

        /// <summary>
        /// Loads the collection by an program
        /// </summary>
        /// <param name="followUpOnly">Whether to load only the account history records that are items to follow up on.</param>
        /// <param name="programSegmentCd">The segment value code indentifying the promotion</param>
        public virtual void LoadAllByProgram(bool followUpOnly, string programSegmentCd)
        {
            SqlDataReader reader = null;
            var routine = "";

            try
            {
                //  initialize the properties to prepare for the procedure.
                loaded = false;
                messageNumber = 0;
                messageText = "";
                messageCode = "";

                messageParams.Clear();

                Clear();

                routine = "Creating object instance";
                var client = new SqlAccessor(ConnectionStringKey);

                var parameters = new ArrayList();
                routine = "Retrieving data";

                parameters.Add(new SqlAccessor.Parameter("@FollowUpOnly", SqlAccessor.DataTypes.Bit, SqlAccessor.ParamDirections.Input, followUpOnly, 1));
                parameters.Add(new SqlAccessor.Parameter("@ProgramSegmentCd", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, programSegmentCd, 24));

                reader = client.RunSPReturnDataReader(SP_GETACCOUNTHISTORYLISTBYPROGRAM, ref parameters);

                routine = "Fill the collection from the reader.";
                Fill(reader);
                // A nonzero MessageNumber means Fill reported its own problem. Returning here
                // keeps that message and leaves loaded false.
                if (MessageNumber != 0)
                {
                    return;
                }

                routine = "Checking the item count of the collection to determine if the collection is loaded.";
                // 1010 marks an empty result rather than an error. loaded stays false, so callers
                // must check the message number to tell the two apart.
                if (List.Count == 0)
                {
                    //  this message is set and changed to for us to know that there was no error,
                    //  just no results from the filter.
                    messageNumber = 1010;
                    messageText = "No Account Histories match the current selection.";
                    messageCode = "Business.Membership.AccountHistories.Load.AccountHistoriesNotFound";
                }
                else
                {
                    loaded = true;
                }
            }
            catch (Exception e)
            {
                // The routine text records which step was running when the failure happened.
                throw new VaultException(e, "", routine);
            }
            finally
            {
                // Runs on every path, including the early return after Fill, so the reader is
                // always closed once it has been opened.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
    }
}
