using System;
using System.Linq;
using System.Threading;
using mitedex;

// Imports a bank statement, asks for an account for each row left unassigned, and saves.
// Usage: ImportStatement <statement.csv> <bank account number>
static class Program
{
    static int Main(string[] args)
    {
        ManualResetEvent imported = new ManualResetEvent(false), saved = new ManualResetEvent(false);
        AccountManager.ImportComplete += (s, e) => imported.Set();
        AccountManager.SaveCompleted = message => { Console.WriteLine("Saved: {0}", message); saved.Set(); };
        AccountManager.Import(args[0], args[1]);
        if (!imported.WaitOne(30000))
        {
            Console.WriteLine("No import within half a minute: bank account {0} may not be in the chart, or the data server may not be running.", args[1]);
            return 1;
        }

        foreach (Bank bnk in AccountManager.Assigned)
        {
            Console.WriteLine("Assigned: {0} {1} {2} to {3}", bnk.BookDate, bnk.Description, bnk.Amount, bnk.AccountReference);
        }
        foreach (Bank bnk in AccountManager.Unassigned.ToList())
        {
            Console.Write("Unassigned: {0} {1} {2}. Account number (empty leaves it): ", bnk.BookDate, bnk.Description, bnk.Amount);
            string number = Console.ReadLine();
            ChartOfAccount account;
            if (!String.IsNullOrEmpty(number))
            {
                // A number that is not in the chart gives no account, and ManualAssign leaves the row.
                AccountManager.Accounts.TryGetValue(number, out account);
                AccountManager.ManualAssign(bnk, account);
            }
        }

        AccountManager.Save();
        return saved.WaitOne(30000) ? 0 : 1;
    }
}
