// Stand-in for the Obvifen MLM Vault framework's toolkit: exceptions, program settings, the business object base and filters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Obvifen.MLM.DataAccess;

namespace Obvifen.MLM.Vault.Toolkit
{
    /// <summary>
    /// An exception of the Vault, naming the user and the routine it happened in.
    /// </summary>
    public class VaultException : Exception
    {
        public VaultException(Exception inner, string user, string routine)
            : base(routine + ": " + (inner == null ? string.Empty : inner.Message), inner)
        {
        }

        public VaultException(Exception inner, string user, string routine, bool log, bool display)
            : this(inner, user, routine)
        {
        }

        public void Handle(Exception e, string user)
        {
        }
    }

    /// <summary>
    /// Reads program variables from the program information table.
    /// </summary>
    public class AppConfig
    {
        private static readonly AppConfig instance = new AppConfig();

        public static AppConfig GetInstance()
        {
            return instance;
        }

        public string GetProgramVariable(string name, string programCd)
        {
            var parameters = new ArrayList
            {
                new SqlAccessor.Parameter("@VariableName", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, name, 100),
                new SqlAccessor.Parameter("@ProgramCd", SqlAccessor.DataTypes.String, SqlAccessor.ParamDirections.Input, programCd ?? string.Empty, 24)
            };
            using (SqlDataReader reader = new SqlAccessor().RunSPReturnDataReader("GetProgramVariable", ref parameters))
                return reader.Read() ? SqlAccessor.GetStringValue(reader, "VariableValue") : string.Empty;
        }
    }

    /// <summary>
    /// Base of the Vault's business objects: messages and connection string key.
    /// </summary>
    public class VaultObjectBase
    {
        public class Messages
        {
        }

        protected int messageNumber;
        protected string messageText = string.Empty;
        protected string messageCode = string.Empty;
        protected ArrayList messageParams = new ArrayList();
        protected string logonUser = string.Empty;
        private string connectionStringKey = "VaultConnectionString";

        public int MessageNumber { get { return messageNumber; } }

        public string MessageText { get { return messageText; } }

        public string MessageCode { get { return messageCode; } }

        public ArrayList MessageParams { get { return messageParams; } }

        public string LogonUser
        {
            get { return logonUser; }
            set { logonUser = value; }
        }

        public string ConnectionStringKey
        {
            get { return connectionStringKey; }
            set { connectionStringKey = value; }
        }

        protected void SetMessage(int number, string text, string code)
        {
            messageNumber = number;
            messageText = text;
            messageCode = code;
        }
    }

    /// <summary>
    /// The filter of a collection: each key of its enumeration is a parameter of its procedure, null when not set.
    /// </summary>
    public class Filter
    {
        private readonly string procedure;
        private readonly Type keys;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private int messageNumber;
        private string messageText = string.Empty;
        private string messageCode = string.Empty;
        private ArrayList messageParams = new ArrayList();

        public Filter(string procedure, Type keys)
        {
            this.procedure = procedure;
            this.keys = keys;
        }

        public int MessageNumber { get { return messageNumber; } }

        public string MessageText { get { return messageText; } }

        public string MessageCode { get { return messageCode; } }

        public ArrayList MessageParams { get { return messageParams; } }

        public void Add(object key, object value)
        {
            values[key.ToString()] = value;
        }

        /// <summary>
        /// Adds the filter's parameters and returns the procedure to run; sets a message when no key is set.
        /// </summary>
        public string GetProcedureParameters(ref ArrayList parameters)
        {
            messageNumber = 0;
            messageText = string.Empty;
            messageCode = string.Empty;
            if (values.Count == 0)
            {
                messageNumber = 1000;
                messageText = "No filter was set.";
                messageCode = "Toolkit.Filter.GetProcedureParameters.NoFilter";
                return procedure;
            }
            foreach (string key in Enum.GetNames(keys))
            {
                object value;
                values.TryGetValue(key, out value);
                SqlAccessor.DataTypes type = value is bool ? SqlAccessor.DataTypes.Bit
                    : value is int ? SqlAccessor.DataTypes.Int : SqlAccessor.DataTypes.String;
                parameters.Add(new SqlAccessor.Parameter("@" + key, type, SqlAccessor.ParamDirections.Input, value, 255));
            }
            return procedure;
        }
    }
}
