/*
 * Logs a caller into the gift portal through stored procedures and loads this gift code from the
 * result. Both Load overloads read the program URN from the web session and send it with the
 * credentials and source code. They take Status and AccessHistoryID from the first result set's
 * row, or from the output parameters when that set has no row. IsValidLoginStatus turns the status
 * into message fields, and only when it passes is the next result set's row copied in through
 * SetValues. Exists is a separate eligibility query for an external account in a program.
 */
using System;
using System.Collections;
using System.Data.SqlClient;

using Obvifen.MLM.DataAccess;
using Obvifen.MLM.Vault.Toolkit;

namespace Obvifen.Loyalty.Core.Business.Membership
{
    public class GiftCode : Obvifen.MLM.Vault.Core.Business.Membership.GiftCode
    {
        #region Messages
        /// <summary>
        /// Gift-code-specific message numbers, set by IsValidLoginStatus for database statuses 1 to
        /// 4.
        /// </summary>
        public class Messages : VaultObjectBase.Messages
        {
            public const int GiftCodeNotFound = 60000;
            public const int UserAlreadySuspended = 60001;
            public const int UserSuspendedThisAttempt = 60002;
            public const int LastNameOrPostalCodeInvalid = 60003;
        }
        #endregion

        /// <summary>
        /// Defaults to true, so the base promo segment check runs unless a caller switches it off.
        /// </summary>
        private bool validatePromoSegment = true;
        public bool ValidatePromoSegment
        {
            get { return validatePromoSegment; }
            set { validatePromoSegment = value; }
        }
        private string token;
        public string Token
        {
            get { return token; }
            set { this.token = value; }
        }
        private bool internalTestingOnly;
        public bool InternalTestingOnly
        {
            get { return internalTestingOnly; }
            set { internalTestingOnly = value; }
        }

        protected string SP_GETGIFTCODEBYGIFTCODETOKEN
        {
            get { return "[LoyaltyHQ].[LoginGiftPortalByGiftCodeToken]"; }
        }

        protected string SP_GETGIFTCODEBYGIFTCODELASTNAMEPOSTALCODE
        {
            get { return "[LoyaltyHQ].[LoginGiftPortalByGiftCodeLastNamePostalCode]"; }
        }

        protected string SP_GETGIFTCODEBYEXTERNALACCOUNTPROGRAM
        {
            get { return "[LoyaltyHQ].[IsAccountEligibleForGiftPortal]"; }
        }

