/*
 * Checks the parts that need no database: FinTypes surviving XML through a file and through a
 * string, DuplicateTransaction reading a row and splitting its amounts, and LogFile naming,
 * writing, failing to create and stepping its progress.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace FinTransUpgrade.Tests
{
    public class FileTests
    {
        [Fact]
        public void FinTypes_round_trip_through_a_file_and_a_string()
        {
            FinTypes finTypes = new FinTypes();
            // The first string of each array is the debit type and the rest are its credit types,
            // which gives the expected text FINE:CASH,CHEQUE;LOST:CASH.
            foreach (string[] types in new[] { new[] { "FINE", "CASH", "CHEQUE" }, new[] { "LOST", "CASH" } })
            {
                FinType finType = new FinType { DebitType = types[0] };
                finType.CreditTypes.AddRange(types.Skip(1).Select(t => new CreditType { Type = t }));
                finTypes.FinType.Add(finType);
            }
            string path = Path.GetTempFileName();
            FinTypes.WriteXml(finTypes, path);

            // Both the file route and the string route must give back the same lists in the same
            // order.
            foreach (FinTypes read in new[] { FinTypes.ReadXml(path), FinTypes.FromXml(FinTypes.ToXml(finTypes)) })
                Assert.Equal("FINE:CASH,CHEQUE;LOST:CASH", string.Join(";",
                    read.FinType.Select(t => t.DebitType + ":" + string.Join(",", t.CreditTypes.Select(c => c.Type)))));
        }

        /// <summary>
        /// In both cases the amount is charge minus paid (5.5 - 2 = 3.5, and -5.5 - -2 = -3.5).
        /// With negative values, the expected debit and credit are the sizes of paid and charge,
        /// swapped.
        /// </summary>
        [Theory]
        [InlineData(5.5, 2, 5.5, 2, 3.5)]
        [InlineData(-5.5, -2, 2, 5.5, -3.5)]
        public void DuplicateTransaction_loads_a_row_and_splits_debit_and_credit(double charge, double paid, double debit, double credit, double amount)
        {
            DataTable table = new DataTable();
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("Type", typeof(string));
            table.Columns.Add("DateEntered", typeof(DateTime));
            table.Columns.Add("Comments", typeof(string));
            table.Columns.Add("Item", typeof(string));
            table.Columns.Add("ChargeAmount", typeof(decimal));
            table.Columns.Add("PaidAmount", typeof(decimal));
            table.Rows.Add(7, "FINE", new DateTime(2026, 1, 2), "late", "I1", (decimal)charge, (decimal)paid);

            DuplicateTransaction transaction = new DuplicateTransaction();
            Assert.True(transaction.LoadTransactionRow(table.Rows[0]));

            Assert.Equal(new object[] { 7, "FINE", new DateTime(2026, 1, 2), "late", "I1" },
                new object[] { transaction.ID, transaction.Type, transaction.DateEntered, transaction.Comments, transaction.Item });
            Assert.Equal((decimal)debit, transaction.GetDebitAmount());
            Assert.Equal((decimal)credit, transaction.GetCreditAmount());
            Assert.Equal((decimal)amount, transaction.GetTransactionAmount());
        }

        [Fact]
        public void DuplicateTransaction_loads_null_columns_as_empty_and_zero()
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "ID", "Type", "DateEntered", "Comments", "Item", "ChargeAmount", "PaidAmount" })
                table.Columns.Add(column, typeof(object));
            // DBNull in the text and amount columns is expected to read back as "" and 0 rather
            // than fail the load.
            table.Rows.Add(7, "FINE", new DateTime(2026, 1, 2), DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);

            DuplicateTransaction transaction = new DuplicateTransaction();
            Assert.True(transaction.LoadTransactionRow(table.Rows[0]));

            Assert.Equal(new object[] { "", "", 0m, 0m },
                new object[] { transaction.Comments, transaction.Item, transaction.ChargeAmount, transaction.PaidAmount });
        }

        [Fact]
        public void LogFile_writes_a_dated_log_with_its_counts()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            LogFile log = new LogFile();

            // An empty string means the log was created; its name gains an underscore and fourteen
            // digits before .log.
            Assert.Equal("", log.GetLogfileName_with_DateTime(Path.Combine(folder, "upgrade.log")));
            Assert.Matches(@"upgrade_\d{14}\.log$", log.LogName);
            log.WriteToLog("a change");
            log.Processed = 3;
            log.Errno = 1;
            log.Updateno = 2;
            log.WriteStartEndToLog(false, "Borrowers", "Done");

            // Expected layout: the Start line, the logged messages, the end message, one line per
            // count labelled with the name passed, then the End line.
            string[] lines = File.ReadAllLines(log.LogName);
            Assert.StartsWith("Start : ", lines[0]);
            Assert.Equal(new[] { "a change", "Done", "3 Borrowers processed", "1 Borrowers with unlinked payments",
                "2 Borrowers with a balance difference" }, lines.Skip(1).Take(5));
            Assert.StartsWith("End : ", lines[6]);
        }

        [Fact]
        public void LogFile_in_a_missing_folder_cannot_be_created()
        {
            // The random folder is never created, so creation must fail with a message naming the
            // stamped file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "upgrade.log");

            Assert.StartsWith("Cannot create log file - " + path.Replace("upgrade.log", "upgrade_"),
                new LogFile().GetLogfileName_with_DateTime(path));
        }

        [Theory]
        [InlineData(5, 1)]
        [InlineData(50, 5)]
        [InlineData(500, 10)]
        [InlineData(5000, 50)]
        [InlineData(50000, 100)]
        public void LogFile_progress_steps_with_the_size_of_the_total(int total, int progress)
        {
            // The expected step grows with the total: 1 for 5, 5 for 50, and up to 100 for 50000.
            LogFile log = new LogFile { Total = total };
            log.GetProgress();
            Assert.Equal(progress, log.Progress);
        }
    }
}
