/*
 * Imports bank statement rows from a CSV file and sorts each one to a chart-of-accounts entry or
 * leaves it unassigned. It then saves them with paired general ledger rows and raises invoices and
 * unit purchases for employers whose ledger balance is negative. All state lives in static fields
 * shared by every call. GetExisting or an Import overload starts Select calls, whose
 * RequestCompleted handlers fill the fields and set flags in completed. ManualAssign may then move
 * rows, and Save chains callbacks: bank save, bank ledger rows, CreateInvoices, invoice and unit
 * saves, invoice ledger rows, then SaveCompleted. Several steps sleep until a handler sets its
 * flag, so those handlers must run on another thread.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Net;

namespace mitedex
{
    public static class AccountManager
    {
        private static List<BlackList> blacklist = new List<BlackList>();
        private static List<ChartOfAccount> chartofaccounts = new List<ChartOfAccount>();
        private static Dictionary<string, ChartOfAccount> accounts = new Dictionary<string, ChartOfAccount>();
        /// <summary>
        /// Earlier bank rows of the imported account, returned by getSearch; Assign learns
        /// description-to-account matches from them.
        /// </summary>
        private static List<Bank> searchlist = new List<Bank>();
        /// <summary>
        /// Bank rows already held for the account, filled by getExisting_RequestCompleted; the CSV
        /// rows are matched against them, and GetExisting picks its unposted rows from them.
        /// </summary>
        private static List<Bank> existing = new List<Bank>();
        private static List<Bank> csvbank = new List<Bank>();
        /// <summary>
        /// Rows sent by the last Save; savenew_RequestCompleted walks this same list to build
        /// ledger rows, so it must not change until that handler has run.
        /// </summary>
        private static List<Bank> savelist = new List<Bank>();
        
        /// <summary>
        /// Rows matched to an account by Assign or ManualAssign. Assign only appends, so rows from
        /// several imports gather here until Save empties the list.
        /// </summary>
        private static List<Bank> assigned = new List<Bank>();
        public static List<Bank> Assigned { get { return assigned; } }
        
        /// <summary>
        /// Rows with no account, either blacklisted or with no usable earlier match. They are saved
        /// too, but they get no ledger rows.
        /// </summary>
        private static List<Bank> unassigned = new List<Bank>();
        public static List<Bank> Unassigned { get { return unassigned; } }

        /// <summary>
        /// Rebuilt from empty before each ledger save: first for the bank rows, then for the
        /// invoices.
        /// </summary>
        private static List<GeneralLedger> ledgerentries = new List<GeneralLedger>();
        public static List<GeneralLedger> LedgerEntries{get {return ledgerentries;}}

        /// <summary>
        /// Holds the invoices loaded by getData until CreateInvoices replaces it with the invoices
        /// it builds; saveinvoice_RequestCompleted reads that second list.
        /// </summary>
        private static List<Invoice> invoices = new List<Invoice>();
        private static List<Unit> units = new List<Unit>();

        /// <summary>
        /// Links a chart entry to the employer whose Reference equals that entry's account number;
        /// CreateInvoices bills only these entries.
        /// </summary>
        private static Dictionary<ChartOfAccount, Employer> employeraccounts =
            new Dictionary<ChartOfAccount, Employer>();

        /// <summary>
        /// Completion flags by index: 0 blacklist, 1 existing rows, 2 chart, 3 search, 4 employers,
        /// 5 ledger, 6 invoices. getData swaps in a seven-slot array, and the wait loops read this
        /// field on each pass, so they see the new array.
        /// </summary>
        private static bool[] completed = new bool[6];

        private static BlackList getBlacklist = new BlackList();
        private static ChartOfAccount chartofaccount = new ChartOfAccount();
        /// <summary>
        /// The bank account chosen by AssignBankAccount. The ledger builders use its number for the
        /// bank side and its AccountType, so Save books against whichever account was chosen last.
        /// </summary>
        private static ChartOfAccount account = new ChartOfAccount();
        private static Employer employer = new Employer();
        /// <summary>
        /// Kept between calls. The Import overloads set its AccountType, and Assign reuses it as
        /// the filter for earlier records.
        /// </summary>
        private static Bank getSearch = new Bank();
        private static Bank getExisting = new Bank();
        private static GeneralLedger ledger = new GeneralLedger();
        private static Invoice invoice = new Invoice();
        private static Unit unit = new Unit();

        private static string bankaccount = "";
        private static string filepath = "";
        /// <summary>
        /// Tells the blacklist, existing and chart handlers whether to call BeginImport (Import) or
        /// only record their data (GetExisting).
        /// </summary>
        private static AccountRequest requesttype = AccountRequest.GetExisting;

        public static List<ChartOfAccount> ChartOfAccounts
        { 
            get 
            { 
                return chartofaccounts; 
            } 
        }

        /// <summary>
        /// Keyed by account number. When two chart entries share a number, the first one loaded
        /// stays.
        /// </summary>
        public static Dictionary<string,ChartOfAccount> Accounts
        {
            get
            {
                return accounts;
            }
        }

        /// <summary>
        /// Returns at once. The import itself runs inside whichever of the three load handlers
        /// completes last, and ImportComplete reports its end.
        /// </summary>
        public static void Import(string FilePath, string BankAccount)
        {
            getSearch.AccountType = BankAccount;
            bankaccount = BankAccount;
            filepath = FilePath;
            getExisting = new Bank();
            // In Import mode, each select handler calls BeginImport, and that starts the import.
            // The other overloads set GetExisting mode, so that an earlier Import is not run again.
            requesttype = AccountRequest.Import;

            getData();
        }

        /// <summary>
        /// Blocking import limited to a book-date range. It reads the CSV while the loads run,
        /// waits for them, and matches the new rows against the existing rows in that range. Unlike
        /// the two-argument Import, it never raises ImportComplete.
        /// </summary>
        public static void Import(string FilePath, string BankAccount, string DateFrom, string DateTo)
        {
            getSearch.AccountType = BankAccount;
            requesttype = AccountRequest.GetExisting;
            getData(DateFrom, DateTo);

            //reading frm csvfile
            List<Bank> NewRecords = CSV.ReadCSV(FilePath, BankAccount);
            // Waits only for the blacklist, existing rows and chart; the employer and invoice
            // loads may still be running when matching starts.
            while(!(completed[0] && completed[1] && completed[2]))
            {
                System.Threading.Thread.Sleep(1000);
            }

            if (AssignBankAccount(BankAccount))
            {
                Assign(CSV.Match(existing, NewRecords));
            }
        }

        /// <summary>
        /// Reloads only the chart, through a separate handler that rebuilds Accounts and raises
        /// ChartAccountRefresh instead of touching the completion flags.
        /// </summary>
        public static void getChartOfAccounts()
        {
            chartofaccount = new ChartOfAccount();
            chartofaccount.RequestCompleted +=
                new UploadStringCompletedEventHandler(chartofaccount_Refresh_RequestCompleted);
            chartofaccount.Select();
        }

        /// <summary>
        /// Reloads everything for one bank account and blocks until the blacklist, existing rows
        /// and chart are in. It then runs only the existing rows that are not yet posted back
        /// through Assign. If the account number is not in the chart, nothing is assigned.
        /// </summary>
        public static void GetExisting(string BankAccount)
        {
            getExisting = new Bank();
            getExisting.AccountType = BankAccount;
            requesttype = AccountRequest.GetExisting;
            getData();

            while (!(completed[0] && completed[1] && completed[2]))
            {
                System.Threading.Thread.Sleep(1000);
            }

            if (AssignBankAccount(BankAccount))
            {
                Console.WriteLine("Bank Account {0} assigned.", BankAccount);
                List<Bank> Unposted = new List<Bank>();
                if (existing.Count > 0)
                {
                    foreach (Bank bnk in existing)                    {
                        // Picks rows with an empty reference whose Posted flag is neither 'A'
                        // (auto-assigned) nor 'M' (manual), which are the two flags Assign and
                        // ManualAssign set.
                        if (bnk.AccountReference == "" 
                            && (bnk.Posted != 'A' && bnk.Posted != 'M'))
                        {
                            Unposted.Add(bnk);
                        }
                    }
                }

                Assign(Unposted);
            }
        }

        /// <summary>
        /// Does nothing unless the row is still unassigned and the chart entry is in the loaded
        /// chart, both checked with List.Contains. A moved row gets the 'M' flag, so the later
        /// ledger step books it like an auto-assigned one.
        /// </summary>
        public static void ManualAssign(Bank Bank, ChartOfAccount ChartOfAccount)
        {
            if (unassigned.Contains(Bank) && chartofaccounts.Contains(ChartOfAccount))
            {
                unassigned.Remove(Bank);
                Bank.AccountReference = ChartOfAccount.AccountNumber;
                Bank.Posted = 'M';
                assigned.Add(Bank);
            }
        }

        public static event EventHandler ImportComplete;
        public static event EventHandler ChartAccountRefresh;
        
        /// <summary>
        /// Sends assigned and unassigned rows in one list. The save's handler then drives the
        /// ledger, invoice and unit saves in turn, and SaveCompleted reports the end.
        /// </summary>
        public static void Save()
        {
            savelist = new List<Bank>();

            if (assigned.Count > 0) { savelist.AddRange(assigned); }
            if (unassigned.Count > 0) { savelist.AddRange(unassigned); }
            // The rows go to the server now, so a later Save does not insert them again.
            assigned = new List<Bank>();
            unassigned = new List<Bank>();
            getExisting = new Bank();
            getExisting.RequestCompleted 
                += new UploadStringCompletedEventHandler(savenew_RequestCompleted);
            getExisting.Save(savelist);
        }

        /// <summary>
        /// Public delegate field, not an event: a plain assignment from outside replaces every
        /// earlier subscriber. It gets either "Nothing to save" or the bank save's inserted-row
        /// count as text.
        /// </summary>
        public static AccountSaveCompleted SaveCompleted;
        
        /// <summary>
        /// Each of the three load handlers calls this. Only the call that finds all three flags set
        /// goes on, so the import waits for the last of the loads. ImportComplete is raised only
        /// when the bank account exists in the chart.
        /// </summary>
        private static void BeginImport()
        {
            
            if (completed[0] && completed[1] && completed[2])
            {
                Console.WriteLine("Complete...\nImporting...");
                List<Bank> NewRecords = CSV.ReadCSV(filepath, bankaccount);

                if (AssignBankAccount(bankaccount))
                {
                    Console.WriteLine("Existing Records: {0}\nNew Records: {1}",
                        existing.Count, NewRecords.Count);
                    Assign(CSV.Match(existing, NewRecords));
                    Console.WriteLine("Import Complete.");
                    ImportComplete?.Invoke(null, null);
                }
            }
        }

        /// <summary>
        /// Sets the account field as a side effect. When the number is unknown, it returns false
        /// and leaves account as it was.
        /// </summary>
        private static bool AssignBankAccount(string BankAccount)
        {
            bool success = false;
            if (accounts.ContainsKey(BankAccount))
            {
                account = accounts[BankAccount];
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Starts five loads at once; the handlers finish in any order and record their own flag.
        /// Handlers are attached before each Select, so a fast reply is not missed. The employer
        /// handler waits on the chart flag itself.
        /// </summary>
        private static void getData()
        {
            // Swaps in a new array, so no flag from an earlier load counts for this one.
            completed = new bool[7];
            // Fresh instances, so that no handler from an earlier load or save runs again.
            // getExisting is renewed by the callers, before they set its filter.
            getBlacklist = new BlackList();
            chartofaccount = new ChartOfAccount();
            employer = new Employer();
            invoice = new Invoice();

            getBlacklist.RequestCompleted
                += new UploadStringCompletedEventHandler(getBlacklist_RequestCompleted);
            chartofaccount.RequestCompleted
                += new UploadStringCompletedEventHandler(chartofaccount_RequestCompleted);
            getExisting.RequestCompleted
                += new UploadStringCompletedEventHandler(getExisting_RequestCompleted);
            employer.RequestCompleted
                += new UploadStringCompletedEventHandler(employer_RequestCompleted);
            invoice.RequestCompleted
                += new UploadStringCompletedEventHandler(invoice_RequestCompleted);

            getBlacklist.Select();
            chartofaccount.Select();
            getExisting.Select();
            employer.Select();
            invoice.Select();

            Console.WriteLine("Selecting Data...");
        }

        /// <summary>
        /// Same loads as getData, but getExisting is renewed here and limited to the given book
        /// dates.
        /// </summary>
        private static void getData(string DateFrom, string DateTo)
        {
            completed = new bool[7];
            getBlacklist = new BlackList();
            chartofaccount = new ChartOfAccount();
            getExisting = new Bank();
            employer = new Employer();
            invoice = new Invoice();

            getExisting.BookDateFrom = DateFrom;
            getExisting.BookDateTo = DateTo;

            getBlacklist.RequestCompleted
                += new UploadStringCompletedEventHandler(getBlacklist_RequestCompleted);
            chartofaccount.RequestCompleted
                += new UploadStringCompletedEventHandler(chartofaccount_RequestCompleted);
            getExisting.RequestCompleted
                += new UploadStringCompletedEventHandler(getExisting_RequestCompleted);
            employer.RequestCompleted
                += new UploadStringCompletedEventHandler(employer_RequestCompleted);
            invoice.RequestCompleted
                += new UploadStringCompletedEventHandler(invoice_RequestCompleted);

            getBlacklist.Select();
            chartofaccount.Select();
            getExisting.Select();
            employer.Select();
            invoice.Select();
        }

        /// <summary>
        /// Runs inside the ledger-save callback. It reads the whole general ledger, sums it by
        /// account number, and for each employer account with a negative sum builds one invoice and
        /// one unit purchase at today's date. It then saves both lists on fresh instances.
        /// </summary>
        private static void CreateInvoices()
        {
            ledger = new GeneralLedger();
            ledger.RequestCompleted += new UploadStringCompletedEventHandler(ledger_RequestCompleted);
            // Cleared after the handler is attached and before Select, so the wait below cannot
            // end on an earlier load's flag.
            completed[5] = false;
            ledger.Select();
            // Example: a call on 5 March 2024 gives "20240305".
            string invdate = DateTime.Now.ToString("yyyyMMdd");
            Console.WriteLine("set invoice date '{0}'", invdate);
            // Only this save's invoices and units are sent, so that earlier ones are neither
            // saved nor posted again.
            invoices = new List<Invoice>();
            units = new List<Unit>();

            while (!completed[5]) { System.Threading.Thread.Sleep(1000); }
            
            // Net balance per account. Example: rows of 300 and -500 on one account give -200.
            Dictionary<string, decimal> LedgerBalance = new Dictionary<string, decimal>();
            Console.WriteLine("assigning balances...");
            if (ledger.GeneralLedgers.Count > 0)
            {
                foreach (GeneralLedger lg in ledger.GeneralLedgers)
                {
                    Console.WriteLine("Assigning ledger {0} R {1} ...", lg.AccountNumber, lg.Amount);
                    if (LedgerBalance.ContainsKey(lg.AccountNumber))
                    {
                        Console.Write("Append entry {0} with R {1}",
                            lg.AccountNumber, lg.Amount);
                        LedgerBalance[lg.AccountNumber] += lg.Amount.Value;
                        Console.WriteLine(" > Total: R {0}", LedgerBalance[lg.AccountNumber]);
                    }
                    else 
                    {
                        Console.WriteLine("Creating entry {0} with starting balance: R {1}",
                            lg.AccountNumber, lg.Amount);
                        LedgerBalance.Add(lg.AccountNumber, lg.Amount.Value); 
                    }
                }
                
                if (employeraccounts.Count > 0)
                {
                    foreach (var acc in employeraccounts)
                    {
                        Console.WriteLine("viewing account {0}", acc.Key.AccountNumber);
                        if (LedgerBalance.ContainsKey(acc.Key.AccountNumber))
                        {
                            // Only accounts in debt are billed; a zero or positive balance gets no
                            // invoice.
                            if (LedgerBalance[acc.Key.AccountNumber] < 0)
                            {
                                Console.Write(acc.Value.TradingName);
                                decimal ivval =
                                    LedgerBalance[acc.Key.AccountNumber] * -1;

                                // Convert.ToInt32 rounds the decimal to the nearest whole number,
                                // with halves going to the even one. Example: balance -370 at Rate
                                // 100 gives 3.7, so 4 units and an amount of 400; -250 gives 2.5,
                                // so 2 units and 200; -40 gives 0 units and a zero invoice. A Rate
                                // of zero throws DivideByZeroException.
                                var quantity = Convert.ToInt32(ivval / acc.Value.Rate);
                                var invamount = acc.Value.Rate * quantity;
                                // This local invoice hides the static field of the same name
                                // inside the loop; the field is replaced only after the loop.
                                var invoice = new Invoice(null,
                                    acc.Value.EmployerID,
                                    invdate, "Subsciption Fees",
                                     acc.Key.AccountNumber,
                                     invamount,
                                     '1', 'A');
                                // The whole list is passed to Save.
                                invoices.Add(invoice);
                                Console.WriteLine(": {0} Unit(s) with R {1}", quantity, invamount);
                                var unit = new Unit(null, acc.Value.EmployerID,
                                    invdate, "Units Bought", quantity, 'B');
                                units.Add(unit);
                            }
                        }
                    }
                }
            }
            else
            {
                Console.WriteLine("Ledgers: " + ledger.GeneralLedgers.Count);
                //Ledger list returned empty
            }
            
            // Both saves start without waiting on each other; only the invoice save's handler
            // carries the chain on to SaveCompleted.
            invoice = new Invoice();
            invoice.RequestCompleted += new UploadStringCompletedEventHandler(saveinvoice_RequestCompleted);
            unit = new Unit();
            unit.RequestCompleted += new UploadStringCompletedEventHandler(unit_RequestCompleted);
            Console.Write("Saving invoices ");
            invoice.Save(invoices);
            unit.Save(units);
        }

        private static void unit_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            Console.WriteLine("units saved.");
        }

        /// <summary>
        /// Stores the blacklist and, in Import mode, tries to start the import.
        /// </summary>
        private static void getBlacklist_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            blacklist = getBlacklist.BlackLists;
            completed[0] = true;

            switch (requesttype)
            {
                case AccountRequest.Import:
                    BeginImport();
                    break;
                case AccountRequest.GetExisting:

                default:
                    break;
            }
        }

        /// <summary>
        /// Stores the existing rows and, in Import mode, tries to start the import.
        /// </summary>
        private static void getExisting_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            existing = getExisting.Banks;
            completed[1] = true;

            switch (requesttype)
            {
                case AccountRequest.Import:
                    BeginImport();
                    break;
                case AccountRequest.GetExisting:

                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds Accounts from the fresh chart with first-wins on duplicate numbers. Only then
        /// does it set flag 2, which releases the employer handler and the wait loops.
        /// </summary>
        private static void chartofaccount_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            chartofaccounts = chartofaccount.ChartOfAccounts;
            accounts.Clear();

            if (chartofaccounts.Count > 0)
            {
                foreach (ChartOfAccount acc in chartofaccounts)
                {
                    if (!accounts.ContainsKey(acc.AccountNumber)) 
                    {
                        Console.WriteLine("Adding Account: " + acc.AccountNumber); 
                        accounts.Add(acc.AccountNumber, acc); 
                    }
                }
            }

            completed[2] = true;

            switch (requesttype)
            {
                case AccountRequest.Import:
                    BeginImport();
                    break;
                case AccountRequest.GetExisting:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Same rebuild as chart_RequestCompleted, but no flag is set and no import starts.
        /// </summary>
        private static void chartofaccount_Refresh_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            chartofaccounts = chartofaccount.ChartOfAccounts;
            accounts.Clear();

            if (chartofaccounts.Count > 0)
            {
                foreach (ChartOfAccount acc in chartofaccounts)
                {
                    if (!accounts.ContainsKey(acc.AccountNumber))
                    {
                        Console.WriteLine("Adding Account: " + acc.AccountNumber);
                        accounts.Add(acc.AccountNumber, acc);
                    }
                }
            }

            ChartAccountRefresh?.Invoke(null, null);
        }

        /// <summary>
        /// Flag 3 releases the wait inside Assign.
        /// </summary>
        private static void getSearch_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            searchlist = getSearch.Banks;
            completed[3] = true;
        }

        private static void employer_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Employers are linked only when their Reference equals a loaded account number, so
            // this waits for the chart, and links anew on each load. Dictionary.Add throws
            // ArgumentException if two employers map to the same chart entry.
            while (!completed[2]) { System.Threading.Thread.Sleep(100); }
            employeraccounts.Clear();
            if (accounts.Count > 0 && employer.Employers.Count > 0)
            {
                foreach (KeyValuePair<ulong, Employer> emp in employer.Employers)
                {
                    if (accounts.ContainsKey(emp.Value.Reference))
                    {
                        employeraccounts.Add(accounts[emp.Value.Reference], emp.Value);
                    }
                }
            }

            completed[4] = true;
        }

        /// <summary>
        /// Prints the loaded ledger rows. Flag 5 releases the wait in CreateInvoices.
        /// </summary>
        private static void ledger_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            Console.WriteLine("{0} ledgers found", ledger.GeneralLedgers.Count);
            if (ledger.GeneralLedgers.Count > 0)
            { 
                foreach (GeneralLedger lg in ledger.GeneralLedgers) { Console.Write(lg.ToString()); }
            }

            completed[5] = true;
        }

        /// <summary>
        /// Flag 6 is set here but never waited on.
        /// </summary>
        private static void invoice_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            invoices = invoice.Invoices;
            completed[6] = true;
        }

        /// <summary>
        /// Builds ledger pairs for every saved row that has an account and the 'A' or 'M' flag. New
        /// rows take IDs counted up from the reported insert ID; rows already stored keep their own
        /// BankID. An empty save ends the chain at once.
        /// </summary>
        private static void savenew_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if (savelist.Count > 0)
            {
                ledgerentries = new List<GeneralLedger>();
                // Example: InsertID 100 with two qualifying new rows gives them keys 100 and 101.
                // The key advances only for new rows that get ledger rows, not for unassigned new
                // rows.
                ulong insertkey = getExisting.Result.InsertID.Value;

                foreach (var entry in savelist)
                {
                    // A null BankID marks a row that was new in this save.
                    if (entry.BankID == null)
                    {
                        bool hasaccref = entry.AccountReference != "";
                        bool isposted = entry.Posted == 'A' || entry.Posted == 'M';
                        if (hasaccref && isposted)
                        {
                            CreateLedgerEntries(entry, insertkey);
                            insertkey += 1;
                        }
                    }
                    else
                    {
                        bool hasaccref = entry.AccountReference != "";
                        bool isposted = entry.Posted == 'A' || entry.Posted == 'M';
                        if (hasaccref && isposted)
                        {
                            CreateLedgerEntries(entry);
                        }
                    }
                }
                //Ledger save part
                ledger = new GeneralLedger();
                ledger.RequestCompleted += new UploadStringCompletedEventHandler(ledgersave_RequestCompleted);
                ledger.Save(ledgerentries);
            }
            else
            {
                // Nothing was sent, so no ledger or invoice step runs.
                SaveCompleted?.Invoke("Nothing to save");
            }
        }

        private static void ledgersave_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            CreateInvoices();
        }

        /// <summary>
        /// Reports the inserted-row count of the earlier bank save, not of the ledger or invoice
        /// saves.
        /// </summary>
        private static void ledgerinvoicesave_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            SaveCompleted?.Invoke(getExisting.Result.RowsInserted.ToString());
        }

        private static void saveinvoice_RequestCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            Console.WriteLine("[Done]");

            // Same pattern as savenew_RequestCompleted: new invoices get keys counted from the
            // invoice save's InsertID, stored ones keep InvoiceID, and the resulting pairs are
            // saved before SaveCompleted.
            if (invoices.Count > 0)
            {
                ledgerentries = new List<GeneralLedger>();
                // Example: InsertID 40 with three qualifying new invoices gives 40, 41 and 42.
                ulong insertkey = invoice.Result.InsertID.Value;

                foreach (var entry in invoices)
                {
                    if (entry.InvoiceID == null)
                    {
                        bool hasaccref = entry.Reference != "";
                        bool isposted = entry.Posted == 'A' || entry.Posted == 'M';

                        if (hasaccref && isposted)
                        {
                            CreateLedgerEntries(entry, insertkey);
                            insertkey += 1;
                        }
                    }
                    else
                    {
                        bool hasaccref = entry.Reference != "";
                        bool isposted = entry.Posted == 'A' || entry.Posted == 'M';

                        if (hasaccref && isposted)
                        {
                            CreateLedgerEntries(entry);
                        }
                    }
                }

                //Ledger save part
                ledger = new GeneralLedger();
                ledger.RequestCompleted += new UploadStringCompletedEventHandler(ledgerinvoicesave_RequestCompleted);
                Console.Write("Saving {0} General Ledger entrie(s)", ledgerentries.Count);
                ledger.Save(ledgerentries);
            }
            else
            {
                // No invoices were built, so the chain ends here with the bank save's count.
                Console.WriteLine("Invoices: " + invoices.Count);
                //invoice list returned empty
                SaveCompleted?.Invoke(getExisting.Result.RowsInserted.ToString());
            }
        }

        /// <summary>
        /// Books a stored bank row as a pair that nets to zero. Example: Amount 500 on reference
        /// 4000, imported into account 1000: 4000 gets -500 and 1000 gets +500, both tagged with
        /// the BankID. Rows without the 'A' or 'M' flag or without a BankID get nothing.
        /// </summary>
        private static void CreateLedgerEntries(Bank Bank)
        {
            if (Bank.Posted == 'A' || Bank.Posted == 'M')
            {
                if (Bank.BankID != null)
                {
                    GeneralLedger GenLeg =
                        new GeneralLedger(null, Bank.BookDate, Bank.AccountReference, Bank.Description,
                            -1m * Bank.Amount, account.AccountType, Bank.BankID);
                    GeneralLedger GenLeg2 =
                        new GeneralLedger(null, Bank.BookDate,
                            account.AccountNumber, Bank.Description, Bank.Amount, account.AccountType,
                            Bank.BankID);
                    Console.WriteLine("Create leg entries for bank id = {0}", Bank.BankID);
                    ledgerentries.Add(GenLeg); ledgerentries.Add(GenLeg2);
                }
            }
        }

        /// <summary>
        /// Pair for a stored invoice: "Invoice #" plus its ID gets the negated amount, and the
        /// invoice's Reference gets the amount. The type comes from the current bank account.
        /// </summary>
        private static void CreateLedgerEntries(Invoice Invoice)
        {
            if (Invoice.Posted == 'A' || Invoice.Posted == 'M')
            {
                if (Invoice.InvoiceID != null)
                {
                    GeneralLedger GenLeg =
                        new GeneralLedger(null, Invoice.InvoiceDate, "Invoice #" + Invoice.InvoiceID.ToString(),
                            Invoice.Description,
                            -1m * Invoice.Amount, account.AccountType, Invoice.InvoiceID);
                    GeneralLedger GenLeg2 =
                        new GeneralLedger(null, Invoice.InvoiceDate,
                            Invoice.Reference, Invoice.Description, Invoice.Amount, account.AccountType,
                            Invoice.InvoiceID);
                    ledgerentries.Add(GenLeg); ledgerentries.Add(GenLeg2);
                }
            }
        }

        /// <summary>
        /// Same pair as above, but the caller's insert key replaces the InvoiceID in the label and
        /// the link.
        /// </summary>
        private static void CreateLedgerEntries(Invoice Invoice, ulong? InsertID)
        {
            if (Invoice.Posted == 'A' || Invoice.Posted == 'M')
            {
                if (InsertID != null)
                {
                    GeneralLedger GenLeg =
                        new GeneralLedger(null, Invoice.InvoiceDate, "Invoice #" + InsertID.ToString(),
                            Invoice.Description,
                            -1m * Invoice.Amount, account.AccountType, InsertID);
                    GeneralLedger GenLeg2 =
                        new GeneralLedger(null, Invoice.InvoiceDate,
                            Invoice.Reference, Invoice.Description, Invoice.Amount, account.AccountType,
                            InsertID);
                    ledgerentries.Add(GenLeg); ledgerentries.Add(GenLeg2);
                }
            }
        }

        /// <summary>
        /// Same pair as the BankID version, but keyed by the caller's insert key and with a null
        /// account type.
        /// </summary>
        private static void CreateLedgerEntries(Bank Bank, ulong? InsertID)
        {
            if (Bank.Posted == 'A' || Bank.Posted == 'M')
            {
                if (InsertID != null)
                {
                    GeneralLedger GenLeg =
                        new GeneralLedger(null, Bank.BookDate, Bank.AccountReference, Bank.Description,
                            -1m * Bank.Amount, null, InsertID);
                    GeneralLedger GenLeg2 =
                        new GeneralLedger(null, Bank.BookDate,
                            account.AccountNumber, Bank.Description, Bank.Amount, null,
                            InsertID);
                    Console.WriteLine("Create leg entries for bank id = {0}", InsertID);
                    ledgerentries.Add(GenLeg); ledgerentries.Add(GenLeg2);
                }
            }
        }

        /// <summary>
        /// Sorts rows into assigned or unassigned. A row whose trimmed description equals a
        /// blacklist entry goes to unassigned. A row matching an earlier record of this account
        /// that has a known reference takes that reference with flag 'A'. Every other row goes to
        /// unassigned. It blocks until the search for earlier records returns.
        /// </summary>
        private static void Assign(List<Bank> ValidEntries)
        {
            Console.WriteLine("Bank records parsed: {0}", ValidEntries.Count);
            if (ValidEntries.Count > 0)
            {
                foreach (Bank bnk in ValidEntries)
                {
                    Console.WriteLine("{0} {1} {2} {3}", bnk.BookDate, bnk.Description,
                        bnk.Amount, bnk.Balance);
                }
            }

            Console.WriteLine("Searching for previous bank records...");
            // getSearch lives on between calls, so its handler is taken off before it is added again.
            getSearch.RequestCompleted
                -= new UploadStringCompletedEventHandler(getSearch_RequestCompleted);
            getSearch.RequestCompleted
                += new UploadStringCompletedEventHandler(getSearch_RequestCompleted);
            // Cleared before Select so the wait below cannot pass on a flag from an earlier
            // search.
            completed[3] = false;
            getSearch.Select();
            while (!completed[3]) { System.Threading.Thread.Sleep(1000); }

            Console.WriteLine("Scanning blacklist items...");
            List<Bank> scanlist = new List<Bank>();
            // With an empty blacklist, scanlist becomes the very same list object as ValidEntries,
            // not a copy.
            if (blacklist.Count > 0)
            {
                foreach (Bank bnk in ValidEntries)
                {
                    bool result = true;
                    foreach (BlackList bl in blacklist)
                    {
                        // String.Compare with no options is case-sensitive and culture-aware, and
                        // it matches only after both sides are trimmed, so "Rent " matches "Rent"
                        // but "rent" does not.
                        if (0 == String.Compare(bl.Description.Trim(), bnk.Description.Trim()))
                        {
                            result = false; unassigned.Add(bnk);
                            break;
                        }
                    }

                    if (result) { scanlist.Add(bnk); }
                }
            }
            else { scanlist = ValidEntries; }

            Console.WriteLine("Assigning bank records...");
            // With no earlier records there is nothing to learn from, so every row that passed the
            // blacklist goes to unassigned.
            if (searchlist.Count > 0)
            {
                foreach (Bank bnk in scanlist)
                {
                    bool isassigned = false;
                    foreach (Bank srch in searchlist)
                    {
                        if (0 == String.Compare(srch.Description.Trim(), bnk.Description.Trim()))
                        {
                            // An earlier match counts only when its reference is in the current
                            // chart. Otherwise the search goes on to the next earlier record, and
                            // the first usable match wins.
                            if (accounts.ContainsKey(srch.AccountReference)) 
                            {
                                bnk.AccountReference = srch.AccountReference;
                                bnk.Posted = 'A';
                                assigned.Add(bnk);
                                isassigned = true; break;
                            }
                        }
                    }

                    if (!isassigned) { unassigned.Add(bnk); }
                }
            }
            else
            {
                foreach (var bnk in scanlist) { unassigned.Add(bnk); }
            }
        }
    }
}
