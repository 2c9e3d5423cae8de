/*
 * Shared helpers for the database tests: one connection string, a table reset, raw SQL, bulk
 * inserts and a text dump of every row.
 */
using System;
using System.Data;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace FinTransUpgrade.Tests
{
    // The libdb the database tests run on: LIBDB names it, else the stand-in from stubs/start-libdb.sh
    static class Libdb
    {
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("LIBDB")
            ?? "User Id=libdb;Password=libdb;Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=localhost)(PORT=5432))(CONNECT_DATA=(SERVICE_NAME=libdb)))";

        // An empty FIN_TRANS whose only index is FIN_TRAN_NOX
        public static void Reset()
        {
            // Sent as one batch. Dropping the two indexes the upgrade and its tests create makes
            // each test start from a table not yet upgraded.
            Run("Delete From FIN_TRANS; Drop Index If Exists FIN_TRAN_NO_UX; Drop Index If Exists FIN_PAYMENTS_BORX; " +
                "Create Index If Not Exists FIN_TRAN_NOX On FIN_TRANS (FIN_TRAN_NO)");
        }

        public static void Run(string sql)
        {
            int rows;
            ScriptRunner.Run(ConnectionString, sql, 30, out rows);
        }

        public static void Insert(params int[] finTranNos)
        {
            // Insert(1, 1, 2) sends Values (1), (1), (2): one row per number, with all other
            // columns NULL.
            Run("Insert Into FIN_TRANS (FIN_TRAN_NO) Values (" + string.Join("), (", finTranNos) + ")");
        }

        // Each row of FIN_TRANS as one line, in order
        public static string[] Rows(bool withNumber)
        {
            OracleCommand command = new OracleConnection(ConnectionString).CreateCommand();
            command.CommandText = "Select * From FIN_TRANS";
            DataTable table = new DataTable();
            new OracleDataAdapter(command).Fill(table);
            return table.Rows.Cast<DataRow>()
                .Select(row => string.Join("|", row.ItemArray.Skip(withNumber ? 0 : 1).Select(Convert.ToString)))
                .OrderBy(line => line, StringComparer.Ordinal).ToArray();
        }
    }
}
