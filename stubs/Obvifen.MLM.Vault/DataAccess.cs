// Stand-in for the Obvifen MLM Vault framework's data access: runs stored procedures through System.Data.SqlClient.
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Obvifen.MLM.DataAccess
{
    /// <summary>
    /// Runs stored procedures against the database named by a connection string key of the host's configuration.
    /// </summary>
    public class SqlAccessor
    {
        #region Nested types

        public enum DataTypes { String, Int, Bit, INT, NVARCHAR, DATETIME }

        public enum ParamDirections { Input, Output }

        /// <summary>
        /// A stored procedure parameter; output values come back in Value.
        /// </summary>
        public class Parameter
        {
            private readonly string name;
            private readonly DataTypes type;
            private readonly ParamDirections direction;
            private readonly int size;
            private object value;

            public Parameter(string name, DataTypes type, ParamDirections direction, object value, int size)
            {
                this.name = name;
                this.type = type;
                this.direction = direction;
                this.value = value;
                this.size = size;
            }

            public object Value
            {
                get { return value; }
            }

            internal SqlParameter ToSqlParameter()
            {
                SqlDbType dbType = type == DataTypes.Bit ? SqlDbType.Bit
                    : type == DataTypes.Int || type == DataTypes.INT ? SqlDbType.Int
                    : type == DataTypes.DATETIME ? SqlDbType.DateTime : SqlDbType.NVarChar;
                object sent = value == null || (value is DateTime && (DateTime)value == DateTime.MinValue) ? DBNull.Value : value;
                var parameter = new SqlParameter(name, dbType) { Value = sent };
                if (dbType == SqlDbType.NVarChar)
                    parameter.Size = Math.Max(size, 4000);
                if (direction == ParamDirections.Output)
                    parameter.Direction = ParameterDirection.InputOutput;
                return parameter;
            }

            internal void Read(SqlParameter parameter)
            {
                if (direction == ParamDirections.Output)
                    value = parameter.Value is DBNull ? null : parameter.Value;
            }
        }

        #endregion

        private readonly string connectionStringKey = "VaultConnectionString";

        public SqlAccessor()
        {
        }

        public SqlAccessor(string connectionStringKey)
        {
            if (!string.IsNullOrEmpty(connectionStringKey))
                this.connectionStringKey = connectionStringKey;
        }

        public string ConnectionStringKey
        {
            get { return connectionStringKey; }
        }

        #region Methods

        /// <summary>
        /// Gets the connection string of the host's connectionStrings entry, or an empty string.
        /// </summary>
        public string GetConnectionString(string key)
        {
            ConnectionStringSettings settings = HostConfiguration.ConnectionStrings.ConnectionStrings[key];
            return settings == null ? string.Empty : settings.ConnectionString;
        }

        /// <summary>
        /// The host's configuration file, read directly: under Mono, System.Web's configuration system cannot read it
        /// while a request is current outside a real ASP.NET host.
        /// </summary>
        private static readonly System.Configuration.Configuration HostConfiguration = ConfigurationManager.OpenMappedExeConfiguration(
            new ExeConfigurationFileMap { ExeConfigFilename = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile }, ConfigurationUserLevel.None);

        /// <summary>
        /// Runs a procedure on a connection of its own, closed with the reader.
        /// </summary>
        public SqlDataReader RunSPReturnDataReader(string sp, ref ArrayList parameters)
        {
            var connection = new SqlConnection(GetConnectionString(connectionStringKey));
            try
            {
                connection.Open();
                return BuildCommand(sp, parameters, connection, null).ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Close();
                throw;
            }
        }

        /// <summary>
        /// Runs a procedure in a transaction; opens the connection and begins the transaction when handed null.
        /// </summary>
        public SqlDataReader RunSPReturnDataReader(string sp, ref ArrayList parameters, ref SqlConnection conn, ref SqlTransaction trans)
        {
            Begin(ref conn, ref trans);
            return BuildCommand(sp, parameters, conn, trans).ExecuteReader();
        }

        public void RunSP(string sp, ref ArrayList parameters)
        {
            using (var connection = new SqlConnection(GetConnectionString(connectionStringKey)))
            {
                connection.Open();
                Execute(BuildCommand(sp, parameters, connection, null), parameters);
            }
        }

        internal void RunSP(string sp, ArrayList parameters, ref SqlConnection conn, ref SqlTransaction trans)
        {
            Begin(ref conn, ref trans);
            Execute(BuildCommand(sp, parameters, conn, trans), parameters);
        }

        public void FinalizeTransaction(ref SqlTransaction trans, bool commit)
        {
            if (commit)
                trans.Commit();
            else
                trans.Rollback();
            trans.Dispose();
            trans = null;
        }

        public void FinalizeConnection(ref SqlConnection conn)
        {
            conn.Close();
            conn = null;
        }

        private void Begin(ref SqlConnection conn, ref SqlTransaction trans)
        {
            if (conn == null)
                conn = new SqlConnection(GetConnectionString(connectionStringKey));
            if (conn.State != ConnectionState.Open)
                conn.Open();
            if (trans == null)
                trans = conn.BeginTransaction();
        }

        private static SqlCommand BuildCommand(string sp, ArrayList parameters, SqlConnection conn, SqlTransaction trans)
        {
            var command = new SqlCommand(sp, conn, trans) { CommandType = CommandType.StoredProcedure };
            foreach (Parameter parameter in parameters)
                command.Parameters.Add(parameter.ToSqlParameter());
            return command;
        }

        private static void Execute(SqlCommand command, ArrayList parameters)
        {
            command.ExecuteNonQuery();
            for (int i = 0; i < parameters.Count; i++)
                ((Parameter)parameters[i]).Read(command.Parameters[i]);
        }

        #endregion

        #region Field readers

        internal static object Field(SqlDataReader reader, string name)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                if (string.Equals(reader.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                    return reader.IsDBNull(i) ? null : reader.GetValue(i);
            return null;
        }

        internal static object Field(DataRowView row, string name)
        {
            return row.Row.Table.Columns.Contains(name) && !(row[name] is DBNull) ? row[name] : null;
        }

        internal static string ToStr(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        internal static int ToInt(object value)
        {
            return value == null ? 0 : Convert.ToInt32(value);
        }

        internal static bool ToBool(object value)
        {
            return value != null && Convert.ToBoolean(value);
        }

        internal static DateTime ToDate(object value)
        {
            return value == null ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        public static string GetStringValue(DataRowView row, string name)
        {
            return ToStr(Field(row, name));
        }

        public static string GetStringValue(SqlDataReader reader, string name)
        {
            return ToStr(Field(reader, name));
        }

        public static int GetIntValue(SqlDataReader reader, string name)
        {
            return ToInt(Field(reader, name));
        }

        public static bool GetBoolValue(SqlDataReader reader, string name)
        {
            return ToBool(Field(reader, name));
        }

        public static decimal GetDecimalValue(SqlDataReader reader, string name)
        {
            object value = Field(reader, name);
            return value == null ? 0 : Convert.ToDecimal(value);
        }

        #endregion
    }
}
