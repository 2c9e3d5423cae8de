/*
 * Exits with 1 when there is not exactly one argument, when the log cannot be created, or when any
 * step throws, and with 0 otherwise, including when the upgrade is found already done. Renumbering
 * runs before the index work because a unique index cannot be built over duplicate values.
 */
using System;

namespace FinTransUpgrade
{
    /// <summary>
    /// Runs the FIN_TRANS upgrade on libdb: duplicate FIN_TRAN_NOs get new numbers,
    /// then the non-unique FIN_TRAN_NO index is replaced by FIN_TRAN_NO_UX
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: FinTransUpgrade.exe \"<libdb connection string>\"");
                return 1;
            }

            LogFile log = new LogFile();
            string error = log.GetLogfileName_with_DateTime("FinTransUpgrade.log");
            if (!error.Equals(string.Empty))
            {
                Console.WriteLine(error);
                return 1;
            }

            int result = 0;
            try
            {
                FinTran finTran = new FinTran(args[0]);
                // False asks only whether FIN_TRAN_NO_UX exists, as the tests show; true would
                // also require FIN_PAYMENTS_BORX.
                if (finTran.HasBeenRun(false))
                {
                    string message = "The FIN_TRANS upgrade has already been run";
                    Console.WriteLine(message);
                    log.WriteToLog(message);
                }
                else
                {
                    if (finTran.HasDuplicateFinTranNo())
                    {
                        finTran.FixDuplicates(log);
                        log.WriteToLog(finTran.DuplicateCount + " FIN_TRAN_NOs were duplicated");
                    }

                    string indexName;
                    if (finTran.GetIndexNameForFinTrans(out indexName))
                        finTran.DropNonUniqueIndex(indexName);
                    finTran.CreateUniqueIndex("FIN_TRAN_NO_UX");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                log.WriteToLog(e.Message);
                result = 1;
            }

            // Runs after a failure too, so the log always gets its end line. The log path is
            // printed last, which is where the tests read it.
            log.WriteStartEndToLog(false, string.Empty, string.Empty);
            Console.WriteLine(log.LogName);
            return result;
        }
    }
}
