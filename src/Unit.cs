/*
 * Carries units bought by an employer and sends them to the data server. Unit has no public
 * properties, so only the six-argument constructor sets its fields, and ToString writes them as
 * one record. Save posts a list of units in one request. Its handler raises RequestCompleted
 * without reading the reply.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace mitedex
{
    /// <summary>
    /// Units bought by an employer. Save raises RequestCompleted when the server has answered.
    /// </summary>
    public class Unit
    {
        //Data Members
        private ulong? unitid = null;
        private ulong? employerid = null;
        private string unitdate = null;
        private string description = null;
        private decimal? quantity = null;
        private char? unittype = null;

        private DataConnection dataconnection;

        //Events
        public event UploadStringCompletedEventHandler RequestCompleted;

        //Constructors
        public Unit()
        {

        }

        /// <summary>
        /// The argument order is the order ToString writes.
        /// </summary>
        public Unit(ulong? UnitID, ulong? EmployerID, string UnitDate, string Description, decimal? Quantity, char? UnitType)
        {
            unitid = UnitID;
            employerid = EmployerID;
            unitdate = UnitDate;
            description = Description;
            quantity = Quantity;
            unittype = UnitType;
        }

        //Asynchronous Save Pool
        public void Save(List<Unit> Units)
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SaveUnitCompleted);
            dataconnection.SaveUnits(Units);
        }

        //Save Completed Event Handler
        void SaveUnitCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // The sender is the DataConnection and the arguments are null.
            RequestCompleted?.Invoke(sender, null);
        }

        //Override ToString
        public override string ToString()
        {
            // A default-constructed Unit writes six empty fields.
            return Converter.ToRecord(unitid, employerid, unitdate, description, quantity, unittype);
        }
    }
}
