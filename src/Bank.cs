using System;
using System.Collections.Generic;
using System.Net;

namespace mitedex
{
    /// <summary>
    /// One bank statement row. It also holds the list and result filled by the asynchronous
    /// requests it starts. Listeners learn of completion through RequestCompleted.
    /// </summary>
    public class Bank
    {
        //Data Members
        private ulong? bankid = null;
        /// <summary>
        /// The bank's own account number, which the row belongs to.
        /// </summary>
        private string accounttype = null;
        private string bookdate = null;
        private string description = null;
        private decimal? amount = null;
        private decimal? balance = null;
        /// <summary>
        /// The chart account the row is assigned to, "" while it has none.
        /// </summary>
        private string accountreference = "";
        private char? posted = null;
        private string bookdatefrom = null;
        private string bookdateto = null;

        private DataConnection dataconnection;
        private OperationResult operationresult = new OperationResult();
        private List<Bank> banks = new List<Bank>();

        //Accessors and Mutators
        public ulong? BankID { get { return bankid; } set { bankid = value; } }
        public string AccountType { get { return accounttype; } set { accounttype = value; } }
        public string BookDate { get { return bookdate; } set { bookdate = value; } }
        public string Description { get { return description; } set { description = value; } }
        public decimal? Amount { get { return amount; } set { amount = value; } }
        public decimal? Balance { get { return balance; } set { balance = value; } }
        public string AccountReference { get { return accountreference; } set { accountreference = value; } }
        public char? Posted { get { return posted; } set { posted = value; } }
        public string BookDateFrom { get { return bookdatefrom; } set { bookdatefrom = value; } }
        public string BookDateTo { get { return bookdateto; } set { bookdateto = value; } }

        public OperationResult Result { get { return operationresult; } }
        public List<Bank> Banks { get { return banks; } }

        //Events
        public event UploadStringCompletedEventHandler RequestCompleted;

        //Asynchronous Select Request
        public void Select()
        {
            // The request is built from this instance: its set fields are the filter.
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SelectBankCompleted);
            dataconnection.RequestBanks(this);
        }

        //Asynchronous Save Pool
        public void Save(List<Bank> Banks)
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SaveBankCompleted);
            dataconnection.SaveBanks(Banks);
        }

        //Select Completed Event Handler
        void SelectBankCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // On failure the list keeps its earlier content and Result carries the error.
            if (e.Error == null) { banks = Converter.ParseToBank(e.Result); }
            else { operationresult = new OperationResult(0, 0, 0, null, e.Error.Message); }
            RequestCompleted?.Invoke(sender, null);
        }

        //Save Completed Event Handler
        void SaveBankCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null) { operationresult = Converter.ParseToOperationResult(e.Result); }
            else { operationresult = new OperationResult(0, 0, 0, null, e.Error.Message); }
            RequestCompleted?.Invoke(sender, null);
        }

        //Override ToString
        public override string ToString()
        {
            return Converter.ToRecord(BankID, AccountType, BookDate, Description, Amount, Balance, AccountReference, Posted, BookDateFrom, BookDateTo);
        }
    }
}
