using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace mitedex
{
    /// <summary>
    /// Reads the data server's replies into records and writes records for it. A record is
    /// U+0002, its fields in a fixed order split by U+001F, then U+0003.
    /// </summary>
    public static class Converter
    {
        //Splits a reply into records and each record into its fields
        private static List<T> Parse<T>(string Data, Func<string[], T> Record)
        {
            List<T> records = new List<T>();
            foreach (string rec in Data.Split('\u0003'))
            {
                if (rec.StartsWith("\u0002")) { records.Add(Record(rec.Substring(1).Split('\u001F'))); }
            }
            return records;
        }

        // An empty field reads back as null, except for strings, which read back as "".
        private static ulong? ToID(string Field)
        {
            return Field == "" ? (ulong?)null : ulong.Parse(Field);
        }

        private static decimal? ToDecimal(string Field)
        {
            return Field == "" ? (decimal?)null : decimal.Parse(Field, CultureInfo.InvariantCulture);
        }

        private static char? ToChar(string Field)
        {
            return Field == "" ? (char?)null : Field[0];
        }

        //Writes one record, an unset field as an empty one and numbers in the invariant culture
        public static string ToRecord(params object[] Fields)
        {
            return "\u0002" + String.Join("\u001F", Fields.Select(f => Convert.ToString(f, CultureInfo.InvariantCulture))) + "\u0003";
        }

        public static List<EnquiryDocumentLink> ParseToEnquiryDocumentLink(string Data)
        {
            return Parse(Data, f => new EnquiryDocumentLink(ToID(f[0]), ToID(f[1]), ToID(f[2]), ToChar(f[3]), f[4], f[5], f[6], f[7], f[8], f[9]));
        }

        public static OperationResult ParseToOperationResult(string Data)
        {
            return Parse(Data, f => new OperationResult(ToID(f[0]), ToID(f[1]), ToID(f[2]), ToID(f[3]), f[4]))[0];
        }

        public static List<Bank> ParseToBank(string Data)
        {
            return Parse(Data, f => new Bank { BankID = ToID(f[0]), AccountType = f[1], BookDate = f[2], Description = f[3], Amount = ToDecimal(f[4]), Balance = ToDecimal(f[5]), AccountReference = f[6], Posted = ToChar(f[7]), BookDateFrom = f[8], BookDateTo = f[9] });
        }

        public static List<BlackList> ParseToBlackList(string Data)
        {
            return Parse(Data, f => new BlackList { BlackListID = ToID(f[0]), Description = f[1] });
        }

        public static List<ChartOfAccount> ParseToChartOfAccount(string Data)
        {
            return Parse(Data, f => new ChartOfAccount { AccountNumber = f[0], AccountType = f[1] });
        }

        public static List<Employer> ParseToEmployer(string Data)
        {
            return Parse(Data, f => new Employer { EmployerID = ToID(f[0]), TradingName = f[1], Reference = f[2], Rate = ToDecimal(f[3]) });
        }

        public static List<GeneralLedger> ParseToGeneralLedger(string Data)
        {
            return Parse(Data, f => new GeneralLedger(ToID(f[0]), f[1], f[2], f[3], ToDecimal(f[4]), f[5], ToID(f[6])));
        }

        public static List<Invoice> ParseToInvoice(string Data)
        {
            return Parse(Data, f => new Invoice(ToID(f[0]), ToID(f[1]), f[2], f[3], f[4], ToDecimal(f[5]), ToChar(f[6]), ToChar(f[7])));
        }
    }
}
