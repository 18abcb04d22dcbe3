using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace mitedex
{
    /// <summary>
    /// One employer that is billed by units. Reference is the employer's account number in the
    /// chart, and Rate the price of one unit. Select fills Employers and raises RequestCompleted.
    /// </summary>
    public class Employer
    {
        //Data Members
        private ulong? employerid = null;
        private string tradingname = null;
        private string reference = null;
        private decimal? rate = null;

        private DataConnection dataconnection;
        private Dictionary<ulong, Employer> employers = new Dictionary<ulong, Employer>();

        //Accessors and Mutators
        public ulong? EmployerID { get { return employerid; } set { employerid = value; } }
        public string TradingName { get { return tradingname; } set { tradingname = value; } }
        public string Reference { get { return reference; } set { reference = value; } }
        public decimal? Rate { get { return rate; } set { rate = value; } }

        /// <summary>
        /// Keyed by EmployerID.
        /// </summary>
        public Dictionary<ulong, Employer> Employers { get { return employers; } }

        //Events
        public event UploadStringCompletedEventHandler RequestCompleted;

        //Asynchronous Select Request
        public void Select()
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SelectEmployerCompleted);
            dataconnection.RequestEmployers(this);
        }

        //Select Completed Event Handler
        void SelectEmployerCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // On failure the dictionary keeps its earlier content.
            if (e.Error == null) { employers = Converter.ParseToEmployer(e.Result).ToDictionary(emp => emp.EmployerID.Value); }
            RequestCompleted?.Invoke(sender, null);
        }

        //Override ToString
        public override string ToString()
        {
            return Converter.ToRecord(EmployerID, TradingName, Reference, Rate);
        }
    }
}
