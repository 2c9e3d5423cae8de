/*
 * Database tests of FinTran, ScriptRunner and FinancialTransactions.Save, each starting from the
 * table Libdb.Reset leaves. The libdb collection keeps them from running alongside ProgramTests,
 * which use the same table.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amlib.Business;
using Xunit;

namespace FinTransUpgrade.Tests
{
    [Collection("libdb")]
    public class LibdbTests
    {
        public LibdbTests()
        {
            Libdb.Reset();
        }

        [Fact]
        public void ScriptRunner_reports_the_rows_a_statement_touched()
        {
            Libdb.Insert(1, 2);
            int rows;

            Assert.True(ScriptRunner.Run(Libdb.ConnectionString, "Update FIN_TRANS Set FIN_OPER = 'x'", 30, out rows));
            // Both inserted rows count as touched.
            Assert.Equal(2, rows);
        }

        [Fact]
        public void HasDuplicateFinTranNo_finds_the_numbers_that_stand_twice()
        {
            // Two numbers are duplicated (1 twice, 3 three times), so the count is of numbers, not
            // of surplus rows, which would be 3.
            Libdb.Insert(1, 1, 2, 3, 3, 3);
            FinTran finTran = new FinTran(Libdb.ConnectionString);
            Assert.True(finTran.HasDuplicateFinTranNo());
            Assert.Equal(2, finTran.DuplicateCount);

            Libdb.Run("Delete From FIN_TRANS Where FIN_TRAN_NO <> 2");
            finTran = new FinTran(Libdb.ConnectionString);
            Assert.False(finTran.HasDuplicateFinTranNo());
            Assert.Equal(0, finTran.DuplicateCount);
        }

        [Fact]
        public void HasBeenRun_once_the_unique_and_the_payment_indexes_stand()
        {
            FinTran finTran = new FinTran(Libdb.ConnectionString);
            // Reset leaves neither index, so both forms report not run.
            Assert.False(finTran.HasBeenRun(false));
            Assert.False(finTran.HasBeenRun(true));

            finTran.CreateUniqueIndex("FIN_TRAN_NO_UX");
            Assert.True(finTran.HasBeenRun(false));
            // The true form also needs FIN_PAYMENTS_BORX, which is created next.
            Assert.False(finTran.HasBeenRun(true));

            Libdb.Run("Create Index FIN_PAYMENTS_BORX On FIN_TRANS (FIN_BOR)");
            Assert.True(finTran.HasBeenRun(true));
        }

        [Fact]
        public void Index_names_on_FIN_TRAN_NO()
        {
            FinTran finTran = new FinTran(Libdb.ConnectionString);
            string indexName;
            Assert.True(finTran.GetIndexNameForFinTrans(out indexName));
            Assert.Equal("FIN_TRAN_NOX", indexName);
            Assert.True(finTran.GetIndexName("FIN_TRAN_NOX"));
            Assert.False(finTran.GetIndexName("FIN_TRAN_NO_UX"));

            finTran.CreateUniqueIndex("FIN_TRAN_NO_UX");
            // False is expected once FIN_TRAN_NO_UX stands, although FIN_TRAN_NOX was not dropped.
            Assert.False(finTran.GetIndexNameForFinTrans(out indexName));
            Assert.True(finTran.GetIndexName("FIN_TRAN_NO_UX"));
        }

        [Fact]
        public void Save_gives_each_row_its_own_number_until_Commit_and_across_sessions()
        {
            Libdb.Insert(10);
            FinancialTransactions first = new FinancialTransactions(false, Libdb.ConnectionString);
            FinancialTransactions second = new FinancialTransactions(false, Libdb.ConnectionString);
            first.AddNew();
            first.Save();
            first.AddNew();
            first.Save();
            second.AddNew();
            // first holds the lock with 11 and 12 saved but uncommitted, so this Save blocks. The
            // one-second wait gives it time to reach the lock before first.Commit releases it, and
            // it then reads Max 12 and takes 13.
            Task saving = Task.Run(() => second.Save());
            saving.Wait(1000);
            first.Commit();
            saving.Wait();
            second.Commit();

            Assert.Equal(new[] { "10", "11", "12", "13" }, Libdb.Rows(true).Select(row => row.Split('|')[0]));
        }

        [Fact]
        public void FixDuplicates_leaves_a_number_whose_rows_are_gone()
        {
            Libdb.Insert(50, 50, 60);
            FinTran finTran = new FinTran(Libdb.ConnectionString);
            Assert.True(finTran.HasDuplicateFinTranNo());
            // The rows of 50 vanish between detection and the fix, so FixDuplicates must log that
            // none were found and delete nothing.
            Libdb.Run("Delete From FIN_TRANS Where FIN_TRAN_NO = 50");
            LogFile log = new LogFile();
            log.GetLogfileName_with_DateTime(Path.Combine(Path.GetTempPath(), "fixduplicates.log"));

            Assert.True(finTran.FixDuplicates(log));
            log.WriteStartEndToLog(false, string.Empty, string.Empty);

            string text = File.ReadAllText(log.LogName);
            Assert.Contains("FixDuplicate - No transactions found for 50", text);
            Assert.DoesNotContain("Deleted", text);
            // 60 with every other field empty: the row is untouched.
            Assert.Equal(new[] { "60||||||||||||||||" }, Libdb.Rows(true));
        }
    }
}
