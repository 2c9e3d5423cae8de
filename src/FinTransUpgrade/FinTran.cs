/*
 * Finds FIN_TRAN_NO values that occur more than once in FIN_TRANS, re-inserts the rows that share
 * each one, deletes the rows still holding the old number, and lets a unique index be put on that
 * column. Every database call picks its provider from the connection string. A string containing
 * "CONNECT_DATA=" goes through the Oracle managed provider. Anything else goes through OleDb,
 * where a "Sqloledb" provider gets SQL Server syntax and sysindexes, and other providers get
 * Oracle's USER_ views. HasDuplicateFinTranNo fills the shared duplicateNumbers list and
 * FixDuplicates works through it, so the query has to run first. The index methods inspect, drop
 * and create indexes on FIN_TRAN_NO, and a unique index can only be created once no number
 * repeats.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Text;
using Amlib.Business;
using Amlib.Data;
using Oracle.ManagedDataAccess.Client;

namespace FinTransUpgrade
{
    /// <summary>
    /// This class will fix duplicate transaction numbers in the libdb
    /// FIN_TRANS table and maintain its FIN_TRAN_NO indexes
    /// </summary>
    public class FinTran
    {
        /// <summary>
        /// Connection string for libdb. Its content, checked again on every call, decides which
        /// provider and SQL dialect each method uses.
        /// </summary>
        string connectionStringLIB;
        /// <summary>
        /// FIN_TRAN_NO values found more than once. HasDuplicateFinTranNo fills it, and
        /// FixDuplicates and DuplicateCount read it. Nothing in this class clears it, so each run
        /// of the query appends to what is already there.
        /// </summary>
        List<int> duplicateNumbers;

        public FinTran(string connectionStringLIB)
        {
            this.connectionStringLIB = connectionStringLIB;
            duplicateNumbers = new List<int>();
        }

        // Fields and Properties //
        public int DuplicateCount
        {
            // Zero until HasDuplicateFinTranNo has added at least one number.
            get { return duplicateNumbers.Count; }
        }

        /// <summary>
        /// ScriptRunner calls read the connection string through this property. A new value takes
        /// effect on the next call of any method, because each one re-checks the string.
        /// </summary>
        public string ConnectionStringLIB
        {
            get { return connectionStringLIB; }
            set { connectionStringLIB = value; }
        }

        // Public Methods //

        /// <summary>
        /// This method will fix any duplicate FIN_TRAN nos
        /// </summary>
        /// <param name="log">The LogFile object, for writing all transaction changes to file</param>
        /// <returns></returns>
        public bool FixDuplicates(LogFile log)
        {
            // For each collected number, FixDuplicate first inserts a copy of every row sharing
            // it, and only when that returns true are all rows with the number deleted. Because
            // the inserts come first, an exception from them leaves this method before the delete,
            // so the original rows stay. With an empty list nothing runs and the result is true.
            // Example: number 42 held by 3 rows gives three inserted copies, then the delete
            // removes the rows still numbered 42 and logs the count.
            try
            {
                int rows;
                foreach (int finTranNo in duplicateNumbers)
                {
                    // False means no row with this number could be loaded, and then the delete is
                    // skipped.
                    if (FixDuplicate(finTranNo, log))
                    {
                        rows = 0;
                        StringBuilder sql = new StringBuilder();
                        sql.AppendLine("Delete From FIN_TRANS");
                        // The number is an int, so its text is digits only, with a leading minus
                        // sign if negative.
                        sql.AppendLine("Where FIN_TRAN_NO = " + finTranNo.ToString());
                        // Now delete the duplicate in the FIN_TRANS table
                        ScriptRunner.Run(ConnectionStringLIB, sql.ToString(), 300, out rows);
                        log.WriteToLog("FixDuplicates - Deleted " + rows + " rows on FIN_TRANS for Transaction ID = " + finTranNo);
                    }
                }

                return true;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method collects every FIN_TRAN_NO which appears more
        /// than once in the FIN_TRANS table.
        /// </summary>
        /// <returns>Returns True if any duplicates were found.</returns>
        public bool HasDuplicateFinTranNo()
        {
            // Grouping on the column and keeping groups of more than one row returns each repeated
            // number once, however many rows share it. Three rows with 42 yield a single 42.
            string selectSql = "Select FIN_TRAN_NO From FIN_TRANS Group By FIN_TRAN_NO Having COUNT(*) > 1";
            bool dupes = false;

            // Oracle managed provider path.
            if (connectionStringLIB.Contains("CONNECT_DATA="))
            {
                OracleConnection connection = new OracleConnection(connectionStringLIB);
                OracleCommand command = connection.CreateCommand();
                OracleDataReader reader = null;

                try
                {
                    connection.Open();
                    command.CommandText = selectSql;
                    reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // Oracle returns NUMBER columns as decimal, so the value is read with
                            // GetDecimal and cast to int. Null keys are skipped.
                            if (!reader.IsDBNull(0))
                                duplicateNumbers.Add((int)reader.GetDecimal(0));
                        }
                    }
                    reader.Close();
                    connection.Close();
                    // This is true whenever the list is non-empty, which includes numbers added by
                    // earlier calls.
                    dupes = duplicateNumbers.Count > 0;						// return true if we found duplicates
                }
                catch
                {
                    // Cleans up on failure and then rethrows, so the caller still gets the
                    // original exception.
                    if (reader != null)
                        reader.Close();
                    if (connection.State == ConnectionState.Open)
                        connection.Close();

                    throw;
                }
            }
            else
            {
                // OleDb path, used for every connection string without "CONNECT_DATA=".
                OleDbConnection connection = new OleDbConnection(connectionStringLIB);
                OleDbCommand command = connection.CreateCommand();
                OleDbDataReader reader = null;

                try
                {
                    connection.Open();
                    command.CommandText = selectSql;
                    reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // With the Sqloledb provider the value is read with GetInt32. Every
                            // other OleDb provider is read as decimal, as in the Oracle path.
                            if (!reader.IsDBNull(0))
                                if (connection.Provider.Equals("Sqloledb"))
                                    duplicateNumbers.Add(reader.GetInt32(0));
                                else
                                    duplicateNumbers.Add((int)reader.GetDecimal(0));
                        }
                    }
                    reader.Close();
                    connection.Close();
                    dupes = duplicateNumbers.Count > 0;						// return true if we found duplicates
                }
                catch
                {
                    if (reader != null)
                        reader.Close();
                    if (connection.State == ConnectionState.Open)
                        connection.Close();

                    throw;
                }
            }

            return dupes;
        }

        /// <summary>
        /// Reports whether a step has already been applied by looking for the index it leaves
        /// behind. paymentLinks true looks for FIN_PAYMENTS_BORX, and false looks for
        /// FIN_TRAN_NO_UX, the index CreateUniqueIndex makes. Any returned row counts as run, and
        /// no row gives false.
        /// </summary>
        public bool HasBeenRun(bool paymentLinks)
        {
            string selectSql = string.Empty;
            bool ran = false;
            if (connectionStringLIB.Contains("CONNECT_DATA="))
            {
                OracleConnection connection = new OracleConnection(connectionStringLIB);
                if (paymentLinks)
                    selectSql = "Select * From USER_INDEXES Where INDEX_NAME = 'FIN_PAYMENTS_BORX'";
                else
                    selectSql = "Select * From USER_INDEXES Where INDEX_NAME = 'FIN_TRAN_NO_UX'";

                OracleCommand command = connection.CreateCommand();
                OracleDataReader reader = null;

                try
                {
                    connection.Open();
                    command.CommandText = selectSql;
                    reader = command.ExecuteReader();
                    if (reader.HasRows)                     // There were rows	- it has been run
                        ran = true;

                    reader.Close();
                    connection.Close();
                }
                catch
                {
                    // Close the Reader
                    if (reader != null)
                        reader.Close();

                    // Close the Connection
                    if (connection.State == ConnectionState.Open)
                        connection.Close();

                    // Ensure we still throw any error
                    throw;
                }
            }
            else
            {
                // This connection is never opened. It exists only to read Provider, which comes
                // from the connection string.
                OleDbConnection connection = new OleDbConnection(connectionStringLIB);
                if (paymentLinks)
                {
                    // SQL Server keeps index names in sysindexes, while other providers query
                    // Oracle's USER_INDEXES by INDEX_NAME.
                    if (connection.Provider.Equals("Sqloledb"))
                        selectSql = "Select * from Sysindexes where name = 'FIN_PAYMENTS_BORX'";
                    else
                        selectSql = "Select * From USER_INDEXES Where INDEX_NAME = 'FIN_PAYMENTS_BORX'";
                }
                else
                {
                    if (connection.Provider.Equals("Sqloledb"))
                        selectSql = "Select * from Sysindexes where name = 'FIN_TRAN_NO_UX'";
                    else
                        selectSql = "Select * From USER_INDEXES Where INDEX_NAME = 'FIN_TRAN_NO_UX'";
                }

                OleDbCommand command = connection.CreateCommand();
                OleDbDataReader reader = null;

                try
                {
                    connection.Open();
                    command.CommandText = selectSql;
                    reader = command.ExecuteReader();
                    if (reader.HasRows)                     // There were rows	- it has been run
                        ran = true;

                    reader.Close();
                    connection.Close();
                }
                catch
                {
                    // Close the Reader
                    if (reader != null)
                        reader.Close();

                    // Close the Connection
                    if (connection.State == ConnectionState.Open)
                        connection.Close();

                    // Ensure we still throw any error
                    throw;
                }
            }

            return ran;
        }

        /// <summary>
        /// Looks for the index on FIN_TRANS.FIN_TRAN_NO. It returns true only when exactly one row
        /// comes back with a non-empty name, which is then left in indexName. Each row read
        /// overwrites indexName. With two rows, n is 2, the result is false, and indexName holds
        /// the name from the last row read.
        /// </summary>
        public bool GetIndexNameForFinTrans(out string indexName)
        {
            indexName = string.Empty;
            string selectSql = string.Empty;
            int n = 0;

            if (connectionStringLIB.Contains("CONNECT_DATA="))
            {
                OracleConnection connection = new OracleConnection(connectionStringLIB);
                StringBuilder sql = new StringBuilder();
                // Joining index columns to indexes keeps only indexes that cover the FIN_TRAN_NO
                // column of FIN_TRANS. The USER_ views list objects of the connected schema only.
                sql.AppendLine("Select a.INDEX_NAME from USER_IND_COLUMNS a, USER_INDEXES b");
                sql.AppendLine("Where \ta.COLUMN_NAME = 'FIN_TRAN_NO' and ");
                sql.AppendLine("a.INDEX_NAME = b.INDEX_NAME and b.TABLE_NAME = 'FIN_TRANS'");
                selectSql = sql.ToString();

                OracleCommand command = connection.CreateCommand();
                OracleDataReader reader = null;

                try
                {
                    connection.Open();
                    command.CommandText = selectSql;
                    reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {                    // There were rows	- might be only one
                        while (reader.Read())
                        {
                            indexName = reader.GetString(0);
                            n += 1;
                        }
                    }

                    reader.Close();
                    connection.Close();
                }
                catch
                {
                    // Close the Reader
                    if (reader != null)
                        reader.Close();

                    // Close the Connection
                    if (connection.State == ConnectionState.Open)
                        connection.Close();

                    // Ensure we still throw any error
                    throw;
                }
            }
            else
            {
                OleDbConnection connection = new OleDbConnection(connectionStringLIB);
                // On SQL Server the lookup matches sysindexes names against the pattern
                // 'FIN_TRAN%' instead of by column and table. An existing index named that way and
                // FIN_TRAN_NO_UX would both match, making n 2.
                if (connection.Provider.Equals("Sqloledb"))
                    selectSql = "Select name from Sysindexes where name like 'FIN_TRAN%'";
                else
                {
                    StringBuilder sql = new StringBuilder();
                    sql.AppendLine("Select a.INDEX_NAME from USER_IND_COLUMNS a, USER_INDEXES b");
                    sql.AppendLine("Where \ta.COLUMN_NAME = 'FIN_TRAN_NO' and ");
                    sql.AppendLine("a.INDEX_NAME = b.INDEX_NAME and b.TABLE_NAME = 'FIN_TRANS'");
                    selectSql = sql.ToString();
                }

                OleDbCommand command = connection.CreateCommand();
                OleDbDataReader reader = null;

                try
                {
                    connection.Open();
                    command.CommandText = selectSql;
                    reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {                    // There were rows	- might be only one
                        while (reader.Read())
                        {
                            indexName = reader.GetString(0);
                            n += 1;
                        }
                    }

                    reader.Close();
                    connection.Close();
                }
                catch
                {
                    // Close the Reader
                    if (reader != null)
                        reader.Close();

                    // Close the Connection
                    if (connection.State == ConnectionState.Open)
                        connection.Close();

                    // Ensure we still throw any error
                    throw;
                }
            }

            return (n.Equals(1) && !indexName.Equals(string.Empty));
        }

        /// <summary>
        /// Returns true when exactly one index has exactly this name, and false for none or
        /// several. The name is bound as a parameter, with null sent as an empty string.
        /// </summary>
        public bool GetIndexName(string indexName)
        {
            string selectSql = string.Empty;
            int n = 0;

            if (connectionStringLIB.Contains("CONNECT_DATA="))
            {
                OracleConnection connection = new OracleConnection(connectionStringLIB);
                StringBuilder sql = new StringBuilder();
                sql.AppendLine("Select INDEX_NAME from USER_INDEXES");
                // The name is supplied through the :indexName bind variable, not written into the
                // SQL text.
                sql.AppendLine("Where INDEX_NAME = :indexName");
                selectSql = sql.ToString();

                OracleCommand command = connection.CreateCommand();
                OracleDataReader reader = null;

                try
                {
                    connection.Open();
                    command.CommandText = selectSql;
                    command.Parameters.Add(new OracleParameter("indexName", indexName ?? string.Empty));
                    reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {                    // There were rows	- might be only one
                        while (reader.Read())
                        {
                            n += 1;
                        }
                    }

                    reader.Close();
                    connection.Close();
                }
                catch
                {
                    // Close the Reader
                    if (reader != null)
                        reader.Close();

                    // Close the Connection
                    if (connection.State == ConnectionState.Open)
                        connection.Close();

                    // Ensure we still throw any error
                    throw;
                }
            }
            else
            {
                OleDbConnection connection = new OleDbConnection(connectionStringLIB);
                // OleDb binds ? markers by position, so the single value fills the only marker
                // whatever name AddWithValue is given.
                if (connection.Provider.Equals("Sqloledb"))
                    selectSql = "Select name from Sysindexes where name = ?";
                else
                {
                    StringBuilder sql = new StringBuilder();
                    sql.AppendLine("Select INDEX_NAME from USER_INDEXES");
                    sql.AppendLine("Where INDEX_NAME = ?");
                    selectSql = sql.ToString();
                }
                
                OleDbCommand command = connection.CreateCommand();
                OleDbDataReader reader = null;

                try
                {
                    connection.Open();
                    command.CommandText = selectSql;
                    command.Parameters.AddWithValue("indexName", indexName ?? string.Empty);
                    reader = command.ExecuteReader();
                    if (reader.HasRows)
                    {                    // There were rows	- might be only one
                        while (reader.Read())
                        {
                            n += 1;
                        }
                    }

                    reader.Close();
                    connection.Close();
                }
                catch
                {
                    // Close the Reader
                    if (reader != null)
                        reader.Close();

                    // Close the Connection
                    if (connection.State == ConnectionState.Open)
                        connection.Close();

                    // Ensure we still throw any error
                    throw;
                }
            }

            return n.Equals(1);
        }

        /// <summary>
        /// indexName is written straight into the statement, so it has to be a valid index
        /// identifier, such as one returned by GetIndexNameForFinTrans. SQL Server's DROP INDEX
        /// needs the table, hence "on FIN_TRANS". Oracle takes the index name alone.
        /// </summary>
        public void DropNonUniqueIndex(string indexName)
        {
            int rows = 0;
            StringBuilder sql = new StringBuilder();
            if (connectionStringLIB.Contains("CONNECT_DATA="))
                sql.Append("Drop Index " + indexName);
            else
            {
                // Opened never. It is used only to read Provider, so the Close call below finds
                // nothing open.
                OleDbConnection connection = new OleDbConnection(connectionStringLIB);
                if (connection.Provider.Equals("Sqloledb"))
                    sql.Append("Drop Index " + indexName + " on FIN_TRANS");
                else
                    sql.Append("Drop Index " + indexName);
                
                connection.Close();
            }
            
            // The statement runs through ScriptRunner with a 100 second command timeout, and any
            // database error propagates to the caller.
            ScriptRunner.Run(ConnectionStringLIB, sql.ToString(), 100, out rows);
            
        }

        /// <summary>
        /// Creates FIN_TRAN_NO_UX on FIN_TRANS(FIN_TRAN_NO). Creation fails while any FIN_TRAN_NO
        /// still repeats, so FixDuplicates has to succeed first. Once the index exists,
        /// HasBeenRun(false) returns true.
        /// </summary>
        public void CreateUniqueIndex(string indexName)
        {
            int rows = 0;
            StringBuilder sql = new StringBuilder();
            if (connectionStringLIB.Contains("CONNECT_DATA="))
                sql.Append("Create Unique Index FIN_TRAN_NO_UX on FIN_TRANS(FIN_TRAN_NO)");
            else
            {
                OleDbConnection connection = new OleDbConnection(connectionStringLIB);
                if (connection.Provider.Equals("Sqloledb"))
                    sql.Append("Create Unique NonClustered Index FIN_TRAN_NO_UX on FIN_TRANS(FIN_TRAN_NO)");
                else
                    sql.Append("Create Unique Index FIN_TRAN_NO_UX on FIN_TRANS(FIN_TRAN_NO)");
                            
                connection.Close();
            }

            // Gets 300 seconds, since the database has to read every row to build the index.
            ScriptRunner.Run(ConnectionStringLIB, sql.ToString(), 300, out rows);

        }

        // This method will process each fintran (Tran_no) for duplicates
        // It will re-insert every transaction sharing that number
        // as a new transaction.
        private bool FixDuplicate(int finTranNo, LogFile log)
        {
            // Counts copies inserted for this number. It is used only to number the log lines.
            int fixed_count = 0;
            List<DuplicateTransaction> duplicates = new List<DuplicateTransaction>();

            try
            {
                // Load up the FinTran object
                FinancialTransactions ft = new FinancialTransactions(false, connectionStringLIB);
                // Resets the object before the filter is set, so the load uses only the Id
                // condition.
                ft.Clear();
                // Load up the FinTran
                ft.Where.Id.Value = finTranNo;

                // Load returns false when no row matches, which leads to the log line and a false
                // result.
                if (ft.Query.Load())
                {
                    // The loop below reuses the same object with Clear and AddNew, so every loaded
                    // row is copied into plain objects before that starts.
                    do
                    {
                        // copy all the duplicates into a List
                        duplicates.Add(BuildTransaction(ft));
                    } while (ft.MoveNext());

                    // Now insert all the items in the list into the FIN_TRANS Table. 
                    foreach (DuplicateTransaction dupTransaction in duplicates)
                    {
                        // Each copy starts as a new record, and Id is not set. The saved row takes
                        // whatever Id Save gives it, and the log line prints that value.
                        ft.Clear();
                        ft.AddNew();

                        ft.Date = dupTransaction.DateEntered;
                        ft.DateModified = dupTransaction.DateModified;
                        ft.Paid = dupTransaction.PaidAmount;
                        ft.CreditOrDebit = dupTransaction.CreditOrDebit;
                        ft.Type = dupTransaction.Type;
                        ft.LocationCode = dupTransaction.LocationName;
                        ft.Comments = dupTransaction.Comments;
                        ft.User = dupTransaction.OperName;
                        ft.Value = dupTransaction.ChargeAmount;
                        ft.BorrowerBarcode = dupTransaction.BorBarcode;
                        ft.Name = dupTransaction.BorName;
                        ft.StockitemBarcode = dupTransaction.Item;
                        ft.Title = dupTransaction.Title;
                        ft.InvoiceDate = dupTransaction.DateInvoiced;
                        ft.InvoiceNumber = dupTransaction.InvNo;
                        ft.ReceiptNumber = dupTransaction.ReceiptNo;

                        // Save and Commit run per row, so each copy is committed on its own. An
                        // exception part way leaves the earlier copies saved and no rows deleted.
                        ft.Save();
                        ft.Commit();
                        fixed_count += 1;
                        // The line reads like "FixDuplicate 2. 42-" followed by the Id of the copy
                        // just saved.
                        log.WriteToLog("FixDuplicate " + fixed_count.ToString() + ". " + finTranNo.ToString() + "-" + ft.Id.ToString());
                    }

                    return true;
                }
                else
                    log.WriteToLog("FixDuplicate - No transactions found for " + finTranNo.ToString());

                // False tells FixDuplicates to skip the delete for this number.
                return false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Snapshots the current row of ft into a plain object that FixDuplicate later writes back
        /// as a new row. A null Id or ReceiptNumber becomes 0, and a null Value or Paid becomes
        /// 0.00 through the helpers below. The snapshot keeps ID, but FixDuplicate does not copy it
        /// back.
        /// </summary>
        private DuplicateTransaction BuildTransaction(FinancialTransactions ft)
        {
            DuplicateTransaction dupTransaction = new DuplicateTransaction();
            dupTransaction.ID = GetInt(ft.Id);
            dupTransaction.OperName = ft.User;
            dupTransaction.LocationName = ft.LocationCode; 
            dupTransaction.CreditOrDebit = ft.CreditOrDebit; 
            dupTransaction.Type = ft.Type;
            dupTransaction.DateEntered = ft.Date; 
            dupTransaction.DateModified = ft.DateModified; 
            dupTransaction.Comments = ft.Comments;
            dupTransaction.Item = ft.StockitemBarcode; 
            dupTransaction.Title = ft.Title; 
            dupTransaction.BorBarcode = ft.BorrowerBarcode; 
            dupTransaction.BorName = ft.Name;
            dupTransaction.DateInvoiced = ft.InvoiceDate; 
            dupTransaction.InvNo = ft.InvoiceNumber; 
            dupTransaction.ReceiptNo = GetInt(ft.ReceiptNumber);
            dupTransaction.ChargeAmount = GetDecimalAmount(ft.Value);
            dupTransaction.PaidAmount = GetDecimalAmount(ft.Paid);
            
            return dupTransaction;
        }

        /// <summary>
        /// A null decimal? gives an empty string from ToString, so the result is 0.00m. Any other
        /// value comes back unchanged, for example 12.50 stays 12.50.
        /// </summary>
        private decimal GetDecimalAmount(decimal? amount)
        {
            if (string.IsNullOrEmpty(amount.ToString()))
                return 0.00m;
            else
                return (decimal)amount;
        }

        /// <summary>
        /// Works the same way for int?: null gives an empty string and so 0, while 7 stays 7.
        /// </summary>
        private int GetInt(int? id)
        {
            if (string.IsNullOrEmpty(id.ToString()))
                return 0;
            else
                return (int)id;
        }
    }
}
