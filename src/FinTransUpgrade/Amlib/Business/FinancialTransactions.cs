/*
 * Keeps FIN_TRANS rows in an in-memory DataTable with one cursor, current, which every property
 * reads and writes through Get and Set. Get turns DBNull into null, and Set turns null back into
 * DBNull. Load fills the table with the rows of one number and MoveNext walks them, while AddNew
 * appends an empty row for the setters to fill before Save inserts it. Save and Commit share a
 * connection and transaction held in fields, so several Saves can run in one transaction until
 * Commit ends it. A connection string containing CONNECT_DATA= sends all three to the Oracle
 * client and any other to OLE DB.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Text;
using Amlib.Data;
using Oracle.ManagedDataAccess.Client;

namespace Amlib.Business
{
    /// <summary>
    /// This class holds rows of the libdb FIN_TRANS table: it loads the
    /// rows of one FIN_TRAN_NO and saves new rows under the next free number
    /// </summary>
    public class FinancialTransactions
    {
        // The FIN_TRANS columns this class reads and writes
        static readonly string[] columns = { "FIN_TRAN_NO", "FIN_DATE", "FIN_DATE_MOD", "FIN_PAID", "FIN_CR", "FIN_TYPE",
            "FIN_LOC", "FIN_COMMENTS", "FIN_OPER", "FIN_VALUE", "FIN_BOR", "FIN_NAME", "FIN_ITEM", "FIN_TITLE",
            "FIN_INV_DATE", "FIN_INV_NO", "FIN_RECEIPT" };

        bool autoCommit;
        string connectionString;
        DataTable table;
        /// <summary>
        /// Index into table.Rows of the row the properties use. It is -1 until Load or AddNew, and
        /// Rows[-1] throws IndexOutOfRangeException. So does Rows[0] after a Load that found
        /// nothing, because Load sets 0 either way.
        /// </summary>
        int current;
        WhereClause where;
        /// <summary>
        /// A Save opens this connection when its transaction field is null, and the following Saves
        /// reuse it, so their inserts share one transaction and one held lock. Commit closes the
        /// connection and nulls only the transaction, which is what the next Save checks.
        /// </summary>
        OracleConnection oracleConnection;
        OracleTransaction oracleTransaction;
        OleDbConnection oleDbConnection;
        OleDbTransaction oleDbTransaction;

        /// <param name="autoCommit">True to commit each row as it is saved; else Commit() does</param>
        public FinancialTransactions(bool autoCommit, string connectionString)
        {
            this.autoCommit = autoCommit;
            this.connectionString = connectionString;
            where = new WhereClause();
            table = new DataTable();
            foreach (string column in columns)
                table.Columns.Add(column, typeof(object));
            current = -1;
        }

        /// <summary>
        /// Holds the value Load filters on. Id is created with the clause, and an Id never set
        /// keeps the int default 0, so Load then asks for FIN_TRAN_NO = 0.
        /// </summary>
        public class WhereClause
        {
            WhereParameter id = new WhereParameter();

            public WhereParameter Id
            {
                get { return id; }
            }
        }

        // Fields and Properties //
        public WhereClause Where
        {
            get { return where; }
        }

        // The query loads its rows into this object
        public FinancialTransactions Query
        {
            get { return this; }
        }

        public int? Id
        {
            get { return GetInt("FIN_TRAN_NO"); }
        }

        public DateTime? Date
        {
            get { return (DateTime?)Get("FIN_DATE"); }
            set { Set("FIN_DATE", value); }
        }

        public DateTime? DateModified
        {
            get { return (DateTime?)Get("FIN_DATE_MOD"); }
            set { Set("FIN_DATE_MOD", value); }
        }

        /// <summary>
        /// The cast unboxes, so FIN_PAID must hold a decimal or DBNull, since the columns are typed
        /// object and keep whatever the provider returned. A boxed double or int would throw
        /// InvalidCastException, whereas Id and ReceiptNumber go through GetInt and convert.
        /// </summary>
        public decimal? Paid
        {
            get { return (decimal?)Get("FIN_PAID"); }
            set { Set("FIN_PAID", value); }
        }

        /// <summary>
        /// Convert.ToString turns a null from Get into an empty string, so the string properties
        /// never return null: setting Comments to null stores DBNull, and reading it back gives "".
        /// </summary>
        public string CreditOrDebit
        {
            get { return Convert.ToString(Get("FIN_CR")); }
            set { Set("FIN_CR", value); }
        }

        public string Type
        {
            get { return Convert.ToString(Get("FIN_TYPE")); }
            set { Set("FIN_TYPE", value); }
        }

        public string LocationCode
        {
            get { return Convert.ToString(Get("FIN_LOC")); }
            set { Set("FIN_LOC", value); }
        }

        public string Comments
        {
            get { return Convert.ToString(Get("FIN_COMMENTS")); }
            set { Set("FIN_COMMENTS", value); }
        }

        public string User
        {
            get { return Convert.ToString(Get("FIN_OPER")); }
            set { Set("FIN_OPER", value); }
        }

        public decimal? Value
        {
            get { return (decimal?)Get("FIN_VALUE"); }
            set { Set("FIN_VALUE", value); }
        }

        public string BorrowerBarcode
        {
            get { return Convert.ToString(Get("FIN_BOR")); }
            set { Set("FIN_BOR", value); }
        }

        public string Name
        {
            get { return Convert.ToString(Get("FIN_NAME")); }
            set { Set("FIN_NAME", value); }
        }

        public string StockitemBarcode
        {
            get { return Convert.ToString(Get("FIN_ITEM")); }
            set { Set("FIN_ITEM", value); }
        }

        public string Title
        {
            get { return Convert.ToString(Get("FIN_TITLE")); }
            set { Set("FIN_TITLE", value); }
        }

        public DateTime? InvoiceDate
        {
            get { return (DateTime?)Get("FIN_INV_DATE"); }
            set { Set("FIN_INV_DATE", value); }
        }

        public string InvoiceNumber
        {
            get { return Convert.ToString(Get("FIN_INV_NO")); }
            set { Set("FIN_INV_NO", value); }
        }

        public int? ReceiptNumber
        {
            get { return GetInt("FIN_RECEIPT"); }
            set { Set("FIN_RECEIPT", value); }
        }

        // Public Methods //

        public void Clear()
        {
            table.Clear();
            current = -1;
        }

        /// <summary>
        /// Loads the rows whose FIN_TRAN_NO is Where.Id.Value
        /// </summary>
        /// <returns>Returns True if any rows were found; the first is the current row</returns>
        public bool Load()
        {
            // The placeholder is added per provider: :id names the Oracle parameter, while OLE DB
            // takes the positional ?.
            string selectSql = "Select " + string.Join(", ", columns) + " From FIN_TRANS Where FIN_TRAN_NO = ";
            Clear();

            if (connectionString.Contains("CONNECT_DATA="))
            {
                // The connection is never opened here, because DataAdapter.Fill opens a closed
                // connection itself and closes it again when done.
                OracleCommand command = new OracleConnection(connectionString).CreateCommand();
                command.CommandText = selectSql + ":id";
                command.Parameters.Add(new OracleParameter("id", where.Id.Value));
                new OracleDataAdapter(command).Fill(table);
            }
            else
            {
                OleDbCommand command = new OleDbConnection(connectionString).CreateCommand();
                command.CommandText = selectSql + "?";
                command.Parameters.AddWithValue("id", where.Id.Value);
                new OleDbDataAdapter(command).Fill(table);
            }

            current = 0;
            return table.Rows.Count > 0;
        }

        public bool MoveNext()
        {
            // Stays on the last row when there is no next one. After a Load of 3 rows, two calls
            // move to rows 1 and 2, and the third returns false.
            if (current + 1 >= table.Rows.Count)
                return false;

            current += 1;
            return true;
        }

        public void AddNew()
        {
            // The new row holds DBNull in every column, so unset properties read as null or "" and
            // Save inserts them as NULL.
            table.Rows.Add(table.NewRow());
            current = table.Rows.Count - 1;
        }

        /// <summary>
        /// Inserts the current row under the next free FIN_TRAN_NO,
        /// inside a transaction which Commit() commits; the table stays locked
        /// until then, so that no other session takes the same number
        /// </summary>
        public void Save()
        {
            string lockSql = "Lock Table FIN_TRANS In Exclusive Mode";
            string maxSql = "Select Max(FIN_TRAN_NO) From FIN_TRANS";
            StringBuilder insertSql = new StringBuilder();
            insertSql.AppendLine("Insert Into FIN_TRANS (" + string.Join(", ", columns) + ")");

            if (connectionString.Contains("CONNECT_DATA="))
            {
                if (oracleTransaction == null)
                {
                    oracleConnection = new OracleConnection(connectionString);
                    oracleConnection.Open();
                    oracleTransaction = oracleConnection.BeginTransaction();
                }
                OracleCommand command = oracleConnection.CreateCommand();
                command.CommandText = lockSql;
                // The lock comes before reading Max so that no other session can write between
                // reading the number and inserting it. It is requested again on every Save of the
                // same open transaction.
                command.ExecuteNonQuery();
                command.CommandText = maxSql;
                // With 10 the highest number stored, NextId gives 11, which is written into the
                // current row so Id shows it after the insert. A second Save before Commit sees
                // its own 11 and takes 12.
                Set("FIN_TRAN_NO", NextId(command.ExecuteScalar()));

                insertSql.Append("Values (:" + string.Join(", :", columns) + ")");
                command.CommandText = insertSql.ToString();
                foreach (string column in columns)
                    command.Parameters.Add(new OracleParameter(column, table.Rows[current][column]));
                command.ExecuteNonQuery();
            }
            else
            {
                if (oleDbTransaction == null)
                {
                    oleDbConnection = new OleDbConnection(connectionString);
                    oleDbConnection.Open();
                    oleDbTransaction = oleDbConnection.BeginTransaction();
                }
                OleDbCommand command = oleDbConnection.CreateCommand();
                // OLE DB will not run a command on a connection with a pending local transaction
                // unless the command is given that transaction.
                command.Transaction = oleDbTransaction;
                // The comparison is case-sensitive, so only a provider spelled exactly Sqloledb
                // uses the SQL Server table hints, which take an exclusive table lock held to the
                // end of the transaction. Every other provider runs Lock Table first.
                if (oleDbConnection.Provider.Equals("Sqloledb"))
                    maxSql += " With (TabLockX, HoldLock)";
                else
                {
                    command.CommandText = lockSql;
                    command.ExecuteNonQuery();
                }
                command.CommandText = maxSql;
                Set("FIN_TRAN_NO", NextId(command.ExecuteScalar()));

                // OLE DB binds ? by position, so the loop below must add values in the order of
                // columns; the names given to AddWithValue play no part.
                insertSql.Append("Values (" + string.Join(", ", Enumerable.Repeat("?", columns.Length)) + ")");
                command.CommandText = insertSql.ToString();
                foreach (string column in columns)
                    command.Parameters.AddWithValue(column, table.Rows[current][column]);
                command.ExecuteNonQuery();
            }

            // Without autoCommit the transaction, connection and table lock stay open after Save
            // returns, and other sessions' Saves wait until Commit is called.
            if (autoCommit)
                Commit();
        }

        /// <summary>
        /// Needs an open transaction from an earlier Save. Right after construction or a Commit the
        /// transaction field is null, and this throws NullReferenceException.
        /// </summary>
        public void Commit()
        {
            if (connectionString.Contains("CONNECT_DATA="))
            {
                oracleTransaction.Commit();
                oracleConnection.Close();
                // Nulling the transaction makes the next Save open a fresh connection, replacing
                // the closed one left in the connection field.
                oracleTransaction = null;
            }
            else
            {
                oleDbTransaction.Commit();
                oleDbConnection.Close();
                oleDbTransaction = null;
            }
        }

        // Private Methods //

        private object Get(string column)
        {
            object value = table.Rows[current][column];
            return value == DBNull.Value ? null : value;
        }

        private int? GetInt(string column)
        {
            object value = Get(column);
            // Convert.ToInt32 accepts whichever numeric type the provider returns: a decimal 12
            // gives 12, and a fraction is rounded to even, so 12.5 also gives 12.
            return value == null ? (int?)null : Convert.ToInt32(value);
        }

        private void Set(string column, object value)
        {
            table.Rows[current][column] = value ?? DBNull.Value;
        }

        // The number after the highest FIN_TRAN_NO, or 1 in an empty table
        private int NextId(object max)
        {
            return max == DBNull.Value ? 1 : Convert.ToInt32(max) + 1;
        }
    }
}
