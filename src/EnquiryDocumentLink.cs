/*
 * Holds one link between an enquiry and a document (IDs, phase, details, a link date and a date
 * range) and sends select, save and delete requests for such links through DataConnection. Each
 * request method creates a fresh DataConnection, attaches the matching completion handler and then
 * starts the request. When the UploadStringCompleted reply arrives, the handler stores parsed
 * links or an OperationResult on this instance and raises RequestCompleted. The event carries null
 * arguments, so callers subscribe before calling and then read Result or EnquiryDocumentLinks.
 * ToString produces the delimited record form of the ten fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Net;

namespace mitedex
{
    /// <summary>
    /// One instance serves both as the record and as the request object, and the instance that
    /// starts a call is the one that receives its outcome.
    /// </summary>
    public class EnquiryDocumentLink
    {
        //Data Members
        private ulong? linkid = null;
        private ulong? enquiryid = null;
        private ulong? documentid = null;
        /// <summary>
        /// A single nullable character; when null, ToString writes nothing for this field.
        /// </summary>
        private char? phase = null;
        private string details = "";
        private string linkdate = null;
        /// <summary>
        /// The three date values are kept as plain strings and are never parsed in this class; a
        /// null date is written as an empty field by ToString.
        /// </summary>
        private string linkdatefrom = null;
        private string linkdateto = null;
        private string enquirycollection = "";
        private string documentcollection = "";

        /// <summary>
        /// Replaced on every Select, Save or Delete call, so only the latest connection is held
        /// here; each handler stays attached to the connection it was added to.
        /// </summary>
        private DataConnection dataconnection;

        /// <summary>
        /// Starts as a default OperationResult; a completed Save or Delete replaces it with the
        /// parsed reply, and any call replaces it when the transfer reports an error.
        /// </summary>
        private OperationResult operationresult = new OperationResult();
        /// <summary>
        /// A successful Select replaces this whole list, so a reference taken earlier from
        /// EnquiryDocumentLinks keeps the old contents.
        /// </summary>
        private List<EnquiryDocumentLink> enquirydocumentlinks = new List<EnquiryDocumentLink>();

        //Accessors and Mutators
        public ulong? LinkID
        {
            get { return linkid; }
            set { linkid = value; }
        }

        public ulong? EnquiryID
        {
            get { return enquiryid; }
            set { enquiryid = value; }
        }

        public ulong? DocumentID
        {
            get { return documentid; }
            set { documentid = value; }
        }

        public char? Phase
        {
            get { return phase; }
            set { phase = value; }
        }

        public string Details
        {
            get { return details; }
            set { details = value; }
        }

        public string LinkDate
        {
            get { return linkdate; }
            set { linkdate = value; }
        }

        public string LinkDateFrom
        {
            get { return linkdatefrom; }
            set { linkdatefrom = value; }
        }

        public string LinkDateTo
        {
            get { return linkdateto; }
            set { linkdateto = value; }
        }

        public string EnquiryCollection
        {
            get { return enquirycollection; }
            set { enquirycollection = value; }
        }

        public string DocumentCollection
        {
            get { return documentcollection; }
            set { documentcollection = value; }
        }

        public OperationResult Result
        {
            get { return operationresult; }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller that changes it changes what this instance
        /// holds until the next successful Select.
        /// </summary>
        public List<EnquiryDocumentLink> EnquiryDocumentLinks
        {
            get { return enquirydocumentlinks; }
        }

        //Events
        public event UploadStringCompletedEventHandler RequestCompleted;

        //Constructors
        public EnquiryDocumentLink()
        {

        }

        /// <summary>
        /// Each longer constructor sets one more field, in property order; fields not passed keep
        /// their defaults: null for the IDs, phase and dates, and empty strings for details and
        /// both collections.
        /// </summary>
        public EnquiryDocumentLink(ulong? LinkID)
        {
            linkid = LinkID;
        }

        public EnquiryDocumentLink(ulong? LinkID, ulong? EnquiryID)
        {
            linkid = LinkID;
            enquiryid = EnquiryID;
        }

        public EnquiryDocumentLink(ulong? LinkID, ulong? EnquiryID, ulong? DocumentID)
        {
            linkid = LinkID;
            enquiryid = EnquiryID;
            documentid = DocumentID;
        }

        public EnquiryDocumentLink(ulong? LinkID, ulong? EnquiryID, ulong? DocumentID, char? Phase)
        {
            linkid = LinkID;
            enquiryid = EnquiryID;
            documentid = DocumentID;
            phase = Phase;
        }

        public EnquiryDocumentLink(ulong? LinkID, ulong? EnquiryID, ulong? DocumentID, char? Phase, string Details)
        {
            linkid = LinkID;
            enquiryid = EnquiryID;
            documentid = DocumentID;
            phase = Phase;
            details = Details;
        }

        public EnquiryDocumentLink(ulong? LinkID, ulong? EnquiryID, ulong? DocumentID, char? Phase, string Details, string LinkDate)
        {
            linkid = LinkID;
            enquiryid = EnquiryID;
            documentid = DocumentID;
            phase = Phase;
            details = Details;
            linkdate = LinkDate;
        }

        public EnquiryDocumentLink(ulong? LinkID, ulong? EnquiryID, ulong? DocumentID, char? Phase, string Details, string LinkDate, string LinkDateFrom)
        {
            linkid = LinkID;
            enquiryid = EnquiryID;
            documentid = DocumentID;
            phase = Phase;
            details = Details;
            linkdate = LinkDate;
            linkdatefrom = LinkDateFrom;
        }

        public EnquiryDocumentLink(ulong? LinkID, ulong? EnquiryID, ulong? DocumentID, char? Phase, string Details, string LinkDate, string LinkDateFrom, string LinkDateTo)
        {
            linkid = LinkID;
            enquiryid = EnquiryID;
            documentid = DocumentID;
            phase = Phase;
            details = Details;
            linkdate = LinkDate;
            linkdatefrom = LinkDateFrom;
            linkdateto = LinkDateTo;
        }

        public EnquiryDocumentLink(ulong? LinkID, ulong? EnquiryID, ulong? DocumentID, char? Phase, string Details, string LinkDate, string LinkDateFrom, string LinkDateTo, string EnquiryCollection)
        {
            linkid = LinkID;
            enquiryid = EnquiryID;
            documentid = DocumentID;
            phase = Phase;
            details = Details;
            linkdate = LinkDate;
            linkdatefrom = LinkDateFrom;
            linkdateto = LinkDateTo;
            enquirycollection = EnquiryCollection;
        }

        public EnquiryDocumentLink(ulong? LinkID, ulong? EnquiryID, ulong? DocumentID, char? Phase, string Details, string LinkDate, string LinkDateFrom, string LinkDateTo, string EnquiryCollection, string DocumentCollection)
        {
            linkid = LinkID;
            enquiryid = EnquiryID;
            documentid = DocumentID;
            phase = Phase;
            details = Details;
            linkdate = LinkDate;
            linkdatefrom = LinkDateFrom;
            linkdateto = LinkDateTo;
            enquirycollection = EnquiryCollection;
            documentcollection = DocumentCollection;
        }

        //Asynchronous Select Request
        public void Select()
        {
            // The handler is attached before the request starts, so the completion always has a
            // listener to store its result; this instance is passed, so its current field values
            // form the request.
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SelectEnquiryDocumentLinkCompleted);
            dataconnection.RequestEnquiryDocumentLinks(this);
        }

        //Asynchronous Save Request
        public void Save()
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SaveEnquiryDocumentLinkCompleted);
            dataconnection.SaveEnquiryDocumentLinks(this);
        }

        //Asynchronous Save Pool
        public void Save(List<EnquiryDocumentLink> EnquiryDocumentLinks)
        {
            // Sends the whole list in one request; the reply goes into this instance's Result, not
            // into the items of the list.
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SaveEnquiryDocumentLinkCompleted);
            dataconnection.SaveEnquiryDocumentLinks(EnquiryDocumentLinks);
        }

        //Select Completed Event Handler
        void SelectEnquiryDocumentLinkCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // RequestCompleted fires on success and on error alike with null event arguments, so
            // subscribers must inspect Result to tell the two apart.
            if (e.Error == null)
            {
                // On success only the link list changes; Result keeps what it held before, so an
                // error message from an earlier failed call stays visible.
                enquirydocumentlinks = Converter.ParseToEnquiryDocumentLink(e.Result);
                RequestCompleted?.Invoke(sender, null);
            }
            else
            {
                // Only the error message carries information from the failure; the numeric fields
                // are zero and the fourth argument is null.
                operationresult = new OperationResult(0, 0, 0, null, e.Error.Message);
                RequestCompleted?.Invoke(sender, null);
            }
        }

        //Save Completed Event Handler
        void SaveEnquiryDocumentLinkCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                // The reply text is turned into the OperationResult that callers read through
                // Result after RequestCompleted fires.
                operationresult = Converter.ParseToOperationResult(e.Result);
                RequestCompleted?.Invoke(sender, null);
            }
            else
            {
                operationresult = new OperationResult(0, 0, 0, null, e.Error.Message);
                RequestCompleted?.Invoke(sender, null);
            }

        }

        //Asynchronous Delete Request
        public void Delete()
        {
            // Works the same way as Save: a new connection per call, the handler attached before
            // the request starts, and the outcome stored in Result.
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(DeleteEnquiryDocumentLinkCompleted);
            dataconnection.DeleteEnquiryDocumentLinks(this);
        }

        //Asynchronous Delete Pool
        public void Delete(List<EnquiryDocumentLink> EnquiryDocumentLinks)
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(DeleteEnquiryDocumentLinkCompleted);
            dataconnection.DeleteEnquiryDocumentLinks(EnquiryDocumentLinks);
        }

        //Delete Completed Event Handler
        void DeleteEnquiryDocumentLinkCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                operationresult = Converter.ParseToOperationResult(e.Result);
                RequestCompleted?.Invoke(sender, null);
            }
            else
            {
                operationresult = new OperationResult(0, 0, 0, null, e.Error.Message);
                RequestCompleted?.Invoke(sender, null);
            }

        }

        //Override ToString
        public override string ToString()
        {
            // Wraps the ten fields between the start-of-text and end-of-text control characters,
            // with a unit separator between each pair; a null field appends nothing, so later
            // fields keep their positions. Example: LinkID 5, EnquiryID 7 and all other fields at
            // their defaults gives STX, "5", US, "7", then eight more US characters, then ETX.
            StringBuilder str = new StringBuilder();

            str.Append('\u0002');
            str.Append(LinkID);
            str.Append('\u001F');
            str.Append(EnquiryID);
            str.Append('\u001F');
            str.Append(DocumentID);
            str.Append('\u001F');
            str.Append(Phase);
            str.Append('\u001F');
            str.Append(Details);
            str.Append('\u001F');
            str.Append(LinkDate);
            str.Append('\u001F');
            str.Append(LinkDateFrom);
            str.Append('\u001F');
            str.Append(LinkDateTo);
            str.Append('\u001F');
            str.Append(EnquiryCollection);
            str.Append('\u001F');
            str.Append(DocumentCollection);
            str.Append('\u0003');

            return str.ToString();
        }
    }
}
