using System;
using System.Collections.Generic;
using System.Net;

namespace mitedex
{
    /// <summary>
    /// One statement description that is never assigned automatically. Select fills BlackLists
    /// and raises RequestCompleted.
    /// </summary>
    public class BlackList
    {
        //Data Members
        private ulong? blacklistid = null;
        private string description = null;

        private DataConnection dataconnection;
        private List<BlackList> blacklists = new List<BlackList>();

        //Accessors and Mutators
        public ulong? BlackListID { get { return blacklistid; } set { blacklistid = value; } }
        public string Description { get { return description; } set { description = value; } }

        public List<BlackList> BlackLists { get { return blacklists; } }

        //Events
        public event UploadStringCompletedEventHandler RequestCompleted;

        //Asynchronous Select Request
        public void Select()
        {
            dataconnection = new DataConnection();
            dataconnection.UploadStringCompleted += new UploadStringCompletedEventHandler(SelectBlackListCompleted);
            dataconnection.RequestBlackLists(this);
        }

        //Select Completed Event Handler
        void SelectBlackListCompleted(Object sender, UploadStringCompletedEventArgs e)
        {
            // On failure the list keeps its earlier content.
            if (e.Error == null) { blacklists = Converter.ParseToBlackList(e.Result); }
            RequestCompleted?.Invoke(sender, null);
        }

        //Override ToString
        public override string ToString()
        {
            return Converter.ToRecord(BlackListID, Description);
        }
    }
}
