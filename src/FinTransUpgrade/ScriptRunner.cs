using System;
using System.Data;
using System.Data.OleDb;
using Oracle.ManagedDataAccess.Client;

namespace FinTransUpgrade
{
    /// <summary>
    /// This Class is used to run SQL statements against libdb,
    /// either through the Oracle managed provider or through OleDb.
    /// </summary>
    public static class ScriptRunner
    {
        /// <summary>
        /// This method will connect to libdb
        /// and run any statement which is passed in.
        /// </summary>
        /// <returns>Returns true once the statement completes; rows holds the number of affected rows</returns>
        public static bool Run(string connectString, string sql, int commandTimeout, out int rows)
        {
            // Never returns false: success gives true, and any failure is rethrown after the
            // connection is closed.
            rows = 0;
            // This is the same CONNECT_DATA= test FinTran uses, so both always pick the same
            // provider for a given connection string.
            if (connectString.Contains("CONNECT_DATA="))
            {
                OracleConnection objConnection = new OracleConnection(connectString);
                OracleCommand objCmd = objConnection.CreateCommand();
                try
                {
                    objConnection.Open();
                    objCmd.CommandText = sql;
                    // The Oracle path ignores commandTimeout and runs with the provider default.
                    rows = objCmd.ExecuteNonQuery();
                    objConnection.Close();
                    return true;
                }
                catch
                {
                    if (objConnection.State == ConnectionState.Open)
                        objConnection.Close();
                    throw;
                }
            }

            OleDbConnection objLibrary = new OleDbConnection(connectString);
            OleDbCommand objCommand = objLibrary.CreateCommand();
            // Only this path applies commandTimeout, which is in seconds.
            objCommand.CommandTimeout = commandTimeout;
            try
            {
                objLibrary.Open();
                objCommand.CommandText = sql;
                rows = objCommand.ExecuteNonQuery();
                objLibrary.Close();
                return true;
            }
            catch
            {
                if (objLibrary.State == ConnectionState.Open)
                    objLibrary.Close();
                throw;
            }
        }
    }
}
