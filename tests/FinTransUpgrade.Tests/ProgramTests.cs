/*
 * Runs Program.Main end to end on libdb with the console captured, checking a full upgrade and its
 * second run, the usage message and a database error. The log path is read from the console
 * output.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace FinTransUpgrade.Tests
{
    [Collection("libdb")]
    public class ProgramTests
    {
        public ProgramTests()
        {
            Libdb.Reset();
        }

        /// <summary>
        /// Console.Out is put back and output is filled in finally, so both happen even when Main
        /// throws.
        /// </summary>
        static int Start(out string[] output, params string[] args)
        {
            StringWriter writer = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(writer);
            try
            {
                return Program.Main(args);
            }
            finally
            {
                Console.SetOut(console);
                output = writer.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void Upgrade_renumbers_the_duplicates_and_makes_the_index_unique()
        {
            // n is 100, 101, 202, 203, 204, 305, 406. n / 10 gives FIN_TRAN_NO 10, 10, 20, 20, 20,
            // 30, 40, and n % 10 makes every row differ. Even n leave FIN_LOC and FIN_INV_NO NULL.
            foreach (int n in new[] { 10, 10, 20, 20, 20, 30, 40 }.Select((n, i) => n * 10 + i))
            {
                string nulls = n % 2 == 0 ? "Null, Null" : "'North', 'INV" + n + "'";
                Libdb.Run("Insert Into FIN_TRANS (FIN_TRAN_NO, FIN_DATE, FIN_DATE_MOD, FIN_PAID, FIN_CR, FIN_TYPE, FIN_COMMENTS, " +
                    "FIN_OPER, FIN_VALUE, FIN_BOR, FIN_NAME, FIN_ITEM, FIN_TITLE, FIN_INV_DATE, FIN_RECEIPT, FIN_LOC, FIN_INV_NO) Values (" +
                    n / 10 + ", '2026-01-01 10:00:0" + n % 10 + "', '2026-02-01', " + n % 10 + ".25, 'D', 'FINE', 'late " + n + "', " +
                    "'OPER', -1.5, 'B" + n + "', 'Name " + n + "', 'I" + n + "', 'Title', '2026-03-01', " + n + ", " + nulls + ")");
            }
            // Taken without numbers so the comparison below shows that only FIN_TRAN_NO changed.
            string[] before = Libdb.Rows(false);
            string[] output;

            Assert.Equal(0, Start(out output, Libdb.ConnectionString));

            string[] log = File.ReadAllLines(output.Last());
            Assert.StartsWith("Start : ", log[0]);
            // One FixDuplicate line per duplicated row: two for 10 and three for 20.
            Assert.Equal(5, log.Count(line => Regex.IsMatch(line, @"^FixDuplicate \d\. (10|20)-\d+$")));
            Assert.Contains("FixDuplicates - Deleted 2 rows on FIN_TRANS for Transaction ID = 10", log);
            Assert.Contains("FixDuplicates - Deleted 3 rows on FIN_TRANS for Transaction ID = 20", log);
            Assert.StartsWith("End : ", log.Last());

            string[] after = Libdb.Rows(true);
            Assert.Equal(before, Libdb.Rows(false));
            string[] numbers = after.Select(row => row.Split('|')[0]).ToArray();
            // Seven rows and seven numbers: 30 and 40 keep theirs, and every row of 10 and 20 gets
            // a new one.
            Assert.Equal(7, numbers.Distinct().Count());
            Assert.Contains("30", numbers);
            Assert.Contains("40", numbers);
            Assert.DoesNotContain("10", numbers);
            Assert.DoesNotContain("20", numbers);
            FinTran finTran = new FinTran(Libdb.ConnectionString);
            Assert.False(finTran.GetIndexName("FIN_TRAN_NOX"));
            Assert.True(finTran.GetIndexName("FIN_TRAN_NO_UX"));

            // The second run must stop at the already-run check and leave the rows as they were.
            Assert.Equal(0, Start(out output, Libdb.ConnectionString));
            Assert.Equal("The FIN_TRANS upgrade has already been run", output[0]);
            Assert.Equal(after, Libdb.Rows(true));
        }

        [Fact]
        public void Without_a_connection_string_it_shows_its_usage()
        {
            string[] output;
            Assert.Equal(1, Start(out output));
            Assert.StartsWith("Usage: ", output[0]);
        }

        [Fact]
        public void A_database_error_is_shown_and_logged()
        {
            string[] output;
            // A database name that does not exist makes the run fail. output[1] is the log path
            // printed last, and the log must hold the same message.
            Assert.Equal(1, Start(out output, Libdb.ConnectionString.Replace("SERVICE_NAME=", "SERVICE_NAME=no")));
            Assert.Contains("does not exist", output[0]);
            Assert.Contains(output[0], File.ReadAllText(output[1]));
        }
    }
}
