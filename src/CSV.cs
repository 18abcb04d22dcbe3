using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace mitedex
{
    /// <summary>
    /// Reads a bank statement file, one transaction a line: BookDate,Description,Amount,Balance
    /// with the date as yyyyMMdd and invariant decimals.
    /// </summary>
    public static class CSV
    {
        public static List<Bank> ReadCSV(string FilePath, string BankAccount)
        {
            List<Bank> records = new List<Bank>();
            foreach (string line in File.ReadAllLines(FilePath).Where(l => l.Trim() != ""))
            {
                string[] field = line.Split(',');
                records.Add(new Bank
                {
                    AccountType = BankAccount,
                    BookDate = field[0],
                    Description = field[1],
                    Amount = decimal.Parse(field[2], CultureInfo.InvariantCulture),
                    Balance = decimal.Parse(field[3], CultureInfo.InvariantCulture)
                });
            }
            return records;
        }

        //Keeps the new records that no existing row repeats
        public static List<Bank> Match(List<Bank> existing, List<Bank> NewRecords)
        {
            return NewRecords.Where(bnk => !existing.Any(old => old.AccountType == bnk.AccountType && old.BookDate == bnk.BookDate
                && old.Description == bnk.Description && old.Amount == bnk.Amount && old.Balance == bnk.Balance)).ToList();
        }
    }
}
