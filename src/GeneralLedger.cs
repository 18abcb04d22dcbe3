/*
 * Holds one general ledger line and exchanges such lines with the data server. Select sends this
 * instance's fields as the filter record, and its handler replaces GeneralLedgers with the lines
 * parsed from the reply. Save sends a whole list in one request. Its handler only raises
 * RequestCompleted. Each request builds its own DataConnection, and both handlers report to
 * listeners through the same RequestCompleted event.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace mitedex
{
    /// <summary>
    /// One line of the general ledger. TransactionID is the key of the bank row or invoice the
    /// line was posted for. Select fills GeneralLedgers, and both requests raise RequestCompleted.
    /// </summary>
    public class GeneralLedger
    {
        //Data Members
        private ulong? ledgerid = null;
        private string ledgerdate = null;
        private string accountnumber = null;
        private string description = null;
        private decimal? amount = null;
        private string accounttype = null;
        private ulong? transactionid = null;

        /// <summary>
        /// Each Select or Save replaces this with a new connection, so it holds only the latest
        /// one. Each completion handler stays attached to the connection it was added to.
        /// </summary>
        private DataConnection dataconnection;
        /// <summary>
        /// A successful select assigns a new list rather than filling this one, so a reference
        /// taken from GeneralLedgers earlier keeps the old lines.
        /// </summary>
        private List<GeneralLedger> generalledgers = new List<GeneralLedger>();

        //Accessors and Mutators
        public ulong? LedgerID { get { return ledgerid; } set { ledgerid = value; } }
        public string LedgerDate { get { return ledgerdate; } set { ledgerdate = value; } }
        public string AccountNumber { get { return accountnumber; } set { accountnumber = value; } }
        public string Description { get { return description; } set { description = value; } }
        public decimal? Amount { get { return amount; } set { amount = value; } }
        public string AccountType { get { return accounttype; } set { accounttype = value; } }
        public ulong? TransactionID { get { return transactionid; } set { transactionid = value; } }

        public List<GeneralLedger> GeneralLedgers { get { return generalledgers; } }

        //Events
        public event UploadStringCompletedEventHandler RequestCompleted;

        //Constructors
        public GeneralLedger()
        {

        }

        /// <summary>
        /// The parameter order is the wire order that Converter.ParseToGeneralLedger reads and
        /// ToString writes, so a change here must be made in all three places.
        /// </summary>
        public GeneralLedger(ulong? LedgerID, string LedgerDate, string AccountNumber, string Description, decimal? Amount, string AccountType, ulong? TransactionID)
        {
            ledgerid = LedgerID;
            ledgerdate = LedgerDate;
            accountnumber = AccountNumber;
            description = Description;
            amount = Amount;
            accounttype = AccountType;
            transactionid = TransactionID;
        }

        //Asynchronous Select Request
        public void Select()
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SelectGeneralLedgerCompleted);
            // A default-constructed instance goes out as seven empty fields, because
            // Converter.ToRecord turns each null into an empty string.
            dataconnection.RequestGeneralLedgers(this);
        }

        //Asynchronous Save Pool
        public void Save(List<GeneralLedger> GeneralLedgers)
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SaveGeneralLedgerCompleted);
            // String.Concat joins the records of every line into one body. An empty list posts an
            // empty body.
            dataconnection.SaveGeneralLedgers(GeneralLedgers);
        }

        //Select Completed Event Handler
        void SelectGeneralLedgerCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // On failure the list keeps its earlier content.
            if (e.Error == null) { generalledgers = Converter.ParseToGeneralLedger(e.Result); }
            // The sender is the DataConnection and the event arguments are null, so handlers must
            // not read e.
            RequestCompleted?.Invoke(sender, null);
        }

        //Save Completed Event Handler
        void SaveGeneralLedgerCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // Raised once the server has answered, with null arguments like the select.
            RequestCompleted?.Invoke(sender, null);
        }

        //Override ToString
        public override string ToString()
        {
            // With LedgerID 5, Amount 12.5 and the rest unset, this gives U+0002, then "5",
            // U+001F, "", U+001F, "", U+001F, "", U+001F, "12.5", U+001F, "", U+001F, "", then
            // U+0003. The amount is written in the invariant culture whatever the machine's
            // culture is.
            return Converter.ToRecord(LedgerID, LedgerDate, AccountNumber, Description, Amount, AccountType, TransactionID);
        }
    }
}
