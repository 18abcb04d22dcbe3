/*
 * Holds one invoice and exchanges invoices with the data server. Select posts this instance's
 * fields as the filter record, and its handler replaces Invoices with the parsed reply. Save posts
 * a list and its handler puts the server's OperationResult in Result. Any request error goes into
 * Result's Message. Both handlers set their state before raising RequestCompleted, so listeners
 * can read Invoices or Result from inside the event.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace mitedex
{
    /// <summary>
    /// One invoice to an employer. Reference is the employer's account number. Select fills
    /// Invoices, Save fills Result, and both raise RequestCompleted.
    /// </summary>
    public class Invoice
    {
        //Data Members
        private ulong? invoiceid = null;
        private ulong? employerid = null;
        private string invoicedate = null;
        private string description = null;
        /// <summary>
        /// This starts as "" while the other strings start as null. Both are written as an empty
        /// field, and after a parse every string field comes back as "", never null.
        /// </summary>
        private string reference = "";
        private decimal? amount = null;
        /// <summary>
        /// Only the first character of the field is kept on parse. An empty field reads back as
        /// null.
        /// </summary>
        private char? invoicetype = null;
        private char? posted = null;

        private DataConnection dataconnection;
        /// <summary>
        /// This starts with every count null and an empty Message. A successful select leaves it as
        /// it is, so it can still show the outcome of an earlier request.
        /// </summary>
        private OperationResult operationresult = new OperationResult();
        private List<Invoice> invoices = new List<Invoice>();

        //Accessors and Mutators
        public ulong? InvoiceID { get { return invoiceid; } set { invoiceid = value; } }
        public ulong? EmployerID { get { return employerid; } set { employerid = value; } }
        public string InvoiceDate { get { return invoicedate; } set { invoicedate = value; } }
        public string Description { get { return description; } set { description = value; } }
        public string Reference { get { return reference; } set { reference = value; } }
        public decimal? Amount { get { return amount; } set { amount = value; } }
        public char? InvoiceType { get { return invoicetype; } set { invoicetype = value; } }
        public char? Posted { get { return posted; } set { posted = value; } }

        public OperationResult Result { get { return operationresult; } }
        public List<Invoice> Invoices { get { return invoices; } }

        //Events
        public event UploadStringCompletedEventHandler RequestCompleted;

        //Constructors
        public Invoice()
        {

        }

        /// <summary>
        /// The parameter order matches Converter.ParseToInvoice and ToString.
        /// </summary>
        public Invoice(ulong? InvoiceID, ulong? EmployerID, string InvoiceDate, string Description, string Reference, decimal? Amount, char? InvoiceType, char? Posted)
        {
            invoiceid = InvoiceID;
            employerid = EmployerID;
            invoicedate = InvoiceDate;
            description = Description;
            reference = Reference;
            amount = Amount;
            invoicetype = InvoiceType;
            posted = Posted;
        }

        //Asynchronous Select Request
        public void Select()
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SelectInvoiceCompleted);
            dataconnection.RequestInvoices(this);
        }

        //Asynchronous Save Pool
        public void Save(List<Invoice> Invoices)
        {
            // Each call gets its own connection, so a later request does not remove the handler of
            // one still running.
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SaveInvoiceCompleted);
            dataconnection.SaveInvoices(Invoices);
        }

        //Select Completed Event Handler
        void SelectInvoiceCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // On failure the list keeps its earlier content and Result carries the error.
            if (e.Error == null) { invoices = Converter.ParseToInvoice(e.Result); }
            else { operationresult = new OperationResult(0, 0, 0, null, e.Error.Message); }
            RequestCompleted?.Invoke(sender, null);
        }

        //Save Completed Event Handler
        void SaveInvoiceCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // Converter.ParseToOperationResult takes the first record of the reply, so the reply
            // must hold at least one record. If it holds none, indexing throws before
            // RequestCompleted is raised.
            if (e.Error == null) { operationresult = Converter.ParseToOperationResult(e.Result); }
            else { operationresult = new OperationResult(0, 0, 0, null, e.Error.Message); }
            // The sender is the DataConnection and the arguments are null.
            RequestCompleted?.Invoke(sender, null);
        }

        //Override ToString
        public override string ToString()
        {
            // The fields are written in constructor order. Null fields become empty ones, and the
            // amount is written in the invariant culture.
            return Converter.ToRecord(InvoiceID, EmployerID, InvoiceDate, Description, Reference, Amount, InvoiceType, Posted);
        }
    }
}
