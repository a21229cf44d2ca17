/*
 * Extends the base segment value with an account number taken from the same data row or reader
 * that fills the inherited fields. Both SetValues overloads let the base class read its columns
 * first, then read the AccountNumber column, and rethrow any failure wrapped in a VaultException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using Obvifen.MLM.DataAccess;

using Obvifen.MLM.Vault.Toolkit;
using VB = Obvifen.MLM.Vault.Core.Business.Membership;

namespace Obvifen.Loyalty.Core.Business.Membership
{
    public class SegmentValue : VB.SegmentValue
    {
        #region Constants

        // Field Names
        [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Reviewed. Suppression is OK here."), SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here."), SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1311:StaticReadonlyFieldsMustBeginWithUpperCaseLetter", Justification = "Reviewed. Suppression is OK here.")]
        const string ACCOUNTNUMBERFIELD = "AccountNumber";

        #endregion

        #region Properies

        /// <summary>
        /// Stays empty until a SetValues call succeeds, so AccountNumber returns an empty string on
        /// a fresh instance.
        /// </summary>
        private string accountNumber = string.Empty;

        public string AccountNumber
        {
            get
            {
                return accountNumber;
            }
        }

        #endregion

        #region Methods


        public override void SetValues(DataRowView row)
        {
            String methodName = "";

            try
            {
                // If the base read throws, the account number is not read and keeps its earlier
                // value.
                base.SetValues(row);
                accountNumber = SqlAccessor.GetStringValue(row, ACCOUNTNUMBERFIELD);
            }
            catch (Exception e)
            {
                throw new VaultException(e, "", methodName);
            }
        }

        /// <summary>
        /// Same steps as the DataRowView overload, applied to a SqlDataReader instead.
        /// </summary>
        public override void SetValues(SqlDataReader reader)
        {
            String methodName = "";

            try
            {
                base.SetValues(reader);
                accountNumber = SqlAccessor.GetStringValue(reader, ACCOUNTNUMBERFIELD);
            }
            catch (Exception e)
            {
                throw new VaultException(e, "", methodName);
            }
        }

        #endregion

    }
}
