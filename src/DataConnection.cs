using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text;

namespace mitedex
{
    /// <summary>
    /// Posts records to the mitedex data web service at &lt;server&gt;&lt;table&gt;/&lt;action&gt;, where the
    /// server is the appSettings key DataServer. A select sends the filter record and gets the
    /// matching records back; a save or delete sends records and gets one OperationResult back.
    /// The reply, or the error, comes through UploadStringCompleted.
    /// </summary>
    public class DataConnection : WebClient
    {
        //Data Members
        private string server = ConfigurationManager.AppSettings["DataServer"] ?? "http://localhost:8085/";

        //Constructors
        public DataConnection()
        {
            Encoding = Encoding.UTF8;
        }

        //Asynchronous Post
        private void Post(string Request, string Records)
        {
            UploadStringAsync(new Uri(server + Request), "POST", Records);
        }

        public void RequestEnquiryDocumentLinks(EnquiryDocumentLink EnquiryDocumentLink) { Post("enquirydocumentlink/select", EnquiryDocumentLink.ToString()); }
        public void SaveEnquiryDocumentLinks(EnquiryDocumentLink EnquiryDocumentLink) { Post("enquirydocumentlink/save", EnquiryDocumentLink.ToString()); }
        public void SaveEnquiryDocumentLinks(List<EnquiryDocumentLink> EnquiryDocumentLinks) { Post("enquirydocumentlink/save", String.Concat(EnquiryDocumentLinks)); }
        public void DeleteEnquiryDocumentLinks(EnquiryDocumentLink EnquiryDocumentLink) { Post("enquirydocumentlink/delete", EnquiryDocumentLink.ToString()); }
        public void DeleteEnquiryDocumentLinks(List<EnquiryDocumentLink> EnquiryDocumentLinks) { Post("enquirydocumentlink/delete", String.Concat(EnquiryDocumentLinks)); }

        public void RequestBanks(Bank Bank) { Post("bank/select", Bank.ToString()); }
        public void SaveBanks(List<Bank> Banks) { Post("bank/save", String.Concat(Banks)); }
        public void RequestBlackLists(BlackList BlackList) { Post("blacklist/select", BlackList.ToString()); }
        public void RequestChartOfAccounts(ChartOfAccount ChartOfAccount) { Post("chartofaccount/select", ChartOfAccount.ToString()); }
        public void RequestEmployers(Employer Employer) { Post("employer/select", Employer.ToString()); }
        public void RequestGeneralLedgers(GeneralLedger GeneralLedger) { Post("generalledger/select", GeneralLedger.ToString()); }
        public void SaveGeneralLedgers(List<GeneralLedger> GeneralLedgers) { Post("generalledger/save", String.Concat(GeneralLedgers)); }
        public void RequestInvoices(Invoice Invoice) { Post("invoice/select", Invoice.ToString()); }
        public void SaveInvoices(List<Invoice> Invoices) { Post("invoice/save", String.Concat(Invoices)); }
        public void SaveUnits(List<Unit> Units) { Post("unit/save", String.Concat(Units)); }
    }
}
