// Stand-in for the Obvifen MLM Vault framework's security: the access history.
using System.Collections;
using System.Data.SqlClient;
using Obvifen.MLM.DataAccess;

namespace Obvifen.MLM.Vault.Core.Business.Security
{
    public static class Audit
    {
        public enum AccessTypes { Login }

        /// <summary>
        /// Writes an access history row in the caller's transaction, opened when handed null, and returns its id.
        /// </summary>
        public static int InsertAccessHistory(ref SqlConnection conn, ref SqlTransaction trans, string description, bool success,
            string cin, string customerKey, AccessTypes accessType, int customerId, string sourceCode)
        {
            var parameters = new ArrayList
            {
                new SqlAccessor.Parameter("@Description", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, description, 255),
                new SqlAccessor.Parameter("@SuccessFl", SqlAccessor.DataTypes.Bit, SqlAccessor.ParamDirections.Input, success, 1),
                new SqlAccessor.Parameter("@CIN", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, cin, 50),
                new SqlAccessor.Parameter("@CustomerKey", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, customerKey, 50),
                new SqlAccessor.Parameter("@AccessType", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, accessType.ToString(), 24),
                new SqlAccessor.Parameter("@CustomerID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Input, customerId, 4),
                new SqlAccessor.Parameter("@SourceCode", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, sourceCode, 24),
                new SqlAccessor.Parameter("@AccessHistoryID", SqlAccessor.DataTypes.Int, SqlAccessor.ParamDirections.Output, 0, 4)
            };
            new SqlAccessor().RunSP("InsertAccessHistory", parameters, ref conn, ref trans);
            return SqlAccessor.ToInt(((SqlAccessor.Parameter)parameters[7]).Value);
        }
    }
}
