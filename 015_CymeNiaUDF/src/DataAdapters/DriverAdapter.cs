/*
 * Abstract base for data adapters: it keeps the connection string given to its constructor and
 * requires each subclass to supply the current user name.
 */
using System;

namespace CymeNia.UDF.DataAdapters
{
    public abstract class DriverAdapter
    {
        private static readonly string NameOfByteArrayType = typeof(byte[]).FullName;

        #region Public Methods
        public DriverAdapter(string oleDbConnectionString)
        {
            ConnectionString = oleDbConnectionString;
        }

        public string ConnectionString { get; private set; }

        public abstract string GetUserName();
        #endregion

        #region Private Methods
        /// <summary>
        /// Case-sensitive substring test for the MSDASQL provider token.
        /// </summary>
        private static bool IsOdbcConnection(string connectionString)
        {
            return connectionString.Contains("MSDASQL");
        }
        #endregion
    }
}