        /// <summary>
        /// Returns the access history id even when login fails; callers must read messageNumber to
        /// learn the outcome, since a failed status throws nothing.
        /// </summary>
        public virtual int Load(string token, string source)
        {
            int status = 0;
            int accessHistoryID = 0;

            // The session must hold "CurrentProgramUrn"; an empty or whitespace value stops the
            // login before any database call.
            string programURN = System.Web.HttpContext.Current.Session.Contents["CurrentProgramUrn"].ToString();
            if (string.IsNullOrWhiteSpace(programURN))
                throw new ApplicationException("Could not get value from 'CurrentProgramUrn' session variable");

            //  Set up our filter parameters and send to the database.
            var sqlClient = new SqlAccessor(ConnectionStringKey);

            ArrayList parameters = new ArrayList();
            parameters.Add(new SqlAccessor.Parameter("@Token", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, token, 36));
            parameters.Add(new SqlAccessor.Parameter("@ProgramUrn", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, programURN, 255));
            parameters.Add(new SqlAccessor.Parameter("@SourceCode", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, source, 255));
            // Parameter order matters: the output @Status and @AccessHistoryID are read back by
            // index 3 and 4 in the fallback branch.
            parameters.Add(new SqlAccessor.Parameter("@Status", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Output, status, 4));
            parameters.Add(new SqlAccessor.Parameter("@AccessHistoryID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Output, accessHistoryID, 4));

            using (SqlDataReader reader = sqlClient.RunSPReturnDataReader(SP_GETGIFTCODEBYGIFTCODETOKEN, ref parameters))
            {
                if (reader.Read())
                {
                    status = SqlAccessor.GetIntValue(reader, "Status");
                    accessHistoryID = SqlAccessor.GetIntValue(reader, "AccessHistoryID");
                    // Moves past the status row to the result set that carries the gift code
                    // record, which is read only if the status validates.
                    reader.NextResult();
                }
                else
                {
                    // Fallback when the first result set is empty: the values come from the output
                    // parameters, and the casts expect both to hold ints.
                    status = (Int32)((SqlAccessor.Parameter)parameters[3]).Value;
                    accessHistoryID = (Int32)((SqlAccessor.Parameter)parameters[4]).Value;
                }

                //  Check for return status.
                if (IsValidLoginStatus(status))
                {
                    // A valid status with no gift code row leaves this object's values unchanged
                    // while messageNumber is still 0.
                    if (reader.Read())
                    {
                        this.SetValues(reader);
                    }
                }
            }

            return accessHistoryID; // Return the new access history id
        }

        /// <summary>
        /// Same login flow as the token overload, but keyed on gift code plus last name and postal
        /// code; status 4 from the database means those two did not match.
        /// </summary>
        public virtual int Load(string giftCode, string lastName, string postalCode, string source)
        {
            int status = 0;
            int accessHistoryID = 0;

            string programURN = System.Web.HttpContext.Current.Session.Contents["CurrentProgramUrn"].ToString();
            if (string.IsNullOrWhiteSpace(programURN))
                throw new ApplicationException("Could not get value from 'CurrentProgramUrn' session variable");

            //  Set up our filter parameters and send to the database.
            var sqlClient = new SqlAccessor(ConnectionStringKey);

            ArrayList parameters = new ArrayList();
            // Five inputs come first, so the output @Status and @AccessHistoryID end up at indexes
            // 5 and 6.
            parameters.Add(new SqlAccessor.Parameter("@GiftCode", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, giftCode, 36));
            parameters.Add(new SqlAccessor.Parameter("@LastName", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, lastName, 50));
            parameters.Add(new SqlAccessor.Parameter("@PostalCode", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, postalCode, 10));
            parameters.Add(new SqlAccessor.Parameter("@ProgramUrn", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, programURN, 255));
            parameters.Add(new SqlAccessor.Parameter("@SourceCode", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, source, 255));
            parameters.Add(new SqlAccessor.Parameter("@Status", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Output, status, 4));
            parameters.Add(new SqlAccessor.Parameter("@AccessHistoryID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Output, accessHistoryID, 4));

            using (SqlDataReader reader = sqlClient.RunSPReturnDataReader(SP_GETGIFTCODEBYGIFTCODELASTNAMEPOSTALCODE, ref parameters))
            {
                if (reader.Read())
                {
                    status = SqlAccessor.GetIntValue(reader, "Status");
                    accessHistoryID = SqlAccessor.GetIntValue(reader, "AccessHistoryID");
                    reader.NextResult();
                }
                else
                {
                    // Reads the output parameters by index 5 and 6; adding or reordering a
                    // parameter above would shift these.
                    status = (Int32)((SqlAccessor.Parameter)parameters[5]).Value;
                    accessHistoryID = (Int32)((SqlAccessor.Parameter)parameters[6]).Value;
                }

                //  Check for return status.
                if (IsValidLoginStatus(status))
                {
                    if (reader.Read())
                    {
                        this.SetValues(reader);
                    }
                }
            }

            return accessHistoryID; // Return the new access history id
        }

        /// <summary>
        /// Returns false when the procedure yields no row; only a returned IsEligible column can
        /// make it true.
        /// </summary>
        public bool Exists(string externalAccount, string programUrn)
        {
            bool isEligible = false;
            //  Set up our filter parameters and send to the database.
            var sqlClient = new SqlAccessor(ConnectionStringKey);

            ArrayList parameters = new ArrayList();
            parameters.Add(new SqlAccessor.Parameter("@ExternalAccount", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, externalAccount, 24));
            parameters.Add(new SqlAccessor.Parameter("@ProgramUrn", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, programUrn, 50));
            // The output @IsEligible is declared but the result comes from the reader column, not
            // from this parameter.
            parameters.Add(new SqlAccessor.Parameter("@IsEligible", SqlAccessor.DataTypes.Bit, SqlAccessor.ParamDirections.Output, isEligible, 1));

            using (SqlDataReader reader = sqlClient.RunSPReturnDataReader(SP_GETGIFTCODEBYEXTERNALACCOUNTPROGRAM, ref parameters))
            {
                if (reader.Read())
                {
                    // Direct cast of the column to bool, so the column must be a non-null bit.
                    isEligible = (bool)reader["IsEligible"];
                }
            }
            return isEligible;
        }

        /// <summary>
        /// When validation is disabled the segment is accepted without consulting the base rule.
        /// </summary>
        public override bool IsValidPromoSegmentValueID()
        {
            if (ValidatePromoSegment)
            {
                return base.IsValidPromoSegmentValueID();
            }
            else
                return true;

        }

        /// <summary>
        /// Runs the base mapping first, then adds the portal columns Token and
        /// InternalTestingOnlyFl, which the reader's row must contain.
        /// </summary>
        public override void SetValues(SqlDataReader reader)
        {
            base.SetValues(reader);
            Token = SqlAccessor.GetStringValue(reader, "Token");
            InternalTestingOnly = SqlAccessor.GetBoolValue(reader, "InternalTestingOnlyFl");
        }

        /// <summary>
        /// Maps the procedure status to message fields. Any value other than 1 to 4, including 0,
        /// counts as success. For example, status 3 sets messageNumber to 60002 and returns false,
        /// so Load skips reading the gift code row.
        /// </summary>
        protected virtual bool IsValidLoginStatus(int status)
        {
            switch (status)
            {
                case 1: //  No record was found
                    messageNumber = Messages.GiftCodeNotFound;
                    messageText = "No GiftCode record was found";
                    messageCode = "Loyalty.Core.Business.Membership.GiftCode.Load.GiftCodeNotFound";
                    return false;
                case 2: //  Suspended Customer
                    messageNumber = Messages.UserAlreadySuspended;
                    messageText = "The Customer is already suspended";
                    messageCode = "Loyalty.Core.Business.Membership.GiftCode.Load.UserAlreadySuspended";
                    return false;
                case 3: //  User Suspended
                    messageNumber = Messages.UserSuspendedThisAttempt;
                    messageText = "Invalid attempt, suspended the Customer";
                    messageCode = "Loyalty.Core.Business.Membership.GiftCode.Load.UserSuspendedThisAttempt";
                    return false;
                case 4: //  Bad last name/postal code
                    messageNumber = Messages.LastNameOrPostalCodeInvalid;
                    messageText = "Invalid attempt, bad last name / postal code";
                    messageCode = "Loyalty.Core.Business.Membership.GiftCode.Load.LastNameOrPostalCodeInvalid";
                    return false;
                default: //  Login Successful
                    // Success resets messageNumber to 0, but messageCode is not touched here and
                    // keeps whatever it held before.
                    messageNumber = 0;
                    messageText = "Gift Code login was successful";
                    return true;
            }
        }
    }
}
