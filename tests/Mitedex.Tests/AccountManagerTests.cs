/*
 * Tests of AccountManager's statement import, account matching, manual assignment and save, each
 * run against a TestServer over a temporary data folder. Each job runs inside a fresh AppDomain,
 * so AccountManager's static lists, chart and event handlers start empty. Helpers in that domain
 * wait on ManualResetEvents for the asynchronous completion events, then pass a " | "-joined
 * summary out through AppDomain data for the asserts. Table checks read the server's tab-separated
 * text files and compare chosen columns, sorted ordinally so that row order does not matter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using mitedex;
using Xunit;

public class AccountManagerTests
{
    // Runs a job in a fresh AppDomain, so that AccountManager's static state starts clean, and
    // returns what the job passed to Return
    static string InFreshDomain(CrossAppDomainDelegate Job)
    {
        // The child domain reuses the current setup information, so it sees the same base
        // directory and configuration, including the DataServer address and statement.csv.
        AppDomain domain = AppDomain.CreateDomain("job", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.DoCallBack(Job);
            // The result is read before the finally unloads the domain; a job that never calls
            // Return yields null.
            return (string)domain.GetData("result");
        }
        finally { AppDomain.Unload(domain); }
    }

    static void Return(params object[] Results)
    {
        // String.Join writes a null value as an empty field, so a missing save message shows up as
        // "a |  | b" rather than throwing.
        AppDomain.CurrentDomain.SetData("result", String.Join(" | ", Results));
    }

    static string Rows(List<Bank> Banks)
    {
        // Trim drops the trailing spaces of rows with no account or flag; Lists puts " / " between
        // Assigned and Unassigned, so " / X" means nothing was assigned.
        return String.Join("; ", Banks.Select(b => (b.Description + " " + b.AccountReference + " " + b.Posted).Trim()));
    }

    static string Lists()
    {
        return Rows(AccountManager.Assigned) + " / " + Rows(AccountManager.Unassigned);
    }

    static string[] Columns(string[] Rows, params int[] Columns)
    {
        // Column numbers are zero-based tab fields, and each row is split again for every column;
        // a row with fewer fields throws.
        return Rows.Select(row => String.Join(" ", Columns.Select(c => row.Split('\t')[c]))).OrderBy(r => r, StringComparer.Ordinal).ToArray();
    }

    // Saves and returns what SaveCompleted passes
    static string Save()
    {
        ManualResetEvent saved = new ManualResetEvent(false);
        string message = null;
        // SaveCompleted is assigned rather than added to, so each Save replaces the handler left
        // by an earlier Save in the same domain.
        AccountManager.SaveCompleted = m => { message = m; saved.Set(); };
        AccountManager.Save();
        // The wait gives up after 30 seconds without failing; message then stays null and the
        // caller's assert fails instead.
        saved.WaitOne(30000);
        return message;
    }

    // The shipped statement imported through Import(FilePath, BankAccount)
    static void Import()
    {
        ManualResetEvent imported = new ManualResetEvent(false);
        AccountManager.ImportComplete += (s, e) => imported.Set();
        AccountManager.Import(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "statement.csv"), "1000");
        imported.WaitOne(30000);
    }

    // Assigns each unassigned row but Bank charges by hand: Stationery to 5000, the rest to the
    // employer's 2000
    static void AssignByHand()
    {
        foreach (Bank bnk in AccountManager.Unassigned.ToList())
        {
            // The Accounts lookup needs both 2000 and 5000 in the loaded chart, so this must run
            // only after the chart is in.
            if (bnk.Description != "Bank charges") { AccountManager.ManualAssign(bnk, AccountManager.Accounts[bnk.Description == "Stationery" ? "5000" : "2000"]); }
        }
    }

    // The shipped statement imported, then saved
    static void ImportAndSave(Action Assign)
    {
        Import();
        // The lists are taken before Assign runs, so the summary shows the state straight after
        // import.
        string rows = Lists();
        Assign();
        Return(rows, Save());
    }

    [Fact]
    public void ImportManualAssignSavePostsAndBills()
    {
        using (TestServer server = new TestServer())
        {
            // The employers come in before the chart, and are linked once it is in
            server.SlowChart();
            string result = InFreshDomain(() => ImportAndSave(AssignByHand));
            Assert.Equal(" / Bank charges; Acme Trading payment; Stationery | 3", result);
            // Both manually assigned rows are stored with flag M, and Bank charges is stored with
            // an empty account and flag.
            Assert.Equal(new[] { "1 1000 Acme Trading payment 2000 M", "2 1000 Stationery 5000 M", "3 1000 Bank charges  " }, Columns(server.Rows("bank"), 0, 1, 3, 6, 7));
            // Employer account 2000 sums -250: Convert.ToInt32(2.5) bills 2 units of Rate 100
            Assert.Equal(new[] { "1000 -40.00 2", "1000 250.00 1", "2000 -250.00 1", "2000 200.00 1", "5000 40.00 2", "Invoice #1 -200.00 1" },
                Columns(server.Rows("generalledger"), 2, 4, 6));
            // One invoice is raised against employer account 2000 for the 2 units billed.
            Assert.Equal(new[] { "1 1 2000 200.00 A" }, Columns(server.Rows("invoice"), 0, 1, 4, 5, 7));
            Assert.Equal(new[] { "1 Units Bought 2 B" }, Columns(server.Rows("unit"), 1, 3, 4, 5));
        }
    }

    [Fact]
    public void ImportMatchesEarlierRows()
    {
        using (TestServer server = new TestServer())
        {
            // The expected lists show Stationery picking up 5000 with flag A from the earlier row,
            // Bank charges left unassigned, and the already stored payment in neither list; Save
            // reports 2.
            server.Write("bank",
                "1\t1000\t20261201\tAcme Trading payment\t250.00\t1250.00\t2000\tM\t\t",
                "2\t1000\t20261101\tStationery\t-12.00\t1500.00\t5000\tA\t\t",
                "3\t1000\t20261101\tBank charges\t-5.00\t1495.00\t5000\tM\t\t");
            // With no employer balance to bill, Save still ends in SaveCompleted
            Assert.Equal("Stationery 5000 A / Bank charges | 2", InFreshDomain(() => ImportAndSave(() => { })));
        }
    }

    [Fact]
    public void ImportWithDatesMatchesOnlyRowsInRange()
    {
        using (TestServer server = new TestServer())
        {
            // The payment row falls inside the import's date range and the Stationery row after
            // it, so only the payment is matched and Stationery stays unassigned.
            server.Write("bank",
                "1\t1000\t20261201\tAcme Trading payment\t250.00\t1250.00\t\t\t\t",
                "2\t1000\t20261203\tStationery\t-40.00\t1205.00\t\t\t\t");
            server.SlowChart();
            Assert.Equal(" / Bank charges; Stationery", InFreshDomain(() =>
            {
                // Lists is read as soon as Import returns, with no wait on ImportComplete.
                AccountManager.Import(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "statement.csv"), "1000", "20261201", "20261202");
                Return(Lists());
            }));
        }
    }

    [Fact]
    public void GetExistingReturnsRowsWithoutAccount()
    {
        using (TestServer server = new TestServer())
        {
            server.Write("bank",
                "1\t1000\t20261101\tStationery\t-12.00\t1500.00\t5000\tA\t\t",
                "2\t1000\t20261102\tCourier\t-30.00\t1470.00\t\t\t\t");
            server.SlowChart();
            Assert.Equal(" / Courier", InFreshDomain(() =>
            {
                // Only the stored row with no account comes back as unassigned; the Stationery
                // row, which already has 5000, is in neither list.
                AccountManager.GetExisting("1000");
                // An account that is not in the loaded chart leaves the row where it is
                AccountManager.ManualAssign(AccountManager.Unassigned[0], new ChartOfAccount { AccountNumber = "7777" });
                Return(Lists());
            }));
        }
    }

    [Fact]
    public void LoadAndSaveAgainInOneSession()
    {
        using (TestServer server = new TestServer())
        {
            // One domain runs two rounds of load, assign and save, so the second round sees the
            // state the first one left.
            string result = InFreshDomain(() =>
            {
                Import();
                // GetExisting does not import the statement again
                AccountManager.GetExisting("1000");
                string rows = Lists();
                AssignByHand();
                string saved = Save();
                AccountManager.GetExisting("1000");
                string again = Lists();
                // The second round gives the one remaining row, Bank charges, account 5000 before
                // saving again.
                AccountManager.ManualAssign(AccountManager.Unassigned[0], AccountManager.Accounts["5000"]);
                Return(rows, saved, again, Save());
            });
            // After the first save, GetExisting finds only Bank charges still without an account,
            // and the second save reports 0.
            Assert.Equal(" / Bank charges; Acme Trading payment; Stationery | 3 |  / Bank charges | 0", result);
            Assert.Equal(new[] { "1 Acme Trading payment 2000 M", "2 Stationery 5000 M", "3 Bank charges 5000 M" }, Columns(server.Rows("bank"), 0, 3, 6, 7));
            // Account 2000 is left at -50, and Convert.ToInt32(0.5) bills 0 units; invoice 1 is
            // not posted again
            Assert.Equal(new[] { "1 200.00", "2 0.00" }, Columns(server.Rows("invoice"), 0, 5));
            // The second round adds a unit row of 0 next to the first round's 2.
            Assert.Equal(new[] { "0", "2" }, Columns(server.Rows("unit"), 4));
            Assert.Equal(10, server.Rows("generalledger").Length);
        }
    }

    [Fact]
    public void ChartOfAccountsKeepsTheFirstOfANumber()
    {
        using (TestServer server = new TestServer())
        {
            // Account 1000 appears twice; the expected list keeps the type from its first row and
            // drops the later one.
            server.Write("chartofaccount", "1000\tAsset", "5000\tExpense", "1000\tOther");
            Assert.Equal("1000 Asset, 5000 Expense", InFreshDomain(() =>
            {
                ManualResetEvent refreshed = new ManualResetEvent(false);
                // The handler is attached before the call, and Accounts is read only after
                // ChartAccountRefresh has fired.
                AccountManager.ChartAccountRefresh += (s, e) => refreshed.Set();
                AccountManager.getChartOfAccounts();
                refreshed.WaitOne(30000);
                Return(String.Join(", ", AccountManager.Accounts.Select(a => a.Key + " " + a.Value.AccountType)));
            }));
        }
    }

    [Fact]
    public void SaveWithNothingToSave()
    {
        using (new TestServer())
        {
            Assert.Equal("Nothing to save", InFreshDomain(() => Return(Save())));
        }
    }
}
