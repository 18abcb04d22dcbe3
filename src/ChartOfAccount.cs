using System;
using System.Collections.Generic;
using System.Net;

namespace mitedex
{
    /// <summary>
    /// One account of the chart of accounts, keyed by its number. Select fills ChartOfAccounts
    /// and raises RequestCompleted.
    /// </summary>
    public class ChartOfAccount
    {
        //Data Members
        private string accountnumber = null;
        private string accounttype = null;

        private DataConnection dataconnection;
        private List<ChartOfAccount> chartofaccounts = new List<ChartOfAccount>();

        //Accessors and Mutators
        public string AccountNumber { get { return accountnumber; } set { accountnumber = value; } }
        public string AccountType { get { return accounttype; } set { accounttype = value; } }

        public List<ChartOfAccount> ChartOfAccounts { get { return chartofaccounts; } }

        //Events
        public event UploadStringCompletedEventHandler RequestCompleted;

        //Asynchronous Select Request
        public void Select()
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SelectChartOfAccountCompleted);
            dataconnection.RequestChartOfAccounts(this);
        }

        //Select Completed Event Handler
        void SelectChartOfAccountCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // On failure the list keeps its earlier content.
            if (e.Error == null) { chartofaccounts = Converter.ParseToChartOfAccount(e.Result); }
            RequestCompleted?.Invoke(sender, null);
        }

        //Override ToString
        public override string ToString()
        {
            return Converter.ToRecord(AccountNumber, AccountType);
        }
    }
}
